/*
 * Contract reporting whether a base was scanned and checking a barcode string.
 */
namespace Dalmelor.Tinter.BaseBarcodeScan
{
    public interface IBaseBarcodeScanner
    {

        bool IsBaseScanned();
        
        bool CheckBarcode(string barCodeText);
    }
}
