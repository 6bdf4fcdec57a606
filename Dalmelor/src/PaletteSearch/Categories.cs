using System.Collections.Generic;
using SoldaTix;
using Dalmelor.LookupColor;
using Dalmelor.Properties;

namespace Dalmelor.PaletteSearch
{
    /// <summary>
    /// Tracks the 1-based page index of the search wizard; page 1 is Measure, page 2 is Color once
    /// a measurement exists, and formula-book categories follow.
    /// </summary>
    public class Categories : ICategories
    {
        private readonly ILookupColorModelHelper _formulaBookModelHelper;

        public ReflectanceSet Measurement { get; set; }
        public IColorCollectionItem SelectedItem { get; set; }

        public Categories(ILookupColorModelHelper formulaBookModelHelper)
        {
            _formulaBookModelHelper = formulaBookModelHelper;
        }

        public void Increment()
        {
            // Saved before moving so ResetToLastValidCategoryIndex can step back one page if the
            // new page turns out to be unusable.
            LastCategoryIndex = Index;
            Index++;
        }

        public int LastCategoryIndex { get; private set; }

        /// <summary>
        /// When a formula is selected, move the menu page to the last 
        /// measure color page
        /// </summary>
        public void SetFormulaSelected()
        {
            // Skips past every formula-book category plus the Measure page, landing on the page
            // after the last category selection.
            Index = _formulaBookModelHelper.GetCategorySelections().Count + 1;
        }

        /// <summary>
        /// Gets the available categories.  This is the list of Lab and spectro values.
        /// </summary>
        /// <value>The available categories.</value>
        public List<string> AvailableCategories
        {
            get
            {
                var availableCategories = new List<string>
                                              {
                                                  Strings.Measure
                                              };

                if (Measurement != null)
                {
                    availableCategories.Add(Strings.Color);
                }

                // Formula-book categories are only offered after an item is chosen; until then the
                // list stops at Measure and Color.
                if (SelectedItem == null) return availableCategories;
                availableCategories.AddRange(_formulaBookModelHelper.GetAvailableCategories());
                return availableCategories;
            }
        }



        public bool HasNext()
        {
            // With no item selected there is always a next page, since choosing an item is still
            // ahead.
            return SelectedItem == null || _formulaBookModelHelper.HasNextCategory(AdjustedIndex);
        }

        public int Index { get; set; }

        /// <summary>
        /// This means index - 1... The index is the 1 based index
        /// </summary>
        /// <value>The index of the adjusted.</value>
        public int AdjustedIndex
        {
            get { return Index - 1; }
        }

        public void ResetToLastValidCategoryIndex()
        {
            Index = LastCategoryIndex;
        }
    }
}
