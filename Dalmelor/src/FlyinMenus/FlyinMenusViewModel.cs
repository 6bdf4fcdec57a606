/*
 * Backs the flyin menu with commands and visibility flags, reading availability from the model and
 * showing prompts and errors through the message shower. Visibility flags are recomputed at
 * construction, whenever the view becomes visible, and on the model's settings, reload and
 * shutdown-availability events, and each setter raises its own property change. Commands that open
 * instrument dialogs first disconnect the Expert mode measurement connection when the current mode
 * is Expert. They then run the model's connection checks, show the dialog, and reconnect
 * afterwards, on success and in every catch block. Switching to Expert or Housekeeping is allowed
 * only from the default mode or from Expert.
 */
using System;
using System.Windows.Input;
using InstrumentDrivers;
using InstrumentDrivers.Utility;
using log4net;
using Dalmelor.Expert.Measurement;
using Dalmelor.Housekeeping;
using Dalmelor.Housekeeping.About;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.Housekeeping.Instruments.Diagnostics;
using Dalmelor.Housekeeping.Instruments.MeasureXYZLab;
using Dalmelor.Navigation;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;

namespace Dalmelor.FlyinMenus
{
    public class FlyinMenusViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FlyinMenusViewModel));

        private readonly IFlyinMenusModel _model;
        private readonly MeasureXYZViewLauncher _measureXYZViewLauncher;
        private readonly InstrumentDiagnosticsLauncher _instrumentDiagnosticsLauncher;
        private readonly AboutDialogShower _aboutShower;
        private readonly LoginLauncher _housekeepingLoginLauncher;
        private readonly CalibrationLauncher _calibrationLauncher;
        private readonly DispenserMaintenanceLauncher _dispenserMaintenanceLauncher;
        private readonly IBusyIndicator _busyIndicator;
        private readonly IExpertMeasurementConnection _expertMeasurementConnection;
        private readonly IMessageShower _shower;

        /// <summary>
        /// Each command field starts null and is filled on the first read of its accessor, so every
        /// later read returns the same RelayCommand instance.
        /// </summary>
        private ICommand _expertCommand;
        private ICommand _wrapUpLogsCommand;
        private ICommand _housekeepingCommand;
        private ICommand _aboutCommand;
        private ICommand _calibrateCommand;
        private ICommand _measureXYZLabCommand;
        private ICommand _instrumentDiagnosticsCommand;
        private ICommand _closeCommand;
        private ICommand _shutdownCommand;
        private ICommand _printCommand;
        private ICommand _startDispenserCommand;
        private ICommand _maintainDispenserCommand;

        /// <summary>
        /// Backing values for the bound visibility flags; they are written only through their
        /// properties, so a change notification is always raised.
        /// </summary>
        private bool _isInstrumentDiagnosticsVisible;
        private bool _isCalibrationVisible;
        private bool _isMeasureXYZVisible;
        private bool _isStartDispenserVisible;
        private bool _isMaintainDispenserVisible;
        private bool _isLanguageChoicesVisible;
        private string _selectedLanguage;
        /// <summary>
        /// True while UpdateSupportedLanguages refills the list and selection, so the
        /// SelectedLanguage setter does not treat that assignment as a user's choice.
        /// </summary>
        private bool _updatingSupportedLanguages;

        public FlyinMenusViewModel(
            IFlyinMenusModel model,
            CalibrationLauncher calibrationLauncher,
            LoginLauncher housekeepingLoginLauncher,
            AboutDialogShower aboutShower,
            MeasureXYZViewLauncher measureXYZViewLauncher,
            InstrumentDiagnosticsLauncher instrumentDiagnosticsLauncher,
            DispenserMaintenanceLauncher dispenserMaintenanceLauncher,
            IBusyIndicator busyIndicator,
            IExpertMeasurementConnection expertMeasurementConnection,
            IMessageShower shower)
        {
            _model = model;
            _calibrationLauncher = calibrationLauncher;
            _housekeepingLoginLauncher = housekeepingLoginLauncher;
            _aboutShower = aboutShower;
            _measureXYZViewLauncher = measureXYZViewLauncher;
            _instrumentDiagnosticsLauncher = instrumentDiagnosticsLauncher;
            _dispenserMaintenanceLauncher = dispenserMaintenanceLauncher;
            _busyIndicator = busyIndicator;
            _expertMeasurementConnection = expertMeasurementConnection;
            _shower = shower;

            // Created before the model events are subscribed and before InitView, which clears and
            // refills it.
            SupportedLanguages = new SmartObservableCollection<string>();

            _model.SettingsPropertyChanged += OnSettingsChanged;
            _model.Reload += OnReloadEvent;
            _model.ShutdownAvailableChanged += ShutdownAvailableChanged;

            InitView();
        }

        /// <summary>
        /// Hiding does nothing; showing re-reads instrument, dispenser and printer availability so
        /// the menu reflects changes made while it was closed. Language and Expert entries are not
        /// refreshed here.
        /// </summary>
        public void OnVisibilityChanged(bool isVisible)
        {
            if (!isVisible)
                return;

            UpdateInstrumentActions();
            UpdateDispenserActions();
            UpdatePrinterActions();
        }

        /// <summary>
        /// PrinterEnabled has no backing field, so raising its change makes bindings read
        /// _model.PrinterEnabled again.
        /// </summary>
        private void UpdatePrinterActions()
        {
            OnPropertyChanged("PrinterEnabled");
        }

        /// <summary>
        /// ExpertVisible is likewise read from the model, and this is its only refresh, called from
        /// OnReloadEvent.
        /// </summary>
        private void UpdateExpertActions()
        {
            OnPropertyChanged("ExpertVisible");
        }

        private void UpdateDispenserActions()
        {
            StartDispenserVisible = _model.IsStartDispenserSoftwareAvailable();
            MaintainDispenserVisible = _model.IsDispenserMaintenanceAvailable();
        }

        private void UpdateLanguageChoicesAvailable()
        {
            LanguageChoicesVisible = _model.IsLanguageSelectionEnabled();
        }

        /// <summary>
        /// Calibration and XYZ measurement depend on instrument selection alone, while diagnostics
        /// also needs the model to report it available; with no instrument selected, all three are
        /// hidden.
        /// </summary>
        private void UpdateInstrumentActions()
        {
            if (_model.IsInstrumentSelected())
            {
                CalibrationVisible = true;
                InstrumentDiagnosticsVisible = _model.IsInstrumentDiagosticsAvailable();
                MeasureXYZVisible = true;
            }
            else
            {
                CalibrationVisible = false;
                InstrumentDiagnosticsVisible = false;
                MeasureXYZVisible = false;
            }
        }

        #region Command Accessors

        public ICommand PrintCommand
        {
            get { return _printCommand ?? (_printCommand = new RelayCommand(param => OnTestPrint())); }
        }

        public ICommand StartDispenserCommand
        {
            get { return _startDispenserCommand ?? (_startDispenserCommand = new RelayCommand(param => OnStartDispenserCommand())); }
        }

        public ICommand MaintainDispenserCommand
        {
            get { return _maintainDispenserCommand ?? (_maintainDispenserCommand = new RelayCommand(param => OnMaintainDispenserCommand())); }
        }

        public ICommand ExpertCommand
        {
            get { return _expertCommand ?? (_expertCommand = new RelayCommand(param => OnGoToExpertMode())); }
        }

        public ICommand WrapUpLogsCommand
        {
            get { return _wrapUpLogsCommand ?? (_wrapUpLogsCommand = new RelayCommand(param => OnWrapUpLogs())); }
        }

        public ICommand AboutCommand
        {
            get { return _aboutCommand ?? (_aboutCommand = new RelayCommand(param => OnAboutButtonEvent())); }
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(param => OnClose())); }
        }

        public ICommand ShutdownCommand
        {
            get { return _shutdownCommand ?? (_shutdownCommand = new RelayCommand(param => OnShutdown())); }
        }

        public ICommand HousekeepingCommand
        {
            get { return _housekeepingCommand ?? (_housekeepingCommand = new RelayCommand(param => OnGoToHousekeeping())); }
        }

        public ICommand CalibrateCommand
        {
            get { return _calibrateCommand ?? (_calibrateCommand = new RelayCommand(param => OnGoToCalibration())); }
        }

        public ICommand MeasureXYZLABCommand
        {
            get { return _measureXYZLabCommand ?? (_measureXYZLabCommand = new RelayCommand(param => OnGoToXYZLab())); }
        }

        public ICommand InstrumentDiagnosticsCommand
        {
            get { return _instrumentDiagnosticsCommand ?? (_instrumentDiagnosticsCommand = new RelayCommand(param => OnGoToInstrumentDiagnostics())); }
        }

        #endregion

        public SmartObservableCollection<string> SupportedLanguages { get; private set; }

        /// <summary>
        /// The setter stores the value and then runs OnSelectedLanguageChanged, which may prompt
        /// and relaunch, before it notifies the binding.
        /// </summary>
        public string SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                _selectedLanguage = value;
                OnSelectedLanguageChanged();
                OnPropertyChanged("SelectedLanguage");
            }
        }

        public bool LanguageChoicesVisible
        {
            get { return _isLanguageChoicesVisible; }
            set
            {
                _isLanguageChoicesVisible = value;
                OnPropertyChanged("LanguageChoicesVisible");
            }
        }

        public bool CalibrationVisible
        {
            get { return _isCalibrationVisible; }
            set
            {
                _isCalibrationVisible = value;
                OnPropertyChanged("CalibrationVisible");
            }
        }

        public bool InstrumentDiagnosticsVisible
        {
            get { return _isInstrumentDiagnosticsVisible; }
            set
            {
                _isInstrumentDiagnosticsVisible = value;
                OnPropertyChanged("InstrumentDiagnosticsVisible");
            }
        }

        public bool MeasureXYZVisible
        {
            get { return _isMeasureXYZVisible; }
            set
            {
                _isMeasureXYZVisible = value;
                OnPropertyChanged("MeasureXYZVisible");
            }
        }

        public bool MaintainDispenserVisible
        {
            get { return _isMaintainDispenserVisible; }
            set
            {
                _isMaintainDispenserVisible = value;
                OnPropertyChanged("MaintainDispenserVisible");
            }
        }

        public bool StartDispenserVisible
        {
            get { return _isStartDispenserVisible; }
            set
            {
                _isStartDispenserVisible = value;
                OnPropertyChanged("StartDispenserVisible");
            }
        }

        public bool PrinterEnabled
        {
            get { return _model.PrinterEnabled; }
        }

        /// <summary>
        /// Read from the model on each get; ShutdownAvailableChanged raises the notification that
        /// makes bindings read it again.
        /// </summary>
        public bool ShutdownVisible
        {
            get { return _model.ShutdownAvailable; }
        }

        public bool ExpertVisible
        {
            get { return _model.IsGoToExpertModeVisible; }
        }

        /// <summary>
        /// Any exception from the printer test is shown as its message text and does not propagate
        /// out of the command.
        /// </summary>
        private void OnTestPrint()
        {
            try
            {
                _model.TestPrinter();
            }
            catch (Exception e)
            {
                _shower.ShowError(e.Message);
            }
        }

        /// <summary>
        /// A false return and an exception both produce the same localized heading. The exception
        /// text "No software to launch" is matched exactly and replaced by a localized detail; any
        /// other message is shown as the detail as it stands.
        /// </summary>
        private void OnStartDispenserCommand()
        {
            try
            {
                if (!_model.StartDispenserSoftware())
                {
                    _shower.ShowError(Strings.CouldNotStartDispenserSoftware);
                }
            }
            catch (Exception ex)
            {
                // The null check keeps Equals from being called on a null message.
                if (ex.Message != null &&
                    ex.Message.Equals("No software to launch"))
                {
                    _shower.ShowError(Strings.CouldNotStartDispenserSoftware,
                                                Strings.NoSoftwareAvailableForDispenser);
                }
                else
                {
                    _shower.ShowError(Strings.CouldNotStartDispenserSoftware, ex.Message);
                }
            }
        }

        private void OnMaintainDispenserCommand()
        {
            _dispenserMaintenanceLauncher.LaunchDispenserMaintenanceDialog();
        }

        /// <summary>
        /// The close request is raised only when the login launcher returns true; otherwise the
        /// menu stays open.
        /// </summary>
        private void OnClose()
        {
            if (_housekeepingLoginLauncher.Login(true))
            {
                FireRequestClose();
            }
        }

        /// <summary>
        /// Any result other than Yes cancels the shutdown.
        /// </summary>
        private void OnShutdown()
        {
            if (_shower.ShowYesNoMessage(Strings.AreyouSureShutdown) != MessageBoxResult.Yes)
                return;

            _model.ShutdownWindows();
        }

        /// <summary>
        /// The Expert connection is dropped before the model's connection checks and the dialog,
        /// and is restored after the dialog returns. Both catch blocks log, restore the Expert
        /// connection and then report the error; unlike XYZ and calibration, no retry is offered.
        /// </summary>
        private void OnGoToInstrumentDiagnostics()
        {
            try
            {
                if (!_model.IsInstrumentSelected())
                {
                    _shower.ShowError(Strings.YouMustSelectAnInstrumentToRunDiagnostics);
                    return;
                }

                // This call rethrows on failure, so a disconnect error ends up in the generic
                // catch below, which still attempts the reconnect.
                TerminateExpertModeInstrumentConnection();
                _model.VerifyConnectionCreated();
                _model.VerifyCanConnect();
                _instrumentDiagnosticsLauncher.ShowDialog();

                RestablishExpertModeInstrumentConnectionQuietly();
            }
            catch (ConnectionFailedException ex)
            {
                Log.Error("Connection failed launching Instrument Diagnostics", ex);

                RestablishExpertModeInstrumentConnectionQuietly();

                _shower.ShowError(Strings.FailedCreateConnect, ex.GetInstrumentDriverMessage());
            }
            catch (Exception ex)
            {
                Log.Error("Exception launching Instrument Diagnostics", ex);

                RestablishExpertModeInstrumentConnectionQuietly();

                _shower.ShowError(ex.GetInstrumentDriverMessage());
            }
        }

        /// <summary>
        /// Instrument selection is checked outside the try block, so a missing instrument is
        /// reported once, without a retry prompt.
        /// </summary>
        private void OnGoToXYZLab()
        {
            if (!_model.IsInstrumentSelected())
            {
                _shower.ShowError(Strings.YouMustSelectAnInstrumentToMeasureXYZ);
                return;
            }

            try
            {
                TerminateExpertModeInstrumentConnection();

                // A false result means calibration is still required after the dialog, so the
                // measurement view is not opened on this path.
                if (!VerifyConnectionAndCalibration())
                {
                    RestablishExpertModeInstrumentConnectionQuietly();
                    return;
                }

                _measureXYZViewLauncher.ShowDialog();

                RestablishExpertModeInstrumentConnectionQuietly();
            }
            catch (ConnectionFailedException ex)
            {
                Log.Error("Connection failed launching XYZ Lab View", ex);

                RestablishExpertModeInstrumentConnectionQuietly();

                // The prompt puts the heading, the driver message and the retry text on separate
                // lines with blank lines between them. Answering Yes calls this method again from
                // the start, so each retry re-checks the selection and repeats the whole sequence.
                // Each further Yes adds another nested call.
                var message = string.Format("{0}\n\n{1}\n\n{2}", Strings.FailedCreateConnect, ex.GetInstrumentDriverMessage(), Strings.RetryMessage);
                if (_shower.ShowYesNoMessage(message) == MessageBoxResult.Yes)
                {
                    OnGoToXYZLab();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception launching XYZ Lab View", ex);

                RestablishExpertModeInstrumentConnectionQuietly();

                // Same retry path as above, but without the connection-failure heading, since the
                // error is not a connection failure.
                var message = string.Format("{0}\n\n{1}", ex.GetInstrumentDriverMessage(), Strings.RetryMessage);
                if (_shower.ShowYesNoMessage(message) == MessageBoxResult.Yes)
                {
                    OnGoToXYZLab();
                }
            }
        }

        /// <summary>
        /// Returns false only when calibration was required, the calibration dialog was shown, and
        /// the model still reports calibration required afterwards. Example: required before and
        /// after gives false; required before but not after gives true; not required skips the
        /// dialog and gives true. Exceptions from these calls are not caught here and reach
        /// OnGoToXYZLab's handlers.
        /// </summary>
        private bool VerifyConnectionAndCalibration()
        {
            _model.VerifyConnectionCreated();
            bool legacyReinstated = _model.IsCalibrationRequired();
            if (legacyReinstated)
            {
                _calibrationLauncher.LaunchCalibrationDialog();
            }

            // User may have cancelled out of trying to reinstate.
            if (legacyReinstated && _model.IsCalibrationRequired())
                return false;

            return true;
        }

        private void OnAboutButtonEvent()
        {
            _aboutShower.ShowAboutDialog();
        }

        /// <summary>
        /// Databases are checked only after the mode guard passes; without them the switch to
        /// Expert is refused with an error.
        /// </summary>
        private void OnGoToExpertMode()
        {
            if (!AllowedToSwitchMode())
                return;

            if (_model.AreDatabasesAvailable())
            {
                _model.SetCurrentMode(ENavigationMode.Expert);
            }
            else
            {
                _shower.ShowError(Strings.ExpertNoDatabases);
            }
        }

        /// <summary>
        /// The busy indicator is hidden before the completion message on success, and at the start
        /// of the catch block on failure, so it does not stay up behind either dialog. The error
        /// text is built by inserting the exception message into the localized format.
        /// </summary>
        private void OnWrapUpLogs()
        {
            try
            {
                _busyIndicator.SetBusyIndicatorVisible(true);
                _model.WrapUpLogs();
                _busyIndicator.SetBusyIndicatorVisible(false);
                _shower.ShowMessage(Strings.WrapLogFilesCompleted);
            }
            catch (Exception ex)
            {
                _busyIndicator.SetBusyIndicatorVisible(false);
                Log.Error("Exception wrapping up log files", ex);
                _shower.ShowError(string.Format(Strings.ErrorWritingLogArchive, ex.Message));
            }
        }

        /// <summary>
        /// Housekeeping needs both the mode guard and a true result from the login; a false result
        /// leaves the mode unchanged.
        /// </summary>
        private void OnGoToHousekeeping()
        {
            if (!AllowedToSwitchMode())
                return;

            if (_housekeepingLoginLauncher.Login(false))
            {
                _model.SetCurrentMode(ENavigationMode.Housekeeping);
            }
        }

        /// <summary>
        /// Acts only from the default mode or Expert; from any other mode the command returns
        /// without showing anything. Connection failures and other errors offer a retry that
        /// re-enters this method, as in OnGoToXYZLab.
        /// </summary>
        private void OnGoToCalibration()
        {
            try
            {
                if (_model.CurrentMode == default(ENavigationMode) ||
                    _model.CurrentMode == ENavigationMode.Expert)
                {
                    if (_model.IsInstrumentSelected())
                    {
                        TerminateExpertModeInstrumentConnection();
                        _model.VerifyConnectionCreated();
                        _model.VerifyCanConnect();
                        _calibrationLauncher.LaunchCalibrationDialog();

                        RestablishExpertModeInstrumentConnectionQuietly();
                    }
                    else
                    {
                        _shower.ShowError(Strings.YouMustSelectAnInstrumentToCalibrate);
                    }
                }
            }
            catch (ConnectionFailedException ex)
            {
                Log.Error("Connection failed launching Calibration", ex);

                RestablishExpertModeInstrumentConnectionQuietly();

                var message = string.Format("{0}\n\n{1}\n\n{2}", Strings.FailedCreateConnect, ex.GetInstrumentDriverMessage(), Strings.RetryMessage);
                if (_shower.ShowYesNoMessage(message) == MessageBoxResult.Yes)
                {
                    OnGoToCalibration();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception launching Calibration", ex);

                RestablishExpertModeInstrumentConnectionQuietly();

                var message = string.Format("{0}\n\n{1}", ex.GetInstrumentDriverMessage(), Strings.RetryMessage);
                if (_shower.ShowYesNoMessage(message) == MessageBoxResult.Yes)
                {
                    OnGoToCalibration();
                }
            }
        }

        /// <summary>
        /// default(ENavigationMode) is the enum's zero value, which is accepted here the same way
        /// as Expert.
        /// </summary>
        private bool AllowedToSwitchMode()
        {
            return _model.CurrentMode == default(ENavigationMode) ||
                   _model.CurrentMode == ENavigationMode.Expert;
        }

        /// <summary>
        /// The flag wraps the refill so that assigning SelectedLanguage updates the binding without
        /// calling SetLanguage or prompting for a restart. Clearing first keeps languages from an
        /// earlier load from remaining in the list.
        /// </summary>
        private void UpdateSupportedLanguages()
        {
            _updatingSupportedLanguages = true;
            SupportedLanguages.Clear();
            SupportedLanguages.AddRange(_model.GetSupportedLanguages());
            SelectedLanguage = _model.GetSelectedLanguage();
            _updatingSupportedLanguages = false;
        }

        /// <summary>
        /// When the model accepts the language (SetLanguage returns true), the user is offered a
        /// relaunch, and either Yes or Ok counts as consent. A false return leaves the value stored
        /// and shows nothing.
        /// </summary>
        private void OnSelectedLanguageChanged()
        {
            if (_updatingSupportedLanguages)
                return;

            if (_model.SetLanguage(_selectedLanguage))
            {
                var message = string.Format(Strings.LanguageChangeRestartPrompt, _selectedLanguage);
                var result = _shower.ShowYesNoMessage(message);
                if (result == MessageBoxResult.Yes || result == MessageBoxResult.Ok)
                {
                    _model.RelaunchApplication();
                }
            }
        }

        /// <summary>
        /// Loads the language list in addition to the refreshes done on settings changes.
        /// ExpertVisible needs no notification here because its first read already goes to the
        /// model.
        /// </summary>
        private void InitView()
        {
            UpdateLanguageChoicesAvailable();
            UpdateInstrumentActions();
            UpdateDispenserActions();
            UpdatePrinterActions();
            UpdateSupportedLanguages();
        }

        private void OnSettingsChanged()
        {
            UpdateLanguageChoicesAvailable();
            UpdateInstrumentActions();
            UpdateDispenserActions();
            UpdatePrinterActions();
        }

        /// <summary>
        /// Does the same as OnSettingsChanged and also raises ExpertVisible; neither handler
        /// reloads the language list.
        /// </summary>
        private void OnReloadEvent()
        {
            UpdateLanguageChoicesAvailable();
            UpdateInstrumentActions();
            UpdateDispenserActions();
            UpdatePrinterActions();
            UpdateExpertActions();
        }

        private void ShutdownAvailableChanged()
        {
            OnPropertyChanged("ShutdownVisible");
        }

        /// <summary>
        /// Disconnects only when the current mode is Expert, so in other modes the caller goes
        /// straight on to its connection checks. Failures are logged and rethrown, so the caller's
        /// catch blocks restore the connection and report the error.
        /// </summary>
        private void TerminateExpertModeInstrumentConnection()
        {
            try
            {
                if (IsCurrentModeExpert())
                {
                    _expertMeasurementConnection.DisconnectMeasurementAndWait();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception thrown while disconnecting the Expert Mode Measurement/Connection", ex);
                throw;
            }
        }

        private bool IsCurrentModeExpert()
        {
            return (_model.CurrentMode == ENavigationMode.Expert);
        }

        /// <summary>
        /// Called after the dialog and from every catch block. Failures are only logged as
        /// warnings, so a reconnect error never replaces the error being reported or escapes from a
        /// catch block.
        /// </summary>
        private void RestablishExpertModeInstrumentConnectionQuietly()
        {
            try
            {
                if (IsCurrentModeExpert())
                {
                    _expertMeasurementConnection.InitializeMeasurement();
                }
            }
            catch (Exception ex)
            {
                Log.Warn("Exception thrown while reconnecting the Expert Mode Measurement/Connection", ex);
            }
        }
    }
}
