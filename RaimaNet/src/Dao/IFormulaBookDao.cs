/*
 * Declares formula book lookups on top of IDaoCommon: product lines, can sizes, bases, color
 * items, formulas, menu selections, messages and product options, plus UpdateDatabaseInformation.
 * Most members take an IDatabase, while some overloads take a part number or database name string
 * instead.
 */
using System.Collections.Generic;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using SoldaTix.ProductOptions;
using SoldaTix.ProductNames;

namespace RaimaNet.Dao
{
    public interface IFormulaBookDao : IDaoCommon
    {
        IProductNames GetProductLinesForFormulaBook(IDatabase database);
        /// <summary>
        /// Can sizes come four ways: by part number string, or by IDatabase alone, narrowed by
        /// product name, or by product name and color item.
        /// </summary>
        IList<ICanSize> GetCanSizesForFormulaBook(string databasePartNumber);
        IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database);
        IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database, string productName);
        IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database, string productName, IColorCollectionItem colorItem);
        /// <summary>
        /// Takes a database name rather than an IDatabase, and receives an IFandeckDao and a list
        /// of disabled products from the caller.
        /// </summary>
        IList<FormulaDesignator> GetFormulaDesignatorsForFormulaBook(string databaseName, string nameNumberSearchFilter,
                                                                     string productNameSearchFilter,
                                                                     IFandeckDao fandeckDao,
                                                                     object sender,
                                                                     IList<string> disabledProducts);
        IList<FormulaBookMenuSelections> GetMenuSelectionsForDatabase(IDatabase database);
        IList<MenuBaseSelections> GetMenuAndBaseSelectionsForDatabase(IDatabase database, IList<string> disabledProducts);
        IList<Formula> GetFormulasForFormulaBookColorAndNumber(IDatabase database, string colorName, string colorNumber, bool autoConvert = true);
        /// <summary>
        /// C# requires an implementation to assign both out values before it returns normally, so
        /// callers get the formulas keyed by color item and the total count along with the returned
        /// list.
        /// </summary>
        IList<IColorItem> GetColorsItemsFormulasForFormulaBook(IDatabase database, out IDictionary<IColorItem, IList<Formula>> formulas, out int totalNumberFormulas);
        Formula GetFormulaFor(string databasePartNumber, string colorName, string colorNumber, string productLine, string canSize);
        IList<IColorItem> GetColorsItemsForFormulaBook(IDatabase database, string searchFilter);
        IList<IColorItem> GetSearchCorrectColorsItemsForFormulaBook(IDatabase database);
        string GetFormulaMessage(string databasePartNumber, short messageID);
        string GetFormulaMessage(IDatabase database, short messageID);
        List<IBase> GetBasesForDatabase(IDatabase database, string productName);
        void UpdateDatabaseInformation(IDatabase database);
        IReflectanceSet GetReflectanceSetForColor(IColorCollectionItem colorCollectionItem);
        List<Category> GetOptionCategoriesForFormulaBook(IDatabase database, string number);
        IEnumerable<Option> GetFilteredOptionsForFormulaBookCategory(IDatabase database, List<string> selections, IColorCollectionItem selectedColorItem, IList<string> disabledProductNames);
        int GetNumberOfOptionsForColor(IDatabase database, string number, string name);
        string GetProductNameForOptions(IDatabase database, IList<string> options);
    }
}
