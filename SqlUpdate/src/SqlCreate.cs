/*
 * Builds the SQL Server copy of one formula book whose files sit in a single folder, identified
 * through its name.dat. Create(bool) syncs from the existing files through DatabaseSync.Sync, the
 * converter overload loads already deserialized data through DatabaseSync.Load, and RegenBarcodes
 * only rebuilds barcodes. Each of these first sets the database that DropCreatedDatabase and
 * DetachCreatedDatabase act on, so those two must be called afterwards.
 */
using System;
using System.IO;
using log4net;
using RaimaNet.Dao;
using SoldaTix;
using GalsaRio;
using GalsaRio.MelbeZa;
using GalsaRio.PaintLine;
using GalsaRio.ProductNames;
using SoldaTix.ProductNames;
using SoldaTix.Utility;
using EvreRo.Dao;

namespace SqlUpdate
{
    class SqlCreate
    {
        private readonly IDaoFactory _daofactory;
        private readonly IFileUtils _fileUtils;
        private readonly string _path;
        /// <summary>
        /// In crawler mode, Create skips databases already at the current schema and removes
        /// existing Raima files even for the Server type.
        /// </summary>
        private readonly bool _isCrawler;
        private DatabaseSync _databaseSync;
        private IDatabase _database;
        private readonly SqlSchemaUpdater _sqlSchemaUpdater;
        private static readonly ILog Log = LogManager.GetLogger(typeof(SqlCreate));

        public static Func<IFileUtils> CreateFileUtils = () => new FileUtils();

        public SqlCreate(string path, IDaoFactory daoFactory, bool isCrawler)
        {
            _path = path;
            _fileUtils = CreateFileUtils();
            _daofactory = daoFactory;
            _isCrawler = isCrawler;
            // The schema updater is always built for Version2 and the Server application type,
            // whatever type Create later receives.
            _sqlSchemaUpdater = new SqlSchemaUpdater(new FormulaBookProductNamesIOFactory(EFormulaBookSchema.Version2, EApplicationType.Server), daoFactory, new ProductNameFactory(new ProductNameGenerator(EFormulaBookSchema.Version2, EApplicationType.Server)));
        }

        /// <summary>
        /// Cleared at the start of Create(bool) and set on its directory and schema-current
        /// failures; the other methods leave it alone.
        /// </summary>
        public string ErrorMsg { get; set; }

        public bool Create(bool useOption, EApplicationType applicationType = EApplicationType.WB)
        {
            ErrorMsg = "";
            if (!_fileUtils.DirectoryExist(_path))
            {
                ErrorMsg = "Could not create SQL Database. Directory not found " + _path;
                Log.Error(ErrorMsg);
                throw new DirectoryNotFoundException(ErrorMsg);
            }

            _database = CreateDatabaseForPath();

            // In crawler mode, a database already at the current schema returns false, and Crawler
            // logs that as a failure with this message.
            if (_isCrawler && _sqlSchemaUpdater.IsSqlSchemaCurrent(_database, applicationType))
            {
                ErrorMsg = $"Database part #{_database.Part} already at schema 2.";
                Log.Warn(ErrorMsg);
                return false;
            }

            // Existing Raima files are deleted before the sync for any non-Server type, and for
            // Server only in crawler mode.
            if ((applicationType != EApplicationType.Server || _isCrawler) && _database.IsRaimaDatabaseFilesExist())
            {
                _database.Delete(applicationType);
            }
            else
            {
                _database.IsSQLServerDatabaseFilesExist();
            }

            // The sync receives a one-item read-only list and a product name generator whose
            // UseOption comes from the caller.
            _databaseSync = new DatabaseSync(ListUtils.ListWithItems<IDatabase>(new[] { _database }).AsReadOnly(), _daofactory.CreateFormulaBookRaimaDao(), new ProductNameFactory(new ProductNameGenerator(_daofactory.GetFormulaBookSchema(), applicationType) { UseOption = useOption }), _daofactory.GetFormulaBookSchema(), applicationType, _daofactory)
            {
                ForceOverwrite = true,
                IsShouldRemoveDatabases = false,
            };
            
            _databaseSync.Sync(applicationType);

            return true;
        }

        public void Create(IMelbezaDatabaseConverterData melbezaDatabaseConverterData, bool useOption, EApplicationType appType)
        {
            if (!_fileUtils.DirectoryExist(_path))
            {
                throw new DirectoryNotFoundException("Could not create SQL Database. Directory not found " + _path);
            }

            _database = CreateDatabaseForPath();
            // Deletion and DatabaseSync use the DAO factory's own application type, while appType
            // is passed only to Load.
            var newAppType = _daofactory.ApplicationType;

            _database.Delete(newAppType);
            _databaseSync = new DatabaseSync(melbezaDatabaseConverterData, _daofactory.CreateFormulaBookRaimaDao(), new ProductNameFactory(new ProductNameGenerator(_daofactory.GetFormulaBookSchema(), newAppType) { UseOption = useOption }), _daofactory.GetFormulaBookSchema(), newAppType, _daofactory)
            {
                ForceOverwrite = true,
                IsShouldRemoveDatabases = false,
            };


            _databaseSync.Load(_database, appType);
        }

        private IDatabase CreateDatabaseForPath()
        {
            // name.dat is read again from _path on each call, so every Create and RegenBarcodes
            // picks up its current name, part number and version.
            NameDat nameDat = new NameDat(_path);
            return new Database(nameDat.Name, _path, nameDat.PartNumber, nameDat.Version, SoldaTix.EDatabaseType.ColorDesigner);
        }

        /// <summary>
        /// Acts on the database set by the last Create or RegenBarcodes. Before either has run,
        /// _database is null and the call throws NullReferenceException.
        /// </summary>
        public void DropCreatedDatabase(EApplicationType applicationType)
        {
            _database.Delete(applicationType);
        }

        public void DetachCreatedDatabase(EApplicationType applicationType)
        {
            _database.Detach(applicationType);
        }

        /// <summary>
        /// Defaults to Server, unlike Create, and neither deletes nor syncs the database;
        /// DatabaseSync reports the outcome as a BarcodeSyncResult.
        /// </summary>
        public BarcodeSyncResult RegenBarcodes(EApplicationType applicationType = EApplicationType.Server)
        {
            _database = CreateDatabaseForPath();
            _databaseSync = new DatabaseSync(ListUtils.ListWithItems<IDatabase>(new[] { _database }).AsReadOnly(), _daofactory.CreateFormulaBookRaimaDao(), applicationType);
            return _databaseSync.RegenBarcodes(_database);
        }
    }
}
