using Dalmelor.Properties;
using System.Windows.Input;
using SoldaTix;
using SoldaTix.MVVM;

namespace Dalmelor.Tinter.BaseBarcodeScan
{
    internal class BaseBarcodeScanViewModel : ViewModelBase, IBaseBarcodeScanViewModel
    {
        private readonly IMessageShower _messageShower;

        /// <summary>
        /// Constructor
        /// </summary>
        public BaseBarcodeScanViewModel(IMessageShower messageShower)
        {
            _messageShower = messageShower;
        }

        #region Implementation of IBaseBarcodeScanViewModel

        /// <summary>
        /// Filter to base the search on
        /// </summary>
        public string SearchFilter { get; set; }

        /// <summary>
        /// Async search notifier
        /// </summary>
        public ScanReceivedDelegate ScanReceived { get; set; }

        /// <summary>
        /// Close view notifier
        /// </summary>
        public CloseViewDelegate CloseView { get; set; }

        /// <summary>
        /// Command to cancel the search
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ??
                    (_cancelCommand = new RelayCommand(param => OnCancel()));
            }
        }

        #endregion

        /// <summary>
        /// Get a value indicating whether a bar code was found
        /// </summary>
        public bool FoundBarCode
        {
            get { return _foundBarCode; }
            set
            {
                _foundBarCode = value;
                OnPropertyChanged("FoundBarCode");
            }
        }

        /// <summary>
        /// Get or set the text in the search box
        /// </summary>
        public string SearchText 
        {
            get { return _searchText; }
            set 
            { 
                _searchText = value;
                OnPropertyChanged("SearchText");
            }
        }

        /// <summary>
        /// Handles the barcode search. This is the entry point from the view code behind.
        /// </summary>
        public void OnSearch()
        {
            // ScanReceived must be set beforehand; a null delegate throws here.
            if (ScanReceived(SearchFilter))
            {
                FoundBarCode = true;
                CloseView();
            }
            else
            {
                // A wrong scan clears the box so the next scan starts fresh, and the dialog stays
                // open until a match or a cancel.
                SearchText = "";
                _messageShower.ShowError(Strings.BarcodeNotFound);
                FoundBarCode = false;
            }
        }

        /// <summary>
        /// Called when the user has pressed the cancel button
        /// </summary>
        private void OnCancel()
        {
			// The null check lets a cancel arrive after the scanner has cleared CloseView without
			// throwing.
			if (CloseView != null) CloseView();
        }

        private bool _foundBarCode;
        private string _searchText;
        private ICommand _cancelCommand;
    }
}
