/*
 * Drives a spot colour instrument through one of three IXDS4Driver back ends and exposes it
 * through the IWombatDriver and ISupportedDriver contracts. CreateAutoConnection tries the back
 * ends in turn and keeps the first that connects in _currentDriver. Later calibration, measurement
 * and information calls all go through _currentDriver, and most of them open the link, do their
 * work and close it again. Outcomes are mostly reported through events rather than return values.
 * Back-end failures become exceptions in CreateAndLogException, which also stores them in
 * LastInstrumentError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using InstrumentDrivers.Virtual;
using log4net;
using SoldaTix.ProductOptions;
using InstrumentDrivers.Measurement;
using SoldaTix;
using SoldaTix.Utility;
using Color = System.Drawing.Color;
using StringUtils = SoldaTix.Utility.StringUtils;

namespace InstrumentDrivers.Ci5x
{
    /// <summary>
    /// Acts both as the driver provider and as the spot driver it provides, since
    /// GetSpotMeasurementDriver hands back this same instance.
    /// </summary>
    internal class Ci5XDriver : IWombatDriver, ISupportedDriver
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Ci5XDriver));

        /// <summary>
        /// The three back ends, in the order CreateAutoConnection tries them; whichever connects
        /// first becomes _currentDriver and the others are left disconnected.
        /// </summary>
        private readonly IXDS4Driver _ci51XDS4;
        private readonly IXDS4Driver _ci52XDS4;
        private readonly IXDS4Driver _ci52SWSXDS4;
        private readonly ColorLibWrapper.IColorLib _colorLib;
        private readonly ISleep _sleep;
        private readonly SpectralWriter _spectralWriter;
        /// <summary>
        /// Stays null until CreateAutoConnection succeeds; the public operations dereference it
        /// directly, so a connection must be created before they are called.
        /// </summary>
        private IXDS4Driver _currentDriver;
        private bool _isConnectionCreated;
        /// <summary>
        /// Cancellation flags set by the Cancel methods and cleared at the start of each poll or
        /// perform call; the polling loops check them once per sleep interval.
        /// </summary>
        private bool _isCalCancelled;
        private bool _isMeasCancelled;

        private const string ConnectionMethodSetting = "Connection_Method";
        private const string ReadingModeOption = "Reading_Mode";
        private const string ReadingModeSettingPressure = "Pressure";
        private const string ReadingModeSettingSoftware = "Software";
        /// <summary>
        /// Milliseconds passed to _sleep.SleepMS between status checks, so a pending operation is
        /// polled four times per second.
        /// </summary>
        private const int MeasurementPollingInterval = 250;
        private const int CalibrationPollingInterval = 250;
        /// <summary>
        /// Compared against GetCalProgress, GetCalStatus and GetLastErrorCode: 0 means done or OK,
        /// 1 means calibration still running, and any other value is treated as a failure.
        /// </summary>
        private const int StatusOK = 0;
        private const int StatusPending = 1;
        private const string GetVersionInfoCommand = "version get";
        private const string GetCalPlaqueSerialCommand = "calplaque get serial";
        private const string GetCalPlaqueSpinValuesCommand = "calplaque get spin";
        private const string GetMeasurementGlossCommand = "meas get gloss";
        /// <summary>
        /// Used for the plaque conversion and for every measurement conversion, so plaque targets
        /// and measured Lab values are computed under the same illuminant and observer.
        /// </summary>
        private const ColorLibWrapper.ColorSpace.EIllumObs CalibrationPlaqueIlluminantObserver = ColorLibWrapper.ColorSpace.EIllumObs.D65_2;
        private const float GlossAngle = 60.0f; // Ci5x has a fixed 60 degree gloss angle.

        /// <summary>
        /// Holds the name of the transform that was active before CacheAndThenTurnOffTransform, so
        /// the calibration paths can put it back afterwards.
        /// </summary>
        private string _transformCache;
        /// <summary>
        /// Static, so IsDataReady calls are serialized across every instance of this class, not
        /// only within one driver object.
        /// </summary>
        private static readonly object PollingLock = new object();

        internal Ci5XDriver()
            : this(new Ci5100XDS4Driver(), 
            new Ci5200XDS4Driver(), 
            new Ci5200XDS4SWSDriver(), 
            new ColorLibWrapper.ColorLib(), 
            new ThreadSleep(),
            new SpectralWriter())
        {            
        }
        /// <summary>
        /// 33 wavelengths from 390 to 710 nm in 10 nm steps, the same count that
        /// GetCalibrationPlaqueValues expects from the plaque reply.
        /// </summary>
        private readonly string[] _calibrationWavelengths = { "390", "400", "410", "420", "430", "440", "450", "460", "470", "480", "490", "500", "510", "520", "530", "540", "550", "560", "570", "580", "590", "600", "610", "620", "630", "640", "650", "660", "670", "680", "690", "700", "710" };


        /// <summary>
        /// Every collaborator is injected, so back ends, colour maths, sleeping and spectral
        /// recording can be replaced; the parameterless constructor supplies the real
        /// implementations.
        /// </summary>
        internal Ci5XDriver(IXDS4Driver ci51,
            IXDS4Driver ci52,
            IXDS4Driver ci52SWS,
            ColorLibWrapper.IColorLib colorLib,
            ISleep sleep,
            SpectralWriter spectralWriter)
        {
            _ci51XDS4 = ci51;
            _ci52XDS4 = ci52;
            _ci52SWSXDS4 = ci52SWS;
            _colorLib = colorLib;
            _sleep = sleep;
            _spectralWriter = spectralWriter;

            _currentDriver = null;
            LastInstrumentError = null;
            _isConnectionCreated = false;
            _isCalCancelled = false;
            _isMeasCancelled = false;
        }

        public Exception LastInstrumentError { get; private set; }

        #region ISupportedDriver

        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType>
            {
                InstrumentType.Ci5x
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

        #endregion
        #region IConnectable

        public bool IsConnectionCreated()
        {
            return _isConnectionCreated;
        }

        /// <summary>
        /// The CI5x driver does not have the ability to interrogate a connection and find the part number
        /// so its only possible to go in blind
        /// </summary>
        /// <param name="instrumentType"></param>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            // The back ends cannot report which model is attached, so only the single supported
            // type is accepted and anything else fails before any link is touched.
            if (instrumentType != InstrumentType.Ci5x)
            {
                var message = String.Format("Attempted to create a connection for an instrument [{0}] not supported by the Ci5x Driver", instrumentType);
                Log.Error(message);
                throw new ApplicationException(message);
            }

            // All three are disconnected first because Connect returns true at once for an
            // already-open link, which would otherwise pick a back end without really probing it.
            _ci51XDS4.Disconnect();
            _ci52XDS4.Disconnect();
            _ci52SWSXDS4.Disconnect();

            // The order matters: the first back end that connects wins and the later ones are
            // never tried.
            if (Connect(_ci51XDS4))
            {
                _currentDriver = _ci51XDS4;
            }
            else if (Connect(_ci52XDS4))
            {
                _currentDriver = _ci52XDS4;
            }
            else if (Connect(_ci52SWSXDS4))
            {
                _currentDriver = _ci52SWSXDS4;
            }
            else
            {
                // When no back end connects, each one's last error is logged, the connection state
                // is reset and a connection failure is thrown.
                string msg = String.Format("Failed to connect using Ci51 driver with driver error [{0}] and error code [{1}]",
                                          _ci51XDS4.GetLastErrorString(), _ci51XDS4.GetLastErrorCode());
                Log.Error(msg);

                msg = String.Format("Failed to connect using Ci52 driver with driver error [{0}] and error code [{1}]",
                                          _ci52XDS4.GetLastErrorString(), _ci52XDS4.GetLastErrorCode());
                Log.Error(msg);

                msg = String.Format("Failed to connect using Ci52 driver with driver error [{0}] and error code [{1}]",
                                          _ci52SWSXDS4.GetLastErrorString(), _ci52SWSXDS4.GetLastErrorCode());
                Log.Error(msg);

                DestroyConnection();

                
                throw new ConnectionFailedException ("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            // The connection is marked as created and then closed again; each later operation
            // reopens it through ConnectAndVerify or Connect.
            _isConnectionCreated = true;

            Disconnect();

        }

        private void Disconnect()
        {
            _currentDriver.Disconnect();
        }

        private void ConnectAndVerify()
        {
            // Turns a failed connect into an exception built from the current back end's error
            // text and hex error code.
            if(_currentDriver.Connect() == false)
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(),
                                                GetErrorCodeHex(),
                                                "Connect");
            }
        }


        /// <summary>
        /// There is no stored connection to reuse, so this runs the same probing as
        /// CreateAutoConnection.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            CreateAutoConnection(instrumentType);
        }

        public bool IsConnected()
        {
            return _currentDriver.IsConnected();
        }

        public void DestroyConnection()
        {
            if (_currentDriver != null)
            {
                Disconnect();
            }

            _isConnectionCreated = false;
        }
        #endregion

        #region IDiagnosable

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
            throw new NotSupportedException("Odometers are not supported for Ci5x Driver devices");
        }

        public bool IsOdometerSupported()
        {
            return false;
        }
        #endregion

        #region Calibration

        /// <summary>
        /// Open the connection and setup the instrument for calibration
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
        /// The flag is set before the connection check so that a running PollForCalibration loop
        /// still stops; the abort command is sent only while the link is open.
        /// </summary>
        public void CancelCurrentCalibration()
        {
            _isCalCancelled = true;

            if (_currentDriver.IsConnected() == false)
            {
                return;
            }

            _currentDriver.AbortCalibration();
        }

        /// <summary>
        /// Opens the link, switches to pressure reading mode, turns the transform off, starts the
        /// step and polls progress until it leaves the pending state or is cancelled. It then
        /// restores the transform and raises success or exception; the finally block always
        /// disconnects.
        /// </summary>
        public void PollForCalibration(ECalibrationType calibrationType)
        {
            _isCalCancelled = false;
            // Records whether the transform is currently switched off, so the catch block knows
            // whether it still has to restore it after an exception.
            bool isTransformOff = false;
            try
            {
                // This check queries _currentDriver before ConnectForCalibration opens the link.
                if (!IsCalibrationSupported(calibrationType))
                {
                    
                    CalibrateException.Invoke(calibrationType, new ApplicationException(String.Format("Calibration type [{0}] not supported", calibrationType)));
                    return;
                }

                ConnectForCalibration();

                SetReadingModePressure();
                CacheAndThenTurnOffTransform();
                isTransformOff = true;
                _currentDriver.CalibrateStep(calibrationType.ToString());

                int calProgress = _currentDriver.GetCalProgress();

                // Loops only while progress reads 1 and no cancel has arrived; for example, a read
                // of 1, 1, 0 sleeps 500 ms in total and leaves calProgress at 0.
                while (!_isCalCancelled && (calProgress == StatusPending))
                {
                    _sleep.SleepMS(CalibrationPollingInterval);
                    calProgress = _currentDriver.GetCalProgress();
                }

                // The transform is restored before the cancel and status checks, so every exit
                // after the loop leaves the instrument's transform as it was.
                TurnTransformBackOnFromCache();
                isTransformOff = false;
                
                // A cancelled calibration returns quietly; neither CalibrateSuccess nor
                // CalibrateException is raised.
                if (_isCalCancelled)
                {
                    return;
                }

                if (calProgress != StatusOK)
                {
                    // The returned exception is discarded here; the call is made so that it sets
                    // LastInstrumentError, which is then passed to the event.
                    CreateAndLogException(_currentDriver.GetLastErrorString(),
                                                GetErrorCodeHex(),
                                                "Calibrate " + calibrationType);
                    CalibrateException.Invoke(calibrationType, LastInstrumentError);
                    return;
                }

                CalibrateSuccess.Invoke(calibrationType);
                return;
            }
            catch (Exception e)
            {
                // A failed restore is only logged, so the original exception e is still the one
                // passed to CalibrateException.
                if (isTransformOff)
                {
                    try
                    {
                        TurnTransformBackOnFromCache();
                    }
                    catch (Exception restoreError)
                    {
                        Log.Error("The cached transform could not be restored.", restoreError);
                    }
                }
                CalibrateException.Invoke(calibrationType, e);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the link never stays open
                // after polling.
                DisconnectCalibration();
            }
        }

        private void SetReadingModePressure()
        {
            SetOption(ReadingModeOption, ReadingModeSettingPressure);
        }

        private void SetReadingModeSoftware()
        {
            SetOption(ReadingModeOption, ReadingModeSettingSoftware);
        }

        /// <summary>
        /// Works on a given back end rather than _currentDriver, because during auto-connection no
        /// current back end has been chosen yet.
        /// </summary>
        private void SetOption(IXDS4Driver driver, string setting, string option)
        {
            if (driver.SetOption(setting, option) == false)
            {
                throw CreateAndLogException(driver.GetLastErrorString(),
                                                "0x" + driver.GetLastErrorCode().ToString("X"),
                                                "Set Option");
            }
        }

        private void SetOption(string setting, string option)
        {
            if (_currentDriver.SetOption(setting, option) == false)
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(),
                                                GetErrorCodeHex(),
                                                "Set Option");
            }
        }
        /// <summary>
        /// Runs a calibration step synchronously: the boolean result of CalibrateStep decides the
        /// outcome, without progress polling.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            _isCalCancelled = false;
            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    CalibrateException.Invoke(calibrationType, new ApplicationException(String.Format("Calibration type [{0}] not supported", calibrationType)));
                    return;
                }

                ConnectForCalibration();

                SetReadingModePressure();
                CacheAndThenTurnOffTransform();
                if (_currentDriver.CalibrateStep(calibrationType.ToString()) == false)
                {
                    CreateAndLogException(_currentDriver.GetLastErrorString(),
                                                GetErrorCodeHex(),
                                                "Calibrate");
                    // The restore that follows does not depend on this disconnect having kept the
                    // link open, because GetActiveTransform and SetActiveTransform each call
                    // Connect themselves.
                    DisconnectCalibration();
                    CalibrateException.Invoke(calibrationType, LastInstrumentError);
                    TurnTransformBackOnFromCache();
                    return;
                }

                TurnTransformBackOnFromCache();
                DisconnectCalibration();
                CalibrateSuccess.Invoke(calibrationType);
            }
            catch (Exception e)
            {
                DisconnectCalibration();
                CalibrateException.Invoke(calibrationType, e);
            }
        }

        /// <summary>
        /// Tries each connection method the back end offers, in the order given, and stops at the
        /// first one that connects. For example, an option list "A;B" sets A and connects, and only
        /// if that fails sets B and tries again.
        /// </summary>
        private bool Connect(IXDS4Driver driver)
        {
            if(driver.IsConnected())
            {
                return true;
            }           
          
            // The setting options come back as one ';'-separated string.
            string[] connectionMethods = driver.GetSettingOptions(ConnectionMethodSetting).Split(';');
            foreach (var connectionMethod in connectionMethods)
            {
                // A rejected option throws, which ends the probing of this back end and propagates
                // out of CreateAutoConnection.
                SetOption(driver, ConnectionMethodSetting, connectionMethod);
                var stopwatch = Stopwatch.StartNew();

                var connectionSuccessful = driver.Connect();
                stopwatch.Stop();
            
                if (connectionSuccessful)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits the back end's ';'-separated step list and looks for an exact, case-sensitive
        /// match with the enum member's name.
        /// </summary>
        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            return _currentDriver.GetCalSteps().Split(';').Any(calStep => calibrationType.ToString() == calStep);
        }

        /// <summary>
        /// Opens the link for a single status read; the finally block closes it even if the read
        /// throws.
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
            // Any status other than 0 counts as needing calibration.
            return _currentDriver.GetCalStatus() != StatusOK;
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
        /// <summary>
        /// No current support for Verify on the Ci5x
        /// </summary>
        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify Calibration is not supported for Ci5x Driver devices");
        }

        public event VerifyComplete VerifyComplete;

        #endregion Calibration

        #region Measurement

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
        /// Measures immediately in software reading mode. It does not open the link itself, so
        /// ConnectForMeasurement must come first; every failure is reported through
        /// MeasurementError.
        /// </summary>
        public void PerformMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                SetReadingModeSoftware();
                if (_currentDriver.Measure() == false)
                {
                    MeasurementError(CreateAndLogException(_currentDriver.GetLastErrorString(),
                                            GetErrorCodeHex(),
                                            "Measure")
                        );
                    return;
                }
                MeasurementSuccess(GetMeasurementResult());
            }
            catch(Exception e)
            {
                MeasurementError(e);
            }
        }

        /// <summary>
        /// Waits for an externally triggered reading in pressure mode. Stale data is drained first,
        /// then data readiness is polled every 250 ms until data arrives or a cancel is requested.
        /// </summary>
        public void PollForMeasurement()
        {
            // Done before the cancel flag is reset and the loop starts, so a reading left over
            // from an earlier trigger is not reported as the new one.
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
                    MeasurementCancelled();
                    return;
                }

                // Data being ready is not enough: a nonzero last error code from the back end
                // turns the reading into an error.
                if (_currentDriver.GetLastErrorCode() != StatusOK)
                {
                    MeasurementError(CreateAndLogException(_currentDriver.GetLastErrorString(),
                                            GetErrorCodeHex(),
                                            "Measure"));
                    return;
                }

                MeasurementSuccess(GetMeasurementResult());
            }
            catch (Exception e)
            {
                MeasurementError(e);
            }
        }

        /// <summary>
        /// An empty reply counts as failure and raises an exception carrying the back end's error
        /// text and code; otherwise the raw reply is returned untrimmed.
        /// </summary>
        private string Execute(string cmd)
        {
            string result = _currentDriver.Execute(cmd);

            if (StringUtils.IsEmpty(result))
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(),
                                                GetErrorCodeHex(),
                                                "Execute : " + cmd);
            }

            return result;
        }

        /// <summary>
        /// To ensure that the instrument does not have unpolled data, the code below is put into place.
        /// </summary>
        private void ClearBufferedMeasurement()
        {
            if (IsMeasurementDataReady())
            {
                // The returned value is discarded; only the read itself is wanted here.
                _currentDriver.GetSpectralData(0, 0);
            }
        }

        private bool IsMeasurementDataReady()
        {
            lock (PollingLock)
            {
                return _currentDriver.IsDataReady();
            }
        }

        /// <summary>
        /// Builds one curve per spectral set, pairing wavelength j with data (i, j). Only sets
        /// named SPIN or SPEX are kept, as included or excluded geometry, and other sets are
        /// skipped. It then derives colorimetry, reads gloss and gathers instrument details into a
        /// single measurement.
        /// </summary>
        private IMeasurement GetMeasurementResult()
        {

            int wavelengthCount = _currentDriver.GetWavelengthCount();

            int numSpectralSets = _currentDriver.GetSpectralSetCount();

            var curveList = new List<ISpectralCurve>();

            for (int i = 0; i < numSpectralSets; i++)
            {
                var spectralValues = new List<ISpectralValue>();
                for (int j = 0; j < wavelengthCount; j++)
                {
                    spectralValues.Add(new SpectralValue(_currentDriver.GetWavelengthValue(j), _currentDriver.GetSpectralData(i, j)));
                }
                if (_currentDriver.GetSpectralSetName(i) == "SPIN")  // specular included
                {
                    curveList.Add(new SpectralCurve(SpectralGeometry.Included, spectralValues));
                }
                else if (_currentDriver.GetSpectralSetName(i) == "SPEX")  // specular excluded
                {
                    curveList.Add(new SpectralCurve(SpectralGeometry.Excluded, spectralValues));
                }
            }

            // Throws when no SPIN or SPEX set was found; the exception reaches the caller's
            // MeasurementError handler.
            if (curveList.Count <= 0)
                throw new Exception("No spectral data was found.");

            // Grab xyz value
           ColorLibWrapper.ColorSpace.XYZ xyzValue = _colorLib.ReflToXYZ(curveList[0].Reflectance, CalibrationPlaqueIlluminantObserver);

            // Lab and RGB both come from the XYZ of curveList[0], which is whichever SPIN or SPEX
            // set the instrument listed first, computed under D65/2.
            ColorLibWrapper.ColorSpace.Lab enteredLab = _colorLib.XYZtoCIELab(xyzValue, CalibrationPlaqueIlluminantObserver);
            Color rgb = _colorLib.XYZtoRGB(xyzValue);

            // The gloss reply is trimmed and parsed in English number format, so a reply of "12.5"
            // becomes 12.5f, which is then paired with the fixed 60 degree angle.
            float glossValue = StringUtils.ToFloatEnglish(Execute(GetMeasurementGlossCommand).Trim());
            
            Log.Info(String.Format("Measure Completed with Gloss Value: [{0}].", glossValue));
            
            var gloss = new GlossValue(GlossAngle, glossValue); 

            // Spectral and gloss data are written out only while recording is switched on.
            if (_spectralWriter.RecordDataActive)
            {
                _spectralWriter.WriteSpectralData(curveList, gloss);
            }

            // Serial, plaque serial and the two version strings are each fetched from the
            // instrument again here, so the version command runs twice per measurement.
            return new InstrumentMeasurement(curveList,
                                             DateTime.Now,
                                             gloss,                                             
                                             0,
                                             enteredLab,
                                             xyzValue,
                                             InstrumentType.Ci4x00.ToString(),
                                             GetSerialNumber(),
                                             GetCalPlaqueSerialNumber(),
                                             GetBootVersion(),
                                             GetFirmwareVersion(),
                                             CalibrationPlaqueIlluminantObserver,
                                             rgb);
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for Ci5xDriver devices");
        }

        public event MeasurementSuccess MeasurementSuccess;
        public event MeasurementError MeasurementError;
        public event Action MeasurementCancelled;

        #endregion Measurement

        #region InstrumentInfomation

        /// <summary>
        /// Open the connection and setup the instrument to retrieve data about it from the device
        /// </summary>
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
            return _currentDriver.GetSerialNum();
        }

        /// <summary>
        /// The version reply is split on single spaces. Token 1 is the model, token 2 the boot
        /// version and token 3 the firmware; token 0 is not used. For example, "a b c d" gives
        /// model "b", boot "c" and firmware "d".
        /// </summary>
        public string GetBootVersion()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[2];
        }

        public string GetFirmwareVersion()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[3];
        }

        public string GetModelNumber()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[1];
        }

        public string GetCalPlaqueSerialNumber()
        {
            return Execute(GetCalPlaqueSerialCommand);
        }

        /// <summary>
        /// Opens and closes the link itself and parses the space-separated reply into doubles with
        /// English formatting. A count other than 33 is only logged, and every token present is
        /// still parsed.
        /// </summary>
        public double[] GetCalibrationPlaqueValues()
        {
            ConnectForInstrumentInformation();
            try
            {
                var resultStr = Execute(GetCalPlaqueSpinValuesCommand);
                Log.InfoFormat("Result of GetCalPlaqueSpinValuesCommand: {0}", resultStr);
                string[] resultStrArr = resultStr.Split(' ');
                if (resultStrArr.Length != 33)
                {
                    Log.Error(String.Format("The get calibration plaque values command has returned an invalid number of results.  Expecting 33 values, got {0} values.", resultStrArr.Length));
                }
                double[] resultArray = new double[resultStrArr.Length];
                for (int i = 0; i < resultStrArr.Length; i++)
                {
                    resultArray[i] = StringUtils.ToDoubleEnglish(resultStrArr[i].Trim());
                }
                return resultArray;
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        /// <summary>
        /// Copies entries 1 to 31 of the plaque values as reflectance, skipping index 0. With 33
        /// values, indices 0 and 32 are left out. The reflectance is converted to XYZ and then Lab
        /// under D65/2.
        /// </summary>
        public ColorLibWrapper.ColorSpace.XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            double[] spinValues = GetCalibrationPlaqueValues();

            double[] spinReflArray = new double[31];
            System.Array.Copy(spinValues, 1, spinReflArray, 0, 31);
            ColorLibWrapper.ColorSpace.XYZ plaqueXYZ = _colorLib.ReflToXYZ(spinReflArray, CalibrationPlaqueIlluminantObserver);
            ColorLibWrapper.ColorSpace.Lab plaqueLabTarget = _colorLib.XYZtoCIELab(plaqueXYZ, CalibrationPlaqueIlluminantObserver);
            return new ColorLibWrapper.ColorSpace.XYZLAB(plaqueXYZ, plaqueLabTarget);
        }

        public string[] GetCalibrationWavelengths()
        {
            return _calibrationWavelengths;
        }
        #endregion InstrumentInfomation

        #region Spot Size
        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Ci5xDriver devices");
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Ci5xDriver devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Ci5xDriver devices");
        }
        #endregion Spot Size

        #region Hardware Buttons

        public bool IsInstrumentInNormalPosition()
        {
            return true;
        }

        public void EnableBackgroundLights()
        {
            // Do nothing.
        }

        public void DisableBackgroundLights()
        {
            // Do nothing.
        }
        #endregion Hardware Buttons

        #region Unsupported Capabilities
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
        #endregion Unsupported Capabilities

        /// <summary>
        /// Maps the hex status code to a localized message and logs the command, code and back-end
        /// text. It stores an exception whose inner exception carries the code string, and returns
        /// it so callers can throw it or hand it to an event.
        /// </summary>
        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            var message = StatusCodeErrors.GetMessageForStatusCode(statusCode);
            Log.Error(String.Format("Error While Performing Command [{0}]: StatusCode[{1}]  Description[{2}]", cmd, statusCode, msg));
            LastInstrumentError = new Exception(message, new Exception(statusCode));
            return LastInstrumentError;
        }

        /// <summary>
        /// Formats the back end's last error code in upper-case hex with a 0x prefix, for example
        /// 26 becomes "0x1A", the form StatusCodeErrors looks up.
        /// </summary>
        private string GetErrorCodeHex()
        {
            return "0x" + _currentDriver.GetLastErrorCode().ToString("X");
        }

        public bool IsTransformSupported()
        {
            return _currentDriver.IsTransformSupported();
        }

        /// <summary>
        /// Connects without checking the result and reads the ';'-separated Transform options,
        /// dropping empty entries. It then removes a single entry spelled OFF, Off or off, in that
        /// order of preference, so "A;OFF;B" yields A and B.
        /// </summary>
        public IEnumerable<string> GetSupportedTransformations()
        {
            _currentDriver.Connect();

            var result = _currentDriver.GetSettingOptions("Transform").Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();

            var offIndex = result.IndexOf("OFF");
            
            if (offIndex == -1) 
            {
               offIndex = result.IndexOf("Off");

               if (offIndex == -1)
               {
                   offIndex = result.IndexOf("off");
               }           
            }

            if (offIndex != -1)
            {
               result.RemoveAt(offIndex);
            }

            return result;
        }

        // Gets the current transform on the instrument
        public string GetActiveTransform()
        {
            _currentDriver.Connect();
            return _currentDriver.GetOption("Transform");
        }

        // Sets the transform to be applied to the raw data from the instrument
        public bool SetActiveTransform(string transformName)
        {        
            // Connects without checking the result; a rejected transform name is logged and
            // reported through the false return value rather than an exception.
            _currentDriver.Connect();
            bool result = _currentDriver.SetOption("Transform", transformName);

            if (result == false)
            {
                Log.Error("The active transform on the device could not be set.");
                return result;
            }

            Log.Info(String.Format("The active transform on the device was set to [{0}].", transformName));
            

            return result;
        }

        /// <summary>
        /// Must be paired with TurnTransformBackOnFromCache; a second call before the restore would
        /// overwrite the cache with "OFF".
        /// </summary>
        public void CacheAndThenTurnOffTransform()
        {
            _transformCache = GetActiveTransform();
            SetActiveTransform("OFF");
        }

        /// <summary>
        /// Reapplies the cached transform name and then empties the cache; the return value of
        /// SetActiveTransform is ignored.
        /// </summary>
        public void TurnTransformBackOnFromCache()
        {
            SetActiveTransform(_transformCache);
            _transformCache = string.Empty;
        }
    }
}
