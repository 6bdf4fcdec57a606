/*
 * Drives an SP52 colour instrument through an IXDS4Driver wrapper. It finds and remembers a
 * working serial port, connects and checks the device, takes live measurements, reads stored
 * samples, and runs calibration steps. Spectral reflectance is converted to XYZ, CIELab and a
 * display RGB with IColorLib, always under D50_2. Methods that create a connection only test the
 * port, save it and then close it again, so callers must use a Connect* method before any device
 * I/O and the matching Disconnect* method afterwards. Measurement and calibration results are
 * raised as events rather than returned. The static PollingLock serializes connection checks,
 * data-ready polling, disconnects and the switch to measurement mode.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;
using log4net;
using SoldaTix;
using SoldaTix.Utility;

namespace InstrumentDrivers.SP52
{
    internal class SP52Driver : IWombatDriver, IWombatPortableDriver, ISupportedDriver
    {
        #region Private Members

        private static readonly ILog Log = LogManager.GetLogger(typeof(SP52Driver));
        /// <summary>
        /// Static, so it is shared by every SP52Driver instance in the process. IsConnected,
        /// IsMeasurementDataReady, Disconnect and SetInstrumentToMeasurementMode all take it, which
        /// keeps a polling thread's device calls from interleaving with a disconnect issued from
        /// another thread.
        /// </summary>
        private static readonly object PollingLock = new object();
        /// <summary>
        /// The low-level device wrapper. Every command, connect, sample read and calibration step
        /// in this class goes through this one instance.
        /// </summary>
        private readonly IXDS4Driver _SP52XDS4;
        private readonly IColorLib _colorLib;
        private readonly ISleep _sleep;
        private readonly IInstrumentDriverSettings _settings;
        /// <summary>
        /// Means a port has been proven to work at least once, not that the port is open now. Both
        /// Create* methods set it to true and then close the port straight away.
        /// </summary>
        private bool _isConnectionCreated;
        /// <summary>
        /// CancelCurrentMeasurement sets this flag, typically from another thread, and the
        /// PollForMeasurement loop reads it. PerformMeasurement and PollForMeasurement both clear
        /// it when they start, so a cancel requested before polling begins is discarded.
        /// </summary>
        private bool _isMeasCancelled;
        
        #endregion

        #region Private Constants

        /// <summary>
        /// There are 21 labels, and their positions match the 21 plaque values checked in
        /// GetCalibrationPlaqueValues. The steps are 10 nm from 390 to 460, then 20 nm from 480 to
        /// 700, then the single value 710.
        /// </summary>
        private readonly string[] _calibrationWavelengths = {"390","400","410","420","430","440","450","460","480","500","520","540","560","580","600","620","640","660","680","700","710"};

        private const string GetCalPlaqueSerialCommand = "12XD";
        private const string GetCalPlaqueValuesCommand = "06XD";
        private const string GetVersionInfoCommand = "SV";
        private const string GetBootVersionCommand = "BV";
        /// <summary>
        /// The sample index is formatted into the front of the command, so index 5 produces
        /// "502GM". RetrieveSampleName and GetSampleTimeStamp both parse the comma-separated reply
        /// to this command.
        /// </summary>
        private const string GetSampleInformation = "{0}02GM";
        private const string GetSampleName = "{0}01GT";
        /// <summary>
        /// The same setting name serves two purposes: its option list, separated by ';', gives the
        /// candidate ports, and setting it selects one of them.
        /// </summary>
        private const string ConnectionMethodSetting = "Connection_Method";
        /// <summary>
        /// Every reflectance-to-XYZ and XYZ-to-Lab conversion in the class uses this illuminant and
        /// observer, including those for measured and stored samples as well as the plaque.
        /// </summary>
        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D50_2;

        /// <summary>
        /// With 250 ms per sleep, a measurement that becomes ready after about one second costs
        /// roughly four sleeps.
        /// </summary>
        private const int MeasurementPollingInterval = 250; //ms
        /// <summary>
        /// The default limit for RetrievedStoredSamples and the upper clamp in
        /// RetrievedStoredSamplesRanged.
        /// </summary>
        private const int MaximumNumberOfSamples = 4000;

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Builds the real wrapper, colour library and sleeper. The other constructor accepts
        /// substitutes, for example an ISleep that returns immediately so polling runs without real
        /// delays.
        /// </summary>
        internal SP52Driver(IInstrumentDriverSettings settings)
            : this(new Sp5200XDS4Driver(), new ColorLib(), new ThreadSleep(), settings)
        {
        }

        internal SP52Driver(IXDS4Driver SP52, IColorLib colorLib, ISleep sleep, IInstrumentDriverSettings settings)
        {
            _SP52XDS4 = SP52;
            _colorLib = colorLib;
            _sleep = sleep;
            _settings = settings;
            // Stays null until CreateAndLogException or CreateAndLogConnectionException records
            // the first error.
            LastInstrumentError = null;
            _isConnectionCreated = false;
			_isMeasCancelled = false;
        }

        #endregion

        #region Driver Setup

        public int MaximumSamplesToRetrieve
        {
            get { return 1; }
        }

        /// <summary>
        /// If the wrapper rejects the option, this throws an exception carrying the wrapper's error
        /// text and hex code, and the same exception is stored in LastInstrumentError.
        /// </summary>
        public void SetOption(string setting, string option)
        {
            if (!_SP52XDS4.SetOption(setting, option))
            {
                throw CreateAndLogException(_SP52XDS4.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
            }
        }

        public string GetAvailableSettings()
        {
            return _SP52XDS4.GetAvailableSettings();
        }

        public string GetSettingOptions(string param)
        {
            return _SP52XDS4.GetSettingOptions(param);
        }

        /// <summary>
        /// Splits the option list on ';', so "A;B" yields "A" and "B". An empty list still yields
        /// one empty entry, which CreateAutoConnection will try as a port.
        /// </summary>
        private IEnumerable<string> GetAvailableComPorts()
        {
            return GetSettingOptions(ConnectionMethodSetting).Split(';');
        }

        #endregion

        #region SP52 Drivers

        #region IWombatDriver Events
        public event CalibrationComplete CalibrateSuccess;
        public event CalibrationComplete CalibrateFail;
        public event CalibrationError CalibrateException;
        public event VerifyComplete VerifyComplete;
        public event MeasurementSuccess MeasurementSuccess;
        public event MeasurementError MeasurementError;
        public event Action MeasurementCancelled;
        #endregion IWombatDriver Events

        /// <summary>
        /// Holds only the most recent error created by the CreateAndLog* helpers. A later
        /// successful operation does not clear it.
        /// </summary>
        public Exception LastInstrumentError
        {
            get;
            private set;
        }

        #region IWombatDriver

        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType>{InstrumentType.SP52};
        }

        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType> { InstrumentType.SP52 };
        }

        /// <summary>
        /// The spot and portable roles share this one instance, so they also share the connection
        /// flag and the measurement cancel flag.
        /// </summary>
        public IWombatDriver GetSpotMeasurementDriver()
        {
            return this;
        }

        public IWombatPortableDriver GetPortableDriver()
        {
            return this;
        }

        public bool IsConnectionCreated()
        {
            return _isConnectionCreated;
        }

        /// <summary>
        /// Reuses the port saved in settings by an earlier CreateAutoConnection. A successful
        /// connect only proves that the port works; the port is closed again before this method
        /// returns.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            if (StringUtils.IsEmpty(_settings.ConnectionMethodSP52))
            {
                Log.Error(string.Format("User attempted to recreate a known connection for a device [{0}] that they had no connection settings for", instrumentType));
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            Log.Info(string.Format("Attempting to connect using serial port '{0}'", _settings.ConnectionMethodSP52));

            _SP52XDS4.SetOption(ConnectionMethodSetting, _settings.ConnectionMethodSP52);

            if (!_SP52XDS4.Connect())
            {
                Log.Error(string.Format("Failed to recreate spot device connection with driver error [{0}] and error code [{1}] using serial port [{2}]", _SP52XDS4.GetLastErrorString(), _SP52XDS4.GetLastErrorCode(), _settings.ConnectionMethodSP52));
                _isConnectionCreated = false;
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            // The flag is set before Disconnect closes the port, so a true value means "known good
            // port" and not "currently open".
            _isConnectionCreated = true;

            Disconnect();
        }

        /// <summary>
        /// Tries the listed ports in order and stops at the first one that connects. That port is
        /// written to settings so that CreateLastKnownConnectionFor can reconnect later without
        /// scanning again.
        /// </summary>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.SP52)
            {
                var msg = string.Format("Attempted to create a connection for an instrument [{0}] not supported by the SP52 Driver", instrumentType);
                Log.Error(msg);
                throw new ApplicationException(msg);
            }
            
            // Closes any port that is already open so that each Connect in the loop starts from a
            // closed state.
            _SP52XDS4.Disconnect();

            bool hasConnection = false;
            foreach (string comPort in GetAvailableComPorts())
            {
                Log.Info(string.Format("Attempting to connect using serial port '{0}'", comPort));
                _SP52XDS4.SetOption(ConnectionMethodSetting, comPort);
                if (_SP52XDS4.Connect())
                {
                    hasConnection = true;
                    _settings.ConnectionMethodSP52 = comPort;
                    break;
                }

                Log.Warn(string.Format("Failed to connect using serial port '{0}'", comPort));
            }
            
            if (!hasConnection)
            {
                // The error text and code are read after the loop, so they reflect what the
                // wrapper holds after the final attempt.
                var errMsg = string.Format("Failed to connect using SP52 driver with driver error [{0}] and error code [{1}]", _SP52XDS4.GetLastErrorString(), _SP52XDS4.GetLastErrorCode());
                Log.Error(errMsg);
                // Clears the connection flag and closes the port before the failure is thrown.
                DestroyConnection();
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            _isConnectionCreated = true;

            Disconnect();
        }

        public void ConnectPortable()
        {
            ConnectAndVerify();
        }

        public void DisconnectPortable()
        {
            Disconnect();
        }

        public void DestroyConnection()
        {
            // The wrapper reference comes from a constructor argument, so this check guards the
            // Disconnect call, while the flag is cleared in every case.
            if (_SP52XDS4 != null)
            {
                Disconnect();
            }

            _isConnectionCreated = false;
        }

        /// <summary>
        /// Reads a summary for each sample in the clamped range. Each summary holds a timestamp,
        /// the first reflectance set converted to a display colour, and a name. The list is
        /// returned newest first.
        /// </summary>
        public IEnumerable<IStoredSample> RetrievedStoredSamplesRanged(int startSampleIndex, int endSampleIndex)
        {
            // Resets the tracer so that the trace at the end measures only this call.
            TimeTracer.Reset();

            if (!IsConnected())
            {
                const string errorMessage = "You must first connect to instrument prior to retrieving stored samples.";
                Log.Error(errorMessage);
                throw new Exception(errorMessage);
            }

            var storedSamples = new List<StoredSample>();

            // GetNumberOfStoredMeasurements checks the connection again, which means another
            // firmware version query to the device.
            int numberOfStoredMeasurements = GetNumberOfStoredMeasurements();
            Console.WriteLine(string.Format("Device has {0} stored samples from device", numberOfStoredMeasurements));

            // Device sample indices are 1-based, and RetrieveSampleName throws for any index
            // outside 1..count. The upper clamp uses both MaximumNumberOfSamples and the stored
            // count, so a range past the count stops at the last stored sample.
            startSampleIndex = Math.Max(startSampleIndex, 1);
            endSampleIndex = Math.Min(endSampleIndex, Math.Min(MaximumNumberOfSamples, numberOfStoredMeasurements));
     
            Console.WriteLine(string.Format("Retrieving Samples {0} to {1}", startSampleIndex, endSampleIndex));

            // As an example, a start of 0 and an end of 10 with 6 stored samples gives indices 1
            // to 6. A start of 8 with the same count gives an end of 6, so the loop does not run
            // and the list comes back empty.
            for (int i = startSampleIndex; i <= endSampleIndex; ++i)
            {
                // Each sample needs several device round trips. GetReflectancesForSampleIndex also
                // changes the wrapper's current sample as it goes.
                DateTime timestamp = GetSampleTimeStamp(i);
                double[] reflectances = GetReflectancesForSampleIndex(i);
                XYZ xyzInstrumentIlluminant = _colorLib.ReflToXYZ(reflectances, CalibrationPlaqueIlluminantObserver);
                Color color4Display = _colorLib.XYZtoRGB(xyzInstrumentIlluminant);
                string sampleName = RetrieveSampleName(i);
                storedSamples.Add(new StoredSample{ DateOfMeasurement = timestamp, SampleIndex = i, Color = color4Display, SampleName = sampleName});
            }
            // An ascending sort followed by Reverse yields newest first. List.Sort is unstable, so
            // samples with equal timestamps have no defined order.
            storedSamples.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            storedSamples.Reverse();

            TimeTracer.Trace(string.Format("Retrieved {0} samples", storedSamples.Count));
            return storedSamples;
        }

        /// <summary>
        /// Counts as connected only when the wrapper reports an open port and a firmware query
        /// returns text. GetFirmwareVersion turns any failure into "", so an unresponsive device
        /// reads as disconnected here instead of throwing.
        /// </summary>
        public bool IsConnected()
        {
            lock (PollingLock)
            {
                if (!_SP52XDS4.IsConnected())
                {
                    return false;
                }

                var fw = GetFirmwareVersion();
                return fw != "";
            }
        }

        /// <summary>
        /// Throws when the device is not connected. Otherwise the count comes straight from the
        /// wrapper.
        /// </summary>
        public int GetNumberOfStoredMeasurements()
        {
            if (!IsConnected())
            {
                const string errorMessage ="You must first connect to instrument prior to retrieving stored samples.";
                Log.Error(errorMessage);
                throw new Exception(errorMessage);
            }

            return _SP52XDS4.GetSampleCount();
        }

        /// <summary>
        /// Walks from the newest index downward. For example, 10 stored samples with a maximum of 4
        /// gives a start of max(1, 10-4+1) = 7, so indices 10, 9, 8 and 7 are read. With 3 stored
        /// samples and the default maximum the start is 1, giving 3, 2, 1. A maximum of 0 makes the
        /// start exceed the count, so nothing is read.
        /// </summary>
        public IEnumerable<IStoredSample> RetrievedStoredSamples(int maxNumberToRetrieve = MaximumNumberOfSamples)
        {
            TimeTracer.Reset();

            if (!IsConnected())
            {
                const string errorMessage = "You must first connect to instrument prior to retrieving stored samples.";
                Log.Error(errorMessage);
                throw new Exception(errorMessage);
            }

            var storedSamples = new List<StoredSample>();

            int numberOfStoredMeasurements = GetNumberOfStoredMeasurements();
            Console.WriteLine(string.Format("Device has {0} stored samples from device", numberOfStoredMeasurements));

            int numberToRetrieve = Math.Min(numberOfStoredMeasurements, maxNumberToRetrieve);
            Console.WriteLine(string.Format("Retrieving {0} stored samples from device", numberToRetrieve));

            // Clamping to 1 keeps the loop from asking for index 0 or lower, which
            // RetrieveSampleName would reject.
            int startSampleWithoutDisplaying = Math.Max(1, numberOfStoredMeasurements - maxNumberToRetrieve + 1);

            for (var sampleIndex = numberOfStoredMeasurements; sampleIndex >= startSampleWithoutDisplaying; --sampleIndex)
            {
                DateTime timestamp = GetSampleTimeStamp(sampleIndex);
                double[] reflectances = GetReflectancesForSampleIndex(sampleIndex);
                XYZ xyzInstrumentIlluminant = _colorLib.ReflToXYZ(reflectances, CalibrationPlaqueIlluminantObserver);
                Color color4Display = _colorLib.XYZtoRGB(xyzInstrumentIlluminant);
                string sampleName = RetrieveSampleName(sampleIndex);
                storedSamples.Add(new StoredSample{ DateOfMeasurement = timestamp, SampleIndex = sampleIndex, Color = color4Display, SampleName = sampleName});
            }

            storedSamples.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            storedSamples.Reverse();

            TimeTracer.Trace(string.Format("Retrieved {0} samples", storedSamples.Count));
            return storedSamples;
        }

        /// <summary>
        /// Reads the serial number, plaque serial and versions once, then selects the sample. The
        /// spectral reads in GetCurrentSampleMeasurement take no sample index and act on whichever
        /// sample is current, so SetCurrentSample must come first.
        /// </summary>
        public IMeasurement RetrieveStoredMeasurement(int sampleIndex)
        {
            if (!IsConnected())
            {
                const string errorMessage =  "You must first connect to instrument prior to retrieving stored measurement.";
                Log.Error(errorMessage);
                throw new Exception(errorMessage);
            }

            var serialNum = GetSerialNumber();
            var calPlaqueSerialNum = GetCalPlaqueSerialNumber();
            var bootVersion = GetBootVersion();
            var firmwareVersion = GetFirmwareVersion();

            _SP52XDS4.SetCurrentSample(sampleIndex);
            
            return GetCurrentSampleMeasurement(sampleIndex, serialNum, calPlaqueSerialNum, bootVersion, firmwareVersion);
        }

        /// <summary>
        /// The device identity is read once and shared by every measurement. Samples are selected
        /// one by one from index 1 up to the count, and the result is sorted newest first.
        /// </summary>
        public IEnumerable<IMeasurement> RetrieveStoredMeasurements()
        {
            if (!IsConnected())
            {
                const string errorMessage = "You must first connect to instrument prior to retrieving stored measurements.";
                Log.Error(errorMessage);
                throw new Exception(errorMessage);
            }

            var measurements = new List<IMeasurement>();

            int numberOfStoredMeasurements = GetNumberOfStoredMeasurements();
            Console.WriteLine(string.Format("Retrieving {0} stored samples from device", numberOfStoredMeasurements));

            var serialNum = GetSerialNumber();
            var calPlaqueSerialNum = GetCalPlaqueSerialNumber();
            var bootVersion = GetBootVersion();
            var firmwareVersion = GetFirmwareVersion();

            for (int i = 1; i <= numberOfStoredMeasurements; i++)
            {
                _SP52XDS4.SetCurrentSample(i);
                measurements.Add(GetCurrentSampleMeasurement(i, serialNum, calPlaqueSerialNum, bootVersion, firmwareVersion));
            }

            measurements.Sort((a,b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            measurements.Reverse();

            return measurements;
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
            throw new ApplicationException("Odometers are not supported for SP52 devices");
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
        /// When the wrapper reports no open port this returns silently instead of throwing.
        /// </summary>
        public void CancelCurrentCalibration()
        {
            if (!_SP52XDS4.IsConnected())
            {
                return;
            }
            _SP52XDS4.AbortCalibration();
        }

        /// <summary>
        /// Intentionally empty: PerformSpotCalibration runs the step synchronously and raises its
        /// own events.
        /// </summary>
        public void PollForCalibration(ECalibrationType calibrationType)
        {
        }

        /// <summary>
        /// A type counts as supported only when its enum name exactly matches, case included, one
        /// of the ';'-separated steps the wrapper reports. For example, a report of "A;B" matches
        /// only types named A or B.
        /// </summary>
        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            return _SP52XDS4.GetCalSteps().Split(';').Any(calStep => calibrationType.ToString() == calStep);
        }

        /// <summary>
        /// Failures are reported through CalibrateException instead of being thrown, success through
        /// CalibrateSuccess; the port is closed on every path before either is raised.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    CalibrateException(calibrationType, new ApplicationException(string.Format("Calibration type [{0}] not supported", calibrationType)));
                    return;
                }

                ConnectForCalibration();
                if (!_SP52XDS4.CalibrateStep(calibrationType.ToString()))
                {
                    // Used here for logging and for setting LastInstrumentError; the return value
                    // is discarded and the stored error is what gets passed to the event.
                    CreateAndLogException(_SP52XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
                    DisconnectCalibration();
                    CalibrateException(calibrationType, LastInstrumentError);
                    return;
                }
                DisconnectCalibration();
                CalibrateSuccess(calibrationType);
            }
            catch (Exception e)
            {
                // Also reached when ConnectForCalibration itself fails, in which case Disconnect
                // runs on a port that may never have opened.
                DisconnectCalibration();
                CalibrateException(calibrationType, e);
            }
        }

        /// <summary>
        /// ConnectAndVerify throws before the try block if it fails. Once connected, the finally
        /// block closes the port even when the status query throws.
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

        public bool IsCalibrationRequiredAlreadyConnected()
        {
            // Any non-zero calibration status counts as "required". The caller must already hold
            // an open connection.
            return _SP52XDS4.GetCalStatus() != 0;
        }

        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return EInstrumentActivationType.InstrumentDisplay;
        }

        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify calibration is not supported for SP52 Driver devices");
        }

        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.User;
        }

        public void ConnectForMeasurement()
        {
            // The connection is opened and checked first, and only then is the device switched
            // into measurement mode.
            ConnectAndVerify();

            SetInstrumentToMeasurementMode();
        }

        public void DisconnectMeasurement()
        {
            Disconnect();
        }

        public void CancelCurrentMeasurement()
        {
            // Only sets the flag. It ends the PollForMeasurement loop but has no effect on a
            // Measure call inside PerformMeasurement that is already running.
            _isMeasCancelled = true;
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for SP52 devices");
        }

        /// <summary>
        /// Triggers a measurement and blocks until it finishes. The result goes to
        /// MeasurementSuccess; wrapper failures and any exception, including one from building the
        /// result, go to MeasurementError.
        /// </summary>
        public void PerformMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                if (!_SP52XDS4.Measure())
                {
                    MeasurementError(CreateAndLogException(_SP52XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                    return;
                }
                MeasurementSuccess(GetMeasurementResult());
            }
            catch (Exception e)
            {
                MeasurementError(e);
            }
        }

        public void PollForMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                // Each check of IsMeasurementDataReady takes PollingLock. The loop ends on
                // cancellation or when data is ready, sleeping the polling interval between
                // checks.
                while (!_isMeasCancelled && !IsMeasurementDataReady())
                {
                    _sleep.SleepMS(MeasurementPollingInterval);
                }

                // Cancellation is tested before the error code, so when a cancel and ready data
                // arrive together the cancel wins and no result is read.
                if (_isMeasCancelled)
                {
                    MeasurementCancelled();
                    return;
                }

                // Data being ready is not treated as success on its own; a non-zero wrapper error
                // code at that point is reported as a measurement error.
                if (_SP52XDS4.GetLastErrorCode() != 0)
                {
                    MeasurementError(CreateAndLogException(_SP52XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                    return;
                }

                MeasurementSuccess(GetMeasurementResult());
            }
            catch (Exception e)
            {
                MeasurementError(e);
            }
        }

        #endregion

        private bool IsMeasurementDataReady()
        {
            lock (PollingLock)
            {
                return _SP52XDS4.IsDataReady();
            }
        }

        #region Private Methods

        private void Disconnect()
        {
            lock (PollingLock)
            {
                _SP52XDS4.Disconnect();
            }
        }

        /// <summary>
        /// Opens the port, then runs GetModelNumber as a check that the device answers. If that
        /// check fails, the port is closed and the original exception is rethrown. Because the
        /// model number is cached after its first success, later calls send no command and only
        /// confirm that Connect succeeded.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (!_SP52XDS4.Connect())
            {
                throw CreateAndLogConnectionException(_SP52XDS4.GetLastErrorString(), GetErrorCodeHex(), "Connect");
            }

            try
            {
                GetModelNumber();
            }
            catch
            {
                Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Logs the failure and stores it in LastInstrumentError. The status code travels as the
        /// inner exception's message. The exception is returned rather than thrown so callers can
        /// either throw it or hand it to an event.
        /// </summary>
        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            Log.Error(string.Format("Error While Performing Command [{0}]: StatusCode[{1}]  Description[{2}]", cmd, statusCode, msg));
            LastInstrumentError = new Exception(msg, new Exception(statusCode));
            return LastInstrumentError;
        }

        private ConnectionFailedException CreateAndLogConnectionException(string msg, string statusCode, string cmd)
        {
            Log.Error(string.Format("Error While Performing Command [{0}]: StatusCode[{1}]  Description[{2}]", cmd, statusCode, msg));
            var ex = new ConnectionFailedException(msg, new Exception(statusCode));
            LastInstrumentError = ex;
            return ex;
        }

        /// <summary>
        /// Formats the code as upper-case hex, so 255 becomes "0xFF" and 0 becomes "0x0".
        /// </summary>
        private string GetErrorCodeHex()
        {
            return "0x" + _SP52XDS4.GetLastErrorCode().ToString("X");
        }

        public string GetSerialNumber()
        {
            return _SP52XDS4.GetSerialNum();
        }

        private string GetCalPlaqueSerialNumber()
        {
            return Execute(GetCalPlaqueSerialCommand);
        }

        /// <summary>
        /// Takes the third space-separated token of the reply, so "A B C" gives "C". An empty
        /// reply, which Execute throws on, or one with fewer than three tokens is logged and turned
        /// into "".
        /// </summary>
        private string GetBootVersion()
        {
            try
            {
                return Execute(GetBootVersionCommand).Split(' ')[2];
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Error [{0}] getting Boot Version for SP52 device", e.Message), e);
                return "";
            }
        }

        /// <summary>
        /// Same parsing as GetBootVersion, applied to the version reply. IsConnected depends on the
        /// "" fallback to report a dead device.
        /// </summary>
        public string GetFirmwareVersion()
        {
            try
            {
                return Execute(GetVersionInfoCommand).Split(' ')[2];
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Error [{0}] getting Firmware Version for SP52 device", e.Message), e);
                return "";
            }
        }

        /// <summary>
        /// Takes the second token of the same version reply that GetFirmwareVersion uses. The value
        /// is cached for the lifetime of this driver instance, even across reconnects. Unlike the
        /// version getters, failures here propagate, which ConnectAndVerify relies on.
        /// </summary>
        public string GetModelNumber()
        {
            if (_modelNumber == null)
            {
                _modelNumber = Execute(GetVersionInfoCommand).Split(' ')[1];
            }
            return _modelNumber;
        }

        public void ConnectForInstrumentInformation()
        {
            ConnectAndVerify();
        }

        public void DisconnectInstrumentInformation()
        {
            Disconnect();
        }

        /// <summary>
        /// Opens and closes its own connection, closing in the finally block. A count other than 21
        /// is only logged, and the array is returned unchanged.
        /// </summary>
        public double[] GetCalibrationPlaqueValues()
        {
            ConnectForInstrumentInformation();
            try
            {
                var result = ConvertCommaDelimitedDoublesToDoubleArray(Execute(GetCalPlaqueValuesCommand));
                if (result.Length != 21)
                {
                    Log.Error(string.Format("The get calibration plaque values command has returned an invalid number of results.  Expecting 21 values, got {0} values.", result.Length));
                }
                return result;
            }
            finally 
            {
                DisconnectInstrumentInformation();
            }
        }

        private static double[] ConvertCommaDelimitedDoublesToDoubleArray(string valueList)
        {
            var result = valueList.Split(',').Select(value => value.Trim().ToDoubleEnglish()).ToList().ToArray();
            return result.ToArray();
        }

        /// <summary>
        /// Reads the 21 plaque values, expands them to a 31-point grid, then converts them to XYZ
        /// and Lab under D50_2.
        /// </summary>
        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            var refl = SynthesizeCalPlaqueValuesTo31Point(GetCalibrationPlaqueValues());
            XYZ instrumentIlluminantXYZ = _colorLib.ReflToXYZ(refl, CalibrationPlaqueIlluminantObserver);
            Lab cieLab = _colorLib.XYZtoCIELab(instrumentIlluminantXYZ, CalibrationPlaqueIlluminantObserver);
            return new XYZLAB(instrumentIlluminantXYZ, cieLab);
        }

        /// <summary>
        /// Maps the 21-point plaque grid onto 31 points at 10 nm steps from 400 to 700. Input index
        /// k corresponds to _calibrationWavelengths[k], so the 390 and 710 values are dropped.
        /// Points present in the input are copied, and each 10 nm gap between 20 nm points becomes
        /// the average of its neighbours: 460 = 0.80 and 480 = 0.84 give 470 = 0.82. An input
        /// shorter than 20 values throws IndexOutOfRangeException.
        /// </summary>
        private static double[] SynthesizeCalPlaqueValuesTo31Point(double[] calPlaqueRefls)
        {
            double[] synthesizedCalPlaqueRefls = new double[31];

            // The source offset of 1 skips input index 0, the 390 nm value.
            Array.Copy(calPlaqueRefls, 1, synthesizedCalPlaqueRefls, 0, 7);  // Duplicates 400-460, 7 items
            synthesizedCalPlaqueRefls[7] = (calPlaqueRefls[7] + calPlaqueRefls[8]) / 2.0;  // 470nm
            synthesizedCalPlaqueRefls[8] = calPlaqueRefls[8];                              // 480nm
            synthesizedCalPlaqueRefls[9] = (calPlaqueRefls[8] + calPlaqueRefls[9]) / 2.0;  // 490nm
            synthesizedCalPlaqueRefls[10] = calPlaqueRefls[9];                             // 500nm
            synthesizedCalPlaqueRefls[11] = (calPlaqueRefls[9] + calPlaqueRefls[10]) / 2.0;  // 510nm
            synthesizedCalPlaqueRefls[12] = calPlaqueRefls[10];                              // 520nm
            synthesizedCalPlaqueRefls[13] = (calPlaqueRefls[10] + calPlaqueRefls[11]) / 2.0;  // 530nm
            synthesizedCalPlaqueRefls[14] = calPlaqueRefls[11];                              // 540nm
            synthesizedCalPlaqueRefls[15] = (calPlaqueRefls[11] + calPlaqueRefls[12]) / 2.0;  // 550nm
            synthesizedCalPlaqueRefls[16] = calPlaqueRefls[12];                              // 560nm
            synthesizedCalPlaqueRefls[17] = (calPlaqueRefls[12] + calPlaqueRefls[13]) / 2.0;  // 570nm
            synthesizedCalPlaqueRefls[18] = calPlaqueRefls[13];                              // 580nm
            synthesizedCalPlaqueRefls[19] = (calPlaqueRefls[13] + calPlaqueRefls[14]) / 2.0;  // 590nm
            synthesizedCalPlaqueRefls[20] = calPlaqueRefls[14];                              // 600nm
            synthesizedCalPlaqueRefls[21] = (calPlaqueRefls[14] + calPlaqueRefls[15]) / 2.0;  // 610nm
            synthesizedCalPlaqueRefls[22] = calPlaqueRefls[15];                              // 620nm
            synthesizedCalPlaqueRefls[23] = (calPlaqueRefls[15] + calPlaqueRefls[16]) / 2.0;  // 630nm
            synthesizedCalPlaqueRefls[24] = calPlaqueRefls[16];                              // 640nm
            synthesizedCalPlaqueRefls[25] = (calPlaqueRefls[16] + calPlaqueRefls[17]) / 2.0;  // 650nm
            synthesizedCalPlaqueRefls[26] = calPlaqueRefls[17];                              // 660nm
            synthesizedCalPlaqueRefls[27] = (calPlaqueRefls[17] + calPlaqueRefls[18]) / 2.0;  // 670nm
            synthesizedCalPlaqueRefls[28] = calPlaqueRefls[18];                              // 680nm
            synthesizedCalPlaqueRefls[29] = (calPlaqueRefls[18] + calPlaqueRefls[19]) / 2.0;  // 690nm
            synthesizedCalPlaqueRefls[30] = calPlaqueRefls[19];                              // 700nm

            return synthesizedCalPlaqueRefls;
        }

        /// <summary>
        /// The same array instance is returned on every call, so any change a caller makes is seen
        /// by later callers.
        /// </summary>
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
            throw new ApplicationException("Spot size adjustment is not supported for SP52 devices");
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for SP52 devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for SP52 devices");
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

        /// <summary>
        /// Checks the index against a fresh sample count, which is another device round trip. It
        /// then reads the sample information record: field 9 is passed as the type, and field 12
        /// selects which name to fetch. The raw wrapper Execute is used, so an empty reply is not
        /// rejected here; a reply with too few fields throws IndexOutOfRangeException.
        /// FullSampleName combines the name and type.
        /// </summary>
        private string RetrieveSampleName(int index)
        {
            int sampleCount = _SP52XDS4.GetSampleCount();

            if (index < 1 || index > sampleCount)
            {
                throw new ArgumentOutOfRangeException("index", "Invalid sample index: " + index);
            }

            var fields = _SP52XDS4.Execute(string.Format(GetSampleInformation, index)).Split(',');
            var type = fields[9].Trim().ToInt();
            var sampleNameIndex = fields[12].Trim().ToInt();
            var sampleName = _SP52XDS4.Execute(string.Format(GetSampleName, sampleNameIndex)).Trim();

            var fullSampleName = new FullSampleName(sampleName, type);
            return fullSampleName.BuildFullSampleName();
        }

        /// <summary>
        /// Treats an empty reply as a failure and throws, with the command text included in the log
        /// entry and in LastInstrumentError.
        /// </summary>
        private string Execute(string cmd)
        {
            var result = _SP52XDS4.Execute(cmd);
            if (StringUtils.IsEmpty(result))
            {
                throw CreateAndLogException(_SP52XDS4.GetLastErrorString(), GetErrorCodeHex(), "Execute : " + cmd);
            }
            return result;
        }

        /// <summary>
        /// Parses fields 0 to 5 of the sample information record. A year field of n becomes 1900 +
        /// n. Any missing field, parse error or out-of-range value is logged as a warning, and the
        /// fixed fallback timestamp below is returned instead.
        /// </summary>
        private DateTime GetSampleTimeStamp(int sampleIndex)
        {
            //Hour(24) Minute Second Month Day Year(since 1900)
            try
            {
                var fields = _SP52XDS4.Execute(string.Format(GetSampleInformation, sampleIndex)).Split(',');

                var hour = int.Parse(fields[0].Trim());
                var minute = int.Parse(fields[1].Trim());
                var second = int.Parse(fields[2].Trim());
                var month = int.Parse(fields[3].Trim());
                var day = int.Parse(fields[4].Trim());
                var year = 1900 + int.Parse(fields[5].Trim());

                return new DateTime(year, month, day, hour, minute, second);
            }
            catch (Exception e)
            {
                Log.Warn(string.Format("Failed to parse timestamp for Sample [{0}] with error [{1}].  Returning timestamp of 'Epoch'", sampleIndex, e.Message));
                return new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// Builds the live measurement result. Every spectral set is read, but only sets named SPIN
        /// and SPEX are kept, as included and excluded curves; any other set is ignored. If neither
        /// is present the method throws. The identity fields are queried again here, and the result
        /// is flagged false, whereas stored samples are flagged true.
        /// </summary>
        private IMeasurement GetMeasurementResult()
        {
            var numPointsPerSpectralSet = _SP52XDS4.GetWavelengthCount();
            var numSpectralSets = _SP52XDS4.GetSpectralSetCount();
            var spectrum = new List<ISpectralCurve>();

            for (var j = 0; j < numSpectralSets; ++j)
            {
                var spectral = new List<ISpectralValue>();
                for (var i = 0; i < numPointsPerSpectralSet; ++i)
                {
                    var dblWavelength = _SP52XDS4.GetWavelengthValue(i);
                    var dblRefl = _SP52XDS4.GetSpectralData(j, i);
                    spectral.Add(new SpectralValue(dblWavelength, dblRefl));
                }

                var setName = _SP52XDS4.GetSpectralSetName(j);
                if (setName == "SPIN")
                {
                    spectrum.Add(new SpectralCurve(SpectralGeometry.Included, spectral));
                }
                else if (setName == "SPEX")
                {
                    spectrum.Add(new SpectralCurve(SpectralGeometry.Excluded, spectral));
                }
            }

            if (spectrum.Count <= 0)
            {
                throw new Exception("No spectral data was found.");
            }

            // Colorimetry uses the first curve kept, so whichever of SPIN and SPEX the device
            // lists first determines XYZ, Lab and the display colour.
            var xyz = _colorLib.ReflToXYZ(spectrum[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var color4Display = _colorLib.XYZtoRGB(xyz);

            // The timestamp is requested with index 0, and a parse failure yields the fallback
            // timestamp.
            var timeStamp = GetSampleTimeStamp(0);
            return new InstrumentMeasurement(spectrum, timeStamp, null, 0f, lab, xyz, InstrumentType.SP52.ToString(),
                                             GetSerialNumber(), GetCalPlaqueSerialNumber(), GetBootVersion(), GetFirmwareVersion(),
                                             CalibrationPlaqueIlluminantObserver, color4Display, false, null, null);
        }

        /// <summary>
        /// Side effect: makes sampleIndex the wrapper's current sample. Only set 0 is read,
        /// whatever its name, unlike the name filtering in GetCurrentSampleMeasurement.
        /// </summary>
        private double[] GetReflectancesForSampleIndex(int sampleIndex)
        {
            _SP52XDS4.SetCurrentSample(sampleIndex);

            int numPointsPerSpectralSet = _SP52XDS4.GetWavelengthCount();

            var values = new double[numPointsPerSpectralSet];
            for (var i = 0; i < numPointsPerSpectralSet; ++i)
            {
                values[i] = _SP52XDS4.GetSampleData(0, i);
            }
            return values;
        }

        /// <summary>
        /// Reads the sample the caller last selected with SetCurrentSample. The identity strings
        /// are passed in so that a loop over many samples queries them only once.
        /// </summary>
        private IMeasurement GetCurrentSampleMeasurement(int sampleIndex, string serialNumber, string calPlaqueSerialNumber, string bootVersion, string firmwareVersion)
        {
            var numPointsPerSpectralSet = _SP52XDS4.GetWavelengthCount();
            var numSpectralSets = _SP52XDS4.GetSpectralSetCount();
            var spectrum = new List<ISpectralCurve>();

            for (var j = 0; j < numSpectralSets; ++j)
            {
                var spectral = new List<ISpectralValue>();
                for (var i = 0; i < numPointsPerSpectralSet; ++i)
                {
                    var dblWavelength = _SP52XDS4.GetWavelengthValue(i);
                    var dblRefl = _SP52XDS4.GetSampleData(j, i);
                    spectral.Add(new SpectralValue(dblWavelength, dblRefl));
                }

                var setName = _SP52XDS4.GetSpectralSetName(j);
                if (setName == "SPIN")
                {
                    spectrum.Add(new SpectralCurve(SpectralGeometry.Included, spectral));
                }
                else if (setName == "SPEX")
                {
                    spectrum.Add(new SpectralCurve(SpectralGeometry.Excluded, spectral));
                }
            }

            if (spectrum.Count <= 0)
            {
                throw new Exception("No spectral data was found.");
            }

            var xyz = _colorLib.ReflToXYZ(spectrum[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var color4Display = _colorLib.XYZtoRGB(xyz);

            var timeStamp = GetSampleTimeStamp(sampleIndex);
            return new InstrumentMeasurement(spectrum, timeStamp, null, 0f, lab, xyz, InstrumentType.SP52.ToString(),
                                             serialNumber, calPlaqueSerialNumber, bootVersion, firmwareVersion,
                                             CalibrationPlaqueIlluminantObserver, color4Display, true, null, null);
        }

        /// <summary>
        /// Sends the same command twice under one lock. If either reply is empty, Execute throws
        /// and the second send does not happen.
        /// </summary>
        private void SetInstrumentToMeasurementMode()
        {
            lock (PollingLock)
            {
                Execute("0101sm");
                Execute("0101sm");
            }
        }

        public bool IsTransformSupported()
        {
            // Only this check goes to the device; the other transform members here return fixed
            // empty results or do nothing.
            return _SP52XDS4.IsTransformSupported();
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

        #endregion Private Methods

        #region Private Members

        /// <summary>
        /// Holds the cache behind GetModelNumber. It stays null until the first successful query
        /// and is never reset afterwards.
        /// </summary>
        private string _modelNumber;

        #endregion

        #endregion
    }
}
