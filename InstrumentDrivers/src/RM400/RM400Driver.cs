/*
 * Drives an RM400 spot instrument for the driver framework by turning each interface call into
 * calls on an IXDS4Driver, which in production forwards to the RM400 native library. Connections
 * are short-lived. CreateAutoConnection or CreateLastKnownConnectionFor picks a connection method,
 * proves it works and disconnects again. Later, each ConnectFor… method reopens the link for one
 * calibration, measurement or information query, and the matching Disconnect… method closes it.
 * Calibration and measurement outcomes are reported through events rather than return values, and
 * the cancel methods set flags that the polling loops check between sleeps. Spectral readings
 * become XYZ, Lab and RGB through IColorLib under the fixed D50_2 setting.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using ColorLibWrapper;
using InstrumentDrivers.Cfs57;
using InstrumentDrivers.Measurement;
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using ColorLibWrapper.ColorSpace;
using ISleep = SoldaTix.Utility.ISleep;

namespace InstrumentDrivers.RM400
{
    /// <summary>
    /// Acts both as the ISupportedDriver that lists the handled devices and as the IWombatDriver
    /// that drives them. GetSpotMeasurementDriver returns this same instance, so every caller
    /// shares its connection flag and cancel flags.
    /// </summary>
    internal class RM400Driver : IWombatDriver, ISupportedDriver
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(RM400Driver));

        /// <summary>
        /// All instrument traffic passes through this. The public constructor supplies
        /// RM400XDS4Driver, and the other constructor accepts any IXDS4Driver.
        /// </summary>
        private readonly IXDS4Driver _rm400XDS4;
        private readonly IColorLib _colorLib;
        /// <summary>
        /// Used only for the waits in the polling loops, so a substitute can make those loops run
        /// without real delays.
        /// </summary>
        private readonly ISleep _sleep;
        /// <summary>
        /// ConnectionMethodRM400 is read to reconnect, and it is written by Connect whenever a
        /// connection method succeeds.
        /// </summary>
        private readonly IInstrumentDriverSettings _settings;

        /// <summary>
        /// True once a connection method has been proven to work, even though the link is closed
        /// right afterwards. IsConnected reports the live link instead.
        /// </summary>
        private bool _isConnectionCreated;
        /// <summary>
        /// Both cancel flags are reset at the start of each calibration or measurement and set by
        /// the Cancel… methods. The poll loops test them only between sleeps, so a cancel takes up
        /// to about one polling interval to be seen.
        /// </summary>
        private bool _isCalCancelled;
        private bool _isMeasCancelled;

        /// <summary>
        /// Static, so one lock is shared by every instance. It serializes only the IsDataReady
        /// calls made through IsMeasurementDataReady.
        /// </summary>
        private static readonly object PollingLock = new object();

        private const string GetCalPlaqueSerialCommand = "12XD";
        /// <summary>
        /// Native option that selects the connection method. Its available values come from
        /// GetSettingOptions as a ';'-separated list.
        /// </summary>
        private const string ConnectionMethodSetting = "Connection_Method";
        private const string ReadingModeOption = "Reading_Mode";
        private const string ReadingModeSettingButton = "Button";
        /// <summary>
        /// Waits between status checks in the measurement and calibration poll loops, passed to
        /// ISleep.SleepMS.
        /// </summary>
        private const int MeasurementPollingInterval = 250; //milliseconds
        private const int CalibrationPollingInterval = 250; //milliseconds
        /// <summary>
        /// The reply is split on spaces by GetModelNumber, GetBootVersion and GetFirmwareVersion.
        /// </summary>
        private const string GetVersionInfoCommand = "version get";
        /// <summary>
        /// Used for every reflectance-to-XYZ and XYZ-to-Lab conversion here, for measurements and
        /// for the calibration plaque alike.
        /// </summary>
        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D50_2;

        internal RM400Driver(IInstrumentDriverSettings settings) : this(new RM400XDS4Driver(), new ColorLib(), new ThreadSleep(), settings)
        {
        }

        /// <summary>
        /// Holds 21 entries, the same count GetCalibrationPlaqueValues expects from the plaque
        /// command. GetCalibrationWavelengths returns this array itself, so a caller that writes
        /// into it changes what every later call sees.
        /// </summary>
        private readonly string[] _calibrationWavelengths =
        {
            "390", "400", "410", "420", "430", "440", "450", "460",
            "480", "500", "520", "540", "560", "580", "600", "620", "640",
            "660", "680", "700", "710"
        };

        internal RM400Driver(IXDS4Driver rm400XDS4, IColorLib colorLib, ISleep sleep, IInstrumentDriverSettings settings)
        {
            _rm400XDS4 = rm400XDS4;
            _colorLib = colorLib;
            _sleep = sleep;
            _settings = settings;
            LastInstrumentError = null;
            _isConnectionCreated = false;
            _isCalCancelled = false;
            _isMeasCancelled = false;
        }

        /// <summary>
        /// Set by CreateAndLogException each time an instrument call fails. It keeps the latest
        /// failure until the next one replaces it and is reset to null only in the constructor.
        /// </summary>
        public Exception LastInstrumentError { get; private set; }

        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType> {InstrumentType.RM400 };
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
        /// Only RM400 is accepted. Any other type is logged and rejected before the instrument is
        /// touched.
        /// </summary>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.RM400)
            {
                string msg = string.Format("Attempted to create a connection for an " +
                                           "instrument [{0}] not supported by the RM400 Driver", instrumentType);
                Log.Error(msg);
                throw new ApplicationException(msg);
            }

            // Closing first makes Connect go through the methods. If the link were already open,
            // Connect would return true without trying any method or saving one to settings.
            _rm400XDS4.Disconnect();

            if (!Connect(_rm400XDS4))
            {
                string msg = string.Format("Failed to connect using RM400 driver with driver error " +
                                           "[{0}] and error code [{1}]",
                    _rm400XDS4.GetLastErrorString(), _rm400XDS4.GetLastErrorCode());
                Log.Error(msg);
                // DestroyConnection clears _isConnectionCreated, so a failed auto-connect also
                // cancels an earlier success.
                DestroyConnection();
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }
            // The connection is only verified here: the flag records success and the link is
            // closed again. Later ConnectFor… calls reopen it with whatever connection method
            // Connect left set on the driver.
            _isConnectionCreated = true;
            Disconnect();
        }

        private void Disconnect()
        {
            _rm400XDS4.Disconnect();
        }

        /// <summary>
        /// Opens the link for one operation without choosing a connection method. A failed Connect
        /// becomes a thrown exception that carries the native error text and hex code and is also
        /// stored in LastInstrumentError.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (!_rm400XDS4.Connect())
            {
                throw CreateAndLogException(_rm400XDS4.GetLastErrorString(), GetErrorCodeHex(), "Connect");
            }
        }

        /// <summary>
        /// Reconnects with the method saved by an earlier successful Connect instead of trying
        /// every option. An empty saved method is rejected before anything is sent, and
        /// instrumentType is used only in the log message.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            if (StringUtils.IsEmpty(_settings.ConnectionMethodRM400) ||
                StringUtils.IsEmpty(_settings.ConnectionMethodRM400))
            {
                Log.Error(string.Format("User attempted to recreate a known connection for a device [{0}] that they " +
                                        "had no connection settings for",
                    instrumentType));
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            Log.Info(string.Format("Attempting to connect using serial port '{0}'", _settings.ConnectionMethodRM400));

            _rm400XDS4.SetOption(ConnectionMethodSetting, _settings.ConnectionMethodRM400);
            if (!_rm400XDS4.Connect())
            {
                Log.Error(string.Format("Failed to recreate spot device connection with driver error [{0}] and " +
                                        "error code [{1}] using serial port [{2}]",
                    _rm400XDS4.GetLastErrorString(), _rm400XDS4.GetLastErrorCode(),
                    _settings.ConnectionMethodRM400));
                // A failure here clears the flag and throws without calling DestroyConnection.
                _isConnectionCreated = false;
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }
            _isConnectionCreated = true;
            Disconnect();
        }

        public bool IsConnected()
        {
            return _rm400XDS4.IsConnected();
        }

        /// <summary>
        /// Closes the link and clears the created flag. The null check covers an injected null
        /// driver.
        /// </summary>
        public void DestroyConnection()
        {
            if (_rm400XDS4 != null)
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
            throw new NotSupportedException("Odometers are not supported for RM400 Driver devices");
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
        /// The flag is set before the connection check, so PollForCalibration's loop stops at its
        /// next check even when no abort can be sent. AbortCalibration is sent only over a live
        /// link.
        /// </summary>
        public void CancelCurrentCalibration()
        {
            _isCalCancelled = true;
            if (!_rm400XDS4.IsConnected())
            {
                return;
            }
            _rm400XDS4.AbortCalibration();
        }

        /// <summary>
        /// Runs one calibration step and waits for it. While GetCalProgress returns 1 the loop
        /// keeps sleeping; 0 ends the wait as success and any other value as failure. The finally
        /// block calls DisconnectCalibration on every path, including the unsupported-type return,
        /// which happens before any connection is made. A cancelled run raises no event.
        /// </summary>
        public void PollForCalibration(ECalibrationType calibrationType)
        {
            _isCalCancelled = false;
            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    var ae = new ApplicationException(
                        string.Format("Calibration type [{0}] not supported", calibrationType));
                    if (CalibrateException != null)
                    {
                        CalibrateException(calibrationType, ae);
                    }
                    return;
                }

                ConnectForCalibration();
                SetReadingModeButton();

                _rm400XDS4.CalibrateStep(calibrationType.ToString());

                // Example: if GetCalProgress gives 1, 1, 0, the loop sleeps twice (about 500 ms)
                // and leaves with state 0, which raises CalibrateSuccess.
                int state = _rm400XDS4.GetCalProgress();
                while (!_isCalCancelled && state == 1)
                {
                    _sleep.SleepMS(CalibrationPollingInterval);
                    state = _rm400XDS4.GetCalProgress();
                }

                if (_isCalCancelled)
                {
                    // exit after calling DisconnectCalibration in finally clause.
                    return;
                }

                if (state != 0)
                {
                    // The exception is created only to log it and fill LastInstrumentError, which
                    // is then passed to the handler. It is not thrown.
                    CreateAndLogException(_rm400XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate " + calibrationType);

                    // Calibration failed
                    CalibrateException?.Invoke(calibrationType, LastInstrumentError);
                }
                else
                {
                    CalibrateSuccess?.Invoke(calibrationType);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including a failed connect or set-option call, goes to handlers
                // rather than to the caller.
                if (CalibrateException != null)
                {
                    CalibrateException(calibrationType, ex);
                }
            }
            finally
            {
                DisconnectCalibration();
            }
        }

        /// <summary>
        /// Sets Reading_Mode to Button before each calibration or measurement. If the driver
        /// refuses the option, this throws, and the callers' catch blocks report it through their
        /// error events.
        /// </summary>
        private void SetReadingModeButton()
        {
            SetOption(ReadingModeOption, ReadingModeSettingButton);
        }

        /// <summary>
        /// This overload targets the driver passed in and is used by Connect during method probing.
        /// The other overload targets _rm400XDS4. Both throw when the option is refused.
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
            if (!_rm400XDS4.SetOption(setting, option))
            {
                throw CreateAndLogException(_rm400XDS4.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
            }
        }

        /// <summary>
        /// Unlike PollForCalibration, this treats the return value of CalibrateStep as the result
        /// and does not poll progress or check cancellation. It disconnects before raising either
        /// event. The unsupported-type return leaves without connecting or disconnecting.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            _isCalCancelled = false;
            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    var ae = new ApplicationException(
                        string.Format("Calibration type [{0}] not supported", calibrationType));
                    if (CalibrateException != null)
                    {
                        CalibrateException(calibrationType, ae);
                    }
                    return;
                }

                ConnectForCalibration();
                SetReadingModeButton();

                if (!_rm400XDS4.CalibrateStep(calibrationType.ToString()))
                {
                    // Builds the exception only to log it and fill LastInstrumentError, which the
                    // handler then receives.
                    CreateAndLogException(_rm400XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
                    DisconnectCalibration();

                    // Calibration failed
                    CalibrateException?.Invoke(calibrationType, LastInstrumentError);
                }
                else
                {
                    DisconnectCalibration();
                    CalibrateSuccess?.Invoke(calibrationType);
                }
            }
            catch (Exception ex)
            {
                DisconnectCalibration();
                CalibrateException?.Invoke(calibrationType, ex);
            }
        }

        /// <summary>
        /// Tries each connection method the native library lists, in order, and keeps the first one
        /// that connects, saving it for CreateLastKnownConnectionFor. Example: with options "A;B",
        /// where A fails and B connects, B is left set on the driver and saved. A refused option
        /// throws from SetOption and stops the loop. An empty options string still yields one empty
        /// option to try. If no option connects, the method returns false.
        /// </summary>
        private bool Connect(IXDS4Driver driver)
        {
            if (driver.IsConnected())
            {
                return true;       
            }
            foreach (string option in driver.GetSettingOptions(ConnectionMethodSetting).Split(';'))
            {
                SetOption(driver, ConnectionMethodSetting, option);

                Stopwatch timer = Stopwatch.StartNew();
                bool rv = driver.Connect();
                timer.Stop();

                if (rv)
                {
                    _settings.ConnectionMethodRM400 = option;
                    return true;
                }
            }
            return false;
        }

        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            // Compares the enum name exactly against each ';'-separated entry of GetCalSteps.
            // Matching is therefore case-sensitive, and spaces around an entry prevent a match.
            return (_rm400XDS4.GetCalSteps().Split(';')
                    .Any(calStep => calibrationType.ToString() == calStep));
        }

        /// <summary>
        /// Opens and closes its own connection. IsCalibrationRequiredAlreadyConnected is the
        /// variant for a caller that already holds one.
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
            // Any nonzero status counts as calibration required, not just one particular code.
            return (_rm400XDS4.GetCalStatus() != 0); // Returns EXD4Err_NoError (0) if calibration is valid
        }

        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return EInstrumentActivationType.User;
        }

        /// <summary>
        /// Handlers are invoked directly, so they run on the thread that called the calibration
        /// method.
        /// </summary>
        public event CalibrationComplete CalibrateSuccess;
        public event CalibrationComplete CalibrateFail;
        public event CalibrationError CalibrateException;

        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify Calibration is not supported for RM400 Driver devices");
        }

        public event VerifyComplete VerifyComplete;
        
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

        /// <summary>
        /// Only sets the flag. PerformMeasurement never reads it, while PollForMeasurement sees it
        /// at its next wait check and then raises MeasurementCancelled.
        /// </summary>
        public void CancelCurrentMeasurement()
        {
            _isMeasCancelled = true;
        }

        /// <summary>
        /// Triggers a reading right away with Measure instead of waiting for the button. It opens
        /// no connection itself; ConnectForMeasurement and DisconnectMeasurement bracket it.
        /// Failures, including a refused option or an error while building the result, reach
        /// MeasurementError rather than the caller.
        /// </summary>
        public void PerformMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                SetReadingModeButton();

                bool rv = _rm400XDS4.Measure();
                if (!rv)
                {
                    MeasurementError?.Invoke(
                        CreateAndLogException(_rm400XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                }
                else
                {
                    MeasurementSuccess?.Invoke(GetMeasurementResult());
                }
            }
            catch (Exception ex)
            {
                MeasurementError?.Invoke(ex);
            }
        }

        /// <summary>
        /// Waits for a reading triggered on the instrument. Stale data is discarded first,
        /// Reading_Mode is set to Button, and then IsDataReady is checked every 250 ms until data
        /// arrives or the cancel flag is set. ClearBufferedMeasurement runs before the try block,
        /// so an exception from it reaches the caller instead of MeasurementError.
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
                }
                else if (_rm400XDS4.GetLastErrorCode() != 0)
                {
                    MeasurementError?.Invoke(
                        CreateAndLogException(_rm400XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                }
                else
                {
                    MeasurementSuccess?.Invoke(GetMeasurementResult());
                }
            }
            catch (Exception ex)
            {
                MeasurementError?.Invoke(ex);
            }
        }

        private string Execute(string cmd)
        {
            string value = _rm400XDS4.Execute(cmd);

            // A reply that StringUtils.IsEmpty reports as empty is treated as a failed command and
            // thrown, so callers of Execute never receive an empty reply.
            if (StringUtils.IsEmpty(value))
            {
                throw CreateAndLogException(_rm400XDS4.GetLastErrorString(),
                    GetErrorCodeHex(), "Execute : " + cmd);
            }

            return value;
        }

        // A measurement may have been taken while no client was polling.
        // The first poll should clear that state and verify the measurement is properly cleared.
        private void ClearBufferedMeasurement()
        {
            if (IsMeasurementDataReady())
            {
                // The value read at set 0, wavelength 0 is discarded. This read is the only action
                // taken to consume the buffered reading.
                _rm400XDS4.GetSpectralData(0, 0);
            }
        }

        private bool IsMeasurementDataReady()
        {
            lock (PollingLock)
            {
                return _rm400XDS4.IsDataReady();
            }
        }

        /// <summary>
        /// Reads every spectral set at every wavelength, keeps only the sets named "45" as Zero45
        /// curves, and throws when none remains. Example: 2 sets of 3 wavelengths means 6
        /// GetSpectralData calls, even if only one set is kept.
        /// </summary>
        private IMeasurement GetMeasurementResult()
        {
            int wlCount = _rm400XDS4.GetWavelengthCount();
            int scanCount = _rm400XDS4.GetSpectralSetCount();

            List<ISpectralCurve> spectralCurves = new List<ISpectralCurve>();
            for (int i = 0; i < scanCount; i++)
            {
                List<ISpectralValue> spectralValues = new List<ISpectralValue>();
                for (int j = 0; j < wlCount; j++)
                {
                    spectralValues.Add(new SpectralValue(_rm400XDS4.GetWavelengthValue(j), _rm400XDS4.GetSpectralData(i, j)));
                }
                if (_rm400XDS4.GetSpectralSetName(i) == "45")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Zero45, spectralValues));
                }
            }

            if (spectralCurves.Count <= 0)
            {
                throw new Exception("No spectral data was found.");
            }
            else
            {
                // Only the first kept curve feeds the colour conversion, and Lab and RGB are both
                // derived from that one XYZ.
                XYZ xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
                Lab lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
                Color color = _colorLib.XYZtoRGB(xyz);

                GetSerialNumber();
                GetCalPlaqueSerialNumber();
                GetBootVersion();
                GetFirmwareVersion();

                // The serial, plaque serial and version strings are fetched from the instrument
                // while the result is built. An Execute failure throws from here, and the
                // measurement methods report it through MeasurementError.
                return new InstrumentMeasurement(spectralCurves, DateTime.Now, null, 0.0f, lab, xyz, InstrumentType.RM400.ToString(), GetSerialNumber(), GetCalPlaqueSerialNumber(), GetBootVersion(), GetFirmwareVersion(), CalibrationPlaqueIlluminantObserver, color, false, null, null);
            }
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for RM400Driver devices");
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

        public string GetSerialNumber()
        {
            return _rm400XDS4.GetSerialNum();
        }

        /// <summary>
        /// Example: the version reply "x y z" gives "y" from GetModelNumber and "z" from both
        /// GetBootVersion and GetFirmwareVersion. A reply with fewer than three space-separated
        /// words throws IndexOutOfRangeException.
        /// </summary>
        public string GetBootVersion()
        {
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

        public string GetCalPlaqueSerialNumber()
        {
            // Returns the instrument's reply to GetCalPlaqueSerialCommand as is.
            return Execute(GetCalPlaqueSerialCommand);
        }

        /// <summary>
        /// Holds its own connection for three commands and disconnects in finally, even when a
        /// command throws. Only the reply to the middle command is parsed; the commands before and
        /// after it bracket that read.
        /// </summary>
        public Double[] GetCalibrationPlaqueValues()
        {
            ConnectForInstrumentInformation();

            try
            {
                Execute("FACTORYPW");

                string results = Execute("02CV");

                Execute("USERPW");

                List<string> calPlaqueResults = results.Split(',').ToList();
                int expectedCalPlaqueResultsCount = 21;
                if (calPlaqueResults.Count != expectedCalPlaqueResultsCount)
                {
                    Log.Error(string.Format("The get calibration plaque values command has returned " +
                                            "an invalid number of results.  Expecting " +
                                            "{0} values, got {1} values.", expectedCalPlaqueResultsCount,
                                                calPlaqueResults.Count));
                }
                var parsedCalPlaqueResults = new double[calPlaqueResults.Count];
                for (int i = 0; i < calPlaqueResults.Count; i++)
                {
                    parsedCalPlaqueResults[i] = StringUtils.ToDouble(StringUtils.TrimAtCR(calPlaqueResults[i]));
                }

                return parsedCalPlaqueResults;
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        /// <summary>
        /// Reads the plaque through GetCalibrationPlaqueValues, which connects on its own, expands
        /// the values with CalibrationPlaqueValuesParser, and converts them under the same D50_2
        /// setting used for measurements.
        /// </summary>
        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            double[] synthesized31PointCurve =
                CalibrationPlaqueValuesParser.SynthesizeCalPlaqueValuesTo31Point(GetCalibrationPlaqueValues());

            XYZ xyz = _colorLib.ReflToXYZ(synthesized31PointCurve, CalibrationPlaqueIlluminantObserver);
            Lab lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);

            return new XYZLAB(xyz, lab);
        }

        public string[] GetCalibrationWavelengths()
        {
            return _calibrationWavelengths;
        }

        /// <summary>
        /// SetSmallSpotSize, SetLargeSpotSize and GetCurrentSpotSize all throw
        /// ApplicationException, so callers need this false answer before trying them.
        /// </summary>
        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for RM400Driver devices");
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for RM400Driver devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for RM400Driver devices");
        }

        public bool IsInstrumentInNormalPosition()
        {
            return true;
        }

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

        // Log the status codes and then create instrument exception
        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            // The returned exception carries the native error text as its message and the hex
            // status code as its inner exception's message. Storing it in LastInstrumentError lets
            // callers that only log the failure, without throwing it, still pass it to event
            // handlers.
            Log.Error($"Error While Performing Command [{cmd}]: StatusCode[{statusCode}]  Description[{msg}]");

            LastInstrumentError = new Exception(msg, new Exception(statusCode));

            return LastInstrumentError;
        }

        private string GetErrorCodeHex()
        {
            // Example: error code 26 gives "0x1A". A negative code gives its two's-complement
            // form, so -1 becomes "0xFFFFFFFF".
            return "0x" + _rm400XDS4.GetLastErrorCode().ToString("X");
        }

        public bool IsTransformSupported()
        {
            // Forwards to the driver; RM400XDS4Driver answers false without a native call. The
            // transform members below return empty, null or false whatever this reports.
            return _rm400XDS4.IsTransformSupported();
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
