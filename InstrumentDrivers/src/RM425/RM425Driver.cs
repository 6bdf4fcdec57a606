/*
 * The driver adapts an IXDS4Driver device handle to the spot-measurement contract, reporting RM425
 * as its only supported spot type and returning itself as the spot driver. Connection setup tries
 * each connection method the device lists until one connects, stores the winning method in
 * settings, and later reconnections reuse that stored method. Calibration and
 * instrument-information calls open and close their own connection, while the measurement calls
 * read from the device without connecting, so callers bracket them with ConnectForMeasurement and
 * DisconnectMeasurement. Device failures become exceptions through CreateAndLogException, which
 * also records them in LastInstrumentError, and calibration and measurement outcomes are delivered
 * through events rather than return values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Cfs57;
using InstrumentDrivers.Measurement;
using log4net;
using SoldaTix;
using SoldaTix.Utility;

namespace InstrumentDrivers.RM425
{
    /// <summary>
    /// Serves both as the lookup object that lists supported device types and as the spot driver
    /// itself, since GetSpotMeasurementDriver returns this same instance, so all fields below are
    /// shared by both roles.
    /// </summary>
    class RM425Driver : IWombatDriver, ISupportedDriver
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RM425Driver));

        /// <summary>
        /// Holds 21 wavelength labels, the same count GetCalibrationPlaqueValues expects back from
        /// the plaque query; GetCalibrationWavelengths returns this array itself, so callers share
        /// it.
        /// </summary>
        private readonly string[] _calibrationWavelengths = { "390", "400", "410", "420", "430", "440", "450", "460", "480", "500", "520", "540", "560", "580", "600", "620", "640", "660", "680", "700","710" };

        /// <summary>
        /// Every device operation in this class goes through this handle.
        /// </summary>
        private readonly IXDS4Driver _rm425XDS4;
        private readonly IColorLib _colorLib;
        /// <summary>
        /// The polling loops wait through this interface rather than sleeping directly, so the
        /// delay behaviour depends on the injected implementation.
        /// </summary>
        private readonly ISleep _sleep;
        private readonly IInstrumentDriverSettings _settings;

        /// <summary>
        /// Becomes true only after CreateAutoConnection or CreateLastKnownConnectionFor succeeds;
        /// both disconnect before returning, so it means a working connection method is known, not
        /// that the device is connected now.
        /// </summary>
        private bool _isConnectionCreated;

        /// <summary>
        /// Each poll resets its flag at the start, and the matching Cancel method sets it; the
        /// loops check it between sleeps.
        /// </summary>
        private bool _isCalCancelled;
        private bool _isMeasCancelled;

        /// <summary>
        /// Builds the concrete device handle, colour library and sleeper, then defers to the
        /// injectable constructor.
        /// </summary>
        internal RM425Driver(IInstrumentDriverSettings settings)
            : this(new RM425XDS4Driver(), new ColorLib(), new ThreadSleep(), settings)
        {
        }

        internal RM425Driver(IXDS4Driver rm425, IColorLib colorLib, ISleep sleep, IInstrumentDriverSettings settings)
        {
            _rm425XDS4 = rm425;
            _colorLib = colorLib;
            _sleep = sleep;
            _settings = settings;

            LastInstrumentError = null;

            _isConnectionCreated = false;
            _isCalCancelled = false;
            _isMeasCancelled = false;
        }

        public Exception LastInstrumentError { get; private set; }

        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType>
            {
                InstrumentType.RM425
            };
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

        private const string ConnectionMethodSetting = "Connection_Method";
        private const int MeasurementPollingInterval = 250;
        private const int CalibrationPollingInterval = 250;

        /// <summary>
        /// Disconnecting first matters because Connect returns true at once for an already
        /// connected device, which would skip the method search and leave the stored connection
        /// method unchanged.
        /// </summary>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.RM425)
            {
                var msg =
                    $"Attempted to create a connection for an instrument [{instrumentType}] not supported by the RM425 Driver";
                Log.Error(msg);
                throw new ApplicationException(msg);
            }
            _rm425XDS4.Disconnect();
            var connected = Connect(_rm425XDS4);
            if (!connected)
            {
                string errorMessage = string.Format("Failed to connect using RM425 driver with driver error [{0}] and error code [{1}]",
                    _rm425XDS4.GetLastErrorString(), _rm425XDS4.GetLastErrorCode());
                Log.Error(errorMessage);
                // Clears _isConnectionCreated as well as disconnecting, so a failed auto-connect
                // leaves no connection recorded.
                DestroyConnection();
                // Callers receive only this fixed key; the device's error string and code reach
                // the log alone.
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }
            _isConnectionCreated = true;
            // The connection only proves that a method works; later operations reconnect using the
            // method now set on the device.
            Disconnect();
        }

        private void Disconnect()
        {
            _rm425XDS4.Disconnect();
        }

        /// <summary>
        /// Unlike Connect(driver), this makes a single attempt with whatever connection method is
        /// currently set on the device and throws with the hex error code on failure.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (!_rm425XDS4.Connect())
                throw CreateAndLogException(_rm425XDS4.GetLastErrorString(), GetErrorCodeHex(), "Connect");
        }

        /// <summary>
        /// Reuses the connection method stored by a previous successful auto-connect;
        /// instrumentType is used only in the log message and is not checked.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            if (StringUtils.IsEmpty(_settings.ConnectionMethodRM425) || StringUtils.IsEmpty(_settings.ConnectionMethodRM425))
            {
                Log.Error(String.Format("User attempted to recreate a known connection for a device [{0}] that they had no connection settings for", instrumentType));
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            Log.Info(String.Format("Attempting to connect using serial port '{0}'", _settings.ConnectionMethodRM425));
            // The stored method must be set before Connect so that the attempt uses it rather than
            // the device's current setting.
            _rm425XDS4.SetOption(ConnectionMethodSetting, _settings.ConnectionMethodRM425);
            var connected = _rm425XDS4.Connect();

            if (!connected)
            {
                Log.Error(String.Format("Failed to recreate spot device connection with driver error [{0}] and error code [{1}] using serial port [{2}]",
                    _rm425XDS4.GetLastErrorString(), _rm425XDS4.GetLastErrorCode(), _settings.ConnectionMethodRM425));
                _isConnectionCreated = false;
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }
            _isConnectionCreated = true;
            Disconnect();
        }

        public bool IsConnected()
        {
            return _rm425XDS4.IsConnected();
        }

        /// <summary>
        /// Always clears the flag, even when no device handle exists to disconnect.
        /// </summary>
        public void DestroyConnection()
        {
            if (_rm425XDS4 != null)
            {
                Disconnect();
            }
            _isConnectionCreated = false;
        }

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
            throw new NotSupportedException();
        }

        public bool IsOdometerSupported()
        {
            return false;
        }

        public void ConnectForCalibration()
        {
            ConnectAndVerify();
        }

        public void DisconnectCalibration()
        {
            Disconnect();
        }

        /// <summary>
        /// The flag is set before the abort so the polling loop in PollForCalibration exits even
        /// when the device is not connected and no abort can be sent.
        /// </summary>
        public void CancelCurrentCalibration()
        {
            _isCalCancelled = true;
            if (_rm425XDS4.IsConnected())
                _rm425XDS4.AbortCalibration();
        }

        /// <summary>
        /// Outcomes: an unsupported type or a final progress value other than 0 raises
        /// CalibrateException, 0 raises CalibrateSuccess, and cancellation raises nothing; the
        /// finally block disconnects on every path, including the unsupported return that happens
        /// before any connect.
        /// </summary>
        public void PollForCalibration(ECalibrationType calibrationType)
        {
            _isCalCancelled = false;

            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    CalibrateException?.Invoke(calibrationType, new ApplicationException($"Calibration type [{calibrationType}] not supported"));
                    return;
                }
                ConnectForCalibration();
                SetReadingModeButton();
                // The result of starting the step is not checked here; the progress value read
                // below decides the outcome instead.
                _rm425XDS4.CalibrateStep(calibrationType.ToString());

                // A progress of 1 keeps the loop waiting; for example, readings 1, 1, 0 give two
                // 250 ms sleeps followed by success.
                int status = _rm425XDS4.GetCalProgress();
                while (!_isCalCancelled && status == 1)
                {
                    _sleep.SleepMS(CalibrationPollingInterval);
                    status = _rm425XDS4.GetCalProgress();
                }

                // A cancelled calibration ends with no event, so listeners only learn of it
                // through their own cancel call.
                if (_isCalCancelled)
                {
                    return;
                }

                if (status != 0)
                {
                    // Called for its side effect of logging and setting LastInstrumentError, which
                    // the next line hands to listeners.
                    CreateAndLogException(_rm425XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate " + calibrationType);
                    CalibrateException?.Invoke(calibrationType, LastInstrumentError);
                    return;
                }

                CalibrateSuccess?.Invoke(calibrationType);
            }
            catch (Exception e)
            {
                // Failures while connecting, setting the reading mode or starting the step are
                // reported to listeners rather than propagated to the caller.
                CalibrateException?.Invoke(calibrationType, e);
            }
            finally
            {
                DisconnectCalibration();
            }
        }

        private const string ReadingModeOption = "Reading_Mode";
        private const string ReadingModeSettingButton = "Button";
        /// <summary>
        /// Both calibration paths and PollForMeasurement call this before working with the device;
        /// a rejected option throws through CreateAndLogException.
        /// </summary>
        private void SetReadingModeButton()
        {
            SetOption(ReadingModeOption, ReadingModeSettingButton);
        }

        /// <summary>
        /// Used by Connect during the method search, where the handle is passed in; the error code
        /// is still read from _rm425XDS4, which is the same object in that call.
        /// </summary>
        private void SetOption(IXDS4Driver driver, string setting, string option)
        {
            if (!driver.SetOption(setting, option))
                throw CreateAndLogException(driver.GetLastErrorString(), GetErrorCodeHex(),"Set Option");
        }

        private void SetOption(string setting, string option)
        {
            if (!_rm425XDS4.SetOption(setting, option))
                throw CreateAndLogException(_rm425XDS4.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
        }

        /// <summary>
        /// Unlike PollForCalibration, success depends only on the start call returning true, with
        /// no progress polling; each path disconnects before raising its event, so handlers run
        /// with the connection closed, and the unsupported path neither connects nor disconnects.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            _isCalCancelled = false;

            try
            {

                if (!IsCalibrationSupported(calibrationType))
                {
                    CalibrateException?.Invoke(calibrationType, new ApplicationException($"Calibration type [{calibrationType}] not supported"));
                    return;
                }

                ConnectForCalibration();

                SetReadingModeButton();

                if (!_rm425XDS4.CalibrateStep(calibrationType.ToString()))
                {
                    CreateAndLogException(_rm425XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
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
        /// Tries each semicolon-separated connection method in the order the device lists them; for
        /// a list "A;B", it sets A and connects, and only if that fails sets B and tries again,
        /// storing the first method that connects in settings.
        /// </summary>
        private bool Connect(IXDS4Driver driver)
        {
            if (driver.IsConnected())
            {
                return true;
            }

            foreach (var option in driver.GetSettingOptions(ConnectionMethodSetting).Split(';'))
            {
                // A rejected option throws rather than moving on, which ends the whole search.
                SetOption(driver, ConnectionMethodSetting, option);

                var timer = Stopwatch.StartNew();
                bool driverConnected = driver.Connect();
                timer.Stop();

                if (driverConnected)
                {
                    _settings.ConnectionMethodRM425 = option;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Requires an exact, case-sensitive match between the enum name and one entry of the
        /// device's semicolon-separated step list; for a list "A;B", only a type whose name is
        /// exactly "A" or "B" is supported.
        /// </summary>
        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            return _rm425XDS4.GetCalSteps().Split(';').Any(calStep => calibrationType.ToString() == calStep);
        }

        /// <summary>
        /// The connect happens outside the try block, so a failed connect throws without the
        /// finally-block disconnect running.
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

        /// <summary>
        /// Assumes the caller already holds a connection; any status other than 0 counts as needing
        /// calibration.
        /// </summary>
        public bool IsCalibrationRequiredAlreadyConnected()
        {
            return _rm425XDS4.GetCalStatus() != 0;
        }

        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return EInstrumentActivationType.User;
        }

        public event CalibrationComplete CalibrateSuccess;
        public event CalibrationComplete CalibrateFail;
        public event CalibrationError CalibrateException;

        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify Calibration is not supported for RM425 Driver devices");
        }

        public event VerifyComplete VerifyComplete;

        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.UserAndDirect;
        }

        public void ConnectForMeasurement()
        {
            ConnectAndVerify();
        }

        public void DisconnectMeasurement()
        {
            Disconnect();
        }

        /// <summary>
        /// Only PollForMeasurement checks this flag; PerformMeasurement resets it and reads at
        /// once, so cancelling has no effect there.
        /// </summary>
        public void CancelCurrentMeasurement()
        {
            _isMeasCancelled = true;
        }

        /// <summary>
        /// Reads whatever sample the device holds right now without waiting for data ready, and
        /// reports through MeasurementSuccess or MeasurementError.
        /// </summary>
        public void PerformMeasurement()
        {
            _isMeasCancelled = false;

            try
            {
                MeasurementSuccess?.Invoke(GetMeasurementResult());
            }
            catch (Exception e)
            {
                MeasurementError?.Invoke(e);
            }
        }

        /// <summary>
        /// Any reading already waiting is handled first, so that the loop below waits on the device
        /// again; for example, if data becomes ready on the third check, the loop sleeps twice for
        /// 250 ms before reading.
        /// </summary>
        public void PollForMeasurement()
        {
            ClearBufferedMeasurement();
            _isMeasCancelled = false;
            try
            {
                SetReadingModeButton();
                while (!_isMeasCancelled && !IsMeasurementDataReady())
                {
                    _sleep.SleepMS(MeasurementPollingInterval);
                }

                if (_isMeasCancelled)
                {
                    MeasurementCancelled?.Invoke();
                    return;
                }

                // Even after data is ready, a nonzero last error code from the device turns the
                // result into MeasurementError instead of a read.
                if (_rm425XDS4.GetLastErrorCode() != 0)
                {
                    MeasurementError?.Invoke(CreateAndLogException(_rm425XDS4.GetLastErrorString(),GetErrorCodeHex(), "Measure"));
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
        /// An empty reply counts as a failure and throws, so callers of this helper never receive
        /// an empty string.
        /// </summary>
        private string Execute(string cmd)
        {
            string response = _rm425XDS4.Execute(cmd);
            if (StringUtils.IsEmpty(response))
                throw CreateAndLogException(_rm425XDS4.GetLastErrorString(), GetErrorCodeHex(), "Execute : " + cmd);

            return response;
        }

        /// <summary>
        /// Fetches the pending data and discards the result, and only when the device reports that
        /// data is ready.
        /// </summary>
        private void ClearBufferedMeasurement()
        {
            if (IsMeasurementDataReady())
                _rm425XDS4.GetSpectralData(0, 0);
        }

        /// <summary>
        /// The lock is static, so IsDataReady calls are serialized across every driver instance in
        /// the process, not just this one.
        /// </summary>
        private static readonly object PollingLock = new object();
        private bool IsMeasurementDataReady()
        {
            lock (PollingLock)
            {
                var val = _rm425XDS4.IsDataReady();
                return val;
            }
        }

        /// <summary>
        /// Selects sample 1, builds one value list per spectral set and keeps only sets named "45",
        /// as Zero45 curves; for example, two sets of 31 wavelengths named "45" and something else
        /// yield a single 31-point curve.
        /// </summary>
        private IMeasurement GetMeasurementResult()
        {
            var wavelengthCount = _rm425XDS4.GetWavelengthCount();
            var spectralSetCount = _rm425XDS4.GetSpectralSetCount();
            var curveData = new List<ISpectralCurve>();
            
            if (!_rm425XDS4.SetCurrentSample(1))
                throw new Exception("No spectral data was found.");

            for (var set = 0; set < spectralSetCount; set++)
            {
                var spectralValues = new List<ISpectralValue>();
                for (var wl = 0; wl < wavelengthCount; wl++)
                {
                    spectralValues.Add(new SpectralValue(_rm425XDS4.GetWavelengthValue(wl), _rm425XDS4.GetSampleData(set, wl)));
                }

                if (_rm425XDS4.GetSpectralSetName(set) == "45")
                    curveData.Add(new SpectralCurve(SpectralGeometry.Zero45, spectralValues));
            }
            // If no set carries the name "45", the measurement fails even though the device
            // returned data.
            if (curveData.Count <= 0)
                throw new Exception("No spectral data was found.");

            // Only the first kept curve feeds the colour values, converted under D65 with the
            // 2-degree observer; Lab and RGB are both derived from the same XYZ.
            var XYZ = _colorLib.ReflToXYZ(curveData[0].Reflectance, EIllumObs.D65_2);
            var labColor = _colorLib.XYZtoCIELab(XYZ, EIllumObs.D65_2);
            var rgbColor = _colorLib.XYZtoRGB(XYZ);

            // The serial and version queries run here, so a failing Execute call fails the whole
            // measurement; the timestamp is local time.
            return new InstrumentMeasurement(curveData, DateTime.Now, null, 0, labColor,
                XYZ, InstrumentType.RM425.ToString(), GetSerialNumber(), GetCalPlaqueSerialNumber(),
                GetBootVersion(), GetFirmwareVersion(), EIllumObs.D65_2, rgbColor, false, null, null);
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for RM425Driver devices");
        }

        public event MeasurementSuccess MeasurementSuccess;
        public event MeasurementError MeasurementError;
        public event Action MeasurementCancelled;

        public void ConnectForInstrumentInformation()
        {
            ConnectAndVerify();
        }

        public void DisconnectInstrumentInformation()
        {
            Disconnect();
        }

        /// <summary>
        /// Like the Execute-based getters below, this talks to the device directly and needs a
        /// connection that is already open.
        /// </summary>
        public string GetSerialNumber()
        {
            return _rm425XDS4.GetSerialNum();
        }

        private const string GetVersionInfoCommand = "version get";
        public string GetBootVersion()
        {
            // The version reply is split on single spaces; for a reply "a b c", GetModelNumber
            // returns "b" and both version getters return "c", and a reply with fewer than three
            // tokens throws IndexOutOfRangeException.
            return Execute(GetVersionInfoCommand).Split(' ')[2];
        }

        public string GetFirmwareVersion()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[2];
        }

        public string GetModelNumber()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[1];
        }

        private const string GetCalPlaqueSerialCommand = "12XD";
        public string GetCalPlaqueSerialNumber()
        {
            return Execute(GetCalPlaqueSerialCommand);
        }

        /// <summary>
        /// Sends three commands in a fixed order and keeps only the reply to the middle one; the
        /// other two replies are discarded but must still be non-empty or Execute throws, and the
        /// finally block disconnects even then.
        /// </summary>
        public double[] GetCalibrationPlaqueValues()
        {
            ConnectForInstrumentInformation();
            try
            {
                Execute("FACTORYPW");
                var calPlaqueVals = Execute("02CV");
                Execute("USERPW");

                var valuesArray = calPlaqueVals.Split(',');
                // A count other than 21 is only logged; the values are still parsed and returned
                // at whatever length arrived.
                if (valuesArray.Length != 21)
                {
                    Log.Error($"The get calibration plaque values command has returned an invalid number of results.  Expecting 21 values, got {valuesArray.Length} values.");
                }

                var returnValuesDoubleArray = new double[valuesArray.Length];
                for (var i = 0; i < valuesArray.Length; i++)
                {
                    returnValuesDoubleArray[i] = StringUtils.ToDouble(StringUtils.TrimAtCR(valuesArray[i]));
                }

                return returnValuesDoubleArray;
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D65_2;
        /// <summary>
        /// The connection is opened and closed inside GetCalibrationPlaqueValues; the returned
        /// values are expanded to 31 points and then converted to XYZ and Lab under the same D65
        /// with 2-degree observer pairing.
        /// </summary>
        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            var refl31 = CalibrationPlaqueValuesParser.SynthesizeCalPlaqueValuesTo31Point(GetCalibrationPlaqueValues());
            var calReadingXYZ = _colorLib.ReflToXYZ(refl31, CalibrationPlaqueIlluminantObserver);
            var calReadingLAB = _colorLib.XYZtoCIELab(calReadingXYZ, CalibrationPlaqueIlluminantObserver);

            return new XYZLAB(calReadingXYZ, calReadingLAB);
        }

        public string[] GetCalibrationWavelengths()
        {
            return _calibrationWavelengths;
        }

        /// <summary>
        /// This returns false, and the spot size members below throw ApplicationException if they
        /// are called anyway.
        /// </summary>
        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for RM425Driver devices");
        }

        public void SetLargeSpotSize()
        {
           throw new ApplicationException("Spot size adjustment is not supported for RM425Driver devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
           throw new ApplicationException("Spot size adjustment is not supported for RM425Driver devices");
        }

        public bool IsInstrumentInNormalPosition()
        {
            return true;
        }

        public void EnableBackgroundLights()
        {
            //Unimplemented in driver as no BP Lights
        }

        public void DisableBackgroundLights()
        {
            //Unimplemented in driver as no BP Lights
        }

        public bool IsPerformMeasurementWithTextureVerifySupported()
        {
            return false;
        }

        public bool IsGlossSuppliedWithMeasurement()
        {
            return false;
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

        /// <summary>
        /// The device message becomes the outer exception's message and the hex status code becomes
        /// the inner exception's message; the result is stored in LastInstrumentError and returned,
        /// so callers can either throw it or pass LastInstrumentError on to an event.
        /// </summary>
        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            Log.Error($"Error While Performing Command [{cmd}]: StatusCode[{statusCode}]  Description[{msg}]");
            LastInstrumentError = new Exception(msg, new Exception(statusCode));
            return LastInstrumentError;
        }

        /// <summary>
        /// For a device error code of 26, this yields "0x1A".
        /// </summary>
        private string GetErrorCodeHex()
        {
            return "0x"+_rm425XDS4.GetLastErrorCode().ToString("X");
        }

        /// <summary>
        /// Of the transform members, only this query reaches the device; the others return fixed
        /// values or do nothing.
        /// </summary>
        public bool IsTransformSupported()
        {
            return _rm425XDS4.IsTransformSupported();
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
    }
}
