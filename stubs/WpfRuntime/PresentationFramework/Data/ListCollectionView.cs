// Stand-in for WPF's types under Mono (which has no PresentationFramework): a view of a source collection
// holding its items in CustomSort order (rebuilt on Refresh, on setting CustomSort and when the source
// changes; the source itself keeps its order, as in WPF) with a current item. Filtering, grouping and sort
// descriptions are not provided.
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;

namespace System.Windows.Data
{
    public class ListCollectionView : ICollectionView
    {
        private readonly IEnumerable _source;
        private ArrayList _items = new ArrayList();
        private IComparer _customSort;

        internal ListCollectionView(IEnumerable source)
        {
            _source = source;
            if (source is INotifyCollectionChanged changing)
                changing.CollectionChanged += (sender, e) => Refresh();
            Refresh();
        }

        public IComparer CustomSort
        {
            get { return _customSort; }
            set
            {
                _customSort = value;
                Refresh();
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event EventHandler CurrentChanged;

        public event CurrentChangingEventHandler CurrentChanging;

        public bool CanFilter => false;

        public bool CanGroup => false;

        public bool CanSort => false;

        public CultureInfo Culture { get; set; }

        public object CurrentItem { get; private set; }

        public int CurrentPosition { get; private set; } = -1;

        public Predicate<object> Filter
        {
            get { return null; }
            // Setting a filter throws in this stub, unlike WPF, whose ListCollectionView applies
            // the predicate to the view.
            set { throw new NotSupportedException(); }
        }

        public ObservableCollection<GroupDescription> GroupDescriptions => null;

        public ReadOnlyObservableCollection<object> Groups => null;

        public bool IsCurrentAfterLast => CurrentPosition >= _items.Count;

        public bool IsCurrentBeforeFirst => CurrentPosition < 0;

        public bool IsEmpty => _items.Count == 0;

        public SortDescriptionCollection SortDescriptions => SortDescriptionCollection.Empty;

        public IEnumerable SourceCollection => _source;

        public void Refresh()
        {
            var items = new ArrayList();
            foreach (var item in _source)
                items.Add(item);
            if (_customSort != null)
                items.Sort(_customSort);
            _items = items;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            // As in WPF, the current item stays current where it is still in the view; otherwise the first item is.
            MoveCurrentToPosition(Math.Max(_items.IndexOf(CurrentItem), _items.Count > 0 ? 0 : -1));
        }

        public bool Contains(object item) => _items.Contains(item);

        /// <summary>
        /// This throws in this stub, unlike WPF, which returns an object that holds refreshes back
        /// until it is disposed.
        /// </summary>
        public IDisposable DeferRefresh() => throw new NotSupportedException();

        public bool MoveCurrentTo(object item) => MoveCurrentToPosition(_items.IndexOf(item));

        public bool MoveCurrentToFirst() => MoveCurrentToPosition(_items.Count > 0 ? 0 : -1);

        public bool MoveCurrentToLast() => MoveCurrentToPosition(_items.Count - 1);

        public bool MoveCurrentToNext() => CurrentPosition < _items.Count && MoveCurrentToPosition(CurrentPosition + 1);

        public bool MoveCurrentToPrevious() => CurrentPosition >= 0 && MoveCurrentToPosition(CurrentPosition - 1);

        public bool MoveCurrentToPosition(int position)
        {
            if (position < -1 || position > _items.Count)
                throw new ArgumentOutOfRangeException(nameof(position));
            // CurrentChanging is never raised in this stub, unlike WPF, which raises it before the
            // move and lets a handler cancel it.
            CurrentPosition = position;
            CurrentItem = position >= 0 && position < _items.Count ? _items[position] : null;
            CurrentChanged?.Invoke(this, EventArgs.Empty);
            return position >= 0 && position < _items.Count;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }
}
