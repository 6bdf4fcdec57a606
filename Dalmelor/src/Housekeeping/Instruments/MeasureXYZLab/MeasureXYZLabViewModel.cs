/*
 * Runs the measure dialog. InitializeViewModel wires the worker's outcome events and starts a
 * poll. The complete and error handlers remove those handlers, update the values or show the
 * error, then poll again unless OnClose has set the closed flag. The Measure command replaces the
 * pending poll with a direct measurement that reports through the same handlers. Aborts go through
 * the model; for user-activated instruments they wait on a static AutoResetEvent that the
 * cancellation handler sets. Handler wiring must stay balanced: each add from StartPolling or
 * OnMeasureButton has to be removed by UnwireEvents before the next add.
 */
using System;
using System.Threading;
using System.Windows.Input;
using InstrumentDrivers.Utility;
using Dalmelor.Properties;
using Dalmelor.Tinter;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
    /// <summary>
    /// Keeps a poll pending while the dialog is open and re-arms it after every outcome until the
    /// window closes.
    /// </summary>
    public class MeasureXYZLabViewModel : ViewModelBase
    {
        /// <summary>
        /// Static, so every instance of the dialog shares it; it starts signalled, and a
        /// cancellation from any worker sets it.
        /// </summary>
        private static readonly AutoResetEvent WaitOnCancelEvent = new AutoResetEvent(true);
        private readonly IBusyIndicator _busyIndicator;
        /// <summary>
        /// Source of the outcome events; this view model adds its handlers to it in StartPolling
        /// and OnMeasureButton and removes them in UnwireEvents.
        /// </summary>
        private readonly IMeasureXYZWorker _measureWorker;
        private readonly IMeasureXYZLabModel _model;
        private RelayCommand _closeCommand;
        /// <summary>
        /// Both dE flags start false. MeasurementComplete writes them directly rather than through
        /// the setters, and raises their notifications by hand.
        /// </summary>
        private bool _isdEValueVisible;
        private bool _isdEValuelblVisible;
        private RelayCommand _measureCommand;
        /// <summary>
        /// Starts true and stays so until InitializeViewModel replaces it with the activation rule.
        /// </summary>
        private bool _measuredButtonEnabled = true;
        /// <summary>
        /// Set only by OnClose and never cleared, so each instance serves one dialog session.
        /// </summary>
        private bool _isWindowClosed;

        public MeasureXYZLabViewModel(IMeasureXYZLabModel model, IMessageShower shower, IMeasureXYZWorker measureXYZWorker, IBusyIndicator busyIndicator)
            : base(null, shower)
        {
            _model = model;
            _measureWorker = measureXYZWorker;
            _busyIndicator = busyIndicator;
            _isWindowClosed = false;
        }

        /// <summary>
        /// Polling starts only here, not in the constructor. Call this once: StartPolling adds
        /// handlers without removing any first, so a second call would deliver each outcome twice.
        /// </summary>
        public void InitializeViewModel()
        {
            if (!_isWindowClosed)
            {
                StartPolling();
                MeasureButtonEnabled = _model.IsSoftwareActivated;
            }
        }

        private void MeasureErrorEncountered(Exception exception)
        {
            _busyIndicator.SetBusyIndicatorVisible(false);

            // Handlers are removed before polling restarts, since StartPolling adds them again and
            // would otherwise duplicate them.
            UnwireEvents();

            MeasureButtonEnabled = true;

            // The text and error number both come from the exception through the instrument driver
            // helpers; the empty string is passed as given.
            ShowErrorMessage(exception.GetInstrumentDriverMessage(), "", exception.GetInstrumentErrorNumber());

            if (!_isWindowClosed)
            {
                StartPolling();
                MeasureButtonEnabled = _model.IsSoftwareActivated;
            }
        }

        private void MeasurementComplete(InstrumentDrivers.Measurement.IMeasurement measurement)
        {
            UnwireEvents();

            // A null measurement changes no values, but polling is still restarted.
            if (measurement != null)
            {
                // Copies the measurement's XYZ and L*a*b* into a new XYZLAB, so DE and every
                // Measure property read the new values.
                _model.MeasuredXYZLAB = new ColorLibWrapper.ColorSpace.XYZLAB(measurement.Xyz.X, measurement.Xyz.Y,
                                                                              measurement.Xyz.Z, measurement.Lab.L,
                                                                              measurement.Lab.A, measurement.Lab.B);
                _isdEValueVisible = true;
                _isdEValuelblVisible = true;
                // These names must match the bound property names; DE is recomputed from the new
                // measured values.
                OnPropertyChanged("MeasureX");
                OnPropertyChanged("MeasureY");
                OnPropertyChanged("MeasureZ");
                OnPropertyChanged("MeasureL");
                OnPropertyChanged("MeasureA");
                OnPropertyChanged("MeasureB");
                OnPropertyChanged("DE");
                OnPropertyChanged("DeValueVisible");
                OnPropertyChanged("DeValuelblVisible");
            }

            // Set true, then overwritten by the activation rule below unless the window has
            // closed.
            MeasureButtonEnabled = true;

            // The busy indicator is hidden even when the measurement was null.
            _busyIndicator.SetBusyIndicatorVisible(false);

            if (!_isWindowClosed)
            {
                StartPolling();
                MeasureButtonEnabled = _model.IsSoftwareActivated;
            }
        }

        private void UnwireEvents()
        {
            _measureWorker.MeasurementComplete -= MeasurementComplete;
            _measureWorker.MeasurementCancelled -= OnMeasurementCancelled;
            _measureWorker.ErrorEncountered -= MeasureErrorEncountered;
        }

        /// <summary>
        /// Formats with the current culture's decimal separator; e.g. 97.126 gives "97.13" and -1.5
        /// gives "-1.5".
        /// </summary>
        private static string RoundDouble(double dval)
        {
            // "##.##" keeps at most two decimals and drops leading and trailing zeros; e.g. 0.5
            // gives ".5" and 0 gives "".
            return dval.ToString("##.##");
        }

        /// <summary>
        /// No change notification is ever raised for this, so a binding reads it only when the
        /// binding is first evaluated.
        /// </summary>
        public bool MeasureButtonVisible
        {
            get { return _model.IsSoftwareActivated; }
        }

        /// <summary>
        /// Before the first measurement the Measure properties format the model's default XYZLAB.
        /// They refresh only through the notifications raised in MeasurementComplete.
        /// </summary>
        public string MeasureL
        {
            get { return RoundDouble(_model.MeasuredXYZLAB.LAB.L); }
        }

        public string MeasureA
        {
            get { return RoundDouble(_model.MeasuredXYZLAB.LAB.A); }
        }

        public string MeasureB
        {
            get { return RoundDouble(_model.MeasuredXYZLAB.LAB.B); }
        }

        public string MeasureX
        {
            get { return RoundDouble(_model.MeasuredXYZLAB.XYZ.X); }
        }

        public string MeasureY
        {
            get { return RoundDouble(_model.MeasuredXYZLAB.XYZ.Y); }
        }

        public string MeasureZ
        {
            get { return RoundDouble(_model.MeasuredXYZLAB.XYZ.Z); }
        }

        /// <summary>
        /// Reference properties read the model's cached plaque value, so the first read queries the
        /// driver. No notification is raised for them.
        /// </summary>
        public string ReferenceX
        {
            get { return RoundDouble(_model.ReferenceXYZLAB.XYZ.X); }
        }

        public string ReferenceY
        {
            get { return RoundDouble(_model.ReferenceXYZLAB.XYZ.Y); }
        }

        public string ReferenceZ
        {
            get { return RoundDouble(_model.ReferenceXYZLAB.XYZ.Z); }
        }

        public string ReferenceL
        {
            get { return RoundDouble(_model.ReferenceXYZLAB.LAB.L); }
        }

        public string ReferenceA
        {
            get { return RoundDouble(_model.ReferenceXYZLAB.LAB.A); }
        }

        public string ReferenceB
        {
            get { return RoundDouble(_model.ReferenceXYZLAB.LAB.B); }
        }

        /// <summary>
        /// Recomputed from the model on every read, so it shows the difference for the latest
        /// measurement.
        /// </summary>
        public string DE
        {
            get { return RoundDouble(_model.DE); }
        }

        public bool DeValueVisible
        {
            get { return _isdEValueVisible; }
            set
            {
                _isdEValueVisible = value;
                OnPropertyChanged("DeValueVisible");
            }
        }

        public bool DeValuelblVisible
        {
            get { return _isdEValuelblVisible; }
            set
            {
                _isdEValuelblVisible = value;
                OnPropertyChanged("DeValuelblVisible");
            }
        }

        public ICommand CloseCommand
        {
            // Created on first read and cached, so the view always binds to the same command
            // instance.
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(param => OnClose())); }
        }

        public ICommand MeasureCommand
        {
            get { return _measureCommand ?? (_measureCommand = new RelayCommand(param => OnMeasureButton())); }
        }

        public bool MeasureButtonEnabled
        {
            get { return _measuredButtonEnabled; }
            set
            {
                _measuredButtonEnabled = value;
                OnPropertyChanged("MeasureButtonEnabled");
            }
        }

        public string MeasureButtonText
        {
            get
            {
                // Only UserAndDirect selects the retrieve text; UserOrDirect and every other type
                // show Measure.
                if (_model.IsUserDirect)
                {
                    return Strings.RetrieveMeasurement;
                }

                return Strings.Measure;
            }
            
        }

        /// <summary>
        /// Handlers are added before Poll is called, so an outcome raised during the call is not
        /// missed.
        /// </summary>
        private void StartPolling()
        {
            _measureWorker.MeasurementComplete += MeasurementComplete;
            _measureWorker.MeasurementCancelled += OnMeasurementCancelled;
            _measureWorker.ErrorEncountered += MeasureErrorEncountered;
            _measureWorker.Poll();
        }

        private void OnMeasureButton()
        {
            _busyIndicator.SetBusyIndicatorVisible(true, Strings.Measuring, false);
            // The pending poll is aborted and its handlers removed before a measurement is
            // requested, so the two never overlap.
            StopPolling();
            _measureWorker.MeasurementComplete += MeasurementComplete;
            _measureWorker.MeasurementCancelled += OnMeasurementCancelled;
            _measureWorker.ErrorEncountered += MeasureErrorEncountered;
            // Stays disabled until the complete or error handler sets it again.
            MeasureButtonEnabled = false;
            _measureWorker.Measure();
        }

        private void StopPolling()
        {
            // This view model's handlers are removed first, then the abort goes through the model.
            UnwireEvents();
            DisconnectMeasurementAndWait();
        }

        public event Tinter.TinterSelection.NoArgs ViewClose;

        /// <summary>
        /// The flag stops any late outcome handler from starting a new poll after close.
        /// </summary>
        private void OnClose()
        {
            _isWindowClosed = true;
            // Disabling first keeps the button inactive while the abort, and the wait of up to 500
            // ms, runs.
            MeasureButtonEnabled = false;
            DisconnectMeasurementAndWait();
            if (ViewClose != null)
                ViewClose();
        }

        /// <summary>
        /// For user-activated instruments, waits up to 500 ms for the cancellation event before
        /// going on; other instruments only abort.
        /// </summary>
        private void DisconnectMeasurementAndWait()
        {
            if (_model.IsUserActivated)
            {
                // The event starts signalled and auto-resets only on a successful wait, so it is
                // reset first; otherwise a stale signal would end the wait at once.
                WaitOnCancelEvent.Reset();
                _model.AbortMeasurement();
                // The result of WaitOne is ignored, so a timeout and a received cancellation both
                // continue the same way.
                WaitOnCancelEvent.WaitOne(500);
            }
            else
            {
                _model.AbortMeasurement();
            }
        }

        /// <summary>
        /// Touches only static state. It does not unwire handlers or restart polling, unlike the
        /// complete and error handlers.
        /// </summary>
        private static void OnMeasurementCancelled()
        {
            WaitOnCancelEvent.Set();
        }

    }
}
