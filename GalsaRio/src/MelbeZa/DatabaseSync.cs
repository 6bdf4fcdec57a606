/*
 * Builds SQL Server copies of formula book databases through SMO, using a connection string chosen
 * by application type. Sync first drops unmatched SQL databases when IsShouldRemoveDatabases is
 * set and reattaches ones whose files exist. It then picks databases (all of them under
 * ForceOverwrite, otherwise those without SQL Server files) and either recreates each one and
 * queues a DatabaseSyncItem, or upgrades its schema in place. Queued items are filled only after
 * every database has been created. Load and RegenBarcodes work on a single database, and
 * RestartSqlServer stops and restarts one named service instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Microsoft.SqlServer.Management.Smo.Wmi;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.ProductNames;
using SoldaTix.DatabaseUtils;

namespace GalsaRio.MelbeZa
{
    public class DatabaseSync : IDisposable
    {
        // logger is static per class
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(DatabaseSync));

        /// <summary>
        /// When true, Sync recreates every listed database even if its SQL Server files exist, and
        /// Load deletes existing files before recreating.
        /// </summary>
        public Boolean ForceOverwrite { get; set; }
        /// <summary>
        /// The seven-argument list constructor, and the two constructors that chain to it, set this
        /// true. The converter-data constructors set it false, and the remaining two constructors
        /// leave it false.
        /// </summary>
        public Boolean IsShouldRemoveDatabases { get; set; } 

        /// <summary>
        /// Sync and RegenBarcodes enumerate this list, but only the list-taking constructors set
        /// it; every other constructor leaves it null.
        /// </summary>
        private readonly ReadOnlyCollection<IDatabase> _raimaFormulaBookDatabases;
        private readonly IFormulaBookDao _formulaBookDao;
        private readonly ProductNameFactory _productNameFactory;
        private readonly MelbezaDatabaseWriterFactory _databaseFactory;
        /// <summary>
        /// Selects which create scripts CreateSqlServerDatabase runs; the three-argument
        /// constructor leaves it at the enum's default value.
        /// </summary>
        private readonly EFormulaBookSchema _formulaBookSchema;
        private readonly EApplicationType _applicationType;
        /// <summary>
        /// Handed to DatabaseSyncItem by Load; it stays null for the list-based constructors.
        /// </summary>
        private readonly IMelbezaDatabaseConverterData _melbezaDatabaseConverterData;
        private readonly IDaoFactory _daoFactory;
        
        
        /// <summary>
        /// Builds a ProductNameFactory from the same schema and application type, plus a fresh
        /// writer factory, then delegates to the full list constructor.
        /// </summary>
        public DatabaseSync(ReadOnlyCollection<IDatabase> raimaFormulaBookDatabases, 
                            IFormulaBookDao formulaBookDao,
                            EFormulaBookSchema formulaBookSchema,
                            EApplicationType applicationType,
                            IDaoFactory daoFactory)
            : this(raimaFormulaBookDatabases, formulaBookDao, 
                new ProductNameFactory(new ProductNames.ProductNameGenerator(formulaBookSchema, applicationType)), 
                new MelbezaDatabaseWriterFactory(),
                formulaBookSchema,
                applicationType,
                daoFactory)
        {
        }


        /// <summary>
        /// Full list-based constructor; it leaves the converter data null and turns on removal of
        /// unmatched SQL databases.
        /// </summary>
        public DatabaseSync(ReadOnlyCollection<IDatabase> raimaFormulaBookDatabases,
                            IFormulaBookDao formulaBookDao, 
                            ProductNameFactory productNameFactory,
                            MelbezaDatabaseWriterFactory databaseFactory,
                            EFormulaBookSchema formulaBookSchema,
                            EApplicationType applicationType,
                            IDaoFactory daoFactory)
        {
            _raimaFormulaBookDatabases = raimaFormulaBookDatabases;
            _formulaBookDao = formulaBookDao;
            _productNameFactory = productNameFactory;
            _databaseFactory = databaseFactory;
            _formulaBookSchema = formulaBookSchema;
            _applicationType = applicationType;
            _daoFactory = daoFactory;
            _melbezaDatabaseConverterData = null;
            IsShouldRemoveDatabases = true;
        }

        /// <summary>
        /// Same as the full list constructor, except that the caller supplies the
        /// ProductNameFactory and a new writer factory is created here.
        /// </summary>
        public DatabaseSync(ReadOnlyCollection<IDatabase> raimaFormulaBookDatabases,
                            IFormulaBookDao formulaBookDao,
                            ProductNameFactory productNameFactory,
                            EFormulaBookSchema formulaBookSchema,
                            EApplicationType applicationType,
                            IDaoFactory daoFactory)

            : this(raimaFormulaBookDatabases, formulaBookDao, productNameFactory, 
            new MelbezaDatabaseWriterFactory(),
            formulaBookSchema, applicationType, daoFactory)
        {
        }

        /// <summary>
        /// Converter-data variant that creates its own writer factory and delegates to the full
        /// converter-data constructor.
        /// </summary>
        public DatabaseSync(IMelbezaDatabaseConverterData melbezaDatabaseConverterData, 
                            IFormulaBookDao formulaBookDao,
                            ProductNameFactory productNameFactory,
                            EFormulaBookSchema formulaBookSchema,
                            EApplicationType applicationType,
                            IDaoFactory daoFactory)

            : this(melbezaDatabaseConverterData, formulaBookDao, productNameFactory, 
            new MelbezaDatabaseWriterFactory(),
            formulaBookSchema, applicationType, daoFactory)
        {
            
        }

        /// <summary>
        /// Never sets the database list, so this instance suits Load rather than Sync, and it turns
        /// removal off.
        /// </summary>
        public DatabaseSync(IMelbezaDatabaseConverterData melbezaDatabaseConverterData, 
                            IFormulaBookDao formulaBookDao,
                            ProductNameFactory productNameFactory,
                            MelbezaDatabaseWriterFactory databaseFactory,
                            EFormulaBookSchema formulaBookSchema,
                            EApplicationType applicationType,
                            IDaoFactory daoFactory)
        {
            _formulaBookDao = formulaBookDao;
            _productNameFactory = productNameFactory;
            _databaseFactory = databaseFactory;
            _formulaBookSchema = formulaBookSchema;
            _applicationType = applicationType;
            _daoFactory = daoFactory;
            _melbezaDatabaseConverterData = melbezaDatabaseConverterData;
            IsShouldRemoveDatabases = false;
        }


        /// <summary>
        /// Leaves every field at its default; RestartSqlServer and Dispose are the only instance
        /// methods that read none of them.
        /// </summary>
        public DatabaseSync()
        {
        }

        /// <summary>
        /// Sets only the list, DAO, application type and a new writer factory; the product name
        /// factory and DAO factory stay null and the schema keeps its default.
        /// </summary>
        public DatabaseSync(ReadOnlyCollection<IDatabase> raimaFormulaBookDatabases, IFormulaBookDao formulaBookDao, EApplicationType applicationType)
        {
            _raimaFormulaBookDatabases = raimaFormulaBookDatabases;
            _formulaBookDao = formulaBookDao;
            _applicationType = applicationType;
            _databaseFactory = new MelbezaDatabaseWriterFactory();
        }

        /// <summary>
        /// Drops any same-named SQL database, deletes leftover data files, then runs the create
        /// scripts for _formulaBookSchema. The applicationType argument only chooses the connection
        /// string; the schema comes from the field, not a parameter.
        /// </summary>
        public void CreateSqlServerDatabase(IDatabase database, EApplicationType applicationType)
        {
            var connectionString = SqlConnectionProvider.GetConnectionString(applicationType);
            var mdfName = database.MDFName();
            var ldfName = database.LDFName();
            // Passed as {1} to the create scripts, with the database name as {0}; a database.Path
            // of C:\data gives C:\data\formulabook.
            var path = Path.Combine(database.Path, "formulabook");
            var dbName = database.SqlServerDatabaseName();

            Log.Info("Creating new database for " + database.Name);

            // check database to see if it is exist
            using (var conn = new SqlConnection(connectionString))
            {
                conn.Open();

                // SMO receives a new Microsoft.Data.SqlClient connection built from the same
                // connection string, so conn is used only to check that the server can be opened.
                var server = new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString)));

                if (server.Databases.Contains(dbName))
                {
                    try
                    {
                        Log.Info("Deatch Database " + dbName);
        
                        var db = server.Databases[dbName];
                        // The indexer result is still checked for null even though Contains
                        // returned true just before.
                        if (db != null) db.Drop();
                        Log.Info("Database deatached");
                    }
                    catch (FailedOperationException ex)
                    {
                        Log.Error("Not able to deatch " + database.Part, ex);
                        // If SMO cannot drop the database, removal by name through the utility is
                        // tried instead.
                        DatabaseUtility.RemoveDatabase(database.SqlServerDatabaseName(), connectionString);
                    }
                }


                // Files can remain when the drop failed or the server never knew the database, so
                // they are deleted before the create script runs.
                if (File.Exists(mdfName))
                {
                    Log.Info("MDF exist for " + dbName + " attempt to delete ");
                    File.Delete(mdfName);
                }

                if (File.Exists(ldfName))
                {
                    Log.Info("LDF exist for " + dbName + " attempt to delete ");
                    File.Delete(ldfName);
                }
                
                Log.Info("Executing SQL to create database");

                string sSql;

                // Raima and any unlisted schema throw before anything is created. Version1 runs
                // one script. Version2 runs the Melbeza create script first, then the Version2
                // script, with the same name and path.
                switch(_formulaBookSchema)
                {
                    case EFormulaBookSchema.Raima:
                        throw new ApplicationException("Cannot Create a SQL database using Raima Formula Book Schema");

                    case EFormulaBookSchema.Version1:
                        sSql = string.Format(_databaseFactory.GetCreateSqlDatabaseVersion1Script(), dbName, path);
                        server.ConnectionContext.ExecuteNonQuery(sSql);
                        break;

                    case EFormulaBookSchema.Version2:
                        sSql = string.Format(_databaseFactory.GetCreateMelbezaSqlDatabaseScript(), dbName, path);
                        server.ConnectionContext.ExecuteNonQuery(sSql);

                        sSql = string.Format(_databaseFactory.GetCreateSqlDatabaseVersion2Script(), dbName, path);
                        server.ConnectionContext.ExecuteNonQuery(sSql);
                        break;

                    default:
                        throw new ApplicationException(string.Format("The Formula Book Schema [{0}] is not supported by this version of software", _formulaBookSchema));
                }
                
                Log.Info("Database created.");

                // Any exception from the scripts above skips this step, so only a successfully
                // created database reaches it.
                server.SetSimpleRecoveryModel(dbName);
            }
        }

        public void Load(IDatabase database, EApplicationType appType)
        {
            // The delete happens only under ForceOverwrite; CreateSqlServerDatabase drops and
            // recreates the database in either case.
            if (database.IsSQLServerDatabaseFilesExist() && ForceOverwrite) database.Delete(appType);
            
            CreateSqlServerDatabase(database, appType);
            
            // appType drives the delete and create steps, but the sync item and its product-names
            // factory use the stored _applicationType.
            var databaseSyncItem = new DatabaseSyncItem(database, _formulaBookDao, _productNameFactory, _databaseFactory, _formulaBookSchema, new ProductNames.FormulaBookProductNamesIOFactory(_formulaBookSchema, _applicationType), _applicationType);

            databaseSyncItem.AddNewFormulaBookToSqlServer(_melbezaDatabaseConverterData);            
        }

        public void Sync(EApplicationType applicationType)
        {
            // Runs before reattaching, so the SQL databases that survive are the ones named in the
            // list or ones whose names lack the filter text.
            if (IsShouldRemoveDatabases)
            {
                RemoveDatabasesThatDontHaveMatchingRamiaDatabase(_raimaFormulaBookDatabases, applicationType);
            }
            
            // update or create sql server dbs that have their corrosponding raima db.

            // find databases that have sqlservers
            var withSQLServers = _raimaFormulaBookDatabases.Where(db => db.IsSQLServerDatabaseFilesExist());
            // withSQLServers is a deferred query, so the file check runs while the databases are
            // being reattached.
            VerifyThatSQLServersAreAttached(withSQLServers, applicationType); // because our detach fails sometimes, we need to try to reattach dbs that are there even

            // get the databases that need upgrading. Firstly the ones that don't already exist. and then the ones that need to be force overwritten
            IEnumerable<IDatabase> synchronizeableFormulaBookDatabases;
            // Example with ForceOverwrite false: a database that already has SQL Server files is
            // left out here and is never recreated.
            if (ForceOverwrite)
            {
                synchronizeableFormulaBookDatabases = _raimaFormulaBookDatabases;
            }
            else
            {
                // Also deferred, so the file check runs again in the loop below, after
                // reattaching.
                synchronizeableFormulaBookDatabases = _raimaFormulaBookDatabases.Where(db => !db.IsSQLServerDatabaseFilesExist());
            }

            List<DatabaseSyncItem> items = new List<DatabaseSyncItem>();
            ProductNames.FormulaBookProductNamesIOFactory formulaBookProductNamesIOFactory = new ProductNames.FormulaBookProductNamesIOFactory(_formulaBookSchema, _applicationType);

            foreach (var db in synchronizeableFormulaBookDatabases)
            {
                var hasRamiaFiles = db.IsRaimaDatabaseFilesExist();

                // Under ForceOverwrite, existing SQL Server files are deleted only when Raima
                // files exist to rebuild from. Without Raima files, the database falls through to
                // the schema update instead.
                if (db.IsSQLServerDatabaseFilesExist())
                {
                    if (!ForceOverwrite)
                    {
                        // This line is reached only under ForceOverwrite's selection; the
                        // non-forced selection already excludes such databases.
                        continue; // ok to continue here because we know we got our databases fromt he _raimaFormulaBookDatabases list
                    }

                    if (hasRamiaFiles)
                    {
                        db.Delete(applicationType);
                    }
                }

                // Trace: Raima files present means the database is recreated and queued for
                // filling. Raima files absent, whether or not SQL files exist, means
                // SqlSchemaUpdater checks the schema and upgrades it only when it is not current.
                if (hasRamiaFiles)
                {
                    CreateSqlServerDatabase(db, applicationType);

                    items.Add(new DatabaseSyncItem(db, _formulaBookDao, _productNameFactory, _databaseFactory, _formulaBookSchema, formulaBookProductNamesIOFactory, applicationType));
                }
                else
                {
                    // A new updater and ProductNameFactory are built for each database that takes
                    // this branch.
                    var schemaUpdater = new SqlSchemaUpdater(formulaBookProductNamesIOFactory, _daoFactory, new ProductNameFactory(new ProductNames.ProductNameGenerator(_formulaBookSchema, applicationType)));
                    
                    if (!schemaUpdater.IsSqlSchemaCurrent(db, applicationType))
                    {
                        schemaUpdater.UpdateSqlDatabase(db, applicationType);
                    }
                    else
                    {
                        Log.Info(string.Format("Crawler: Database part #{0} is already at schema 2.", db.Part));   
                    }
                }
            }

            // Filling starts only after every database in the selection has been created or
            // updated. It uses the stored _applicationType rather than the method argument.
            foreach (var item in items)
            {
                item.AddNewFormulaBookToSqlServer(_applicationType);
            }
        }

        /// <summary>
        /// For each database, a missing SQL database is attached from its MDF file. An existing one
        /// whose primary file path differs from the database's Path is dropped and reattached from
        /// its MDF.
        /// </summary>
        void VerifyThatSQLServersAreAttached(IEnumerable<IDatabase> formulaBooksWithSQLServers, EApplicationType applicationType)
        {
            using (var conn = new SqlConnection(SqlConnectionProvider.GetConnectionString(applicationType)))
            {
                var serverConnection = new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString));
                var server = new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString)));

                try
                {
                    foreach (var formulaBook in formulaBooksWithSQLServers)
                    {
                        // Looked up by name; a null result means the server has no database of
                        // that name.
                        var database = server.Databases[formulaBook.SqlServerDatabaseName()];

                        if (database == null)
                        {

                            Log.Info("Attaching DB " + formulaBook.MDFName() +" -- "+ formulaBook.SqlServerDatabaseName());
                            var col = new System.Collections.Specialized.StringCollection();
                            col.Add(formulaBook.MDFName());
                            try
                            {
                                var dbName = formulaBook.SqlServerDatabaseName();
                                // Only the MDF is listed for the attach. A failure is logged, and
                                // the loop continues with the next database.
                                server.AttachDatabase(dbName, col);
                            }
                            catch (Exception e)
                            {
                                Log.Error("Unable to attach database: " + formulaBook.MDFName(),e);
                            }

                            Log.Info("Receate indexs for " + formulaBook.Name);
                        }
                        else
                        {
                            Log.Info("Database: " + database.PrimaryFilePath);

                            // An ordinal string comparison, so a path differing only in case or a
                            // trailing backslash counts as a mismatch and triggers drop and
                            // reattach.
                            if (!database.PrimaryFilePath.Equals(formulaBook.Path))
                            {
                                database.Drop();

                                var col = new System.Collections.Specialized.StringCollection();
                                col.Add(formulaBook.MDFName());

                                // The old log file is deleted because only the MDF is passed to
                                // the attach below.
                                if (File.Exists(formulaBook.LDFName()))
                                {
                                    File.Delete(formulaBook.LDFName());
                                }

                                // Unlike the attach above, a failure here is not caught, so it
                                // ends the loop and leaves the remaining databases unchecked.
                                server.AttachDatabase(formulaBook.SqlServerDatabaseName(), col);
                            }
                        }
                    }
                }
                finally
                {
                    serverConnection.Disconnect();
                }
            }
        }

        /// <summary>
        /// Drops each SQL database on the server whose name matches no listed database's SQL Server
        /// name and contains the text "705".
        /// </summary>
        private static void RemoveDatabasesThatDontHaveMatchingRamiaDatabase(IEnumerable<IDatabase> databases, EApplicationType applicationType)
        {
            var connectionString = SqlConnectionProvider.GetConnectionString(applicationType);
            Log.Info("Enter RemoveDatabasesThatDontHaveMatchingRamiaDatabase");

            // Materialized once, so the source is not re-enumerated for every server database.
            var databasesList = databases.ToList();

            // check database to see if it is exist
            using (var conn = new SqlConnection(connectionString))
            {
                var server = new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(conn.ConnectionString)));

                foreach (Microsoft.SqlServer.Management.Smo.Database database in server.Databases)
                {
                    // Trace: a server database named X705 that is absent from the list is dropped;
                    // a database named master lacks "705" and is kept.
                    if (!databasesList.Any(d => d.SqlServerDatabaseName().Equals(database.Name)) && database.Name.Contains("705"))
                    {
                        Log.Info("Removing database " + database.Name);
                        // The name is escaped twice: quotes are doubled for the N'' literal and
                        // closing brackets are doubled for the bracketed identifier, so a]b
                        // becomes [a]]b].
                        var sql = string.Format(@"IF  EXISTS (SELECT name FROM sys.databases WHERE name = N'{0}') DROP DATABASE [{1}]",
                            database.Name.Replace("'", "''"), database.Name.Replace("]", "]]"));

                        try
                        {
                            // A failed drop is logged, and the loop continues with the next server
                            // database.
                            server.ConnectionContext.ExecuteNonQuery(sql);
                        }
                        catch (Exception e)
                        {                            
                            Log.Error("Error removing database " + database.Name, e);
                        }
                    }
                }
            }
            Log.Info("Exit RemoveDatabasesThatDontHaveMatchingRamiaDatabase");

        }

        /// <summary>
        /// Restart SQL Server service and wait its restart. 
        /// </summary>
        public void RestartSqlServer()
        {
            Log.Info("Restarting Sql Server");
            // connect to the local, default instance of SQL Server
            var server = new ManagedComputer();
            // Every service name is logged before the named instance is looked up.
            foreach (Service ss in server.Services)
            {
                Log.Info(ss.Name);
            }

            // The service is looked up by its instance name in the managed computer's service
            // collection.
            var service = server.Services["MSSQL$MELBEZA"];

            Log.Debug("AcceptStop = " + service.AcceptsStop);
            service.Stop();
            // record time just after SQL service stopped 
            var stopped = DateTime.Now;
            // Polls once a second, refreshing the state on each pass, until the service reports
            // Stopped.
            while (service.ServiceState != ServiceState.Stopped)
            {
                // wait while SQL Server restarts (for some reason PendingRestart state is not reliable enough) 
                Thread.Sleep(1000);
                // refresh status
                service.Refresh();
                Log.Debug("Service state = " + service.ServiceState);

                // sometimes sql server can't be stopped because of some unexpected problems with this API (not cause errors). Let's wait some time and after that inform user 
                if (DateTime.Now - stopped > new TimeSpan(0,0,60))
                {
                    Log.Error("Database service is not reporting as stopped. Reported service state:  " + service.ServiceState);
                    throw new Exception("Sql Server Shutdown Timed out");
                }

                Log.Info("Waiting for database service to stop...");
            }

            // The timeout below is measured from the stop time, so stopping and starting share one
            // 60-second budget; 45 seconds spent stopping leaves about 15 for starting.
            service.Start();

            while (service.ServiceState != ServiceState.Running)
            {
                // wait while SQL Server restarts (for some reason PendingRestart state is not reliable enough) 
                Thread.Sleep(1000);
                // refresh status
                service.Refresh();
                Log.Debug("Service State = " + service.ServiceState);

                // sometimes sql server can't be started because of some unexpected problems with this API (not cause errors). Let's wait some time and after that inform user 
                if (DateTime.Now - stopped > new TimeSpan(0, 0, 60))
                {
                    Log.Error("Database service is not reporting as started. Reported service state: " + service.ServiceState);
                    throw new Exception("Sql Server Shutdown Timed out");
                }

                Log.Info("Waiting for database service to start...");
            }
            // the service reports running before it is ready to accept connections, so let's wait
            Thread.Sleep(4500);
        }

        #region IDisposable Members

        public void Dispose()
        {

        }

        #endregion
        
        /// <summary>
        /// A public static, settable delegate, so callers can replace how a MelbeZaDao is created.
        /// </summary>
        public static Func<MelbeZaDao> CreateMelbeZaDao = () => new MelbeZaDao();
       
        /// <summary>
        /// Reattaches all listed databases with SQL Server files, then syncs barcodes for the given
        /// database. It detaches that database in the finally block, so the detach runs even when
        /// the sync throws.
        /// </summary>
        public BarcodeSyncResult RegenBarcodes(IDatabase database)
        {
            // find databases that have sqlservers
            var withSQLServers = _raimaFormulaBookDatabases.Where(db => db.IsSQLServerDatabaseFilesExist());
            VerifyThatSQLServersAreAttached(withSQLServers, _applicationType);

            var barcodesSyncItem = new BarcodesSyncItem(database, _databaseFactory);
            try
            {
                return barcodesSyncItem.SyncBarcodes();
            }
            finally
            {
                // Always detaches with EApplicationType.MelbeZa, whatever _applicationType holds.
                database.Detach(EApplicationType.MelbeZa);
            }
        }
}

    
}
