using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.Paint;

namespace EvreRo.BaseBarcode
{
    /// <summary>
    /// Creates BaseBarcode Readers
    /// </summary>
    public interface IBaseBarcodeReaderFactory
    {
        /// <summary>
        /// Created a base barocde reader for an XML file.
        /// </summary>
        IBaseBarcodeReader CreateXMLBaseBarCodeReader(string barcodeFilePath);

        /// <summary>
        /// Created a base barcode reader for a base barcode database.
        /// </summary>
        IBaseBarcodeReader CreateDatBaseBarCodeReader(IPaintDatabase paintDatabase, IDatabase database, string filePath);

        /// <summary>
        /// Created a base barcode reader for an SQL database.
        /// </summary>
        IBaseBarcodeReader CreateSQLBaseBarCodeReader(IDatabase db, string connectionString, string selectedBarCodeSet);
    }
}
