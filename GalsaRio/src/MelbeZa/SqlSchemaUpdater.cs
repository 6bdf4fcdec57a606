/*
 * Converts a formula book or fandeck stored as Raima files, or an older SQL schema, into the
 * schema 2 SQL Server layout, and checks or patches SQL databases already in place.
 * UpdateSqlDatabase is the main path: it backs up any existing SQL files, picks the Raima or
 * schema 1 converter, then shrinks and rebuilds indexes. Both converters drop or create tables
 * through SMO scripts from the writer factory and fill them through a schema 2 writer. For the
 * MelbeZa application type the database is attached before work and detached after it. The two
 * progress events are handed down to every reader and writer so they can report progress
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using log4net;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.DatabaseUtils;
using SoldaTix.Fandeck;
using SoldaTix.ProductNames;
using SoldaTix.ProductOptions;
using RaimaNet.Dao;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using SoldaTix.Utility;
using GalsaRio.ProductNames;
using GalsaRio.Properties;

namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// Moves a formula book or fandeck from Raima files, or from the first SQL layout, into the
    /// second SQL layout, and checks or patches an existing SQL database in place. MelbeZa
    /// databases are attached for the work and detached afterwards; other application types are
    /// left as the connection provider finds them.
    /// </summary>
    public class SqlSchemaUpdater : ISqlSchemaUpdater
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SqlSchemaUpdater));

        /// <summary>
        /// Opens the per-path SQL product names used by both converters; the Raima path loads them
        /// into a list, while the schema 1 path hands the object itself to the writer.
        /// </summary>
        private readonly IProductNamesSQLFactory _productNamesIOFactory;
        /// <summary>
        /// Reads colour items and formulas out of Raima files; it is only used when Raima files are
        /// present.
        /// </summary>
        private readonly IRaimaDao _raimaFormulaBookDao;
        private readonly ProductNameFactory _productNameFactory;
        /// <summary>
        /// Loads all schema 1 data into memory so the old tables can be dropped before the new ones
        /// are filled.
        /// </summary>
        private readonly IFormulaBookSqlReader _formulaBookSqlReader;
        /// <summary>
        /// Supplies the SQL script text, used as format strings, and the schema 2 writers.
        /// </summary>
        private readonly MelbezaDatabaseWriterFactory _databaseFactory;
        private readonly IFandeckDao _raimaFandeckDao;
        private readonly IFandeckDao _sqlFandeckDao;

        /// <summary>
        /// Passed as-is to the DAOs, readers and writers; the percent values come from them, not
        /// from this class.
        /// </summary>
        public event GenericEventWithIntHandler SaveProgressPercentChanged;
        public event GenericEventWithStringHandler BusyTextChanged;

        /// <summary>
        /// The three DAOs are taken from the factory once here, while the reader and the writer
        /// factory are built directly rather than injected.
        /// </summary>
        public SqlSchemaUpdater(IProductNamesSQLFactory productNamesIOFactory, IDaoFactory daoFactory, ProductNameFactory productNameFactory)
        {
            _productNamesIOFactory = productNamesIOFactory;
            _raimaFormulaBookDao = daoFactory.CreateRaimaDao();
            _productNameFactory = productNameFactory;
            _raimaFandeckDao = daoFactory.CreateRaimaFandeckDao();
            _sqlFandeckDao = daoFactory.CreateDualGeometryFandeckDao();
            _formulaBookSqlReader = new FormulaBookSqlReader();
            _databaseFactory = new MelbezaDatabaseWriterFactory();
        }

        public void RestoreBackedUpSQLDatabase(IDatabase db, EApplicationType applicationType)
        {
            Log.Info("Attempting to restore backed up MDF file");
            // A detach failure is logged and ignored so that the copy is still attempted when the
            // database was not attached. The copy can only overwrite the MDF while SQL Server no
            // longer holds the file open.
            try
            {
                db.Detach(applicationType);
            }
            catch (Exception e)
            {
                Log.Warn("Unable to detach the database before restoring its MDF file", e);
            }
            // The backup is expected next to the MDF with ".bak" added, so a file named X.mdf is
            // restored from X.mdf.bak.
            string backupFile = db.MDFName() + ".bak";
            string mdfFile = db.MDFName();
            // With no backup file the method returns quietly and leaves the current MDF as it is.
            if (File.Exists(backupFile))
            {
                File.Copy(backupFile, mdfFile, true);
                Log.Info("Restored backed up MDF file.");
            }
        }

        /// <summary>
        /// Only checks for the SQL Server files on disk; the application type is not used and
        /// nothing connects to the server.
        /// </summary>
        public bool DoesSqlDatabaseExist(IDatabase db, EApplicationType applicationType)
        {
            return db.IsSQLServerDatabaseFilesExist();
        }

        public bool UpdateSqlDatabaseFandeck(IDatabase db, EApplicationType applicationType)
        {
            if (db.IsSQLServerDatabaseFilesExist())
            {
                // If the database is already SQL, do not touch it.
                return true;
            }
            else if (!db.IsRaimaDatabaseFilesExist())
            {
                // A database with neither SQL nor Raima files has nothing to convert, so this is
                // raised outside the try and reaches the caller rather than giving false.
                throw new ApplicationException("Cannot convert database with no Raima or SQL files");
            }

            // get a list of fandeck colors from the raima fandeck installer
            try
            {
                // Every colour is read into memory before any SQL fandeck is created, so a read
                // failure returns false with nothing written on the SQL side.
                List<FandeckColor> colorList = ListUtils.AsList(_raimaFandeckDao.GetFandeckColorsForFandeck(db, null, SaveProgressPercentChanged, BusyTextChanged, Strings.AnalyzingDatabaseForConversion, Strings.PreparingToConvertRecords, Strings.ReadingRecordXofY));
                // create a new fandeck (do not worry about pre-existing one since we only get here when the DB is not
                // already in SQL server format)
                _sqlFandeckDao.CreateFandeck(db.Path, db.Name, db.Part, db.Version);
                // add color data to the new fandeck
                _sqlFandeckDao.AddFandeckColors(db.Path, colorList, null, SaveProgressPercentChanged, BusyTextChanged);
            }
            catch (Exception err)
            {
                Log.Error("Raima to sql fandeck conversion failed", err);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false on any failure during conversion, shrink or index rebuild. When that
        /// happens a MelbeZa database is left attached, because the detach at the end is skipped.
        /// </summary>
        public bool UpdateSqlDatabase(IDatabase databaseToConvert, EApplicationType applicationType)
        {
            // Both strings are built before the branch: the server string is only needed when a
            // new database file must be created, and the database string is used for the
            // conversion itself.
            string serverConnectionString = BuildServerConnectionString(applicationType);
            string databaseConnectionString = BuildDatabaseConnectionString(databaseToConvert, applicationType);
            // When both SQL and Raima files exist, the SQL database is backed up here and is then
            // rebuilt from the Raima data below.
            if (databaseToConvert.IsSQLServerDatabaseFilesExist())
            {
                // Only MelbeZa needs an explicit attach before the backup and the conversion can
                // reach the database.
                if (applicationType == EApplicationType.MelbeZa) // DISPENSER
                {
                    _ = databaseToConvert.Attach(applicationType);
                }
                // The conversion is about to do destructive things, let's back up now
                try
                {
                    databaseToConvert.BackupDatabaseToInstallFolder(applicationType);
                }
                catch (Exception err)
                {
                    Log.Error($"Unable to backup sql server database before conversion to schema 2 for database [{databaseToConvert.Part}]. Conversion of the database will continue without backup.", err);
                }
                // fall through to continue with conversion, whether backup worked or not
            }
            try
            {
                // Raima files take precedence; the schema 1 path is only taken when they are
                // absent, and it expects the SQL database to be reachable through the database
                // connection string.
                if (DatabaseHasOriginalRaimaData(databaseToConvert))
                {
                    ConvertRaimaToSchema2(serverConnectionString, databaseConnectionString,databaseToConvert);
                }
                else
                {
                    ConvertSchema1ToSchema2(databaseConnectionString, databaseToConvert);
                }
                // Shrink runs after the bulk writes, and RecreateIndexes shrinks once more after
                // its rebuilds, so the file is compacted twice.
                databaseToConvert.ShrinkDatabase(applicationType);
                Stopwatch stopwatch = Stopwatch.StartNew();
                Log.Info("Rebuilding table indexes");
                RecreateIndexes(databaseToConvert, applicationType);
                stopwatch.Stop();
                Log.Info("Rebuilding complete. Elapsed time: " + stopwatch.Elapsed);

                if (applicationType == EApplicationType.MelbeZa) // DISPENSER
                {
                    // This detach is inside the try, so it only runs when conversion, shrink and
                    // rebuild all succeed.
                    databaseToConvert.Detach(applicationType);
                }
                
            }
            catch (Exception e)
            {
                Log.Error(nameof(UpdateSqlDatabase), e);
                return false;
            }
            return true;
        }

        private static bool DatabaseHasOriginalRaimaData(IDatabase databaseToConvert)
        {
            return databaseToConvert.IsRaimaDatabaseFilesExist();
        }

        private void ConvertRaimaToSchema2(string serverConnectionString, string databaseConnectionString, IDatabase databaseToConvert)
        {
            Log.Info("Loading formula and colors from Raima");
            // Returns the colour items and, through out parameters, the formulas for each item and
            // their total count, which AddFormulas uses later.
            IList<IColorItem> colorItems = _raimaFormulaBookDao.GetColorsItemsFormulasForFormulaBook(databaseToConvert, SaveProgressPercentChanged, BusyTextChanged,
                Strings.AnalyzingDatabaseForConversion, Strings.PreparingToConvertRecords, Strings.ReadingRecordXofY,
                out IDictionary<IColorItem, IList<Formula>> colorItemFormulas, out int totalFormulaCount);
            Log.InfoFormat("Raima data loaded. Processing {0} coloritems and {1} formulas", colorItems.Count, totalFormulaCount);

            // The check is on the formula dictionary, not on colorItems, and it is needed for the
            // first-entry lookup further down, which would fail on an empty dictionary.
            if (colorItemFormulas.Count == 0)
            {
                Log.Error("Could not convert this database because there are zero Color items");
                throw new ApplicationException("Could not convert this database because there are zero Color items");
            }

            List<ProductOptions> productNames = _productNamesIOFactory.CreateSQLProductNames(databaseToConvert.Path).LoadFromDatabase();
            IProductNames raimaDbProductNames = _productNameFactory.LoadProductNames(databaseToConvert);
            // The writer is built before the tables exist but is only used after they have been
            // dropped and recreated or newly created.
            IFormulaSqlAdderSchema2 databaseWriter = _databaseFactory.CreateVersion2DatabaseWriter(databaseConnectionString, SaveProgressPercentChanged, BusyTextChanged);
            // An MDF file on disk means a SQL database is already there, so its tables are dropped
            // and recreated in place; otherwise a new database is created through the server
            // connection, because the database itself does not exist yet.
            if (DoesSchema1DatabaseAlreadyExist(databaseToConvert))
            {
                DropOldSchemaTables(databaseConnectionString, databaseToConvert);
                CreateNewSchemaTables(databaseConnectionString, databaseToConvert);
            }
            else
            {
                CreateNewFormulaBookDatabase(serverConnectionString, databaseToConvert, EFormulaBookSchema.Version2);
            }

            databaseWriter.AddDatabase(databaseToConvert);
            ICanSizeINI canSizeIni = new CanSizeIniFactory().CreateCanSizeIni(databaseToConvert);
            databaseWriter.AddCansizes(canSizeIni.Cans, canSizeIni.DefaultCanSizeIndex);
            // In this path IDs are reset after the can sizes and before the formulas; the schema 1
            // path in PopulateNewSchemaData makes no such call.
            databaseWriter.ResetDatabaseIDs();
            databaseWriter.AddFormulas(colorItems, colorItemFormulas, productNames, raimaDbProductNames, databaseToConvert, totalFormulaCount);
            // The delimiter settings are taken from the formulas of the first dictionary entry
            // only; the zero-count check above is what keeps this index valid.
            databaseWriter.AddDelimitersToDatabase(DatabaseSyncItem.GetDelimiterDataFromFirstFormula(ListUtils.AsList(colorItemFormulas)[0].Value));
            // A default UPC set is created and its new ID is used straight away to load the base
            // barcodes into it.
            int upcSetId = databaseWriter.AddUPCSet(Strings.Default, true);
            databaseWriter.AddUPCValuesFromBaseBarcodesXml(upcSetId, databaseToConvert);
        }

        /// <summary>
        /// Decides only by whether the MDF file exists; nothing is queried on the server.
        /// </summary>
        private bool DoesSchema1DatabaseAlreadyExist(IDatabase database)
        {
            return File.Exists(database.MDFName());
        }

        private void ConvertSchema1ToSchema2(string connectionString, IDatabase databaseToConvert)
        {
            // All data is loaded before the drop, so a failure while reading leaves the old tables
            // untouched; after the drop the in-memory copy is the only source until
            // PopulateNewSchemaData finishes.
            IMelbezaDatabaseConverterData databaseControllerData = _formulaBookSqlReader.LoadFormulaBookData(databaseToConvert, connectionString, SaveProgressPercentChanged, BusyTextChanged);
            DropOldSchemaTables(connectionString, databaseToConvert);
            CreateNewSchemaTables(connectionString, databaseToConvert);
            PopulateNewSchemaData(connectionString, databaseToConvert, databaseControllerData);
        }

        private static string BuildDatabaseConnectionString(IDatabase databaseToConvert, EApplicationType applicationType)
        {
            return SqlConnectionProvider.GetConnectionStringForDatabase(applicationType, databaseToConvert
                                                            .SqlServerDatabaseName());
        }

        private static string BuildServerConnectionString(EApplicationType applicationType)
        {
            return SqlConnectionProvider.GetConnectionString(applicationType);
        }

        /// <summary>
        /// The opened connection only supplies its connection string to a new
        /// Microsoft.Data.SqlClient connection for SMO; the script runs through SMO's connection
        /// context with the database name put in place of {0}.
        /// </summary>
        private  void DropOldSchemaTables(string connectionString, IDatabase database)
        {
            string databaseName = database.SqlServerDatabaseName();
            Log.Info("Dropping all old schema tables...");
            Log.Info("Removing database constraints...");
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                Server server = new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(connection.ConnectionString)));
                string dropTablesSql = string.Format(_databaseFactory.GetDropTablesSqlScript(), databaseName);
                _ = server.ConnectionContext.ExecuteNonQuery(dropTablesSql);
            }
        }

        /// <summary>
        /// Assumes the database is already attached; if the server does not list it, this only logs
        /// and returns, creating no tables.
        /// </summary>
        private void CreateNewSchemaTables(string connectionString, IDatabase database)
        {
            string databaseName = database.SqlServerDatabaseName();
            Log.Info("Converting database for " + database.Name);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                Server server = new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(connection.ConnectionString)));

                if (!server.Databases.Contains(databaseName))
                {
                    Log.Info("Unable to locate database for part # " + databaseName);
                    return;
                }
                Log.Info("Executing SQL to create database");
                // Only {0} is filled here, whereas CreateNewFormulaBookDatabase also passes the
                // formulabook folder as {1} to the same script.
                string createSql = string.Format(_databaseFactory.GetCreateSqlDatabaseVersion2Script(), databaseName);
                _ = server.ConnectionContext.ExecuteNonQuery(createSql);
                Log.Info("Database created.");
                // The recovery model is set after the tables exist, on every successful run of
                // this method.
                server.SetSimpleRecoveryModel(databaseName);
            }
        }

        /// <summary>
        /// Fills tables in the same order as the Raima path (database, can sizes, formulas,
        /// delimiters, UPC set and barcodes) but takes formulas and delimiters from the loaded
        /// schema 1 data.
        /// </summary>
        private void PopulateNewSchemaData(string connectionString, IDatabase databaseToConvert, IMelbezaDatabaseConverterData melbezaDatabaseConverterData)
        {
            IFormulaSqlAdderSchema2 databaseWriter = _databaseFactory.CreateVersion2DatabaseWriter(connectionString, SaveProgressPercentChanged, BusyTextChanged);
            IProductNamesSQL productNames = _productNamesIOFactory.CreateSQLProductNames(databaseToConvert.Path);

            databaseWriter.AddDatabase(databaseToConvert);
            ICanSizeINI canSizeIni = new CanSizeIniFactory().CreateCanSizeIni(databaseToConvert);
            databaseWriter.AddCansizes(canSizeIni.Cans, canSizeIni.DefaultCanSizeIndex);
            databaseWriter.AddFormulas(melbezaDatabaseConverterData, productNames, databaseToConvert);
            databaseWriter.AddDelimitersToDatabase(melbezaDatabaseConverterData.DelimiterSettings);
            int upcSetId = databaseWriter.AddUPCSet(Strings.Default, true);
            databaseWriter.AddUPCValuesFromBaseBarcodesXml(upcSetId, databaseToConvert);
        }

        public bool IsSqlSchemaCurrent(IDatabase db, EApplicationType applicationType)
        {
            // Absent files give false without any connection or attach.
            if (!DoesSqlDatabaseExist(db, applicationType))
            {
                return false;
            }
            string connectionString = BuildDatabaseConnectionString(db, applicationType);

            // Only MelbeZa is attached here; other types must already be reachable through the
            // connection string.
            if ((applicationType == EApplicationType.MelbeZa) && (!db.Attach(applicationType))) // dispenser
            {
                Log.Error("Unable to attach database! This will be bad now.");
                return true;
            }
            // The MELBEZADATABASE table is the marker for schema 2. Its presence alone decides
            // the result.
            bool result = DatabaseExtensions.SqlTableExists("MELBEZADATABASE", connectionString);
            // Detaching after the check returns a MelbeZa database to its detached state, matching
            // the attach above.
            if (applicationType == EApplicationType.MelbeZa) // Dispenser
            {
                db.Detach(applicationType);
            }
            return result;
        }

        public void CreateNewFormulaBookDatabase(string connectionString, IDatabase database, EFormulaBookSchema formulaBookSchema)
        {
            // The database files are placed in a "formulabook" folder under the database path,
            // passed to the create scripts as {1}.
            string dbDirPath = Path.Combine(database.Path, "formulabook");
            string mdfFilename = database.MDFName();
            string ldfFilename = database.LDFName();
            string databaseName = database.SqlServerDatabaseName();

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                Server server = new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(connection.ConnectionString)));

                // An existing server database of the same name is dropped through SMO; if that
                // fails with FailedOperationException, DatabaseUtility.RemoveDatabase is tried
                // instead.
                if (server.Databases.Contains(databaseName))
                {
                    //Detach Database
                    try
                    {
                        Log.Info("Detaching Existing Database " + databaseName);
                        Microsoft.SqlServer.Management.Smo.Database db = server.Databases[databaseName];
                        if (db != null)
                        {
                            db.Drop();
                        }
                        Log.Info("Database detached");
                    }
                    catch (FailedOperationException foe)
                    {
                        Log.Warn("Not able to detach " + databaseName, foe);
                        DatabaseUtility.RemoveDatabase(databaseName, connectionString);
                    }
                }

                //Check MDF and LDF
                if (File.Exists(mdfFilename))
                {
                    Log.Info("Previous MDF file exists for " + databaseName + ". Attempting to delete ");
                    File.Delete(mdfFilename);
                }
                if (File.Exists(ldfFilename))
                {
                    Log.Info("Previous LDF file exists for " + databaseName + ".  Attempting to delete ");
                    File.Delete(ldfFilename);
                }

                // Create the database
                Log.Info("Executing SQL to create database");
                string createSQL = null;

                // The drop and the file deletion above have already happened when the Raima or
                // default cases throw, so an unsupported schema still removes the existing
                // database.
                switch (formulaBookSchema)
                {
                    case EFormulaBookSchema.Raima:
                        throw new ApplicationException("Cannot Create a SQL database using Raima Formula Book Schema");

                    case EFormulaBookSchema.Version1:
                        createSQL = string.Format(_databaseFactory.GetCreateSqlDatabaseVersion1Script(), databaseName, dbDirPath);
                        _ = server.ConnectionContext.ExecuteNonQuery(createSQL);
                        break;

                    case EFormulaBookSchema.Version2:
                        // Schema 2 runs two scripts in order: the first creates the database, the
                        // second creates its tables, both formatted with name and folder.
                        createSQL = string.Format(_databaseFactory.GetCreateMelbezaSqlDatabaseScript(), databaseName, dbDirPath);
                        _ = server.ConnectionContext.ExecuteNonQuery(createSQL);
                        createSQL = string.Format(_databaseFactory.GetCreateSqlDatabaseVersion2Script(), databaseName, dbDirPath);
                        _ = server.ConnectionContext.ExecuteNonQuery(createSQL);
                        break;

                    default:
                        throw new ApplicationException($"The Formula Book Schema [{formulaBookSchema}] is not supported by this version of software");
                }

                Log.Info("Database created.");
                // Runs after either successful case, since the failing cases throw before reaching
                // it.
                server.SetSimpleRecoveryModel(databaseName);
            }
        }

        /// <summary>
        /// Runs through a new connection to the database itself, so the database must already be
        /// attached or reachable for the given application type.
        /// </summary>
        public static void RecreateIndexes(IDatabase input, EApplicationType applicationType)
        {
            using (SqlConnection connection = input.CreateNewSqlConnection(applicationType))
            {
                connection.Open();

                // sp_msforeachtable runs the command once per table with ? replaced by the table
                // name; WITH CHECK CHECK CONSTRAINT all turns on every constraint again and checks
                // existing rows against it.
                using (SqlCommand command = new SqlCommand("sp_msforeachtable", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // 15 * 60 gives 900 seconds, the timeout used for each command in this method.
                    command.CommandTimeout = 15 * 60;
                    _ = command.Parameters.AddWithValue("@command1", "ALTER TABLE ? WITH CHECK CHECK CONSTRAINT all");
                    _ = command.ExecuteNonQuery();
                }
                // Each named index is rebuilt by its own command; if one index or table is absent
                // the SqlException stops the rest, including the final shrink.
                using (SqlCommand command = new SqlCommand("Alter Index  FormulaIdIndex On dbo.ALLOWEDCANSIZES REBUILD", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
                using (SqlCommand command = new SqlCommand("Alter Index  CanIndexIndex On dbo.CANSIZES REBUILD", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
                using (SqlCommand command = new SqlCommand("Alter Index  CanVolumeIndex On dbo.CANSIZES REBUILD", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
                using (SqlCommand command = new SqlCommand("Alter Index  ColorName On dbo.Colors REBUILD", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
                using (SqlCommand command = new SqlCommand("Alter Index  ColorNameColorNumber On dbo.Colors REBUILD", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
                using (SqlCommand command = new SqlCommand("Alter Index  NativeCanSizeIdIndex On dbo.FORMULAS REBUILD", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
                using (SqlCommand command = new SqlCommand("Alter Index  OptionsBase On dbo.PRODUCTLINES REBUILD", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
                using (SqlCommand command = new SqlCommand("Alter Index  OptionsIndex On dbo.PRODUCTLINES REBUILD", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
                using (SqlCommand command = new SqlCommand("Alter Index  ProductLineName On dbo.PRODUCTLINES REBUILD", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
                using (SqlCommand command = new SqlCommand("Alter Index  ProductNameOptions On dbo.PRODUCTLINES REBUILD", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
                ServerConnection serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(connection.ConnectionString));

                Server server = new Server(serverConnection);

                // Shrink(1, ...) asks SQL Server to leave about 1 percent free space in the files
                // after the rebuilds.
                server.Databases[input.SqlServerDatabaseName()].Shrink(1, ShrinkMethod.Default);
            }
        }
        public void SetMelbezaDatabaseReadWrite()
        {
            // Uses the fixed MelbeZa connection and database name from settings and ignores the
            // application type.
            using (SqlConnection connection = new SqlConnection(Settings.Default.MelbeZaConnectionString1))
            {
                connection.Open();
                // The database name MelbeZa is written into the statement, so it does not follow
                // the name held in the connection string.
                using (SqlCommand command = new SqlCommand("ALTER DATABASE MelbeZa SET READ_WRITE", connection))
                {
                    command.CommandTimeout = 15 * 60;
                    _ = command.ExecuteNonQuery();
                }
            }
        }

        public void CheckIsDatabaseSpectroModelMissing(EApplicationType applicationType, IDatabase database)
        {
            string connectionString = BuildDatabaseConnectionString(database, applicationType);
            // Only dispenser databases that already have SQL files are touched; in every other
            // case the method does nothing.
            if (database.IsSQLServerDatabaseFilesExist() && database.Type == EDatabaseType.Dispenser)
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    Server server = new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(connection.ConnectionString)));
                    // The table is found through the name derived from the part number, while the
                    // connection string above was built from SqlServerDatabaseName; both must name
                    // the same database.
                    Table table = server.Databases[DatabaseUtility.GetDatabaseNameFromPartNumber(database.Part)].Tables["FORMULATIONINFOFILES"];
                    // The column is added only when missing, so repeated calls change nothing once
                    // it exists.
                    if (!table.Columns.Contains("SpectroModel"))
                    {
                        // Added as a nullable NVARCHAR(MAX) with a default constraint of an empty
                        // string, so existing rows need no value to be supplied; table.Alter sends
                        // the change to the server.
                        Column spectroModelCol = new Column(table, "SpectroModel", DataType.NVarCharMax);
                        spectroModelCol.Nullable = true;
                        spectroModelCol.AddDefaultConstraint();
                        spectroModelCol.DefaultConstraint.Text = "''";
                        table.Columns.Add(spectroModelCol);
                        table.Alter();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Key of product name and base name, with value equality so it can be used in hashed
    /// collections.
    /// </summary>
    internal struct UniqueProductLines
    {
        public string ProductName { get; set; }
        public string BaseName { get; set; }

        public bool Equals(UniqueProductLines other)
        {
            // Uses static object.Equals, so two null names count as equal and a null name never
            // equals a non-null one.
            return Equals(other.ProductName, ProductName) && Equals(other.BaseName, BaseName);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            // The type check is exact, so only a boxed UniqueProductLines can match; any other
            // object gives false.
            if (obj.GetType() != typeof(UniqueProductLines))
            {
                return false;
            }

            return Equals((UniqueProductLines)obj);
        }

        public override int GetHashCode()
        {
            // A null name hashes as 0; for example, with ProductName hash 2 and BaseName hash 5
            // the result is (2 * 397) ^ 5 = 794 ^ 5 = 799.
            return ((ProductName != null ? ProductName.GetHashCode() : 0) * 397) ^ (BaseName != null ? BaseName.GetHashCode() : 0);
        }
    }

    /// <summary>
    /// Has no Equals or GetHashCode of its own, so comparisons use the default value-type equality
    /// over both fields.
    /// </summary>
    internal struct UniqueCanSizeId
    {
        public IDatabase Database { get; set; }

        public int CanSizeId { get; set; }
    }
}
