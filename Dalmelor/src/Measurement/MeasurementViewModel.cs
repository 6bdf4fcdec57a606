/*
 * Drives a measurement screen for a tethered instrument and a portable one, turning model events
 * and button commands into bindable text, visibility flags and commands. Initialize subscribes to
 * the model's events, and OnVisibilityChanged connects, sets up or tears down the instrument each
 * time the screen is shown or hidden. InitializeMeasurement picks a setup path from the device
 * activation type, and the measure, calibrate, spot-size and averaging handlers call back into it
 * to rebuild the controls after each change. Stored portable samples are loaded into
 * PortableSamples, and the remaining ones are fetched on a BackgroundWorker and appended when the
 * model reports them. Callers should call DetachModelListeners before dropping an instance so the
 * model stops calling back into it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using log4net;
using InstrumentDrivers;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Utility;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using ICommand = System.Windows.Input.ICommand;

namespace Dalmelor.Measurement
{
    public class MeasurementViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (MeasurementViewModel));
        /// <summary>
        /// Static, so one event is shared by every instance; it starts signalled, and
        /// OnMeasurementCancelled sets it to release the bounded wait in
        /// DisconnectMeasurementAndWaitForMeasurementCancelled.
        /// </summary>
        private static readonly AutoResetEvent WaitOnCancelEvent = new AutoResetEvent(true);

        private readonly IMeasurementModel _model;
        private readonly CalibrationLauncher _calibrationLauncher;
        /// <summary>
        /// Not readonly, so SetBusyIndicator can replace it after construction; every busy show and
        /// hide in this class goes through this field.
        /// </summary>
        private IBusyIndicator _busyIndicator;
        private readonly BackgroundWorker _retrieveSamplesWorker;
        /// <summary>
        /// Kept in a field so DetachModelListeners removes the same delegate instance that
        /// Initialize added to MeasurementCompleted.
        /// </summary>
        private readonly MeasurementDelegate _measurementCompleted;

        /// <summary>
        /// Guards against a second trigger while one measurement is pending; it is set by
        /// OnMeasurementButton and cleared by the taken, completed and failed handlers, and on the
        /// calibration and error paths.
        /// </summary>
        private bool _measurementInProgress;
        private RelayCommand _measurementCommand;
        private RelayCommand _calibrateCommand;
        private RelayCommand _largeSpotSizeCommand;
        private RelayCommand _smallSpotSizeCommand;
        private RelayCommand _acceptAveragedMeasurementsCommand;
        private RelayCommand _reconnectPortableCommand;
        private RelayCommand _retrieveAllSamplesCommand;
        /// <summary>
        /// Last value passed to OnVisibilityChanged; OnMeasurementButton ignores presses while this
        /// is false.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// True only while UpdatePortableSamples clears and refills the list, so that the
        /// SelectedPortableSample setter ignores selections made during the refill.
        /// </summary>
        private bool _isUpdatingPortableSamples;
        /// <summary>
        /// The dispatcher-wrapping lambdas are stored so the same delegate instances can be
        /// unsubscribed later; a new lambda would not match the subscribed one.
        /// </summary>
        private Action _reloadTextHandler;
        private Action _reloadAveragingStatusHandler;

        /// <summary>
        /// Uses a new BackgroundWorker for retrieving samples and the supplied delegate for the
        /// model's MeasurementCompleted event.
        /// </summary>
        public MeasurementViewModel(IMeasurementModel model, IMessageShower shower, CalibrationLauncher calibrationLauncher, IBusyIndicator busyIndicator, MeasurementDelegate measurementCompleted)
            : this(model, shower, calibrationLauncher, busyIndicator, measurementCompleted, new BackgroundWorker())
        {
        }

        /// <summary>
        /// Uses a new BackgroundWorker, and the class's own OnMeasurementCompleted handles
        /// MeasurementCompleted.
        /// </summary>
        public MeasurementViewModel(IMeasurementModel model, IMessageShower shower, CalibrationLauncher calibrationLauncher, IBusyIndicator busyIndicator)
            : this(model, shower, calibrationLauncher, busyIndicator, new BackgroundWorker())
        {
        }

        /// <summary>
        /// Accepts the worker from the caller so that samples can be retrieved with a worker chosen
        /// outside the class, and wires everything through Initialize.
        /// </summary>
        public MeasurementViewModel(IMeasurementModel model, IMessageShower shower, CalibrationLauncher calibrationLauncher, IBusyIndicator busyIndicator, MeasurementDelegate measurementCompleted, BackgroundWorker retrieveSamplesWorker)
            : base(busyIndicator, shower)
        {
            _model = model;
            _calibrationLauncher = calibrationLauncher;
            _busyIndicator = busyIndicator;
            _retrieveSamplesWorker = retrieveSamplesWorker;
            _measurementCompleted = measurementCompleted;

            PortableSamples = new SmartObservableCollection<IStoredSample>();

            Initialize();
        }

        public MeasurementViewModel(IMeasurementModel model, IMessageShower shower, 
            CalibrationLauncher calibrationLauncher, IBusyIndicator busyIndicator,
            BackgroundWorker retrieveSamplesWorker)
            : base(busyIndicator, shower)
        {
            _model = model;
            _calibrationLauncher = calibrationLauncher;
            _busyIndicator = busyIndicator;
            _retrieveSamplesWorker = retrieveSamplesWorker;
            // Without a supplied delegate, the instance's own handler is stored so that Initialize
            // and DetachModelListeners use the same delegate.
            _measurementCompleted = OnMeasurementCompleted;
            PortableSamples = new SmartObservableCollection<IStoredSample>();

            Initialize();
        }

        /// <summary>
        /// Subscribes the worker and every model event this view model reacts to, then resets the
        /// bound properties; DetachModelListeners undoes these subscriptions.
        /// </summary>
        private void Initialize()
        {
            _retrieveSamplesWorker.DoWork += PerformRetrieveAllSamples;

            _model.MeasurementTaken += OnMeasurementTaken;
            _model.MeasurementCompleted += _measurementCompleted;
            _model.MeasurementFailed += OnMeasurementFailed;
            
            _model.MeasurementCancelled += OnMeasurementCancelled;

            // Model reload notifications may arrive off the UI thread, so their handlers are
            // marshalled to the dispatcher before touching bound properties.
            _reloadTextHandler = () => RunOnDispatcherThread(OnReloadText);
            _reloadAveragingStatusHandler = () => RunOnDispatcherThread(RefreshAveragingView);
            _model.ReloadText  += _reloadTextHandler;
            _model.ReloadAveragingStatus += _reloadAveragingStatusHandler;

            _model.GetRemainingSamplesCompleted += OnRetrieveAllSamplesCompleted;
            _model.GetRemainingSamplesError += OnRetrieveAllSamplesFailed;

            InitDataBindings();
        }

        /// <summary>
        /// Leaves the model, worker and handlers unset and subscribes nothing.
        /// </summary>
        protected MeasurementViewModel()
        {}

        public void SetBusyIndicator(IBusyIndicator busyIndicator)
        {
            this._busyIndicator = busyIndicator;
        }

        public void InitializeOnFirstVisibility()
        {
        }

        /// <summary>
        /// Puts every measurement control into its hidden, empty state without raising change
        /// notifications.
        /// </summary>
        private void InitDataBindings()
        {
            MeasurementButtonText = "";
            MeasurementButtonVisible = false;
            CalibrateButtonVisible = false;
            MeasurementInstructions = "";
            MeasurementTitle = "";
            ChangeSpotSizeVisible = false;
            LargeSpotSizeActive = false;
            SmallSpotSizeActive = false;
            AcceptMeasurementsVisible = false;
            AcceptMeasurementsButtonText = "";
            AcceptMeasurementsInstructions = "";
            _measurementInProgress = false;
        }

        public System.Drawing.Color ForegroundColor
        {
            // Window mode uses white text; otherwise black.
            get { return WindowMode ? System.Drawing.Color.White : System.Drawing.Color.Black; }
        }

        public System.Drawing.Color ForegroundColorAlternateColor
        {
            // Window mode uses white; otherwise a fixed dark grey given as RGB 88, 89, 90.
            get { return WindowMode ? System.Drawing.Color.White : System.Drawing.Color.FromArgb(88, 89, 90); }
        }

        public virtual bool WindowMode { get; set; }

        public ICommand MeasureCommand
        {
            get
            {
                // Each command is created on first read and then reused; its parameter is ignored.
                return _measurementCommand ??
                       (_measurementCommand = new RelayCommand(param => OnMeasurementButton()));
            }
        }

        public ICommand CalibrateCommand
        {
            get
            {
                return _calibrateCommand ??
                       (_calibrateCommand = new RelayCommand(param => OnCalibrationButton()));
            }
        }

        public ICommand LargeSpotSizeCommand
        {
            get
            {
                return _largeSpotSizeCommand ??
                       (_largeSpotSizeCommand = new RelayCommand(param => OnLargeSpotSizeSelected()));
            }
        }

        public ICommand SmallSpotSizeCommand
        {
            get
            {
                return _smallSpotSizeCommand ??
                       (_smallSpotSizeCommand = new RelayCommand(param => OnSmallSpotSizeSelected()));
            }
        }

        public ICommand AcceptAveragedMeasurementsCommand
        {
            get
            {
                return _acceptAveragedMeasurementsCommand ??
                       (_acceptAveragedMeasurementsCommand = new RelayCommand(param => OnAcceptAveragedMeasurements()));
            }
        }

        public ICommand ReconnectPortableCommand
        {
            get
            {
                return _reconnectPortableCommand ??
                       (_reconnectPortableCommand = new RelayCommand(param => OnReconnectPortable()));
            }
        }

        public ICommand RetrieveAllSamplesCommand
        {
            get
            {
                return _retrieveAllSamplesCommand ??
                       (_retrieveAllSamplesCommand = new RelayCommand(param => OnRetrieveAllSamples()));
            }
        }

        /// <summary>
        /// Shows or hides the portable panel and sets up or tears down the tethered instrument as
        /// the screen becomes visible or hidden; any exception is only logged, so a failure here
        /// leaves the UI as far as it got.
        /// </summary>
        public void OnVisibilityChanged(bool isVisible)
        {
            try
            {
                _isVisible = isVisible;

                // The portable panel appears only when the screen is visible and the model allows
                // portable measurements; otherwise it is hidden.
                if (isVisible && _model.ArePortableMeasurementsEnabled())
                {
                    InitializePortableMeasurementUI();
                    IsPortableVisible = true;
                }
                else
                {
                    IsPortableVisible = false;
                }
                
                OnPropertyChanged("IsPortableVisible");

                // Tethered work happens only when an instrument is enabled: showing the screen
                // initializes it, and hiding it drops stored measurements before disconnecting.
                if (_model.IsInstrumentEnabled())
                {
                    if (isVisible)
                    {
                        InitializeMeasurement(_model);
                        // Raised after initialization because the image depends on which
                        // instrument the model now reports as connected.
                        OnPropertyChanged("TetheredInstrumentImage");
                    }
                    else
                    {
                        _model.ClearStoredMeasurements();
                        DisconnectMeasurementAndWaitForMeasurementCancelled();
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("There was an unhandled exception [{0}] while initializing MeasurementViewModel because visibility changed", e.Message), e);
            }
        }

        #region DataBinding
        #region MeasurementControl

        public string MeasurementButtonText { get; private set; }
        public bool MeasurementButtonVisible { get; private set; }
        public bool CalibrateButtonVisible { get; private set; }
        public string MeasurementInstructions { get; private set; }
        public string MeasurementTitle { get; private set; }
        public bool ChangeSpotSizeVisible { get; private set; }
        public bool LargeSpotSizeActive { get; set; }
        public bool SmallSpotSizeActive { get; set; }
        public bool AcceptMeasurementsVisible { get; private set; }
        public string AcceptMeasurementsButtonText { get; private set; }
        public string AcceptMeasurementsInstructions { get; private set; }

        #endregion

        #region PortableControl
        public SmartObservableCollection<IStoredSample> PortableSamples { get; private set; }
        public bool IsPortableVisible { get; private set; }
        public string PortableInstructions { get; private set; }
        public bool IsReconnectPortableVisible { get; private set; }
        public bool RetrieveAllSamplesVisible { get; private set; }

        /// <summary>
        /// Builds a pack URI to an application resource image named after the connected portable
        /// instrument type in upper case; when the type is None, an empty string is returned.
        /// </summary>
        public string PortableInstrumentImage
        {
            get 
            {
                var instrumentType = _model.CurrentlyConnectedPortableInstrument;

                return instrumentType == InstrumentType.None
                           ? ""
                           : String.Format("pack://application:,,,/Dalmelor;component/Images/{0}-ColorMatch.png",
                                           instrumentType.ToString().ToUpper());
            }
        }
        #endregion
        #endregion

        #region PortableMeasurementHandling
        /// <summary>
        /// A ConnectionFailedException switches the panel to the disconnected state with a
        /// reconnect option; any other failure is reported on the dispatcher thread and leaves the
        /// panel as it was.
        /// </summary>
        private void InitializePortableMeasurementUI()
        {
            try
            {
                InitializeConnectedPortableMeasurementUI();
            }
            catch (ConnectionFailedException)
            {
                InitializeDisconnectedPortableMeasurementUI();
            }
            catch (Exception e)
            {
                RunOnDispatcherThread(() => ShowError(Strings.FailedToRetrieveSamplesFromPortableDevice, e.Message));
            }
        }

        private void InitializeDisconnectedPortableMeasurementUI()
        {
            // Emptying the list keeps samples from an earlier device from staying selectable while
            // none is connected.
            PortableSamples.Clear();
            PortableInstructions = Strings.NoPortableInstrumentConnected;
            IsReconnectPortableVisible = true;
            OnPropertyChanged("PortableInstructions");
            OnPropertyChanged("IsReconnectPortableVisible");
            OnPropertyChanged("PortableInstrumentImage");
        }

        private void InitializeConnectedPortableMeasurementUI()
        {
            PortableInstructions = Strings.ChooseStoredSample;
            IsReconnectPortableVisible = false;
            OnPropertyChanged("PortableInstructions");
            OnPropertyChanged("IsReconnectPortableVisible");
            OnPropertyChanged("PortableInstrumentImage");

            // The text and flags are updated and announced before the samples are loaded, so a
            // load failure propagates to the caller after the instructions have already changed.
            UpdatePortableSamples();
        }

        /// <summary>
        /// Replaces the list with the samples the model returns, then recomputes whether the
        /// "retrieve all" option should appear.
        /// </summary>
        private void UpdatePortableSamples()
        {
            _isUpdatingPortableSamples = true;
            PortableSamples.Clear();

            PortableSamples.AddRange(_model.GetPortableSamples());

            UpdateRetrieveAllSamplesVisible();
            _isUpdatingPortableSamples = false;
        }

        private void UpdateRetrieveAllSamplesVisible()
        {
            // The model decides from the number already listed; for example, if 20 samples are
            // shown, it is asked whether more than those 20 exist.
            RetrieveAllSamplesVisible = _model.AreMorePortableSamplesAvailable(PortableSamples.Count);
            OnPropertyChanged("RetrieveAllSamplesVisible");
        }

        /// <summary>
        /// Write-only binding target: a non-null selection is forwarded to the model, and a failure
        /// is logged and shown instead of thrown.
        /// </summary>
        public IStoredSample SelectedPortableSample
        {
            set
            {
                if (value == null || _isUpdatingPortableSamples) return;

                try
                {
                    _model.SelectPortableMeasurement(value);
                }
                catch (Exception e)
                {
                    var message = string.Format(Strings.ErrorSelectingSampleMeasurement, e.Message);
                    Log.Error(message, e);
                    ShowErrorMessage(message);
                }
            }
        }
        #endregion

        public virtual void InitializeMeasurement()
        {
            InitializeMeasurement(_model);
        }

        /// <summary>
        /// Resets the tethered measurement controls for the model's activation type; the spot-size
        /// UI is hidden first and re-evaluated last, because the chosen path may show the calibrate
        /// button, and the spot-size controls are never shown alongside it.
        /// </summary>
        public void InitializeMeasurement(IMeasurementModel model)
        {   
            try
            {
                HideSpotSizeUI();

                // An activation type without a case here gets no setup, and only the spot-size
                // refresh runs.
                switch (model.GetDeviceActivationType())
                {
                    case EInstrumentActivationType.UserOrDirect:
                        InitializeUserOrDirectMeasurement(model);
                        break;
                    case EInstrumentActivationType.Direct:
                        InitializeDirectMeasurement(model);
                        break;
                    case EInstrumentActivationType.User:
                        InitializeUserMeasurement(model);
                        break;
                    case EInstrumentActivationType.UserAndDirect:
                        InitializeUserAndDirectMeasurement(model);
                        break;
                }

                RefreshSpotSizeUI();
            }
            catch (Exception e)
            {
                // Hides the busy indicator in case a measurement was pending when the setup
                // failed.
                _busyIndicator.SetBusyIndicatorVisible(false);
                Log.Error(e.GetInstrumentDriverMessage(), e);
                ShowErrorMessage(e.GetInstrumentDriverMessage());
            }
        }

        #region SpotSize
        /// <summary>
        /// Spot-size buttons are offered only when the model supports changing the spot size and no
        /// calibration prompt is showing.
        /// </summary>
        private void RefreshSpotSizeUI()
        {
            if (!CalibrateButtonVisible && _model.IsSpotSizeChangingAvailable())
            {
                UpdateActiveSpotSize();
                ChangeSpotSizeVisible = true;
            }
            else
            {
                ChangeSpotSizeVisible = false;
            }
            OnPropertyChanged("ChangeSpotSizeVisible");
        }

        private void HideSpotSizeUI()
        {
            ChangeSpotSizeVisible = false;
            OnPropertyChanged("ChangeSpotSizeVisible");
        }
        
        /// <summary>
        /// Any spot size other than Small is shown as Large, so exactly one of the two flags is
        /// true.
        /// </summary>
        private void UpdateActiveSpotSize()
        {
            if (_model.GetCurrentSpotSize() == ESpotSize.Small)
            {
                LargeSpotSizeActive = false;
                SmallSpotSizeActive = true;
            }
            else
            {
                LargeSpotSizeActive = true;
                SmallSpotSizeActive = false;
            }

            OnPropertyChanged("LargeSpotSizeActive");
            OnPropertyChanged("SmallSpotSizeActive");
        }
        #endregion

        /// <summary>
        /// Direct activation is triggered from the software: the button texts come first, then the
        /// connection, then the averaging panel, which reads the model's measurement count;
        /// calibration is checked later when the button is pressed.
        /// </summary>
        public void InitializeDirectMeasurement(IMeasurementModel model)
        {
            UpdateControlsForSoftwareActivatedMeasurement(model, EInstrumentActivationType.Direct);
            ConnectForMeasurementIfNecessary(model);
            InitializeMeasurementAveraging(EInstrumentActivationType.Direct);
        }

        /// <summary>
        /// The connection test uses the field while the connect call uses the parameter; every
        /// caller in this class passes the field, so both refer to the same model.
        /// </summary>
        private void ConnectForMeasurementIfNecessary(IMeasurementModel model)
        {
            if (!_model.IsInstrumentConnected())
            {
                model.ConnectForMeasurement();
            }
        }

        /// <summary>
        /// UserOrDirect shows the software button and also starts polling, so a measurement can
        /// start from either side.
        /// </summary>
        public void InitializeUserOrDirectMeasurement(IMeasurementModel model)
        {
            UpdateControlsForSoftwareActivatedMeasurement(model, EInstrumentActivationType.UserOrDirect);
            InitializePollingMeasurement(model, EInstrumentActivationType.UserOrDirect);
        }

        /// <summary>
        /// User activation has no software button; measurements arrive only through polling.
        /// </summary>
        private void InitializeUserMeasurement(IMeasurementModel model)
        {
            SetMeasurementButtonVisible(false);
            OnPropertyChanged("MeasurementButtonVisible");
            InitializePollingMeasurement(model, EInstrumentActivationType.User);
        }

        /// <summary>
        /// UserAndDirect shows the button and connects but does not start polling, and it skips the
        /// calibration check that the polling path makes.
        /// </summary>
        private void InitializeUserAndDirectMeasurement(IMeasurementModel model)
        {
            MeasurementTitle = model.GetMeasurementTitle();
            MeasurementInstructions = model.GetMeasurementInstructions(EInstrumentActivationType.UserAndDirect);
            MeasurementButtonText = model.GetMeasurementButtonInstructions(EInstrumentActivationType.UserAndDirect);

            SetMeasurementButtonVisible(true);

            OnPropertyChanged("MeasurementInstructions");
            OnPropertyChanged("MeasurementTitle");
            OnPropertyChanged("MeasurementButtonText");
            OnPropertyChanged("MeasurementButtonVisible");

            ConnectForMeasurementIfNecessary(model);

            InitializeMeasurementAveraging(EInstrumentActivationType.UserAndDirect);
        }

        /// <summary>
        /// Shared by Direct and UserOrDirect: the texts come from the model for the given
        /// activation type, and all four properties are announced together.
        /// </summary>
        private void UpdateControlsForSoftwareActivatedMeasurement(IMeasurementModel model, EInstrumentActivationType activationType)
        {
            MeasurementInstructions = model.GetMeasurementInstructions(activationType);
            MeasurementTitle = model.GetMeasurementTitle();
            MeasurementButtonText = model.GetMeasurementButtonInstructions(activationType);

            SetMeasurementButtonVisible(true);

            OnPropertyChanged("MeasurementInstructions");
            OnPropertyChanged("MeasurementTitle");
            OnPropertyChanged("MeasurementButtonText");
            OnPropertyChanged("MeasurementButtonVisible");
        }

        /// <summary>
        /// Connects before asking about calibration. If calibration is required, the instrument is
        /// disconnected and the calibrate prompt replaces the instructions; polling and averaging
        /// are then skipped. CalibrateButtonVisible is cleared again only by InitDataBindings and
        /// OnCalibrationButton.
        /// </summary>
        private void InitializePollingMeasurement(IMeasurementModel model, EInstrumentActivationType activationType)
        {
            ConnectForMeasurementIfNecessary(model);

            if (model.IsCalibrationRequired())
            {
                model.DisconnectMeasurement();
                MeasurementInstructions = Strings.YouMustFirstCalibrate;
                MeasurementTitle = Strings.CalibrationRequired;
                CalibrateButtonVisible = true;
                OnPropertyChanged("CalibrateButtonVisible");
                OnPropertyChanged("MeasurementInstructions");
                OnPropertyChanged("MeasurementTitle");
                return;
            }

            MeasurementTitle = model.GetMeasurementTitle();
            MeasurementInstructions = model.GetMeasurementInstructions(activationType);

            OnPropertyChanged("MeasurementInstructions");
            OnPropertyChanged("MeasurementTitle");

            // Polling starts only after the texts are set, so a measurement reported at once finds
            // the UI already in place.
            model.StartMeasurementPolling();

            InitializeMeasurementAveraging(activationType);
        }

        /// <summary>
        /// Runs on the dispatcher through ReloadAveragingStatus; with no instrument selected there
        /// is nothing to refresh.
        /// </summary>
        private void RefreshAveragingView()
        {
            if(_model.IsInstrumentSelected())
                InitializeMeasurementAveraging(_model.GetDeviceActivationType());
        }

        /// <summary>
        /// With averaging on and at least one measurement taken, the accept panel and the count
        /// text are filled and the measure button shows the next measurement's number; otherwise
        /// only the panel is hidden and the earlier texts are kept. All four properties are
        /// announced in every case.
        /// </summary>
        private void InitializeMeasurementAveraging(EInstrumentActivationType activationType)
        {
            if (_model.IsAveragingEnabled())
            {
                var numberOfMeasurementsTaken = _model.GetNumberOfMeasurementsTaken();
                if (numberOfMeasurementsTaken > 0)
                {
                    AcceptMeasurementsButtonText = Strings.AcceptMeasurements;
                    // For example, with 3 measurements taken, the plural string is formatted with
                    // 3; with 1 measurement, the singular string is used.
                    AcceptMeasurementsInstructions = string.Format(MeasurementsTakenString(numberOfMeasurementsTaken), numberOfMeasurementsTaken);
                    MeasurementButtonText = GetMeasurementButtonTextForAveraging(activationType, numberOfMeasurementsTaken);
                    AcceptMeasurementsVisible = true;
                }
                else
                {
                    AcceptMeasurementsVisible = false;
                }
            }
            else
            {
                AcceptMeasurementsVisible = false;
            }

            OnPropertyChanged("AcceptMeasurementsButtonText");
            OnPropertyChanged("AcceptMeasurementsInstructions");
            OnPropertyChanged("MeasurementButtonText");
            OnPropertyChanged("AcceptMeasurementsVisible");
        }

        /// <summary>
        /// Picks the singular format only for exactly one measurement; zero and larger counts use
        /// the plural.
        /// </summary>
        private static string MeasurementsTakenString(int numberMeasurements)
        {
            {
                return numberMeasurements == 1
                           ? Strings.AveragingMeasurementTaken
                           : Strings.AveragingMeasurementsTaken;
            }
        }

        /// <summary>
        /// The number shown is one more than the count already taken, since it names the
        /// measurement about to be made; for example, with 2 taken, Direct gets
        /// TakeMeasurementNumber formatted with 3. User activation has no button, so it gets an
        /// empty string, as does any other value.
        /// </summary>
        private static string GetMeasurementButtonTextForAveraging(EInstrumentActivationType activationType, int measurementsTaken)
        {
            switch (activationType)
            {
                case EInstrumentActivationType.Direct:
                case EInstrumentActivationType.UserOrDirect:
                    return string.Format(Strings.TakeMeasurementNumber, measurementsTaken + 1);
                case EInstrumentActivationType.UserAndDirect:
                    return string.Format(Strings.RetrieveMeasurementNumber, measurementsTaken + 1);
                case EInstrumentActivationType.User:
                    return "";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Only sets the value; callers raise the change notification themselves.
        /// </summary>
        private void SetMeasurementButtonVisible(bool isVisible)
        {
            MeasurementButtonVisible = isVisible;
        }

        /// <summary>
        /// Handles the measure button: presses are dropped while one is pending or while the screen
        /// is hidden. A required calibration redirects to the dialog instead of measuring;
        /// otherwise the busy indicator is shown and the model is triggered, and the measurement
        /// event handlers hide the indicator again.
        /// </summary>
        private void OnMeasurementButton()
        {
            try
            {
                if (_measurementInProgress || !_isVisible) return;

                _measurementInProgress = true;
                // Checked before connecting so that a missing connection fails into the catch,
                // which logs and shows the error and clears the in-progress flag.
                _model.VerifyConnectionCreated();

                ConnectForMeasurementIfNecessary(_model);

                // Only Direct and UserAndDirect are checked here, because the polling setup
                // already checks calibration for the other types.
                if (_model.GetDeviceActivationType() == EInstrumentActivationType.Direct ||
                    _model.GetDeviceActivationType() == EInstrumentActivationType.UserAndDirect)
                {
                    if (_model.IsCalibrationRequired())
                    {
                        // The measurement connection is dropped while the calibration dialog runs
                        // and restored afterwards, and the flag is cleared so the user can press
                        // again.
                        _model.DisconnectMeasurement();
                        _calibrationLauncher.LaunchCalibrationDialog();
                        _measurementInProgress = false;
                        ConnectForMeasurementIfNecessary(_model);
                        return;
                    }
                }

                _busyIndicator.SetBusyIndicatorVisible(true, Strings.Measuring);
                _model.TriggerMeasurement();
            }
            catch (Exception e)
            {
                _busyIndicator.SetBusyIndicatorVisible(false);
                // Disconnects so that a failed trigger does not leave the instrument connected for
                // measurement.
                _model.DisconnectMeasurement();
                Log.Error(e.GetInstrumentDriverMessage(), e);
                ShowErrorMessage(e.GetInstrumentDriverMessage());
                _measurementInProgress = false;
            }
        }

        /// <summary>
        /// After the calibration dialog, opens a short calibration connection only to ask whether
        /// calibration is still required; the finally makes sure that connection is closed even if
        /// the query throws. The whole measurement setup is then rebuilt from the new state.
        /// </summary>
        private void OnCalibrationButton()
        {
            try
            {
                _calibrationLauncher.LaunchCalibrationDialog();
                _model.ConnectForCalibration();
                try
                {
                    CalibrateButtonVisible = _model.IsCalibrationRequired();
                }
                finally
                {
                    _model.DisconnectCalibration();
                }

                OnPropertyChanged("CalibrateButtonVisible");

                InitializeMeasurement(_model);
            }
            catch (Exception e)
            {
                Log.Error(e.GetInstrumentDriverMessage(), e);
                ShowErrorMessage(e.GetInstrumentDriverMessage());
            }
        }


        #region SpotSize

        /// <summary>
        /// Changes the spot size only when the model allows it, then refreshes the buttons so they
        /// show what the model now reports.
        /// </summary>
        private void OnLargeSpotSizeSelected()
        {
            try
            {
                if (_model.IsSpotSizeChangingAvailable())
                {
                    _model.SetSpotSize(ESpotSize.Large);
                }
                RefreshSpotSizeUI();
            }
            catch (Exception e)
            {
                Log.Error(e.GetInstrumentDriverMessage(), e);
                ShowErrorMessage(e.GetInstrumentDriverMessage());
            }
        }

        private void OnSmallSpotSizeSelected()
        {
            try
            {
                if (_model.IsSpotSizeChangingAvailable())
                {
                    // Connects before changing to the small spot size.
                    ConnectForMeasurementIfNecessary(_model);
                    _model.SetSpotSize(ESpotSize.Small);
                }
                RefreshSpotSizeUI();
            }
            catch (Exception e)
            {
                Log.Error(e.GetInstrumentDriverMessage(), e);
                ShowErrorMessage(e.GetInstrumentDriverMessage());
            }
        }

        /// <summary>
        /// Errors are logged and shown; otherwise nothing in this method touches the UI.
        /// </summary>
        private void OnAcceptAveragedMeasurements()
        {
            try
            {
                _model.AcceptAveragedMeasurements();
            }
            catch (Exception e)
            {
                Log.Error(e.GetInstrumentDriverMessage(), e);
                ShowErrorMessage(e.GetInstrumentDriverMessage());
            }
        }

        /// <summary>
        /// Retries the connected setup; any failure is reported and the panel falls back to the
        /// disconnected state with the reconnect option.
        /// </summary>
        private void OnReconnectPortable()
        {
            try
            {
                InitializeConnectedPortableMeasurementUI();
            }
            catch (Exception e)
            {
                Log.Error(Strings.FailedToConnectToPortableDevice, e);
                ShowErrorMessage(Strings.FailedToConnectToPortableDevice, e.Message);
                InitializeDisconnectedPortableMeasurementUI();
            }
        }

        /// <summary>
        /// Runs on the worker's thread. It passes the current list size so the model starts after
        /// the samples already shown; results come back through the model's completed and error
        /// events rather than the worker's own completion.
        /// </summary>
        private void PerformRetrieveAllSamples(object sender, DoWorkEventArgs e)
        {
            _model.StartGetRemainingSamples(PortableSamples.Count);
        }

        /// <summary>
        /// Shows the busy indicator before starting the worker; an exception from starting it, such
        /// as RunWorkerAsync on a worker that is already busy, is logged and shown.
        /// </summary>
        private void OnRetrieveAllSamples()
        {
            try
            {
                _busyIndicator.SetBusyIndicatorVisible(true, Strings.RetrievingSamples);
                _retrieveSamplesWorker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                ShowErrorMessage(e.Message);
            }
        }

        /// <summary>
        /// The list and busy indicator are bound UI state, so the new samples are appended and the
        /// "retrieve all" visibility recomputed on the dispatcher thread.
        /// </summary>
        private void OnRetrieveAllSamplesCompleted(IEnumerable<IStoredSample> samples)
        {
            try
            {
                RunOnDispatcherThread(() =>
                    {
                        PortableSamples.AddRange(samples);
                        UpdateRetrieveAllSamplesVisible();
                        _busyIndicator.SetBusyIndicatorVisible(false);
                    });
            }
            catch (Exception e)
            {
                _busyIndicator.SetBusyIndicatorVisible(false);
                Log.Error(e.Message, e);
                ShowErrorMessage(e.Message);
            }
        }

        /// <summary>
        /// Hides the busy indicator that OnRetrieveAllSamples showed and reports the error.
        /// </summary>
        private void OnRetrieveAllSamplesFailed(Exception e)
        {
            _busyIndicator.SetBusyIndicatorVisible(false);
            Log.Error(e.Message, e);
            ShowErrorMessage(e.Message);
        }
        #endregion

        /// <summary>
        /// Clears the pending flag, reports the instrument error translated through the driver
        /// manager, and rebuilds the measurement controls so the user can try again.
        /// </summary>
        private void OnMeasurementFailed(string errorMsg)
        {
            _measurementInProgress = false;
            _busyIndicator.SetBusyIndicatorVisible(false);
            ShowErrorMessage(Strings.MeasurementFailed, InstrumentDriverManager.GetErrorMessageForInstrumentError(errorMsg));
            InitializeMeasurement(_model);
        }

        /// <summary>
        /// Handles each measurement on the dispatcher thread. The conditional averaging alert
        /// appears only when the first measurement of a set triggers it. With averaging on, the
        /// instrument is disconnected and the setup rebuilt, so the count, accept panel and
        /// next-measurement number are refreshed and polling restarts for the polling types.
        /// </summary>
        public void OnMeasurementTaken(IMeasurement measurement)
        {
            RunOnDispatcherThread(() =>
                {
                    _measurementInProgress = false;
                    _busyIndicator.SetBusyIndicatorVisible(false);

                    if (_model.IsConditionalAveragingTriggered() && _model.GetNumberOfMeasurementsTaken() == 1)
                    {
                        DisplayConditionalAveragingTriggered();
                    }

                    if (_model.IsAveragingEnabled())
                    {
                        _model.DisconnectMeasurement();
                        InitializeMeasurement();
                    }
                });
        }

        /// <summary>
        /// Default MeasurementCompleted handler: it runs on whatever thread raises the event,
        /// clears the pending flag and drops the connection when averaging is on.
        /// </summary>
        public void OnMeasurementCompleted(IMeasurement measurement)
        {
            _measurementInProgress = false;

            if (_model.IsAveragingEnabled())
            { 
                _model.DisconnectMeasurement();
            }
        }

        /// <summary>
        /// Same pack URI scheme as PortableInstrumentImage, but for the tethered instrument the
        /// model reports as connected.
        /// </summary>
        public string TetheredInstrumentImage
        {
            get 
            { 
                var instrumentType = _model.CurrentlyConnectedInstrument;

                return instrumentType == InstrumentType.None
                           ? ""
                           : String.Format("pack://application:,,,/Dalmelor;component/Images/{0}-ColorMatch.png",
                                           instrumentType.ToString().ToUpper());
            }
        }

        private void DisplayConditionalAveragingTriggered()
        {
            ShowMessage(Strings.ConditionalAveragingAlert, Strings.ConditionalAveraging);
        }

        /// <summary>
        /// Runs on the dispatcher through ReloadText and refreshes the title, instructions and
        /// button text for the current activation type.
        /// </summary>
        private void OnReloadText()
        {
            MeasurementTitle = _model.GetMeasurementTitle();
            var activationType = _model.GetDeviceActivationType();
            MeasurementInstructions = _model.GetMeasurementInstructions(activationType);
            MeasurementButtonText = _model.GetMeasurementButtonInstructions(activationType);

            OnPropertyChanged("MeasurementTitle");
            OnPropertyChanged("MeasurementInstructions");
            OnPropertyChanged("MeasurementButtonText");
        }

        /// <summary>
        /// Disconnects only when a selected, enabled instrument is connected. Direct activation
        /// disconnects at once without waiting; every other type resets the shared event first so
        /// an earlier signal cannot end the wait, then blocks the calling thread for up to 500 ms
        /// until the model reports the cancellation. The result of the wait is ignored, so a
        /// timeout simply continues.
        /// </summary>
        private void DisconnectMeasurementAndWaitForMeasurementCancelled()
        {
            if (_model.IsInstrumentSelected() && _model.IsInstrumentEnabled() && _model.IsInstrumentConnected())
            {
                if (_model.GetDeviceActivationType() == EInstrumentActivationType.Direct)
                {
                    _model.DisconnectMeasurement();
                    return;
                }

                WaitOnCancelEvent.Reset();
                _model.DisconnectMeasurement();
                WaitOnCancelEvent.WaitOne(500);
            }
        }

        /// <summary>
        /// Static because it only touches the static event; it releases any waiter in
        /// DisconnectMeasurementAndWaitForMeasurementCancelled.
        /// </summary>
        private static void OnMeasurementCancelled()
        {
            WaitOnCancelEvent.Set();
        }

        /// <summary>
        /// Removes the worker, measurement, reload and sample-retrieval subscriptions made in
        /// Initialize, using the stored delegate instances so that each removal matches.
        /// </summary>
        public void DetachModelListeners()
        {
            _retrieveSamplesWorker.DoWork -= PerformRetrieveAllSamples;

            _model.MeasurementTaken -= OnMeasurementTaken;
            _model.MeasurementCompleted -= _measurementCompleted;
            _model.MeasurementFailed -= OnMeasurementFailed;

            _model.ReloadText  -= _reloadTextHandler;
            _model.ReloadAveragingStatus -= _reloadAveragingStatusHandler;

            _model.GetRemainingSamplesCompleted -= OnRetrieveAllSamplesCompleted;
            _model.GetRemainingSamplesError -= OnRetrieveAllSamplesFailed;
        }
    }
}
