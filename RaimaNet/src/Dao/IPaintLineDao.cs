/*
 * Joins the formula book, fandeck and paint database contracts, so an implementation must supply
 * all their members. It adds paint-line lookups scoped by color collection, along with colorant
 * color, spectro model and IFS file extraction.
 */
using System.Collections.Generic;
using SoldaTix;
using SoldaTix.Paint;

namespace RaimaNet.Dao
{
    public interface IPaintLineDao : IFormulaBookDao, IFandeckDao, IPaintDatabaseDao
    {
        IList<string> GetColorCollectionsForPaintLine(IDatabase database);
        IList<IColorItem> GetColorItemsForColorCollection(IDatabase database, string colorCollection);
        IList<IColorItem> GetSearchCorrectColorItemsForColorCollection(IDatabase database, string colorCollection, bool _isSearchAndCorrect);
        /// <summary>
        /// Unlike the formula book overload, this one takes a part number and a collection name.
        /// </summary>
        IList<FormulaDesignator> GetFormulaDesignatorsForPaintLine(string databasePartNumber, string collectionName, string nameNumberSearchFilter, string productNameSearchFilter, IFandeckDao fandeckDao, object sender, IList<string> disabledProducts);
        bool SupportsFormulation(IDatabase database);
        void ExtractIFSFile(IDatabase paintDatabase, string ifsFile, string destination);
        System.Drawing.Color GetRGBForColorant(IDatabase database, string name);
        string GetSpectroModelForCalset(IDatabase database);
    }
}
