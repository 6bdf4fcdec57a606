/*
 * Drives a spot color instrument through an IXDS4Driver and exposes connection, calibration,
 * measurement, odometer, instrument information and image capture to the caller.
 * CreateAutoConnection connects once to find the device, stores it as the current driver and then
 * closes the link. The Connect* methods reopen it on demand through ConnectAndVerify, and the
 * Disconnect* methods close it again. Most members call through the current driver, so
 * CreateAutoConnection must succeed first. Calibration and measurement report their outcome
 * through events rather than return values. A finished measurement combines spectral curves,
 * gloss, D50/2° color values, device identity strings and captured images.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.SpecialDeviceServices;
using InstrumentDrivers.Virtual;
using log4net;
using SoldaTix;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;

namespace InstrumentDrivers.VS3100
{
    /// <summary>
    /// Serves both as the driver lookup (ISupportedDriver) and as the spot driver itself, since
    /// GetSpotMeasurementDriver hands back this same instance.
    /// </summary>
    public class VS3100Driver : IWombatDriver, ISupportedDriver, InstrumentDrivers.SpecialDeviceServices.ISpecialDeviceServices
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VS3100Driver));
        /// <summary>
        /// Becomes true only after CreateAutoConnection succeeds and is cleared by
        /// DestroyConnection; it records that a device was found, not that the link is open,
        /// because CreateAutoConnection disconnects before returning.
        /// </summary>
        private bool _isConnectionCreated;
        /// <summary>
        /// Fixed hardware driver given at construction; it becomes the current driver only once a
        /// connection attempt succeeds.
        /// </summary>
        private readonly IXDS4Driver _VS3100XDS4;
        /// <summary>
        /// Null until CreateAutoConnection connects; StartPreview, StopPreview, GetLivePreviewData,
        /// GetColorAccurateImage and DestroyConnection check for null, and the other members that
        /// use it need it set.
        /// </summary>
        private IXDS4Driver _currentDriver;
        private readonly IColorLib _colorLib;
        /// <summary>
        /// Static, so IsDataReady queries are serialized across every instance of this driver in
        /// the process, not just within one.
        /// </summary>
        private static readonly object PollingLock = new object();
        private readonly ISleep _sleep;
        private readonly SpectralWriter _spectralWriter;
        /// <summary>
        /// Set by CancelCurrentMeasurement and reset at the start of PollForMeasurement; the
        /// polling loop rereads it on every pass, so a cancel takes effect within one polling
        /// interval.
        /// </summary>
        private bool _isMeasCancelled;

        /// <summary>
        /// Wires the default hardware driver, color library, sleeper and spectral writer; no
        /// connection is opened here.
        /// </summary>
        internal VS3100Driver()
            : this(new VS3100XDS4Driver(), new ColorLib(), new ThreadSleep(), new SpectralWriter())
        {
        }

        /// <summary>
        /// 31 wavelengths from 400 to 700 in 10 nm steps; its length fixes how many plaque values
        /// GetCalibrationPlaqueValues reads, and the array is what GetCalibrationWavelengths
        /// returns.
        /// </summary>
        private readonly string[] _calibrationWavelengths =
        {
            "400", "410", "420", "430", "440", "450", "460", "470", "480", "490", "500", "510", "520", "530", "540", "550",
            "560", "570", "580", "590", "600", "610", "620", "630", "640", "650", "660", "670", "680", "690", "700"
        };

        /// <summary>
        /// The same illuminant/observer is used for measurement and plaque conversions, so the XYZ
        /// and Lab values from both paths are computed under identical conditions.
        /// </summary>
        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D50_2;

        /// <summary>
        /// Text commands sent through Execute; the calibration paths treat a reply of exactly
        /// "&lt;00&gt;" as success.
        /// </summary>
        private const string GetWhiteCalPlaqueValuesCommand = "calplaque get white";
        private const string GetVersionCommand = "version";
        private const string GetSliderPositionCommand = "slider get";

        /// <summary>
        /// GetSideSensorCommand picks this for FOVSS and the force variant below for ForceFOVSS.
        /// </summary>
        private const string PerformMeasureTargetSquareCalStep = "calsidesensor run";
        private const string PerformMeasureTargetSquareForceCalStep = "calsidesensor run force";

        private const string GetCalPlaqueSerialCommand = "serialnum get WHITE";

        private const string GetGlossValueCommand = "meas get gloss";

        private const string RecalcSimpleCommand = "meas get simple";
        private const string GetRefls = "meas get refls";

        private const string ForceCalibrationCommand = "CalWhite Run force";

        private const string MeasurementsOdometerCommand = "Odometer get measurements";

        private const string CalibrationsOdometerCommand = "Odometer get calibrations";

        private const string FilterWheelSecondsOdometerCommand = "Odometer get filterWheel";
        private const string Illum1SecondsOdometerCommand = "Odometer get illum1";
        private const string Illum2SecondsOdometerCommand = "Odometer get illum2";
        private const string Illum3SecondsOdometerCommand = "Odometer get illum3";
        /// <summary>
        /// Every image capture allocates a buffer of this size and returns it whole when any bytes
        /// arrive, so callers always get an array of this length.
        /// </summary>
        private const int previewBufferSize = 480054;

        /// <summary>
        /// Milliseconds slept between readiness checks in PollForMeasurement.
        /// </summary>
        private const int MeasurementPollingInterval = 250;
        /// <summary>
        /// Stays 0 until SetApertureSize is called; sent as the third argument of the preview
        /// CaptureImage command.
        /// </summary>
        private int _virtualApertureDiameter;
        /// <summary>
        /// Preview target ring position, defaulting to 164,164; GetLivePreviewData throws if either
        /// coordinate is outside 0 to 400.
        /// </summary>
        private int _livePreviewX = 164;
        private int _livePreviewY = 164;

        /// <summary>
        /// Only stores collaborators and clears state; no device call happens until
        /// CreateAutoConnection.
        /// </summary>
        internal VS3100Driver(IXDS4Driver VS3100XDS4, IColorLib colorLib, ThreadSleep sleep,
            SpectralWriter spectralWriter)
        {
            _VS3100XDS4 = VS3100XDS4;
            _currentDriver = null;
            _colorLib = colorLib;
            _isConnectionCreated = false;
            LastInstrumentError = null;
            _spectralWriter = spectralWriter;
            _sleep = sleep;
        }

        /// <summary>
        /// Uses the given hardware driver with default color library, sleeper and spectral writer.
        /// </summary>
        public VS3100Driver(VS3100XDS4Driver driver) : this(driver, new ColorLib(), new ThreadSleep(),
            new SpectralWriter())
        {
        }

        /// <summary>
        /// Written only by CreateAndLogException after construction, so it holds the most recent
        /// failure raised through that helper.
        /// </summary>
        public Exception LastInstrumentError { get; private set; }

        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType> {InstrumentType.VS3100};
        }

        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType>();
        }

        public IWombatDriver GetSpotMeasurementDriver()
        {
            return this;
        }

        /// <summary>
        /// The portable driver lookup is not available; only spot devices are listed by
        /// GetSupportedSpotDevices.
        /// </summary>
        public IWombatPortableDriver GetPortableDriver()
        {
            throw new NotSupportedException("This driver does not support Portable devices");
        }

        public bool IsConnectionCreated()
        {
            return _isConnectionCreated;
        }

        /// <summary>
        /// Disconnects first so the connect attempt starts from a closed link, then keeps the
        /// driver as current and closes the link again once the device has answered. On failure the
        /// driver's error text and code are logged, DestroyConnection resets the flag (and
        /// disconnects an earlier current driver if one exists), and a ConnectionFailedException
        /// carrying a message key is thrown.
        /// </summary>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.VS3100)
            {
                Log.Error("Attempted to create a connection for a non VS3100 instrument");
                throw new ApplicationException("Attempted to create a connection for a non VS3100 instrument");
            }

            _VS3100XDS4.Disconnect();
            Log.Info("CreateAutoConnection(): Disconnected");
            if (_VS3100XDS4.Connect())
            {
                _currentDriver = _VS3100XDS4;
                Log.Info("CreateAutoConnection(): Connected");
            }
            else
            {
                var message = $"Failed to connect using VS3100 driver with driver error [{_VS3100XDS4.GetLastErrorString()}] and error code [{_VS3100XDS4.GetLastErrorCode()}]";
                Log.Error(message);
                DestroyConnection();
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            _isConnectionCreated = true;
            Disconnect();
        }

        /// <summary>
        /// There is no stored last connection to reuse, so this performs the same
        /// connect-and-release sequence as CreateAutoConnection.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            CreateAutoConnection(instrumentType);
        }
        
        /// <summary>
        /// Reports the live link state of the current driver, unlike IsConnectionCreated, which
        /// only says whether a device was found.
        /// </summary>
        public bool IsConnected()
        {
            return _currentDriver.IsConnected();
        }

        /// <summary>
        /// Disconnects only when a driver has been chosen, and always clears the flag, so it can be
        /// called after a failed first connection attempt.
        /// </summary>
        public void DestroyConnection()
        {
            if (_currentDriver != null)
            {
                Disconnect();
            }

            _isConnectionCreated = false;
        }

        public List<IDiagnosticResult> RunDiagnostics()
        {
            throw new NotSupportedException("Diagnostics are not supported for VS3100 devices");
        }

        public bool IsDiagnosticsSupported()
        {
            return false;
        }

        public bool IsOdometerSupported()
        {
            return true;
        }

        /// <summary>
        /// Opens the link and reads six counters in a fixed order, each reply parsed as a long.
        /// Example: a reply of "1234" sets Measurements to 1234; a reply of "" or "12a" throws at
        /// once, so later counters are not queried. The method does not disconnect.
        /// </summary>
        public InstrumentOdometers GetOdometers()
        {
            ConnectAndVerify();
            InstrumentOdometers odometers = new InstrumentOdometers();
            long num;
            if (long.TryParse(Execute(MeasurementsOdometerCommand), out num))
            {
                odometers.Measurements = num;
            }
            else
            {
                throw new ApplicationException("Received invalid measurements odometer value");
            }

            if (long.TryParse(Execute(CalibrationsOdometerCommand), out num))
            {
                odometers.Calibrations = num;
            }
            else
            {
                throw new ApplicationException("Received invalid Calibrations odometer value");
            }

            if (long.TryParse(Execute(FilterWheelSecondsOdometerCommand), out num))
            {
                odometers.FilterWheelSeconds = num;
            }
            else
            {
                throw new ApplicationException("Received invalid FilterWheelSeconds odometer value");
            }

            if (long.TryParse(Execute(Illum1SecondsOdometerCommand), out num))
            {
                odometers.Illum1Seconds = num;
            }
            else
            {
                throw new ApplicationException("Received invalid Illum1Seconds odometer value");
            }

            if (long.TryParse(Execute(Illum2SecondsOdometerCommand), out num))
            {
                odometers.Illum2Seconds = num;
            }
            else
            {
                throw new ApplicationException("Received invalid Illum2Seconds odometer value");
            }

            if (long.TryParse(Execute(Illum3SecondsOdometerCommand), out num))
            {
                odometers.Illum3Seconds = num;
            }
            else
            {
                throw new ApplicationException("Received invalid Illum3Seconds odometer value");
            }

            return odometers;
        }

        public void ConnectForCalibration()
        {
            ConnectAndVerify();
        }

        /// <summary>
        /// Returns at once when already connected, so nested Connect* calls do not reconnect; a
        /// failed connect throws the exception built by CreateAndLogException, which also updates
        /// LastInstrumentError.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (IsConnected())
            {
                Log.Info("ConnectAndVerify(): driver is already connected, returning");
                return;
            }

            if (!_currentDriver.Connect())
            {
                throw CreateAndLogException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE", GetErrorCodeHex(), "Connect");
            }

            Log.Info("ConnectAndVerify(): connected");
        }

        /// <summary>
        /// Formats the driver's last error code as uppercase hex; for example, 255 becomes "0xFF".
        /// </summary>
        private string GetErrorCodeHex()
        {
            return "0x" + _currentDriver.GetLastErrorCode().ToString("X");
        }

        /// <summary>
        /// Logs the command, status and message, then stores and returns an exception whose inner
        /// exception message is the status code. Callers decide whether to throw it
        /// (ConnectAndVerify) or pass it to a measurement event.
        /// </summary>
        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            Log.Error(string.Format("Error While Performing Command [{0}]: StatusCode[{1}]  Description[{2}]", cmd, statusCode, msg));
            LastInstrumentError = new Exception(msg, new Exception(statusCode));
            return LastInstrumentError;
        }

        public void DisconnectCalibration()
        {
            Disconnect();
        }

        /// <summary>
        /// Has no effect; calibration runs to completion inside PerformSpotCalibration.
        /// </summary>
        public void CancelCurrentCalibration()
        {
        }

        /// <summary>
        /// Never throws to the caller: any exception, including the one raised for an unsupported
        /// type, is caught and passed to CalibrateException. FOVSS types use the side sensor
        /// command, ForceWhite uses a text command that must reply "&lt;00&gt;", and every other
        /// type goes to CalibrateStep by its enum name. Only the success path calls
        /// DisconnectCalibration before raising CalibrateSuccess; the failure paths return right
        /// after raising CalibrateFail.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    throw new ApplicationException(string.Format("Calibration type [{0}] not supported", calibrationType));
                }

                ConnectForCalibration();
                // PerformMeasureTargetSquareCalibration has already raised the failure event when
                // it returns false, so this path only returns.
                if (calibrationType.In(ECalibrationType.FOVSS, ECalibrationType.ForceFOVSS))
                {
                    if (!PerformMeasureTargetSquareCalibration(calibrationType))
                    {
                        return;
                    }
                }
                else if (calibrationType == ECalibrationType.ForceWhite)
                {
                    var result = Execute(ForceCalibrationCommand);
                    Log.Info("Force white calibration returned: " + result);
                    if (!result.Equals("<00>"))
                    {
                        FailTheCalibration(calibrationType);
                        return;
                    }
                }
                else if (!_currentDriver.CalibrateStep(calibrationType.ToString()))
                {
                    FailTheCalibration(calibrationType);
                    return;
                }

                DisconnectCalibration();
                OnCalibrationSuccess(calibrationType);
            }
            catch (Exception ex)
            {
                OnCalibrationException(calibrationType, ex);
            }
        }

        /// <summary>
        /// Records the driver's last error as LastInstrumentError, using a decimal code here rather
        /// than hex, then raises CalibrateFail.
        /// </summary>
        private void FailTheCalibration(ECalibrationType calibrationType)
        {
            CreateAndLogException(
                _currentDriver.GetLastErrorString(),
                _currentDriver.GetLastErrorCode().ToString(CultureInfo.InvariantCulture),
                "Calibrate");
            OnCalibrationFailure(calibrationType);
        }

        /// <summary>
        /// Returns false only after logging the error and raising CalibrateFail, so the caller only
        /// needs to stop; true lets PerformSpotCalibration go on to disconnect and report success.
        /// </summary>
        private bool PerformMeasureTargetSquareCalibration(ECalibrationType calibrationType)
        {
            var cmd = GetSideSensorCommand(calibrationType);
            Log.Info(string.Format("Running side sensor cal with command [{0}]", cmd));
            var res = Execute(cmd);
            Log.Info("calsidesensor run: " + res);
            if (!res.Equals("<00>"))
            {
                CreateAndLogException(
                    _currentDriver.GetLastErrorString(),
                    _currentDriver.GetLastErrorCode().ToString(CultureInfo.InvariantCulture),
                    "Calibrate");
                OnCalibrationFailure(calibrationType);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Any other type throws; inside PerformSpotCalibration that exception reaches
        /// CalibrateException.
        /// </summary>
        private static string GetSideSensorCommand(ECalibrationType calibrationType)
        {
            if (calibrationType == ECalibrationType.FOVSS)
            {
                return PerformMeasureTargetSquareCalStep;
            }

            if (calibrationType == ECalibrationType.ForceFOVSS)
            {
                return PerformMeasureTargetSquareForceCalStep;
            }

            throw new ApplicationException(string.Format("Invalid calibration type: [{0}]", calibrationType));
        }

        private void OnCalibrationSuccess(ECalibrationType calibrationType)
        {
            Log.Info(string.Format("{0} Calibration was successful", calibrationType));
            CalibrateSuccess(calibrationType);
        }

        private void OnCalibrationException(ECalibrationType calibrationType, Exception e)
        {
            Log.Warn(string.Format("{0} Calibration failed with Exception[{1}]", calibrationType, e.Message));
            CalibrateException(calibrationType, e);
        }

        private void OnCalibrationFailure(ECalibrationType calibrationType)
        {
            Log.Warn(string.Format("{0} Calibration failed", calibrationType));
            CalibrateFail(calibrationType);
        }

        public void PollForCalibration(ECalibrationType calibrationType)
        {
        }

        /// <summary>
        /// The device reports supported steps as a semicolon-separated list, and the three types
        /// this class runs itself are appended. Example: "White;Black" gives White, Black, FOVSS,
        /// ForceWhite and ForceFOVSS. Matching against the enum name is exact and case-sensitive.
        /// It queries the current driver, so it needs a driver chosen but not an open link.
        /// </summary>
        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            var supportedCalibrationSteps = _currentDriver.GetCalSteps().Split(';').ToList();
            supportedCalibrationSteps.Add(ECalibrationType.FOVSS.ToString());
            supportedCalibrationSteps.Add(ECalibrationType.ForceWhite.ToString());
            supportedCalibrationSteps.Add(ECalibrationType.ForceFOVSS.ToString());
            return supportedCalibrationSteps.Any(calStep => calibrationType.ToString() == calStep);
        }

        /// <summary>
        /// Opens the link, asks for the status, and disconnects in finally even when the query
        /// throws; it disconnects even if the link was already open before the call.
        /// </summary>
        public bool IsCalibrationRequired()
        {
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

        /// <summary>
        /// Any nonzero calibration status means calibration is needed; the caller must already hold
        /// an open link.
        /// </summary>
        public bool IsCalibrationRequiredAlreadyConnected()
        {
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
            return false;
        }

        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify calibration is not supported for VS3100 Driver devices");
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

        private void Disconnect()
        {
            Log.Info("Disconnect(): disconnecting");
            _currentDriver.Disconnect();
            Log.Info("Disconnect(): disconnected");
        }

        public void CancelCurrentMeasurement()
        {
            _isMeasCancelled = true;
        }

        /// <summary>
        /// Runs a measurement synchronously: a failed Measure raises MeasurementError with the
        /// driver's error and a hex code; otherwise the full result is assembled and passed to
        /// MeasurementSuccess.
        /// </summary>
        public void PerformMeasurement()
        {
            if (!_currentDriver.Measure())
            {
                MeasurementError(CreateAndLogException(
                    _currentDriver.GetLastErrorString(),
                    GetErrorCodeHex(),
                    "Measure"));
                return;
            }

            MeasurementSuccess?.Invoke(GetMeasurementResult());
        }

        /// <summary>
        /// Polls readiness every 250 ms until data is ready or a cancel arrives; the cancel check
        /// runs first, so a cancel during a sleep ends with MeasurementCancelled even if data
        /// became ready. Example: a cancel during the third sleep exits after about 750 ms. A
        /// nonzero driver error code after readiness is reported as MeasurementError, and any
        /// exception while polling or building the result goes to MeasurementError.
        /// </summary>
        public void PollForMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                while (!_isMeasCancelled && !IsMeasurementDataReady())
                {
                    _sleep.SleepMS(MeasurementPollingInterval);
                }

                if (_isMeasCancelled)
                {
                    MeasurementCancelled?.Invoke();
                    return;
                }

                if (_VS3100XDS4.GetLastErrorCode() != 0)
                {
                    MeasurementError?.Invoke(CreateAndLogException(
                        _VS3100XDS4.GetLastErrorString(),
                        GetErrorCodeHex(),
                        "Measure"));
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
        /// Readiness queries go through the shared static lock.
        /// </summary>
        private bool IsMeasurementDataReady()
        {
            lock (PollingLock)
            {
                return _currentDriver.IsDataReady();
            }
        }

        /// <summary>
        /// Reads the curves, then the gloss reply, cut at the first carriage return and parsed as a
        /// float. The data goes to the spectral writer only when recording is active. Color values
        /// come from curve 0, which is the inserted simple curve when several sets were measured.
        /// The Lab image is fetched only in that multi-set case, and serial, plaque serial and
        /// version strings are fetched with further commands, so the link must stay open
        /// throughout.
        /// </summary>
        private IMeasurement GetMeasurementResult()
        {
            var spectralCurves = GetSpectralCurves();

            var glossString = Execute(GetGlossValueCommand);
            Log.Info(string.Format("Recieved gloss string: [{0}].", glossString));
            var gloss = glossString.TrimAtCR().ToFloatEnglish();
            Log.Info(string.Format("Measure Completed with Gloss Value: [{0}].", gloss));
            var glossValue = new GlossValue(45f, gloss);
            if (_spectralWriter.RecordDataActive)
            {
                _spectralWriter.WriteSpectralData(spectralCurves, glossValue);
            }

            var xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var color = _colorLib.XYZtoRGB(xyz);
            var livePreview = GetLivePreviewData();
            byte[] colorAccurateImage = null;
            if (spectralCurves.Count > 1)
            {
                colorAccurateImage = GetColorAccurateImage();
            }

            return new InstrumentMeasurement(
                spectralCurves,
                DateTime.Now,
                glossValue,
                0f,
                lab,
                xyz,
                InstrumentType.VS3100.ToString(),
                GetSerialNumber(),
                GetCalPlaqueSerialNumber(),
                GetBootVersion(),
                GetFirmwareVersion(),
                CalibrationPlaqueIlluminantObserver,
                color,
                false,
                livePreview, colorAccurateImage);
        }

        /// <summary>
        /// Builds one curve per spectral set, each sampling every wavelength by index, all tagged
        /// with Zero45 geometry. Example: 2 sets and 31 wavelengths give two 31-point curves, and
        /// then a third, simple curve is inserted at index 0.
        /// </summary>
        private List<ISpectralCurve> GetSpectralCurves()
        {
            int wavelengthCount = _currentDriver.GetWavelengthCount();
            Log.Info("GetWavelengthCount: " + wavelengthCount);
            int spectralSetCount = _currentDriver.GetSpectralSetCount();
            Log.Info("GetSpectralSetCount: " + spectralSetCount);
            var spectralCurves = new List<ISpectralCurve>();
            for (int i = 0; i < spectralSetCount; i++)
            {
                var spectralValues = new List<ISpectralValue>();

                for (int j = 0; j < wavelengthCount; j++)
                {
                    spectralValues.Add(new SpectralValue(_currentDriver.GetWavelengthValue(j), _currentDriver.GetSpectralData(i, j)));
                }

                spectralCurves.Add(new SpectralCurve(SpectralGeometry.Zero45, spectralValues));
            }

            if (spectralSetCount > 1)
            {
                InsertSimpleSpotCurve(spectralCurves);
            }

            return spectralCurves;
        }

        /// <summary>
        /// Parses the space-separated reply with en-US rules, so "." is the decimal mark, and pairs
        /// token j with wavelength j. Example: a reply starting "12.5 13.1" sets 12.5 and 13.1 at
        /// the first two wavelengths. A token that fails to parse leaves 0 for that wavelength.
        /// </summary>
        private void InsertSimpleSpotCurve(List<ISpectralCurve> spectralCurves )
        {
            Log.Info("DCE mode: Inserting simple spot refls");
            var simpleStr = Execute(RecalcSimpleCommand);
            Log.Info("meas get simple:" + simpleStr);

            int wavelengthCount = _currentDriver.GetWavelengthCount();
            var data = new float[wavelengthCount];
            var split = simpleStr.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var culture = new System.Globalization.CultureInfo("en-US", false);

            var simpleSpotSpectralValues = new List<ISpectralValue>();

            for (int j = 0; j < wavelengthCount; j++)
            {
                System.Single.TryParse(split[j], NumberStyles.Float, culture, out data[j]);
                simpleSpotSpectralValues.Add(new SpectralValue(_currentDriver.GetWavelengthValue(j), data[j]));
            }
            //prepend this curve to the beginning of the spectral curve list
            spectralCurves.Insert(0, new SpectralCurve(SpectralGeometry.Zero45, simpleSpotSpectralValues));
        }

        /// <summary>
        /// Returns the raw reply of the plaque serial command, with no trimming.
        /// </summary>
        private string GetCalPlaqueSerialNumber()
        {
            return Execute(GetCalPlaqueSerialCommand);
        }

        /// <summary>
        /// Returns the whole version reply, while GetFirmwareVersion and GetModelNumber each pick
        /// tokens from the same reply.
        /// </summary>
        private string GetBootVersion()
        {
            return Execute(GetVersionCommand);
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for VS3 devices");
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
        /// Trims the driver's serial string at the first carriage return.
        /// </summary>
        public string GetSerialNumber()
        {
            return _currentDriver.GetSerialNum().TrimAtCR();
        }

        /// <summary>
        /// An empty reply gives "firmware_unknown" and a bare "&lt;00&gt;" gives "virt_fv".
        /// Otherwise the reply is split on single spaces and tokens 2 and 3 are joined; for
        /// example, "t0 t1 t2 t3" becomes "t2 t3".
        /// </summary>
        public string GetFirmwareVersion()
        {
            var versions = Execute(GetVersionCommand);
            if (versions.IsEmpty())
            {
                return "firmware_unknown";
            }

            if (versions == "<00>")
            {
                return "virt_fv";
            }

            var firmwareVersions = versions.Split(' ');
            return firmwareVersions[2] + " " + firmwareVersions[3];
        }

        /// <summary>
        /// Same reply and fallbacks as GetFirmwareVersion, but returns token 1; for example, "t0 t1
        /// t2" gives "t1".
        /// </summary>
        public string GetModelNumber()
        {
            var versions = Execute(GetVersionCommand);
            if (versions.IsEmpty())
            {
                return "model_unknown";
            }

            if (versions == "<00>")
            {
                return "virt_model";
            }

            var modelNumbers = versions.Split(' ');
            return modelNumbers[1];
        }

        /// <summary>
        /// Opens the link, splits the white plaque reply on spaces and converts the first 31
        /// tokens, each cut at a carriage return so the last token loses any line ending. Tokens
        /// past 31 are ignored, a short reply is logged, and the link is closed in finally.
        /// </summary>
        public double[] GetCalibrationPlaqueValues()
        {
            ConnectForInstrumentInformation();
            try
            {
                var stringLabValues = Execute(GetWhiteCalPlaqueValuesCommand).Split(' ');
                if (stringLabValues.Length < _calibrationWavelengths.Length)
                {
                    Log.Error(string.Format("The get calibration plaque values command has returned an invalid number of results.  Expecting 31 values, got {0} values.", stringLabValues.Length));
                }

                var calibrationPlaqueValues = new double[_calibrationWavelengths.Length];
                for (int i = 0; i < _calibrationWavelengths.Length; i++)
                {
                    calibrationPlaqueValues[i] = stringLabValues[i].TrimAtCR().ToDouble();
                }

                return calibrationPlaqueValues;
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        /// <summary>
        /// Converts the plaque reflectances with the same D50/2° setting used for measurements, so
        /// the two results can be compared directly.
        /// </summary>
        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            var spectralValues = GetCalibrationPlaqueValues();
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
            throw new ApplicationException("Spot size adjustment is not supported for VS3100 devices");
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for VS3100 devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for VS3100 devices");
        }

        /// <summary>
        /// Always reports the normal position; this class does not query the device for it.
        /// </summary>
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
            return true;
        }
        
        public bool IsDominantColorExtractionSupported()
        {
            return true;
        }

        public bool IsDASTDiagnosticsSupported()
        {
            return true;
        }

        /// <summary>
        /// Only a reply of exactly "1" counts as pressed; any other reply, including "1" followed
        /// by a carriage return, counts as not pressed.
        /// </summary>
        public bool IsMeasureButtonPressed()
        {
            return Execute("IsButtonPressed") == "1";
        }

        /// <summary>
        /// Every text command goes through the current driver, so a driver must have been chosen by
        /// CreateAutoConnection.
        /// </summary>
        private string Execute(string cmd)
        {
            return _currentDriver.Execute(cmd);
        }

        public bool LivePreviewSupported => true;
        public bool MeasureButtonSupported => true;

        /// <summary>
        /// Does nothing if no driver has been chosen; the same holds for StopPreview.
        /// </summary>
        public void StartPreview()
        {
            if (_currentDriver != null)
            {
                _currentDriver.Execute("Preview ON");
            }
        }

        public void StopPreview()
        {
            if (_currentDriver != null)
            {
                _currentDriver.Execute("Preview OFF");
            }
        }

        /// <summary>
        /// Coordinates are checked before the null driver check, so out-of-range values throw even
        /// without a device. The command text is sent as one byte per character; the defaults give
        /// "CaptureImage 164 164 0". A null is returned when no driver is set or no bytes arrive;
        /// otherwise the whole fixed-size buffer is returned.
        /// </summary>
        public byte[] GetLivePreviewData()
        {
            if ((_livePreviewX < 0) || (_livePreviewX > 400))
            {
                throw new ArgumentException("Invalid _livePreviewX", "_livePreviewX");
            }

            if ((_livePreviewY < 0) || (_livePreviewY > 400))
            {
                throw new ArgumentException("Invalid _livePreviewY", "_livePreviewY");
            }

            if (_currentDriver == null)
            {
                return null;
            }

            Int32 x = _livePreviewX;
            Int32 y = _livePreviewY;
            Int32 apertureDiameter = _virtualApertureDiameter;

            //
            // Convert to buffer.
            //
            byte[] cmdBuffer =
                string.Format("CaptureImage {0} {1} {2}", x, y, apertureDiameter)
                    .Select(c => (byte)c)
                    .ToArray();

            //
            // Allocate our response buffer.
            //
            byte[] bufResponse = new byte[previewBufferSize];

            var byteCount = _currentDriver.ExecuteBinary(cmdBuffer,
                (uint)cmdBuffer.Length,
                5000,
                bufResponse,
                (uint)bufResponse.Length);
            
            if (byteCount <= 0)
            {
                return null;
            }

            return bufResponse;
        }
        
        /// <summary>
        /// Sends the fixed "CaptureImage Lab" command with the same buffer size and null rules as
        /// the live preview; GetMeasurementResult calls it only when more than one spectral curve
        /// exists.
        /// </summary>
        public byte[] GetColorAccurateImage()
        {
            if (_currentDriver == null)
            {
                return null;
            }

            //
            // Convert to buffer.
            //
            byte[] cmdBuffer = "CaptureImage Lab"
                .Select(c => (byte)c)
                .ToArray();

            //
            // Allocate our response buffer.
            //
            byte[] bufResponse = new byte[previewBufferSize];

            var byteCount = _currentDriver.ExecuteBinary(cmdBuffer,
                (uint)cmdBuffer.Length,
                5000,
                bufResponse,
                (uint)bufResponse.Length);
            
            if (byteCount <= 0)
            {
                return null;
            }

            return bufResponse;
        }

        /// <summary>
        /// Only the name of set 0 decides the type; any name other than SIMPLE, SMART or DCE
        /// throws.
        /// </summary>
        public EMeasurementType GetSpectralSetType()
        {
            var spectralSetName = _currentDriver.GetSpectralSetName(0); //get first one in collection
            switch(spectralSetName)
            {
                case "SIMPLE": return EMeasurementType.Simple;
                case "SMART": return EMeasurementType.Smart;
                case "DCE": return EMeasurementType.DCE;
                default: throw new ApplicationException("Invalid spectral set name: " + spectralSetName);
            }
        }

        /// <summary>
        /// Returns Other without sending a command when the link is closed; a reply that matches
        /// none of the three exact names is logged and also mapped to Other.
        /// </summary>
        public ESliderPosition GetSliderPosition()
        {
            if (!this.IsConnected()) //this command will throw an exception if not connected, but it's not a problem, just disconnected, so just return Other
            {
                return ESliderPosition.Other;
            }

            var sliderPosition = Execute(GetSliderPositionCommand);
            switch (sliderPosition)
            {
                case "MEAS": return ESliderPosition.Measure;
                case "CAL": return ESliderPosition.Calibrate;
                case "OTHER": return ESliderPosition.Other;
                default:
                    Log.Warn(string.Format("Invalid slider position value: [{0}]. Probably just a disconnection.", sliderPosition));
                    return ESliderPosition.Other;
            }
        }

        public bool IsSliderPositionSupported() => true;

        /// <summary>
        /// The double-to-int casts truncate toward zero, so 164.9 becomes 164 and -0.5 becomes 0;
        /// range checks happen later, in GetLivePreviewData.
        /// </summary>
        public void SetLivePreviewTargetRing(Double x, Double y)
        {
            _livePreviewX = (Int32) x;
            _livePreviewY = (Int32)y;
        }

        /// <summary>
        /// Stored without checks and sent as is in the next preview capture command.
        /// </summary>
        public void SetApertureSize(int diameter)
        {
            _virtualApertureDiameter = diameter;
        }
        /// <summary>
        /// Only this query reaches the device; the other transform members return fixed values (an
        /// empty list, null, false) or do nothing.
        /// </summary>
        public bool IsTransformSupported() => _currentDriver.IsTransformSupported();

        public IEnumerable<string> GetSupportedTransformations() => new List<string>();

        public string GetActiveTransform() => null;

        public bool SetActiveTransform(string transformName) => false;

        public void CacheAndThenTurnOffTransform() { }

        public void TurnTransformBackOnFromCache() { }
    }
}
