/*
 * Supplies the selected formula item, its barcode state and a tinting-enabled check to dispensing
 * code. It also raises SelectedColorChanged, verifies auto formula codes and returns the
 * categories for an id.
 */
using SoldaTix;
using System.Collections.Generic;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;

namespace Dalmelor.Tinter
{
    public interface IDispenseModelHelper
    {
        event GenericEventHandler SelectedColorChanged;

        IFormulaColorItem FormulaColorItem { get; }

        bool FormulaHasBarcode { get; }

        string BaseBarcode { get; }

        bool IsTintingEnabled();
        
        void VerifyAutoFormulaCode();

        List<Category> GetCategories(string id);
    }
}
