/*
 * Adapts an RM61 spot instrument, reached through an injected XDS4 driver object, to the
 * IWombatDriver contract. Most device operations open the link with ConnectAndVerify, set the
 * reading mode option to pressure, run the device command, report the outcome through events
 * rather than return values, and disconnect again. Connection discovery tries each connection
 * method the device advertises and stores the first one that works in the settings, which
 * CreateLastKnownConnectionFor later reuses. Device failures become exceptions through
 * CreateAndLogException, which also records them in LastInstrumentError. Per-operation
 * cancellation flags, set by the Cancel methods and read by the polling loops, end waits early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Cfs57;
using InstrumentDrivers.Measurement;
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using Color = System.Drawing.Color;

// This module provides the IWombatDriver interface for the 
// RM61

namespace InstrumentDrivers.RM61
{    
    /// <summary>
    /// Serves both as the supported-driver catalogue and as the spot driver itself, so
    /// GetSpotMeasurementDriver hands back this same instance and all state below is shared by both
    /// roles.
    /// </summary>
    internal class RM61Driver : IWombatDriver, ISupportedDriver  
    {
        /// <summary>
        /// Every instrument call goes through this handle; its Connect and Disconnect bracket each
        /// public operation, so the link is normally closed between calls.
        /// </summary>
        readonly IXDS4Driver _rm61XDS4;
        readonly IColorLib _colorLib;
        readonly ISleep _sleep;
        readonly IInstrumentDriverSettings _settings;

        /// <summary>
        /// Twenty-one wavelength strings, queried one at a time by GetCalibrationPlaqueValues and
        /// returned by GetCalibrationWavelengths as this same array instance, so the plaque values
        /// come back in this order and any caller that writes into the returned array changes it
        /// for later calls.
        /// </summary>
        private readonly string[] _calibrationWavelengths = new[] { "390", "400", "410", "420", "430", "440", "450", "460",
            "480", "500", "520", "540", "560", "580", "600", "620", "640", "660", "680", "700", "710" };

        /// <summary>
        /// Records that a working connection method was found, not that the link is open; both
        /// Create methods set it to true and then disconnect straight away.
        /// </summary>
        private bool _isConnectionCreated;
        /// <summary>
        /// Set by the Cancel methods and read by the polling loops; each Poll or Perform call
        /// resets its own flag to false before it starts.
        /// </summary>
        private bool _isCalCancelled;
        private bool _isMeasCancelled;

        private const string ConnectionMethodSetting = "Connection_Method";
        private const string ReadingModeOption = "Reading_Mode";
        private const string ReadingModeSettingPressure = "Pressure";
        /// <summary>
        /// Millisecond delays passed to ISleep.SleepMS between device status checks in the two
        /// polling loops.
        /// </summary>
        private const int MeasurementPollingInterval = 250;
        private const int CalibrationPollingInterval = 250;
        private const string GetVersionInfoCommand = "version get";
        private const string GetCalPlaqueSerialCommand = "12XD";
        private const string GetCalPlaqueValuePerWlCommand = "0{0}LW";
        /// <summary>
        /// D65 illuminant with the 2 degree observer is used for both measurement and plaque
        /// conversions, so the XYZ and Lab values from each path are computed under the same
        /// conditions.
        /// </summary>
        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D65_2;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(RM61Driver));
        /// <summary>
        /// Static, so IsDataReady calls are serialized across every RM61Driver instance in the
        /// process, not just within one driver.
        /// </summary>
        private static readonly object PollingLock = new object();

        /// <summary>
        /// Production constructor that wires in the real device, color library and sleep
        /// implementations; the other constructor accepts substitutes.
        /// </summary>
        internal RM61Driver(IInstrumentDriverSettings settings) :
            this(new RM61XDS4Driver(),
                 new ColorLib(),
                 new ThreadSleep(), settings)
        {
        }

        
        /// <summary>
        /// Initializes a new instance of the <see cref="RM61Driver" /> class.
        /// </summary>
        internal RM61Driver(IXDS4Driver rm61, IColorLib colorLib, ISleep sleep, IInstrumentDriverSettings settings)
        {
            _rm61XDS4 = rm61;
            _colorLib = colorLib;
            _sleep = sleep;
            _settings = settings;
            LastInstrumentError = null;
            _isConnectionCreated = false;
            _isCalCancelled = false;
            _isMeasCancelled = false;
        }

        #region IInstrumentDriver Members

        #region General Methods

        /// <summary>
        /// Written only by CreateAndLogException and never cleared, so after a successful call it
        /// can still hold the error from an earlier one.
        /// </summary>
        public Exception LastInstrumentError { get; private set; }

        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType> { InstrumentType.RM61 };
        }

        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType>();
        }

        public IWombatDriver GetSpotMeasurementDriver()
        {
            return this;
        }

        public IWombatPortableDriver GetPortableDriver()
        {
            throw new NotSupportedException("This driver does not support Portable devices");
        }

        public bool IsConnectionCreated()
        {
            return _isConnectionCreated;
        }

        /// <summary>
        /// Validates the instrument type, probes the connection methods through Connect, marks the
        /// connection as created and closes the link; later operations reopen it through
        /// ConnectAndVerify using the option that probing left set.
        /// </summary>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (InstrumentType.RM61 != instrumentType)
            {
                var msg = string.Format("Attempted to create a connection for an instrument [{0}] not supported by the RM61 Driver", instrumentType);
                Log.Error(msg);
                throw new ApplicationException(msg);
            }

            // Connect returns true at once if the link is already open, so without this disconnect
            // an existing link would skip probing and the stored connection method would not be
            // refreshed.
            _rm61XDS4.Disconnect(); // Getting rid of existing connections

            if (!Connect(_rm61XDS4))
            {
                var msg = string.Format("Failed to connect using RM61 driver with driver error [{0}] and error code [{1}]",
                                            _rm61XDS4.GetLastErrorString(), _rm61XDS4.GetLastErrorCode());
                Log.Error(msg);
                // Clears _isConnectionCreated as well as closing the link, so IsConnectionCreated
                // reports false after a failed probe.
                DestroyConnection();
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            _isConnectionCreated = true;
            Disconnect();
        }

        private void Disconnect()
        {            
            _rm61XDS4.Disconnect();            
        }

        /// <summary>
        /// Connects with whatever connection method option is currently set on the device driver
        /// and throws with the hex error code when that fails.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (!_rm61XDS4.Connect())
            {
                throw CreateAndLogException(_rm61XDS4.GetLastErrorString(), GetErrorCodeHex(), "Connect");
            }
        }

        /// <summary>
        /// Reuses the method saved in settings by an earlier successful probe instead of probing
        /// again; an empty setting means no probe has succeeded and the call fails.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            if (StringUtils.IsEmpty(_settings.ConnectionMethodRM61) || StringUtils.IsEmpty(_settings.ConnectionMethodRM61))
            {
                Log.Error(string.Format("User attempted to recreate a known connection for a device [{0}] that they had no connection settings for", instrumentType));
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            Log.Info(string.Format("Attempting to connect using serial port '{0}'", _settings.ConnectionMethodRM61));
            // Unlike the private SetOption helpers, the result of this call is not checked, so
            // only the following Connect decides success.
            _rm61XDS4.SetOption(ConnectionMethodSetting, _settings.ConnectionMethodRM61);
            if (!_rm61XDS4.Connect())
            {
                Log.Error(string.Format("Failed to recreate spot device connection with driver error [{0}] and error code [{1}] using serial port [{2}]",
                                        _rm61XDS4.GetLastErrorString(), _rm61XDS4.GetLastErrorCode(), _settings.ConnectionMethodRM61));
                _isConnectionCreated = false;
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }
            _isConnectionCreated = true;
            Disconnect();
        }
         
        public bool IsConnected()
        {
            return _rm61XDS4.IsConnected();
        }

        /// <summary>
        /// Closes the link only when a device handle exists and always resets the created flag.
        /// </summary>
        public void DestroyConnection()
        {
            if (_rm61XDS4 != null)
            {
                Disconnect();
            }

            _isConnectionCreated = false;
        }

        #endregion // General Methods

        #region Diagnostics Methods

        public List<IDiagnosticResult> RunDiagnostics()
        {
            return new List<IDiagnosticResult>();
        }

        public bool IsDiagnosticsSupported()
        {
            return false;
        }

        public InstrumentOdometers GetOdometers()
        {
            throw new NotSupportedException("Odometers are not supported for RM61 Driver devices");
        }

        public bool IsOdometerSupported()
        {
            return false;
        }

        #endregion // Diagnostics Methods

        #region Calibration Methods

        public void ConnectForCalibration()
        {
            ConnectAndVerify();
        }

        public void DisconnectCalibration()
        {
            Disconnect();
        }

        /// <summary>
        /// The flag is set before the connection check so a running poll loop stops even when no
        /// abort can be sent to the device.
        /// </summary>
        public void CancelCurrentCalibration()
        {
            _isCalCancelled = true;

            if (!_rm61XDS4.IsConnected())
            {
                return;
            }

            _rm61XDS4.AbortCalibration();
        }

        /// <summary>
        /// Runs a calibration step and then polls the device until progress leaves 1; a final
        /// progress of 0 raises CalibrateSuccess and any other value raises CalibrateException. The
        /// finally block disconnects on every path, including the early return for an unsupported
        /// type that never connected.
        /// </summary>
        public void PollForCalibration(ECalibrationType calibrationType)
        {
            _isCalCancelled = false;

            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    CalibrateException?.Invoke(calibrationType,
                                       new ApplicationException(string.Format("Calibration type [{0}] not supported",
                                                                          calibrationType)));
                    return;
                }

                ConnectForCalibration();

                SetReadingModePressure();

                _rm61XDS4.CalibrateStep(calibrationType.ToString());

                int calProgress = _rm61XDS4.GetCalProgress();
                // GetCalProgress is treated as 1 while the step runs; for example, readings of 1,
                // 1 and then 0 give two 250 ms sleeps followed by the success path.
                while (!_isCalCancelled && calProgress == 1)
                {
                    _sleep.SleepMS(CalibrationPollingInterval);
                    calProgress = _rm61XDS4.GetCalProgress();
                }

                // A cancelled calibration returns without raising any event; only the finally
                // block runs.
                if (_isCalCancelled)
                {
                    return;
                }

                if (calProgress != 0)
                {
                    // The returned exception is discarded here; the call is used to log the
                    // failure and fill LastInstrumentError, which is what the handler receives.
                    CreateAndLogException(_rm61XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate " + calibrationType);
                    CalibrateException?.Invoke(calibrationType, LastInstrumentError);
                    return;
                }

                CalibrateSuccess?.Invoke(calibrationType);
            }
            catch (Exception e)
            {
                CalibrateException?.Invoke(calibrationType, e);
            }
            finally
            {
                DisconnectCalibration();
            }
        }

        private void SetReadingModePressure()
        {
            SetOption(ReadingModeOption, ReadingModeSettingPressure);
        }

        /// <summary>
        /// This overload works on the driver passed in and is used while probing connection
        /// methods; the overload below always targets _rm61XDS4. Both throw on failure, using the
        /// error code from _rm61XDS4.
        /// </summary>
        private void SetOption(IXDS4Driver driver, string setting, string option)
        {
            if (!driver.SetOption(setting, option))
            {
                throw CreateAndLogException(driver.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
            }
        }

        private void SetOption(string setting, string option)
        {
            if (!_rm61XDS4.SetOption(setting, option))
            {
                throw CreateAndLogException(_rm61XDS4.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
            }
        }

        /// <summary>
        /// Single-shot calibration with no progress polling: the boolean from CalibrateStep decides
        /// the outcome. The link is closed before either event is raised, so event handlers always
        /// see the device disconnected.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            _isCalCancelled = false;

            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    CalibrateException?.Invoke(calibrationType,
                                        new ApplicationException(string.Format("Calibration type [{0}] not supported",
                                                                            calibrationType)));
                    return;
                }
                
                ConnectForCalibration();

                SetReadingModePressure();

                if (!_rm61XDS4.CalibrateStep(calibrationType.ToString()))
                {
                    CreateAndLogException(_rm61XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
                    
                    DisconnectCalibration();

                    CalibrateException?.Invoke(calibrationType, LastInstrumentError);
                    return;
                }

                DisconnectCalibration();

                CalibrateSuccess?.Invoke(calibrationType);
            }
            catch (Exception e)
            {
                DisconnectCalibration();
                
                CalibrateException?.Invoke(calibrationType, e);
            }
        }

        /// <summary>
        /// Returns true without probing if already connected. Otherwise it splits the device's
        /// connection-method options on ';' and tries each in order, saving the first that connects
        /// into settings; for example, options "COM1;COM3" where only COM3 answers leave "COM3"
        /// stored. A rejected option makes SetOption throw, which ends probing before the remaining
        /// options are tried.
        /// </summary>
        private bool Connect(IXDS4Driver driver)
        {
            if (driver.IsConnected()) return true;

            string[] options = driver.GetSettingOptions(ConnectionMethodSetting).Split(new char[] { ';' });

        foreach (var option in options)
        {
            //Attempting to connect using serial port(COM)...
            SetOption(driver, ConnectionMethodSetting, option);

            var swConnectMatrix = Stopwatch.StartNew();
            bool result = driver.Connect();
            swConnectMatrix.Stop();

            if (result)
            {
                _settings.ConnectionMethodRM61 = option;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Matches the enum name exactly and case-sensitively against the ';'-separated step list
    /// reported by the device; a type whose name is missing from that list is unsupported.
    /// </summary>
    public bool IsCalibrationSupported(ECalibrationType calibrationType)
    {
        string[] calSteps = _rm61XDS4.GetCalSteps().Split(new char[] { ';' });
        return calSteps.Any(calStep => calibrationType.ToString() == calStep);
    }

    /// <summary>
    /// Opens the link, queries the status and closes the link in finally; callers that already hold
    /// a connection use IsCalibrationRequiredAlreadyConnected instead to avoid reconnecting.
    /// </summary>
    public bool IsCalibrationRequired()
    {
        ConnectForCalibration();
        try
        {
            return IsCalibrationRequiredAlreadyConnected();
        }
        finally
        {
            DisconnectCalibration();
        }
    }

    public bool IsCalibrationRequiredAlreadyConnected()
    {
        // Any non-zero calibration status counts as calibration required.
        return _rm61XDS4.GetCalStatus() != 0;
    }

    public EInstrumentActivationType GetCalibrationActivationType()
    {
        return EInstrumentActivationType.User;
    }

    public event CalibrationComplete CalibrateSuccess;
    public event CalibrationComplete CalibrateFail;
        public event CalibrationError CalibrateException;

        #endregion // Calibration Methods

        #region Verify Calibration Methods

        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify Calibration is not supported for RM61 Driver devices");
        }

        public event VerifyComplete VerifyComplete;

        #endregion // VerifyCalibration Methods

        #region Measurement Methods

        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.User;
        }

        public void ConnectForMeasurement()
        {
            ConnectAndVerify();
        }

        public void DisconnectMeasurement()
        {
            Disconnect();
        }

        public void CancelCurrentMeasurement()
        {
            _isMeasCancelled = true;
        }

        /// <summary>
        /// Does not connect or disconnect by itself, so the caller must open the link first, for
        /// example with ConnectForMeasurement. It triggers one measurement and reports the result
        /// or the error through the measurement events.
        /// </summary>
        public void PerformMeasurement()
        {
            _isMeasCancelled = false;

            try
            {
                SetReadingModePressure();
                if (!_rm61XDS4.Measure())
                {
                    MeasurementError?.Invoke(CreateAndLogException(_rm61XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                    return;
                }                

                MeasurementSuccess?.Invoke(GetMeasurementResult());
            }
            catch (Exception e)
            {
                MeasurementError?.Invoke(e);
            }
        }

        /// <summary>
        /// Discards any reading that was already ready, then waits for a new one, checking every
        /// 250 ms until data is ready or the measurement is cancelled. Cancellation raises
        /// MeasurementCancelled, and a non-zero device error code raises MeasurementError instead
        /// of building a result.
        /// </summary>
        public void PollForMeasurement()
        {
            // Runs before the cancel flag is reset, so a reading taken before polling started is
            // not reported as this poll's result.
            ClearBufferedMeasurement();

            _isMeasCancelled = false;

            try
            {
                SetReadingModePressure();
                
                while (!_isMeasCancelled && !IsMeasurementDataReady())
                {
                    _sleep.SleepMS(MeasurementPollingInterval);
                }

                if (_isMeasCancelled)
                {
                    MeasurementCancelled?.Invoke();
                    return;
                }
                // Data becoming ready does not on its own mean success; a non-zero last error code
                // turns the ready data into an error report.
                if (_rm61XDS4.GetLastErrorCode() != 0)
                {
                    MeasurementError?.Invoke(CreateAndLogException(_rm61XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                    return;
                }

                MeasurementSuccess?.Invoke(GetMeasurementResult());
            }
            catch (Exception e)
            {
                MeasurementError?.Invoke(e);
            }
        }

        /// <summary>
        /// Wraps device commands so an empty or missing response becomes a logged exception;
        /// callers can therefore rely on a non-empty string.
        /// </summary>
        private string Execute(string cmd)
        {
            string result = _rm61XDS4.Execute(cmd);
            if (StringUtils.IsEmpty(result))
            {
                throw CreateAndLogException(_rm61XDS4.GetLastErrorString(), GetErrorCodeHex(), "Execute : " + cmd);    
            }

            return result;
        }

        /// <summary>
        /// Issues one GetSpectralData read, only when data is flagged ready, and discards the value
        /// before polling begins.
        /// </summary>
        private void ClearBufferedMeasurement()
        {
            if (IsMeasurementDataReady())
            {
                _rm61XDS4.GetSpectralData(0, 0);
            }
        }

        /// <summary>
        /// The lock is shared by all instances through the static PollingLock field.
        /// </summary>
        private bool IsMeasurementDataReady()
        {
            lock (PollingLock)
            {
                return _rm61XDS4.IsDataReady();
            }            
        }

        /// <summary>
        /// Builds one curve per spectral set, with SPIN sets mapped to included and SPEX sets to
        /// excluded geometry; sets with other names are skipped. Color values come from the first
        /// kept curve in set order, so if SPEX is reported before SPIN the excluded curve is used.
        /// The serial, version and plaque queries that follow go through the device, and an empty
        /// Execute response makes the whole measurement fail.
        /// </summary>
        private IMeasurement GetMeasurementResult()
        {
            int wl_count = _rm61XDS4.GetWavelengthCount();
            int specSet_count = _rm61XDS4.GetSpectralSetCount();

            List<ISpectralCurve> mode_curves_ = new List<ISpectralCurve>();
            for (int sp_set = 0; sp_set < specSet_count; sp_set++)
            {
                List <ISpectralValue> values = new List<ISpectralValue>();
                
                for (int wl = 0; wl < wl_count; ++wl)
                {
                    values.Add(new SpectralValue(_rm61XDS4.GetWavelengthValue(wl), _rm61XDS4.GetSpectralData(sp_set, wl)));
                }

                if (_rm61XDS4.GetSpectralSetName(sp_set) == "SPIN")
                {
                    mode_curves_.Add(new SpectralCurve(SpectralGeometry.Included, values));
                }
                else if (_rm61XDS4.GetSpectralSetName(sp_set) == "SPEX")
                {
                    mode_curves_.Add(new SpectralCurve(SpectralGeometry.Excluded, values));
                }
            }

            // Also covers a spectral set count of zero, because then no curve is added.
            if (mode_curves_.Count <= 0)
            {
                throw new Exception("No spectral data was found.");
            }

            // Reflectance goes to XYZ and XYZ goes to Lab under the same illuminant and observer,
            // while RGB is derived from the same XYZ without one.
            XYZ xyz = _colorLib.ReflToXYZ(mode_curves_[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            Lab lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            Color rgb = _colorLib.XYZtoRGB(xyz);

            return new InstrumentMeasurement(mode_curves_,
                                             DateTime.Now,
                                             null,
                                             0f,
                                             lab, xyz,
                                             InstrumentType.RM61.ToString(),
                                             GetSerialNumber(),
                                             GetCalPlaqueSerialNumber(),
                                             GetBootVersion(),
                                             GetFirmwareVersion(),
                                             CalibrationPlaqueIlluminantObserver,
                                             rgb,
                                             false,
                                             null,
                                             null);
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for Ci5xDriver devices");
        }

        //Event for Measurement
        public event MeasurementSuccess MeasurementSuccess;
        public event MeasurementError MeasurementError;
        public event Action MeasurementCancelled;
        #endregion // Measurement Methods

        #region Instrument Information Methods

        public void ConnectForInstrumentInformation()
        {
            ConnectAndVerify();
        }

        public void DisconnectInstrumentInformation()
        {
            Disconnect();
        }

        public string GetSerialNumber()
        {
            return _rm61XDS4.GetSerialNum();
        }

        /// <summary>
        /// Sends the version command, splits the reply on single spaces and returns the third
        /// token; a reply with fewer than three tokens throws IndexOutOfRangeException.
        /// </summary>
        public string GetBootVersion()
        {
            return Execute(GetVersionInfoCommand).Split(new[] { ' ' })[2];
        }

        public string GetFirmwareVersion()
        {
            return Execute(GetVersionInfoCommand).Split(new[] { ' ' })[2];
        }

        /// <summary>
        /// Uses the second space-separated token of the same version reply, so it depends on the
        /// same reply layout as the version methods.
        /// </summary>
        public string GetModelNumber()
        {
            string query_resp = Execute(GetVersionInfoCommand).Split(new[] { ' ' })[1];
            return query_resp; 
        }

        /// <summary>
        /// Returns the raw command response without trimming, unlike the per-wavelength plaque
        /// values, which are cut at the carriage return.
        /// </summary>
        public string GetCalPlaqueSerialNumber()
        {
            return Execute(GetCalPlaqueSerialCommand);
        }

        /// <summary>
        /// Opens its own connection, sends one formatted query per calibration wavelength, cuts
        /// each reply at the carriage return and parses it as a double, giving an array parallel to
        /// _calibrationWavelengths. The finally block closes the link even when a query throws.
        /// </summary>
        public double[] GetCalibrationPlaqueValues()
        {
            ConnectForInstrumentInformation();
            try
            {
                List<double> plaqueValues = new List<double>();
                foreach (var wl in _calibrationWavelengths)
                {
                    string temp = Execute(string.Format(GetCalPlaqueValuePerWlCommand, wl));
                    if (string.IsNullOrEmpty(temp))
                    {
                        CreateAndLogException(_rm61XDS4.GetLastErrorString(), GetErrorCodeHex(), "Get Calibration Plaque Value for " + wl + " ");
                    }
                    plaqueValues.Add(temp.TrimAtCR().ToDouble());
                }
                return plaqueValues.ToArray();
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            // Opens and closes its own connection through GetCalibrationPlaqueValues, expands the
            // per-wavelength values to 31 points and converts them with the same illuminant and
            // observer as measurements.
            var spectralValues = CalibrationPlaqueValuesParser.SynthesizeCalPlaqueValuesTo31Point(GetCalibrationPlaqueValues());
            var xyz = _colorLib.ReflToXYZ(spectralValues, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);

            return new XYZLAB(xyz, lab);
        }

        public string[] GetCalibrationWavelengths()
        {
            return _calibrationWavelengths;
        }

        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for RM61Driver devices");
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for RM61Driver devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for RM61Driver devices");
        }

        public bool IsInstrumentInNormalPosition()
        {
            return true;
        }

        #endregion // Instrument Status Methods

        public void EnableBackgroundLights()
        {
        }

        public void DisableBackgroundLights()
        {
        }

        public bool IsPerformMeasurementWithTextureVerifySupported()
        {
            return false;
        }

        public bool IsGlossSuppliedWithMeasurement()
        {
            return true;
        }

        public bool IsLivePreviewSupported()
        {
            return false;
        }

        public bool IsDominantColorExtractionSupported()
        {
            return false;
        }

        public bool IsDASTDiagnosticsSupported()
        {
            return false;
        }

        #endregion // IInstrumentDriver Methods

        #region Private methods

        /// <summary>
        /// Logs the command, status code and message, then stores the exception in
        /// LastInstrumentError and returns it, so callers can throw it, pass it to an event or rely
        /// only on the stored value. The hex status code travels as the inner exception's message.
        /// </summary>
        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            Log.Error(string.Format("Error While Performing Command [{0}]: StatusCode[{1}]  Description[{2}]",
                                    cmd, statusCode, msg));
            LastInstrumentError = new Exception(msg, new Exception(statusCode));
            return LastInstrumentError;
        }

        private string GetErrorCodeHex()
        {
            // Formats the device code in uppercase hex with a prefix; for example, 26 becomes
            // "0x1A".
            return "0x" + _rm61XDS4.GetLastErrorCode().ToString("X");
        }

        #endregion Private methods

        #region Transformation Methods

        /// <summary>
        /// Only this query is passed on to the device; the other transform members below return
        /// fixed values or do nothing.
        /// </summary>
        public bool IsTransformSupported()
        {
            return _rm61XDS4.IsTransformSupported();
        }

        public IEnumerable<string> GetSupportedTransformations()
        {
            return new List<string>();
        }

        public string GetActiveTransform()
        {
            return null;
        }

        public bool SetActiveTransform(string transformName)
        {
            return false;
        }

        public void CacheAndThenTurnOffTransform()
        {
        }

        public void TurnTransformBackOnFromCache()
        {
        }

        #endregion
    }
}
