/*
 * Builds a PaintLine SQL Server database in an output folder and fills it from converter data.
 * CreateDatabase writes the name dat file, removes any earlier database and files of the same
 * name, runs two creation scripts and returns a Database describing the result. PopulateDatabase
 * then adds rows through a version 2 formula adder and, for the PaintLine application type, saves
 * the converter data as encrypted JSON beside the database. DetachDatabase releases the database
 * from the server and deletes the log files in its folder.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using log4net;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Newtonsoft.Json;
using SoldaTix;
using SoldaTix.DatabaseUtils;
using SoldaTix.ProductNames;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;
using GalsaRio.ProductNames;
using EvreRo.Dao;

namespace GalsaRio.PaintLine
{
    public class PaintLineFactory
    {
        /// <summary>
        /// Base name without extension, joined to the output folder and passed to the creation
        /// scripts as the physical database name.
        /// </summary>
        private const string PaintLineDatabaseName = "paintline";
        private static readonly ILog Log = LogManager.GetLogger(typeof (PaintLineFactory));
        public const string PaintLineMdfName = "paintline.mdf";
        private const string PaintLineLdfName = "paintline_log.ldf";

        private readonly INameDatBuilder _nameDatBuilder;
        private readonly EApplicationType _applicationType;
        private readonly MelbezaDatabaseWriterFactory _databaseFactory;

        /// <summary>
        /// Default wiring for the PaintLine application type; the other constructor lets the name
        /// builder, application type and script factory be supplied.
        /// </summary>
        public PaintLineFactory() : this(new NameDatBuilder(), EApplicationType.PaintLine, new MelbezaDatabaseWriterFactory()) { }

        /// <summary>
        /// Gives the data file path CreateEmptyDatabase checks and deletes, e.g. "C:\out" becomes
        /// "C:\out\paintline.mdf".
        /// </summary>
        public static string GetMdfFilePath(string databasePath)
        {
            return Path.Combine(databasePath, PaintLineMdfName);
        }

        public PaintLineFactory(INameDatBuilder nameDatBuilder, EApplicationType applicationType, MelbezaDatabaseWriterFactory databaseFactory)
        {
            _nameDatBuilder = nameDatBuilder;
            _applicationType = applicationType;
            _databaseFactory = databaseFactory;
        }

        /// <summary>
        /// The name dat file is written before the database is created, and the SQL Server database
        /// name is derived from the part number, so a second call with the same part number
        /// replaces the earlier database.
        /// </summary>
        public IDatabase CreateDatabase(string databaseName, string databasePartNumber, string databaseVersion, FormulaDisplaySettings delimiterSettings, string outputFolder)
        {
            _nameDatBuilder.BuildNameDatFile(outputFolder, databaseName, databasePartNumber, databaseVersion);

            CreateEmptyDatabase(databasePartNumber, outputFolder);


            return new SoldaTix.Database(databaseName, outputFolder, databasePartNumber, databaseVersion, EDatabaseType.PaintLine, null);
        }


        public void PopulateDatabase(IDatabase database, IMelbezaDatabaseConverterData data, bool includeColorantData,
            bool includeFormulasForLookup)
        {
            // Both the formula adder and the SQL product names object are tied to this database:
            // the first by its SQL Server name and this factory's application type, the second by
            // its folder.
            var formulaSqlAdder = new FormulaSqlAdderVersion2(SqlConnectionProvider.GetConnectionStringForDatabase(_applicationType, database.SqlServerDatabaseName()));
            var sqlProductNameIO = new FormulaBookProductNamesIOFactory(EFormulaBookSchema.Version2, _applicationType).CreateSQLProductNames(database.Path);

            formulaSqlAdder.AddDatabase(database);
            formulaSqlAdder.AddDelimitersToDatabase(data.DelimiterSettings);
            formulaSqlAdder.AddCansizes(data.CanSizesList, data.DefaultCanSize);
            // IDs are reset after the database, delimiter and can size rows go in, and before any
            // linking rows, formulas or colorants are added.
            formulaSqlAdder.ResetDatabaseIDs();

            // Colorant data is split around the formulas: linking rows are added before them,
            // colorant values and formulation info files after.
            if (includeColorantData)
            {
                formulaSqlAdder.AddFormulaLinkingRows(data, sqlProductNameIO);
            }

            if (includeFormulasForLookup)
            {
                // The SQL product names object is passed as the IProductNamesCollector it
                // implements.
                formulaSqlAdder.AddFormulas(data, sqlProductNameIO, database);
            }

            if (includeColorantData)
            {
                formulaSqlAdder.AddColorants(data.ColorantValueList);
                formulaSqlAdder.AddFormulationInfoFiles(database.Path, data.IFSFiles);
            }

            // The JSON is written for the PaintLine type even when both flags are false, recording
            // that neither part was included.
            if (_applicationType == EApplicationType.PaintLine)
            {
                WritePaintlineJson(database, data, includeColorantData, includeFormulasForLookup);
            }
        }

        static void WritePaintlineJson(IDatabase database, IMelbezaDatabaseConverterData data, bool includeColorantData, bool includeFormulasForLookup)
        {
            // The flags are stored on the caller's data object so the saved JSON records which
            // parts went into the database.
            data.IncludeColorantData = includeColorantData;
            data.IncludeFormulasForLookup = includeFormulasForLookup;

            // TypeNameHandling.Auto writes a $type entry wherever a value's runtime type differs
            // from its declared type, so interface-typed members can be rebuilt when the file is
            // read back.
            JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, };
            var json = JsonConvert.SerializeObject(data, Formatting.Indented, settings);
            var encryptedString = new SimpleAES().EncryptToString(json);
            var outpath = Path.Combine(database.Path, "pl.json");
            // The encrypted text replaces any existing pl.json in the database folder.
            File.WriteAllText(outpath, encryptedString);

            Log.Info($"Converter data written to {outpath}");
        }

        /// <summary>
        /// The database to detach is found by the name derived from the part number, so this must
        /// receive the part number given to CreateDatabase.
        /// </summary>
        public void DetachDatabase(string databasePartNumber, string databaseDirectory)
        {
            var connectionString = SqlConnectionProvider.GetConnectionString(_applicationType);

            DatabaseUtility.DetachDatabase(DatabaseUtility.GetDatabaseNameFromPartNumber(databasePartNumber), connectionString);

            DatabaseUtility.DeleteAllLdfFiles(databaseDirectory);
        }

        /// <summary>
        /// Drops any database and leftover files of the same name, then runs the Melbeza script
        /// followed by the version 2 script, and finally switches the database to the simple
        /// recovery model.
        /// </summary>
        private void CreateEmptyDatabase(string databasePartNumber, string outputFolder)
        {
            var connectionString = SqlConnectionProvider.GetConnectionString(_applicationType);
            var mdfName = Path.Combine(outputFolder, PaintLineMdfName);
            var ldfName = Path.Combine(outputFolder, PaintLineLdfName);
            var databaseName = DatabaseUtility.GetDatabaseNameFromPartNumber(databasePartNumber);
            var physicalDatabaseName = Path.Combine(outputFolder, PaintLineDatabaseName);

            Log.Info("Creating new database for Part Number: " + databasePartNumber);

            using (var sqlConnection = new SqlConnection(connectionString))
            {
                sqlConnection.Open();
                // SMO's ServerConnection takes a Microsoft.Data.SqlClient connection, so one is
                // built from the same connection string.
                var server = new Server(new ServerConnection(new Microsoft.Data.SqlClient.SqlConnection(sqlConnection.ConnectionString)));

                RemovePreexistingDatabase(connectionString, mdfName, ldfName, server, databaseName);

                Log.Info("Executing SQL to create database");
                // Both scripts are formatted with the database name as {0} and the physical name
                // as {1}; for folder "C:\out" the physical name is "C:\out\paintline".
                var script = string.Format(_databaseFactory.GetCreateMelbezaSqlDatabaseScript(), databaseName, physicalDatabaseName);
                server.ConnectionContext.ExecuteNonQuery(script);

                script = string.Format(_databaseFactory.GetCreateSqlDatabaseVersion2Script(), databaseName, physicalDatabaseName);
                server.ConnectionContext.ExecuteNonQuery(script);

                Log.Info("Database created.");

                // Simple recovery keeps the transaction log from growing with full log backups
                // while the database is filled.
                server.SetSimpleRecoveryModel(databaseName);
                sqlConnection.Close();
            }
        }

        /// <summary>
        /// Leaves neither a server database named databaseName nor data and log files at the given
        /// paths, so the creation scripts start from nothing.
        /// </summary>
        internal static void RemovePreexistingDatabase(string connectionString, string mdfName, string ldfName, Server server, string databaseName)
        {
            if (server.Databases.Contains(databaseName))
            {
                try
                {
                    Log.Info("Detach Database " + databaseName);
                    var database = server.Databases[databaseName];
                    // The null check covers the indexer returning no database even though Contains
                    // reported one.
                    database?.Drop();

                    Log.Info("Database deatached");
                }
                catch (FailedOperationException e)
                {
                    // When SMO's Drop fails, DatabaseUtility.RemoveDatabase is tried instead;
                    // exceptions of other types are not caught here.
                    Log.Error("Not able to detatch " + databaseName, e);
                    DatabaseUtility.RemoveDatabase(databaseName, connectionString);

                }
            }
            // The files are deleted whether or not the server listed the database, which also
            // clears files from a database that was already detached; a failing File.Delete throws
            // to the caller.
            if (File.Exists(mdfName))
            {
                Log.Info("MDF exist for " + databaseName + ". Attempting to delete.");
                File.Delete(mdfName);
            }
            if (File.Exists(ldfName))
            {
                Log.Info("LDF exist for " + databaseName + ". Attempting to delete.");
                File.Delete(ldfName);
            }
        }
    }
}
