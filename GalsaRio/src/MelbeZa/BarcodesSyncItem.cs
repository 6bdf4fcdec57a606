/*
 * Copies UPC values from the database's base barcodes XML into its SQL Server database, adding
 * only those not already present, through a version 2 writer bound to that database.
 */
using SoldaTix;

namespace GalsaRio.MelbeZa
{
    internal class BarcodesSyncItem
    {
        private readonly IDatabase _database;
        private readonly MelbezaDatabaseWriterFactory _databaseWriterFactory;

        public BarcodesSyncItem(IDatabase database, MelbezaDatabaseWriterFactory databaseWriterFactory)
        {
            _database = database;
            _databaseWriterFactory = databaseWriterFactory;
        }

        public BarcodeSyncResult SyncBarcodes()
        {
            // The connection string is built for the PaintLine application type regardless of how
            // the database was created.
            var connectionString = SqlConnectionProvider.GetConnectionStringForDatabase(EApplicationType.PaintLine, _database.SqlServerDatabaseName());
            var databaseWriter = _databaseWriterFactory.CreateVersion2DatabaseWriter(connectionString);

            var result = databaseWriter.AddUPCValuesFromBaseBarcodesXmlIfNotAlreadyThere(_database);
            return result;
        }
    }
}
