/*
 * Manages the SQL Server CUSTOMER database through SMO: it tests the connection, restores it from
 * a SQL Server backup or a legacy zip, upgrades its schema, takes verified full backups, schedules
 * automatic backups and lists servers that host it. Each operation opens its own ServerConnection,
 * built from ServerName, the configured instance name and the GalsaRio.SettingsHelper credentials.
 * A restore goes from RestoreDatabase through IsSQLServerBackup to RestoreSQLServerBackup; that
 * method's Complete handler then runs UpdateDatabaseFromColorDesignerToWombat and then
 * UpdateCustomerDatabase, and cleans up the staged files. Automatic backup uses a Timer and a
 * static BackgroundWorker, and both read _autoBackupPath, so ActivateBackupAgents has to run
 * before any timed backup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Timers;
using CustomerFiles.Properties;
using Ionic.Zip;
using log4net;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;
using EvreRo;
using Restore = Microsoft.SqlServer.Management.Smo.Restore;
using Database = Microsoft.SqlServer.Management.Smo.Database;

namespace CustomerFiles
{
    /// <summary>
    /// CustomerFilesDao has to be assigned before RestoreDatabase is called, because both the
    /// legacy import and the count check read it.
    /// </summary>
    public class ManageDatabases : IManageDatabases
    {
        #region Constructors

        /// <summary>
        /// fileUtils is used for every extract, copy and delete, while the DatabaseUtils and the
        /// legacy importer are created here.
        /// </summary>
        public ManageDatabases(string serverName, FileUtils fileUtils)
        {
            ServerName = serverName;
            _importLegacyColorDesigner = new ImportLegacyColorDesigner();
            _fileUtils = fileUtils;
            _dbUtils = new DatabaseUtils();
        }

        /// <summary>
        /// With this overload every connection targets the named instance on localhost.
        /// </summary>
        public ManageDatabases(FileUtils fu) : this("localhost", fu)
        {
            
        }

        /// <summary>
        /// ConnectionString reads this property each time a connection is built, so a change
        /// affects only calls made after it.
        /// </summary>
        public string ServerName { get; set; }

        /// <summary>
        /// DatabaseUtils.Repair takes no arguments, so ServerName is not passed on to it.
        /// </summary>
        public virtual void RepairDatabase()
        {
            _dbUtils.Repair();
        }

        /// <summary>
        /// Like RepairDatabase, this delegates to DatabaseUtils and does not use ServerName.
        /// </summary>
        public virtual void CompressDatabase()
        {
            _dbUtils.Shrink();
        }

        #endregion Constructors

        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof (IManageDatabases));

        /// <summary>
        /// Holds the restore Complete handler so the handler can unsubscribe itself. Each call to
        /// RestoreSQLServerBackup overwrites it.
        /// </summary>
        private ServerMessageEventHandler _restoreComplete;

        /// <summary>
        /// Set by ActivateBackupAgents or SetAutoBackupPath and read by Backupworker on every timed
        /// backup.
        /// </summary>
        private string _autoBackupPath;
        /// <summary>
        /// Static, so all instances share one worker, and each ActivateBackupAgents call replaces
        /// it. BackgroundWorker.RunWorkerAsync throws InvalidOperationException while a previous
        /// run is still busy.
        /// </summary>
        private static BackgroundWorker _backupWorker;
        private const string FormulaTableName = "Formula";
        private const string CustomerDatabaseName = "CUSTOMER";
        private readonly ImportLegacyColorDesigner _importLegacyColorDesigner;
        private readonly FileUtils _fileUtils;
        private readonly DatabaseUtils _dbUtils;

        #endregion Fields

        /// <summary>
        /// Returns true only when the connection opens and a CUSTOMER database exists. A connect
        /// failure returns false at once without disconnecting.
        /// </summary>
        public bool TestConnection()
        {
            var serverConnection = new ServerConnection(ConnectionString, 
                GalsaRio.SettingsHelper.ConnectionUserName, 
                GalsaRio.SettingsHelper.ConnectionPassword);
            bool result;
            try
            {
                serverConnection.Connect();
                var server = new Server(serverConnection);
                // The SMO Databases indexer returns null for a missing name, which makes the
                // result false without an exception.
                result = server.Databases[CustomerDatabaseName] != null;
            }
            catch (Exception ex)
            {
                Log.Error("Could not connect to server " + ServerName, ex);
                return false;
            }

            // Disconnect runs in its own try, so a failure there is logged but does not change the
            // result already computed.
            try
            {
                serverConnection.Disconnect();
            }
            catch (Exception discex)
            {
                Log.Error("Could not disconnect from server " + discex.Message, discex);
            }

            return result;
        }

        /// <summary>
        /// Return the connection string built from available variables.
        /// </summary>
        private string ConnectionString
        {
            // This is a server\instance name passed to ServerConnection, not a full connection
            // string. For example, ServerName "localhost" and instance "X" give "localhost\X".
            get
            {
                return string.Format("{0}\\{1}", ServerName, GalsaRio.SettingsHelper.ConnectionInstanceName);
            }
        }
        #region IManageDatabases Members

        /// <summary>
        /// A null value makes the count check in RestoreDatabase throw; that exception is caught
        /// and passed to exceptionAction.
        /// </summary>
        public ICustomerFilesDao CustomerFilesDao { get; set; }

        /// <summary>
        /// Each helper opens its own connection through ConnectCustomerFiles. CustomerFormulaView
        /// is always rebuilt, while CanSizeView is created only if it is missing.
        /// </summary>
        public void RecreateCustomerFileView()
        {
            UpdateCustomerFilesView();
            UpdateCanSizeView();
        }

        /// <summary>
        /// Every failure is logged and swallowed, so callers cannot tell whether the restore
        /// succeeded. partNumber must contain a '-': with none, IndexOf returns -1 and Substring
        /// throws, which lands in the catch.
        /// </summary>
        public void RestoreSchema1FormulaBook(string partNumber)
        {
            Log.Info("Starting restore of database: " + partNumber);

            try
            {
                var connection = new ServerConnection(ConnectionString, 
                    GalsaRio.SettingsHelper.ConnectionUserName, 
                    GalsaRio.SettingsHelper.ConnectionPassword);
                var server = new Server(connection);


                // The backup is read from
                // <install>\MTCHRITE-SQL-Backups\<partNumber>\formulabook.mdf.bak.
                string backupPath = Path.Combine(WombatConfig.GetInstallDirectory(), "MTCHRITE-SQL-Backups");
                backupPath = Path.Combine(backupPath, partNumber);
                backupPath = Path.Combine(backupPath, "formulabook.mdf.bak");

                Log.InfoFormat("Attempting to restore database from {0}.", backupPath);

                var restoreDatabase = new Restore();
                restoreDatabase.Devices.AddDevice(backupPath, DeviceType.File);
                restoreDatabase.Action = RestoreActionType.Database;


                // Convert 4-digit color laguage into database name.
                string languageExtension = partNumber.Substring(partNumber.IndexOf('-'),
                    partNumber.Length - partNumber.IndexOf('-'))
                    .Replace("-", "");

                // For example, "1234-5678" gives the database name "12345678" and the language
                // extension "5678".
                string databaseName = partNumber.Replace("-", "");

                restoreDatabase.Database = databaseName;
                // An existing database with the same name is overwritten.
                restoreDatabase.ReplaceDatabase = true;

                // The target is <install>\MTCHRITE\705\<languageExtension>. It is not created
                // here, so it must already exist or the restore is abandoned.
                string databaseDirectory = Path.Combine(WombatConfig.GetInstallDirectory(), "MTCHRITE");
                databaseDirectory = Path.Combine(databaseDirectory, "705");
                databaseDirectory = Path.Combine(databaseDirectory, languageExtension);


                if (!Directory.Exists(databaseDirectory))
                {
                    throw new ApplicationException("Database destination no longer exists.");
                }

                var relativeDataFilePath = Path.Combine(databaseDirectory, "formulabook.mdf");
                var relativeLogFilePath = Path.Combine(databaseDirectory, "formulabook_log.LDF");

                // Add relative database and log file target for restore
                restoreDatabase.RelocateFiles.Add(new RelocateFile("MelbeZa", relativeDataFilePath));
                // SQL Server matches these names against the logical file names recorded in the
                // backup. A backup whose logical files are named otherwise cannot be relocated
                // this way.
                restoreDatabase.RelocateFiles.Add(new RelocateFile("MelbeZa_log", relativeLogFilePath));

                // Runs synchronously, so the completion log below follows only a finished restore.
                restoreDatabase.SqlRestore(server);

                Log.Info("Restore of database " + partNumber + " complete.");
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Unable to restore schema 1 databse {0}", partNumber), ex);
            }
        }

        /// <summary>
        /// restoreCompleteAction is raised from the SMO Complete handler on the SQL Server path,
        /// and directly after RestoreFromRaima returns on the legacy path. An exception in either
        /// path goes to exceptionAction and skips the count check.
        /// </summary>
        public void RestoreDatabase(string databaseFileName, 
            PercentCompleteEventHandler percentCompleteEventHandler, 
            Action<bool> restoreCompleteAction, 
            Action<Exception> exceptionAction)
        {
            if (IsSQLServerBackup(databaseFileName))
            {
                try
                {
                    RestoreSQLServerBackup(databaseFileName, percentCompleteEventHandler, restoreCompleteAction);
                }
                catch (Exception e)
                {
                    Log.Error("Exception while restoring SQL Server database", e);
                    if (exceptionAction != null)
                    {
                        exceptionAction(e);
                    }
                    return;
                }
            }
            else // restore from legacy format
            {
                try
                {
                    _importLegacyColorDesigner.RestoreFromRaima(databaseFileName,
                        CustomerFilesDao,
                        percentCompleteEventHandler,
                        restoreCompleteAction);
                    if (restoreCompleteAction != null)
                    {
                        restoreCompleteAction(true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Exception while restoring from legacy format", ex);
                    if (exceptionAction != null)
                    {
                        exceptionAction(ex);
                    }
                    return;
                }
            }

            // The counts are only logged. A failure here is reported through exceptionAction, but
            // the restored data is left in place.
            try
            {
                // do some testing of the final customer file
                int customerCount = CustomerFilesDao.GetCustomerCount();
                int formulaCount = CustomerFilesDao.GetFormulaCount();

                Log.Info(string.Format("Customer File restore counts - Customers: {0} Formulas: {1}",
                    customerCount,
                    formulaCount));
            }
            catch (Exception ex)
            {
                Log.Warn("RestoreDatabase: ", ex);
                if (exceptionAction != null)
                {
                    exceptionAction(ex);
                }
            }
        }

        /// <summary>
        /// Stages the backup file in the default backup directory, drops any existing CUSTOMER
        /// database, then restores with its files relocated into the server's DATA folder.
        /// Exceptions propagate to RestoreDatabase, and schema upgrades and cleanup happen in the
        /// Complete handler.
        /// </summary>
        private void RestoreSQLServerBackup(string databaseFileName, PercentCompleteEventHandler percentCompleteEventHandler, Action<bool> restoreCompleteAction)
        {
            ServerConnection serverConnection = new ServerConnection(ConnectionString,
                GalsaRio.SettingsHelper.ConnectionUserName,
                GalsaRio.SettingsHelper.ConnectionPassword);
            Server server = new Server(serverConnection);

            string defaultBackupPath = _dbUtils.GetDefaultBackupPath(null);
            // databaseFileName is passed by ref, so after an extraction it names the extracted
            // file and no longer the original archive.
            bool wasExtracted = _fileUtils.ExtractToTempBackupFile(ref databaseFileName, defaultBackupPath);
            bool isMoved = false;

            if (!wasExtracted)
            {
                // check to see if this file is in the default backup location
                // and if not move it there
                var index = databaseFileName.LastIndexOf(Path.DirectorySeparatorChar);
                if (index > -1)
                {
                    string filePath = databaseFileName.Substring(0, index);
                    if (!defaultBackupPath.EqualsIgnoreCase(filePath))
                    {
                        // move it to the default backup path and delete after complete.
                        _fileUtils.CopyFileToDirectory(databaseFileName, defaultBackupPath);
                        // For example, "C:\Temp\a.bak" outside the default path is copied there,
                        // then restored from defaultBackupPath\a.bak and deleted afterwards.
                        databaseFileName = Path.Combine(defaultBackupPath, 
                            databaseFileName.Substring(index + 1));
                        isMoved = true;
                    }
                }
            }


            Log.InfoFormat("Attempting to restore database from {0} Extracted from zip file = {1}", databaseFileName, wasExtracted);

            Database database = server.Databases[CustomerDatabaseName];

            // drop database if it exists
            if (database != null)
            {
                database.AutoClose = true;
                // Refresh reloads the object from the server so that ActiveConnections reflects
                // the current sessions.
                database.Refresh();

                if (database.ActiveConnections > 0)
                {
                    //closed connections here
                    Log.Info("Killing db connections.... CUSTOMER");
                    // Drop fails while sessions are open on the database, so every process using
                    // CUSTOMER is ended first.
                    server.KillAllProcesses(CustomerDatabaseName);
                }

                // From here on, a failed restore leaves the server without a CUSTOMER database.
                database.Drop();
            }

            // set up the restore
            var restoreDatabase = new Restore();


            // The handler unsubscribes both events first, then upgrades the schema. The Wombat
            // upgrade runs before UpdateCustomerDatabase because it creates ALLCOLORANTS, which
            // UpdateCustomerDatabase then reads. If either upgrade throws, the cleanup, the
            // disconnect and the callback are all skipped.
            _restoreComplete = (sender, args) =>
            {
                restoreDatabase.PercentComplete -= percentCompleteEventHandler;
                restoreDatabase.Complete -= _restoreComplete;

                // for legacy upgrade from Color Designer to the Wombat version
                // we need to add some missing tables to the newly restored db
                UpdateDatabaseFromColorDesignerToWombat();

                UpdateCustomerDatabase();

                // cleanup
                if (isMoved || wasExtracted)
                {
                    // Only copies this method made itself are deleted; a file restored from the
                    // default path where it already was is kept.
                    _fileUtils.DeleteFile(databaseFileName);
                }

                if (wasExtracted)
                {
                    // The directory holding the extracted file is removed along with it.
                    _fileUtils.DeleteDirectory(_fileUtils.GetDirectoryName(databaseFileName));
                }

                // database restore complete
                serverConnection.Disconnect();
                if (restoreCompleteAction != null)
                {
                    restoreCompleteAction(true);
                }
            };

            // The handlers are attached before SqlRestore so that progress and completion are
            // raised during that call.
            restoreDatabase.PercentComplete += percentCompleteEventHandler;
            restoreDatabase.Complete += _restoreComplete;


            restoreDatabase.Devices.AddDevice(databaseFileName, DeviceType.File);
            restoreDatabase.Action = RestoreActionType.Database;

            restoreDatabase.Database = CustomerDatabaseName;
            // REPLACE lets the restore proceed even though the database name or files may differ
            // from those in the backup.
            restoreDatabase.ReplaceDatabase = true;

            // find the current dataFile and Logfile locations of the base Installation
            string dataDirectory = server.InstallDataDirectory;
            // The files go to <InstallDataDirectory>\DATA\CUSTOMER.mdf and CUSTOMER_log.LDF on the
            // server.
            string dataPath = Path.Combine(dataDirectory, "DATA");


            var relativeDataFilePath = Path.Combine(dataPath, "CUSTOMER.mdf");
            var relativeLogFilePath = Path.Combine(dataPath, "CUSTOMER_log.LDF");

            // Add relative database and log file target for restore
            restoreDatabase.RelocateFiles.Add(new RelocateFile(CustomerDatabaseName, relativeDataFilePath));
            // These logical names have to match the logical files inside the backup for the
            // relocation to apply.
            restoreDatabase.RelocateFiles.Add(new RelocateFile("CUSTOMER_log", relativeLogFilePath));

            // Synchronous; any SMO exception reaches the catch in RestoreDatabase.
            restoreDatabase.SqlRestore(server);
        }

        /// <summary>
        /// Returns false only for a zip archive with an entry whose upper-cased name ends in "DBD".
        /// Non-zip files and zips without such an entry are treated as SQL Server backups. For
        /// example, the entry "data/file.dbd" becomes "DATA/FILE.DBD" and selects the legacy path.
        /// </summary>
        private static bool IsSQLServerBackup(string databaseFileName)
        {
            if (ZipFile.IsZipFile(databaseFileName))
            {
                using (var zip = ZipFile.Read(databaseFileName))
                {
                    // Select is lazy, so it is evaluated by Any below while the archive is still
                    // open inside the using block.
                    var extensions = zip.Entries.Select(zipEntry => zipEntry.FileName.ToUpper());
                    if (extensions.Any(fileName => fileName.EndsWith("DBD")))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Adds the bit columns UseForSearchAndCorrect and UseForLookup to Colors only if they are
        /// missing, so a second run does nothing. A missing Colors table makes the indexer return
        /// null, and the Contains call then throws to the caller.
        /// </summary>
        public void UpdateColorLookupTables(IDatabase fb)
        {
            var serverConnection = new ServerConnection(ConnectionString,
                GalsaRio.SettingsHelper.ConnectionUserName,
                GalsaRio.SettingsHelper.ConnectionPassword);
            var server = new Server(serverConnection);

            var customerDatabase = server.Databases[fb.SqlServerDatabaseName()] ?? server.Databases[fb.SqlServerDatabaseName()];

            if (customerDatabase == null ||
                customerDatabase.Tables == null)
            {
                Log.Warn(string.Format("Unable to access formulabook/paintline database on UpdateColorLookupTables: {0}",
                    fb.SqlServerDatabaseName()));
                return;
            }

            Table colorTable = customerDatabase.Tables["Colors"];
            bool foundNewColumn = false;
            bool addedSearchAndCorrect = false;
            bool addedLookup = false;
            if (!colorTable.Columns.Contains("UseForSearchAndCorrect"))
            {
                var useForSearchAndCorrect = new Column(colorTable, "UseForSearchAndCorrect")
                {
                    DataType = DataType.Bit,
                    Nullable = true
                };
                // SQL Server applies this default only to rows inserted later; existing rows get
                // NULL in a new nullable column, which is why the UPDATE statements below follow.
                DefaultConstraint constraint = useForSearchAndCorrect.AddDefaultConstraint();
                constraint.Text = "1";
                colorTable.Columns.Add(useForSearchAndCorrect);
                addedSearchAndCorrect = true;
                foundNewColumn = true;
            }

            if (!colorTable.Columns.Contains("UseForLookup"))
            {
                var useForLookup = new Column(colorTable, "UseForLookup")
                {
                    DataType = DataType.Bit,
                    Nullable = true
                };
                DefaultConstraint constraint = useForLookup.AddDefaultConstraint();
                constraint.Text = "1";
                colorTable.Columns.Add(useForLookup);
                addedLookup = true;
                foundNewColumn = true;
            }

            // A single Alter sends both column additions, then Refresh reloads the table.
            if (foundNewColumn)
            {
                // execute the alter
                try
                {
                    colorTable.Alter();
                    colorTable.Refresh();

                    // The flags make sure only columns added in this call are filled, so values
                    // set in earlier runs are not reset. Existing rows end with
                    // UseForSearchAndCorrect = 0 and UseForLookup = 1.
                    if (addedSearchAndCorrect)
                        customerDatabase.ExecuteNonQuery("Update Colors set UseForSearchAndCorrect = 0");
                    if (addedLookup)
                        customerDatabase.ExecuteNonQuery("Update Colors set UseForLookup = 1");
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Brings a customer database up to the expected schema: missing tables are created from
        /// Resources scripts, missing Formula columns are added, the views are rebuilt, and RGB
        /// values and PRODUCTINFO column widths are rewritten on every call. The MelbeZa steps come
        /// last, so when MelbeZa cannot be opened the earlier changes are already applied.
        /// </summary>
        public void UpdateDatabaseFromColorDesignerToWombat()
        {
            var serverConnection = new ServerConnection(ConnectionString,
                GalsaRio.SettingsHelper.ConnectionUserName,
                GalsaRio.SettingsHelper.ConnectionPassword);
            var server = new Server(serverConnection);

            // First looks up "Customer", then the CUSTOMER constant.
            Database customerDatabase = server.Databases["Customer"] ?? server.Databases[CustomerDatabaseName];

            if (customerDatabase == null ||
                customerDatabase.Tables == null)
            {
                Log.Warn("Unable to access customer database on UpdateDatabaseFromColorDesignerToWombat");
                return;
            }

            // Each table is created only when absent, so repeated calls are harmless to these
            // steps.
            if (!customerDatabase.Tables.Contains("AVAILABLECANSIZES"))
                customerDatabase.ExecuteNonQuery(Resources.CreateAvailableCanSizeTable);

            if (!customerDatabase.Tables.Contains("AllColorants"))
            {
                customerDatabase.ExecuteNonQuery(Resources.AllColorants);
                customerDatabase.ExecuteNonQuery(Resources.AllColorantsIndex);
            }

            if (!customerDatabase.Tables.Contains("BASE803"))
                customerDatabase.ExecuteNonQuery(Resources.CreateBase803);

            if (!customerDatabase.Tables.Contains("CANISTERSETTINGS"))
                customerDatabase.ExecuteNonQuery(Resources.CreateCanisterSettingsTable);

            // Both helpers index Tables["Formula"], so a database without a Formula table throws
            // here.
            AddPartNumberColumn(customerDatabase);
            AddColorantFileColumn(customerDatabase);

            // The already opened database is passed in, so the view helpers do not open a second
            // connection.
            UpdateCustomerFilesView(customerDatabase);
            UpdateCanSizeView(customerDatabase);

            UpdateColorDataMissingRGBValues(customerDatabase);
            // These ALTER statements run on every call, whether or not the column already has this
            // width.
            UpdateProductLineMaxLength(customerDatabase);
            UpdateUseTypeMaxLength(customerDatabase);
            UpdateSheenMaxLength(customerDatabase);

            // When MelbeZa cannot be opened, the customer upgrades above are kept and only the
            // MelbeZa steps are skipped.
            Database melbeZaDatabase = server.Databases["MelbeZa"] ?? server.Databases["MELBEZA"];

            // A missing MelbeZa database is only logged, so the method returns without error.
            if (melbeZaDatabase == null ||
                melbeZaDatabase.Tables == null)
            {
                Log.Warn("Unable to access MelbeZa database on UpdateDatabaseFromColorDesignerToWombat");
                return;
            }

            if (!melbeZaDatabase.Tables.Contains("PRICEBANDS"))
                melbeZaDatabase.ExecuteNonQuery(Resources.createpricebandstable);

            if (!melbeZaDatabase.Tables.Contains("COLORHARMONYSETTINGS"))
                melbeZaDatabase.ExecuteNonQuery(Resources.createcolorharmonysettingstable);

            // Like the Formula column helpers, this expects COLORANTCOSTS to exist.
            AddIsAvailableForFormulationColumn(melbeZaDatabase);
        }

        /// <summary>
        /// Treats a missing CustomerDatabaseVersion table as version 1 and upgrades to 2.0. It then
        /// logs the PIGMENTID widths and creates the Gloss table if it is absent. It is called from
        /// the restore Complete handler after UpdateDatabaseFromColorDesignerToWombat.
        /// </summary>
        public void UpdateCustomerDatabase()
        {
            Log.Info("Entered UpdateCustomerDatabase()");

            var serverConnection = new ServerConnection(
                ConnectionString, 
                GalsaRio.SettingsHelper.ConnectionUserName, 
                GalsaRio.SettingsHelper.ConnectionPassword);
            Log.Info("Acquire handle to customer db server");
            var server = new Server(serverConnection);

            // Same lookup as in the other methods: "Customer" first, then CUSTOMER.
            Database customerDatabase = server.Databases["Customer"] ?? server.Databases[CustomerDatabaseName];

            if (customerDatabase == null)
            {
                Log.Warn("Can't update Customer database, missing or invalid.");
                return;
            }
            if (customerDatabase.Tables == null)
            {
                Log.Warn("Can't update Customer database, empty tables.");
                return;
            }

            Log.Info("Testing database version");
            // if the version table doesn't exist then this is version 1 of the database we need to bump things up.
            if (!customerDatabase.Tables.Contains("CustomerDatabaseVersion"))
            {
                Log.Info("About to do ALTERs on tables COLORANTS and ALLCOLORANTS.");
                // alter the COLORANT and ALLCOLORANT tables to hold the full volume of data for VersionCE
                customerDatabase.ExecuteNonQuery(Resources.AlterColorantTables_20);

                // Create new table Reflectances table and populate it with REFL16 table contents
                ConvertRefl16TableToReflectancesTable(customerDatabase);

                Log.Info("Creating new CustomerDatabaseVersion table.");
                // The version table is created last, so if an earlier upgrade step throws it stays
                // absent and the next run repeats the whole upgrade.
                customerDatabase.ExecuteNonQuery(Resources.CreateCustomerDatabaseVersionTable_20);

                Log.Info("Upgrade of Customer database to version 2.0 complete.");
            }
            else
            {
                Log.Info("Customer database version >= 2.0");
            }
                
            // Check size
            int pigmentSize = customerDatabase.Tables["COLORANT"].Columns["PIGMENTID"].DataType.MaximumLength;
            // The widths are only logged and drive nothing. A missing COLORANT or ALLCOLORANTS
            // table, or a missing PIGMENTID column, makes these indexers return null and throw.
            Log.Info("MaxLength of CUSTOMER.dbo.COLORANT column is " + pigmentSize);

            pigmentSize = customerDatabase.Tables["ALLCOLORANTS"].Columns["PIGMENTID"].DataType.MaximumLength;
            Log.Info("MaxLength of CUSTOMER.dbo.ALLCOLORANTS column is " + pigmentSize);


            // Gloss is checked separately from the version test, so databases already at 2.0 still
            // receive it.
            if (!customerDatabase.Tables.Contains("Gloss"))
            {
                Log.Info("Creating new Gloss table.");
                customerDatabase.ExecuteNonQuery(Resources.CreateGlossTable);
            }
        }

        /// <summary>
        /// Throws ArgumentException when the database or its table collection is null; otherwise it
        /// runs a single Resources script.
        /// </summary>
        public static void ConvertRefl16TableToReflectancesTable(Database customerDatabase)
        {
            if (customerDatabase == null ||
               customerDatabase.Tables == null)
            {
                throw new ArgumentException("Unable to access customer database");
            }

            Log.Info("Creating new REFLECTANCES table and populating it with contents of REFL16 table.");

            customerDatabase.ExecuteNonQuery(Resources.CreateAndFillReflectancesTable_20);
        }

        /// <summary>
        /// Passing null makes the method open its own connection. ConnectCustomerFiles can return
        /// null, and then the Views access throws. An existing CanSizeView is left unchanged.
        /// </summary>
        private void UpdateCanSizeView(Database customerDatabase = null)
        {
            if (customerDatabase == null)
            {
                customerDatabase = ConnectCustomerFiles();
            }

            if (!customerDatabase.Views.Contains("CanSizeView"))
            {
                Log.Info("Creating CanSizeView view");
                customerDatabase.ExecuteNonQuery(Resources.CreateCanSizeView);
            }
        }

        /// <summary>
        /// The view is dropped and recreated on every call, so its definition always follows the
        /// current Resources script.
        /// </summary>
        private void UpdateCustomerFilesView(Database customerDatabase = null)
        {
            if (customerDatabase == null)
            {
                customerDatabase = ConnectCustomerFiles();
            }

            if (customerDatabase.Views.Contains("CustomerFormulaView"))
            {
                Log.Info("Dropping CustomerFormulaView view");
                customerDatabase.ExecuteNonQuery(Resources.DropCustomerFormulaView);
            }

            Log.Info("Creating CustomerFormulaView view");
            customerDatabase.ExecuteNonQuery(Resources.CreateCustomerFormulaView);
            return;
        }

        /// <summary>
        /// Logs a warning when the database is missing, but still returns null; callers dereference
        /// the result without checking it.
        /// </summary>
        private Database ConnectCustomerFiles()
        {
            var serverConnection = new ServerConnection(ConnectionString, 
                GalsaRio.SettingsHelper.ConnectionUserName, 
                GalsaRio.SettingsHelper.ConnectionPassword);
            var server = new Server(serverConnection);

            Database customerDatabase = server.Databases["Customer"] ?? server.Databases[CustomerDatabaseName];

            if (customerDatabase == null ||
                customerDatabase.Tables == null)
            {
                Log.Warn("Unable to access customer databse on UpdateDatabaseFromColorDesignerToWombat");
            }

            return customerDatabase;
        }

        /// <summary>
        /// Takes a full, non-incremental backup of CUSTOMER into the default backup path and
        /// verifies it. If databasePath differs, it also copies the file there. Unlike the other
        /// overload, databasePath is used as given and is not normalised through
        /// GetDefaultBackupPath.
        /// </summary>
        public virtual bool BackupDatabase(string databasePath, Backup backupDatabase, out string dbFilePath)
        {
            // The out value is set first so it has a value on every path. After a failure past the
            // name step it still holds the computed path, even though false is returned.
            dbFilePath = "";
            try
            {
                // A caller may pass a prepared Backup, for example with progress handlers
                // attached. Its database, action and set names are overwritten, and AddDevice
                // appends this file to any devices already present.
                if (backupDatabase == null)
                {
                    backupDatabase = new Backup();
                }

                var serverConnection = new ServerConnection(ConnectionString,
                    GalsaRio.SettingsHelper.ConnectionUserName,
                    GalsaRio.SettingsHelper.ConnectionPassword);
                var server = new Server(serverConnection);


                backupDatabase.Database = CustomerDatabaseName;
                backupDatabase.Action = BackupActionType.Database;
                backupDatabase.Incremental = false;

                string defaultBackupPath = _dbUtils.GetDefaultBackupPath(null);
                // Each part of the time is appended as a plain number with no zero padding. For
                // example, hour 9, minute 5 and second 7 give the suffix _957.cdb.
                dbFilePath = defaultBackupPath + "\\CustomerDB-" + 
                             DateTime.Now.Year + 
                             DateTime.Now.Month + 
                             DateTime.Now.Day + 
                             "_" + 
                             DateTime.Now.Hour + 
                             DateTime.Now.Minute + 
                             DateTime.Now.Second +
                             ".cdb";
                backupDatabase.Devices.AddDevice(dbFilePath, DeviceType.File);

                // set some human readable summary information
                backupDatabase.BackupSetName = "Customer Database Backup";
                backupDatabase.BackupSetDescription = "Customer Database - Full Backup";

                backupDatabase.SqlBackup(server);

                //verify that the back file is good
                new DatabaseVerify(Log).VerifySQL_Database(serverConnection.ConnectionString, dbFilePath);

                // The original backup always stays in the default backup path; any copy is made in
                // addition to it.
                if (!defaultBackupPath.EqualsIgnoreCase(databasePath))
                {
                    _fileUtils.CopyFileToDirectory(dbFilePath, databasePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Every failure, including a verification failure, is logged and turned into
                // false.
                Log.Error("Error while backing up database " + ex, ex);
                return false;
            }
        }

        /// <summary>
        /// Same steps as the overload above, except that databasePath is first resolved through
        /// GetDefaultBackupPath and the backup file name is not returned. Backupworker calls this
        /// overload with a null Backup.
        /// </summary>
        public virtual bool BackupDatabase(string databasePath, Backup backupDatabase)
        {
            try
            {
                databasePath = _dbUtils.GetDefaultBackupPath(databasePath);

                if (backupDatabase == null)
                {
                    backupDatabase = new Backup();
                }

                var serverConnection = new ServerConnection(ConnectionString, 
                    GalsaRio.SettingsHelper.ConnectionUserName, 
                    GalsaRio.SettingsHelper.ConnectionPassword);
                var server = new Server(serverConnection);


                backupDatabase.Database = CustomerDatabaseName;
                backupDatabase.Action = BackupActionType.Database;
                backupDatabase.Incremental = false;


                string defaultBackupPath = _dbUtils.GetDefaultBackupPath(null);
                string filePathName = defaultBackupPath + "\\CustomerDB-" +
                             DateTime.Now.Year + 
                             DateTime.Now.Month + 
                             DateTime.Now.Day + 
                             "_" + 
                             DateTime.Now.Hour + 
                             DateTime.Now.Minute + 
                             DateTime.Now.Second + ".cdb";
                backupDatabase.Devices.AddDevice(filePathName, DeviceType.File);

                // set some human readable summary information
                backupDatabase.BackupSetName = "Customer Database Backup";
                backupDatabase.BackupSetDescription = "Customer Database - Full Backup";

                backupDatabase.SqlBackup(server);

                new DatabaseVerify(Log).VerifySQL_Database(serverConnection.ConnectionString, filePathName);

                if (!defaultBackupPath.EqualsIgnoreCase(databasePath))
                {
                    _fileUtils.CopyFileToDirectory(filePathName, databasePath);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error while backing up database " + ex, ex);
                return false;
            }
        }

        /// <summary>
        /// Starts a repeating timer for scheduled backups. It also starts an immediate background
        /// backup when the stored LastBackupTime is older than one interval.
        /// </summary>
        public void ActivateBackupAgents(string autoBackupInterval, string autoBackupPath)
        {

            _autoBackupPath = _dbUtils.GetDefaultBackupPath(autoBackupPath);
            long backupInterval;
            // Unparsable text falls back to 7, and values above 24 are capped at 24. There is no
            // lower bound, and System.Timers.Timer rejects an interval of zero or less with
            // ArgumentException.
            if (!long.TryParse(autoBackupInterval, out backupInterval))
            {
                backupInterval = 7;
            }

            if (backupInterval > 24)
            {
                backupInterval = 24;
            }

            // 24 hrs/day * 60-min/hr * 60 sec/min * 1000 mils/sec
            backupInterval = backupInterval * 24 * 60 * 60 * 1000;

            // set the backup timer for this interval
            var timer = new Timer(backupInterval);
            // The timer repeats, and each Elapsed event calls BackupCustomerFiles, which starts
            // the shared worker.
            timer.Elapsed += BackupCustomerFiles;
            timer.Start();

            _backupWorker = new BackgroundWorker();
            _backupWorker.DoWork += Backupworker;

            // If reading LastBackupTime throws, lastBackupTime keeps DateTime's default, the
            // earliest representable value, so the check below is true and a backup starts at
            // once.
            var settings = new AutoBackupSettings();
            var now = DateTime.Now;
            var lastBackupTime = new DateTime();
            try
            {
                lastBackupTime = settings.LastBackupTime;
            }
            catch (Exception)
            {
                settings.LastBackupTime=now;
            }

            // With the default of 7, the interval is 7 × 86,400,000 = 604,800,000 ms, which is
            // seven days, so a backup starts now only if the last one is older than that.
            if (now > lastBackupTime.AddMilliseconds(backupInterval))
            {
                _backupWorker.RunWorkerAsync();
                // The time is recorded when the worker starts; Backupworker records it again when
                // it finishes.
                settings.LastBackupTime = now;
            }
            settings.Save();

        }

        /// <summary>
        /// Stores the value as given; the backup overload that Backupworker calls resolves it
        /// through GetDefaultBackupPath anyway.
        /// </summary>
        public void SetAutoBackupPath(string value)
        {
            _autoBackupPath = value;
        }

        public List<string> ListAvailableSQLServers()
        {
            // localhost is always first in the list. Another server is added only when a CUSTOMER
            // database on its melbeza instance opens within 60 seconds.
            List<string> serverName = new List<string>() { "localhost" };
            // Column 0 of the table returned by GetDataSources is the server name.
            DataTable sqlServers = SqlDataSourceEnumerator.Instance.GetDataSources();
            
            Log.Info("Found " + sqlServers.Rows.Count + " servers ");

            foreach (DataRow dataRow in sqlServers.Rows)
            {
                // A DBNull entry becomes null, which formats to an empty server name; its open
                // then fails and the entry is skipped.
                var dataColumn = dataRow[0] as string;
                

                    Log.Info("Attempting connection to " + dataColumn);

                    // ConnectionCredentials is appended directly after "Connection Timeout=60", so
                    // any settings it adds must bring their own leading separator.
                    var customerConnection = new SqlConnection(string.Format(
                                                    @"Data Source={0}\melbeza;Initial Catalog=CUSTOMER;Connection Timeout=60{1}",
                                                    dataColumn,
                                                    GalsaRio.SettingsHelper.ConnectionCredentials));
                    try
                    {
                        customerConnection.Open();
                    }
                    catch (SqlException)
                    {
                    // Any failure to open skips that server. Names are not compared with
                    // "localhost", so the local machine can appear under both names.
                    Log.Info("Either MelbeZa doesn't exist on " + dataColumn + " or the connection was refused");
                        continue;
                    }
                    catch (Exception e)
                    {
                    Log.InfoFormat("Connection failed for {0} with exception {1}", dataColumn, e.Message);
                        continue;
                    }
                    // Close is reached only after a successful open.
                    customerConnection.Close();

                    Log.Info("Connected to " + dataColumn + " adding to list");
                    serverName.Add(dataColumn);
            }
            return serverName;
        }

        /// <summary>
        /// Adds a nullable nvarchar(1) IsAvailableForFormulation column to COLORANTCOSTS only when
        /// it is missing. A missing table makes the indexer return null and the Columns access
        /// throw.
        /// </summary>
        private static void AddIsAvailableForFormulationColumn(Database melbeZaDatabase)
        {
            Table colorantCostsTable = melbeZaDatabase.Tables["COLORANTCOSTS"];
            Column isAvailableForFormulationColumn = colorantCostsTable.Columns["IsAvailableForFormulation"];
            if (isAvailableForFormulationColumn != null) 
                return;

            isAvailableForFormulationColumn = new Column(colorantCostsTable, "IsAvailableForFormulation")
            {
                DataType = DataType.NVarChar(1),
                Nullable = true
            };
            colorantCostsTable.Columns.Add(isAvailableForFormulationColumn);
            colorantCostsTable.Alter();
        }

        /// <summary>
        /// Replaces the marker -1 with NULL in R, G and B of both Color and Colorant. Rows already
        /// NULL are untouched, so running this again changes nothing.
        /// </summary>
        private static void UpdateColorDataMissingRGBValues(Database database)
        {
            //Update Color to hold null instead of -1 for RGB
            database.ExecuteNonQuery("Update Color set R = null where R = -1");
            database.ExecuteNonQuery("Update Color set G = null where G = -1");
            database.ExecuteNonQuery("Update Color set B = null where B = -1");

            //Update Colorant to hold null instead of -1 for RGB
            database.ExecuteNonQuery("Update Colorant set R = null where R = -1");
            database.ExecuteNonQuery("Update Colorant set G = null where G = -1");
            database.ExecuteNonQuery("Update Colorant set B = null where B = -1");
        }

        /// <summary>
        /// Sets PRODLINE to nvarchar(255) on every call.
        /// </summary>
        private static void UpdateProductLineMaxLength(Database database)
        {
            database.ExecuteNonQuery("ALTER table PRODUCTINFO alter column PRODLINE NVARCHAR(255)");
        }

        /// <summary>
        /// Same as UpdateProductLineMaxLength, for the SHEEN column.
        /// </summary>
        private static void UpdateSheenMaxLength(Database database)
        {
            database.ExecuteNonQuery("ALTER table PRODUCTINFO alter column SHEEN NVARCHAR(255)");
        }

        /// <summary>
        /// Same as UpdateProductLineMaxLength, for the USETYPE column.
        /// </summary>
        private static void UpdateUseTypeMaxLength(Database database)
        {
            database.ExecuteNonQuery("ALTER table PRODUCTINFO alter column USETYPE NVARCHAR(255)");
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Adds DATABASEPARTNUMBER (nvarchar(50)) and DATABASEVERSIONNUMBER (nvarchar(10)) to
        /// Formula only where each is missing. Each one is sent with its own Alter.
        /// </summary>
        private static void AddPartNumberColumn(Database customerDatabase)
        {
            // add the default database part number column to the Formula table if 
            // it does not exist
            Table formulaTable = customerDatabase.Tables[FormulaTableName];
            Column partNumberColumn = formulaTable.Columns["DATABASEPARTNUMBER"];
            if (partNumberColumn == null)
            {
                // add the column
                partNumberColumn = new Column(formulaTable, "DATABASEPARTNUMBER")
                {
                    DataType = DataType.NVarChar(50),
                    Nullable = true
                };
                formulaTable.Columns.Add(partNumberColumn);
                formulaTable.Alter();
            }

            Column versionColumn = formulaTable.Columns["DATABASEVERSIONNUMBER"];
            if (versionColumn == null)
            {
                // add the column
                versionColumn = new Column(formulaTable, "DATABASEVERSIONNUMBER")
                {
                    DataType = DataType.NVarChar(10),
                    Nullable = true
                };
                formulaTable.Columns.Add(versionColumn);
                formulaTable.Alter();
            }
        }

        /// <summary>
        /// Adds a nullable nvarchar(255) COLORANTFILE column to Formula only if it is absent.
        /// </summary>
        private static void AddColorantFileColumn(Database customerDatabase)
        {
            // add the colorant file column to the Formula table if 
            // it does not exist
            Table formulaTable = customerDatabase.Tables[FormulaTableName];
            Column colorantFileColumn = formulaTable.Columns["COLORANTFILE"];
            if (colorantFileColumn != null)
            {
                return;
            }

            // add the column
            colorantFileColumn = new Column(formulaTable, "COLORANTFILE")
            {
                DataType = DataType.NVarChar(255),
                Nullable = true
            };
            formulaTable.Columns.Add(colorantFileColumn);
            formulaTable.Alter();
        }

        /// <summary>
        /// Handles the timer's Elapsed event by starting the shared worker. That means
        /// _backupWorker must already be assigned by ActivateBackupAgents.
        /// </summary>
        private void BackupCustomerFiles(object sender, ElapsedEventArgs e)
        {
            _backupWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on the worker thread. It saves the current time as LastBackupTime whether or not
        /// BackupDatabase returned true.
        /// </summary>
        private void Backupworker(object sender, DoWorkEventArgs e)
        {
            BackupDatabase(_autoBackupPath, null);
            var settings = new AutoBackupSettings { LastBackupTime = DateTime.Now };
            settings.Save();
        }

        /// <summary>
        /// Connects to ConnectionServerInstanceName, not ServerName, with the configured
        /// credentials. If that fails to open or throws, it connects as the SQL Server sa login and
        /// calls ChangePassword. That call sets the password of the connection's login to
        /// ConnectionPassword. Exceptions in the catch branch are not handled here.
        /// </summary>
        public void UpdateToLatestPassword()
        {

            Log.Info("Testing password.");
            try
            {
                ServerConnection serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection(GalsaRio.SettingsHelper.ConnectionServerInstanceName,
                    GalsaRio.SettingsHelper.ConnectionUserName, 
                    GalsaRio.SettingsHelper.ConnectionPassword);
                serverConnection.Connect();
                // When the connection is open, the configured credentials work and nothing is
                // changed.
                if (serverConnection.IsOpen)
                {
                    serverConnection.Disconnect();
                }
                else
                {
                    serverConnection.Disconnect();

                    // connect to the server
                    serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection(GalsaRio.SettingsHelper.ConnectionServerInstanceName, "sa", "SA_PASSWORD_PLACEHOLDER");
                    serverConnection.ChangePassword(GalsaRio.SettingsHelper.ConnectionPassword);
                    serverConnection.Disconnect();
                }
            }
            catch
            {
                // A throwing Connect, such as a rejected login, leads to the same password change
                // as the not-open branch above.
                Log.Info("trying to change password, again.");

                // connect to the server
                var serverConnection = new Microsoft.SqlServer.Management.Common.ServerConnection(GalsaRio.SettingsHelper.ConnectionServerInstanceName, "sa", "SA_PASSWORD_PLACEHOLDER");
                Log.Info("connected...");
                serverConnection.ChangePassword(GalsaRio.SettingsHelper.ConnectionPassword);
                serverConnection.Disconnect();
            }


        }

        #endregion
    }
}
