// Stand-in for WPF's types under Mono (which has no PresentationFramework): the collection views of the result
// lists that LookupColor and PaletteSearch sort (CollectionViewSource.Source and View as ListCollectionView,
// CustomSort, Refresh) and of Capsure's measurement list, whose current item follows the selection
// (GetDefaultView, MoveCurrentTo). ICollectionView is Mono's own, from WindowsBase.
using System.Collections;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace System.Windows.Data
{
    public class CollectionViewSource
    {
        private static readonly ConditionalWeakTable<object, ListCollectionView> DefaultViews = new ConditionalWeakTable<object, ListCollectionView>();

        private object _source;

        public object Source
        {
            get { return _source; }
            set
            {
                _source = value;
                View = value == null ? null : new ListCollectionView((IEnumerable)value);
            }
        }

        public ICollectionView View { get; private set; }

        /// <summary>The one view of a source that every caller shares (as bound lists do in WPF).</summary>
        public static ICollectionView GetDefaultView(object source)
        {
            return source == null ? null : DefaultViews.GetValue(source, s => new ListCollectionView((IEnumerable)s));
        }
    }
}
