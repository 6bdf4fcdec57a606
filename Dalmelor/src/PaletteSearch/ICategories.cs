/*
 * Contract for a category cursor that holds a measurement and a selected item. It exposes both an
 * Index and an AdjustedIndex, with HasNext, Increment, SetFormulaSelected and a reset to the last
 * valid category index.
 */
using System.Collections.Generic;
using SoldaTix;

namespace Dalmelor.PaletteSearch
{
    public interface ICategories
    {
        ReflectanceSet Measurement { set; get; }

        List<string> AvailableCategories { get; }

        IColorCollectionItem SelectedItem { set; get; }

        bool HasNext();
        int AdjustedIndex { get; }
        void Increment();
        void SetFormulaSelected();
        
        int Index { get; set; }
        void ResetToLastValidCategoryIndex();
    }
}
