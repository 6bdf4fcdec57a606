/*
 * Maps a sort option to an IComparer for color collection items, creating each sorter the first
 * time it is requested and returning that same instance afterwards. Six private fields each cache
 * one sorter and start out null; the ?? in every getter builds and stores a sorter only while its
 * field is still null. GetSorter is virtual, so a subclass can change the mapping.
 */
using System.Collections;

namespace Dalmelor.Sorting
{
    public class ColorCollectionItemSortFactory
    {
        private IComparer _sortByName;
        private IComparer _sortByNumber;
        private IComparer _sortByColorCollection;
        private IComparer _sortByProductLine;
        private IComparer _sortByDeltaE;
        private IComparer _sortByProductThenDeltaE;

        public virtual IComparer GetSorter(ESortOption sortOption)
        {
            switch (sortOption)
            {
                case ESortOption.ColorCollection:
                    return GetSortByColorCollection();
                case ESortOption.DeltaE:
                    return GetSortByDeltaE();
                case ESortOption.ProductLineDeltaE:
                    return GetSortByProductThenDeltaE();
                case ESortOption.Name:
                    return GetSortByName();
                case ESortOption.Number:
                    return GetSortByNumber();
                case ESortOption.ProductLine:
                    return GetSortByProductLine();
            }
            // Any option not matched above falls back to sorting by name instead of returning
            // null.
            return GetSortByName();
        }

        private IComparer GetSortByName()
        {
            // The assignment inside ?? both stores the new sorter and yields it, so the first call
            // and every later call return the same object.
            return _sortByName ?? (_sortByName = new SortByNameItemSorter());
        }

        private IComparer GetSortByNumber()
        {
            return _sortByNumber ?? (_sortByNumber = new SortByNumberItemSorter());
        }

        private IComparer GetSortByColorCollection()
        {
            return _sortByColorCollection ?? (_sortByColorCollection = new SortByColorCollectionItemSorter());
        }

        private IComparer GetSortByProductLine()
        {
            return _sortByProductLine ?? (_sortByProductLine = new SortByProductLineItemSorter());
        }

        private IComparer GetSortByDeltaE()
        {
            return _sortByDeltaE ?? (_sortByDeltaE = new SortByDeltaEItemSorter());
        }

        private IComparer GetSortByProductThenDeltaE()
        {
            return _sortByProductThenDeltaE ?? (_sortByProductThenDeltaE = new SortByProductLineThenDeltaEItemSorter());
        }
    }
}
