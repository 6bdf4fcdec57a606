using System.Collections.Generic;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using SoldaTix.ProductNames;
using SoldaTix.ProductOptions;

namespace SoldaTix
{
    /// <summary>
    /// Reads a paint database: its products, bases, can sizes, colorant files and option menus.
    /// </summary>
    public interface IPaintDatabaseDao : IDaoCommon
    {
        IProductNames GetProductLinesFor(IDatabase database);

        List<IBase> GetBasesForDatabaseAndCanSize(IDatabase database, ICanSize canSize);

        List<IBase> GetBasesForDatabaseAndProductLine(IDatabase database, string productName);

        List<IBase> GetBasesFor(IDatabase database, string productName, ICanSize canSize);

        List<IBase> GetBasesFor(IDatabase database, IList<string> selections, ICanSize canSize);

        List<IBase> GetBasesForColorantFile(IDatabase database, string colorantFile);

        IList<IBase> GetBasesForColorantFileAndCanSize(IDatabase database, string colorantFile, ICanSize canSize);

        List<Category> GetOptionCategoriesForDatabase(IDatabase database);

        List<Option> GetFilteredOptionsForCategory(IDatabase database, List<string> selections, IList<string> disabledProductNames);

        List<ICanSize> GetCanSizesFor(IDatabase database);

        List<ICanSize> GetCanSizesFor(IDatabase database, string productLine);

        List<ICanSize> GetCanSizesFor(IDatabase database, IList<string> selections);

        List<ICanSize> GetUnsortedCanSizesFor(IDatabase database);

        string GetColorantFileFor(IDatabase database, string productName);

        string GetColorantFileFor(IDatabase database, List<string> selections);

        bool IsGlossDataAvailableFor(IDatabase database, List<string> selections);

        string GetSheenSelectionFor(IDatabase database, List<string> selections, double measuredGloss);
    }

    /// <summary>
    /// Reads an 803 paint database, which also names the product line and illuminant of a selection.
    /// </summary>
    public interface IPaintDatabaseDao803 : IPaintDatabaseDao
    {
        string GetProductLineSelectionFromSelections(IDatabase database, IList<string> selections);

        string GetAutoIlluminantFor(IDatabase database, string lastProductSelection);
    }
}
