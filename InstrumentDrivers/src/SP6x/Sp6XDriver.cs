/*
 * Controls SP62 and SP64 instruments by wrapping two IXDS4Driver back ends and sending instrument
 * calls to whichever one a connection step chose. CreateAutoConnection or
 * CreateLastKnownConnectionFor must run first. They set _currentDriver, prove the link works,
 * record the port and model code in the settings, and then disconnect. Later work reopens the link
 * through ConnectAndVerify and closes it with Disconnect. Live measurements, stored samples and
 * calibration plaque readings become spectral curves, XYZ, Lab, RGB and a gloss value tagged 60,
 * all through IColorLib. Calibration and measurement outcomes are raised as events, and instrument
 * failures are logged and kept in LastInstrumentError.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;
using log4net;
using SoldaTix;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using System.Linq;

namespace InstrumentDrivers.SP6x
{
    /// <summary>
    /// One instance fills the spot, portable and supported-driver roles at once, because the
    /// accessor methods return this. Most members dereference _currentDriver, so they need a
    /// successful connection step first; before that they fail with a NullReferenceException.
    /// </summary>
    internal class Sp6XDriver : IWombatDriver, IWombatPortableDriver, ISupportedDriver
    {
        /// <summary>
        /// These are the two candidate back ends, one per model. CreateAutoConnection probes
        /// _sp62XDS4 on every port before it tries _sp64XDS4.
        /// </summary>
        private readonly IXDS4Driver _sp62XDS4;
        private readonly IXDS4Driver _sp64XDS4;
        private readonly IColorLib _colorLib;
        private readonly ISleep _sleep;
        /// <summary>
        /// The back end chosen by the last connection step. It stays null until one runs, and all
        /// later commands go to it.
        /// </summary>
        private IXDS4Driver _currentDriver;
        /// <summary>
        /// Holds the remembered port and model code. TryConnect and CreateAutoConnection write
        /// them, and CreateLastKnownConnectionFor reads them back.
        /// </summary>
        private readonly IInstrumentDriverSettings _settings;
        /// <summary>
        /// True once a connection has been proven, even though every connection step disconnects
        /// straight afterwards, so it does not mean the link is open now. DestroyConnection and a
        /// failed last-known reconnect clear it.
        /// </summary>
        private bool _isConnectionCreated;
        /// <summary>
        /// CancelCurrentCalibration does not touch this flag. CancelCurrentMeasurement sets it,
        /// PollForMeasurement checks it on every loop pass, and both measurement methods reset it
        /// on entry.
        /// </summary>
        private bool _isMeasCancelled;

        private const string GetCalPlaqueSerialCommand = "12XD";
        private const string GetCalPlaqueValuesCommand = "06XD";
        private const string GetVersionInfoCommand = "SV";
        private const string GetBootVersionCommand = "BV";
        /// <summary>
        /// Format string taking a sample index: for index 5 it becomes "502GM".
        /// </summary>
        private const string GetSampleInformation = "{0}02GM";
        private const string GetSampleName = "{0}01GT";
        /// <summary>
        /// Setting name under which the back end lists its ports, separated by semicolons, and
        /// accepts the port to use.
        /// </summary>
        private const string ConnectionMethodSetting = "Connection_Method";
        /// <summary>
        /// Despite its name, this illuminant/observer is used for every reflectance conversion in
        /// the class: live and stored measurements, stored-sample colours, gloss and the plaque.
        /// </summary>
        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D50_2;
        /// <summary>
        /// Milliseconds slept between readiness checks in PollForMeasurement. This bounds how long
        /// a cancel takes to be noticed.
        /// </summary>
        private const int MeasurementPollingInterval = 250;
        /// <summary>
        /// Default limit for RetrievedStoredSamples and the upper clamp for the ranged retrieval.
        /// </summary>
        private const int MaximumNumberOfSamples = 4000;

        /// <summary>
        /// Wires in the concrete back ends, colour library and thread-based sleeper.
        /// </summary>
        internal Sp6XDriver(IInstrumentDriverSettings settings) : this(new Sp6200XDS4Driver(), new Sp6400XDS4Driver(), new ColorLib(), new ThreadSleep(), settings) { }

        /// <summary>
        /// Every collaborator is injectable here. A fake ISleep lets the polling loop run without
        /// real delays.
        /// </summary>
        internal Sp6XDriver(IXDS4Driver sp62, IXDS4Driver sp64, IColorLib colorLib, ISleep sleep, IInstrumentDriverSettings settings)
        {
            _sp62XDS4 = sp62;
            _sp64XDS4 = sp64;
            _colorLib = colorLib;
            _sleep = sleep;
            _settings = settings;
            _currentDriver = null;
            LastInstrumentError = null;
            _isConnectionCreated = false;
            _isMeasCancelled = false;
        }


        public int MaximumSamplesToRetrieve
        {
            get { return 1; }
        }

        /// <summary>
        /// Forwards to the back end. A false return becomes an exception built by
        /// CreateAndLogException, which also stores it in LastInstrumentError.
        /// </summary>
        public void SetOption(string setting, string option)
        {
            if (!_currentDriver.SetOption(setting, option))
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
            }
        }

        public string GetAvailableSettings()
        {
            return _currentDriver.GetAvailableSettings();
        }

        public string GetSettingOptions(string param)
        {
            return _currentDriver.GetSettingOptions(param);
        }

        /// <summary>
        /// Splits the option list on semicolons; for example "COM1;COM3" gives two ports. Needs
        /// _currentDriver to be set.
        /// </summary>
        private IEnumerable<string> GetAvailableComPorts()
        {
            return GetSettingOptions(ConnectionMethodSetting).Split(';');
        }

        /// <summary>
        /// Calibration and measurement outcomes reach callers through these events rather than
        /// through return values or thrown exceptions. PerformSpotCalibration, PerformMeasurement
        /// and PollForMeasurement raise them.
        /// </summary>
        public event CalibrationComplete CalibrateSuccess;

        public event CalibrationComplete CalibrateFail;

        public event CalibrationError CalibrateException;

        public event VerifyComplete VerifyComplete;

        public event MeasurementSuccess MeasurementSuccess;

        public event MeasurementError MeasurementError;

        public event Action MeasurementCancelled;

        /// <summary>
        /// Only CreateAndLogException and CreateAndLogConnectionException set this, so it keeps the
        /// last failure even after later calls succeed.
        /// </summary>
        public Exception LastInstrumentError { get; private set; }

        /// <summary>
        /// Coefficients passed to ReflToGloss60 whenever a measurement has at least two kept
        /// spectral curves.
        /// </summary>
        private readonly double[] _pCoeffs = new double[] {106.778, 4.512, 1.93, 4.437};

        /// <summary>
        /// Twenty-one labels, one for each position in the plaque value reply.
        /// SynthesizeCalPlaqueValuesTo31Point indexes those values by these positions.
        /// </summary>
        private readonly string[] _calibrationWavelengths = new[] { "390", "400", "410", "420", "430", "440", "450",
            "460", "480", "500", "520", "540", "560", "580", "600", "620", "640", "660", "680", "700", "710" };

        /// <summary>
        /// Both lists name only SP6x, and the two accessor methods below return this same object
        /// for either role.
        /// </summary>
        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType> {InstrumentType.SP6x};
        }

        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType> {InstrumentType.SP6x};
        }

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
        /// Rebuilds the back end choice from saved settings without probing. Model code "62"
        /// selects the SP62 back end, and any other value selects the SP64 one. instrumentType is
        /// used only in the log message. On success the link is closed again, so callers must
        /// connect before sending commands.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            if (_settings.ConnectionMethodSp6x.IsEmpty() || _settings.Sp6xInstrumentType.IsEmpty())
            {
                Log.Error($"User attempted to recreate a known connection for a device [{instrumentType}] that they had no connection settings for");
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            _currentDriver = _settings.Sp6xInstrumentType.Equals("62") ? _sp62XDS4 : _sp64XDS4;
            Log.Info($"Attempting to connect using serial port '{_settings.ConnectionMethodSp6x}'");
            // The result of SetOption is not checked here. A port that cannot be used surfaces as
            // a failed Connect just below.
            _currentDriver.SetOption(ConnectionMethodSetting, _settings.ConnectionMethodSp6x);

            if (!_currentDriver.Connect())
            {
                Log.Error($"Failed to recreate spot device connection with driver error [{_currentDriver.GetLastErrorString()}] and error code [{_currentDriver.GetLastErrorCode()}] using serial port [{_settings.ConnectionMethodSp6x}]");
                _isConnectionCreated = false;
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            // The flag is set before disconnecting and is left unchanged by the disconnect.
            _isConnectionCreated = true;

            Disconnect();
        }

        /// <summary>
        /// Only SP6x is accepted. Every listed port is probed with the SP62 back end, then every
        /// port with the SP64 back end, and the first back end that connects becomes current. Its
        /// port and model code are saved to settings for CreateLastKnownConnectionFor.
        /// </summary>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.SP6x)
            {
                string msg = $"Attempted to create a connection for an instrument [{instrumentType}] not " +
                             "supported by the SP6x Driver";

                Log.Error(msg);
                throw new ApplicationException(msg);
            }

            _sp62XDS4.Disconnect();
            _sp64XDS4.Disconnect();

            // The port list comes from the SP62 back end, falling back to the SP64 one when that
            // list is null or empty. The same list is then tried for both models.
            var comPortOptions = _sp62XDS4.GetSettingOptions(ConnectionMethodSetting);
            if (string.IsNullOrEmpty(comPortOptions))
                comPortOptions = _sp64XDS4.GetSettingOptions(ConnectionMethodSetting);

            var comPortsToCheck = comPortOptions.Split(';');

            var successfulConnection = false;

            // Order matters: a port that answers both back ends is recorded as model "62".
            if (TryConnect(_sp62XDS4, comPortsToCheck))
            {
                successfulConnection = true;
                _currentDriver = _sp62XDS4;
                _settings.Sp6xInstrumentType = "62";
            }
            else if (TryConnect(_sp64XDS4, comPortsToCheck))
            {
                successfulConnection = true;
                _currentDriver = _sp64XDS4;
                _settings.Sp6xInstrumentType = "64";
            }

            if (!successfulConnection)
            {
                // Reports the SP64 back end's error because it made the last attempt.
                var msg = $"Failed to connect using SP62/SP64 driver with driver error [{_sp64XDS4.GetLastErrorString()}] and error code [{_sp64XDS4.GetLastErrorCode()}]";
                Log.Error(msg);
                // Clears _isConnectionCreated, and disconnects whatever back end an earlier
                // connection had chosen, if any.
                DestroyConnection();
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            _isConnectionCreated = true;

            Disconnect();
        }

        /// <summary>
        /// Tries ports in list order and stops at the first success, leaving that back end
        /// connected and saving the port to settings. For example, with ports A;B;C where only B
        /// answers, two attempts are made and B is saved. If none connect it returns false and
        /// saves nothing.
        /// </summary>
        private bool TryConnect(IXDS4Driver driverToTry, IEnumerable<string> availableComPorts)
        {
            foreach (var port in availableComPorts)
            {
                Log.Info($"Attempting to connect using serial port '{port}'");
                driverToTry.SetOption(ConnectionMethodSetting, port);

                if (driverToTry.Connect())
                {
                    _settings.ConnectionMethodSp6x = port;
                    return true;
                }
                Log.Warn($"Failed to connect using serial port '{port}'");
            }

          
            return false;
        }

        /// <summary>
        /// ConnectPortable, ConnectForCalibration, ConnectForMeasurement and
        /// ConnectForInstrumentInformation all open the link through ConnectAndVerify, and the
        /// matching Disconnect methods close it.
        /// </summary>
        public void ConnectPortable()
        {
            ConnectAndVerify();
        }

        public void DisconnectPortable()
        {
            Disconnect();
        }

        /// <summary>
        /// Can be called before any connection step: with no back end chosen, it only clears the
        /// flag.
        /// </summary>
        public void DestroyConnection()
        {
            if (_currentDriver != null)
            {
                Disconnect();
            }

            _isConnectionCreated = false;
        }

        /// <summary>
        /// Walks the clamped range upward and turns each sample's first spectral set into an RGB
        /// colour, then returns the list newest first. Samples whose timestamp cannot be parsed
        /// carry the Unix epoch and so sort last. For example, start 0 and end 50 with 20 stored
        /// reads samples 1 to 20. If the clamped start exceeds the end, the result is empty.
        /// </summary>
        public IEnumerable<IStoredSample> RetrievedStoredSamplesRanged(int startSampleIndex, int endSampleIndex)
        {
            TimeTracer.Reset();
            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored samples.");
                throw new Exception("You must first connect to instrument prior to retrieving stored samples.");
            }

            var storedSamples = new List<StoredSample>();
            int numberOfStoredSamplesTotal = GetNumberOfStoredMeasurements();
            Console.WriteLine($"Device has {numberOfStoredSamplesTotal} stored samples from device");

            // The range is clamped to 1..the number actually stored, at most
            // MaximumNumberOfSamples, so indices past the stored count are not requested.
            startSampleIndex = Math.Max(startSampleIndex, 1);
            endSampleIndex = Math.Min(endSampleIndex, Math.Min(MaximumNumberOfSamples, numberOfStoredSamplesTotal));

            Console.WriteLine($"Retrieving Samples {startSampleIndex} to {endSampleIndex}");

            for (var i = startSampleIndex; i <= endSampleIndex; i++)
            {
                var timestamp = GetSampleTimeStamp(i);
                var colorArray = GetReflectancesForSampleIndex(i);
                var xyz = _colorLib.ReflToXYZ(colorArray, CalibrationPlaqueIlluminantObserver);
                var color = _colorLib.XYZtoRGB(xyz);
                storedSamples.Add(new StoredSample {DateOfMeasurement = timestamp, SampleIndex = i, Color = color});
            }

            storedSamples.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            storedSamples.Reverse();
            TimeTracer.Trace($"Retrieved {storedSamples.Count} samples");

            return storedSamples;
        }

        /// <summary>
        /// Takes PollingLock so this check cannot overlap a readiness poll, a disconnect or the
        /// measurement-mode command on another thread. The lock is static, so every instance shares
        /// it.
        /// </summary>
        public bool IsConnected()
        {
            lock (PollingLock)
            {
                return _currentDriver.IsConnected();
            }
        }

        /// <summary>
        /// The back end reports the count. Sample indices used elsewhere in this class run from 1
        /// to this count.
        /// </summary>
        public int GetNumberOfStoredMeasurements()
        {
            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored samples.");
                throw new Exception("You must first connect to instrument prior to retrieving stored samples.");
            }

            return _currentDriver.GetSampleCount();
        }

        /// <summary>
        /// Reads the newest maxNumberToRetrieve samples, walking downward from the highest index.
        /// With 10 stored and a limit of 4, firstSampleIndex is 7 and samples 10, 9, 8 and 7 are
        /// read. With the default limit of 4000 and 10 stored, it clamps to 1 and reads all ten.
        /// The result is then re-sorted by timestamp, newest first.
        /// </summary>
        public IEnumerable<IStoredSample> RetrievedStoredSamples(int maxNumberToRetrieve = MaximumNumberOfSamples)
        {
            TimeTracer.Reset();
            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored samples.");
                throw new Exception("You must first connect to instrument prior to retrieving stored samples.");
            }

            var storedSamples = new List<StoredSample>();
            int numberOfStoredSamplesTotal = GetNumberOfStoredMeasurements();
            Console.WriteLine($"Device has {numberOfStoredSamplesTotal} stored samples from device");

            int numberOfStoredSamplesCoerced = Math.Min(numberOfStoredSamplesTotal, maxNumberToRetrieve);
            Console.WriteLine($"Retrieving {numberOfStoredSamplesCoerced} stored samples from device");
         
            var firstSampleIndex = Math.Max(1, numberOfStoredSamplesTotal-maxNumberToRetrieve+1);
            for (var i = numberOfStoredSamplesTotal; i >= firstSampleIndex; i--)
            {
                var timestamp = GetSampleTimeStamp(i);
                var colorArray = GetReflectancesForSampleIndex(i);
                var xyz = _colorLib.ReflToXYZ(colorArray, CalibrationPlaqueIlluminantObserver);
                var color = _colorLib.XYZtoRGB(xyz);
                storedSamples.Add(new StoredSample {DateOfMeasurement = timestamp, SampleIndex = i, Color = color});
            }

            storedSamples.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            storedSamples.Reverse();
            TimeTracer.Trace($"Retrieved {storedSamples.Count} samples");

            return storedSamples;
        }

        /// <summary>
        /// Identity strings are read first. GetCurrentSampleMeasurement reads whichever sample
        /// SetCurrentSample last selected, so the selection is made just before it. The index is
        /// passed through without being checked against the stored count.
        /// </summary>
        public IMeasurement RetrieveStoredMeasurement(int sampleIndex)
        {
            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored measurement.");
                throw new Exception("You must first connect to instrument prior to retrieving stored measurement.");
            }

            var serialNumber = GetSerialNumber();
            var calPlaqueSerialNumber = GetCalPlaqueSerialNumber();
            var bootVersion = GetBootVersion();
            var firmwareVersion = GetFirmwareVersion();

            _currentDriver.SetCurrentSample(sampleIndex);
            return GetCurrentSampleMeasurement(sampleIndex, serialNumber, calPlaqueSerialNumber, bootVersion, firmwareVersion);
        }

        /// <summary>
        /// Reads every stored sample, indices 1 to the count, as full measurements. Serial numbers
        /// and versions are queried once and reused for each sample, and the output is sorted
        /// newest first by instrument timestamp.
        /// </summary>
        public IEnumerable<IMeasurement> RetrieveStoredMeasurements()
        {
            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored measurements.");
                throw new Exception("You must first connect to instrument prior to retrieving stored measurements.");
            }

            var storedSamples = new List<IMeasurement>();
            int numberOfStoredSamples = GetNumberOfStoredMeasurements();

            Console.WriteLine($"Retrieving {numberOfStoredSamples} stored samples from device");

            var serialNumber = GetSerialNumber();
            var calPlaqueSerialNumber = GetCalPlaqueSerialNumber();
            var bootVersion = GetBootVersion();
            var firmwareVersion = GetFirmwareVersion();
            for (var i = 1; i <= numberOfStoredSamples; i++)
            {
                _currentDriver.SetCurrentSample(i);
                storedSamples.Add(GetCurrentSampleMeasurement(i,serialNumber,calPlaqueSerialNumber,bootVersion,firmwareVersion));
            }

            storedSamples.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            storedSamples.Reverse();

            return storedSamples;
        }

       
        /// <summary>
        /// Diagnostics and odometers are reported as unsupported. GetOdometers throws, so callers
        /// check IsOdometerSupported first.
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
        /// Returns silently when the link is closed. This check calls the back end directly and
        /// does not take PollingLock.
        /// </summary>
        public void CancelCurrentCalibration()
        {
            if (!_currentDriver.IsConnected())
            {
                return;
            }
            _currentDriver.AbortCalibration();
        }

        /// <summary>
        /// Does nothing: PerformSpotCalibration waits on the calibration step and raises the
        /// outcome events itself.
        /// </summary>
        public void PollForCalibration(ECalibrationType calibrationType)
        {
        }

        /// <summary>
        /// Compares the enum name exactly, case-sensitively, against the back end's
        /// semicolon-separated step list. For example, a list "A;B" accepts a type named A but not
        /// one named a.
        /// </summary>
        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            var calSteps = _currentDriver.GetCalSteps();
            return calSteps.Split(';').Any(calStep => calibrationType.ToString() == calStep);
        }

        /// <summary>
        /// Runs one calibration step end to end: check support, connect, calibrate, disconnect,
        /// then raise an outcome event. Support is checked before connecting. Failures go to
        /// CalibrateException instead of being thrown, and the link is closed before the success or
        /// failure event is raised.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    CalibrateException(calibrationType, new ApplicationException($"Calibration type [{calibrationType}] not supported"));
                    return;
                }

                ConnectForCalibration();

                if (!_currentDriver.CalibrateStep(calibrationType.ToString()))
                {
                    // The returned exception is not kept here; the event reads it back through
                    // LastInstrumentError.
                    CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
                    DisconnectCalibration();
                    CalibrateException(calibrationType, LastInstrumentError);
                }
                else
                {
                    DisconnectCalibration();
                    CalibrateSuccess(calibrationType);
                }
            }
            catch (Exception ex)
            {
                DisconnectCalibration();
                CalibrateException(calibrationType, ex);
            }
        }

        
        
        /// <summary>
        /// Opens and closes its own connection; IsCalibrationRequiredAlreadyConnected is for when
        /// the link is already open. Disconnect runs in finally, so a failing status query still
        /// closes the link.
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
        /// Any nonzero calibration status counts as calibration required.
        /// </summary>
        public bool IsCalibrationRequiredAlreadyConnected()
        {
            return _currentDriver.GetCalStatus() != 0;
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
            throw new ApplicationException("Verify calibration is not supported for SP6x Driver devices");
        }

        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.User;
        }

        /// <summary>
        /// After connecting, the instrument is switched into measurement mode. If that command
        /// fails, the exception propagates with the link still open.
        /// </summary>
        public void ConnectForMeasurement()
        {
            ConnectAndVerify();
            SetInstrumentToMeasurementMode();
        }

        public void DisconnectMeasurement()
        {
            Disconnect();
        }

        /// <summary>
        /// Only sets a flag. PollForMeasurement notices it at its next loop check, within about one
        /// polling interval.
        /// </summary>
        public void CancelCurrentMeasurement()
        {
            _isMeasCancelled = true;
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for SP6x devices");
        }

        /// <summary>
        /// Triggers a measurement from the driver and waits for it. A failed Measure, or any
        /// exception while building the result, is reported through MeasurementError instead of
        /// being thrown.
        /// </summary>
        public void PerformMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                if (!_currentDriver.Measure())
                {
                    MeasurementError(CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                }
                else
                {
                    var meas = GetMeasurementResult();
                    MeasurementSuccess(meas);
                }
            }
            catch (Exception e)
            {
                MeasurementError(e);
            }

        }

        /// <summary>
        /// Waits for measurement data to become ready, checking every polling interval. Because the
        /// flag is reset on entry, a cancel issued before this call starts is discarded. After the
        /// loop, a nonzero last error code is treated as an instrument failure; otherwise the
        /// result is read and MeasurementSuccess is raised.
        /// </summary>
        public void PollForMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                while (!_isMeasCancelled && !IsMeasurementDataReady())
                {
                    // Sleeps outside PollingLock, so other locked calls can run between checks.
                    _sleep.SleepMS(MeasurementPollingInterval);
                }

                if (_isMeasCancelled)
                {
                    MeasurementCancelled();
                    return;
                }

                if (_currentDriver.GetLastErrorCode() != 0)
                {
                    MeasurementError(CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                }
                else
                {
                    var meas = GetMeasurementResult();
                    MeasurementSuccess(meas);
                }
            }
            catch (Exception e)
            {
                MeasurementError(e);
            }
        }

        /// <summary>
        /// Locked so a poll never overlaps a Disconnect or the measurement-mode command.
        /// </summary>
        private bool IsMeasurementDataReady()
        {
            lock (PollingLock)
            {
                return _currentDriver.IsDataReady();
            } 
        }

        private void Disconnect()
        {
            lock (PollingLock)
            {
                _currentDriver.Disconnect();
            } 
        }

        /// <summary>
        /// Throws a ConnectionFailedException whose inner exception carries the hex error code, and
        /// stores it in LastInstrumentError.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (!_currentDriver.Connect())
            {
                throw CreateAndLogConnectionException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Connect");
            }
        }

        /// <summary>
        /// The status code becomes the inner exception's message, so callers find it at
        /// InnerException.Message. The exception is returned, not thrown; each caller decides
        /// whether to throw it or hand it to an event.
        /// </summary>
        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            Log.Error($"Error While Performing Command [{cmd}]: StatusCode[{statusCode}]  Description[{msg}]");
            LastInstrumentError = new Exception(msg, new Exception(statusCode));
            return LastInstrumentError;
        }

        private ConnectionFailedException CreateAndLogConnectionException(string msg, string statusCode, string cmd)
        {
            Log.Error($"Error While Performing Command [{cmd}]: StatusCode[{statusCode}]  Description[{msg}]");
            var connectionFailedE = new ConnectionFailedException(msg, new Exception(statusCode));
            LastInstrumentError = connectionFailedE;
            return connectionFailedE;
        }

        /// <summary>
        /// Formats the back end's last error code in uppercase hex; for example, 255 gives "0xFF".
        /// </summary>
        private string GetErrorCodeHex()
        {
            return "0x" + _currentDriver.GetLastErrorCode().ToString("X");
        }

        public string GetSerialNumber()
        {
            return _currentDriver.GetSerialNum();
        }

        /// <summary>
        /// Execute throws when the reply is empty.
        /// </summary>
        private string GetCalPlaqueSerialNumber()
        {
            return Execute(GetCalPlaqueSerialCommand);
        }

        /// <summary>
        /// Takes the third space-separated token of the reply; for example, "A B C" gives C. Any
        /// failure, including a reply with fewer than three tokens, is logged and returns an empty
        /// string, so building a measurement continues.
        /// </summary>
        private string GetBootVersion()
        {
            try
            {
                return Execute(GetBootVersionCommand).Split(' ')[2];
            }
            catch (Exception e)
            {
                Log.Error($"Error [{e.Message}] getting Boot Version for SP6x device", e);
                return "";
            }
        }

        /// <summary>
        /// Parses the version-info reply the same way: third token, or an empty string on failure.
        /// </summary>
        public string GetFirmwareVersion()
        {
            try
            {
                return Execute(GetVersionInfoCommand).Split(' ')[2];
            }
            catch (Exception e)
            {
                Log.Error($"Error [{e.Message}] getting Firmware Version for SP6x device", e);
                return "";
            }
        }

        /// <summary>
        /// Second token of the same version-info reply. Unlike the version getters it has no
        /// fallback, so an empty or short reply throws.
        /// </summary>
        public string GetModelNumber()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[1];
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
        /// Connects and disconnects around the read itself, so the link is closed on return even if
        /// it was open before. A count other than 21 is only logged; the array is returned anyway.
        /// </summary>
        public double[] GetCalibrationPlaqueValues()
        {
            ConnectForInstrumentInformation();
            try
            {
                string values = Execute(GetCalPlaqueValuesCommand);
                double[] calValues = ConvertCommaDelimitedDoublesToDoubleArray(values);
                if (calValues.Length != 21)
                {
                    Log.Error($"The get calibration plaque values command has returned an invalid number of results.  Expecting 21 values, got {calValues.Length} values.");
                }

                return calValues;
            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        /// <summary>
        /// Splits on commas and trims each token before conversion, then copies the values into a
        /// new array.
        /// </summary>
        private double[] ConvertCommaDelimitedDoublesToDoubleArray(string valueList)
        {
            return valueList.Split(',').Select(value => value.Trim().ToDoubleEnglish()).ToList().ToArray();
        }

        /// <summary>
        /// Resamples the plaque reflectances to 31 points, then converts them to XYZ and Lab using
        /// the same D50_2 setting for both steps.
        /// </summary>
        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            double[] refl = GetCalibrationPlaqueValues();
            double[] refl31 = SynthesizeCalPlaqueValuesTo31Point(refl);
            var xyz = _colorLib.ReflToXYZ(refl31, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            return new XYZLAB(xyz, lab);
        }

        /// <summary>
        /// Resamples the plaque values to 31 points. Source positions 1 to 7 are copied straight.
        /// From source 8 on, each source value lands on an even output index, with the average of
        /// its two neighbours between them. Going by _calibrationWavelengths, this gives 400 to 700
        /// in steps of 10, leaving source 0 and 20 unused. For example, source 7 = 0.50 and source
        /// 8 = 0.54 give refl31[7] = 0.52. Needs at least 20 input values.
        /// </summary>
        private double[] SynthesizeCalPlaqueValuesTo31Point(double[] calPlaqueRefls)
        {
            var refl31 = new double[31];

            Array.Copy(calPlaqueRefls, 1, refl31, 0, 7);
            refl31[7] = (calPlaqueRefls[7] + calPlaqueRefls[8]) / 2;
            refl31[8] = calPlaqueRefls[8];
            refl31[9] = (calPlaqueRefls[8] + calPlaqueRefls[9]) / 2;
            refl31[10] = calPlaqueRefls[9];
            refl31[11] = (calPlaqueRefls[9] + calPlaqueRefls[10]) / 2;
            refl31[12] = calPlaqueRefls[10];
            refl31[13] = (calPlaqueRefls[10] + calPlaqueRefls[11]) / 2;
            refl31[14] = calPlaqueRefls[11];
            refl31[15] = (calPlaqueRefls[11] + calPlaqueRefls[12]) / 2;
            refl31[16] = calPlaqueRefls[12];
            refl31[17] = (calPlaqueRefls[12] + calPlaqueRefls[13]) / 2;
            refl31[18] = calPlaqueRefls[13];
            refl31[19] = (calPlaqueRefls[13] + calPlaqueRefls[14]) / 2;
            refl31[20] = calPlaqueRefls[14];
            refl31[21] = (calPlaqueRefls[14] + calPlaqueRefls[15]) / 2;
            refl31[22] = calPlaqueRefls[15];
            refl31[23] = (calPlaqueRefls[15] + calPlaqueRefls[16]) / 2;
            refl31[24] = calPlaqueRefls[16];
            refl31[25] = (calPlaqueRefls[16] + calPlaqueRefls[17]) / 2;
            refl31[26] = calPlaqueRefls[17];
            refl31[27] = (calPlaqueRefls[17] + calPlaqueRefls[18]) / 2;
            refl31[28] = calPlaqueRefls[18];
            refl31[29] = (calPlaqueRefls[18] + calPlaqueRefls[19]) / 2;
            refl31[30] = calPlaqueRefls[19];
            return refl31;
        }

        /// <summary>
        /// Returns the field itself, not a copy.
        /// </summary>
        public string[] GetCalibrationWavelengths()
        {
            return _calibrationWavelengths;
        }

        /// <summary>
        /// Spot size cannot be changed: the setters and getter below throw, so callers check this
        /// first.
        /// </summary>
        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for SP6x devices");
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for SP6x devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for SP6x devices");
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

        /// <summary>
        /// Always true, but the gloss is 0 whenever a measurement has fewer than two kept spectral
        /// curves.
        /// </summary>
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

        private static readonly ILog Log = LogManager.GetLogger(typeof(Sp6XDriver));

        /// <summary>
        /// Static, so every instance of this driver shares this one lock.
        /// </summary>
        private static readonly object PollingLock = new object();

        /// <summary>
        /// Command path for the version, serial and plaque queries. An empty reply counts as
        /// failure and becomes a logged, thrown exception that names the command.
        /// </summary>
        private string Execute(string cmd)
        {
            string ret = _currentDriver.Execute(cmd);

            if (StringUtils.IsEmpty(ret))
                throw CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Execute : " + cmd);

            return ret;
        }

        /// <summary>
        /// The reply holds six comma-separated integers: hour, minute, second, month, day, and a
        /// year offset that gets 1900 added. This method calls the back end directly instead of
        /// Execute. Any parse or range failure returns the Unix epoch, so one bad sample does not
        /// stop a retrieval.
        /// </summary>
        private DateTime GetSampleTimeStamp(int sampleIndex)
        {
            try
            {
                var args = _currentDriver.Execute(string.Format(GetSampleInformation, sampleIndex)).Split(',');

                int hour = int.Parse(args[0].Trim());
                int min = int.Parse(args[1].Trim());
                int sec = int.Parse(args[2].Trim());
                int month = int.Parse(args[3].Trim());
                int day = int.Parse(args[4].Trim());
                int year = int.Parse(args[5].Trim()) + 1900;

                return new DateTime(year, month, day, hour, min, sec);
            }
            catch (Exception e)
            {
                Log.Warn($"Failed to parse timestamp for Sample [{sampleIndex}] with error [{e.Message}].  Returning timestamp of 'Epoch'");
                return new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// Builds a live measurement from the back end's spectral data. Only sets named SPIN or
        /// SPEX are kept, in set-index order, so curve 0 is whichever of them comes first. Curve 0
        /// alone feeds XYZ, Lab and RGB, and the first two curves feed the gloss. Throws when
        /// neither set is present. The measurement is stamped with the current local time, and
        /// serial, plaque serial and versions are queried from the instrument on every call.
        /// </summary>
        private IMeasurement GetMeasurementResult()
        {
            var wavelengthCount = _currentDriver.GetWavelengthCount();
            var spectralSetCount = _currentDriver.GetSpectralSetCount();

            var spectralCurves = new List<ISpectralCurve>();
            for (var i = 0; i < spectralSetCount; i++)
            {
                var spectralValues = new List<ISpectralValue>();
                for (var j = 0; j < wavelengthCount; j++)
                {
                    spectralValues.Add(new SpectralValue(_currentDriver.GetWavelengthValue(j), _currentDriver.GetSpectralData(i, j)));
                }

                if (_currentDriver.GetSpectralSetName(i) == "SPIN")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Included, spectralValues));
                }
                else if (_currentDriver.GetSpectralSetName(i) == "SPEX")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Excluded, spectralValues));
                }
            }

            if (spectralCurves.Count <= 0) throw new Exception("No spectral data was found.");

            var xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var color = _colorLib.XYZtoRGB(xyz);

            double polyGloss = 0.0;
            // With a single kept curve the gloss stays 0.0.
            if (spectralCurves.Count > 1)
            {
                _colorLib.ReflToGloss60(spectralCurves[0].Reflectance, spectralCurves[1].Reflectance, CalibrationPlaqueIlluminantObserver, _pCoeffs, ref polyGloss);
            }

            var gloss = new GlossValue(60, (float)polyGloss);

            Log.Info($"Measure Completed with Gloss Value: [{gloss}].");

            // GetCurrentSampleMeasurement passes true for this flag instead.
            const bool supportXYZLAB = false;

            InstrumentMeasurement measurement = new InstrumentMeasurement(spectralCurves, DateTime.Now, gloss, 0, lab, xyz, InstrumentType.SP6x.ToString(), GetSerialNumber(), GetCalPlaqueSerialNumber(), GetBootVersion(), GetFirmwareVersion(), CalibrationPlaqueIlluminantObserver, color, supportXYZLAB);

            return measurement;
        }

        /// <summary>
        /// Reads only spectral set 0 of the selected sample, one value per wavelength. Both
        /// stored-sample list methods derive each entry's RGB colour from it.
        /// </summary>
        private double[] GetReflectancesForSampleIndex(int sampleIndex)
        {
            _currentDriver.SetCurrentSample(sampleIndex);
            int wavelengthCount = _currentDriver.GetWavelengthCount();
            var results = new double[wavelengthCount];

            for (int i = 0; i < wavelengthCount; i++)
            {
                results[i] = _currentDriver.GetSampleData(0, i);
            }

            return results;
        }

        /// <summary>
        /// Builds curves the same way as GetMeasurementResult, but reads stored data through
        /// GetSampleData for the sample the caller selected beforehand. It takes the identity
        /// strings from the caller and stamps the measurement with the instrument's stored time.
        /// </summary>
        private IMeasurement GetCurrentSampleMeasurement(int sampleIndex, string serialNumber, string calPlaqueSerialNumber, string bootVersion, string firmwareVersion)
        {
            var wavelengthCount = _currentDriver.GetWavelengthCount();
            var spectralSetCount = _currentDriver.GetSpectralSetCount();

            var spectralCurves = new List<ISpectralCurve>();
            for (var i = 0; i < spectralSetCount; i++)
            {
                var spectralValues = new List<ISpectralValue>();
                for (var j = 0; j < wavelengthCount; j++)
                {
                    spectralValues.Add(new SpectralValue(_currentDriver.GetWavelengthValue(j), _currentDriver.GetSampleData(i, j)));
                }

                if (_currentDriver.GetSpectralSetName(i) == "SPIN")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Included, spectralValues));
                }
                else if (_currentDriver.GetSpectralSetName(i) == "SPEX")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Excluded, spectralValues));
                }
            }

            if (spectralCurves.Count <= 0) throw new Exception("No spectral data was found.");

            var xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var color = _colorLib.XYZtoRGB(xyz);
            var timestamp = GetSampleTimeStamp(sampleIndex);

            double polyGloss = 0.0;
            if (spectralCurves.Count > 1)
            {
                _colorLib.ReflToGloss60(spectralCurves[0].Reflectance, spectralCurves[1].Reflectance, CalibrationPlaqueIlluminantObserver, _pCoeffs, ref polyGloss);
            }

            var gloss = new GlossValue(60, (float)polyGloss);

            Log.Info($"Sample Measure retrieved with Gloss Value: [{gloss}].");

            const bool supportXYZLAB = true;

            var measurement = new InstrumentMeasurement(spectralCurves, timestamp, gloss, 0, lab, xyz, InstrumentType.SP6x.ToString(), serialNumber, calPlaqueSerialNumber, bootVersion, firmwareVersion, CalibrationPlaqueIlluminantObserver, color, supportXYZLAB);

            return measurement;
        }

        /// <summary>
        /// Sends the same command twice while holding PollingLock, so no poll or disconnect can run
        /// between the two. Each send goes through Execute and throws on an empty reply.
        /// </summary>
        private void SetInstrumentToMeasurementMode()
        {
            lock (PollingLock)
            {
                Execute("0101sm");
                Execute("0101sm");
            }
        }

        /// <summary>
        /// The back end reports whether transforms are supported, but the list here is empty, the
        /// active transform is null and SetActiveTransform returns false, so no transform can be
        /// selected through this class.
        /// </summary>
        public bool IsTransformSupported()
        {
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
            //There is no caching for the SP6x driver
            return;
        }

        public void TurnTransformBackOnFromCache()
        {
            //There is no caching for the SP6x driver
            return;
        }
    }
}
