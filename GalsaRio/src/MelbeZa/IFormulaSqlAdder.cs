/*
 * Declares the steps that write a formula book into SQL under a Guid key. AddFormulaBook returns a
 * Guid, which the can size, delimiter and formula steps then take as their formula book id.
 */
using System;
using System.Collections.Generic;
using log4net;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.ProductNames;
using GalsaRio.MelbeZa;
using GalsaRio.ProductNames;


namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// This code is used when converting a formulabook raima database to a SQL database.
    /// </summary>
    public interface IFormulaSqlAdder
    {

        Guid AddFormulaBook(IDatabase database);
        /// <summary>
        /// Formula import from converter data, reporting the result as a bool.
        /// </summary>
        bool AddFormulas(IMelbezaDatabaseConverterData melbezaDatabaseConverterData, Guid formulaBookId, IProductNamesSQL productOptions);
        void AddCansizesForDatabase(IDatabase databaseToAdd, Guid formulaBookID);
        void AddDelimitersToFormulaBook(Guid formulaBookID, FormulaDisplaySettings delimiterSettings);
        /// <summary>
        /// The other AddFormulas overload takes color items mapped to their formulas and returns
        /// nothing, so it does not report a result the way the converter-data overload does.
        /// </summary>
        void AddFormulas(Guid formulaBookId, IList<IColorItem> colorItems, IDictionary<IColorItem, IList<Formula>> allFormulas, List<SoldaTix.ProductOptions.ProductOptions> productOptions, IProductNames productNames);
    }
}
