/*
 * View model bound to the import message window. Each property stores a value and raises a change
 * notification for the view; callers such as the launcher set most of them to switch parts of the
 * window on and off and to report progress and status. The fluid ounce list and selection pass
 * straight through to the import/export model, and pressing OK raises OkButtonClicked so a
 * listener can act on the import.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Dalmelor.Housekeeping.CustomerFiles;
using Dalmelor.Properties;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping
{
    internal class ImportMessageBoxViewModel:ViewModelBase
    {
        /// <summary>
        /// Raised through GenericEventHandlerHelper when OkCommand executes; the view model does
        /// nothing else on OK.
        /// </summary>
        public event GenericEventHandler OkButtonClicked;

        #region Private fields

        private readonly IImportExportModel _importExportModel;
        private bool _isMessageBoxProgressBarVisible;
        private bool _isOkVisible;
        private bool _isCancelVisible;
        private bool _isfluidOzListVisible;
        private string _importTextBlock;
        private SoldaTix.MVVM.RelayCommand _okCommand;
        private int _selectedFluidOz;
        private int _messageBoxProgess;
        private string _statusMessage;
        private bool _statusMessageVisible;

        #endregion

        #region Constructors

        public ImportMessageBoxViewModel(IImportExportModel importExportModel)
        {
            _importExportModel = importExportModel;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Read from the model on every access rather than cached, so the view sees whatever
        /// collection the model currently returns.
        /// </summary>
        public ObservableCollection<string> FluidOzList => _importExportModel.GetFluidOzList();

        /// <summary>
        /// Progress value for the window's progress bar; no range is enforced here, so callers must
        /// keep it within the range the bar uses.
        /// </summary>
        public int MessageBoxProgress
        {
            get
            {
                return _messageBoxProgess;
            }
            
            // Setters in this class raise the notification on every assignment, even when the
            // value is unchanged.
            set
            {
                _messageBoxProgess = value;
                OnPropertyChanged("MessageBoxProgress");
            }
        }

        public string StatusMessage
        {
            get
            {
                return _statusMessage;
            }

            set
            {
                _statusMessage = value;
                OnPropertyChanged("StatusMessage");
            }
        }

        public bool StatusMessageVisible
        {
            get
            {
                return _statusMessageVisible;
            }

            set
            {
                _statusMessageVisible = value;
                OnPropertyChanged("StatusMessageVisible");
            }
        }

        public bool MessageBoxProgressBarVisible
        {
            get
            {
                return _isMessageBoxProgressBarVisible;
            }

            set
            {
                _isMessageBoxProgressBarVisible = value;
                OnPropertyChanged("MessageBoxProgressBarVisible");
            }
        }

        public bool OkVisible
        {
            get
            {
                return _isOkVisible;
            }

            set
            {
                _isOkVisible = value;
                OnPropertyChanged("OkVisible");
            }
        }

        public bool CancelVisible
        {
            get
            {
                return _isCancelVisible;
            }

            set
            {
                _isCancelVisible = value;
                OnPropertyChanged("CancelVisible");
            }
        }

        public string ImportTextBlock
        {
            get
            {
                return _importTextBlock;
            }

            set
            {
                _importTextBlock = value;
                OnPropertyChanged("ImportTextBlock");
            }
        }

        public int SelectedFluidOz
        {
            get
            {
                return _selectedFluidOz;
            }

            // The index is pushed to the model before notifying, so anything reacting to the
            // notification finds the model already updated; the index is passed on unchecked.
            set
            {
                _selectedFluidOz = value;
                _importExportModel.SetFluidOzSelection (_selectedFluidOz);
                OnPropertyChanged("SelectedFluidOz");
            }
        }

        public bool FluidOzListVisible
        {
            get
            {
                return _isfluidOzListVisible;
            }
            set
            {
                _isfluidOzListVisible = value;
                OnPropertyChanged("FluidOzListVisible");
            }
        }

        #endregion
        #region Commands

        public ICommand OkCommand
        {
            // Created on first access and cached, so the view binds to one instance; the command
            // parameter is ignored.
            get { return _okCommand ?? (_okCommand = new SoldaTix.MVVM.RelayCommand(param => OnOkButtonCommand())); }
        }

        #endregion

        private void OnOkButtonCommand()
        {
            GenericEventHandlerHelper.FireEvent(OkButtonClicked);
        }

    }
}
