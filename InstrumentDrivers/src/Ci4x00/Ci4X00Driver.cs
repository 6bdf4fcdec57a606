/*
 * Drives a spectrophotometer through one of two IXDS4Driver instances and exposes it through the
 * IWombatDriver operations. The driver is chosen at connection time by trying the Ci4100 driver
 * first and the Ci4200 driver second, and it is kept in _currentDriver for every later call.
 * Connections are simulated: CreateAutoConnection connects, records success and disconnects at
 * once. After that, each operation either opens and closes the instrument itself or relies on the
 * matching ConnectFor.../Disconnect... pair. Calibration and measurement report results through
 * events, failures are kept in LastInstrumentError, and measurements combine spectral curves, a
 * gloss reading and colour values from the colour library.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Ci5x;
using InstrumentDrivers.Measurement;
using log4net;
using SoldaTix;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;

namespace InstrumentDrivers.Ci4x00
{
    internal class Ci4X00Driver : IWombatDriver, ISupportedDriver
    {
        /// <summary>
        /// Both drivers are tried in CreateAutoConnection, and the one that connects becomes
        /// _currentDriver.
        /// </summary>
        private readonly IXDS4Driver _ci4100XDS4;

        private readonly IXDS4Driver _ci4200XDS4;

        private readonly IColorLib _colorLib;

        private readonly ISleep _sleep;

        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D65_10;

        /// <summary>
        /// Null until CreateAutoConnection succeeds. Apart from CreateAutoConnection and
        /// DestroyConnection, the methods that use it dereference it directly, so a successful
        /// auto-connection must come first.
        /// </summary>
        private IXDS4Driver _currentDriver;

        /// <summary>
        /// Records only that CreateAutoConnection succeeded and DestroyConnection has not run
        /// since. It does not say whether the instrument is open.
        /// </summary>
        private bool _isConnectionCreated;

        /// <summary>
        /// Set by CancelCurrentMeasurement and reset at the start of each measurement. Only the
        /// wait loop in PollForMeasurement reads it.
        /// </summary>
        private bool _isMeasCancelled;
        
        /// <summary>
        /// Builds the driver with the concrete Ci4100 and Ci4200 drivers, the colour library and a
        /// thread-based sleep.
        /// </summary>
        internal Ci4X00Driver() : this(new Ci4100XDS4Driver(), new Ci4200XDS4Driver(), new ColorLib(), new ThreadSleep())
        {
        }

        /// <summary>
        /// Lets callers supply other implementations of both drivers, the colour library and the
        /// sleep.
        /// </summary>
        internal Ci4X00Driver(IXDS4Driver ci4100XDS4, IXDS4Driver ci4200XDS4, IColorLib colorLib, ISleep sleep)
        {
            _ci4100XDS4 = ci4100XDS4;
            _ci4200XDS4 = ci4200XDS4;
            _colorLib = colorLib;
            _sleep = sleep;

            _currentDriver = null;
            LastInstrumentError = null;
            _isConnectionCreated = false;
            _isMeasCancelled = false;
        }

        /// <summary>
        /// Set by CreateAndLogException. It holds the mapped status message, with the hex status
        /// code as the inner exception, and is not cleared by later successful calls.
        /// </summary>
        public Exception LastInstrumentError { get; private set; }

        ///////////////////////////////////
        //// Instrument Running Spec Info
        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType>
                {
                    InstrumentType.Ci4x00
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

        /////////////////////////
        //// Instrument ////
        /////////////////////////

        ///////////////////////////////////
        //// Instrument Connection

        public bool IsConnectionCreated()
        {
            // For Ci4x00, we simulate connections by opening and closing the inst on each operation,
            // so IsConnectionCreated does not refer to whether the inst is actually connected, but rather whether Create/DestroyConnection has
            // been called.
            return _isConnectionCreated;
        }

        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.Ci4x00)
            {
                Log.Error(String.Format("Attempted to create a connection for an instrument not supported by the Ci4X00 Driver"));
                throw new ApplicationException(
                    String.Format("Attempted to create a connection for an instrument not supported by the Ci4X00 Driver"));
            }

            // Both drivers are disconnected first, so each Connect attempt below starts from a
            // closed state.
            _ci4100XDS4.Disconnect();
            _ci4200XDS4.Disconnect();

            // The Ci4100 driver is preferred; the Ci4200 driver is tried only if the Ci4100 driver
            // fails to connect.
            if (_ci4100XDS4.Connect())
            {
                _currentDriver = _ci4100XDS4;
            }
            else if (_ci4200XDS4.Connect())
            {
                _currentDriver = _ci4200XDS4;
            }
            else
            {
                // Both drivers' errors are logged, because the connection attempt gives no way to
                // tell which one matches the attached instrument.
                string msg = String.Format(
                    "Failed to connect using Ci4100 driver with driver error [{0}] and error code [{1}]",
                    _ci4100XDS4.GetLastErrorString(),
                    _ci4100XDS4.GetLastErrorCode());
                Log.Error(msg);
                
                msg = String.Format(
                    "Failed to connect using Ci4200 driver with driver error [{0}] and error code [{1}]",
                    _ci4200XDS4.GetLastErrorString(),
                    _ci4200XDS4.GetLastErrorCode());
                Log.Error(msg);

                // Clears the created flag, and disconnects any previously chosen driver, before
                // the failure is thrown.
                DestroyConnection();
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            // Set before Disconnect, so the simulated connection counts as created even though the
            // instrument is now closed.
            _isConnectionCreated = true;
            Disconnect(); // for Ci4x00, each operation requires an open/close cycle

        }
        
        private void Disconnect()
        {
            _currentDriver.Disconnect();
        }

        /// <summary>
        /// Opens the instrument through _currentDriver. When Connect returns false, it throws the
        /// exception built by CreateAndLogException.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (!_currentDriver.Connect())
            {
                throw CreateAndLogException(
                    _currentDriver.GetLastErrorString(),
                    GetErrorCodeHex(),
                    "Connect");
            }
        }

        private Exception CreateAndLogException(String msg, String statusCode, String cmd)
        {
            // check to see if we have an enum mapping for the message code
            String message = StatusCodeErrors.GetMessageForStatusCode(statusCode);
            
            // The log records the driver's raw error text. The returned exception instead carries
            // the message looked up from the status code string, such as "0x1F".
            Log.Error(String.Format("Error While Performing Command [{0}]: StatusCode[{1}]  Description[{2}]",
                cmd, statusCode, msg));

            // Stored before it is returned, so event handlers and callers can read the same
            // exception from LastInstrumentError.
            LastInstrumentError = new Exception(message, new Exception(statusCode));
            return LastInstrumentError;
        }

        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            // No earlier connection is remembered; this runs the same auto-detection as
            // CreateAutoConnection.
            CreateAutoConnection(instrumentType);
        }

        public bool IsConnected()
        {
            // For Ci4x00, we simulate connections by opening and closing the inst on each operation,
            // so IsConnected is misleading.  We'll just mimic the driver, which returns if 
            // we've had a successful connection, only the memory retention is owned by Wombat, not the library
            return _currentDriver.IsConnected();
        }

        public void DestroyConnection()
        {
            // The null check lets DestroyConnection run when a first auto-connection fails before
            // any driver was chosen.
            if (_currentDriver != null)
            {
                Disconnect();
            }
            
            _isConnectionCreated = false;
        }
        
        /// <summary>
        /// Returns an empty list, consistent with IsDiagnosticsSupported returning false.
        /// </summary>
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
            throw new NotSupportedException("Odometers are not supported for Ci4x00 Driver devices");
        }

        public bool IsOdometerSupported()
        {
            return false;
        }

        /////////////////////////
        //// Calibration ////
        /////////////////////////

        ///////////////////////////////////
        //// Spot Calibration
        
        public void ConnectForCalibration()
        {
            ConnectAndVerify();
        }

        public void DisconnectCalibration()
        {
            Disconnect();
        }

        /// <summary>
        /// Does nothing; calibration in PerformSpotCalibration is a single CalibrateStep call.
        /// </summary>
        public void CancelCurrentCalibration()
        {
        }
        
        public void PollForCalibration(ECalibrationType calibrationType)
        {
        }

        /////////////////////////
        //// Execution Helpers //
        /////////////////////////

        private string GetErrorCodeHex()
        {
            return "0x" + _currentDriver.GetLastErrorCode().ToString("X");
        }

        private string Execute(String cmd)
        {
            String result = _currentDriver.Execute(cmd);
            // An empty reply is treated as failure and turned into a logged exception built from
            // the driver's last error.
            if (StringUtils.IsEmpty(result))
            {
                throw CreateAndLogException(
                    _currentDriver.GetLastErrorString(),
                    GetErrorCodeHex(),
                    "Execute : " + cmd);
            }
            return result;
        }

        private const string ReadingModeOption = "Reading_Mode";
        private const string ReadingModeSettingButton = "Button";

        private const string ReadingModeSettingSoftware = "Software";

        /// <summary>
        /// Button mode is set before PollForMeasurement waits for data. Software mode is set before
        /// PerformMeasurement asks for a reading directly.
        /// </summary>
        private void SetReadingModeButton()
        {
            SetOption(ReadingModeOption, ReadingModeSettingButton);
        }

        private void SetOption(String setting, String option)
        {
            // A false return from the driver becomes a logged, thrown exception tagged "Set
            // Option".
            if (!_currentDriver.SetOption(setting, option))
            {
                throw CreateAndLogException(
                    _currentDriver.GetLastErrorString(),
                    GetErrorCodeHex(),
                    "Set Option");
            }
        }

        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            // Outcomes go to events, not return values. An unsupported type raises
            // CalibrateException without connecting, a failed step raises it with
            // LastInstrumentError, and success raises CalibrateSuccess. Every path that has tried
            // to connect disconnects before raising its event.
            try
            {
                // Validate calibration type
                if (!IsCalibrationSupported(calibrationType))
                {
                    // Checked before connecting, using the step list reported by _currentDriver.
                    CalibrateException.Invoke(calibrationType, new ApplicationException(string.Format("Calibration type [{0}] not supported", calibrationType)));
                    return;
                }

                ConnectForCalibration();
                bool success = _currentDriver.CalibrateStep(calibrationType.ToString());

                if (!success)
                {
                    // Called only for its effects of logging and setting LastInstrumentError,
                    // which is then passed to the event.
                    CreateAndLogException(
                        _currentDriver.GetLastErrorString(),
                        GetErrorCodeHex(),
                        "Calibrate");
                    DisconnectCalibration();
                    CalibrateException(calibrationType, LastInstrumentError);
                    return;
                }
                DisconnectCalibration();
                CalibrateSuccess(calibrationType);
            }
            catch (Exception ex)
            {
                // Any exception, including a failed connect, still leads to a disconnect before
                // the event is raised.
                DisconnectCalibration();
                CalibrateException(calibrationType, ex);
            }
        }

        private void SetReadingModeSoftware()
        {
            SetOption(ReadingModeOption, ReadingModeSettingSoftware);
        }

        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            // The driver returns step names separated by semicolons. A type is supported only if
            // its enum name matches one of them exactly, including case. An empty step list splits
            // into a single empty string and matches nothing.
            String[] result = _currentDriver.GetCalSteps().Split(';');
            return result.Any(calStep => calibrationType.ToString() == calStep);
        }

        /// <summary>
        ///   Returns if calibration is required already
        /// </summary>
        public bool IsCalibrationRequired()
        {
            // Opens the instrument itself, and the finally block closes it even when the status
            // query throws.
            ConnectAndVerify();
            try
            {
                return IsCalibrationRequiredAlreadyConnected();
            }
            finally
            {
                Disconnect();
            }
        }

        public bool IsCalibrationRequiredAlreadyConnected()
        {
            // Any non-zero calibration status means calibration is required. This method expects
            // the instrument to be open already.
            return _currentDriver.GetCalStatus() != 0;
        }
        
        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return EInstrumentActivationType.Direct;
        }
        
        public event CalibrationComplete CalibrateSuccess;
        public event CalibrationComplete CalibrateFail;
        public event CalibrationError CalibrateException;

        /////////////////////////
        //// Verify Calibration /

        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify calibration is not supported for Ci4x00 Driver devices");
        }

        public event VerifyComplete VerifyComplete;

        /////////////////////////
        //// Measurements ///////

        ///////////////////////////////////
        //// Spot Measurement
        public EInstrumentActivationType GetMeasurementActivationType()
        {
            // A reading can be started from software (PerformMeasurement) or by waiting for the
            // instrument to have data (PollForMeasurement).
            return EInstrumentActivationType.UserOrDirect;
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
            // Only stops the wait loop in PollForMeasurement. PerformMeasurement resets the flag
            // and never checks it.
            _isMeasCancelled = true;
        }

        /// <summary>
        /// Uses whatever connection ConnectForMeasurement opened; it does not connect or disconnect
        /// by itself. Results and failures go to MeasurementSuccess or MeasurementError instead of
        /// being thrown.
        /// </summary>
        public void PerformMeasurement()
        {

            _isMeasCancelled = false;
            try
            {
                SetReadingModeSoftware();
                if (!_currentDriver.Measure())
                {
                    MeasurementError(CreateAndLogException(
                        _currentDriver.GetLastErrorString(),
                        GetErrorCodeHex(),
                        "Measure"));
                    return;
                }

                MeasurementSuccess(GetMeasurementResult());
            }
            catch (Exception ex)
            {
                MeasurementError(ex);
            }
        }

        public void PollForMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                // Blocks, checking IsDataReady every MeasurementPollingInterval until data arrives
                // or the cancel flag is set. For example, data ready on the fourth check means
                // three 250 ms sleeps. Like PerformMeasurement, it neither connects nor
                // disconnects.
                SetReadingModeButton();

                while (!_isMeasCancelled && !_currentDriver.IsDataReady())
                {
                    _sleep.SleepMS(MeasurementPollingInterval);
                }
                // Cancellation is checked before errors, so a cancelled wait raises only
                // MeasurementCancelled.
                if (_isMeasCancelled)
                {
                    MeasurementCancelled();
                    return;
                }
                // Data being ready is not enough on its own; a non-zero last error code still
                // turns the reading into MeasurementError.
                if (_currentDriver.GetLastErrorCode() != 0)
                {
                    MeasurementError(CreateAndLogException(
                        _currentDriver.GetLastErrorString(),
                        GetErrorCodeHex(),
                        "Measure"));
                    return;
                }

                MeasurementSuccess(GetMeasurementResult());
            }
            catch (Exception ex)
            {
                MeasurementError(ex);
            }
        }

        private IMeasurement GetMeasurementResult()
        {
            // Reads every spectral set, with one value per wavelength index; each wavelength value
            // also comes from the driver.
            int wavelengthCount = _currentDriver.GetWavelengthCount();
            int numSpectralCurves = _currentDriver.GetSpectralSetCount();
            List<ISpectralCurve> specCurvesList = new List<ISpectralCurve>();
            for (int setNum = 0; setNum < numSpectralCurves; setNum++)
            {
                List<ISpectralValue> specValsList = new List<ISpectralValue>();
                for (int wavelengthNum = 0; wavelengthNum < wavelengthCount; wavelengthNum++)
                {
                    specValsList.Add(new SpectralValue(
                            _currentDriver.GetWavelengthValue(wavelengthNum),
                            _currentDriver.GetSpectralData(setNum, wavelengthNum)));
                }

                // Only sets named SPIN (included) or SPEX (excluded) are kept. Sets with other
                // names are read but dropped.
                if (_currentDriver.GetSpectralSetName(setNum) == "SPIN")
                {
                    specCurvesList.Add(new SpectralCurve(SpectralGeometry.Included, specValsList));
                }
                else if (_currentDriver.GetSpectralSetName(setNum) == "SPEX")
                {
                    specCurvesList.Add(new SpectralCurve(SpectralGeometry.Excluded, specValsList));
                }
            }            
            
            // With no SPIN or SPEX set there is no curve to compute colour from, so the
            // measurement fails.
            if (specCurvesList.Count <= 0)
            {
                throw new Exception("No spectral data was found.");
            }
            
            // get gloss
            float glossValue = StringUtils.ToFloatEnglish((Execute(GetMeasurementGlossCommand)).Trim());
            // The gloss reply is parsed with English number rules and paired with the fixed 60
            // degree angle.
            GlossValue gloss = new GlossValue(GlossAngle, glossValue);
            Log.Info(String.Format("Measure Completed with Gloss Value: [{0}].",  glossValue));

            // get XYZLAB from reflectance
            XYZ xyz = _colorLib.ReflToXYZ(specCurvesList[0].Reflectance, EIllumObs.D65_10);
            // XYZ comes from the first kept curve, which is whichever of SPIN or SPEX comes first
            // in set order. Lab and RGB are derived from that XYZ, with D65/10 used for Lab.
            Lab lab = _colorLib.XYZtoCIELab(xyz, EIllumObs.D65_10);

            // get RGB from XYZ
            Color rgb = _colorLib.XYZtoRGB(xyz);

            // The serial number, plaque serial and version fields each send another command, so
            // building the result sends several more instrument commands.
            return new InstrumentMeasurement(specCurvesList,
                                             DateTime.Now,
                                             gloss,
                                             0,      //Haze is not supported by Ci4x0
                                             lab,
                                             xyz,
                                             InstrumentType.Ci4x00.ToString(),
                                             GetSerialNumber(),
                                             GetCalPlaqueSerialNumber(),
                                             GetBootVersion(),
                                             GetFirmwareVersion(),
                                             EIllumObs.D65_10,
                                             rgb,
                                             false,  // does not support dominant color extraction
                                             null,  // does not support dominant color extraction
                                             null);  // does not support dominant color extraction
        }

        private string GetBootVersion()
        {
            // Each version getter sends "version get" and picks one space-separated token: index 1
            // is the model, 2 the boot version and 3 the firmware version. For example, the reply
            // "a b c d" gives model b, boot c and firmware d.
            return Execute(GetVersionInfoCommand).Split(' ')[2];
        }

        private string GetCalPlaqueSerialNumber()
        {
            // Returns the reply text unchanged as the plaque serial number.
            return Execute(GetCalPlaqueSerialCommand);
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for Ci4x00Driver devices");
        }

        public event MeasurementSuccess MeasurementSuccess;
        public event MeasurementError MeasurementError;
        public event System.Action MeasurementCancelled;

        /// <summary>
        /// Passed to SleepMS between IsDataReady checks in PollForMeasurement.
        /// </summary>
        private const int MeasurementPollingInterval = 250;
        private const string GetVersionInfoCommand = "version get";
        private const string GetCalPlaqueSerialCommand = "calplaque get serial";
        private const string GetMeasurementGlossCommand = "meas get gloss";
        private const string GetCalPlaqueSpinValuesCommand = "calplaque get spin";
        /// <summary>
        /// Fixed angle attached to every gloss value, since the gloss reply supplies only the
        /// number.
        /// </summary>
        private const float GlossAngle = 60f;

        ///////////////////////////////////////////////
        //// Instrument Information
        /////////////////////////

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
            // Read straight from the driver, without sending a text command.
            return _currentDriver.GetSerialNum();
        }

        public string GetFirmwareVersion()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[3];
        }

        public string GetModelNumber()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[1];
        }

        #region Cal Plaques
       
        public double[] GetCalibrationPlaqueValues()
        {
            // One of the calibration plaque tile values has a value of over 1
            //  This function is intentionally returning values from the instrument
            //   with no validation or special parsing
            ConnectForInstrumentInformation();
            // Opens the instrument, sends one query and closes it again in the finally block. The
            // values are split on single spaces and converted with English number rules.
            try
            {
                string value = Execute(GetCalPlaqueSpinValuesCommand);
                Log.InfoFormat("Result of GetCalPlaqueSpinValuesCommand: {0}", value);
                string[] valueArray = value.Split(' ');
                // A count other than 33 is only logged; all tokens are still converted and
                // returned.
                if (valueArray.Length != 33)
                {
                    Log.Error(String.Format("The get calibration plaque values command has returned an invalid number of results.  Expecting 33 values, got {0} values.", valueArray.Length));
                }
                double[] valueDoubleArray = new double[valueArray.Length];
                for (int i = 0; i < valueArray.Length; i++)
                {
                    valueDoubleArray[i] = StringUtils.ToDoubleEnglish(valueArray[i].Trim());
                }
                return valueDoubleArray;
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            // done this way to guarantee matching values of the separate calls are used
            double[] cp = GetCalibrationPlaqueValues();
            double[] cp31 = new double[31];
            // Drops the first value and keeps the next 31, which against the 33-entry wavelength
            // list are 400 to 700. Fewer than 32 values make Array.Copy throw.
            Array.Copy(cp, 1, cp31, 0, 31);
            // Plaque colour is always computed under D65/10, the value of
            // CalibrationPlaqueIlluminantObserver.
            XYZ xyz = _colorLib.ReflToXYZ(cp31, CalibrationPlaqueIlluminantObserver);
            Lab lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            return new XYZLAB(xyz, lab);
        }

        /// <summary>
        /// 33 wavelengths from 390 to 710 in steps of 10, one per value expected from the cal
        /// plaque spin command.
        /// </summary>
        private readonly string[] _calibrationWavelengths = new[] {"390",
    "400","410","420","430","440","450","460","470","480","490",
    "500","510","520","530","540","550","560","570","580","590",
    "600","610","620","630","640","650","660","670","680","690","700", "710" };

        #endregion

        public string[] GetCalibrationWavelengths()
        {
            // Returns the field itself, so a caller that changes the array changes what later
            // callers see.
            return _calibrationWavelengths;
        }

        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Ci4x00Driver devices");
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Ci4x00Driver devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Ci4x00Driver devices");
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

        public bool IsTransformSupported()
        {
            // Support is asked of the chosen driver, while the transform methods below report no
            // transforms: the list is empty, no transform is active and setting one returns false.
            return _currentDriver.IsTransformSupported();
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

        /// <summary>
        /// One logger shared by every instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(Ci4X00Driver));
    }
}
