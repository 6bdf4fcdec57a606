/*
 * Declares data access shared by formula books and fandecks: database lists, color items, formula
 * designators, formulas, can sizes, menu selections and delimiters. In the Raima region it adds
 * writers that create fandecks and formula books, and methods that resolve databases from paths.
 * It stands alone rather than extending IFormulaBookDao or IFandeckDao, though several members
 * share their names. Fandeck lookups go through an IFandeckDao passed as an argument.
 */
using System.Collections.Generic;
using SoldaTix;
using SoldaTix.ProductNames;
using SoldaTix.CanSizes;
using SoldaTix.ProductOptions;
using SoldaTix.Paint;
using SoldaTix.Fandeck;
using SoldaTix.Utility;
using EvreRo.Crf;

namespace RaimaNet.Dao
{
    public interface IRaimaDao
    {
        /// <summary>
        /// These five lists sit apart from FandeckDatabaseList and FormulaBookDatabaseList in the
        /// Raima region; the interface does not say how the two pairs relate.
        /// </summary>
        IList<IDatabase> FandeckDatabases { get; }
        IList<IDatabase> FormulaBookDatabases { get; }
        IList<IDatabase> PaintDatabases { get; }
        IList<IDatabase> ScreenSaverDatabases { get; }
        IList<IDatabase> LogoDatabases { get; }
        uint CboNumber { get; }
        IList<IColorItem> GetColorsItemsForFormulaBook(IDatabase database, string searchFilter);
        IList<FormulaDesignator> GetFormulaDesignatorsForFormulaBook(IDatabase database,
                                                                     string nameNumberSearchFilter,
                                                                     IList<string> optionSelections,
                                                                     string productLineName,
                                                                     IFandeckDao fandeckDao);
        IList<FormulaDesignator> GetFormulaDesignatorsForAllProductsForFormulaBook(IDatabase database,
                                                                                   string nameNumberSearchFilter,
                                                                                   IProductNames productNames,
                                                                                   IFandeckDao fandeckDao, IList<string> disabledProducts);
        IEnumerable<ICanSize> GetCanSizesForFormulaBook(IDatabase database);
        IList<Formula> GetFormulasForFormulaBookColorAndNumber(IDatabase database, string colorName, string colorNumber, bool addConvertedFormulas = true);
        IList<FormulaBookMenuSelections> GetMenuSelectionsForDatabase(IDatabase database);
        /// <summary>
        /// This overload adds progress and busy-text handlers plus status strings; the shorter one
        /// below omits them, and both must set the formulas dictionary and total before returning
        /// normally.
        /// </summary>
        IList<IColorItem> GetColorsItemsFormulasForFormulaBook(IDatabase database, GenericEventWithIntHandler onUpdatePercentComplete, GenericEventWithStringHandler onUpdateBusyMessage, string analyzingDatabaseStatus, string preparingToConvertStatus, string readingRecordStatus, out IDictionary<IColorItem, IList<Formula>> formulas, out int totalFormulas);
        IList<IColorItem> GetColorsItemsFormulasForFormulaBook(IDatabase database, out IDictionary<IColorItem, IList<Formula>> formulas, out int totalFormulas);
        Formula GetFormulaBookFormulaFor(IDatabase database, string colorName, string colorNumber, IList<string> optionSelections, string canSize);
        List<FandeckColor> LoadFandeckColors(IFandeckColorFactory fandeckColorFactory, IDatabase database, GenericEventWithIntHandler onSaveProgressPercentChanged, GenericEventWithStringHandler onBusyTextChanged, string analyzingDatabaseStatus, string preparingToConvertStatus, string readingRecordStatus);
        IDelimiters GetDelimiters(IDatabase database);

        #region Raima Specific Information

        IList<IDatabase> FandeckDatabaseList { get; }
        IList<IDatabase> FormulaBookDatabaseList { get; }
        /// <summary>
        /// The only settable member of the interface.
        /// </summary>
        bool FormulaRounding { get; set; }
        void CreateRaimaFandeck(string fandeckOutputFolder);
        void AddRaimaFandeckColors(string fandeckDirectory, IList<FandeckColor> fandeckColors, IProgressReporter progressReporter);
        /// <summary>
        /// Both path methods return an IDatabase for a location given as a string rather than one
        /// looked up by part number.
        /// </summary>
        IDatabase FormulaBookAtPath(string databasePath);
        IDatabase PaintDatabaseAtPath(string pathOfDatabase);
        /// <summary>
        /// Returns a bool, where IFormulaBookDaoRaima.CreateFormulaBook returns nothing.
        /// </summary>
        bool AddRaimaFormulaBookColors(string formulaBookName, IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IDelimiters delimiters, IConversionLogger formulaBookLogger, bool isCrfFormulaBook);

        #endregion
    }
}
