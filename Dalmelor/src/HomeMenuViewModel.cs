/*
 * Drives the home menu by exposing visibility, text and command bindings for the navigation and
 * external-app buttons, and by gating each mode switch on model checks. When the view loads,
 * CheckActivation runs the licence check and, if an instrument is selected, starts the background
 * connection worker. That worker's DoWork creates the connection behind a busy indicator, and its
 * completion handler hides the indicator and reports any error. Button state is recomputed from
 * the model at construction, on the model's Reload event and on named settings changes. Navigation
 * commands act only while the current mode is HomeMenu, and they change screens through the
 * model's SetCurrentMode.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using Dalmelor.Activation;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.Navigation;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using ICommand = System.Windows.Input.ICommand;
using InstrumentDrivers;
using System.ComponentModel;
using InstrumentDrivers.Utility;

namespace Dalmelor
{
    public class HomeMenuViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(HomeMenuViewModel));

        private readonly HomeMenuModel _model;
        private readonly CalibrationLauncher _calibrationLauncher;
        private readonly SpotSizeModel _spotSizeModel;
        private readonly IBusyIndicator _busyIndicator;
        private readonly IMessageShower _shower;
        private readonly ISettingsWrapper _settingsWrapper;

        /// <summary>
        /// Worker for the instrument connection. Its DoWork and RunWorkerCompleted handlers are
        /// attached once in AttachListeners, and it is started only from CheckActivation.
        /// </summary>
        private readonly BackgroundWorker _connectionWorker;
        private readonly IFileUtils _fileUtils;

        private ICommand _measureCommand;
        private ICommand _lookupCommand;
        private ICommand _correctFormulaCommand;
        private ICommand _manualEntryCommand;
        private readonly LicenseStatusLauncher _licenseStatusLauncher;
        private bool _isMeasureColorVisible;
        private bool _isColorLookupVisible;

        private ICommand _externalApp1ButtonCommand;
        private string _externalApp1ButtonContent;
        private string _externalApp2ButtonContent;
        private string _externalApp3ButtonContent;
        private bool _externalApp1ButtonVisible;
        private bool _externalApp2ButtonVisible;
        private bool _externalApp3ButtonVisible;


        /// <summary>
        /// Supplies a fresh BackgroundWorker and FileUtils; the other overload takes both as
        /// parameters instead.
        /// </summary>
        public HomeMenuViewModel(HomeMenuModel model, CalibrationLauncher calibrationLauncher, LicenseStatusLauncher licenseStatusLauncher, SpotSizeModel spotSizeModel, IBusyIndicator busyIndicator, IMessageShower shower, ISettingsWrapper settingsWrapper) : this(model, calibrationLauncher, licenseStatusLauncher, spotSizeModel, busyIndicator, shower, settingsWrapper, new BackgroundWorker(), new FileUtils())
        {

        }

        public HomeMenuViewModel(HomeMenuModel model, CalibrationLauncher calibrationLauncher, LicenseStatusLauncher licenseStatusLauncher, SpotSizeModel spotSizeModel, IBusyIndicator busyIndicator, IMessageShower shower, ISettingsWrapper settingsWrapper, BackgroundWorker connectionWorker, IFileUtils fileUtils)
        {
            _model = model;
            _calibrationLauncher = calibrationLauncher;
            _licenseStatusLauncher = licenseStatusLauncher;
            _spotSizeModel = spotSizeModel;
            _busyIndicator = busyIndicator;
            _shower = shower;
            _connectionWorker = connectionWorker;
            _fileUtils = fileUtils;
            _settingsWrapper = settingsWrapper;

            // All dependencies must be assigned before this point, because InitView reads the
            // model and its setters call OnPropertyChanged. Button state is filled in before the
            // listeners that later refresh it are attached.
            InitView();
            AttachListeners();
        }

        #region Public Properties

        public bool CorrectionBtnVisible { get; private set; }

        public bool ManualEntryBtnVisible { get; private set; }

        /// <summary>
        /// Fired from CheckActivation when, after the licence launcher runs, there is still no
        /// licence and no trial, or when any exception occurs during activation.
        /// </summary>
        public event GenericEventHandler ForceClose;

        public string CustomTitleText
        {
            get
            {
                return _model.CustomTitleText;
            }
        }

        /// <summary>
        /// Returns a string that the binding converts to a Visibility value. An empty path gives
        /// Collapsed and is checked first, so FileExist is never called with it. A configured path
        /// for which FileExist reports false also gives Collapsed.
        /// </summary>
        public string CustomLogoImageVisibility
        {
            get
            {
                var customImagePath = _model.CustomLogoImagePath;
                return StringUtils.IsEmpty(customImagePath) || !_fileUtils.FileExist(customImagePath) ? "Collapsed" : "Visible";
            }
        }

        public string CustomLogoImagePath
        {
            get
            {
                return _model.CustomLogoImagePath;
            }
        }

        /// <summary>
        /// This setter, like the other bindable setters below, calls OnPropertyChanged on every
        /// set, even when the value is unchanged.
        /// </summary>
        public bool MeasureColorVisible
        {
            get { return _isMeasureColorVisible; }
            set
            {
                _isMeasureColorVisible = value;
                OnPropertyChanged("MeasureColorVisible");
            }
        }

        public bool ColorLookupVisible
        {
            get { return _isColorLookupVisible; }
            set
            {
                _isColorLookupVisible = value;
                OnPropertyChanged("ColorLookupVisible");
            }
        }

        public String ExternalApp1ButtonContent
        {
            get { return _externalApp1ButtonContent; }
            set
            {
                _externalApp1ButtonContent = value;
                OnPropertyChanged("ExternalApp1ButtonContent");
            }
        }

        public String ExternalApp2ButtonContent
        {
            get { return _externalApp2ButtonContent; }
            set
            {
                _externalApp2ButtonContent = value;
                OnPropertyChanged("ExternalApp2ButtonContent");
            }
        }

        public String ExternalApp3ButtonContent
        {
            get { return _externalApp3ButtonContent; }
            set
            {
                _externalApp3ButtonContent = value;
                OnPropertyChanged("ExternalApp3ButtonContent");
            }
        }

        public bool ExternalApp1ButtonVisible
        {
            get { return _externalApp1ButtonVisible; }
            set
            {
                _externalApp1ButtonVisible = value;
                OnPropertyChanged("ExternalApp1ButtonVisible");
            }
        }

        public bool ExternalApp2ButtonVisible
        {
            get { return _externalApp2ButtonVisible; }
            set
            {
                _externalApp2ButtonVisible = value;
                OnPropertyChanged("ExternalApp2ButtonVisible");
            }
        }

        public bool ExternalApp3ButtonVisible
        {
            get { return _externalApp3ButtonVisible; }
            set
            {
                _externalApp3ButtonVisible = value;
                OnPropertyChanged("ExternalApp3ButtonVisible");
            }
        }

        public void OnHomeMenuLoaded()
        {
            // Loaded is raised on the UI thread, so Invoke on the current dispatcher runs
            // CheckActivation there before this method returns.
            Dispatcher.CurrentDispatcher.Invoke(new Action(CheckActivation));
        }

        /// <summary>
        /// Called each time the menu grid becomes visible. With an instrument selected, the spot
        /// size is reset to the default large size unless it is already the default. A spot-size
        /// failure is only logged, so it does not block the return to the menu. The custom title is
        /// re-read afterwards in every case.
        /// </summary>
        public void OnHomeMenuVisible()
        {
            if (_model.IsInstrumentSelected())
            {

                try
                {
                    if (!_spotSizeModel.IsSpotSizeStillDefaultSize())
                    {
                        _spotSizeModel.SetSpotSizeToDefaultLargeSize();
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn(string.Format(Properties.Strings.FailToSetSpotSizeToDefault, ex.Message));
                }
            }

            OnPropertyChanged("CustomTitleText");
        }

        /// <summary>
        /// When unlicensed, the licence status launcher runs and the licence is checked again
        /// afterwards. If it is still unlicensed with no trial, ForceClose fires and no connection
        /// starts. If it is now licensed, the licence-specific UI is reloaded. If it is unlicensed
        /// but a trial is available, it falls through and continues.
        /// </summary>
        private void CheckActivation()
        {

            try
            {
                if (!_model.IsWombatLicensed())
                {
                    _licenseStatusLauncher.Launch();
                    if (!_model.IsWombatLicensed() && !_model.IsWombatTrialAvailable())
                    {
                        GenericEventHandlerHelper.FireEvent(ForceClose);
                        return;
                    }
                    else if (_model.IsWombatLicensed())
                    {
                        _model.ReloadLicensingSpecificUI();
                    }
                }

                // The connection is created off the UI thread. RunWorkerAsync throws if the worker
                // is still busy from an earlier call, and that failure lands in the catch below
                // like any other.
                if (_model.IsInstrumentSelected())
                {
                    _connectionWorker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {                
                // Any failure here, including one from the licence launcher or the model, shows
                // its message and closes the application.
                _shower.ShowError(e.Message);
                GenericEventHandlerHelper.FireEvent(ForceClose);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first read and then cached, so every binding receives the
        /// same instance. The command parameter is ignored here and in the other navigation
        /// commands.
        /// </summary>
        public ICommand MeasureCommand
        {
            get { return _measureCommand ?? (_measureCommand = new RelayCommand(param =>
                {
                    OnGoToMeasureColor();
                }));
            }
        }

        public ICommand LookupCommand
        {
            get { return _lookupCommand ?? (_lookupCommand = new RelayCommand(param =>
                {
                    OnGoToLookupColor();
                }));
            }
        }

        public ICommand CorrectFormulaCommand
        {
            get { return _correctFormulaCommand ?? (_correctFormulaCommand = new RelayCommand(param =>
                {
                    OnGoToFormulaCorrection();
                }));
            }
        }

        public ICommand ManualEntryCommand
        {
            get { return _manualEntryCommand ?? (_manualEntryCommand = new RelayCommand(param =>
                {
                    OnGoToManualEntry();
                }));
            }
        }

        public ICommand ExternalAppButtonCommand
        {
            // One command serves all three external app buttons. The CommandParameter ("ExternalApp1",
            // "ExternalApp2" or "ExternalApp3" in the view) tells the model which app to start.
            get { return _externalApp1ButtonCommand ?? (_externalApp1ButtonCommand = new RelayCommand(OnExternalAppButtonCommand)); }
        }

        /// <summary>
        /// Zero margin when import colours are available; otherwise a negative top margin of 40
        /// pulls the logo up. It is re-notified at the end of UpdateForNavigationButtons, so it
        /// follows model reloads.
        /// </summary>
        public Thickness CustomLogoMargin
        {
            get
            {
                return _model.IsImportColorsAvailable() ? new Thickness(0, 0, 0, 0) : new Thickness(0, -40, 0, 0);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// param is the button's CommandParameter, which the model uses to pick the process to
        /// start. A null result starts nothing. A failure in either the lookup or the start is
        /// shown with the exception message as detail.
        /// </summary>
        private void OnExternalAppButtonCommand(object param)
        {
            try
            {
                var processInfo = _model.GetExternalAppButtonCommand(param);
                if (processInfo != null)
                {
                    _model.StartExternalExecutable(processInfo);
                }
            }
            catch (Exception ex)
            {
                _shower.ShowError( Properties.Strings.CouldNotStartExtApp, ex.Message);
            }
            
        }

        /// <summary>
        /// Gates, in order: the home menu must be the current mode, the colour-match configuration
        /// must be valid, paint databases must exist, and an instrument must be selected with its
        /// connection verified. If calibration is required, the calibration dialog opens, and the
        /// switch happens only if calibration is no longer required afterwards. Otherwise the menu
        /// stays as it is, with no message.
        /// </summary>
        private void OnGoToMeasureColor()
        {
            try
            {
                if (AllowedToSwitchMode())
                {
                   _model.VerifyValidColorMatchConfiguration();
                    
                    if (_model.ArePaintDatabasesAvailable())
                    {
                        if (_model.IsInstrumentSelected())
                        {
                            _model.VerifyConnectionCreated();

                            if (_model.IsCalibrationRequired())
                            {
                                _calibrationLauncher.LaunchCalibrationDialog();
                                if (!_model.IsCalibrationRequired())
                                {
                                    SwitchToMeasureColor();
                                }
                            }
                            else
                            {
                                SwitchToMeasureColor();
                            }
                        }
                        else
                        {
                            _shower.ShowError(Properties.Strings.YouMustSelectAnInstrumentToMeasure);
                        }
                    }
                    else
                    {
                        _shower.ShowError(Properties.Strings.MeasureColorNoPaintDatabases); 
                    }
                }

            }
            catch (ColorMatchConfigurationException ex)
            {
                // Configuration errors carry their own message and details. Connection failures
                // get a fixed heading with the driver message, and everything else shows the
                // driver message alone.
                _shower.ShowError(ex.Message, ex.ErrorDetails);
            }
            catch (ConnectionFailedException ex)
            {
                _shower.ShowError(Properties.Strings.FailedCreateConnect, ex.GetInstrumentDriverMessage());                
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.GetInstrumentDriverMessage());
            }
        }

        /// <summary>
        /// Uses the same gates and calibration handling as measuring, without the configuration
        /// check, and ends in FormulaCorrection mode.
        /// </summary>
        private void OnGoToFormulaCorrection()
        {
            try
            {
                if (AllowedToSwitchMode())
                {
                    if (_model.ArePaintDatabasesAvailable())
                    {
                        if (_model.IsInstrumentSelected())
                        {
                            _model.VerifyConnectionCreated();

                            if (_model.IsCalibrationRequired())
                            {
                                _calibrationLauncher.LaunchCalibrationDialog();
                                if (!_model.IsCalibrationRequired())
                                {
                                    SwitchToFormulaCorrection();
                                }
                            }
                            else
                            {
                                SwitchToFormulaCorrection();
                            }
                        }
                        else
                        {
                            _shower.ShowError(Properties.Strings.YouMustSelectAnInstrumentToCorrect);
                        }
                    }
                    else
                    {
                        _shower.ShowError(Properties.Strings.CorrectFormulaNoPaintDatabases);
                    }
                }

            }
            catch (ConnectionFailedException ex)
            {
                _shower.ShowError(Properties.Strings.FailedCreateConnect, ex.GetInstrumentDriverMessage());
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.GetInstrumentDriverMessage());
            }
        }

        private void SwitchToMeasureColor()
        {
            // The spot size is reset to its default before the mode changes, as in
            // SwitchToFormulaCorrection.
            _spotSizeModel.SetDefaultSpotSize();
            // With FormulaOnly search, measuring goes straight to formulation (MeasureColor) rather
            // than to the palette search, as a rematch does.
            _model.SetCurrentMode(_settingsWrapper.FormulaSearchOption == EFormulaSearchOptions.FormulaOnly ? ENavigationMode.MeasureColor : ENavigationMode.PaletteSearch);
        }

        private void SwitchToFormulaCorrection()
        {
            _spotSizeModel.SetDefaultSpotSize();
            _model.SetCurrentMode(ENavigationMode.FormulaCorrection);
        }

        /// <summary>
        /// Colour collections are checked before paint databases, and each missing source has its
        /// own error message. No instrument or calibration is involved.
        /// </summary>
        private void OnGoToLookupColor()
        {
            if (AllowedToSwitchMode())
            {

                if (_model.AreColorCollectionsAvailable())
                {
                    if (_model.ArePaintDatabasesAvailable())
                    {
                        _model.SetCurrentMode(ENavigationMode.LookupColor);
                    }
                    else
                    {
                        _shower.ShowError(Properties.Strings.LookupColorNoPaintDatabases);
                    }
                }
                else
                {
                    _shower.ShowError(Properties.Strings.LookupColorNoDatabases);
                }
            }
        }

        /// <summary>
        /// Needs only paint databases before switching to ManualEntry mode.
        /// </summary>
        private void OnGoToManualEntry()
        {
            if (AllowedToSwitchMode())
            {

                if (_model.ArePaintDatabasesAvailable())
                {
                    _model.SetCurrentMode(ENavigationMode.ManualEntry);
                }
                else
                {
                    _shower.ShowError(Properties.Strings.ManualEntryNoDatabases);
                }
            }
        }

        private void AttachListeners()
        {
            _model.Reload += OnReloadEvent;
            // Notifications with an empty property name are ignored; any named settings change
            // recomputes every navigation button.
            _settingsWrapper.PropertyChanged += delegate(object psender, PropertyChangedEventArgs args)
                                                    {
                                                        if (args.PropertyName.Equals(""))
                                                            return;
                                                        UpdateForNavigationButtons();
                                                    };
            _connectionWorker.DoWork += OnInitializeInstrumentConnection;
            _connectionWorker.RunWorkerCompleted += OnInstrumentConnectionCompleted;
        }

        private void OnReloadEvent()
        {
            InitView();
        }

        private void InitView()
        {
            UpdateForNavigationButtons();
        }

        /// <summary>
        /// In any mode other than HomeMenu, the navigation handlers do nothing and show no message.
        /// </summary>
        private bool AllowedToSwitchMode()
        {
            return _model.CurrentMode == ENavigationMode.HomeMenu;
        }

        /// <summary>
        /// Runs after DoWork ends, whether it succeeded or not, and hides the busy indicator in
        /// both cases. An exception thrown by CreateConnection arrives in e.Error and is reported
        /// with the driver message.
        /// </summary>
        private void OnInstrumentConnectionCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _busyIndicator.SetBusyIndicatorVisible(false);
            if (e.Error != null)
            {
                _shower.ShowError(Properties.Strings.FailedCreateConnect, e.Error.GetInstrumentDriverMessage());
            }
        }

        /// <summary>
        /// Runs on a worker thread. The busy indicator is shown before connecting. An exception
        /// here is not caught, so BackgroundWorker passes it on to OnInstrumentConnectionCompleted.
        /// </summary>
        private void OnInitializeInstrumentConnection(object sender, DoWorkEventArgs e)
        {
            _busyIndicator.SetBusyIndicatorVisible(true, Properties.Strings.Connecting);
            _model.CreateConnection();
        }        

        #endregion



        #region Public UI Refresh Methods

        /// <summary>
        /// Called from InitView (at construction and on Reload) and on named settings changes. It
        /// re-reads every flag and label from the model.
        /// </summary>
        public void UpdateForNavigationButtons()
        {
            MeasureColorVisible = _model.IsMeasureColorEnabled();
            OnPropertyChanged("MeasureColorVisible");
            
            ColorLookupVisible = _model.IsColorLookupEnabled();
            OnPropertyChanged("ColorLookupVisible");
            
            // CorrectionBtnVisible and ManualEntryBtnVisible have private auto setters without
            // notification, so their changes are raised here explicitly.
            CorrectionBtnVisible = _model.IsFormulaCorrectionEnabled();
            OnPropertyChanged("CorrectionBtnVisible");
           
            ManualEntryBtnVisible = _model.IsManualEntryEnabled();
            OnPropertyChanged("ManualEntryBtnVisible");
            
            ExternalApp1ButtonContent = _model.GetExternalApp1ButtonContent();
            ExternalApp2ButtonContent = _model.GetExternalApp2ButtonContent();
            ExternalApp3ButtonContent = _model.GetExternalApp3ButtonContent();
            
            ExternalApp1ButtonVisible = _model.IsExternalApp1ButtonVisible();
            ExternalApp2ButtonVisible = _model.IsExternalApp2ButtonVisible();
            ExternalApp3ButtonVisible = _model.IsExternalApp3ButtonVisible();

            OnPropertyChanged("CustomLogoMargin");
        }
        #endregion

        /// <summary>
        /// Read from the model on each access rather than cached, so OnInstrumentChange only has to
        /// raise PropertyChanged for the binding to pick up a new instrument image.
        /// </summary>
        public string ColorMatchImage
        {
            get
            {
                return _model.InstrumentImage;
            }
        }

        public void OnInstrumentChange()
        {
            OnPropertyChanged("ColorMatchImage");
        }
    }
}
