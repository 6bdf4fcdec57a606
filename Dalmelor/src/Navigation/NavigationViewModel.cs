/*
 * Turns the navigation model's current mode into visibility flags for the main views and the
 * navigation buttons, and routes each button command to the model or to a launcher. The
 * constructor subscribes to the model's CurrentModeChanged, applies the starting mode once through
 * InitializeView, and then listens for settings changes. On each mode change, HideViews clears
 * every view flag, the switch sets the flags for the new mode, UpdateForNavigationButtons
 * recomputes the buttons from the mode plus settings, and FireOnPropertyChanged notifies the
 * bindings. The correction command drops the expert-mode measurement connection while instrument
 * checks and correction run, and restores it afterwards or after a failure.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using InstrumentDrivers;
using InstrumentDrivers.Utility;
using log4net;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Dalmelor.Capsure;
using Dalmelor.Expert.Measurement;
using Dalmelor.Help;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.PaintTips;
using Dalmelor.Properties;
using FileUtils = SoldaTix.Utility.FileUtils;

namespace Dalmelor.Navigation
{
    /// <summary>
    /// Provides an interface to control flying in of each of the navigation menus
    /// as well as an interface to handle the navigation buttons.
    /// </summary>
    public class NavigationViewModel : ViewModelBase
    {
        /// <summary>
        /// Model that owns the current mode; its CurrentModeChanged event drives every visibility
        /// update in this class.
        /// </summary>
        readonly INavigationModel _model;

        /// <summary>
        /// Commands are created on the first read of their public property and then cached, so each
        /// binding gets the same instance.
        /// </summary>
        private RelayCommand _homeCommand;
        private RelayCommand _helpCommand;
        private RelayCommand _capsureCommand;
        private RelayCommand _paintTipsCommand;
        private RelayCommand _customerFilesCommand;
        private RelayCommand _correctionCommand;
        private RelayCommand _manualEntryCommand;
        private RelayCommand _colorHarmonyCommand;
        
        /// <summary>
        /// Taken from the model in the constructor rather than injected; its PropertyChanged event
        /// refreshes the navigation buttons.
        /// </summary>
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly CapsureRetrieverLauncher _capsureLauncher;
        
        private readonly PaintTipsLauncher _paintTipsLauncher;

        private readonly ICapsureListener _capsureListener;
        private readonly IMessageShower _shower;
        private readonly CalibrationLauncher _calibrationLauncher;
        private readonly IExpertMeasurementConnection _expertMeasurementConnection;
        private readonly IHelpLauncher _helpLauncher;
        /// <summary>
        /// Used by BackgroundImage for file-existence checks and the data directory; the second
        /// constructor lets tests supply their own.
        /// </summary>
        private readonly IFileUtils _fileUtils;

        private static readonly ILog Log = LogManager.GetLogger(typeof(NavigationViewModel));

        /// <summary>
        /// Main constructor.  This handles all the external setup for this module.
        /// </summary>
        public NavigationViewModel(INavigationModel model, CapsureRetrieverLauncher capsureLauncher, PaintTipsLauncher paintTipsLauncher, ICapsureListener capsureListener,
                                   IMessageShower shower, CalibrationLauncher calibrationLauncher, IExpertMeasurementConnection expertMeasurementConnection, IHelpLauncher helpLauncher)
                                   : this(model, capsureLauncher, paintTipsLauncher, capsureListener, shower, calibrationLauncher, expertMeasurementConnection, helpLauncher, new FileUtils())
        {

        }

        /// <summary>
        /// Secondary constructor used for testing
        /// </summary>
        public NavigationViewModel(INavigationModel model, CapsureRetrieverLauncher capsureLauncher, PaintTipsLauncher paintTipsLauncher, ICapsureListener capsureListener,
                                   IMessageShower shower, CalibrationLauncher calibrationLauncher, IExpertMeasurementConnection expertMeasurementConnection, IHelpLauncher helpLauncher, IFileUtils fileUtils)
        {
            _model = model;
            // Must be assigned before InitializeView below, because UpdateForNavigationButtons
            // reads these settings during the initial view setup.
            _settingsWrapper = _model.GetSettingsWrapper();
            _capsureLauncher = capsureLauncher;
            _paintTipsLauncher = paintTipsLauncher;

            _capsureListener = capsureListener;
            _shower = shower;
            _calibrationLauncher = calibrationLauncher;
            _expertMeasurementConnection = expertMeasurementConnection;
            _helpLauncher = helpLauncher;
            _fileUtils = fileUtils;

            // Subscribed before InitializeView; from here on, every SetCurrentMode or
            // SetCurrentModeDontRunInitializationCode on the model re-runs OnCurrentModeChanged.
            _model.CurrentModeChanged += OnCurrentModeChanged;

            // Initialize the starting view.
            InitializeView();

            // Settings changes refresh only the buttons; the view flags change only when the mode
            // changes.
            _settingsWrapper.PropertyChanged += OnSettingsPropertyChanged;
        }
        #region Properties (Navigation Mode View Visibilities)
        /// <summary>
        /// Visibility of the expert view.
        /// </summary>
        public bool ExpertViewVisible { get; private set; }

        /// <summary>
        /// Visibility of the novice view (Lookup, Palette Search, Measure, ManualEntry, Correction).
        /// </summary>
        public bool NoviceViewVisible { get; private set; }

        /// <summary>
        /// Visibility of the Home Menu view.
        /// </summary>
        public bool HomeMenuViewVisible { get; private set; }

        /// <summary>
        /// Visibility of the Housekeeping view.
        /// </summary>
        public bool HouseKeepingViewVisible { get; private set; }

        /// <summary>
        /// Visibility of the formula view.
        /// </summary>
        public bool FormulaViewVisible { get; private set; }
        #endregion

        #region Properties (Navigation Buttons)
        /// <summary>
        /// Visibility of the home button.
        /// </summary>
        public bool HomeBtnVisible { get; private set; }

        /// <summary>
        /// Visibility of the capsure button.
        /// </summary>
        public bool CapsureBtnVisible { get; private set; }

        /// <summary>
        /// Visibility of the Customer Files button
        /// </summary>
        public bool CustomerFilesBtnVisible { get; private set; }

        /// <summary>
        /// Visibility of the Color Harmony button
        /// </summary>
        public bool ColorHarmonyBtnVisible { get; private set; }

        /// <summary>
        /// Visibility of the Paint Tips button.
        /// </summary>
        public bool PaintTipsBtnVisible { get; private set; }

        /// <summary>
        /// Both buttons are shown only in Expert mode; see UpdateForNavigationButtons.
        /// </summary>
        public bool ManualEntryBtnVisible { get; private set; }
        public bool CorrectionBtnVisible { get; private set; }

        /// <summary>
        /// Visibility of the Customer Files panel
        /// </summary>
        public bool CustomerFilesVisible { get; private set; }

        /// <summary>
        /// Visibility of the fly in menus (Capsure, CustomerFiles)
        /// </summary>
        public bool FlyInMenusVisible { get; private set; }

        /// <summary>
        /// Visibility of the Expert Menu
        /// </summary>
        public bool ExpertMenuVisible { get; private set; }

        /// <summary>
        /// Visibility of the Color Harmony View
        /// </summary>
        public bool ColorHarmonyViewVisible { get; private set; }
        #endregion

        /// <summary>
        /// Computed on every read, so each read queries the logo database list and the file system
        /// again.
        /// </summary>
        public string BackgroundImage
        {
            get
            {
                // The model returns an empty string when no logo kit is installed, and the path of
                // the last kit's background.png otherwise.
                string imagePath = _model.GetBackgroundImageFromLogoKit();

                // A logo path is used only if it is non-empty and the file really exists;
                // otherwise the lookup falls through to the next source.
                if (!string.IsNullOrEmpty(imagePath) && _fileUtils.FileExist(imagePath))
                    return imagePath;

                // Second choice: IMAGES\background.png under the ColorDesignerData directory
                // reported by the file utilities.
                var backgroundImageFromColorDesignerData = Path.Combine(_fileUtils.ColorDesignerDataDirectory, @"IMAGES\background.png");

                if (_fileUtils.FileExist(backgroundImageFromColorDesignerData))
                    return backgroundImageFromColorDesignerData;

                // Last resort: a WPF pack URI with a siteoforigin authority, which resolves
                // against the application's launch location instead of the compiled resources; no
                // existence check is made.
                return @"pack://siteoforigin:,,,/Images/Background-Image.tif";
            }
        }

        #region Public Commands (public interface for NavigationView.xaml)
        public ICommand HomeCommand
        {
            get { return _homeCommand ?? (_homeCommand = new RelayCommand(param => OnHomeCommand())); }
        }

        public ICommand HelpCommand
        {
            get { return _helpCommand ?? (_helpCommand = new RelayCommand(param => OnHelpCommand())); }
        }

        public ICommand CapsureCommand
        {
            get { return _capsureCommand ?? (_capsureCommand = new RelayCommand(param => OnCapsureCommand())); }
        }

        public ICommand PaintTipsCommand
        {
            get { return _paintTipsCommand ?? (_paintTipsCommand = new RelayCommand(param => OnPaintTipsCommmand())); }
        }

        public ICommand CustomerFilesComand
        {
            get { return _customerFilesCommand ?? (_customerFilesCommand = new RelayCommand(param => OnCustomerFilesCommand())); }
        }

        public ICommand CorrectionComand
        {
            get { return _correctionCommand ?? (_correctionCommand = new RelayCommand(param => OnExpertFormulaCorrection())); }
        }

        public ICommand ManualEntryComand
        {
            get { return _manualEntryCommand ?? (_manualEntryCommand = new RelayCommand(param => OnManualEntry())); }
        }

        public ICommand ColorHarmonyCommand
        {
            get { return _colorHarmonyCommand ?? (_colorHarmonyCommand = new RelayCommand(param => OnColorHarmony())); }
        }

        #endregion Commands

        /// <summary>
        /// The model's CurrentMode setter does not record CustomerFiles as the previous mode, so
        /// OnCustomerFilesClosed on the model returns to the mode that was active before this
        /// button was pressed.
        /// </summary>
        private void OnCustomerFilesCommand()
        {
            this._model.SetCurrentMode(ENavigationMode.CustomerFiles);
        }

        /// <summary>
        /// Launch into the ColorHarmony mode
        /// </summary>
        private void OnColorHarmony()
        {
            // A null or empty default harmony source only shows a warning and leaves the mode
            // unchanged.
            if (string.IsNullOrEmpty(this._settingsWrapper.DefaultColorHarmonySourcePartNumber))
            {
                this._shower.ShowWarning(Strings.NoHarmonyAvailable);
            }
            else
            {
                this._model.SetCurrentMode(ENavigationMode.ColorHarmony);
            }
        }

        private void OnManualEntry()
        {
            try
            {
                // True only if at least one sorted paint line is of type BasePaint or TintBase.
                var databaseExists = _model.AreAnyPaintLinesAvailable();

                if (databaseExists)
                    this._model.LaunchManualEntry();
                else
                    this._shower.ShowError(Strings.ManualEntryNoDatabases);
            }
            catch (Exception e)
            {
                // Failures from either the database check or the launch end up here: they are
                // logged with the exception and shown with its message, and the mode is left
                // unchanged.
                Log.Error("Exception while launching ManualEntry for Expert Mode", e);
                _shower.ShowError(Strings.ManualEntryLaunchFailure, e.Message);
            }
        }

        /// <summary>
        /// Launch the expert correction
        /// </summary>
        private void OnExpertFormulaCorrection()
        {
            // The geometry check runs before anything touches the instrument, so a failing check
            // leaves the expert-mode connection connected.
            try
            {
                if (this._model.AreValidPaintDatabasesAvailable())
                {
                    // Disconnects the expert-mode measurement and waits for it to finish before
                    // the model verifies or recreates the correction instrument connection.
                    TerminateExpertModeInstrumentConnection();

                    if (this._model.IsInstrumentSelected())
                    {
                        // The model recreates the connection only if none exists, using the
                        // selected instrument type.
                        this._model.VerifyConnectionCreated();
                        // When calibration is required, the dialog is shown and the requirement is
                        // checked again afterwards.
                        if (this._model.IsCalibrationRequired())
                        {
                            _calibrationLauncher.LaunchCalibrationDialog();

                            // Calibration is re-checked after the dialog; if the user cancelled,
                            // correction is skipped and the expert connection is restored
                            // here.
                            if (!_model.IsCalibrationRequired()) // The user performed the needed calibration
                            {
                                // The model fires ExpertCorrectionCompleted only if the correction
                                // launcher reports that a correction is ready after the launch.
                                this._model.LaunchFormulaCorrection();
                                RestablishExpertModeInstrumentConnection();
                            }
                            else
                            {
                                RestablishExpertModeInstrumentConnection();
                            }
                        }
                        else
                        {
                            // The plain path: no calibration was needed, so correction is launched
                            // directly and the expert connection is restored afterwards.
                            this._model.LaunchFormulaCorrection();
                            RestablishExpertModeInstrumentConnection();
                        }
                    }
                    else
                    {
                        this._shower.ShowError(Strings.YouMustSelectAnInstrumentToCorrect);
                    }
                }
                else
                {
                    this._shower.ShowError(Strings.CorrectionBadGeometry);
                }
            }
            catch (ConnectionFailedException e)
            {
                // Connection failures are caught before the general handler so that they get a
                // connection-specific message; both handlers then try to reconnect without letting
                // a second exception escape the command.
                this._shower.ShowError(Strings.FailedCreateConnect, e.GetInstrumentDriverMessage());
                RestablishExpertModeInstrumentConnectionQuietly();
            }
            catch (Exception e)
            {
                this._shower.ShowError(e.GetInstrumentDriverMessage());
                RestablishExpertModeInstrumentConnectionQuietly();
            }
        }

        /// <summary>
        /// Logs and rethrows, so a failed disconnect aborts the correction flow and lands in its
        /// catch blocks, which then attempt a quiet reconnect.
        /// </summary>
        private void TerminateExpertModeInstrumentConnection()
        {
            try
            {
                _expertMeasurementConnection.DisconnectMeasurementAndWait();
            }
            catch (Exception e)
            {
                Log.Error("Exception thrown while disconnecting the Expert Mode Measurement/Connection", e);
                throw;  
            }
        }

        /// <summary>
        /// Also rethrows; if reconnecting after a correction fails, the general catch in
        /// OnExpertFormulaCorrection shows the error and calls InitializeMeasurement once more
        /// through the quiet variant.
        /// </summary>
        private void RestablishExpertModeInstrumentConnection()
        {
            try
            {
                _expertMeasurementConnection.InitializeMeasurement();
            }
            catch (Exception e)
            {
                Log.Error("Exception thrown while reconnecting the Expert Mode Measurement/Connection", e);
                throw;   
            }
        }

        /// <summary>
        /// Catches every exception and logs it only as a warning; it is used inside catch blocks,
        /// where a further throw would escape the command handler.
        /// </summary>
        private void RestablishExpertModeInstrumentConnectionQuietly()
        {
            try
            {
                _expertMeasurementConnection.InitializeMeasurement();
            }
            catch (Exception e)
            {
                Log.Warn("Exception thrown while reconnecting the Expert Mode Measurement/Connection", e);
            }
        }

        /// <summary>
        /// Determine which views should be visible based off the current mode.
        /// Any side effects here are due to the mode being changed.
        /// </summary>
        /// <param name="mode"></param>
        void OnCurrentModeChanged(ENavigationMode mode)
        {
            // Clearing first keeps flags from the previous mode from carrying over; a mode without
            // a case below leaves every view hidden.
            HideViews();

            switch (mode)
            {
                case ENavigationMode.Expert:

                    // Expert mode is the only mode that shows both the expert view and the expert
                    // menu.
                    this.ExpertViewVisible = true;
                    this.FormulaViewVisible = true;
                    this.FlyInMenusVisible = true;
                    this.ExpertMenuVisible = true;
                    break;

                case ENavigationMode.HomeMenu:
                    this.HomeMenuViewVisible = true;
                    this.FlyInMenusVisible = true;
                    break;

                case ENavigationMode.Housekeeping:
                    this.HouseKeepingViewVisible = true;
                    break;

                // LookupColor, MeasureColor, ManualEntry, FormulaCorrection and PaletteSearch all
                // show the same two views: novice plus formula.
                case ENavigationMode.LookupColor:

                    this.NoviceViewVisible = true;
                    this.FormulaViewVisible = true;
                    break;

                case ENavigationMode.MeasureColor:

                    this.NoviceViewVisible = true;
                    this.FormulaViewVisible = true;
                    break;

                case ENavigationMode.ManualEntry:

                    this.NoviceViewVisible = true;
                    this.FormulaViewVisible = true;
                    break;

                case ENavigationMode.FormulaCorrection:

                    this.NoviceViewVisible = true;
                    this.FormulaViewVisible = true;
                    break;

                case ENavigationMode.PaletteSearch:

                    this.NoviceViewVisible = true;
                    this.FormulaViewVisible = true;
                    break;

                // Customer files show the formula view and the customer files panel, while the
                // novice and expert views stay hidden.
                case ENavigationMode.CustomerFiles:
                    this.FormulaViewVisible = true;
                    this.CustomerFilesVisible = true;
                    break;

                case ENavigationMode.ColorHarmony:
                    this.ColorHarmonyViewVisible = true;
                    break;
            }
            // Update the Navigation buttons based on the new navigation mode.
            this.UpdateForNavigationButtons(this._settingsWrapper);
            // Button notifications have already been raised inside UpdateForNavigationButtons;
            // this raises the ones for the view flags.
            FireOnPropertyChanged();
        }

        /// <summary>
        /// Fires all the navigation view visibility changed events.
        /// </summary>
        private void FireOnPropertyChanged()
        {
            // The view flags are auto-properties whose setters raise nothing, so each must be
            // notified here by its exact property name; a flag added to HideViews also needs a
            // line here.
            this.OnPropertyChanged("ExpertViewVisible");
            this.OnPropertyChanged("NoviceViewVisible");
            this.OnPropertyChanged("HomeMenuViewVisible");
            this.OnPropertyChanged("HouseKeepingViewVisible");
            this.OnPropertyChanged("FormulaViewVisible");
            this.OnPropertyChanged("CustomerFilesVisible");
            this.OnPropertyChanged("FlyInMenusVisible");
            this.OnPropertyChanged("ExpertMenuVisible");
            this.OnPropertyChanged("ColorHarmonyViewVisible");
        }

        /// <summary>
        /// Initialize the starting state of the view to be the current mode.
        /// </summary>
        void InitializeView()
        {
            // Applies the model's mode at construction time (NavigationModel starts in HomeMenu)
            // through the same path as a real mode change.
            this.OnCurrentModeChanged(this._model.CurrentMode);
        }

        /// <summary>
        /// Sets all the navigation mode views to be non-visible.
        /// </summary>
        void HideViews()
        {
            // Only resets the flags; the caller must raise the property notifications.
            this.HouseKeepingViewVisible = false;
            this.ExpertViewVisible = false;
            this.FormulaViewVisible = false;
            this.HomeMenuViewVisible = false;
            this.NoviceViewVisible = false;
            this.CustomerFilesVisible = false;
            this.FlyInMenusVisible = false;
            this.ExpertMenuVisible = false;
            this.ColorHarmonyViewVisible = false;
        }

        /// <summary>
        /// Handles home button press.
        /// </summary>
        private void OnHomeCommand()
        {
            _model.SetCurrentMode(ENavigationMode.HomeMenu);
        }

        /// <summary>
        /// Handles help button press.
        /// </summary>
        private void OnHelpCommand()
        {
            try
            {
                // Errors are logged and shown with the exception message, and the current mode
                // stays unchanged.
                _helpLauncher.LaunchHelp(_model.CurrentMode);
            }
            catch (Exception e)
            {
                Log.Error("Error launching Help", e);
                _shower.ShowError(Strings.ErrorLaunchingHelp, e.Message);
            }
        }

        /// <summary>
        /// Handles capsure button press.
        /// </summary>
        public void OnCapsureCommand()
        {
            // The capsure listener passed to the constructor receives the results of the
            // measurement list window.
            _capsureLauncher.LaunchCapsureMeasurementListWindow(_capsureListener);
        }

        private void OnSettingsPropertyChanged(object psender, PropertyChangedEventArgs args)
        {
            // An event with an empty property name is ignored; any other named settings change
            // refreshes all the buttons, whichever setting changed.
            if (args.PropertyName.Equals(string.Empty))
                return;

            this.UpdateForNavigationButtons(this._settingsWrapper);
        }

        /// <summary>
        /// Handles paint tips button press.
        /// </summary>
        private void OnPaintTipsCommmand()
        {
            try
            {
                // Failures are shown with the exception message but, unlike help, are not logged.
                _paintTipsLauncher.LaunchPaintTips();
            }
            catch (Exception e)
            {
                this._shower.ShowError(Strings.FailedToLaunchPaintTips, e.Message);
            }
        }

        /// <summary>
        /// Handle showing/hiding navigation buttons.
        /// </summary>
        /// <param name="settingsWrapper"></param>
        public void UpdateForNavigationButtons(ISettingsWrapper settingsWrapper)
        {
            // The mode is read from the model at call time, so a settings change also applies the
            // mode that is current at that moment.
            ENavigationMode mode = this._model.CurrentMode;

            // The home button is visible if we aren't on the home menu.
            this.HomeBtnVisible = (mode != ENavigationMode.HomeMenu);
            this.OnPropertyChanged("HomeBtnVisible");

            // Example: in Expert mode with CustomerFiles enabled, this button is shown, while
            // Color Harmony, Paint Tips and Capsure, which need HomeMenu, are hidden.
            this.CustomerFilesBtnVisible = (mode == ENavigationMode.HomeMenu || mode == ENavigationMode.Expert) && settingsWrapper.CustomerFiles;
            this.OnPropertyChanged("CustomerFilesBtnVisible");

            this.ColorHarmonyBtnVisible = (mode == ENavigationMode.HomeMenu) && settingsWrapper.ColorHarmony;
            this.OnPropertyChanged("ColorHarmonyBtnVisible");

            this.PaintTipsBtnVisible = (mode == ENavigationMode.HomeMenu) && settingsWrapper.ToolsTips;
            this.OnPropertyChanged("PaintTipsBtnVisible");

            // The capsure button is visible if capsure is enabled and we are on the home menu.
            this.CapsureBtnVisible = (mode == ENavigationMode.HomeMenu) && _settingsWrapper.CapsureSyncChecked;
            // Reads the field rather than the parameter; both call sites in this class pass that
            // same field.
            this.OnPropertyChanged("CapsureBtnVisible");

            // The Manual Entry and Correction buttons need Expert mode and their own setting to be
            // enabled.
            this.ManualEntryBtnVisible = (mode == ENavigationMode.Expert) &&  settingsWrapper.ManualEntryEditing;
            this.OnPropertyChanged("ManualEntryBtnVisible");

            this.CorrectionBtnVisible = (mode == ENavigationMode.Expert) && settingsWrapper.FormulaCorrection;
            this.OnPropertyChanged("CorrectionBtnVisible");
        }

    }
}
