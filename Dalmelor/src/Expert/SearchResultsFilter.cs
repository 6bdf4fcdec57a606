using System.Linq;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.Expert
{
    /// <summary>
    /// Object to evaluate search results returned from the data access layer against the parameters selected by the user in the UI.
    /// Enforces business rules about filtering search results returned form the data access layer.
    /// </summary>
    public class SearchResultsFilter
    {
        /// <summary>
        /// Determine if a search result returned by the data access layer matches the selected values in the UI
        /// </summary>
        /// <param name="item">Collection to evaluate</param>
        /// <param name="selectedCanSize">Selected can size filter</param>
        /// <param name="selectedBase">Selected base filter</param>
        /// <returns>True if collection matches the search parameters</returns>
        public virtual bool IsSearchResultValid(IColorCollectionItem item, string selectedCanSize, string selectedBase)
        {
            // A null item counts as a match. && binds tighter than ||, so the can size and base
            // checks run only for a non-null item, and both must pass.
            return item == null || IsCanSizeValid(item, selectedCanSize) && IsBaseValid(item, selectedBase);
        }

        private static bool IsCanSizeValid(IColorCollectionItem item, string selectedCanSize)
        {
            // An empty value on either side means no can size restriction. Otherwise string Equals
            // compares exactly and case-sensitively.
            return StringUtils.IsEmpty(selectedCanSize) || StringUtils.IsEmpty(item.CanSize) || selectedCanSize.Equals(item.CanSize);
        }

        private static bool IsBaseValid(IColorCollectionItem item, string selectedBase)
        {
            if (item.ColorCollectionDatabaseType == EDatabaseType.FormulaBook) // Base not applicable when searching formulabooks.
            {
                return true;
            }

            // An item that lists no bases passes any base filter. Otherwise one base's display
            // name must equal the selection exactly.
            return StringUtils.IsEmpty(selectedBase) || !HasAvailableBases(item) || item.AvailableBases.Any(availableBase => (availableBase.DisplayName.Equals(selectedBase)));
        }

        private static bool HasAvailableBases(IColorCollectionItem item)
        {
            return item.AvailableBases != null && item.AvailableBases.Count > 0;
        }
    }
}
