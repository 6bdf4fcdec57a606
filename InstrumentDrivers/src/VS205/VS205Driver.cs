/*
 * Drives a VS205 spectrophotometer through one of two XDS4 command drivers and exposes it as a
 * spot-measurement driver. CreateAutoConnection picks the driver that connects first and then
 * closes the link. After that, the public connect/disconnect pairs open it with ConnectAndVerify
 * and close it with Disconnect, and the remembered spot size and blink mode are pushed back to the
 * instrument as sessions start. Text commands go through Execute, which turns an empty reply or a
 * non-zero status suffix into a logged exception. The diagnostics, calibration, measurement and
 * information methods parse the replies and report through events.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Virtual;
using InstrumentDrivers.VS450;
using log4net;
using SoldaTix;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;

namespace InstrumentDrivers.VS205
{
    /// <summary>
    ///   Driver class for the VS205 instrument.
    /// </summary>
    internal class VS205Driver : IWombatDriver, ISupportedDriver
    {
        /// <summary>
        /// Targeting-light blink states. Only Slow and Fast are ever stored in _lastBlinkMode, and
        /// ResetBlinkMode sends nothing for the other two.
        /// </summary>
        internal enum EBlinkMode
        {
            Slow,
            Fast,
            Continuous,
            Off
        }

        #region Member Variables

        private bool _isConnectionCreated;
        /// <summary>
        /// True between ConnectForMeasurement and DisconnectMeasurement. While it is set, the
        /// spot-size setters leave the targeting ring alone instead of putting it in standby.
        /// </summary>
        private bool _isMeasuring;
        /// <summary>
        /// The two command drivers that CreateAutoConnection tries in order; whichever connects is
        /// kept in _currentDriver.
        /// </summary>
        private readonly IXDS4Driver _vs205XDS4;
        private readonly IXDS4Driver _vs450XDS4;
        /// <summary>
        /// Null until CreateAutoConnection succeeds. Nearly every instrument call goes through it,
        /// so connection setup must come first.
        /// </summary>
        private IXDS4Driver _currentDriver;
        private readonly IColorLib _colorLib;
        private readonly ISleep _sleep;
        private readonly SpectralWriter _spectralWriter;
        /// <summary>
        /// Spot size re-applied by SetLastSpecifiedSpotSize when a connection or measurement
        /// session starts. It begins as Large and every spot-size setter updates it.
        /// </summary>
        private ESpotSize _lastSpotSize;
        /// <summary>
        /// Blink mode that ResetBlinkMode sends again after each spot-size change. It starts as
        /// Slow.
        /// </summary>
        private EBlinkMode _lastBlinkMode;
        private static readonly ILog Log = LogManager.GetLogger(typeof(VS205Driver));
        /// <summary>
        /// Illuminant/observer used for every reflectance-to-XYZ and XYZ-to-Lab conversion here,
        /// for measurements and plaque values alike, so the two are comparable.
        /// </summary>
        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D50_2;
        private const float TwentyMinutes = 0.33f;

        #endregion Member Variables

        #region Instrument Commands

        /// <summary>
        /// Thirty-three labels from 390 to 710 in steps of 10, the same count
        /// GetCalibrationPlaqueValues expects from the instrument.
        /// </summary>
        private readonly string[] _calibrationWavelengths = new[] { "390", "400", "410", "420", "430", "440", "450", "460", "470", "480", "490", "500", "510", "520", "530", "540", "550", "560", "570", "580", "590", "600", "610", "620", "630", "640", "650", "660", "670", "680", "690", "700", "710" };
        /// <summary>
        /// Command strings are sent as they stand through Execute, and their replies may end in a
        /// status suffix that Execute checks.
        /// </summary>
        private const string QueryInstrumentPositionCommand = "00qp";
        private const string GetCurrentSpotSizeCommand = "03ap";
        private const string GetWhiteCalPlaqueValuesCommand = "02cg";
        private const string GetSoftwareVersionCommand = "sv";
        private const string GetVersionCommand = "v";
        private const string GetBootVersionCommand = "04gi";
        private const string GetCalPlaqueSerialNumberCommand = "01cg";
        private const string GetGlossValueCommand = "03gr";
        private const string SetTargetingRingStandbyCommand = "0ap";
        private const string SetTargetingLightFastBlinkCommand = "3tl";
        private const string SetWhiteReadingLampLowCommand = "0001rl";
        private const string SetReadingLightOffCommand = "00rl";
        private const string SetTargetingLightSlowBlinkCommand = "2tl";
        private const string GetTemperatureOfMeasurementIlluminatorCommand = "02dt";
        private const string GetTemperatureOfGlossIlluminatorCommand = "01dt";
        private const string GetLampEfficiencyCommand = "06ds";
        private const string VerifyWhiteCalibrationLargeOneLampCommand = "2vw";
        private const string VerifyWhiteCalibrationLargeTwoLampsCommand = "1vw";
        private const string GetDiagnosticInformationCommand = "02gi";
        private const string GetPowerOnTimeCommand = "02dg";

        // M.2. Get/Set/Query Lamp Mode
        private const string MeasurementModeOption = "Measurement_Mode";
        /// <summary>
        /// Values for the lamp-mode option. Dual is set for every measurement session; single is
        /// set only for the second reading of the texture measurement.
        /// </summary>
        private const string MeasurementModeSettingSingle = "Single_Lamp";
        private const string MeasurementModeSettingDual = "Dual_Lamp";

        // M.3. Get/Set/Query Measurement Area
        private const string MeasurementAreaOption = "Measurement_Area";
        /// <summary>
        /// Values for the measurement-area option, used by SetSmallSpotSize and SetLargeSpotSize.
        /// </summary>
        private const string MeasurementAreaSettingSmall = "Small";
        private const string MeasurementAreaSettingLarge = "Large";

        //Diagnostic Names
        private const string MaxTempDiagnostic = "MAX_TEMPERATURE";
        private const string NumMeasurementsDiagnostic = "NUMBER_OF_MEASUREMENTS";
        private const string TempRegSystemDiagnostic = "TEMPERATURE_REGULATION_SYSTEM";
        private const string LampLifeDiagnostic = "LAMP_LIFE";

        #endregion Instrument Commands

        #region Construction

        /// <summary>
        /// Default wiring with the real command drivers, color library, thread sleep and spectral
        /// writer. The other constructor accepts substitutes.
        /// </summary>
        internal VS205Driver() : this(new VS205XDS4Driver(), new VS450XDS4Driver(), new ColorLib(), new ThreadSleep(), new SpectralWriter()) { }

        /// <summary>
        /// Stores the collaborators and sets the starting state: no chosen driver, not created, not
        /// measuring, Large spot, Slow blink and no recorded error.
        /// </summary>
        internal VS205Driver(IXDS4Driver vs205XDS4, IXDS4Driver vs450XDS4, IColorLib colorLib, ISleep sleep, SpectralWriter spectralWriter)
        {
            _vs205XDS4 = vs205XDS4;
            _vs450XDS4 = vs450XDS4;
            _currentDriver = null;
            _colorLib = colorLib;
            _sleep = sleep;
            _isConnectionCreated = false;
            _isMeasuring = false;
            _lastSpotSize = ESpotSize.Large;
            _lastBlinkMode = EBlinkMode.Slow;
            LastInstrumentError = null;

            _spectralWriter = spectralWriter;
        }

        #endregion Construction

        #region ISupportedInstrument Members

        /// <summary>
        /// Set by the first CreateAndLogException overload and by a failed Gray calibration. The
        /// status-code path in Execute does not update it.
        /// </summary>
        public System.Exception LastInstrumentError { get; private set; }

        /// <summary>
        /// Only VS205 is reported, and this object serves as its own spot driver; portable devices
        /// are not supported.
        /// </summary>
        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType> { InstrumentType.VS205 };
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

        #endregion ISupportedInstrument Members

        #region IDriver Members

        public bool IsConnectionCreated()
        {
            return _isConnectionCreated;
        }

        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            // Any other instrument type is rejected before either command driver is touched.
            if (instrumentType != InstrumentType.VS205)
            {
                Log.Error(string.Format("Attempted to create a connection for a non VS205 instrument"));
                throw new ApplicationException(string.Format("Attempted to create a connection for a non VS205 instrument"));
            }

            _vs205XDS4.Disconnect();
            _vs450XDS4.Disconnect();
            // The VS205 driver is tried first, and the VS450 driver is used only when that attempt
            // fails.
            if (_vs205XDS4.Connect())
            {
                _currentDriver = _vs205XDS4;
            }
            else if (_vs450XDS4.Connect())
            {
                _currentDriver = _vs450XDS4;
            }
            else
            {
                // Both drivers' last errors are logged, so the cause of each failed attempt is
                // kept before the exception is thrown.
                var msg = string.Format("Failed to connect using vs205 driver with driver error [{0}] and error code [{1}]", _vs205XDS4.GetLastErrorString(), _vs205XDS4.GetLastErrorCode());
                Log.Error(msg);

                msg = string.Format("Failed to connect using vs205 driver with driver error [{0}] and error code [{1}]", _vs450XDS4.GetLastErrorString(), _vs450XDS4.GetLastErrorCode());
                Log.Error(msg);

                // Clears the created flag. On a first attempt _currentDriver is still null, so
                // nothing is disconnected; on a later attempt the previously chosen driver is.
                DestroyConnection();
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            // Pushes the remembered spot size to the chosen instrument. With the defaults this
            // sets Large, puts the targeting ring in standby and sends slow blink. A failure here
            // throws before the connection is marked created.
            SetLastSpecifiedSpotSize();
            _isConnectionCreated = true;
            // The link is closed again, and later operations reconnect on demand through
            // ConnectAndVerify.
            Disconnect();
        }

        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            CreateAutoConnection(instrumentType);
        }

        public bool IsConnected()
        {
            // Asks the chosen driver directly, so CreateAutoConnection must have succeeded before
            // this is called.
            return _currentDriver.IsConnected();
        }

        public void DestroyConnection()
        {
            // Disconnects only when a driver has been chosen; the created flag is cleared either
            // way.
            if (_currentDriver != null)
            {
                Disconnect();
            }
            _isConnectionCreated = false;
        }

        #endregion IDriver Members

        #region Diagnostics

        public List<IDiagnosticResult> RunDiagnostics()
        {
            // One connection is held for all the diagnostic commands and closed in the finally
            // block once the results are built.
            ConnectForInstrumentInformation();
            var diagnosticInformation = Execute(GetDiagnosticInformationCommand).Split(new[] { '\n' });
            for (var i = 0; i < diagnosticInformation.Length; i++) { diagnosticInformation[i] = diagnosticInformation[i].TrimAtCR(); }

            try
            {
                // The list order fixes the order of the results. The last two entries send more
                // commands, and the lamp life check waits 7 seconds twice through _sleep.
                return new List<IDiagnosticResult>
                {
                    GetMaxTemperatureDiagnostic(diagnosticInformation[2]),
                    GetNumberOfMeasrementsDiagnostic(diagnosticInformation[0]),
                    GetTemperatureRegulationSystemDiagnostic(),
                    GetLampLifeDiagnostic()
                };
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        private IDiagnosticResult GetLampLifeDiagnostic()
        {
            // Both verify-white commands run, each followed by a 7 second wait, before the lamp
            // efficiency is read.
            Execute(VerifyWhiteCalibrationLargeTwoLampsCommand);
            _sleep.SleepMS(7000);
            Execute(VerifyWhiteCalibrationLargeOneLampCommand); // Lamp efficiency test: measures the voltage produced by each lamp and how much that varies from the cal values.
            _sleep.SleepMS(7000);

            var lampEfficiency = Execute(GetLampEfficiencyCommand).TrimAtCR();

            // Only the first and last space-separated tokens are used, as left and right lamp. A
            // reply with a single token gives the same value for both.
            var resultData = lampEfficiency.Split(' ');

            var leftLampEfficiency = resultData.First();
            var rightLampEfficiency = resultData.Last();

            // Fractions become percentages. For a reply of 0.9 0.75 the values are about 90 and
            // 75, and the test fails because 75 is below 80.
            leftLampEfficiency = (leftLampEfficiency.ToFloatEnglish() * 100).ToStringEnglish();
            rightLampEfficiency = (rightLampEfficiency.ToFloatEnglish() * 100).ToStringEnglish();

            var extendedDataArray = new[] { leftLampEfficiency, rightLampEfficiency };
            // Passes only when both lamps are at least 80 percent, and testPassedSpecified marks
            // this verdict as present.
            var diagnosticData = new InstrumentDrivers.InstrumentDriverService.DiagnosticResultDTO
            {
                extendedData = extendedDataArray,
                testPassed = leftLampEfficiency.ToFloatEnglish() >= 80f && rightLampEfficiency.ToFloatEnglish() >= 80f,
                testPassedSpecified = true
            };
            return new DiagnosticResult(LampLifeDiagnostic, diagnosticData);
        }

        private IDiagnosticResult GetTemperatureRegulationSystemDiagnostic()
        {
            // Reads the two temperatures and reports them as they arrive. testPassed is fixed at
            // true, but testPassedSpecified is false, so no verdict is marked as given.
            var glossHoneycombTemperature = Execute(GetTemperatureOfGlossIlluminatorCommand).TrimAtCR();
            var lightSourceChamberTemperature = Execute(GetTemperatureOfMeasurementIlluminatorCommand).TrimAtCR();

            var extendedDataArray = new[] { glossHoneycombTemperature, lightSourceChamberTemperature };

            var diagnosticData = new InstrumentDrivers.InstrumentDriverService.DiagnosticResultDTO
            {
                extendedData = extendedDataArray,
                testPassed = true,
                testPassedSpecified = false
            };
            return new DiagnosticResult(TempRegSystemDiagnostic, diagnosticData);
        }

        private IDiagnosticResult GetNumberOfMeasrementsDiagnostic(string diagnosticInfo)
        {
            diagnosticInfo = diagnosticInfo.Split(' ').Last();
            var extendedDataArray = new[] { diagnosticInfo };
            var diagnosticData = new InstrumentDrivers.InstrumentDriverService.DiagnosticResultDTO
            {
                extendedData = extendedDataArray,
                testPassed = true,
                testPassedSpecified = false
            };
            return new DiagnosticResult(NumMeasurementsDiagnostic, diagnosticData);
        }

        private IDiagnosticResult GetMaxTemperatureDiagnostic(string diagnosticInfo)
        {
            var diagnosticData = diagnosticInfo.Split(' ');

            var honeycombTemp = diagnosticData[3];
            var chamberTemp = diagnosticData[5];

            var extendedDataArray = new[] { honeycombTemp, chamberTemp };

            var diagnosticDTO = new InstrumentDrivers.InstrumentDriverService.DiagnosticResultDTO
            {
                extendedData = extendedDataArray,
                testPassed = (honeycombTemp.ToFloatEnglish() <= 70 && chamberTemp.ToFloatEnglish() <= 70),   //AQA-1850:- adding these two conditions remove the hard coded value.
                testPassedSpecified = true
            };
            return new DiagnosticResult(MaxTempDiagnostic, diagnosticDTO);
        }

        public bool IsDiagnosticsSupported()
        {
            return true;
        }

        public InstrumentOdometers GetOdometers()
        {
            throw new NotSupportedException();
        }

        public bool IsOdometerSupported()
        {
            return false;
        }

        #endregion Diagnostics

        #region Calibration

        public void ConnectForCalibration()
        {
            ConnectAndVerify();
        }

        private void ConnectAndVerify()
        {
            // A refused connection becomes an exception with the driver's message and its error
            // code in hex, and that exception is also stored in LastInstrumentError.
            if (!_currentDriver.Connect())
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Connect");
            }
        }

        private string GetErrorCodeHex()
        {
            // Formats the driver's last error code in uppercase hex; for example, 255 gives 0xFF.
            return "0x" + _currentDriver.GetLastErrorCode().ToString("X");
        }

        /// <summary>
        /// Logs the failure and records it as LastInstrumentError, with the status code carried as
        /// the inner exception's message. Callers throw the returned value.
        /// </summary>
        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            Log.Error($"Error While Performing Command [{cmd}]: StatusCode[{statusCode}]  Description[{msg}]");
            LastInstrumentError = new Exception(msg, new Exception(statusCode));
            return LastInstrumentError;
        }

        /// <summary>
        /// Logs an exception that was already built and returns it unchanged. Unlike the other
        /// overload, it leaves LastInstrumentError as it was.
        /// </summary>
        private Exception CreateAndLogException(string cmd, Exception ex, string statusCode)
        {
            Log.Error($"Error While Performing Command [{cmd}]: StatusCode[{statusCode}]  Description[{ex.Message}]");
            return ex;
        }

        /// <summary>
        /// Restores slow blink only while the link is still up, then always calls Disconnect, so it
        /// can also follow a failed connect.
        /// </summary>
        public void DisconnectCalibration()
        {
            if (IsConnected())
            {
                SetTargetingLightSlowBlink();
            }
            Disconnect();
        }

        private void SetTargetingLightSlowBlink()
        {
            Execute(SetTargetingLightSlowBlinkCommand);
            _lastBlinkMode = EBlinkMode.Slow;
        }

        private void SetReadingLightOff()
        {
            Execute(SetReadingLightOffCommand);
        }

        public void CancelCurrentCalibration()
        {
            // The driver does not support canceling the calibration
        }

        /// <summary>
        /// Gray uses a verify-white check, and other types go through the driver's CalibrateStep.
        /// Results go out as events: CalibrateFail only for a Gray deltaE of 0.5 or more, and
        /// CalibrateException for anything thrown, including a failed CalibrateStep.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            try
            {
                // Unsupported types throw here and end in the catch block, which raises
                // CalibrateException.
                if (!IsCalibrationSupported(calibrationType))
                {
                    throw new ApplicationException(string.Format("Calibration type [{0}] not supported", calibrationType));
                }

                // AQA-4367: Gray calibration is not supported directly, so use verify white instead
                if (calibrationType == ECalibrationType.Gray)
                {
                    // GetDEFromVerifyWhiteCalibration connects and disconnects by itself. A deltaE
                    // of 0.49 counts as success and 0.5 as failure.
                    var deltaE = GetDEFromVerifyWhiteCalibration();
                    if (deltaE >= 0.5f)
                    {
                        LastInstrumentError = new Exception(InstrumentErrors.INSTRUMENT_ERROR_VS205_GRAY_CALIBRATION_FAILED);
                        OnCalibrationFailure(calibrationType);
                        return;
                    }
                    else
                    {
                        // This disconnect follows the one inside GetDEFromVerifyWhiteCalibration.
                        // With the link already closed, the blink command is skipped and only
                        // Disconnect runs.
                        DisconnectCalibration();
                        OnCalibrationSuccess(calibrationType);
                        return;
                    }
                }

                ConnectForCalibration();
                // The enum name is passed as the step name, the same string IsCalibrationSupported
                // matches against.
                if (!_currentDriver.CalibrateStep(calibrationType.ToString()))
                {
                    // The first CreateAndLogException overload stores the error. It is thrown
                    // after the instrument is disconnected and then reported by the catch below.
                    CreateAndLogException(_currentDriver.GetLastErrorString(), _currentDriver.GetLastErrorCode().ToString(CultureInfo.InvariantCulture), "Calibrate");
                    DisconnectCalibration();
                    throw LastInstrumentError;
                }
                DisconnectCalibration();

                OnCalibrationSuccess(calibrationType);
            }
            catch (Exception ex)
            {
                // Disconnects again whatever happened above, then reports the exception through
                // the event.
                DisconnectCalibration();
                OnCalibrationException(calibrationType, ex);
            }
        }

        private void OnCalibrationFailure(ECalibrationType calibrationType)
        {
            Log.Warn($"{calibrationType} Calibration failed");
            CalibrateFail(calibrationType);
        }

        private void OnCalibrationException(ECalibrationType calibrationType, Exception e)
        {
            Log.Warn($"{calibrationType} Calibration failed with Exception[{e.Message}]");
            CalibrateException(calibrationType, e);
        }

        private void OnCalibrationSuccess(ECalibrationType calibrationType)
        {
            Log.Info($"{calibrationType} Calibration was successful");
            CalibrateSuccess(calibrationType);
        }

        public void PollForCalibration(ECalibrationType calibrationType)
        {
            // The driver does not support polling for calibration
        }
        #endregion Calibration

        /// <summary>
        /// Connects, sends the two-lamp verify-white command and disconnects. The last
        /// space-separated token of the reply is read as deltaE, so a reply ending in 0.32 gives
        /// 0.32.
        /// </summary>
        private float GetDEFromVerifyWhiteCalibration()
        {
            ConnectForCalibration();
            var plaqueDeviation = Execute(VerifyWhiteCalibrationLargeTwoLampsCommand);
            DisconnectCalibration();
            return plaqueDeviation.TrimAtCR().Trim().Split(' ').Last().ToFloatEnglish();
        }

        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            // Calibration steps come as a semicolon-separated list, matched exactly against the
            // enum name. Gray is always reported as supported because it runs through verify
            // white.
            return _currentDriver.GetCalSteps().Split(';').Any(calStep => calibrationType.ToString() == calStep) || calibrationType == ECalibrationType.Gray;
        }

        public bool IsCalibrationRequired()
        {
            // Opens its own connection and closes it in finally, even if the status query throws.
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
            // Any non-zero status means calibration is required. The caller must already hold the
            // connection.
            return _currentDriver.GetCalStatus() != 0;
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
            return true;
        }

        public void VerifyCalibration()
        {
            var deltaE = GetDEFromVerifyWhiteCalibration();
            // Thresholds are checked from the top: 10 or more means a missing plaque, 0.5 up to 10
            // a dirty plaque or lens, and below 0.5 a pass. For example, 3.2 reports
            // DirtyCalPlaque.
            if (deltaE >= 10)
            {
                Log.Warn($"VerifyCalibration failed with deltaE: [{deltaE}].  Detected Missing Calibration Plaque");
                VerifyComplete(EVerifyCalResult.MissingCalPlaque);
            }
            else if (deltaE >= 0.5f)
            {
                Log.Warn($"VerifyCalibration failed with deltaE: [{deltaE}].  Detected Dirty Calibration Plaque or Lens");
                VerifyComplete(EVerifyCalResult.DirtyCalPlaque);
            }
            else
            {
                Log.Info($"VerifyCalibration succeeded with deltaE: [{deltaE}].  Proceeding with Calibration");
                VerifyComplete(EVerifyCalResult.Pass);
            }
        }

        public event VerifyComplete VerifyComplete;

        #region Measurement

        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.Direct;
        }

        public void ConnectForMeasurement()
        {
            // _isMeasuring is set before the spot size is applied, so the spot-size setters skip
            // the targeting ring standby once a measurement session is open.
            ConnectAndVerify();

            _isMeasuring = true;

            SetLastSpecifiedSpotSize();
            // The spot-size setter may have sent slow blink again. This call switches to dual
            // lamps, fast blink and the low reading light.
            SetLightsReadyForMeasurement();
        }

        private void SetLightsReadyForMeasurement()
        {
            SetTwoMeasurementLamps();
            SetTargetingLightFastBlink();
            SetReadingLightLow();
        }

        private void SetReadingLightLow()
        {
            Execute(SetWhiteReadingLampLowCommand);
        }

        private void SetTargetingLightFastBlink()
        {
            Execute(SetTargetingLightFastBlinkCommand);
            _lastBlinkMode = EBlinkMode.Fast;
        }

        private void SetTwoMeasurementLamps()
        {
            SetOption(MeasurementModeOption, MeasurementModeSettingDual);
        }

        /// <summary>
        /// Turns a refused option change into a logged exception that also becomes
        /// LastInstrumentError.
        /// </summary>
        private void SetOption(string setting, string option)
        {
            if (!_currentDriver.SetOption(setting, option))
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(), _currentDriver.GetLastErrorCode().ToString(CultureInfo.InvariantCulture), "Set Option");
            }
        }

        private void SetLastSpecifiedSpotSize()
        {
            SetSpotSize(_lastSpotSize);
        }

        private void SetSpotSize(ESpotSize lastSpotSize)
        {
            // Only Small and Large are handled; any other value throws
            // ArgumentOutOfRangeException.
            switch (lastSpotSize)
            {
                case ESpotSize.Large:
                    SetLargeSpotSize();
                    break;
                case ESpotSize.Small:
                    SetSmallSpotSize();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("lastSpotSize");
            }
        }

        public void DisconnectMeasurement()
        {
            // Light commands are sent only while the link is up. The measuring flag is cleared and
            // Disconnect is called in every case.
            if (IsConnected())
            {
                SetTargetingRingStandby();
                SetTargetingLightSlowBlink();
                SetReadingLightOff();
            }
            _isMeasuring = false;
            Disconnect();
        }

        private void Disconnect()
        {
            _currentDriver.Disconnect();
        }

        private void SetTargetingRingStandby()
        {
            Execute(SetTargetingRingStandbyCommand);
        }

        public void CancelCurrentMeasurement()
        {
            // The driver does not support canceling the current measurement
        }

        /// <summary>
        /// Needs an open measurement connection. A position reply other than normal forces the
        /// small spot before measuring; otherwise the current spot size and lamps are used. The
        /// result or the exception leaves through the measurement events.
        /// </summary>
        public void PerformMeasurement()
        {
            try
            {
                if (!IsInstrumentInNormalPosition())
                {
                    MeasureWithSmallSpotSize();
                    _lastSpotSize = ESpotSize.Small;
                }
                else
                {
                    MeasureWithCurrentSpotSizeAndLamps();
                }
                // GetMeasurementResult sends further commands, so the connection must still be
                // open here.
                MeasurementSuccess(GetMeasurementResult());
            }
            catch (Exception ex)
            {
                MeasurementError(ex);
            }
        }

        public void PollForMeasurement()
        {
            // The driver does not support polling for measurement
        }

        private IMeasurement GetMeasurementResult()
        {
            var spectralValues = new List<ISpectralValue>();
            // Reads each wavelength and its value from channel 0 into one 0/45 curve, in the
            // driver's wavelength order.
            var numberOfWavelengths = _currentDriver.GetWavelengthCount();
            for (var i = 0; i < numberOfWavelengths; i++)
            {
                spectralValues.Add(new SpectralValue(_currentDriver.GetWavelengthValue(i), _currentDriver.GetSpectralData(0, i)));
            }

            List<ISpectralCurve> spectralCurves = new List<ISpectralCurve>()
            {
                new SpectralCurve(SpectralGeometry.Zero45, spectralValues)
            };

            // AQA-4027: Adding gloss value (Not related to the instrument XML)
            var rawGlossValue = Execute(GetGlossValueCommand).TrimAtCR().ToFloatEnglish() / 100; // these are sent back in percentage values, so make it an actual gloss quantity
            Log.Info($"Measure Completed with Gloss Value: [{rawGlossValue}].");
            GlossValue glossValue = new GlossValue(45f, rawGlossValue);

            // Spectral data and gloss are written out only while recording is active.
            if (_spectralWriter.RecordDataActive)
            {
                _spectralWriter.WriteSpectralData(spectralCurves, glossValue);
            }

            // The first curve's reflectance is converted with the plaque illuminant/observer, and
            // RGB is derived from the same XYZ.
            var xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var color = _colorLib.XYZtoRGB(xyz);

            // The texture deltaE is 0 for a plain measurement, and the timestamp is local time.
            // Serial number, plaque serial, boot version and firmware version are queried at this
            // point, each one a further instrument round trip.
            return new InstrumentMeasurement(spectralCurves,
                                             DateTime.Now,
                                             glossValue,
                                             0.0f,
                                             lab,
                                             xyz,
                                             InstrumentType.VS205.ToString(),
                                             GetSerialNumber(),
                                             GetCalPlaqueSerialNumber(),
                                             GetBootVersion(),
                                             GetFirmwareVersion(),
                                             CalibrationPlaqueIlluminantObserver,
                                             color);
        }

        private string GetCalPlaqueSerialNumber()
        {
            return Execute(GetCalPlaqueSerialNumberCommand).TrimAtCR();
        }

        private string GetBootVersion()
        {
            return Execute(GetBootVersionCommand).TrimAtCR();
        }

        private void MeasureWithCurrentSpotSizeAndLamps()
        {
            // A failed measure becomes a logged exception that is stored in LastInstrumentError.
            if (!_currentDriver.Measure())
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(), _currentDriver.GetLastErrorCode().ToString(CultureInfo.InvariantCulture), "Measure");
            }
        }

        private void MeasureWithSmallSpotSize()
        {
            SetSmallSpotSize();
            MeasureWithCurrentSpotSizeAndLamps();
        }

        /// <summary>
        /// Takes a reading with the current lamp mode, then one with a single lamp, and then sets
        /// dual lamps again. It reports the first reading with the CIEDE2000 difference between the
        /// two readings as its texture value.
        /// </summary>
        public void PerformMeasurementWithTextureVerify()
        {
            try
            {
                if (!IsInstrumentInNormalPosition())
                {
                    // SetSmallSpotSize also updates _lastSpotSize, so later sessions keep the
                    // small spot.
                    SetSmallSpotSize();
                }
                MeasureWithCurrentSpotSizeAndLamps();
                var firstMeasurement = GetMeasurementResult();

                SetOneMeasurementLamp();
                MeasureWithCurrentSpotSizeAndLamps();
                var secondMeasurement = GetMeasurementResult();
                SetTwoMeasurementLamps();

                // The difference is taken from the first reading's Lab to the single-lamp
                // reading's Lab.
                var deltaEResult = _colorLib.LabToDE2000(firstMeasurement.Lab, secondMeasurement.Lab, 2, 1); // AQA-1464 -- The argument order of the measurements is important

                Log.Info($"Texture measurement with textureDE = {deltaEResult}\r\n");

                // Every field comes from the first reading except the texture value, which is
                // converted from the library's result to float.
                MeasurementSuccess(new InstrumentMeasurement(firstMeasurement.SpectralCurves,
                    firstMeasurement.DateOfMeasurement,
                    firstMeasurement.Gloss,
                    Convert.ToSingle(deltaEResult),
                    firstMeasurement.Lab,
                    firstMeasurement.Xyz,
                    firstMeasurement.InstrumentType,
                    firstMeasurement.SerialNumber,
                    firstMeasurement.CalPlaqueSerialNumber,
                    firstMeasurement.BootVersion,
                    firstMeasurement.SoftwareVersion,
                    firstMeasurement.IlluminantObserver,
                    firstMeasurement.Color));
            }
            catch (Exception ex)
            {
                MeasurementError(ex);
            }
        }

        public event MeasurementSuccess MeasurementSuccess;
        public event MeasurementError MeasurementError;
        public event System.Action MeasurementCancelled;

        private void SetOneMeasurementLamp()
        {
            SetOption(MeasurementModeOption, MeasurementModeSettingSingle);
        }
        #endregion Measurement

        #region Instrument Information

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
            // The serial number comes from the driver's own call rather than Execute, so no status
            // suffix check applies to it.
            return _currentDriver.GetSerialNum().TrimAtCR();
        }

        public string GetFirmwareVersion()
        {
            // Keeps the text after the last 'v' of the trimmed reply, so a reply ending in v1.23
            // gives 1.23.
            return Execute(GetSoftwareVersionCommand).TrimAtCR().Split('v').Last();
        }

        public string GetModelNumber()
        {
            // The model number is the first space-separated token of the version reply.
            return Execute(GetVersionCommand).TrimAtCR().Split(' ').First();
        }

        public double[] GetCalibrationPlaqueValues()
        {
            // Opens its own connection and releases it in finally.
            ConnectForInstrumentInformation();
            try
            {
                string[] data = Execute(GetWhiteCalPlaqueValuesCommand).Split(',');
                // A count other than 33 is only logged. Every value received is still converted
                // and returned.
                if (data.Length != 33)
                {
                    Log.Error($"The get calibration plaque values command has returned an invalid number of results.  Expecting 33 values, got {data.Length} values.");
                }

                var returnValues = new double[data.Length];
                for (int i = 0; i < data.Length; i++)
                {
                    // Each value is cut at its carriage return and divided by 100, so 89.5 becomes
                    // 0.895.
                    returnValues[i] = data[i].TrimAtCR().ToDouble() / 100;
                }
                return returnValues;
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            var values = GetCalibrationPlaqueValues();
            // Copies indices 1 through 31 of the plaque values, which line up with 400 to 700 in
            // _calibrationWavelengths, and converts them to XYZ and Lab. At least 32 values must
            // arrive for the copy to succeed.
            var rfltvalues = new double[31];
            Array.Copy(values, 1, rfltvalues, 0, 31);
            var xyz = _colorLib.ReflToXYZ(rfltvalues, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            return new XYZLAB(xyz, lab);
        }

        public string[] GetCalibrationWavelengths()
        {
            return _calibrationWavelengths;
        }

        public bool IsChangeSpotSizeSupported()
        {
            return true;
        }

        public void SetSmallSpotSize()
        {
            // Records the new size and puts the targeting ring in standby when no measurement
            // session is open. It then sends the remembered blink mode again.
            SetOption(MeasurementAreaOption, MeasurementAreaSettingSmall);
            _lastSpotSize = ESpotSize.Small;
            if (!_isMeasuring)
            {
                SetTargetingRingStandby();
            }
            ResetBlinkMode(_lastBlinkMode);
        }

        public void SetLargeSpotSize()
        {
            // Same sequence as SetSmallSpotSize, but for the large area.
            SetOption(MeasurementAreaOption, MeasurementAreaSettingLarge);
            _lastSpotSize = ESpotSize.Large;
            if (!_isMeasuring)
            {
                SetTargetingRingStandby();
            }
            ResetBlinkMode(_lastBlinkMode);
        }

        private void ResetBlinkMode(EBlinkMode blinkMode)
        {
            // Slow and Fast send their blink command again. Continuous and Off send nothing, and
            // any other value throws.
            switch (blinkMode)
            {
                case EBlinkMode.Slow:
                    SetTargetingLightSlowBlink();
                    break;

                case EBlinkMode.Fast:
                    SetTargetingLightFastBlink();
                    break;

                case EBlinkMode.Continuous:
                case EBlinkMode.Off:
                    break;

                default:
                    throw new ArgumentOutOfRangeException("blinkMode");
            }
        }

        public ESpotSize GetCurrentSpotSize()
        {
            // Execute rejects empty replies, so a first character exists. A 0 returns the
            // remembered size, 1 returns Small and 2 returns Large; anything else throws using the
            // driver's last error.
            switch (Execute(GetCurrentSpotSizeCommand).ElementAt(0))
            {
                case '0': return _lastSpotSize;
                case '1': return ESpotSize.Small;
                case '2': return ESpotSize.Large;
                default:
                    throw CreateAndLogException(_currentDriver.GetLastErrorString(),
                                                _currentDriver.GetLastErrorCode().ToString(CultureInfo.InvariantCulture), "Get Current Spot Size");
            }
        }

        public bool IsInstrumentInNormalPosition()
        {
            // Only a reply that starts with 1 counts as the normal position.
            return Execute(QueryInstrumentPositionCommand).ElementAt(0) == '1';
        }

        public void EnableBackgroundLights()
        {
            // Each call opens and closes its own connection around its two light commands.
            ConnectAndVerify();
            SetReadingLightLow();
            SetTargetingLightSlowBlink();
            Disconnect();
        }

        public void DisableBackgroundLights()
        {
            ConnectAndVerify();
            SetReadingLightOff();
            SetTargetingLightSlowBlink();
            Disconnect();
        }

        public bool IsPerformMeasurementWithTextureVerifySupported()
        {
            return true;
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

        #endregion Instrument Information
        
        public bool IsDASTDiagnosticsSupported()
        {
            return false;
        }

        #region Support Methods

        // Execute(command) is a convenient way to send a command and return the response
        private string Execute(string cmd)
        {
            // Sends the command. An empty reply counts as a driver failure and is thrown with the
            // driver's last error.
            string result = _currentDriver.Execute(cmd);
            if (result.IsEmpty())
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(), _currentDriver.GetLastErrorCode().ToString(CultureInfo.InvariantCulture), "Execute : " + cmd);
            }
            string statusCode = ParseStatusCode(result);
            // A reply with no status suffix, or with <00>, passes, and any other suffix is mapped
            // to a message and thrown. The full reply, suffix included, goes back to the caller,
            // which trims or splits it.
            if (!statusCode.IsEmpty() && !statusCode.Equals("<00>"))
            {
                Exception exception = CreateStatusCodeException(statusCode);
                throw CreateAndLogException("Execute : " + cmd, exception, statusCode);
            }

            return result;
        }

        #region Status Code Exception Helpers

        /// <summary>
        /// The message comes from the status-code table, and the raw code is kept as the inner
        /// exception's message.
        /// </summary>
        private Exception CreateStatusCodeException(string statusCode)
        {
            return new Exception(GetMessageForStatusCodeError(statusCode), new Exception(statusCode));
        }

        private static string ParseStatusCode(string result)
        {
            // Takes everything from the last '<' of the trimmed reply, so 12 34 <00> gives <00>.
            // Without a '<' it returns an empty string, which Execute accepts.
            string trimmedResult = result.Trim();

            int statusCodeIndex = trimmedResult.LastIndexOf('<');
            if (statusCodeIndex < 0)
            {
                return "";
            }
            return trimmedResult.Substring(statusCodeIndex);
        }

        private string GetMessageForStatusCodeError(string statusCode)
        {
            // Several codes share one error key, and any code not listed maps to the unrecognized
            // status code key.
            switch (statusCode)
            {
                case "<01>": // Unrecognized Command
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_UNRECOGNIZED_COMMAND;

                case "<02>": // Invalid Command Argument
                case "<03>": // Argument Range Error
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INVALID_COMMAND_ARGUMENT;

                case "<04>": // Event Timed-out
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_EVENT_TIMEOUT;

                case "<05>": // Command Busy
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_BUSY;

                case "<06>": // Invalid command
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_INTERNAL_ERROR;

                case "<07>": // not enough Port1
                case "<5A>": // not enough port2
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_MEASUREMENT_ERROR;

                case "<08>": // Abort Error
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_ABORT_ERROR;

                case "<09>": // Calibration request needed after battery replacement
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_CALIBRATION_REQUIRED;

                case "<0A>": // Battery Low, Recharge required
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_BATTERY_LOW;

                case "<0B>": // Power Interruption Error
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_POWER_INTERRUPTION_ERROR;

                case "<0C>": // Internal battery charger failure
                case "<0D>": // No battery charger
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_BATTERY_FAILURE;

                case "<0E>": // Battery Critical, Recharge required
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_BATTERY_LOW;

                // Hardware
                case "<0F>": // Lamp Weak, replacement required
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_LAMP_WEAK;

                case "<10>": // Lamp Failure, instrument unusable
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_LAMP_FAILED;

                case "<11>": // Instrument Temperature Error
                     return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_TEMPERATURE_ERROR;

                case "<12>":
                case "<20>":
                case "<21>":
                case "<22>":
                case "<23>":
                case "<24>":
                case "<25>":
                case "<55>":
                case "<56>":
                case "<57>":
                case "<58>":
                case "<90>":
                case "<91>":
                case "<92>":
                case "<93>":
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_INTERNAL_ERROR;

                case "<13>": // Factory Initialization Command Sent Since Last Reboot
                     return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_FACTORY_INITIALIZATION_ERROR;

                case "<14>": // Motor Position Lost Since Motor Reset Command
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_CONFIGURATION_SET_TO_DEFAULTS;

                case "<15>": // Configuration Error
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_CONFIGURATION_ERROR;

                case "<50>": // Lamp API out of spec, replacement may be required
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_LAMP_ERROR;

                case "<51>": // Calibration Plaque Not in place
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_INTERNAL_ERROR;

                //Gain Error on X, Y, or Z
                case "<52>":
                case "<53>":
                case "<54>":
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_GAIN_ERROR;

                case "<5C>": //Invalid Calibration Plaque
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_INVALID_CALIBRATION_PLAQUE;

                case "<5B>":
                case "<5D>":
                case "<70>":
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_HEATER_ERROR;

                // Power Management
                case "<94>":
                case "<95>":
                case "<96>":
                case "<97>":
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_INSTRUMENT_POWER_SUPPLY_ERROR;

                default:
                    return InstrumentErrors.INSTRUMENT_ERROR_VS205_UNRECOGNIZED_STATUS_CODE;
            }
        }

        #endregion Status Code Exception Helpers

        #endregion Support Methods

        #region Transformations

        public bool IsTransformSupported()
        {
            // Support is asked of the chosen driver, but the methods below return an empty list,
            // no active transform and false for any set request.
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

        /// <summary>
        /// This method and the one below do nothing.
        /// </summary>
        public void CacheAndThenTurnOffTransform()
        {
        }

        public void TurnTransformBackOnFromCache()
        {
        }

        #endregion Transformations
    }
}
