/*
 * Drives the expert-mode measurement panel through IMeasurementModel. It chooses which buttons
 * show from the instrument selection, the calibration state and the activation type, and connects
 * and polls the instrument to match. Model events are handled on the dispatcher thread. When
 * averaging applies, the taken measurement goes to MeasurementAveragerLauncher, which blocks while
 * its modal window is open. On instruments that support activation, a 120-second timer disconnects
 * after inactivity. ShouldMeasurementBeActive records whether the connection should be kept.
 * Hiding the panel disconnects, then waits up to 500 ms on a static event that signals
 * cancellation.
 */
using System;
using System.Threading;
using System.Windows.Input;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Utility;

using log4net;

using Dalmelor.Expert.Measurement.Averaging;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.Measurement;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.Expert.Measurement
{
    public class ExpertMeasurementViewModel : ViewModelBase, IExpertMeasurementConnection
    {
        #region Fields

        private readonly IMeasurementModel _model;
        private readonly IBusyIndicator _busyIndicator;
        private readonly CalibrationLauncher _calibrationLauncher;
        private readonly MeasurementAveragerLauncher _measurementAveragerLauncher;
        /// <summary>
        /// Countdown in seconds before an idle activated connection is dropped. It is applied again
        /// on every reset.
        /// </summary>
        private const int DeactiveSeconds = 120;
        private readonly IDispatcherTimer _deactivateMeasurementTimer;
        /// <summary>
        /// Set while a measurement is pending and cleared by the model's event handlers. It makes
        /// measure and spot-size requests return early.
        /// </summary>
        private bool _measurementInProgress;
        private RelayCommand _measurementCommand;
        private RelayCommand _activateMeasureCommand;
        private RelayCommand _calibrateCommand;
        private bool _spotSizeSmall;
        /// <summary>
        /// Updated only by OnVisibilityChanged. The button handlers ignore clicks while it is
        /// false.
        /// </summary>
        private bool _isVisible;

        #endregion

        #region Properties

        public bool CalibrationButtonVisible { get; private set; }
        public bool MeasureButtonVisible { get; private set; }
        public string MeasureButtonText { get; private set; }
        public bool MeasureLabelVisible { get; private set; }
        public bool ApertureButtonVisible { get; private set; }
        public bool ActivateMeasureButtonVisible { get; private set; }

        /// <summary>
        /// Raised after the busy indicator is shown and just before the model triggers a
        /// measurement.
        /// </summary>
        public event Action MeasurementTriggered;
        #endregion Properties

        #region Commands

        public ICommand MeasureCommand
        {
            get
            {
                // Built once on first access, so each binding gets the same command instance.
                return _measurementCommand ?? (_measurementCommand = new RelayCommand(param => OnMeasurementButton()));
            }
        }

        public ICommand ActivateMeasureCommand
        {
            get
            {
                return _activateMeasureCommand ?? (_activateMeasureCommand = new RelayCommand(param => OnActivateMeasurementButton()));
            }
        }

        public ICommand CalibrateCommand
        {
            get
            {
                return _calibrateCommand ?? (_calibrateCommand = new RelayCommand(param => OnCalibrate()));
            }
        }

        #endregion Commands

        #region Constructors

        /// <summary>
        /// Wires the tick handler before setting the interval. The timer is not started here; it
        /// starts only when a reset runs on an activation-capable instrument. The spot size starts
        /// as small until the device is read.
        /// </summary>
        public ExpertMeasurementViewModel(IMeasurementModel model, IMessageShower shower, IBusyIndicator busyIndicator,
                                          CalibrationLauncher calibrationLauncher, MeasurementAveragerLauncher measurementAveragerLauncher, IDispatcherTimer deactivationTimer)
            : base(busyIndicator, shower)
        {
            _model = model;
            _busyIndicator = busyIndicator;
            _calibrationLauncher = calibrationLauncher;
            _measurementAveragerLauncher = measurementAveragerLauncher;
            _deactivateMeasurementTimer = deactivationTimer;
            _deactivateMeasurementTimer.AddTickHandler(OnDeactivateMeasurement);
            _deactivateMeasurementTimer.Interval = TimeSpan.FromSeconds(DeactiveSeconds);
            _model.MeasurementTaken += OnMeasurementTaken;
            _model.MeasurementCompleted += OnMeasurementCompleted;
            _model.MeasurementFailed += OnMeasurementFailed;
            _model.MeasurementCancelled += OnMeasurementCancelled;
            _spotSizeSmall = true;
            InitView();
        }

        /// <summary>
        /// Uses a real dispatcher timer; the other constructor accepts any IDispatcherTimer.
        /// </summary>
        public ExpertMeasurementViewModel(IMeasurementModel model, IMessageShower shower, IBusyIndicator busyIndicator,
            CalibrationLauncher calibrationLauncher, MeasurementAveragerLauncher measurementAveragerLauncher)
            : this(model, shower, busyIndicator, calibrationLauncher, measurementAveragerLauncher, new DispatcherTimerWrapper())
        { }

        #endregion Constructors

        #region Event Handlers

        /// <summary>
        /// Hiding disconnects and returns without touching the view. Showing rebuilds the view and
        /// the activation state. Any exception from that is logged, and the panel falls back to the
        /// no-device layout instead of propagating.
        /// </summary>
        public void OnVisibilityChanged(bool isVisible)
        {
            _isVisible = isVisible;
            if (!isVisible)
            {
                DisconnectMeasurementAndWait();
                return;
            }

            try
            {
                InitializeMeasurementView();
                InitializeMeasurementActivationStatus();
            }
            catch (Exception e)
            {
                Log.Warn("Exception while initializing measurement in Expert mode :  " + e.Message);
                UpdateViewForNoDevice();
            }
        }

        /// <summary>
        /// Does nothing while a measurement is pending, so an in-flight measurement is not
        /// disconnected or redrawn mid-way.
        /// </summary>
        public void InitializeMeasurement()
        {
            if (!_model.IsInstrumentSelected())
            {
                UpdateViewForNoDevice();
                return;
            }

            if (_model.IsMeasurementInProgress())
            {
                return;
            }

            InitializeMeasurementView();
            InitializeMeasurementActivationStatus();
        }

        /// <summary>
        /// Returns at once when there is no selected, enabled instrument. Reset comes before the
        /// disconnect so that a signal left from an earlier cancel, or the initial signalled state,
        /// cannot satisfy the wait. The wait is capped at 500 ms and its result is ignored, so the
        /// method returns whether or not a cancel event arrived.
        /// </summary>
        public void DisconnectMeasurementAndWait()
        {
            if (!_model.IsInstrumentSelected() || !_model.IsInstrumentEnabled())
            {
                return;
            }

            WaitOnCancelEvent.Reset();

            _model.DisconnectMeasurement();

            WaitOnCancelEvent.WaitOne(500);
        }

        #endregion Event Handlers

        #region Initalization

        /// <summary>
        /// The checks run in order: no instrument, then calibration required, then ready. Only the
        /// last one connects to the device.
        /// </summary>
        private void InitializeMeasurementView()
        {
            if (!_model.IsInstrumentSelected())
            {
                UpdateViewForNoDevice();
                return;
            }

            if (IsCalibrationRequired())
            {
                UpdateViewForCalibrationRequired();
                return;
            }

            UpdateViewForReadyToMeasure();
        }

        private void InitView()
        {
            InitMeasurementUI(true, Strings.Measure, false);
        }

        #endregion Initialization

        #region UI Update

        /// <summary>
        /// Opens a calibration connection just for this query. The finally block closes it even
        /// when the query throws.
        /// </summary>
        private bool IsCalibrationRequired()
        {
            _model.ConnectForCalibration();
            try
            {
                return _model.IsCalibrationRequired();
            }
            finally
            {
                _model.DisconnectCalibration();
            }
        }

        private void UpdateViewForNoDevice()
        {
            InitMeasurementUI(true, Strings.Measure, false);
        }

        /// <summary>
        /// UserAndDirect changes the button text but starts no polling. An activation type not
        /// listed here leaves the view unchanged. In every case the spot-size check runs before any
        /// separate connect.
        /// </summary>
        private void UpdateViewForReadyToMeasure()
        {
            bool isSpotSizeChangingAvailable = _model.IsSpotSizeChangingAvailable();

            // Direct connects and starts polling at once. UserOrDirect shows the measure button
            // and then applies the activation state. User hides the button in favour of the label
            // and polls.
            switch (_model.GetDeviceActivationType())
            {
                case EInstrumentActivationType.Direct:
                    // Called before connecting and starting polling, so its aperture branch cannot
                    // disconnect the polling connection.
                    UpdateSpotSizeSmallForCurrentStatus(isSpotSizeChangingAvailable);
                    InitMeasurementUIForUserOrDirect(isSpotSizeChangingAvailable);
                    break;
                case EInstrumentActivationType.UserOrDirect:
                    InitMeasurementUI(true, Strings.Measure, isSpotSizeChangingAvailable);
                    UpdateSpotSizeSmallForCurrentStatus(isSpotSizeChangingAvailable);
                    UpdateMeasurementViewForMeasurementActivatedStatus();
                    break;
                case EInstrumentActivationType.User:
                    InitMeasurementUIForUser(isSpotSizeChangingAvailable);
                    break;
                case EInstrumentActivationType.UserAndDirect:
                    InitMeasurementUI(true, Strings.RetrieveMeasurement, isSpotSizeChangingAvailable);
                    UpdateSpotSizeSmallForCurrentStatus(isSpotSizeChangingAvailable);
                    break;
            }
        }

        /// <summary>
        /// Shows the measure button, connects only if not already connected, and starts polling.
        /// </summary>
        private void InitMeasurementUIForUserOrDirect(bool isSpotSizeChangingAvailable)
        {
            InitMeasurementUI(true, Strings.Measure, isSpotSizeChangingAvailable);
            ConnectForMeasurement();

            _model.StartMeasurementPolling();
        }

        private void InitMeasurementUIForUser(bool isSpotSizeChangingAvailable)
        {
            if (isSpotSizeChangingAvailable)
            {
                InitMeasurementUIForUserHasSpotSizeChanging();
                return;
            }

            InitMeasurementUIForUserNoSpotSizeChanging();
        }

        private void InitMeasurementUIForUserNoSpotSizeChanging()
        {
            // Because the button is hidden, InitMeasurementUI shows the measure label instead.
            InitMeasurementUI(false, "", false);
            ConnectForMeasurement();

            _model.StartMeasurementPolling();
        }

        private void InitMeasurementUIForUserHasSpotSizeChanging()
        {
            InitMeasurementUI(false, "", true);

            ConnectForMeasurement();
            // The spot size is read only after the connection is made.
            _spotSizeSmall = _model.GetCurrentSpotSize() == ESpotSize.Small;
            OnPropertyChanged("SpotSizeSmall");

            _model.StartMeasurementPolling();
        }

        /// <summary>
        /// Always hides the calibration button, and shows the measure label exactly when the
        /// buttons are hidden. It raises every visibility notification in one pass.
        /// </summary>
        private void InitMeasurementUI(bool buttonVisible, string measureButtonText, bool apertureAvailable)
        {
            CalibrationButtonVisible = false;
            UpdateMeasurementButton(buttonVisible, measureButtonText);
            MeasureLabelVisible = !buttonVisible;
            ApertureButtonVisible = apertureAvailable;
            RefreshVisibleProperties();
        }

        private void UpdateMeasurementButton(bool buttonVisible, string measureButtonText)
        {
            if (buttonVisible)
            {
                // For example, when buttonVisible is true, activation is available and the
                // instrument is not yet activated, Activate shows and Measure hides. Once
                // activated, Measure shows instead.
                if (_model.IsActivateMeasurementAvailable() && !_model.IsMeasurementActivated())
                {
                    ActivateMeasureButtonVisible = true;
                    MeasureButtonVisible = false;
                }
                else
                {
                    ActivateMeasureButtonVisible = false;
                    MeasureButtonVisible = true;
                }
            }
            else
            {
                ActivateMeasureButtonVisible = false;
                MeasureButtonVisible = false;
            }

            // The text is set even when both buttons are hidden.
            MeasureButtonText = measureButtonText;
        }

        /// <summary>
        /// Connects only to read the current spot size. It then drops the connection unless
        /// activation should be kept. When no aperture is available, the stored value is left as it
        /// is but still re-notified.
        /// </summary>
        private void UpdateSpotSizeSmallForCurrentStatus(bool apertureAvailable)
        {
            if (apertureAvailable)
            {
                ConnectForMeasurement();
                _spotSizeSmall = _model.GetCurrentSpotSize() == ESpotSize.Small;
                if (!ShouldMeasurementBeActive)
                {
                    _model.DisconnectMeasurement();
                }
            }
            OnPropertyChanged("SpotSizeSmall");
        }

        /// <summary>
        /// Skips the connect when already connected, so callers can call this repeatedly.
        /// </summary>
        private void ConnectForMeasurement()
        {
            if (!_model.IsInstrumentConnected())
            {
                _model.ConnectForMeasurement();
            }
        }

        /// <summary>
        /// Only the calibration button is left visible.
        /// </summary>
        private void UpdateViewForCalibrationRequired()
        {
            CalibrationButtonVisible = true;
            MeasureButtonVisible = false;
            ActivateMeasureButtonVisible = false;
            MeasureButtonText = "";
            MeasureLabelVisible = false;
            ApertureButtonVisible = false;
            RefreshVisibleProperties();
        }

        private void RefreshVisibleProperties()
        {
            OnPropertyChanged("CalibrationButtonVisible");
            OnPropertyChanged("MeasureButtonVisible");
            OnPropertyChanged("ActivateMeasureButtonVisible");
            OnPropertyChanged("MeasureButtonText");
            OnPropertyChanged("MeasureLabelVisible");
            OnPropertyChanged("ApertureButtonVisible");
            OnPropertyChanged("SpotSizeSmall");
        }

        #endregion UI Update

        #region Model Event Handlers For Measurements

        private void OnMeasurementFailed(string errorMsg)
        {
            // Clears the pending flag and the busy overlay before the message, so the panel is
            // usable again. The disconnect tolerates failure, and the view rebuild may reconnect
            // depending on the activation type.
            RunOnDispatcherThread(() =>
            {
                try
                {
                    _measurementInProgress = false;
                    _busyIndicator.SetBusyIndicatorVisible(false);

                    ShowErrorMessage(Strings.MeasurementFailed, InstrumentDriverManager.GetErrorMessageForInstrumentError(errorMsg), null);

                    DisconnectNoThrow();
                    UpdateViewForReadyToMeasure();
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(ex.GetInstrumentDriverMessage(), null);
                    UpdateViewForNoDevice();
                }
            });
        }

        /// <summary>
        /// Public so that the model's completion event can reach it. It disconnects and then
        /// rebuilds the view, which reconnects and polls again for Direct and User instruments.
        /// </summary>
        public void OnMeasurementCompleted(IMeasurement measurement)
        {
            RunOnDispatcherThread(() =>
            {
                try
                {
                    _measurementInProgress = false;
                    _busyIndicator.SetBusyIndicatorVisible(false);
                    _model.DisconnectMeasurement();
                    UpdateViewForReadyToMeasure();
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(ex.GetInstrumentDriverMessage(), null);
                    UpdateViewForNoDevice();
                }
            });
        }

        private void OnMeasurementTaken(IMeasurement measurement)
        {
            RunOnDispatcherThread(() =>
            {
                try
                {
                    _measurementInProgress = false;
                    _busyIndicator.SetBusyIndicatorVisible(false);

                    // With neither conditional nor regular averaging, it returns here and leaves
                    // the connection untouched.
                    if (!_model.IsConditionalAveragingTriggered() && !_model.IsAveragingEnabled())
                    {
                        return;
                    }

                    // Stopped so the deactivation tick cannot fire while the modal averaging
                    // window is open.
                    StopDeactivationTimer();

                    // Releases this panel's connection before the averaging window's separate
                    // MeasurementModel is created.
                    _model.DisconnectMeasurement();

                    _measurementAveragerLauncher.DisplayExpertMeasurement(measurement, _model.IsConditionalAveragingTriggered());
                    // Runs only after the averaging window has closed, because
                    // DisplayExpertMeasurement blocks until then.
                    _model.ClearStoredMeasurements();
                    UpdateViewForReadyToMeasure();
                    
                    ResetDetactivationTimer();
                }
                catch (Exception ex)
                {
                    ShowErrorMessage(ex.GetInstrumentDriverMessage(), null);
                    UpdateViewForNoDevice();
                }
            });
        }

        /// <summary>
        /// Static, so one event is shared by every instance. It starts signalled, and as an
        /// AutoResetEvent one successful wait consumes each Set.
        /// </summary>
        private static readonly AutoResetEvent WaitOnCancelEvent = new AutoResetEvent(true);

        private static void OnMeasurementCancelled()
        {
            WaitOnCancelEvent.Set();
        }

        #endregion Model Event Handlers For Measurements

        #region Event Handlers For Controls

        /// <summary>
        /// A ConnectionFailedException only clears the flag and reports the error. Any other
        /// exception also disconnects, hides the busy overlay and falls back to the no-device view.
        /// </summary>
        private void OnMeasurementButton()
        {
            if (_measurementInProgress || !_isVisible)
            {
                return;
            }

            try
            {
                if (!_model.IsInstrumentSelected())
                {
                    ShowErrorMessage(Strings.YouMustSelectAnInstrumentExpert);
                    return;
                }

                // Restarting the activation timer before measuring keeps the connection alive for
                // the next 120 s.
                ResetActivationTimer();
                PerformMeasurement();
            }
            catch (ConnectionFailedException ioe)
            {
                _measurementInProgress = false;
                ShowErrorMessage(Strings.FailedCreateConnect, ioe.GetInstrumentDriverMessage());
            }
            catch (Exception ex)
            {
                DisconnectNoThrow();
                _busyIndicator.SetBusyIndicatorVisible(false);
                ShowErrorMessage(ex.GetInstrumentDriverMessage(), null);
                _measurementInProgress = false;
                UpdateViewForNoDevice();
            }
        }

        private void DisconnectNoThrow()
        {
            try
            {
                _model.DisconnectMeasurement();
            }
            catch (Exception e)
            {
                Log.Warn("Exception while disconnecting after a failed measurement:  " + e);
            }
        }

        /// <summary>
        /// The flag is set first so that repeated clicks are ignored. On the trigger path it stays
        /// set until a model event handler clears it.
        /// </summary>
        private void PerformMeasurement()
        {
            _measurementInProgress = true;

            _model.VerifyConnectionCreated();
            ConnectForMeasurement();

            // When calibration is needed, the flag is cleared and the connection dropped before
            // the calibration dialog opens.
            if (_model.IsCalibrationRequired())
            {
                _measurementInProgress = false;
                _model.DisconnectMeasurement();
                LaunchCalibration();
            }
            else
            {
                _busyIndicator.SetBusyIndicatorVisible(true, Strings.Measuring);
                ActionHelper.FireAction(MeasurementTriggered);
                _model.TriggerMeasurement();
            }
        }

        private void OnCalibrate()
        {
            if (!_isVisible)
            {
                return;
            }

            try
            {
                LaunchCalibration();
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex.Message, null);
                UpdateViewForNoDevice();
            }
        }

        /// <summary>
        /// Rebuilds the view after the dialog call, so it reflects the new calibration state.
        /// </summary>
        private void LaunchCalibration()
        {
            _calibrationLauncher.LaunchCalibrationDialog();
            InitializeMeasurementView();
        }

        #endregion Event Handlers For Controls

        #region Aperture Change

        /// <summary>
        /// Uses the same guards as the measure button. The device is changed only when the model
        /// reports that spot-size changing is available. After the change it restarts the
        /// activation timer and shows the measure button with the aperture control.
        /// </summary>
        private void UpdateDeviceSpotSize(bool smallSpotSize)
        {
            if (_measurementInProgress || !_isVisible)
            {
                return;
            }

            try
            {
                if (!_model.IsInstrumentSelected())
                {
                    ShowErrorMessage(Strings.YouMustSelectAnInstrumentExpert);
                    return;
                }

                _model.VerifyConnectionCreated();

                if (_model.IsSpotSizeChangingAvailable())
                {
                    ConnectForMeasurement();
                    // For example, true maps to ESpotSize.Small and false maps to ESpotSize.Large.
                    _model.SetSpotSize(smallSpotSize ? ESpotSize.Small : ESpotSize.Large);
                    ResetActivationTimer();
                    InitMeasurementUI(true, Strings.Measure, true);
                }
            }
            catch (ConnectionFailedException ex)
            {
                ShowErrorMessage(Strings.FailedCreateConnect, ex.GetInstrumentDriverMessage());
            }
            catch (Exception ex)
            {
                DisconnectNoThrow();
                _busyIndicator.SetBusyIndicatorVisible(false);
                ShowErrorMessage(ex.GetInstrumentDriverMessage(), null);
                _measurementInProgress = false;
            }
        }

        #endregion Aperture Change

        #region Measurement Activation

        /// <summary>
        /// The setter stores the value before pushing it to the device, then notifies, so bindings
        /// see the requested value.
        /// </summary>
        public bool SpotSizeSmall
        {
            get
            {
                return _spotSizeSmall;
            }
            set
            {
                _spotSizeSmall = value;
                UpdateDeviceSpotSize(value);
                OnPropertyChanged("SpotSizeSmall");
            }
        }

        /// <summary>
        /// Activates on entry when the instrument needs it, and marks the connection as one that
        /// should stay active.
        /// </summary>
        private void InitializeMeasurementActivationStatus()
        {
            if (_model.IsActivateMeasurementAvailable() && !_model.IsMeasurementActivated())
            {
                OnActivateMeasurementButton();
                ResetActivationTimer();
            }
        }

        /// <summary>
        /// Connects and redraws. UpdateMeasurementButton then picks Activate or Measure from the
        /// model's activated state. ShouldMeasurementBeActive is not set here; ResetActivationTimer
        /// sets it.
        /// </summary>
        private void OnActivateMeasurementButton()
        {
            try
            {
                _model.VerifyConnectionCreated();
                ConnectForMeasurement();
                InitMeasurementUI(true, Strings.Measure, _model.IsSpotSizeChangingAvailable());
                ResetDetactivationTimer();
            }
            catch (ConnectionFailedException ex)
            {
                ShowErrorMessage(Strings.FailedCreateConnect, ex.GetInstrumentDriverMessage());
            }
            catch (Exception ex)
            {
                DisconnectNoThrow();
                _busyIndicator.SetBusyIndicatorVisible(false);
                ShowErrorMessage(ex.GetInstrumentDriverMessage(), null);
                _measurementInProgress = false;
                UpdateViewForNoDevice();
            }
        }

        /// <summary>
        /// Reactivates only when the instrument should still be active, so a connection dropped by
        /// the timer is not reopened.
        /// </summary>
        private void UpdateMeasurementViewForMeasurementActivatedStatus()
        {
            if (!_model.IsActivateMeasurementAvailable())
            {
                return;
            }

            if (!_model.IsMeasurementActivated() && ShouldMeasurementBeActive)
            {
                OnActivateMeasurementButton();
            }

            InitMeasurementUI(true, Strings.Measure, _model.IsSpotSizeChangingAvailable());
        }

        /// <summary>
        /// True after user activity via ResetActivationTimer and false after the deactivation tick.
        /// It defaults to false.
        /// </summary>
        private bool ShouldMeasurementBeActive { get; set; }

        private void ResetActivationTimer()
        {
            if (!_model.IsActivateMeasurementAvailable())
            {
                return;
            }

            ShouldMeasurementBeActive = true;
            ResetDetactivationTimer();
        }

        /// <summary>
        /// Fires after 120 s without a reset. Stopping the timer makes it fire once. After the
        /// disconnect, the redraw can show the Activate button again.
        /// </summary>
        private void OnDeactivateMeasurement(object sender, EventArgs eventArgs)
        {
            try 
            {
                if (!_model.IsActivateMeasurementAvailable())
                {
                    return;
                }

                StopDeactivationTimer();
                ShouldMeasurementBeActive = false;
                _model.DisconnectMeasurement();
                InitMeasurementUI(true, Strings.Measure, _model.IsSpotSizeChangingAvailable());
            }
            catch (Exception ex)
            {
                ShowErrorMessage(ex.GetInstrumentDriverMessage(), null);
                UpdateViewForNoDevice();
            }
        }

        /// <summary>
        /// Does nothing for instruments without activation, so their timer never runs.
        /// </summary>
        private void StopDeactivationTimer()
        {
            if (!_model.IsActivateMeasurementAvailable())
            {
                return;
            }

            _deactivateMeasurementTimer.Stop();
        }

        /// <summary>
        /// Stopping before starting restarts the countdown from a full 120 s.
        /// </summary>
        private void ResetDetactivationTimer()
        {
            if (!_model.IsActivateMeasurementAvailable())
            {
                return;
            }

            _deactivateMeasurementTimer.Stop();
            _deactivateMeasurementTimer.Interval = TimeSpan.FromSeconds(DeactiveSeconds);
            _deactivateMeasurementTimer.Start();
        }

        #endregion Measurement Activation

        /// <summary>
        /// The logger is keyed to the App type, not to this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(App));
    }
}
