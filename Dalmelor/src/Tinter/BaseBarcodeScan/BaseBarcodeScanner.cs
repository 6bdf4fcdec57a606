using System.Windows;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Utility;

namespace Dalmelor.Tinter.BaseBarcodeScan
{
    /// <summary>
    /// Shows a modal scan dialog and compares the scanned text with the expected base barcode.
    /// </summary>
    public class BaseBarcodeScanner : IBaseBarcodeScanner
    {
        private readonly string _baseBarcode;
        private readonly IMessageShower _messageShower;

        /// <summary>
        /// Creates the view that allows base barcode scanning
        /// </summary>
        public CreateBaseBarcodeScanViewDelegate CreateBaseBarcodeScanView =
            (viewModel, owner) => new BaseBarcodeScanView { DataContext = viewModel, Owner = owner };

        /// <summary>
        /// Creates the view model for the base barcode scan view
        /// </summary>
        public CreateViewModelDelegate CreateBaseBarcodeScanViewModel =
            messageShower => new BaseBarcodeScanViewModel(messageShower);

        /// <summary>
        /// Create the can size INI factory. Needed for unit testing
        /// </summary>
        public CreateCanSizeINIFactoryDelegate CreateCanSizeINIFactory =
            () => new CanSizeIniFactory();

        /// <summary>
        /// Creates the file utils class. Needed for unit testing
        /// </summary>
        public CreateFileUtilsDelegate CreateFileUtils =
            () => new FileUtils();

        /// <summary>
        /// Get a reference to the main window
        /// </summary>
        public GetMainWindowDelegate GetMainWindow =
            () => MainWindow.Instance;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="baseBarcode">expected barcode</param>
        /// <param name="messageShower">used to show messages to the user</param>
        public BaseBarcodeScanner(
            string baseBarcode,
            IMessageShower messageShower)
        {
            _baseBarcode = baseBarcode;
            _messageShower = messageShower;
        }

        /// <summary>
        /// Scans in a base barcode. Does not proceed until a valid base barcode is scanned or the user
        /// cancels
        /// </summary>
        public bool IsBaseScanned()
        {
            // With no expected barcode there is nothing to check, so the scan counts as passed
            // without showing a dialog.
            if (string.IsNullOrEmpty(_baseBarcode))
            {
                return true;
            }

            IBaseBarcodeScanViewModel viewModel = CreateBaseBarcodeScanViewModel(_messageShower);
            IBaseBarcodeScanView dialog = CreateBaseBarcodeScanView(viewModel, GetMainWindow());

            CloseViewDelegate closeHandler = dialog.Close;
            viewModel.CloseView = closeHandler;
            // The view model asks this scanner to judge each scan, so the expected code never
            // leaves this class.
            viewModel.ScanReceived = CheckBarcode;

            dialog.ShowDialog();

            // This object is garbage collected while the method register is still attached. This causes
            // a leak
            viewModel.CloseView = null;
            viewModel.ScanReceived = null;

            // Cancelling or closing the window leaves this false, because only a matching scan
            // sets it.
            return viewModel.FoundBarCode;
        }

        public bool CheckBarcode(string barCodeText)
        {
            // The match is exact and case-sensitive; _baseBarcode is never null here when called
            // from IsBaseScanned.
            return _baseBarcode.Equals(barCodeText);
        }
    }
}
