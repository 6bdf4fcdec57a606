/*
 * View model contract for barcode search text and a search filter. ScanReceived and CloseView are
 * settable callbacks, so the owner of the view model supplies them.
 */
using System.Windows.Input;

namespace Dalmelor.Tinter.BaseBarcodeScan
{
    public interface IBaseBarcodeScanViewModel
    {
        string SearchFilter { get; set; }

        ICommand CancelCommand { get; }

        string SearchText { get; set; }

        ScanReceivedDelegate ScanReceived { get;  set; }

        CloseViewDelegate CloseView { get; set; }

        bool FoundBarCode { get; set; }

        void OnSearch();
    }
}
