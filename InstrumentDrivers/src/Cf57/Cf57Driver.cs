using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Cfs57;
using InstrumentDrivers.InstrumentDriverService;
using InstrumentDrivers.Measurement;
using System.Diagnostics;
using System.Drawing;
using SoldaTix;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;

namespace InstrumentDrivers.Cf57
{

    /// <summary>
    /// Spot-only driver for the CF57 that wraps an IXDS4Driver and raises events for calibration
    /// and measurement results. Calls other than connection setup expect the caller to open the
    /// connection first and close it afterwards.
    /// </summary>
    internal class Cf57Driver : IWombatDriver, ISupportedDriver
    {
        /// <summary>
        /// The default wiring binds to the native CF57 wrapper and a fresh ColorLib. The second
        /// constructor lets tests inject fakes.
        /// </summary>
        internal Cf57Driver(IInstrumentDriverSettings settings) : this(new Cf57XDS4Driver(), new ColorLib(), settings){}

        internal Cf57Driver(IXDS4Driver cf57, IColorLib colorLib, IInstrumentDriverSettings settings )
        {
            _cf57XDS4 = cf57;
            _colorLib = colorLib;
            _settings = settings;
            LastInstrumentError = null;
            _isConnectionCreated = false;
        }

        private readonly IXDS4Driver _cf57XDS4;
        private readonly IColorLib _colorLib;
        private readonly IInstrumentDriverSettings _settings;

        /// <summary>
        /// Returns the last system exception that was passed up from the driver.
        /// </summary>
        public Exception LastInstrumentError { get; private set; }

        private bool _isConnectionCreated;
        private const string ConnectionMethodSetting = "Connection_Method";
        private const string ReadingModeOption = "Reading_Mode";
        private const string ReadingModeSettingSoftware = "Software";
        private const string GetVersionInfoCommand = "version get";
        private const string GetCalPlaqueSerialCommand = "calplaque get serial";
        private const string GetCalPlaqueSpinValuesCommand = "047B0452i";
        /// <summary>
        /// One illuminant/observer value is used for measurements and for plaque values, so their
        /// XYZ and Lab are directly comparable. Change it in one place only.
        /// </summary>
        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D50_2;
        private static readonly ILog Log = LogManager.GetLogger(typeof(Cf57Driver));
        /// <summary>
        /// Returns a list of Spot Instruments from this driver.
        /// </summary>
        /// <returns>The list of Spot Devices supported by this driver.</returns>
        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType> { InstrumentType.CF57 };
        }

        /// <summary>
        /// Returns a list of Portable Instruments from this driver.
        /// </summary>
        /// <returns>The list of Portable Devices supported by this driver.</returns>
        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType>();
        }

        /// <summary>
        /// Returns the Spot Driver.
        /// </summary>
        /// <returns>The implementation of Spot Driver Interface.</returns>
        public IWombatDriver GetSpotMeasurementDriver()
        {
            return this;
        }

        /// <summary>
        /// Returns the Portable Driver.
        /// </summary>
        /// <returns>The implementation of Portable Driver Interface.</returns>
        public IWombatPortableDriver GetPortableDriver()
        {
            throw new NotSupportedException("This driver does not support Portable devices");
        }

        /// <summary>
        /// Returns true if a connection to an instrument was successfully made.
        /// </summary>
        /// <returns>Pass/Fail.</returns>
        public bool IsConnectionCreated()
        {
            return _isConnectionCreated;
        }

        /// <summary>
        /// Establish the connection to the instrument.
        /// </summary>
        /// <param name="instrumentType">The instrument type to create the connection to.</param>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.CF57)
            {
                var exceptionString = string.Format("Attempted to create a connection for an instrument [{0}] not supported by the Cf57 Driver", instrumentType);
                Log.Error(exceptionString);
                throw new ApplicationException(exceptionString);
            }
            // Drops any connection left open so that Connect below scans ports from a clean state
            // instead of returning early through IsConnected.
            _cf57XDS4.Disconnect();

            // On success Connect has already stored the winning port in settings, and
            // CreateLastKnownConnectionFor relies on that.
            if (!Connect(_cf57XDS4))
            {
                var exceptionString = string.Format("Failed to connect using CF57 driver with driver error [{0}] and error code [{1}]",
                    _cf57XDS4.GetLastErrorString(), _cf57XDS4.GetLastErrorCode());
                Log.Error(exceptionString);
                DestroyConnection();
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }
            _isConnectionCreated = true;

            // This only proves that a port works. Each later operation reconnects through the
            // matching Connect method.
            Disconnect();
        }

        /// <summary>
        /// Disconnect from the instrument.
        /// </summary>
        private void Disconnect()
        {
            _cf57XDS4.Disconnect();
        }

        /// <summary>
        /// Connects to the instrument and throws if the connection fails.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (!_cf57XDS4.Connect())
            {
                // Throws rather than returning false. Callers treat the connection as open once
                // this method returns.
                throw CreateAndLogException(_cf57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Connect");
            }
        }
        
        /// <summary>
        /// Create a connection to the most recently connected to spot instrument.
        /// </summary>
        /// <param name="instrumentType">The instrument type to create the connection to.</param>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            // Both operands test the same setting. An empty or missing port throws before any
            // connect attempt is made.
            if (StringUtils.IsEmpty(_settings.ConnectionMethodCf57) || StringUtils.IsEmpty(_settings.ConnectionMethodCf57))
            {
                Log.Error(string.Format("User attempted to recreate a known connection for a device [{0}] that they had no connection settings for", instrumentType));
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }
            Log.Info(string.Format("Attempting to connect using serial port '{0}'", _settings.ConnectionMethodCf57));
            // The stored port is forced before connecting, so only that one port is tried and no
            // scan takes place.
            _cf57XDS4.SetOption(ConnectionMethodSetting, _settings.ConnectionMethodCf57);
            if (!_cf57XDS4.Connect())
            {
                Log.Error(string.Format("Failed to recreate spot device connection with driver error [{0}] and error code [{1}] using serial port [{2}]",
                    _cf57XDS4.GetLastErrorString(), _cf57XDS4.GetLastErrorCode(), _settings.ConnectionMethodCf57));
                _isConnectionCreated = false;
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            _isConnectionCreated = true;
            Disconnect();
        }

        /// <summary>
        /// Returns if the software is connected to the current device/
        /// </summary>
        /// <returns>Pass/Fail.</returns>
        public bool IsConnected()
        {
            return _cf57XDS4.IsConnected();
        }

        /// <summary>
        /// Destroys the active connection to the instrument.
        /// </summary>
        public void DestroyConnection()
        {
            // The instance's _cf57XDS4 member has no null check.
            if (_cf57XDS4 != null) Disconnect();
            _isConnectionCreated = false;
        }

        /// <summary>
        /// Runs diagnostics on the instrument.
        /// </summary>
        /// <returns>A list of Diagnostic Results</returns>
        public List<IDiagnosticResult> RunDiagnostics()
        {
            ConnectForInstrumentInformation();
            try
            {
                // Diagnostics run between connect and disconnect. The finally block closes the
                // port even if the runner throws.
                return CFDiagnosticsRunner.RunDiagnostics(_cf57XDS4);
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        /// <summary>
        /// True if diagnostics is supported on this instrument.
        /// </summary>
        /// <returns>Pass/Fail</returns>
        public bool IsDiagnosticsSupported()
        {
            return false;
        }

        /// <summary>
        /// Get instrument odometer, a counter for calibrations or measurements performed.
        /// </summary>
        /// <returns>The InstrumentOdometers model</returns>
        public InstrumentOdometers GetOdometers()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// True if we can pull the odometers off the instrument.
        /// </summary>
        /// <returns>Pass/Fail</returns>
        public bool IsOdometerSupported()
        {
            return false;
        }

        /// <summary>
        /// Base method for calibration, Assumes that connection is established for Calibration.
        /// </summary>
        public void ConnectForCalibration()
        {
            ConnectAndVerify();
        }

        /// <summary>
        /// Disconnect from a calibration.
        /// </summary>
        public void DisconnectCalibration()
        {
            Disconnect();
        }

        /// <summary>
        /// Try to Cancel a calibration that is above or below a given threshold.
        /// </summary>
        public void CancelCurrentCalibration()
        {
            // Not supported
        }

        /// <summary>
        /// Look for a result from the asyncronous call to PerformCalibration.
        /// </summary>
        /// <param name="calibrationType">The ECalibrationType to poll for.</param>
        public void PollForCalibration(ECalibrationType calibrationType)
        {
            //Not Supported
        }

        /// <summary>
        /// The reading mode is set before every Measure and CalibrateStep call, because each
        /// operation opens a new connection.
        /// </summary>
        private void SetReadingModeSoftware()
        {
            SetOption(ReadingModeOption, ReadingModeSettingSoftware);
        }

        private void SetOption(IXDS4Driver driver, string setting, string option)
        {
            // Failures are raised as exceptions, which also sets LastInstrumentError. Connect
            // relies on this, so a port that rejects the option ends the scan instead of being
            // skipped.
            if (!driver.SetOption(setting, option)) throw CreateAndLogException(driver.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
        }

        private void SetOption(string setting, string option)
        {
            if (!_cf57XDS4.SetOption(setting, option)) throw CreateAndLogException(_cf57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
        }

        /// <summary>
        /// Base method for Calibration, Async performer.
        /// </summary>
        /// <param name="calibrationType">The ECalibrationType to Perform.</param>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            // Results are reported only through the events. Nothing is thrown to the caller, and
            // the connection is closed on every path.
            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    // An unsupported type is reported before any connection is opened, so nothing
                    // needs to be disconnected.
                    CalibrateException?.Invoke(calibrationType, new ApplicationException(string.Format("Calibration type [{0}] not supported", calibrationType)));
                    return;
                }

                ConnectForCalibration();

                if (calibrationType == ECalibrationType.Gray)
                {
                    // Gray is not a firmware calibration step. It is a measurement checked against
                    // reference reflectances. It raises MeasurementError, CalibrateFail,
                    // CalibrateException or CalibrateSuccess itself.
                    PerformGrayCalibration();
                    DisconnectCalibration();
                    return;
                }
                else
                {
                    SetReadingModeSoftware();
                    
                    // The enum name is passed as the step name, so enum members must match the
                    // names the instrument reports from GetCalSteps.
                    if (!_cf57XDS4.CalibrateStep(calibrationType.ToString()))
                    {
                        // The returned exception is discarded. Its side effect of setting
                        // LastInstrumentError feeds the event below.
                        CreateAndLogException(_cf57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
                        DisconnectCalibration();
                        CalibrateException?.Invoke(calibrationType, LastInstrumentError);
                        return;
                    }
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
        /// Base method for Gray calibration.
        /// </summary>
        private void PerformGrayCalibration()
        {
            try
            {
                SetReadingModeSoftware();

                if (!_cf57XDS4.Measure())
                {
                    MeasurementError?.Invoke(CreateAndLogException(_cf57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                    return;
                }

                // GetMeasurementResult runs more commands (serial number, version). Any failure
                // there lands in the catch block below.
                var validation = GrayCalibrationValidator.ValidateGrayReflectances(GetMeasurementResult().Xyz);

                if (!validation)
                {
                    Log.Warn(string.Format("{0} Calibration failed", ECalibrationType.Gray));
                    CalibrateFail?.Invoke(ECalibrationType.Gray);
                    return;
                }

                DisconnectCalibration();
                CalibrateSuccess?.Invoke(ECalibrationType.Gray);
            }
            catch
            {

                // The catch reports the native driver's last error, not the caught exception, so
                // the reported error can be out of date.
                CreateAndLogException(_cf57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
                DisconnectCalibration();
                CalibrateException?.Invoke(ECalibrationType.Gray, LastInstrumentError);
            }
        }
        /// <summary>
        /// Returns true without changing settings if already connected. Otherwise it tries each
        /// semicolon-separated port in the order the driver lists them and keeps the first that
        /// connects.
        /// </summary>
        private bool Connect(IXDS4Driver driver)
        {
            if (driver.IsConnected())
            {
                return true;
            }

            foreach (var option in driver.GetSettingOptions(ConnectionMethodSetting).Split(';'))
            {
                SetOption(driver, ConnectionMethodSetting, option);
                // The timing result is never read.
                var sw = Stopwatch.StartNew();
                var result = driver.Connect();
                sw.Stop();
                if (result)
                {
                    // Persisting the port makes CreateLastKnownConnectionFor reuse it later.
                    _settings.ConnectionMethodCf57 = option;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns if the Calibration Type is supported by the device.
        /// </summary>
        /// <param name="calibrationType">The ECalibrationType to Check.</param>
        /// <returns>True if supported.</returns>
        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            // Gray is always reported as supported because PerformGrayCalibration checks it in
            // software, not in the firmware step list.
            if (calibrationType == ECalibrationType.Gray) return true;

            // An exact, case-sensitive match against the semicolon list is required. For example,
            // "White;Black" supports White and Black but not ForceWhite.
            return _cf57XDS4.GetCalSteps().Split(';').Any(calStep => calibrationType.ToString() == calStep);
        }

        /// <summary>
        /// Base method for Calibration, can be inefficent if you have multiple calibration functions in a row.
        /// If you are using this driver in a loop or many times in a row, please see the IsCalibrationRequiredAlreadyConnected function.
        /// </summary>
        /// <returns>True If the instrument needs a calibration.</returns>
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

        /// <summary>
        /// If you are performing a calibration inside a loop or many times in a row, this method
        /// requires that ConnectForCalibration be called prior to making this call, and that 
        /// DisconnectCalibration be called when you are done.  This vastly improves performance in these
        /// cases because it does not require it to connect and disconnect every call.
        /// 
        /// If you are calling this once and do not want to call connection and disconnect, please use the 
        /// IsCalibrationRequired() function as it will perform the connect and disconnect inside the function call.
        /// </summary>
        /// <returns>True If the instrument needs a calibration.</returns>
        public bool IsCalibrationRequiredAlreadyConnected()
        {
            // Any non-zero status, whatever its value, means calibration is required.
            return _cf57XDS4.GetCalStatus() != 0;
        }

        /// <summary>
        /// Returns the Activation type for the Calibration procedure.
        /// </summary>
        /// <returns>EInstrumentActivationType.</returns>
        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return EInstrumentActivationType.Direct;
        }

        /// <summary>
        /// Event Fired when a calibration succeeds.
        /// </summary>
        public event CalibrationComplete CalibrateSuccess;

        /// <summary>
        /// Event Fired when a calibration fails.
        /// </summary>
        public event CalibrationComplete CalibrateFail;

        /// <summary>
        /// Event Fired when a calibration has an exception.
        /// </summary>
        public event CalibrationError CalibrateException;

        /// <summary>
        /// True if the device supports instrument verification procedure.
        /// </summary>
        /// <returns>Pass/Fail</returns>
        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        /// <summary>
        /// NOT SUPPORTED: Not supported on this device.
        /// </summary>
        /// <exception cref="ApplicationException">Always Thrown.</exception>
        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify Calibration is not supported for Cf5x Driver devices");
        }

        /// <summary>
        /// Event Fired when a Verify Completes.
        /// </summary>
        public event VerifyComplete VerifyComplete;

        /// <summary>
        /// Returns the Activation type for the Measurement procedure.
        /// </summary>
        /// <returns>EInstrumentActivationType</returns>
        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.Direct;
        }

        /// <summary>
        /// Base method for measurement, connects to the instrument.
        /// </summary>
        public void ConnectForMeasurement()
        {
            ConnectAndVerify();
        }

        /// <summary>
        /// Disconnect from a measurement.
        /// </summary>
        public void DisconnectMeasurement()
        {
            Disconnect();
        }

        /// <summary>
        /// Try to Cancel a measurement that is above or below a given threshold.
        /// </summary>
        public void CancelCurrentMeasurement()
        {
            // Not supported
        }

        /// <summary>
        /// Requests a spectral measurement from the instrument.
        /// </summary>
        public void PerformMeasurement()
        {
            try
            {
                SetReadingModeSoftware();

                if (!_cf57XDS4.Measure())
                {
                    MeasurementError?.Invoke(CreateAndLogException(_cf57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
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
        /// Look for a result from the asynchronous call to PerformMeasurement.
        /// </summary>
        public void PollForMeasurement()
        {
            //not supported
        }

        private string Execute(string cmd)
        {
            var result = _cf57XDS4.Execute(cmd);
            if (StringUtils.IsEmpty(result))
            {
                throw CreateAndLogException(_cf57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Execute : " + cmd);
            }
            return result;
        }

        private IMeasurement GetMeasurementResult()
        {
            // Readings are taken through the current connection, so the caller must already be
            // connected and have measured.
            int wavelengthCount = _cf57XDS4.GetWavelengthCount();
            int spectralSetCount = _cf57XDS4.GetSpectralSetCount();

            List<ISpectralCurve> spectralData = new List<ISpectralCurve>();

            //Populate Spectral Data
            for (int i = 0; i < spectralSetCount; i++)
            {
                List<ISpectralValue> spectralvalues = new List<ISpectralValue>();

                for (int j = 0; j < wavelengthCount; j++)
                {
                    spectralvalues.Add(new SpectralValue(_cf57XDS4.GetWavelengthValue(j), _cf57XDS4.GetSpectralData(i, j)));
                }

                // Only the set named "45" is kept, as 0/45 geometry. Sets with other names are
                // dropped, and if none match the method throws below.
                if(_cf57XDS4.GetSpectralSetName(i) == "45")
                    spectralData.Add(new SpectralCurve(SpectralGeometry.Zero45, spectralvalues));
            }

            if (spectralData.Count <= 0)
                throw new Exception("No spectral data was found.");

            //Populate Color Data
            var xyz = _colorLib.ReflToXYZ(spectralData[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var rgb = _colorLib.XYZtoRGB(xyz);

            // Each measurement also queries the serial number and runs the version command twice,
            // adding round trips to the instrument.
            return new InstrumentMeasurement(spectralData, DateTime.Now,
                null, 0, lab, xyz, InstrumentType.CF57.ToString(), GetSerialNumber(), null,
                GetBootVersion(), GetFirmwareVersion(), CalibrationPlaqueIlluminantObserver, rgb, false, null, null);
        }
        /// <summary>
        /// NOT SUPPORTED: Not supported on this device.
        /// </summary>
        /// <exception cref="ApplicationException">Always Thrown.</exception>
        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for Cf57Driver devices");
        }

        /// <summary>
        /// Event fired when a Measurement returns successfully.
        /// </summary>
        public event MeasurementSuccess MeasurementSuccess;

        /// <summary>
        /// Event fired when the Measurement method gets an error response.
        /// </summary>
        public event MeasurementError MeasurementError;

        /// <summary>
        /// Event fired when a measurement is cancelled.
        /// </summary>
        public event Action MeasurementCancelled;

        /// <summary>
        /// Base method for retrieving instrument information, Assumes that connection is NOT established for instrument information requests.
        /// </summary>
        public void ConnectForInstrumentInformation()
        {
            ConnectAndVerify();
        }

        /// <summary>
        /// Disconnect instrument info.
        /// </summary>
        public void DisconnectInstrumentInformation()
        {
            Disconnect();
        }

        /// <summary>
        /// Get the serial number from the instrument.
        /// </summary>
        /// <returns>The instrument serial number.</returns>
        public string GetSerialNumber()
        {
            return _cf57XDS4.GetSerialNum();
        }

        /// <summary>
        /// Get boot firmware version from the instrument.
        /// </summary>
        /// <returns>The boot firmware version.</returns>
        public string GetBootVersion()
        {
            // The boot and firmware versions both return field 2 of the version reply, so they are
            // always equal. The model number is field 1. A reply with fewer than three
            // space-separated fields throws IndexOutOfRangeException.
            return Execute(GetVersionInfoCommand).Split(' ')[2];
        }
        
        /// <summary>
        /// Get the firmware version from the instrument.
        /// </summary>
        /// <returns>The instrument firmware version.</returns>
        public string GetFirmwareVersion()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[2];
        }

        /// <summary>
        /// Get the Model Number from the instruments.
        /// </summary>
        /// <returns>The instrument model number.</returns>
        public string GetModelNumber()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[1];
        }

        /// <summary>
        /// Gets the serial number from the calibration plaque.
        /// </summary>
        /// <returns>The calibrtion plaque serial number.</returns>
        public string GetCalPlaqueSerialNumber()
        {
            return Execute(GetCalPlaqueSerialCommand);
        }

        /// <summary>
        /// Get spectral values for the calibration plaque.
        /// </summary>
        /// <returns>Array of doubles representing the spectral curve.</returns>
        public double[] GetCalibrationPlaqueValues()
        {
            // This call manages its own connection, unlike the serial and version getters, which
            // expect an open one.
            ConnectForInstrumentInformation();
            try
            {
                var result = Execute(GetCalPlaqueSpinValuesCommand);
                Log.InfoFormat("Result of GetCalPlaqueSpinValuesCommand: {0}", result);
                return CalibrationPlaqueValuesParser.ParsePlaqueValues(result);
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        /// <summary>
        /// Get the XYZ and LAB values for the calibration plaque.
        /// XYZ: Derived from Observer 2 == D50, EIllumObs == 7
        /// LAB: Derived from EIllumObs == 7
        /// </summary>
        /// <returns>The Calibration Plaque's XYZ and LAB values as a XYZLAB.</returns>
        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            var calPlaqueRaw = GetCalibrationPlaqueValues();
            // Raw plaque values are resampled to 31 points before conversion, because ReflToXYZ
            // receives them in place of a measured curve.
            var plaqueValues = CalibrationPlaqueValuesParser.SynthesizeCalPlaqueValuesTo31Point(calPlaqueRaw);

            var xyz = _colorLib.ReflToXYZ(plaqueValues, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            return new XYZLAB(xyz, lab);
        }

        /// <summary>
        /// These are the 21 card wavelengths, spaced 10 nm at the ends and 20 nm from 460 to 700.
        /// The same array instance is returned to every caller, so callers can change it.
        /// </summary>
        private readonly string[] _calibrationWavelengths = new[] {"390", "400", "410", "420", "430", "440", "450", "460", "480", "500",
                                              "520", "540", "560", "580", "600", "620", "640", "660", "680", "700",
                                              "710"};

        /// <summary>
        /// Get an array of wavelengths for the instrument calibration cards.
        /// </summary>
        /// <returns>An array of strings representing the full list of measurement wavelengths for an instrument's calibration cards.</returns>
        public string[] GetCalibrationWavelengths()
        {
            return _calibrationWavelengths;
        }

        /// <summary>
        /// Returns false because Cf57Driver devices doesn't support spot size
        /// </summary>
        /// <returns>False always</returns>
        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        /// <summary>
        /// NOT SUPPORTED: Not supported on this device.
        /// </summary>
        /// <exception cref="ApplicationException">Always Thrown.</exception>
        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Cf57Driver devices");
        }

        /// <summary>
        /// NOT SUPPORTED: Not supported on this device.
        /// </summary>
        /// <exception cref="ApplicationException">Always Thrown.</exception>
        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Cf57Driver devices");
        }

        /// <summary>
        /// NOT SUPPORTED: Not supported on this device.
        /// </summary>
        /// <exception cref="ApplicationException">Always Thrown.</exception>
        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Cf57Driver devices");
        }

        /// <summary>
        /// Always true because Cf57Driver devices are never upside down
        /// </summary>
        /// <returns>True always</returns>
        public bool IsInstrumentInNormalPosition()
        {
            return true;
        }

        /// <summary>
        /// The Cf57 platform doesn't use this
        /// </summary>
        public void EnableBackgroundLights(){}

        /// <summary>
        /// The Cf57 platform doesn't use this
        /// </summary>
        public void DisableBackgroundLights(){}

        /// <summary>
        /// Gets if the device supports single click multi-measure performance.
        /// </summary>
        /// <returns>True if supported</returns>
        public bool IsPerformMeasurementWithTextureVerifySupported()
        {
            return false;
        }

        /// <summary>
        /// Returns if this device can supply a gloss value with a spectral reading.
        /// </summary>
        /// <returns>Pass/Fail</returns>
        public bool IsGlossSuppliedWithMeasurement()
        {
            // Reports gloss support even though GetMeasurementResult passes no gloss value.
            return true;
        }

        /// <summary>
        /// True if a driver supports live preview measurements
        /// </summary>
        public bool IsLivePreviewSupported()
        {
            return false;
        }

        /// <summary>
        /// True if a driver supports dominant color extraction measurements
        /// </summary>
        public bool IsDominantColorExtractionSupported()
        {
            return false;
        }

        /// <summary>
        /// True if we support dast diagnostic requests
        /// </summary>
        /// <returns>Pass/Fail</returns>
        public bool IsDASTDiagnosticsSupported()
        {
            return false;
        }

        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            Log.Error(string.Format("Error While Performing Command [{0}]: StatusCode[{1}]  Description[{2}]", cmd, statusCode, msg));
            // The status code is kept as the inner exception's message. For example, error 255
            // becomes "0xFF".
            LastInstrumentError = new Exception(msg, new Exception(statusCode));
            return LastInstrumentError;
        }

        private string GetErrorCodeHex()
        {
            // Formats the last native error as uppercase hex with no padding. For example, 26
            // becomes "0x1A".
            return "0x" + _cf57XDS4.GetLastErrorCode().ToString("X");
        }

        public bool IsTransformSupported() {
            return _cf57XDS4.IsTransformSupported();
        }

        //No support needed for transforms on this driver
        public IEnumerable<string> GetSupportedTransformations() {
            return new List<string>();
        }

        public string GetActiveTransform() {
            return null;
        }

        public bool SetActiveTransform(string transformName) {
            return false;
        }

        public void CacheAndThenTurnOffTransform()
        {
           
        }

        public void TurnTransformBackOnFromCache()
        {
            
        }
    }
}
