/*
 * Connects the application's spot-measurement contract to a native colour instrument reached
 * through an IXDS4Driver. CreateAutoConnection and CreateLastKnownConnectionFor find a working
 * connection method, save it in the shared settings, set _isConnectionCreated, then disconnect
 * again. Each later operation opens the port for its own session through a ConnectFor… call and
 * closes it with the matching Disconnect… call. Measurement and calibration report their outcomes
 * through events, not return values. Native failures become exceptions through
 * CreateAndLogException, which also keeps the latest one in LastInstrumentError.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using log4net;
using InstrumentDrivers.Measurement;
using SoldaTix;
using SoldaTix.Utility;
using ColorLibWrapper;
using ColorSpace = ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Cfs57;
using ApplicationException = System.ApplicationException;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace InstrumentDrivers.Cfs57
{
    internal class Cfs57Driver : IWombatDriver, ISupportedDriver
    {
        /// <summary>
        /// Option name used with the native GetSettingOptions and SetOption. Its available values
        /// come back as one semicolon-separated string, which Connect tries in order.
        /// </summary>
        private const string ConnectionMethodSetting = "Connection_Method";
        private const string ReadingModeOption = "Reading_Mode";
        /// <summary>
        /// SetReadingModeSoftware writes this value under Reading_Mode before every Measure and
        /// CalibrateStep call.
        /// </summary>
        private const string ReadingModeSettingSoftware = "Software";

        private const string GetVersionInfoCommand = "version get";
        private const string GetCalPlaqueSerialCommand = "calplaque get serial";
        /// <summary>
        /// Sent verbatim by GetCalibrationPlaqueValues, and the reply is handed unchanged to
        /// CalibrationPlaqueValuesParser.
        /// </summary>
        private const string GetCalPlaqueSpinValuesCommand = "04BB0492i";
        private const string GetTransformNamesCommand = "transform get names";

        /// <summary>
        /// One illuminant/observer pair is used for every XYZ and Lab conversion here, for live
        /// readings and plaque values alike, and it is also stamped on each returned measurement.
        /// </summary>
        private const ColorSpace.EIllumObs CalibrationPlaqueIlluminantObserver = ColorSpace.EIllumObs.D50_10;
        private readonly IColorLib _colorLib;
        /// <summary>
        /// The only path to the instrument: every connect, measure, calibrate and command call goes
        /// through it. The second constructor accepts any implementation.
        /// </summary>
        private readonly IXDS4Driver _cfs57XDS4;

        /// <summary>
        /// True once a connection method has been shown to work. It does not mean the port is open,
        /// because both create methods disconnect before returning; IsConnected reports the live
        /// state.
        /// </summary>
        private bool _isConnectionCreated;
        private static readonly ILog Log = LogManager.GetLogger(typeof(Cfs57Driver));

        /// <summary>
        /// GetCalibrationWavelengths returns this same array instance, so changing an entry changes
        /// what every later call sees.
        /// </summary>
        private readonly string[] _calibrationWavelengths = new[]
        { "390","400","410","420","430","440","450","460","480","500","520","540","560","580","600","620","640","660","680","700","710"};
        private readonly IInstrumentDriverSettings _settings;

        /// <summary>
        /// Production constructor: it binds the native library wrapper and a new colour library
        /// instance.
        /// </summary>
        internal Cfs57Driver(IInstrumentDriverSettings settings) : this(new Cfs57XDS4Driver(), new ColorLib(), settings)
        {
        }

        internal Cfs57Driver(IXDS4Driver cfs57, IColorLib colorLib, IInstrumentDriverSettings settings)
        {
            _cfs57XDS4 = cfs57;
            _colorLib = colorLib;
            _settings = settings;
            LastInstrumentError = null;
            _isConnectionCreated = false;
        }

        /// <summary>
        /// Set to null on construction and afterwards only by CreateAndLogException, so it holds
        /// the most recent native failure until a newer one replaces it.
        /// </summary>
        public Exception LastInstrumentError { get; private set; }

        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            // Exactly one spot type is supported and the portable list is empty; GetPortableDriver
            // throws to match.
            return new List<InstrumentType> { InstrumentType.CFS57 };
        }

        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType>();
        }

        /// <summary>
        /// Returns itself, because this class implements the spot driver interface directly.
        /// </summary>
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

        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.CFS57)
            {
                string message = String.Format("Attempted to create a connection for an instrument [{0}] not supported by the Cfs57 Driver", instrumentType);
                Log.Error(message);
                throw new ApplicationException(message);
            }

            // Disconnecting first stops Connect from short-circuiting on an already open port, so
            // the connection methods are always probed afresh.
            _cfs57XDS4.Disconnect();

            if (Connect(_cfs57XDS4) == false)
            {
                string errorMessage = String.Format("Failed to connect using Cfs57 driver with driver error [{0}] and error code [{1}]", _cfs57XDS4.GetLastErrorString(), _cfs57XDS4.GetLastErrorCode());
                Log.Error(errorMessage);
                // Clears the created flag before throwing. Callers get only a message key; the
                // native text and code go to the log.
                DestroyConnection();
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            // Connect has already saved the working method into settings. The port is released at
            // once, so later operations must open it again.
            _isConnectionCreated = true;
            Disconnect();
        }

        private void Disconnect()
        {
            _cfs57XDS4.Disconnect();
        }

        /// <summary>
        /// Opens the port with whatever connection method the native side currently holds, because
        /// no method is set here. A false return throws the logged exception.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (_cfs57XDS4.Connect() == false)
            {
                throw CreateAndLogException(_cfs57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Connect");
            }
        }

        /// <summary>
        /// Reuses the connection method stored in settings instead of probing. An empty stored
        /// method fails before the native side is touched.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            if (StringUtils.IsEmpty(_settings.ConnectionMethodCfs57) || StringUtils.IsEmpty(_settings.ConnectionMethodCfs57))
            {
                Log.Error(String.Format("User attempted to recreate a known connection for a device [{0}] that they had no connection settings for", instrumentType));
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            Log.Info(String.Format("Attempting to connect using serial port '{0}'", _settings.ConnectionMethodCfs57));

            // The stored method has to be set before Connect, because Connect uses the method
            // currently held by the native side.
            _cfs57XDS4.SetOption(ConnectionMethodSetting, _settings.ConnectionMethodCfs57);
            if (!_cfs57XDS4.Connect())
            {
                Log.Error(string.Format("Failed to recreate spot device connection with driver error [{0}] and error code [{1}] using serial port [{2}]", _cfs57XDS4.GetLastErrorString(), _cfs57XDS4.GetLastErrorCode(), _settings.ConnectionMethodCfs57));
                _isConnectionCreated = false;
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            _isConnectionCreated = true;
            Disconnect();
        }

        /// <summary>
        /// Queries the native port state, unlike IsConnectionCreated, which only remembers a past
        /// success.
        /// </summary>
        public bool IsConnected()
        {
            return _cfs57XDS4.IsConnected();
        }

        public void DestroyConnection()
        {
            // The null check guards only the port release; the created flag is cleared either way.
            if (_cfs57XDS4 != null)
            {
                Disconnect();
            }
            _isConnectionCreated = false;
        }

        /// <summary>
        /// Holds the port open only for the runner. The finally disconnects even if the runner
        /// throws.
        /// </summary>
        public List<IDiagnosticResult> RunDiagnostics()
        {
            ConnectForInstrumentInformation();
            try
            {
                return CFDiagnosticsRunner.RunDiagnostics(_cfs57XDS4);
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        public bool IsDiagnosticsSupported()
        {
            return false;
        }

        public InstrumentOdometers GetOdometers()
        {
            throw new NotImplementedException();
        }

        public bool IsOdometerSupported()
        {
            return false;
        }

        /// <summary>
        /// Calibration, measurement and information sessions all open the port the same way. The
        /// separate names only pair each session with its Disconnect counterpart.
        /// </summary>
        public void ConnectForCalibration()
        {
            ConnectAndVerify();
        }

        public void DisconnectCalibration()
        {
            Disconnect();
        }

        /// <summary>
        /// Left empty: the Perform methods measure and raise their events within the same call, so
        /// nothing is left to cancel or poll.
        /// </summary>
        public void CancelCurrentCalibration()
        {
        }

        public void PollForCalibration(ECalibrationType calibrationType)
        {
        }

        /// <summary>
        /// Must come before each Measure or CalibrateStep. A rejected option throws, and the
        /// callers' catch blocks turn that into error events.
        /// </summary>
        private void SetReadingModeSoftware()
        {
            SetOption(ReadingModeOption, ReadingModeSettingSoftware);
        }

        /// <summary>
        /// Overload with an explicit driver, used by Connect while it probes methods. Like the
        /// field-based overload, it throws on a false return instead of returning a status.
        /// </summary>
        private void SetOption(IXDS4Driver driver, string setting, string option)
        {
            if (driver.SetOption(setting, option) == false)
            {
                throw CreateAndLogException(driver.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
            }
        }

        private void SetOption(string setting, string option)
        {
            if (_cfs57XDS4.SetOption(setting, option) == false)
            {
                throw CreateAndLogException(_cfs57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
            }
        }

        /// <summary>
        /// Reports only through events. An unsupported type raises CalibrateException without
        /// opening the port. Gray runs entirely in PerformGrayCalibration, which raises its own
        /// events. Any other type runs one native CalibrateStep named after the enum member.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    if (CalibrateException != null)
                    {
                        CalibrateException(calibrationType, new ApplicationException(String.Format("Calibration type [{0}] not supported", calibrationType)));
                    }
                    return;
                }

                ConnectForCalibration();

                if (calibrationType == ECalibrationType.Gray)
                {
                    // Returns early after disconnecting, because PerformGrayCalibration has
                    // already raised its success, fail or error event, and none should be raised
                    // twice.
                    PerformGrayCalibration();
                    DisconnectCalibration();
                    return;
                }
                else
                {
                    SetReadingModeSoftware();

                    // Passes the enum member's name, the same text IsCalibrationSupported looks
                    // for in the device's step list.
                    if (_cfs57XDS4.CalibrateStep(calibrationType.ToString()) == false)
                    {
                        // The returned exception is not thrown. The call logs it and fills
                        // LastInstrumentError, which the event then carries.
                        CreateAndLogException(_cfs57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
                        DisconnectCalibration();
                        if (CalibrateException != null)
                        {
                            CalibrateException(calibrationType, LastInstrumentError);
                        }
                        return;
                    }
                }
                DisconnectCalibration();
                if (CalibrateSuccess != null)
                {
                    CalibrateSuccess(calibrationType);
                }
            }
            catch (Exception e)
            {
                DisconnectCalibration();
                if (CalibrateException != null)
                {
                    CalibrateException(calibrationType, e);
                }
            }
        }

        /// <summary>
        /// Gray check: takes one reading and validates its XYZ. A bad tile raises CalibrateFail,
        /// not CalibrateException. A measure failure goes to MeasurementError only. A valid tile
        /// raises CalibrateSuccess.
        /// </summary>
        private void PerformGrayCalibration()
        {
            try
            {
                SetReadingModeSoftware();

                // A failed measure raises only MeasurementError; no calibration event fires.
                // Disconnecting is left to PerformSpotCalibration.
                if (!_cfs57XDS4.Measure())
                {
                    if (MeasurementError != null)
                    {
                        MeasurementError(CreateAndLogException(_cfs57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                    }
                    return;
                }

                // Validates the XYZ of the first kept spectral curve, converted under the fixed
                // illuminant/observer by GetMeasurementResult.
                if (!GrayCalibrationValidator.ValidateGrayReflectances(GetMeasurementResult().Xyz))
                {
                    Log.Warn(string.Format("{0} Calibration failed", ECalibrationType.Gray));

                    // A failing tile raises CalibrateFail and leaves disconnecting to the caller.
                    if (CalibrateFail != null) CalibrateFail(ECalibrationType.Gray);
                }
                else
                {
                    DisconnectCalibration();
                    if (CalibrateSuccess != null)
                    {
                        CalibrateSuccess(ECalibrationType.Gray);
                    }
                }
            }
            catch
            {
                // The caught exception is dropped. The event instead carries an exception built
                // from the native last-error text and code.
                CreateAndLogException(_cfs57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
                DisconnectCalibration();
                if (CalibrateException != null)
                {
                    CalibrateException(ECalibrationType.Gray, LastInstrumentError);
                }
            }
        }

        /// <summary>
        /// Tries each offered connection method in listed order and keeps the first that connects
        /// by saving it into settings. For example, with options "A;B", A fails, B connects, and
        /// the settings then hold B. An open port returns true without touching settings. A
        /// rejected SetOption throws out of the loop instead of moving on to the next method.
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


                Stopwatch stopwatch = Stopwatch.StartNew();
                bool connectedSuccess = driver.Connect();
                stopwatch.Stop();

                if (connectedSuccess)
                {
                    _settings.ConnectionMethodCfs57 = option;
                    return true;
                }
            }
            return false;
        }

        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            // Gray is checked in this driver by measure-and-validate, not as a native step, so it
            // needs no entry in the device list.
            if (calibrationType == ECalibrationType.Gray)
            {
                return true;
            }
            // Other types must appear in the semicolon-separated step list under their exact enum
            // name, compared case-sensitively.
            return _cfs57XDS4.GetCalSteps().Split(';').Any(calStep => calibrationType.ToString() == calStep);
        }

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
            // Any non-zero native status counts as calibration required. The port must already be
            // open.
            return _cfs57XDS4.GetCalStatus() != 0;
        }

        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return EInstrumentActivationType.Direct;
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
            throw new ApplicationException("Verify Calibration is not supported for Cfs57 Driver devices");
        }

        public event VerifyComplete VerifyComplete;

        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.Direct;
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
        }

        /// <summary>
        /// The caller must open the port first with ConnectForMeasurement, because this method
        /// neither connects nor disconnects. A false Measure, or any exception including one raised
        /// while building the result, goes to MeasurementError.
        /// </summary>
        public void PerformMeasurement()
        {
            try
            {
                SetReadingModeSoftware();

                if (_cfs57XDS4.Measure() == false)
                {
                    if (MeasurementError != null)
                    {
                        MeasurementError(CreateAndLogException(_cfs57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                    }
                    return;
                }

                if (MeasurementSuccess != null)
                {
                    MeasurementSuccess(GetMeasurementResult());
                }
            }
            catch (Exception ex)
            {
                if (MeasurementError != null)
                {
                    MeasurementError(ex);
                }
            }
        }

        public void PollForMeasurement()
        {
        }

        /// <summary>
        /// A reply that StringUtils.IsEmpty rejects counts as failure and throws, carrying the
        /// native last error and the command text.
        /// </summary>
        private String Execute(String cmd)
        {
            String output = _cfs57XDS4.Execute(cmd);
            if (StringUtils.IsEmpty(output))
            {
                throw CreateAndLogException(_cfs57XDS4.GetLastErrorString(), GetErrorCodeHex(), "Execute : " + cmd);
            }

            return output;
        }

        /// <summary>
        /// Reads every wavelength of every spectral set. Only sets named SPIN or SPEX are kept, as
        /// included and excluded geometry, in device order. Throws when neither name occurs. Serial
        /// and version are queried again for each result, so the port must be open.
        /// </summary>
        private IMeasurement GetMeasurementResult()
        {
            int nWavelength = _cfs57XDS4.GetWavelengthCount();
            int nSpectralSet = _cfs57XDS4.GetSpectralSetCount();

            List<ISpectralCurve> spectralCurves = new List<ISpectralCurve>();
            for (int iSpecSet = 0; iSpecSet < nSpectralSet; iSpecSet++)
            {
                List<ISpectralValue> spectralValues = new List<ISpectralValue>();
                for (int iWL = 0; iWL < nWavelength; iWL++)
                {
                    spectralValues.Add(new SpectralValue(_cfs57XDS4.GetWavelengthValue(iWL), _cfs57XDS4.GetSpectralData(iSpecSet, iWL)));
                }
                if (_cfs57XDS4.GetSpectralSetName(iSpecSet) == "SPIN")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Included, spectralValues));
                }
                else if (_cfs57XDS4.GetSpectralSetName(iSpecSet) == "SPEX")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Excluded, spectralValues));
                }
            }

            if (spectralCurves.Count <= 0)
            {
                throw new Exception("No spectral data was found.");
            }

            // The first kept curve drives the colour values whatever its geometry. For example,
            // sets ordered SPEX then SPIN give XYZ, Lab and the swatch from the excluded curve.
            ColorSpace.XYZ xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            ColorSpace.Lab lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            Color sample = _colorLib.XYZtoRGB(xyz);

            return new InstrumentMeasurement(spectralCurves,
                DateTime.Now,
                null,
                0,
                lab,
                xyz,
                InstrumentType.CFS57.ToString(),
                GetSerialNumber(),
                null,
                GetBootVersion(),
                GetFirmwareVersion(),
                CalibrationPlaqueIlluminantObserver,
                sample,
                false,
                null,
                null);
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for Cfs57Driver devices");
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
            return _cfs57XDS4.GetSerialNum();
        }

        /// <summary>
        /// Boot and firmware versions both read the third space-separated token of the version
        /// reply. A reply with fewer than three tokens throws IndexOutOfRangeException.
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
            // The model reads the second space-separated token of the same reply.
            return Execute(GetVersionInfoCommand).Split(' ')[1];
        }

        /// <summary>
        /// Sends the command without opening a session, so the caller must already hold the port.
        /// </summary>
        public String GetCalPlaqueSerialNumber()
        {
            return Execute(GetCalPlaqueSerialCommand);
        }

        public double[] GetCalibrationPlaqueValues()
        {
            // Opens its own session, and its finally disconnects. That also closes any session the
            // caller had opened before calling.
            ConnectForInstrumentInformation();
            try
            {
                String calPlaqueValues = Execute(GetCalPlaqueSpinValuesCommand);
                Log.InfoFormat("Result of GetCalPlaqueSpinValuesCommand: {0}", calPlaqueValues);
                return CalibrationPlaqueValuesParser.ParsePlaqueValues(calPlaqueValues);
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        public ColorSpace.XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            // Expands the plaque values to a 31-point curve before conversion, then uses the same
            // illuminant/observer as live readings so the two can be compared.
            double[] syntheticSpectralValues = CalibrationPlaqueValuesParser.SynthesizeCalPlaqueValuesTo31Point(GetCalibrationPlaqueValues());
            ColorSpace.XYZ xyz = _colorLib.ReflToXYZ(syntheticSpectralValues, CalibrationPlaqueIlluminantObserver);
            ColorSpace.Lab lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            return new ColorSpace.XYZLAB(xyz, lab);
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
            throw new ApplicationException("Spot size adjustment is not supported for Cfs57Driver devices");
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Cfs57Driver devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Cfs57Driver devices");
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

        /// <summary>
        /// Puts the native text in the message and the hex status code in the inner exception's
        /// message. Stores the result in LastInstrumentError and returns it, leaving the caller to
        /// decide whether to throw.
        /// </summary>
        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            Log.Error(String.Format("Error While Performing Command [{0}]: StatusCode[{1}]  Description[{2}]", cmd, statusCode, msg));
            LastInstrumentError = new Exception(msg, new Exception(statusCode));
            return LastInstrumentError;
        }

        private string GetErrorCodeHex()
        {
            // Uppercase hex without padding. For example, 255 gives "0xFF" and -1 gives
            // "0xFFFFFFFF".
            return "0x" + _cfs57XDS4.GetLastErrorCode().ToString("X");
        }

        #region Transform

        public bool IsTransformSupported()
        {
            // Asks the binding. The other transform members below give fixed answers without any
            // native call.
            return _cfs57XDS4.IsTransformSupported();
        }

        public IEnumerable<string> GetSupportedTransformations()
        {
            return new List<string>();
        }

        public String GetActiveTransform()
        {
            return null;
        }

        public bool SetActiveTransform(String transformName)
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
