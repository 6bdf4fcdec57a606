/*
 * Counterpart of IFormulaSqlAdder for a second schema, keyed by int rather than Guid. Only
 * AddDatabase and AddUPCSet return ids. AddCansizes, AddDelimitersToDatabase, AddUPCs and
 * ResetDatabaseIDs take no database id, so the implementing object must hold the target database
 * between calls. The UPC methods report a BarcodeSyncResult.
 */
using System.Collections.Generic;
using log4net;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.ProductNames;
using GalsaRio.ProductNames;


namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// This code is used when converting a formulabook raima database to a SQL database.
    /// </summary>
    public interface IFormulaSqlAdderSchema2
    {
        int AddDatabase(IDatabase database);

        bool AddFormulas(IMelbezaDatabaseConverterData melbezaDatabaseConverterData,
            IProductNamesCollector productOptions, IDatabase databaseToAdd);

        /// <summary>
        /// defaultCanSizeIndex refers to a position in the cansizes list passed with it.
        /// </summary>
        void AddCansizes(List<ICanSize> cansizes, int defaultCanSizeIndex);
        void AddDelimitersToDatabase(FormulaDisplaySettings delimiterSettings);
        /// <summary>
        /// totalFormulasToAdd is optional and defaults to 0.
        /// </summary>
        void AddFormulas(IList<IColorItem> colorItems, IDictionary<IColorItem, IList<Formula>> allFormulas, List<SoldaTix.ProductOptions.ProductOptions> productOptions, IProductNames productNames, IDatabase database, int totalFormulasToAdd = 0);
        void ResetDatabaseIDs();
        int AddUPCSet(string setName, bool isDefault);
        /// <summary>
        /// setId is the kind of int that AddUPCSet returns.
        /// </summary>
        BarcodeSyncResult AddUPCValuesFromBaseBarcodesXml(int setId, IDatabase database);
        void AddUPCs(IMelbezaDatabaseConverterData melbezaDatabaseConverterData);
        /// <summary>
        /// Unlike the method above, takes no set id, only the database.
        /// </summary>
        BarcodeSyncResult AddUPCValuesFromBaseBarcodesXmlIfNotAlreadyThere(IDatabase database);
    }
}
