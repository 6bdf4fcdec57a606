/*
 * Drives the customer-file maintenance screen: showing customer and formula counts, repairing and
 * compressing the database, clearing all files, and deleting formulas before a chosen date. Most
 * long operations go to another thread through the base class's RunOnNewThread. Deleting by date
 * instead uses a reused BackgroundWorker, which keeps the busy indicator on until it completes.
 * Whether the local-only controls are enabled follows the connected server in the settings
 * wrapper, recomputed at construction and on each named settings change.
 */
using System;
using System.ComponentModel;
using log4net;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    internal class CustomerFilesMaintenanceViewModel : ViewModelBase 
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (CustomerFilesMaintenanceModel));
        private readonly ICustomerFilesMaintenanceModel _customerFilesMaintenanceModel;
        private readonly global::CustomerFiles.ManageDatabases _manageDatabases;
        private readonly ISettingsWrapper _settingsWrapper;
        private RelayCommand _clearAllCommand;
        private RelayCommand _deleteFromDateCommand;
        private DateTime _selectedDeleteDate;

        #region - Constructor & methods

        /// <summary>
        /// Message texts are copied from the resource strings once, in the constructor; several are
        /// format strings whose arguments, such as the server name or the chosen date, are supplied
        /// where they are used.
        /// </summary>
        private readonly string _compressCompleteString;

        private readonly string _compressErrorString;

        private readonly string _repairCompleteString;

        private readonly string _repairDBErrorString;

        private readonly string _customerFilesConnectionError;

        private readonly string _customerFileInspectInformationString;

        private readonly string _clearAllCustomerFilesMessageString;

        private readonly string _deleteFormulasFromDateMessageString;

        private  readonly string _customerFilesDeletedMessageString;

        /// <summary>
        /// Created lazily on the first confirmed delete-by-date and kept afterwards, so its DoWork
        /// and RunWorkerCompleted handlers are attached only once.
        /// </summary>
        private BackgroundWorker _deleteWorker;

        public CustomerFilesMaintenanceViewModel(
            ICustomerFilesMaintenanceModel customerFilesMaintenanceModel,
            global::CustomerFiles.ManageDatabases manageDatabases, IMessageShower messageShower,
            SoldaTix.BusyIndicator.IBusyIndicator busyIndicator, ISettingsWrapper settingsWrapper)
            : base(busyIndicator, messageShower)
        {
            ClearAllEnabled = false;
            DeleteFromDateEnabled = false;
            _customerFilesMaintenanceModel = customerFilesMaintenanceModel;
            _manageDatabases = manageDatabases;
            _settingsWrapper = settingsWrapper;
            _compressCompleteString = Strings.CompressComplete;
            _compressErrorString = Strings.CompressDBError;
            _repairCompleteString = Strings.RepairComplete;
            _repairDBErrorString = Strings.RepairDBError;
            _customerFilesConnectionError = Strings.CustomerFilesConnectionError;
            _customerFileInspectInformationString = Strings.CustomerFileInspectInformation;
            _clearAllCustomerFilesMessageString = Strings.ClearAllCustomerFilesMessage;
            _deleteFormulasFromDateMessageString = Strings.DeleteFormulasFromDateMessage;
            _customerFilesDeletedMessageString = Strings.CustomerFilesDeletedMessage;

            // Computes the enabled flags at once so the first binding sees them, then recomputes
            // on every settings change that names a property; notifications with an empty property
            // name are skipped.
            UpdateForNavigationButtons(_settingsWrapper);
            _settingsWrapper.PropertyChanged += (psender, args) =>
            {
                if(args.PropertyName.Equals(""))
                {
                    return;
                }

                UpdateForNavigationButtons(_settingsWrapper);
            };
        }

        public void DisplayCustomersFormulas()
        {
            // Written by the background action and read by the callback, so the counts are queried
            // off the calling thread and shown afterwards; an empty result shows nothing.
            var msg = "";

            Action action = () =>
                                {
                                    msg = GetCustomerCountInfo();
                                };

            Action callback = () =>
                                  {
                                      if (!string.IsNullOrEmpty(msg))
                                      {
                                          ShowMessage(msg);
                                      }
                                  };

            // Any failure, including one from either count query, is reported as a connection
            // error naming the connected server, with the exception text as detail.
            Action<Exception> onError = exception => ShowErrorMessage(string.Format(_customerFilesConnectionError, _settingsWrapper.ConnectedServer), exception.Message);

            RunOnNewThread(action, callback, onError);

        }

        public string GetCustomerCountInfo()
        {
            // Both counts are queried on every call; the customer count is the first format
            // argument and the formula count the second.
            return String.Format(_customerFileInspectInformationString, _customerFilesMaintenanceModel.GetCustomerCount(),
                                 _customerFilesMaintenanceModel.GetFormulaCount());
        }

        public void RepairDatabase()
        {
            // Unlike CompressDatabase, the completion message is supplied as the callback rather
            // than shown from inside the action.
            Action action = () => { _manageDatabases.RepairDatabase(); };
            Action callback = () =>
                                  {
                                      ShowMessage(_repairCompleteString);
                                  };
            Action<Exception> onError = exception => ShowErrorMessage(_repairDBErrorString, exception.Message);

            RunOnNewThread(action, callback, onError);
        }

        public void CompressDatabase()
        {
            // The completion message is shown from inside the action right after compression, so
            // no callback is passed to RunOnNewThread.
            Action action = () =>
                                {
                                    _manageDatabases.CompressDatabase();
                                    ShowMessage(_compressCompleteString);
                                };

            Action<Exception> onError = exception => ShowErrorMessage(_compressErrorString, exception.Message);

            RunOnNewThread(action, null, onError);
        }

        #endregion - Constructor & methods

        #region - Displayed properties (used in data bindings)

        public DateTime SelectedDeleteDate
        {
            get
            {
                // A year before 1990 counts as unset, as with default(DateTime), whose year is 1;
                // the first read then replaces it with the current time through the setter, which
                // also raises the change notification.
                if(_selectedDeleteDate.Year < 1990)
                {
                    SelectedDeleteDate = DateTime.Now;
                }
                return _selectedDeleteDate;
            }
            set
            {
                _selectedDeleteDate = value;
                OnPropertyChanged("SelectedDeleteDate");
            }
        }

        //these properties control how "enabled" the different features of the view are when connected to
        //a server. local server allows for deleting from : the date chosen, the entire database and
        //controls whether the repair button is enabled. Foreign servers only allow for compressing
        //the database. the settings are triggered in an event handler so that 
        //the bindings are setup, and when a config file changes, the settings can be updated.
        public bool DeleteFromDateEnabled { get; set; }
        public bool ClearAllEnabled { get; set; }
        public bool RepairButtonEnabled { get; set; }
        public bool CalendarXEnabled { get; set; }

        #endregion - Displayed properties (used in data bindings)

        #region - Command properties (used in data bindings)

        public System.Windows.Input.ICommand ClearAll
        {
            // The command is built on first access and cached; its parameter is ignored.
            get { return _clearAllCommand ?? (_clearAllCommand = new RelayCommand((param => OnClearAll()))); }
        }

        public System.Windows.Input.ICommand DeleteFromDate
        {
            get
            {
                return _deleteFromDateCommand ??
                       (_deleteFromDateCommand = new RelayCommand((param => OnDeleteFromDate())));
            }
        }

        private void OnClearAll()
        {
            // Nothing happens unless the user answers Yes; the clear then runs on another thread
            // with neither a completion callback nor an error handler.
            if (MessageShower.ShowYesNoMessage(_clearAllCustomerFilesMessageString) == MessageBoxResult.Yes)
            {
                RunOnNewThread(() => _customerFilesMaintenanceModel.ClearAllCustomerFiles(), null, null);
            }
        }

        private void OnDeleteFromDate()
        {
            // The date appears in short date form; reading SelectedDeleteDate here also sets it to
            // the current time if it was still unset.
            if(MessageShower.ShowYesNoMessage(string.Format(_deleteFormulasFromDateMessageString, SelectedDeleteDate.ToShortDateString())) == MessageBoxResult.Yes)
            {
                if(_deleteWorker == null)
                {
                    _deleteWorker = new BackgroundWorker();
                    _deleteWorker.DoWork += DoDeleteFromDate;
                    _deleteWorker.RunWorkerCompleted += ShutOffBusyStatus;
                }
                // Turned on before the worker starts and off again in ShutOffBusyStatus when the
                // worker completes.
                BusyIndicator.SetBusyIndicatorVisible(true);
                _deleteWorker.RunWorkerAsync();
            }
        }

        private void ShutOffBusyStatus(object sender, RunWorkerCompletedEventArgs e)
        {
            // Hidden first, so the indicator goes off whether the delete succeeded or failed.
            BusyIndicator.SetBusyIndicatorVisible(false);
            // The deleted message is shown only when DoDeleteFromDate completed without an error.
            if (e.Error != null)
            {
                // An exception thrown in DoDeleteFromDate arrives here through e.Error; it is
                // logged and reported as a connection error naming the connected server.
                Log.Error("Deleting customer formulas before date failed", e.Error);
                ShowErrorMessage(string.Format(_customerFilesConnectionError, _settingsWrapper.ConnectedServer), e.Error.Message);
                return;
            }
            MessageShower.ShowMessage(_customerFilesDeletedMessageString);
        }

        private void DoDeleteFromDate(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker's thread and reads the selected date when the work starts, not
            // when the user confirmed.
            _customerFilesMaintenanceModel.DeleteCustomerFormulasBeforeDate(SelectedDeleteDate);
        }

        #endregion - Command properties (used in data bindings)

        #region - piece to allow for updating different settings due to connection changes.

        public void UpdateForNavigationButtons(ISettingsWrapper settingsWrapper)
        {
            // With no connected server nothing is recalculated and the flags keep their previous
            // values, which are false after construction.
            if (_settingsWrapper.ConnectedServer != null)
            {
                //if the server is not non existant or local, the delete from date should be disabled and clearall should be disabled.
                DeleteFromDateEnabled = _settingsWrapper.ConnectedServer.Equals(string.Empty)
                                            ? Settings.Default.ConnectionString.ToLower().Contains(
                                                WombatConstants.LocalHostString)
                                            : Utility.IsLocalHost(_settingsWrapper.ConnectedServer);
                // The flags are auto-properties that raise nothing themselves, so each change is
                // announced here for the bindings. All four mirror DeleteFromDateEnabled: for
                // example, an empty ConnectedServer with a default connection string containing
                // the local-host constant enables every local-only control.
                OnPropertyChanged("DeleteFromDateEnabled");
                ClearAllEnabled = DeleteFromDateEnabled;
                OnPropertyChanged("ClearAllEnabled");
                RepairButtonEnabled = DeleteFromDateEnabled;
                OnPropertyChanged("RepairButtonEnabled");
                CalendarXEnabled = DeleteFromDateEnabled;
                OnPropertyChanged("CalendarXEnabled");
            }
        }

        #endregion
    }
}
