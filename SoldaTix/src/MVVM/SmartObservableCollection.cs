/*
 * An observable collection whose CollectionChanged notices can be switched off, which AddRange
 * uses to insert many items and then raise one Reset instead of one event per item. Only
 * CollectionChanged is gated; property notices such as Count still fire per item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SoldaTix.MVVM
{
    public class SmartObservableCollection<T> : ObservableCollection<T>
    {
        private bool _suspendCollectionChangeNotification;

        public SmartObservableCollection() { _suspendCollectionChangeNotification = false; }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_suspendCollectionChangeNotification) { base.OnCollectionChanged(e); }
        }

        public void SuspendCollectionChangeNotification() { _suspendCollectionChangeNotification = true; }

        public void ResumeCollectionChangeNotification() { _suspendCollectionChangeNotification = false; }

        /// <summary>
        /// Sorts the backing list in place with the default comparer and raises no change notice;
        /// the cast holds while Items is the List&lt;T&gt; the default constructor creates.
        /// </summary>
        public void Sort() { ((List<T>)Items).Sort(); }

        public void AddRange(IEnumerable<T> items)
        {
            SuspendCollectionChangeNotification();

            try
            {
                foreach (var item in items)
                    InsertItem(Count, item);
            }
            finally
            {
                // Resuming and raising Reset sit in finally, so if enumerating items throws,
                // notices come back on and views still refresh for the items already added.
                ResumeCollectionChangeNotification();

                var arg = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                OnCollectionChanged(arg);
            }
        }
    }
}
