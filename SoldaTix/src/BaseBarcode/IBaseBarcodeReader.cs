/*
 * Declares a reader that looks up a base barcode string from product selections, base type and can
 * size index, and lists barcode items and set names per database.
 */
namespace SoldaTix.BaseBarcode
{
    using System.Collections.Generic;

    public interface IBaseBarcodeReader
    {
        string GetBarcodeFor(IList<string> productSelections, string baseType, int canSizeIndex, bool anySet);

        IEnumerable<BaseBarcodeSQLItem> GetBarcodes();

        IEnumerable<string> GetBarcodeSetNamesForPaintLine(IDatabase database);

        void ReloadReaderForSelectedBarcode(string value);

        string GetDefaultBarcodeSetName(IDatabase paintLineDb);
    }
}
