/*
 * Declares one loader that reads a formula book through a connection string into
 * IMelbezaDatabaseConverterData and reports progress percent and busy text through two handler
 * arguments.
 */
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;
using GalsaRio.ProductNames;

namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// Import data from a SQL formulabook database 
    /// </summary>
    public interface IFormulaBookSqlReader
    {
        IMelbezaDatabaseConverterData LoadFormulaBookData(IDatabase databaseToConvert, string connectionString, GenericEventWithIntHandler onSaveProgressPercentChanged, GenericEventWithStringHandler onBusyTextChanged);
    }
}
