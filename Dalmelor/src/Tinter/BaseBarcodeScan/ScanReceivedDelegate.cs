/*
 * Callback signature that takes scanned barcode text and returns a bool result.
 */
namespace Dalmelor.Tinter.BaseBarcodeScan
{
    public delegate bool ScanReceivedDelegate(string barcodeText);
}
