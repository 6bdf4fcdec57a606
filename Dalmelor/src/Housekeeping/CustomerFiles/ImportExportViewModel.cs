/*
 * Runs the customer database export and import screen. Export writes the database to a
 * tab-delimited file on one background worker. Import first checks the chosen file against the
 * selected source type, may show a confirmation message box, and then runs the matching
 * DatabaseUtilities conversion on a second worker. Paths and file names persist in the settings
 * wrapper and fall back to model defaults when empty. DatabaseUtilities events feed percent and
 * status text into the import worker, whose handlers update the message box view model. Completion
 * handlers hide the busy indicator and report the outcome through the message shower.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Input;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    internal class ImportExportViewModel : ViewModelBase
    {
        private readonly IImportExportModel _importExportModel;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IMessageShower _msgboxShower;
        private readonly IBusyIndicator _busyIndicatorViewModel;
        private RelayCommand _exportDbCommand;
        private RelayCommand _importDbCommand;
        private readonly ImportMessageBoxViewModel _importMessageBoxViewModel;
        private readonly ImportMessageBoxLauncher _importMessageBoxLauncher;
        private int _selectedImportCustomerFileType;
        private readonly string _extractAndAttachingDatabaseString;
        private string _statusMessage;
        /// <summary>
        /// One worker per operation; the IsBusy checks stop a second run of the same operation
        /// while one is active.
        /// </summary>
        private readonly BackgroundWorker _exportWorker = new BackgroundWorker();
        private readonly BackgroundWorker _importWorker = new BackgroundWorker();

        private readonly string _exportDBErrorString = Properties.Strings.ExportDBError;
        private readonly string _exportDBSuccessString = Properties.Strings.ExportDBSuccess;
        private readonly string _customerDbImportProgress = Properties.Strings.CustomerDBImportProgress;
        private readonly string _importDBCancelledString = Properties.Strings.ImportDBCancelled;
        private readonly string _importDBErrorString = Properties.Strings.ImportDBError;
        private readonly string _importCustomerFilesErrorString = Properties.Strings.ImportCustomerFilesError;
        private readonly string _importDBSuccessString = Properties.Strings.ImportDBSuccess;
        private readonly string _customerFileInspectInformationString = Properties.Strings.CustomerFileInspectInformation;
        private readonly string _importDBWarningString = Properties.Strings.ImportDBWarning;
        
       

        public ImportExportViewModel(IImportExportModel importExportModel, ImportMessageBoxViewModel importMessageBoxViewModel, ImportMessageBoxLauncher importMessageBoxLauncher,  ISettingsWrapper settingsWrapper, IMessageShower msgboxShower, IBusyIndicator busyIndicatorViewModel)
        {
            _importExportModel = importExportModel;
            _settingsWrapper = settingsWrapper;
            _busyIndicatorViewModel = busyIndicatorViewModel;
            _msgboxShower = msgboxShower;
            _importMessageBoxLauncher = importMessageBoxLauncher;
            _importMessageBoxViewModel = importMessageBoxViewModel;
            // Set through the property rather than the field, so the model's fluid-ounce index and
            // the change notification are updated as well.
            SelectedImportCustomerFileType = (int)EDatabaseImportType.PaintMaker;
            _extractAndAttachingDatabaseString = Properties.Strings.ExtractAndAttachCustomerDatabase;
            
            _settingsWrapper.PropertyChanged += (psender, args) =>
            {
                // Notifications with an empty property name are ignored; any named settings change
                // recomputes ImportBtnEnabled.
                if (args.PropertyName.Equals("")) return;

                UpdateForNavigationButtons(_settingsWrapper);
            };

            // For PaintMaker imports, the worker starts only when OK is clicked in the import
            // message box.
            _importMessageBoxViewModel.OkButtonClicked += OnReadyToImport;

            // ReadImportDb reports progress through the import worker's ReportProgress, so the
            // ProgressChanged handler applies it.
            DatabaseUtilities.ReadImportDb  += RestoreCompletionStatusInPercent;
            DatabaseUtilities.CloseImportDb += RestoreComplete;
            DatabaseUtilities.UpdateMessageEvent += RestoreCompletionStatusMessage;

            _exportWorker.DoWork += ExportWorkerDoWork;
            _exportWorker.RunWorkerCompleted += ExportWorkerRunWorkerCompleted;

            _importWorker.DoWork += ImportWorkerDoWork;
            _importWorker.ProgressChanged += ImportWorkerProgressChanged;
            _importWorker.RunWorkerCompleted += ImportWorkerRunWorkerCompleted;
        } 

        public string SelectedExportPath
        {
            get
            { 
                var tempString = _settingsWrapper.ExportCustomerDbPath;

                // An empty stored path falls back to the user's Personal folder, so the getter
                // normally returns a usable folder.
                if (string.IsNullOrEmpty(tempString))
                {
                    tempString = _importExportModel.DefaultPath;
                }
                return tempString;
            }
            set
            {
                // A folder that does not exist shows an error and leaves the stored setting
                // unchanged; an empty value is accepted and stored.
                if (!IsValidPath(value))
                {
                    _msgboxShower.ShowError(Properties.Strings.InvalidPath);
                    return;
                }
                _settingsWrapper.ExportCustomerDbPath = value;
                OnPropertyChanged("SelectedExportPath");
            }
        }

        public bool IsValidPath(string value)
        {
            return string.IsNullOrEmpty(value) || Directory.Exists(value);
        }

        public bool IsValidFilePath(string value)
        {
            // The && binds before the ||, so this is true for empty input, or for an existing path
            // that is a file and not a directory.
            return string.IsNullOrEmpty(value) || File.Exists(value) && !Directory.Exists(value);
        }

        public bool IsValidImportFileType(string value)
        {
            // Matching uses a case-sensitive Contains on the whole path. For example, "orders.mdb"
            // passes only while PaintMaker is selected. The "cdb" check has no dot, so those
            // letters anywhere in the path match for ColorDesigner.
            if (string.IsNullOrEmpty(value)) return true;
            
            if (value.Contains(".mdb") && (EDatabaseImportType.PaintMaker.Equals((EDatabaseImportType) SelectedImportCustomerFileType)))
            {
                return true;
            }
            if (value.Contains(".out") && EDatabaseImportType.ColoRx.Equals((EDatabaseImportType)SelectedImportCustomerFileType))
            {
                return true;
            }
            if (value.Contains("cdb") && EDatabaseImportType.ColorDesigner.Equals((EDatabaseImportType)SelectedImportCustomerFileType))
            {
                return true;
            }
            return false;
        }

        public string SelectedExportFile
        {
            get
            {
                var tempString = _settingsWrapper.ExportCustomerDbFile;

                if (string.IsNullOrEmpty(tempString))
                {
                    // Falls back to the model's default export file name when the setting is
                    // empty.
                    tempString = _importExportModel.DefaultExportFileName;
                }
                return tempString;
            }
            set
            {
                _settingsWrapper.ExportCustomerDbFile = value;
                OnPropertyChanged("SelectedExportFile");
            }
        }

        public string SelectedImportFile
        {
            get
            {
                // Unlike the export properties, this has no default and returns whatever the
                // settings hold.
                return _settingsWrapper.ImportCustomerDbFile;
            }
            set
            {
                _settingsWrapper.ImportCustomerDbFile = value;
                OnPropertyChanged("SelectedImportFile");
            }
        }

        public int SelectedImportCustomerFileType 
        {
            get
            {
                return _selectedImportCustomerFileType;
            }
            set
            {
                _selectedImportCustomerFileType = value;
                // The file type index is also written as the model's fluid-ounce selection, which
                // the PaintMaker conversion reads back through GetFluidOzSelection.
                _importExportModel.SetFluidOzSelection(_selectedImportCustomerFileType);
                OnPropertyChanged("SelectedImportCustomerFileType");
            }
        }

        /// <summary>
        /// Changed only by UpdateForNavigationButtons, which raises the change notification itself.
        /// </summary>
        public bool ImportBtnEnabled { get; set; }

        public ICommand ExportDbCommand
        {
            // The command is created on first access and reused afterwards.
            get { return _exportDbCommand ?? (_exportDbCommand = new RelayCommand(param => this.OnExportDbCommand())); }
        }

        void OnExportDbCommand()
        {
            if (!IsValidPath(SelectedExportPath))
            {
                _msgboxShower.ShowError(Properties.Strings.InvalidPath);
                return;
            }
            // A second export request while one is running is dropped without a message.
            if (_exportWorker.IsBusy) return;
            _exportWorker.WorkerReportsProgress = true;
            _exportWorker.RunWorkerAsync();

        }

        void ExportWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true);
            // The path is joined with a backslash; for example, "C:\Users\x\Documents" and
            // "Export.txt" give "C:\Users\x\Documents\Export.txt". The completion handler casts
            // the result to bool.
            e.Result = DatabaseUtilities.ExportDBtoTabDelimitedFile(SelectedExportPath + "\\" + SelectedExportFile); 
        }

        void ExportWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _busyIndicatorViewModel.SetBusyIndicatorVisible(false);

            // Error is checked first because reading Result on a worker that threw rethrows the
            // exception.
            if (e.Error != null)
            {
                _msgboxShower.ShowError(String.Format(_exportDBErrorString, e.Error.Message));
            }
            else if ((bool) e.Result)
            {
                _msgboxShower.ShowMessage(_exportDBSuccessString);
            }
            else
            {
                _msgboxShower.ShowMessage(_exportDBErrorString);
            }
        }
        
        public ICommand ImportDbCommand
        {
            get
            {
                return _importDbCommand ?? (_importDbCommand = new RelayCommand(param => this.OnImportDbCommand()));
            }
        }

        void OnImportDbCommand()
        {
            // Both checks accept an empty file name.
            if (!IsValidFilePath(SelectedImportFile) || !IsValidImportFileType(SelectedImportFile) )
            {
                _msgboxShower.ShowError(Properties.Strings.InvalidPath);
                return;
            }

            // Cancellation support is reset to true on every request; only the ColorDesigner
            // branch turns it off.
            _importWorker.WorkerSupportsCancellation = true;
            _importMessageBoxViewModel.FluidOzListVisible = false;

            // PaintMaker shows the shot-size question with the fluid-ounce list and returns; its
            // import starts later when OkButtonClicked calls OnReadyToImport. The other two types
            // show the message box and start the import at once.
            switch((EDatabaseImportType)SelectedImportCustomerFileType)
            {
                case EDatabaseImportType.PaintMaker:
                    _importMessageBoxViewModel.ImportTextBlock = Properties.Strings.ShotSizeQuestion + "\n" + Properties.Strings.ShotSizeWarning;
                    _importMessageBoxViewModel.FluidOzListVisible = true;
                    _importMessageBoxLauncher.DisplayImportMessageBoxBlock();
                    return;

                case EDatabaseImportType.ColoRx:
                    _importMessageBoxLauncher.DisplayImportMessageBoxReturn();
                    OnReadyToImport();
                    return;
                case EDatabaseImportType.ColorDesigner:
                    _importWorker.WorkerSupportsCancellation = false;
                    _importMessageBoxLauncher.DisplayImportMessageBoxReturn();
                    OnReadyToImport();
                    break;

            }
        }

        void OnCancelImportClicked()
        {
            // BackgroundWorker throws InvalidOperationException here if WorkerSupportsCancellation
            // is false, as it is for ColorDesigner. A cancel request is honoured only if it
            // arrives before DoWork checks CancellationPending.
            _importWorker.CancelAsync();
        }

        void OnReadyToImport()
        {
            // Guards against a double start, for example OK clicked twice while the worker is
            // still running.
            if (_importWorker.IsBusy) return;
            _importWorker.WorkerReportsProgress = true;
            _importWorker.RunWorkerAsync();
        }

        void ImportWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // Cancellation is checked once, before any work; a conversion that has started runs to
            // the end.
            if (_importWorker.CancellationPending)
            {
                e.Cancel = true;
                return;
            }
            // Switches the message box into progress mode (progress bar shown, buttons and unit
            // list hidden) and resets progress to 0 before converting.
            _importMessageBoxViewModel.MessageBoxProgressBarVisible = true;
            _importMessageBoxViewModel.OkVisible = false; 
            _importMessageBoxViewModel.CancelVisible = false;
            _importMessageBoxViewModel.FluidOzListVisible = false;
            _importMessageBoxViewModel.ImportTextBlock = _customerDbImportProgress;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true);
            _importMessageBoxViewModel.MessageBoxProgress = 0;

            switch((EDatabaseImportType)SelectedImportCustomerFileType)
            {
                case EDatabaseImportType.PaintMaker :   
                    // Every branch must leave a CustomerFormulaTotalWrapper in Result, because the
                    // completion handler casts to that type.
                    e.Result = DatabaseUtilities.ConvertDataColor(SelectedImportFile, _importExportModel.GetFluidOzSelection(), _msgboxShower);
                    return;
                
                case EDatabaseImportType.ColoRx :
                    e.Result = DatabaseUtilities.ConvertColorX(SelectedImportFile); 
                    return;

                case EDatabaseImportType.ColorDesigner:
                    _importMessageBoxViewModel.StatusMessageVisible = true;
                    _importMessageBoxViewModel.StatusMessage = _extractAndAttachingDatabaseString;
                    e.Result = DatabaseUtilities.ImportColorDesigner(SelectedImportFile); 
                    break;
            }
            
        }

        void ImportWorkerProgressChanged(object sender, ProgressChangedEventArgs eventArgs)
        {
            _importMessageBoxViewModel.MessageBoxProgress = eventArgs.ProgressPercentage;
            // The status text is the last message stored by RestoreCompletionStatusMessage, so it
            // is shown only when a progress report arrives.
            _importMessageBoxViewModel.StatusMessage = _statusMessage;
        }

        void ImportWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _busyIndicatorViewModel.SetBusyIndicatorVisible(false);

            // The order is cancelled, then error, then result, because Result is unusable when
            // either of the first two applies.
            if (e.Cancelled)
            {
                _msgboxShower.ShowError(String.Format(_importDBCancelledString));
            }
            else if(e.Error != null)
            {
                _msgboxShower.ShowError(String.Format(_importDBErrorString, e.Error.Message));
            }
            else
            {
                var customerFormulaTotalWrapper = (CustomerFormulaTotalWrapper)e.Result;

                // A customer total of -1 is treated as failure and shows a warning that names the
                // imported file.
                if (customerFormulaTotalWrapper.GetTotalCustomers() == -1)
                {
                    _msgboxShower.ShowWarning(string.Format(_importCustomerFilesErrorString, SelectedImportFile));
                }
                else if (customerFormulaTotalWrapper.GetTotalCustomers() > 0 || customerFormulaTotalWrapper.GetTotalFormulas() > 0)
                {
                    _msgboxShower.ShowMessage(_importDBSuccessString + "\n" + String.Format(_customerFileInspectInformationString, customerFormulaTotalWrapper.GetTotalCustomers(), customerFormulaTotalWrapper.GetTotalFormulas()));
                }
                else
                {
                    // When both totals are zero, ColoRx shows the warning string and the other
                    // types show the error string.
                    _msgboxShower.ShowMessage((EDatabaseImportType) SelectedImportCustomerFileType == EDatabaseImportType.ColoRx ? _importDBWarningString : _importDBErrorString);
                }
            }
            // Runs for every outcome, so the message box is always closed when the import ends.
            _importMessageBoxViewModel.MessageBoxProgressBarVisible = false;
            _importMessageBoxLauncher.CloseMessageView();
        }

        void RestoreCompletionStatusInPercent(int percentComplete)
        {
            // Progress events that arrive while no import is running are ignored.
            if (!_importWorker.IsBusy) return;
            _importWorker.ReportProgress(percentComplete);
        }

        void RestoreCompletionStatusMessage(string message )
        {
            _statusMessage = message;
        }

        void RestoreComplete(bool importComplete)
        {
            // Sets the bar to 100 directly, without going through ReportProgress and
            // ProgressChanged.
            _importMessageBoxViewModel.MessageBoxProgress = 100;
        }

        public void UpdateForNavigationButtons(ISettingsWrapper settingsWrapper)
        {
            // A null server leaves ImportBtnEnabled unchanged and raises no notification.
            if (_settingsWrapper.ConnectedServer != null)
            {
            // For a named server, the button is enabled only when that server is the local host.
            // For an empty name, the button is enabled when the lower-cased default connection
            // string contains the local host constant.
            ImportBtnEnabled = !_settingsWrapper.ConnectedServer.Equals(string.Empty) ?
                                Utility.IsLocalHost(_settingsWrapper.ConnectedServer) :
                                Properties.Settings.Default.ConnectionString.ToLower().Contains(WombatConstants.LocalHostString);
            
                OnPropertyChanged("ImportBtnEnabled");
            }
        }
    }
}
