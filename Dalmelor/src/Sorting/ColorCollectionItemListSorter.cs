/*
 * Orders a WPF CollectionViewSource of color collection items by replacing its sort descriptions
 * with a chain of keys and then refreshing the view. Each public method clears the current keys,
 * adds a primary key and its tie-breakers, and ends with ascending CanVolume. The private
 * factories build one ascending SortDescription per item property name. The strings are property
 * paths resolved on the items at sort time, so renaming an item property means changing the string
 * here.
 */
using System.Windows.Data;
using System.ComponentModel;
using System.Windows;

namespace Dalmelor.Sorting
{
    /// <summary>
    /// Holds no state, and every method acts only on the view source passed in, so one instance can
    /// serve several lists.
    /// </summary>
    public class ColorCollectionItemListSorter
    {
        #region Public Methods

        /// <summary>
        /// Clear comes first because SortDescriptions accumulates, and without it an earlier sort's
        /// keys would stay ahead of the new ones. For example, two items both named "Ivory" are
        /// ordered by Number, and if those tie as well, the smaller CanVolume comes first.
        /// </summary>
        public virtual void SortByName(CollectionViewSource filteredColorCollectionItems)
        {
            filteredColorCollectionItems.SortDescriptions.Clear();
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingNameSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingNumberSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingCanSizeSortDescription());
            // Refresh re-evaluates the view so the new key order is shown.
            filteredColorCollectionItems.View.Refresh();
        }

        /// <summary>
        /// Uses the same keys as SortByName with Name and Number swapped, so Name only breaks ties
        /// between equal numbers.
        /// </summary>
        public virtual void SortByNumber(CollectionViewSource filteredColorCollectionItems)
        {
            filteredColorCollectionItems.SortDescriptions.Clear();
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingNumberSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingNameSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingCanSizeSortDescription());
            filteredColorCollectionItems.View.Refresh();
        }

        public virtual void SortByProductLine(CollectionViewSource filteredColorCollectionItems)
        {
            filteredColorCollectionItems.SortDescriptions.Clear();
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingProductLineSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingNameSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingCanSizeSortDescription());
            filteredColorCollectionItems.View.Refresh();
        }

        public virtual void SortByColorCollection(CollectionViewSource filteredColorCollectionItems)
        {
            filteredColorCollectionItems.SortDescriptions.Clear();
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingColorCollectionSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingNameSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingCanSizeSortDescription());
            filteredColorCollectionItems.View.Refresh();
        }

        /// <summary>
        /// Items are grouped by DEVisible before DE is compared, so DE only orders items that share
        /// a DEVisible value. Remaining ties go to DisplayedProduct and then CanVolume.
        /// </summary>
        public virtual void SortByDeltaE(CollectionViewSource filteredColorCollectionItems)
        {
            filteredColorCollectionItems.SortDescriptions.Clear();
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingDEVisibleSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingDeltaESortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingProductLineSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingCanSizeSortDescription());
            filteredColorCollectionItems.View.Refresh();
        }

        /// <summary>
        /// Uses the same DE keys as SortByDeltaE but under product line, so each product line is
        /// listed separately with its items ordered by DEVisible and DE.
        /// </summary>
        public virtual void SortByProductThenDE(CollectionViewSource filteredColorCollectionItems)
        {
            filteredColorCollectionItems.SortDescriptions.Clear();
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingProductLineSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingDEVisibleSortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingDeltaESortDescription());
            filteredColorCollectionItems.SortDescriptions.Add(CreateAscendingCanSizeSortDescription());
            filteredColorCollectionItems.View.Refresh();
        }

        #endregion

        #region Nonpublic Methods

        private static SortDescription CreateAscendingNameSortDescription()
        {
            return new SortDescription("Name", ListSortDirection.Ascending);
        }

        private static SortDescription CreateAscendingNumberSortDescription()
        {
            return new SortDescription("Number", ListSortDirection.Ascending);
        }

        /// <summary>
        /// Sorting by product line reads the DisplayedProduct property, not a property named after
        /// product line.
        /// </summary>
        private static SortDescription CreateAscendingProductLineSortDescription()
        {
            return new SortDescription("DisplayedProduct", ListSortDirection.Ascending);
        }

        private static SortDescription CreateAscendingColorCollectionSortDescription()
        {
            return new SortDescription("ColorCollection", ListSortDirection.Ascending);
        }

        private static SortDescription CreateAscendingDeltaESortDescription()
        {
            return new SortDescription("DE", ListSortDirection.Ascending);
        }

        private static SortDescription CreateAscendingDEVisibleSortDescription()
        {
            return new SortDescription("DEVisible", ListSortDirection.Ascending);
        }

        /// <summary>
        /// This is the last tie-breaker in every public sort.
        /// </summary>
        private static SortDescription CreateAscendingCanSizeSortDescription()
        {
            return new SortDescription("CanVolume", ListSortDirection.Ascending);
        }

        #endregion
    }
}
