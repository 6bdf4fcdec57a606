/*
 * Runs an instrument's self-diagnostics on a background worker and turns the returned results into
 * bindable properties for a diagnostics view. The refresh and run commands both call
 * RunDiagnostics, which clears the five pass flags, marks the model busy and starts the injected
 * BackgroundWorker. DoDiagnosticWork then calls the driver manager off the UI thread, and
 * DiagnosticsCompleted maps the result list onto the lamp, measurement and pass/fail properties by
 * diagnostic name. The _diagnosticRun flag is shared between the two worker handlers. An error
 * from the driver is shown through the message shower, and the view is then asked to close through
 * ViewClose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using InstrumentDrivers;
using Dalmelor.Tinter;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using SoldaTix;
using Dalmelor.Properties;

namespace Dalmelor.Housekeeping.Instruments.Diagnostics
{
    /// <summary>
    /// View Model for instrument diagnostics
    /// </summary>
    public class InstrumentDiagnosticsViewModel : ViewModelBase
    {
        /// <summary>
        /// The source of the diagnostic results; only its RunDiagnostics is called, and that call
        /// happens on the worker thread.
        /// </summary>
        private readonly IInstrumentDriverManager _instrumentDriverManager;
        private RelayCommand _closeCommand;
        private RelayCommand _refreshComand;

        /// <summary>
        /// Display strings for the two lamps, formatted by StringUtils from extendedData. They are
        /// not cleared before a new run, so they keep the previous values until a result with the
        /// same name replaces them.
        /// </summary>
        private string _lampLife1;
        private string _lampLife2;
        /// <summary>
        /// A null pass flag means no result has arrived yet for that check.
        /// </summary>
        private bool? _lampLifeResult;
        private string _lampTemp1;
        private string _lampTemp2;
        private bool? _lampTempPass;
        private string _maxLampTemp1;
        private string _maxLampTemp2;
        private bool? _maxLampTmpPass;
        private string _measruementsTaken;

        private bool _cf57GridVisible;
        private bool _ivueVisible;

        private readonly IMessageShower _shower;
        private readonly InstrumentType _currentlySelectedInstrument;
        /// <summary>
        /// The caller supplies this worker, and its handlers are attached in RunDiagnostics, not in
        /// the constructor.
        /// </summary>
        private readonly BackgroundWorker _runDiagnosticsWorker;

        private bool _isBusy;
        private bool? _eepromPassed;
        private bool? _epromPassed;
        private bool? _opticsPassed;
        private bool? _powerSupplyPassed;
        private bool? _ramPassed;
        private RelayCommand _runCF57Command;
        /// <summary>
        /// Set on the worker thread in DoDiagnosticWork and cleared on the UI thread after a
        /// completed update; while it is true, a new run does no driver work.
        /// </summary>
        private bool _diagnosticRun;


        /// <summary>
        /// Constructor for Diagnostics View Model
        /// </summary>
        /// <param name="instrumentDriverManager">Instrument Driver</param>
        /// <param name="shower">IMessageShower instance</param>
        /// <param name="currentlySelectedInstrument"></param>
        /// <param name="rundiagnosticsWorker"></param>
        /// <exception cref="ArgumentException"></exception>
        public InstrumentDiagnosticsViewModel(IInstrumentDriverManager instrumentDriverManager, BackgroundWorker rundiagnosticsWorker, IMessageShower shower, InstrumentType currentlySelectedInstrument)
        {
            _instrumentDriverManager = instrumentDriverManager;
            _runDiagnosticsWorker = rundiagnosticsWorker;
            _shower = shower;
            _currentlySelectedInstrument = currentlySelectedInstrument;
            IsCfs57GridVisible = true;

            // Exactly one of the two visibility flags ends up true: CF57 and CFS57 show the grid,
            // and VS205 shows the other panel.
            IsCfs57GridVisible = (_currentlySelectedInstrument == InstrumentType.CF57 ||
                                  _currentlySelectedInstrument == InstrumentType.CFS57);

            IsIVueVisible = (_currentlySelectedInstrument == InstrumentType.VS205);

            // Any other instrument type would get neither panel, so construction fails instead of
            // leaving an empty view.
            if (!IsIVueVisible && !IsCfs57GridVisible)
            {
                throw new ArgumentException("Can't run diagnostics on this instrument");
            }

        }
        #region Public Methods

        public ICommand CloseCommand
        {
            // Created on first read and cached, so bindings get the same command instance every
            // time.
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(param => OnClose())); }
        }

        public ICommand RefreshCommand
        {
            get { return _refreshComand ?? (_refreshComand = new RelayCommand(param => RunDiagnostics())); }
        }

        public ICommand RunCF57Comand
        {
            // Behaves like RefreshCommand; both start a diagnostics run.
            get { return _runCF57Command ?? (_runCF57Command = new RelayCommand(param => RunDiagnostics())); }
        }

        /// <summary>
        /// True from the start of a run until DiagnosticsCompleted runs, whether the run succeeded
        /// or failed.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public bool IsCfs57GridVisible 
        {
            get { return _cf57GridVisible;}
            set
            {
                _cf57GridVisible = value;
                OnPropertyChanged("IsCfs57GridVisible");
            }
        }

        public bool IsIVueVisible
        {
            get { return _ivueVisible; }
            set
            {
                _ivueVisible = value;
                OnPropertyChanged("IsIVueVisible");
            }
        }

        /// <summary>
        /// Filled from NUMBER_OF_MEASUREMENTS, which has no matching pass flag.
        /// </summary>
        public String MeasurementsTaken
        {
            get { return _measruementsTaken; }
            set
            {
                _measruementsTaken = value;
                OnPropertyChanged("MeasurementsTaken");
            }
        }


        #region Lamp Stuff
        public String LampLife1
        {
            get { return _lampLife1; }
            set
            {
                _lampLife1 = value;
                OnPropertyChanged("LampLife1");
            }
        }

        public string LampLife2
        {
            get { return _lampLife2; }
            set
            {
                _lampLife2 = value;
                OnPropertyChanged("LampLife2");
            }
        }

        public bool? LampLifeResult
        {
            get { return _lampLifeResult; }
            set
            {
                _lampLifeResult = value;
                OnPropertyChanged("LampLifeResult");
            }
        }

        public String LampTemp1
        {
            get { return _lampTemp1; }
            set
            {
                _lampTemp1 = value;
                OnPropertyChanged("LampTemp1");
            }
        }

        public String LampTemp2
        {
            get { return _lampTemp2; }
            set
            {
                _lampTemp2 = value;
                OnPropertyChanged("LampTemp2");
            }
        }

        public bool? LampTempPass
        {
            get { return _lampTempPass; }
            set
            {
                _lampTempPass = value;
                OnPropertyChanged("LampTempPass");
            }
        }

        public String MaxLampTemp1
        {
            get { return _maxLampTemp1; }
            set
            {
                _maxLampTemp1 = value;
                OnPropertyChanged("MaxLampTemp1");
            }
        }

        public String MaxLampTemp2
        {
            get { return _maxLampTemp2; }
            set
            {
                _maxLampTemp2 = value;
                OnPropertyChanged("MaxLampTemp2");
            }
        }
        
        public bool? MaxLampTmpPass
        {
            get { return _maxLampTmpPass; }
            set
            {
                _maxLampTmpPass = value;
                OnPropertyChanged("MaxLampTmpPass");
            }
        }
        #endregion

        // Event callback for close event
        public event Tinter.TinterSelection.NoArgs ViewClose;

        public void RunDiagnostics()
        {
            // A null flag makes PassFailConverter show an empty cell, so the five test results are
            // blanked while a run is in progress; the lamp and measurement values stay as they
            // were.
            EepromPassed = null;
            EpromPassed = null;
            RamPassed = null;
            PowerSupplyPassed = null;
            OpticsPassed = null;

            IsBusy = true;

            // Any earlier subscription is removed first, so each handler is attached only once
            // however many times Refresh is pressed.
            _runDiagnosticsWorker.RunWorkerCompleted -= DiagnosticsCompleted;
            _runDiagnosticsWorker.DoWork -= DoDiagnosticWork;
            _runDiagnosticsWorker.RunWorkerCompleted += DiagnosticsCompleted;
            _runDiagnosticsWorker.DoWork += DoDiagnosticWork;
            // DoWork runs on a thread-pool thread; RunWorkerAsync throws InvalidOperationException
            // if the worker is still busy with an earlier run.
            _runDiagnosticsWorker.RunWorkerAsync();
        }

        private void DoDiagnosticWork(object sender, DoWorkEventArgs e)
        {
            // The flag is reset only in DiagnosticsCompleted, and only on success.
            if (_diagnosticRun)
            {
                return;
            }
            _diagnosticRun = true;

            // The list returned here becomes e.Result in DiagnosticsCompleted. An exception thrown
            // by the driver is captured by the worker and arrives as e.Error instead.
            e.Result = _instrumentDriverManager.RunDiagnostics();
        }

        private void DiagnosticsCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When the run was started from the UI thread, BackgroundWorker raises this handler
            // back on that thread, so the property changes below reach the bindings directly.
            IsBusy = false;

            // Error must be checked before Result, because reading Result on a failed run throws.
            if (e.Error != null)
            {
                _shower.ShowError(Strings.FailedCreateConnect, e.Error.Message);
                // After a failure the view is closed instead of being left with blank results.
                OnClose();
                return;
            }

            // If DoDiagnosticWork returned early, Result is null; the cast then yields null, and
            // the update below leaves every property unchanged. A Result of any other type throws
            // here.
            var diagnosticResults = (List<IDiagnosticResult>)(e.Result);

            UpdateViewModelFromDiagnostics(diagnosticResults);

            _diagnosticRun = false;
        }

        /// <summary>
        /// This window will always show cancel button as hidden. We bind on a "Visible" property so that it can be 
        /// changed without changing this model and the view (if needed)
        /// </summary>
        public String CancelButtonVisible
        {
            get { return "Hidden"; }
        }


        public bool? EepromPassed
        {
            get { return _eepromPassed; }
            set
            {
                _eepromPassed = value;
                OnPropertyChanged("EepromPassed");
            }
        }

        public bool? EpromPassed
        {
            get { return _epromPassed; }
            set
            {
                _epromPassed = value;
                OnPropertyChanged("EpromPassed");
            }
        }

        public bool? OpticsPassed
        {
            get { return _opticsPassed; }
            set
            {
                _opticsPassed = value;
                OnPropertyChanged("OpticsPassed");
            }
        }

        public bool? PowerSupplyPassed
        {
            get { return _powerSupplyPassed; }
            set
            {
                _powerSupplyPassed = value;
                OnPropertyChanged("PowerSupplyPassed");
            }
        }

        public bool? RamPassed
        {
            get { return _ramPassed; }
            set
            {
                _ramPassed = value;
                OnPropertyChanged("RamPassed");
            }
        }

        /// <summary>
        /// Applies the results in list order, so a name that appears twice keeps the later value.
        /// Each item must be the concrete DiagnosticResult, or the cast throws; names that match no
        /// case are ignored.
        /// </summary>
        private void UpdateViewModelFromDiagnostics(IEnumerable<IDiagnosticResult> results)
        {
            if (results == null)
            {
                return;
            }

            foreach (var iresult in results)
            {
                var r = (DiagnosticResult)iresult;
                switch (r.DiagnosticName)
                {
                    case "MAX_TEMPERATURE":
                        // The lamp checks carry one value per lamp, so exactly two entries are
                        // required. A DiagnosticResultException is thrown out of the completion
                        // handler, and properties set from earlier results in the list stay set.
                        if (r.ResultDto.extendedData.Length != 2)
                        {
                            throw new DiagnosticResultException("Unexpected results", r);
                        }
                        MaxLampTemp1 = StringUtils.FormatAsDegreesCelsius(r.ResultDto.extendedData[0]);
                        MaxLampTemp2 = StringUtils.FormatAsDegreesCelsius(r.ResultDto.extendedData[1]);
                        MaxLampTmpPass = r.ResultDto.testPassed;
                        break;
                    case "NUMBER_OF_MEASUREMENTS":
                        // The measurement count is a single value; for example, a two-element
                        // array throws here instead of using its first entry.
                        if (r.ResultDto.extendedData.Length != 1)
                        {
                            throw new DiagnosticResultException("Unexpected results", r);
                        }
                        MeasurementsTaken = StringUtils.FormatAsIntWithThousands(r.ResultDto.extendedData[0]);
                        break;
                    case "TEMPERATURE_REGULATION_SYSTEM":
                        if (r.ResultDto.extendedData.Length != 2)
                        {
                            throw new DiagnosticResultException("Unexpected results", r);
                        }
                        LampTemp1 = StringUtils.FormatAsDegreesCelsius(r.ResultDto.extendedData[0]);
                        LampTemp2 = StringUtils.FormatAsDegreesCelsius(r.ResultDto.extendedData[1]);
                        LampTempPass = r.ResultDto.testPassed;
                        break;
                    case "LAMP_LIFE":
                        if (r.ResultDto.extendedData.Length != 2)
                        {
                            throw new DiagnosticResultException("Unexpected results", r);
                        }
                        LampLife1 = StringUtils.FormatAsPercent(r.ResultDto.extendedData[0]);
                        LampLife2 = StringUtils.FormatAsPercent(r.ResultDto.extendedData[1]);
                        LampLifeResult = r.ResultDto.testPassed;
                        break;
                    // These five tests report only a pass flag, and their extendedData is not
                    // read.
                    case "EEPROM_TEST":
                        EepromPassed = r.ResultDto.testPassed;
                        break;
                    case "EPROM_TEST":
                        EpromPassed = r.ResultDto.testPassed;
                        break;
                    case "GENERAL_OPTICS_TEST":
                        OpticsPassed = r.ResultDto.testPassed;
                        break;
                    case "POWER_SUPPLY_TEST":
                        PowerSupplyPassed = r.ResultDto.testPassed;
                        break;
                    case "RAM_TEST":
                        RamPassed = r.ResultDto.testPassed;
                        break;
// ReSharper disable once RedundantEmptySwitchSection
                    case "KEYBOARD_TEST":
                        //Intentionally empty
                        break;
                }
            }

        }

        #endregion

        #region Private Methods

        private void OnClose()
        {
            // With no subscriber nothing happens, so OnClose after an error closes the view only
            // if the view has attached a handler.
            if (ViewClose != null)
                ViewClose();
        }
        #endregion
    }
}
