/*
 * Writes one formula book into its own SQL Server database, using either converter data or color
 * items and formulas read through the formula book DAO. Each public AddNewFormulaBookToSqlServer
 * overload builds a connection string and picks a Version1 or Version2 writer by the configured
 * schema. Most build errors are logged and the method returns instead of rethrowing. Afterwards,
 * on success or failure, both overloads open a fresh connection and kill all server processes on
 * that database through SMO. Version1 writes hang off a formula book id that is returned first,
 * while Version2 writes cover the whole database. In the WPF writer app the converter data is also
 * saved as encrypted JSON.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using log4net;
using Microsoft.SqlServer.Management.Common;
using Newtonsoft.Json;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.ProductNames;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;
using GalsaRio.ProductNames;
using Formula = RaimaNet.Dao.Formula;

namespace GalsaRio.MelbeZa
{
    class DatabaseSyncItem
    {
        private readonly IDatabase _databaseToAdd;
        private readonly IFormulaBookDao _formulaBookDao;
        private readonly ProductNameFactory _productNameFactory;
        private readonly MelbezaDatabaseWriterFactory _databaseWriterFactory;
        /// <summary>
        /// Chooses the write path in both build switches. Raima and any unlisted value raise
        /// ApplicationException, which the public entry points log and swallow.
        /// </summary>
        private readonly EFormulaBookSchema _formulaBookSchema;
        private readonly IProductNamesSQLFactory _productNamesIOFactory;

        /// <summary>
        /// Sets the connection string in the converter-data overload and turns on the fb.json
        /// export for Version2 books. The Raima overload takes its own application type for the
        /// connection string instead.
        /// </summary>
        private readonly EApplicationType _applicationType;

        public DatabaseSyncItem(IDatabase databaseToAdd, IFormulaBookDao formulaBookDao, ProductNameFactory productNameFactory, MelbezaDatabaseWriterFactory databaseWriterFactory, EFormulaBookSchema formulaBookSchema, IProductNamesSQLFactory productNamesIOFactory, EApplicationType applicationType)
        {
            _databaseToAdd = databaseToAdd;
            _formulaBookDao = formulaBookDao;
            _productNameFactory = productNameFactory;
            _databaseWriterFactory = databaseWriterFactory;
            _formulaBookSchema = formulaBookSchema;
            _productNamesIOFactory = productNamesIOFactory;
            _applicationType = applicationType;
        }

        /// <summary>
        /// Uses a default MelbezaDatabaseWriterFactory; the other constructor lets the writer
        /// factory be supplied.
        /// </summary>
        public DatabaseSyncItem(IDatabase databaseToAdd, IFormulaBookDao formulaBookDao, ProductNameFactory productNameFactory, EFormulaBookSchema formulaBookSchema, IProductNamesSQLFactory productNamesIOFactory, EApplicationType applicationType) : this(databaseToAdd, formulaBookDao, productNameFactory, new MelbezaDatabaseWriterFactory(), formulaBookSchema, productNamesIOFactory, applicationType)
        {
        }

        /// <summary>
        /// The connection string is computed outside the try, so a failure there skips the process
        /// cleanup. A build failure is logged and the method returns, but the finally cleanup still
        /// runs.
        /// </summary>
        public void AddNewFormulaBookToSqlServer(IMelbezaDatabaseConverterData melbezaDatabaseConverterData)
        {
            var connectionString = SqlConnectionProvider.GetConnectionStringForDatabase(_applicationType, _databaseToAdd.SqlServerDatabaseName());
            try
            {
                // The product names object is created before the build so the same instance can be
                // handed to the writer and then saved. Exceptions from this call are not caught
                // here and pass through the finally to the caller.
                var productOptions = _productNamesIOFactory.CreateSQLProductNames(_databaseToAdd.Path);
                Log.InfoFormat("AddingRaimaFormulaBookToSqlserver database name {0} part: {1} version: {2}", _databaseToAdd.Name, _databaseToAdd.Part, _databaseToAdd.Version);
                try
                {
                    BuildFormulaBookFromConverterData(_formulaBookSchema, connectionString, melbezaDatabaseConverterData, productOptions);
                }
                catch (System.Exception e)
                {
                    Log.Error("Could not process " + _databaseToAdd.Path + " Due to error " + e.Message, e);
                    return;
                }
                // Reached only when the build succeeded, so no XML is saved after a build error.
                productOptions.SaveAsXML(false);
            }
            finally
            {
                
                 // Runs after success, after the early return and after an uncaught exception
                 // alike. Open is outside any try, so a failure to connect here propagates.
                 using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();
                        // SMO's ServerConnection gets a Microsoft.Data.SqlClient connection built
                        // from the same connection string, because the outer connection is a
                        // System.Data.SqlClient one.
                        var serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(sqlConnection.ConnectionString));
                        try
                        {
                        
                            var server = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);
                            try
                            {
                                // Kills every session on this book's database via SMO, passing the
                                // call to ThreadUtils.RunActionWaitIfException with 5 and 5000.
                                // Anything still thrown is only logged as a warning.
                                ThreadUtils.RunActionWaitIfException(() => server.KillAllProcesses(_databaseToAdd.SqlServerDatabaseName()), 5, 5000);
                            }
                            catch (System.Exception ex)
                            {
                                Log.Warn(string.Format("Exception attempting to kill all server processes for database {0}", _databaseToAdd.SqlServerDatabaseName()), ex);
                            }
                          
                        }
                        finally
                        {
                            // Both disconnects run even if the kill failed, and the using block
                            // also disposes the outer connection.
                            serverConnection.Disconnect();
                            sqlConnection.CloseIgnoreException();
                        }
                    }
                
            }
        }

        /// <summary>
        /// Throws for Raima, which has no SQL writer here, and for unknown schema values. The
        /// calling catch logs these and returns.
        /// </summary>
        private void BuildFormulaBookFromConverterData(EFormulaBookSchema schema, string connectionString, IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IProductNamesSQL productNames)
        {
            switch (schema)
            {
                case EFormulaBookSchema.Raima:
                    throw new System.ApplicationException("Cannot Create a SQL database using Raima Formula Book Schema");
                case EFormulaBookSchema.Version1:
                    BuildVersion1FormulaBook(melbezaDatabaseConverterData, productNames, connectionString);
                    break;
                case EFormulaBookSchema.Version2:
                    BuildVersion2FormulaBook(melbezaDatabaseConverterData, productNames, connectionString);
                    break;
                default:
                    throw new System.ApplicationException($"The Formula Book Schema [{schema}] is not supported by this version of software");
            }
        }

        /// <summary>
        /// Same dispatch as the converter-data switch, but Version2 also receives the source
        /// database and the total formula count.
        /// </summary>
        private void BuildFormulaBookFromRaimaData(EFormulaBookSchema schema, string connectionString, IDatabase database, IList<IColorItem> colorItems, IDictionary<IColorItem, IList<Formula>> allFormulas, List<SoldaTix.ProductOptions.ProductOptions> productOptions,  IProductNames productNames, int totalNumberFormulas)
        {
            switch (schema)
            {
                case EFormulaBookSchema.Raima:
                    throw new System.ApplicationException("Cannot Create a SQL database using Raima Formula Book Schema");
                case EFormulaBookSchema.Version1:
                    BuildVersion1FormulaBookFromRaima(colorItems, allFormulas, productOptions, productNames, connectionString);
                    break;
                case EFormulaBookSchema.Version2:
                    BuildVersion2FormulaBookFromRaima(colorItems, allFormulas, productOptions,  productNames, connectionString,  database, totalNumberFormulas);
                    break;
                default:
                    throw new System.ApplicationException($"The Formula Book Schema [{schema}] is not supported by this version of software");
            }
        }

        private void BuildVersion1FormulaBook(IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IProductNamesSQL productOptions, string connectionString)
        {
            var databaseWriter = _databaseWriterFactory.CreateVersion1DatabaseWriter(connectionString);
            // The id returned here keys every later Version1 write, so AddFormulaBook must run
            // first.
            var formulaBookId = databaseWriter.AddFormulaBook(_databaseToAdd);
            databaseWriter.AddCansizesForDatabase(_databaseToAdd, formulaBookId);
            databaseWriter.AddFormulas(melbezaDatabaseConverterData, formulaBookId, productOptions);
            databaseWriter.AddDelimitersToFormulaBook(formulaBookId, melbezaDatabaseConverterData.DelimiterSettings);
        }

        private void BuildVersion2FormulaBook(IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IProductNamesSQL productOptions, string connectionString)
        {
            // Only the WPF writer app exports the converter data as fb.json, and it does so before
            // touching SQL Server. If that write throws, nothing reaches the database.
            if (_applicationType == EApplicationType.FormulaBookWriterWpf)
            {
                WriteFormulabookJson(melbezaDatabaseConverterData);
            }

            var databaseWriter = _databaseWriterFactory.CreateVersion2DatabaseWriter(connectionString);

            databaseWriter.AddDatabase(_databaseToAdd);
            // Can sizes and the default can index come from CanSizeIniFactory for this database,
            // not from the converter data.
            var canSizes = new CanSizeIniFactory().CreateCanSizeIni(_databaseToAdd);
            databaseWriter.AddCansizes(canSizes.Cans, canSizes.DefaultCanSizeIndex);
            // The product names object is passed as the IProductNamesCollector it implements.
            databaseWriter.AddFormulas(melbezaDatabaseConverterData, productOptions, _databaseToAdd);
            databaseWriter.AddDelimitersToDatabase(melbezaDatabaseConverterData.DelimiterSettings);
            // UPCs are written only on this Version2 converter-data path.
            databaseWriter.AddUPCs(melbezaDatabaseConverterData);
        }

        private void WriteFormulabookJson(IMelbezaDatabaseConverterData melbezaDatabaseConverterData)
        {
            var settings = new JsonSerializerSettings()
            {
                // needed to serialize derived classes
                TypeNameHandling = TypeNameHandling.Auto
            };

            var output = JsonConvert.SerializeObject(melbezaDatabaseConverterData, Formatting.Indented, settings);
            // fb.json holds the SimpleAES output string, not the JSON itself.
            var encryptedOutput = new SimpleAES().EncryptToString(output);
            var formulabookJsonFileName = Path.Combine(_databaseToAdd.Path, "fb.json");
            // WriteAllText replaces any existing fb.json in the database folder.
            File.WriteAllText(formulabookJsonFileName, encryptedOutput);

            Log.Info("Converter data written to " + formulabookJsonFileName);
        }

        private void BuildVersion1FormulaBookFromRaima(IList<IColorItem> colorItems, IDictionary<IColorItem, IList<Formula>> allFormulas, List<SoldaTix.ProductOptions.ProductOptions> productOptions, IProductNames productNames, string connectionString)
        {
            var sqlAdder = _databaseWriterFactory.CreateVersion1DatabaseWriter(connectionString);
            var formulaBookId = sqlAdder.AddFormulaBook(_databaseToAdd);
            sqlAdder.AddCansizesForDatabase(_databaseToAdd, formulaBookId);
            // Unlike the converter-data path, no delimiters are written for Version1 books built
            // from Raima data.
            sqlAdder.AddFormulas(formulaBookId, colorItems, allFormulas, productOptions, productNames);
        }

        private void BuildVersion2FormulaBookFromRaima(IList<IColorItem> colorItems, IDictionary<IColorItem, IList<Formula>> allFormulas, List<SoldaTix.ProductOptions.ProductOptions> productOptions, IProductNames productNames, string connectionString, IDatabase database, int totalNumberFormulas)
        {
            var databaseWriter = _databaseWriterFactory.CreateVersion2DatabaseWriter(connectionString);

            databaseWriter.AddDatabase(_databaseToAdd);
            var canSizes = new CanSizeIniFactory().CreateCanSizeIni(_databaseToAdd);
            databaseWriter.AddCansizes(canSizes.Cans, canSizes.DefaultCanSizeIndex);
            // The reset sits between the can sizes and the formulas, so every formula is written
            // after it.
            databaseWriter.ResetDatabaseIDs();
          
            databaseWriter.AddFormulas(colorItems, allFormulas, productOptions, productNames, database, totalNumberFormulas);

            // This check runs after AddFormulas has already been called. With an empty dictionary
            // it throws here rather than failing on entry 0 below.
            if (allFormulas.Count == 0)
            {
                Log.Error("Could not convert this database because there are zero Color items");
                throw new System.ApplicationException("Could not convert this database because there are zero Color items");
            }
            // Delimiters come from the first formula of the dictionary's first enumerated entry.
            // An empty formula list for that color throws in GetDelimiterDataFromFirstFormula.
            databaseWriter.AddDelimitersToDatabase(GetDelimiterDataFromFirstFormula(allFormulas.AsList()[0].Value));
        }

        /// <summary>
        /// Copies one formula's delimiter settings into FormulaDisplaySettings and throws
        /// ApplicationException on an empty list. Only index 0 is ever read. Units pass through
        /// ToStringEnglish; the minor unit goes to ShotSize, and the sub-minor units go to the
        /// Value properties.
        /// </summary>
        public static FormulaDisplaySettings GetDelimiterDataFromFirstFormula(IList<Formula> formulas)
        {
            if (formulas.Count == 0)
            {
                Log.Error("Could not convert this database because there are zero formulas");
                throw new System.ApplicationException("Could not convert this database because there are zero formulas");
            }

            var firstNonNullFormula = formulas[0];
            var delimiters = firstNonNullFormula.Delimiters;

            var delimiterData = new FormulaDisplaySettings()
            {
                MajorUnit = delimiters.MajorUnit.ToStringEnglish(),
                MajorPrefix = delimiters.MajorPrefix,
                MajorSuffix = delimiters.MajorSuffix,
                MajorTitle = delimiters.MajorTitle,
                ShotSize = delimiters.MinorUnit.ToStringEnglish(),
                MinorPrefix = delimiters.MinorPrefix,
                MinorSuffix = delimiters.MinorSuffix,
                MinorTitle = delimiters.MinorTitle,
                SubMinorValue = delimiters.SubMinorUnit.ToStringEnglish(),
                SubMinorPrefix = delimiters.SubMinorPrefix,
                SubMinorSuffix = delimiters.SubMinorSuffix,
                SubMinorTitle = delimiters.SubMinorTitle,
                SubSubMinorValue = delimiters.SubSubMinorUnit.ToStringEnglish(),
                SubSubMinorPrefix = delimiters.SubSubMinorPrefix,
                SubSubMinorSuffix = delimiters.SubSubMinorSuffix,
                SubSubMinorTitle = delimiters.SubSubMinorTitle,
                TerminationString = delimiters.TerminationString
            };
            return delimiterData;
        }

        /// <summary>
        /// Shared by all instances and also used by the static GetDelimiterDataFromFirstFormula.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(DatabaseSyncItem));

        /// <summary>
        /// Builds the book from data read through the formula book DAO. The connection string uses
        /// the applicationType argument, not _applicationType. Load failures and build failures
        /// each log and end the method, and the finally cleanup runs in every case.
        /// </summary>
        public void AddNewFormulaBookToSqlServer(EApplicationType applicationType)
        {
            var connectionString = SqlConnectionProvider.GetConnectionStringForDatabase(applicationType, _databaseToAdd.SqlServerDatabaseName());
            try
            {
                Log.InfoFormat("AddingRaimaFormulaBookToSqlserver database name {0} part: {1} version: {2}", _databaseToAdd.Name, _databaseToAdd.Part, _databaseToAdd.Version);
                Log.Info("Loading formula and colors from Raima");

                IList<IColorItem> colorItems;
                IDictionary<IColorItem, IList<Formula>> formulas;
                int totalFormulas;
                try
                {
                    // Load errors are logged with the message only, without the exception object.
                    this.LoadAllColorsItemsForFormulaBook(out colorItems, out formulas, out totalFormulas);
                } catch (System.Exception ex )
                {
                    Log.Error("There was a problem loading colors for formula book " + _databaseToAdd.Part + " Message " + ex.Message);
                    return;
                }

                Log.InfoFormat("Raima data loaded. Processing {0} coloritems", colorItems.Count);
                try
                {
                    List<SoldaTix.ProductOptions.ProductOptions> productOptions;
                    IProductNames productNames;
                    try
                    {
                        // Product options come from the SQL product names for the book's path, and
                        // product names come separately from ProductNameFactory. Either failing
                        // stops the conversion before anything is written.
                        productOptions = _productNamesIOFactory.CreateSQLProductNames(_databaseToAdd.Path).LoadFromDatabase();
                        productNames = _productNameFactory.LoadProductNames(_databaseToAdd);
                    }
                    catch (System.Exception e)
                    {
                        Log.Error("Could not process " + _databaseToAdd.Path + " Due to error " + e.Message, e);
                        return;
                    }

                    // Exceptions from the schema switch and the writers, including the zero-color
                    // and zero-formula checks, land in the outer catch below.
                    BuildFormulaBookFromRaimaData(_formulaBookSchema, connectionString, _databaseToAdd, colorItems, formulas, productOptions, productNames,  totalFormulas);
                }
                catch (System.Exception e)
                {
                    Log.Error("Could not process " + _databaseToAdd.Path + " Due to error " + e.Message, e);
                    return;
                }

                // Logged only when the build returned without an exception.
                Log.Info("Data loaded, saving to sql server");
            }
            finally
            {
               
                using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();
                        // Same SMO cleanup as the converter-data overload. It runs even after the
                        // early returns above.
                        var serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(sqlConnection.ConnectionString));
                        try
                        {
                        
                        var server = new Microsoft.SqlServer.Management.Smo.Server(serverConnection);
                        try
                        {
                            ThreadUtils.RunActionWaitIfException(() => server.KillAllProcesses(_databaseToAdd.SqlServerDatabaseName()), 5, 5000);
                        }
                        catch (System.Exception ex)
                        {
                            Log.Warn(string.Format("Exception attempting to kill all server processes for database {0}", _databaseToAdd.SqlServerDatabaseName()), ex);
                        }
                        }
                        finally
                        {
                            serverConnection.Disconnect();
                             sqlConnection.CloseIgnoreException();
                        }
                    }
                
            }
        }

        private void LoadAllColorsItemsForFormulaBook(out IList<IColorItem> colorItems, out IDictionary<IColorItem, IList<Formula>> formulas, out int totalFormulas)
        {
            Log.Info(string.Format("Loading all color items for formulabook [{0}]", _databaseToAdd));
            // The DAO returns the color items and fills the per-color formula lists and the total
            // formula count through out parameters.
            colorItems = _formulaBookDao.GetColorsItemsFormulasForFormulaBook(_databaseToAdd, out formulas, out totalFormulas);
        }
    }
}
