/*
 * Drives a spot colour instrument through one of two IXDS4Driver instances: whichever connects on
 * a candidate serial port becomes _currentDriver, and each later operation opens and closes the
 * link around its own work. CreateAutoConnection or CreateLastKnownConnectionFor must run first,
 * since many members dereference _currentDriver without a null check. Live readings come from
 * PerformMeasurement or from PollForMeasurement, which waits until data is ready or
 * CancelCurrentMeasurement sets a flag. Results, errors and calibration outcomes are reported
 * through events rather than return values. Spectral data is turned into XYZ, CIELab and RGB
 * through IColorLib with one fixed illuminant/observer, and stored samples are read back by
 * one-based index and returned newest first.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace InstrumentDrivers.MimeNex
{
    using Measurement;
    using Ci6x;
    using System.Collections;
    using System.Collections.Generic;
    using ColorLibWrapper.ColorSpace;
    using log4net;
    using System.Drawing;
    using SoldaTix;
    using SoldaTix.Utility;
    using ColorLibWrapper;
    using SoldaTix.ProductOptions;

    /// <summary>
    ///     This class performs operations using the Integrating Sphere, which is used for performing spot measurements.
    /// </summary>
    internal class MimeNexDriver : IWombatDriver, IWombatPortableDriver, ISupportedDriver
    {
        #region Constants
        /// <summary>
        /// Twenty-one band labels returned as-is by GetCalibrationWavelengths; the count matches
        /// the 21 values GetCalibrationPlaqueValues checks for, and
        /// SynthesizeCalPlaqueValuesTo31Point leaves out the positions of the first and last
        /// entries.
        /// </summary>
        private readonly string[] _calibrationWavelengths = { "390", "400", "410", "420", "430", "440", "450", "460", "480", "500", "520", "540", "560", "580", "600", "620", "640", "660", "680", "700", "710" };
        #endregion

        #region Attributes and Properties

        private const string GetCalPlaqueSerialCommand = "12XD";
        private const string GetCalPlaqueValuesCommand = "06XD";
        private const string GetVersionInfoCommand = "SV";
        private const string GetBootVersionCommand = "BV";
        /// <summary>
        /// Format string whose {0} receives the one-based sample index, so sample 7 becomes
        /// "702GM"; GetSampleTimeStamp sends it and parses the comma-separated reply.
        /// </summary>
        private const string GetSampleInformation = "{0}02GM";
        private const string GetSampleName = "{0}01GT";
        /// <summary>
        /// Option key used both to read the list of candidate ports from a driver and to set the
        /// port before each connect attempt.
        /// </summary>
        private const string ConnectionMethodSetting = "Connection_Method";
        /// <summary>
        /// Every XYZ, Lab and gloss conversion in this class uses this single pair, for live,
        /// stored and plaque readings alike.
        /// </summary>
        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D50_2;
        /// <summary>
        /// Milliseconds PollForMeasurement sleeps between data-ready checks, so a cancel is noticed
        /// only at the next check.
        /// </summary>
        private const int MeasurementPollingInterval = 250;
        /// <summary>
        /// Upper bound applied only by RetrievedStoredSamplesRanged; RetrievedStoredSamples takes
        /// its limit as a parameter whose default has the same value.
        /// </summary>
        private const int MaximumNumberOfSamples = 4000;

        private static readonly ILog Log = LogManager.GetLogger(typeof(MimeNexDriver));
        /// <summary>
        /// Static, so the lock is shared by every instance of the class; it keeps IsConnected,
        /// Disconnect, IsMeasurementDataReady and SetInstrumentToMeasurementMode from running at
        /// the same time.
        /// </summary>
        private static readonly object PollingLock = new object();
        /// <summary>
        /// The two candidate device drivers; connection setup tries _962 first and falls back to
        /// _964, and the one that connects is kept in _currentDriver.
        /// </summary>
        private readonly IXDS4Driver _962;
        private readonly IXDS4Driver _964;
        private readonly IColorLib _colorLib;
        private readonly ISleep _sleep;

        /// <summary>
        /// Null until CreateAutoConnection or CreateLastKnownConnectionFor picks a driver;
        /// DestroyConnection does not reset it, so later calls keep using the last chosen driver.
        /// </summary>
        private IXDS4Driver _currentDriver;
        /// <summary>
        /// Set once a create call succeeds, even though those calls end by disconnecting; it
        /// records that a working port is known, not that the link is open.
        /// </summary>
        private bool _isConnectionCreated;
        /// <summary>
        /// Written by CancelCurrentMeasurement and reset at the start of both measurement methods;
        /// only PollForMeasurement reads it.
        /// </summary>
        private bool _isMeasCancelled;
        /// <summary>
        /// Passed unchanged to ReflToGloss60 whenever GetMeasurementResult computes gloss.
        /// </summary>
        private readonly double[] _pCoeffs = { 106.778, 4.512, 1.93, 4.437 };
        private readonly IInstrumentDriverSettings _settings;

        /// <summary>
        /// Holds the exception last built by CreateAndLogException or
        /// CreateAndLogConnectionException; it is not cleared when later operations succeed.
        /// </summary>
        public Exception LastInstrumentError { get; private set; }

        public int MaximumSamplesToRetrieve => 1;

        public event CalibrationComplete CalibrateSuccess;
        public event CalibrationComplete CalibrateFail;
        public event CalibrationError CalibrateException;
        public event MeasurementSuccess MeasurementSuccess;
        public event MeasurementError MeasurementError;
        public event Action MeasurementCancelled;
        public event VerifyComplete VerifyComplete;
        #endregion

        #region Public Methods

        /// <summary>
        /// Supplies concrete drivers, colour library and sleeper, and delegates to the constructor
        /// that takes them as parameters.
        /// </summary>
        internal MimeNexDriver(IInstrumentDriverSettings settings) :
           this(new ZALRADOR2Driver(), new ZALRADOR4Driver(), new ColorLib(), new ThreadSleep(), settings)
        {
        }

        /// <summary>
        /// Stores the collaborators without touching the hardware; no driver is selected here, so a
        /// create-connection call must come before any device operation.
        /// </summary>
        internal MimeNexDriver(IXDS4Driver xds4_962, IXDS4Driver xds4_964, IColorLib colorLib, ISleep sleep, 
            IInstrumentDriverSettings settings)
        {
            _962 = xds4_962;
            _964 = xds4_964;
            _colorLib = colorLib;
            _sleep = sleep;
            _settings = settings;
        }
        #endregion

        #region IWombatDriver Implementation

        /// <summary>
        /// Closes the link if a driver was ever chosen and clears the created flag; the chosen
        /// driver itself stays in _currentDriver.
        /// </summary>
        public void DestroyConnection()
        {
            if (_currentDriver != null)
            {
                Disconnect();
            }

            _isConnectionCreated = false;
        }

        public bool IsConnectionCreated()
        {
            return _isConnectionCreated;
        }

        public void ConnectPortable()
        {
            ConnectAndVerify();
        }

        public void DisconnectPortable()
        {
            Disconnect();
        }

        /// <summary>
        /// Requires an open link; it fetches device and plaque identifiers once, then reads every
        /// stored sample, from index 1 up to the stored count, as a full spectral measurement.
        /// </summary>
        public IEnumerable<IMeasurement> RetrieveStoredMeasurements()
        {
            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored measurements.");
                throw new Exception("You must first connect to instrument prior to retrieving stored measurements.");
            }

            var measurements = new List<IMeasurement>();
            var numStored = GetNumberOfStoredMeasurements();

            Console.WriteLine($"Retrieving {numStored} stored samples from device");

            // These four values are shared by every measurement built below;
            // GetCalPlaqueSerialNumber throws on an empty reply, while the boot and firmware
            // lookups fall back to an empty string.
            var serialNum = GetSerialNumber();
            var calPlaqueSerialNum = GetCalPlaqueSerialNumber();
            var bootVersion = GetBootVersion();
            var firmwareVer = GetFirmwareVersion();

            for (var i = 1; i <= numStored; i++)
            {
                // GetCurrentSampleMeasurement reads whichever sample is current on the device, so
                // the index must be selected first.
                _currentDriver.SetCurrentSample(i);
                measurements.Add(GetCurrentSampleMeasurement(i, serialNum, calPlaqueSerialNum, bootVersion, firmwareVer));
            }

            // Sorting ascending by date and then reversing puts the newest sample first; samples
            // whose timestamp failed to parse carry the fallback date from GetSampleTimeStamp and
            // end up last.
            measurements.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            measurements.Reverse();

            return measurements;
        }

        /// <summary>
        /// Does the same as the bulk retrieval for a single index; the index is not range-checked
        /// here.
        /// </summary>
        public IMeasurement RetrieveStoredMeasurement(int sampleIndex)
        {
            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored measurement.");
                throw new Exception("You must first connect to instrument prior to retrieving stored measurement.");
            }
            var serialNum = GetSerialNumber();
            var calPlaqueSerialNum = GetCalPlaqueSerialNumber();
            var bootVersion = GetBootVersion();
            var firmwareVer = GetFirmwareVersion();

            _currentDriver.SetCurrentSample(sampleIndex);
            return GetCurrentSampleMeasurement(sampleIndex, serialNum, calPlaqueSerialNum, bootVersion, firmwareVer);
        }

        /// <summary>
        /// Builds lightweight previews (date, index, RGB colour) for the most recent samples,
        /// walking from the highest index downward.
        /// </summary>
        public IEnumerable<IStoredSample> RetrievedStoredSamples(int maxNumberToRetrieve = 4000)
        {
            TimeTracer.Reset();
            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored samples.");
                throw new Exception("You must first connect to instrument prior to retrieving stored samples.");
            }

            var samples = new List<StoredSample>();
            var numberStored = GetNumberOfStoredMeasurements();

            Console.WriteLine($"Device has {numberStored} stored samples from device");

            var numberAvailable = Math.Min(numberStored, maxNumberToRetrieve);
            Console.WriteLine($"Retrieving {numberAvailable} stored samples from device");

            // First index to read, so that at most maxNumberToRetrieve samples are taken from the
            // top: with 10 stored and a limit of 4, start is 7 and indices 10, 9, 8, 7 are read.
            // With none stored, or a limit of zero or less, start exceeds the stored count and the
            // list stays empty.
            var start = Math.Max(1, numberStored - maxNumberToRetrieve + 1);

            for (var i = numberStored; i >= start; i--)
            {
                // The timestamp request addresses the sample by index, while
                // GetReflectancesForSampleIndex also changes the device's current sample before
                // reading set 0.
                var timestamp = GetSampleTimeStamp(i);
                var reflectances = GetReflectancesForSampleIndex(i);
                // Previews skip the 31-point synthesis used for the plaque and pass the device
                // reflectances straight to ReflToXYZ.
                var xyz = _colorLib.ReflToXYZ(reflectances, CalibrationPlaqueIlluminantObserver);
                var color = _colorLib.XYZtoRGB(xyz);

                samples.Add(new StoredSample { DateOfMeasurement = timestamp, SampleIndex = i, Color = color });
            }

            // The loop already runs from the highest index down, but the list is re-sorted by
            // timestamp, so the final order follows dates, not indices.
            samples.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            samples.Reverse();

            TimeTracer.Trace($"Retrieved {samples.Count} samples");

            return samples;
        }

        /// <summary>
        /// Reads previews for an inclusive index range in ascending order, then returns them newest
        /// first by timestamp.
        /// </summary>
        public IEnumerable<IStoredSample> RetrievedStoredSamplesRanged(int startSampleIndex, int endSampleIndex)
        {
            TimeTracer.Reset();
            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored samples.");
                throw new Exception("You must first connect to instrument prior to retrieving stored samples.");
            }

            var samples = new List<StoredSample>();
            var numberStored = GetNumberOfStoredMeasurements();

            Console.WriteLine($"Device has {numberStored} stored samples from device");

            // Clamps the range to 1..numberStored, at most MaximumNumberOfSamples, so indices past
            // the stored count are not requested from the device.
            // If start ends above end, an empty list is returned.
            startSampleIndex = Math.Max(startSampleIndex, 1);
            // With 50 stored, a request for 0 to 100 becomes 1 to 50; with 5000 stored, the end is
            // capped at 4000.
            endSampleIndex = Math.Min(endSampleIndex, Math.Min(MaximumNumberOfSamples, numberStored));

            Console.WriteLine($"Retrieving Samples {startSampleIndex} to {endSampleIndex}");

            for (var i = startSampleIndex; i <= endSampleIndex; i++)
            {
                var timestamp = GetSampleTimeStamp(i);
                var reflectances = GetReflectancesForSampleIndex(i);
                var xyz = _colorLib.ReflToXYZ(reflectances, CalibrationPlaqueIlluminantObserver);
                var color = _colorLib.XYZtoRGB(xyz);

                samples.Add(new StoredSample { DateOfMeasurement = timestamp, SampleIndex = i, Color = color });
            }

            samples.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            samples.Reverse();

            TimeTracer.Trace($"Retrieved {samples.Count} samples");

            return samples;
        }

        /// <summary>
        /// Requires _currentDriver to be set; the shared lock keeps this check from running during
        /// a poll or a disconnect.
        /// </summary>
        public bool IsConnected()
        {
            lock (PollingLock)
            {
                return _currentDriver.IsConnected();
            }
        }

        /// <summary>
        /// Opens its own connection and closes it in the finally block, even when the caller
        /// already had the link open.
        /// </summary>
        public double[] GetCalibrationPlaqueValues()
        {
            ConnectForInstrumentInformation();
            try
            {
                var resultString = Execute(GetCalPlaqueValuesCommand);
                var resultArray = ConvertCommaDelimitedDoublesToDoubleArray(resultString);
                    
                // A count other than 21 is only logged and the array is still returned;
                // SynthesizeCalPlaqueValuesTo31Point reads indices up to 19, so it needs at least
                // 20 entries.
                if (resultArray.Length != 21)
                {
                    Log.Error(
                        $"The get calibration plaque values command has returned an invalid number of results.  Expecting 21 values, got {resultArray.Length} values.");
                }

                return resultArray;

            }
            finally
            {                
                DisconnectInstrumentInformation();
            }
        }

        public string[] GetCalibrationWavelengths()
        {
            return _calibrationWavelengths;
        }

        /// <summary>
        /// Asks the current driver directly, without the empty-reply check that Execute applies.
        /// </summary>
        public string GetSerialNumber()
        {
            return _currentDriver.GetSerialNum();
        }

        /// <summary>
        /// The version reply is split on single spaces and its third token returned, so a reply "a
        /// b c" yields "c". Any failure, including too few tokens or an empty reply, is logged and
        /// returns an empty string.
        /// </summary>
        public string GetFirmwareVersion()
        {
            try
            {
                var verString = Execute(GetVersionInfoCommand);
                var verRet = verString.Split(' ')[2];
                return verRet;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Error [{0}] getting Firmware Version for 96x device", ex.Message), ex);
                return "";
            }
        }

        /// <summary>
        /// Takes the second token of the same version reply ("b" for "a b c"); unlike
        /// GetFirmwareVersion, errors propagate to the caller.
        /// </summary>
        public string GetModelNumber()
        {
            var verString = Execute(GetVersionInfoCommand);
            var verRet = verString.Split(' ')[1];
            return verRet;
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
        /// Throws when not connected; the count returned is the highest one-based index used by the
        /// retrieval methods.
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

        public bool IsGlossSuppliedWithMeasurement()
        {
            return true;
        }

        /// <summary>
        /// Searches for the instrument: both drivers are disconnected first, the port list is read
        /// from one of them, and each port is tried until a driver connects.
        /// </summary>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.MimeNex)
            {
                var msg = string.Format("Attempted to create a connection for an instrument [{0}] not supported by the 96x Driver", instrumentType);
                Log.Error(msg);
                throw new ApplicationException(msg);
            }
            _962.Disconnect();
            _964.Disconnect();

            // Candidate ports come from _962's option list, or from _964's when that is null or
            // empty; the string is semicolon-separated, so "A;B" gives two ports to try.
            var optionString = _962.GetSettingOptions(ConnectionMethodSetting);
            if (string.IsNullOrEmpty(optionString))
            {
                optionString = _964.GetSettingOptions(ConnectionMethodSetting);
            }

            var availableComPorts = optionString.Split(';');

            var foundConnection = false;

            // The first driver is tried on every port before the second; the first success wins.
            // TryConnect has already stored the port, which CreateLastKnownConnectionFor reads back.
            if (TryConnect(_962, availableComPorts))
            {
                foundConnection = true;
                _currentDriver = _962;
            }
            else if (TryConnect(_964, availableComPorts))
            {
                foundConnection = true;
                _currentDriver = _964;
            }

            // On failure, DestroyConnection clears the created flag before the exception is
            // raised, so IsConnectionCreated reports false.
            if (!foundConnection)
            {
                var msg = string.Format(
                    "Failed to connect using 962/964 driver with driver error [{0}] and error code [{1}]",
                    _964.GetLastErrorString(), _964.GetLastErrorCode());
                Log.Error(msg);
                DestroyConnection();
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            // The link opened by TryConnect is closed again here; later operations reopen it
            // through their own Connect methods.
            _isConnectionCreated = true;
            Disconnect();
        }

        /// <summary>
        /// Reuses the port saved in settings by an earlier successful TryConnect; instrumentType
        /// appears only in the log message.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            if (StringUtils.IsEmpty(_settings.ConnectionMethod96x))
            {
                var msg = string.Format("User attempted to recreate a known connection for a device [{0}] that they had no connection settings for", instrumentType);
                Log.Error(msg);
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            // The stored serial port is tried with the first driver, then with the second; it is
            // passed as the connection method option.
            var lastPort = new[] { _settings.ConnectionMethod96x };
            _currentDriver = TryConnect(_962, lastPort) ? _962 : _964;

            // The second TryConnect runs only when _962 failed; if it also fails, the created flag
            // is cleared but _currentDriver remains _964.
            if (_currentDriver == _964 && !TryConnect(_964, lastPort))
            {
                var msg = string.Format(
                    "Failed to recreate spot device connection with driver error [{0}] and error code [{1}] using serial port [{2}]",
                    _currentDriver.GetLastErrorString(), _currentDriver.GetLastErrorCode(), _settings.ConnectionMethod96x);
                Log.Error(msg);
                _isConnectionCreated = false;
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            _isConnectionCreated = true;
            Disconnect();
        }

        /// <summary>
        /// Returns a new empty list, in line with IsDiagnosticsSupported returning false.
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
            throw new NotSupportedException("Odometers are not supported for this device");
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
        /// Does nothing when the link is not open, so it has no effect outside an open calibration
        /// session.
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
        /// Reports every outcome through events rather than return values or exceptions: an
        /// unsupported type, a device failure and any unexpected error all raise
        /// CalibrateException.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            try
            {
                // The supported-type check runs before the connection is opened, so it relies on
                // _currentDriver answering GetCalSteps in whatever state it is in.
                if (!IsCalibrationSupported(calibrationType))
                {
                    CalibrateException(calibrationType,
                        new ApplicationException($"Calibration type [{calibrationType}] not supported"));
                    return;
                }

                ConnectForCalibration();

                // The connection is closed before the event is raised, so handlers see a
                // disconnected device.
                if (!_currentDriver.CalibrateStep(calibrationType.ToString()))
                {
                    CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");

                    DisconnectCalibration();

                    CalibrateException(calibrationType, LastInstrumentError);
                    return;
                }

                DisconnectCalibration();
                CalibrateSuccess(calibrationType);
            }
            catch (Exception ex)
            {
                // Any exception above lands here, including one thrown by a CalibrateSuccess
                // handler, so the link is closed once more and the failure is reported through
                // CalibrateException.
                DisconnectCalibration();
                CalibrateException(calibrationType, ex);
            }
        }

        /// <summary>
        /// Does nothing; calibration completes within the PerformSpotCalibration call, which raises
        /// the result events itself.
        /// </summary>
        public void PollForCalibration(ECalibrationType calibrationType)
        {
        }

        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            // Compares the type's enum name exactly against each entry of the semicolon-separated
            // step list, so a list "A;B" supports only types whose ToString() is A or B.
            return _currentDriver.GetCalSteps().Split(';').Any(calStep => calibrationType.ToString() == calStep);
        }

        /// <summary>
        /// Opens the link, reads the status and closes the link in the finally block, even if the
        /// status read throws.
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
            // Any nonzero calibration status counts as needing calibration; only zero means none
            // is required.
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
            throw new NotSupportedException("Verify calibration is not supported for the 962 or the 964 devices.");
        }

        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.User;
        }

        /// <summary>
        /// Opens the link and switches the device to measurement mode; the link stays open until
        /// DisconnectMeasurement.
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

        public void CancelCurrentMeasurement()
        {
            // Only sets the flag; the polling loop sees it at its next check.
            _isMeasCancelled = true;
        }

        /// <summary>
        /// Triggers a measurement directly; the cancel flag is cleared but not checked here, and
        /// the result or error arrives through MeasurementSuccess or MeasurementError.
        /// </summary>
        public void PerformMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                if (!_currentDriver.Measure())
                {
                    MeasurementError(CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                    return;
                }
                MeasurementSuccess(GetMeasurementResult());
            }
            catch (Exception ex)
            {
                MeasurementError(ex);
            }
        }

        /// <summary>
        /// Begin the polling functionality that waits for an automatic measurement
        /// </summary>
        public void PollForMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                // The cancel flag is tested before readiness, so a cancel wins even if data became
                // ready at the same moment.
                while (!_isMeasCancelled && !IsMeasurementDataReady())
                {
                    _sleep.SleepMS(MeasurementPollingInterval);
                }

                if (_isMeasCancelled)
                {
                    MeasurementCancelled();
                    return;
                }
                // Readiness alone is not taken as success: a nonzero last error code turns the
                // result into MeasurementError.
                if (_currentDriver.GetLastErrorCode() != 0)
                {
                    MeasurementError(CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                    return;
                }

                MeasurementSuccess(GetMeasurementResult());
            }
            catch (Exception ex)
            {
                MeasurementError(ex);
            }
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new NotSupportedException("Measurement with Texture Verify is not supported for the 962 or the 964 devices.");
        }

        /// <summary>
        /// Reads the 21-point plaque values over a temporary connection, expands them to 31 points
        /// and converts them with the class's fixed illuminant/observer.
        /// </summary>
        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            var calPlate21Point = GetCalibrationPlaqueValues();
            var calPlate31Point = SynthesizeCalPlaqueValuesTo31Point(calPlate21Point);
            var xyz = _colorLib.ReflToXYZ(calPlate31Point, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);

            return new XYZLAB(xyz, lab);
        }

        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        public void SetSmallSpotSize()
        {
            throw new NotSupportedException("Spot size adjustment is not supported by the 962 or the 964 devices.");
        }

        public void SetLargeSpotSize()
        {
            throw new NotSupportedException("Spot size adjustment is not supported by the 962 or the 964 devices.");

        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new NotSupportedException("Spot size adjustment is not supported by the 962 or the 964 devices.");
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

        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType> { InstrumentType.MimeNex };
        }

        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType> { InstrumentType.MimeNex };
        }

        public IWombatDriver GetSpotMeasurementDriver()
        {
            return this;
        }

        public IWombatPortableDriver GetPortableDriver()
        {
            return this;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Every Connect* entry point comes here; a refused connection becomes a
        /// ConnectionFailedException that carries the driver's message and hex error code and is
        /// also stored in LastInstrumentError.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (!_currentDriver.Connect())
            {
                throw CreateAndLogConnectionException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Connect");
            }
        }

        private double[] ConvertCommaDelimitedDoublesToDoubleArray(string valueList)
        {         
            return valueList
                .Split(',')
                .Select(value => StringUtils.ToDoubleEnglish(value.Trim()))
                .ToList().ToArray();   
        }

        /// <summary>
        /// The status code travels as the message of the inner exception, so handlers find the
        /// device code in InnerException.Message.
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

            var ex = new ConnectionFailedException(msg, new Exception(statusCode));

            LastInstrumentError = ex;

            return ex;

        }

        /// <summary>
        /// Requires _currentDriver to be set; it holds the shared lock, so a disconnect cannot run
        /// between a poll and the mode commands.
        /// </summary>
        private void Disconnect()
        {
            lock (PollingLock)
            {
                _currentDriver.Disconnect();
            }
        }

        /// <summary>
        /// An empty reply counts as failure and becomes an exception built from the driver's last
        /// error; any non-empty reply is returned unparsed.
        /// </summary>
        private string Execute(string cmd)
        {
            var ret = _currentDriver.Execute(cmd);

            if (StringUtils.IsEmpty(ret))
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Execute : " + cmd);
            }

            return ret;
        }

        /// <summary>
        /// Parses the boot version reply the same way GetFirmwareVersion parses its reply: the
        /// third space-separated token, or an empty string after logging on any failure.
        /// </summary>
        private string GetBootVersion()
        {
            try
            {
                var bootVerString = Execute(GetBootVersionCommand);
                var bootVerRet = bootVerString.Split(' ')[2];
                return bootVerRet;
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Error [{0}] getting Boot Version for 96x device", ex.Message), ex);
                return "";
            }
        }

        private string GetCalPlaqueSerialNumber()
        {
            var calSerNumString = Execute(GetCalPlaqueSerialCommand);
            return calSerNumString;
        }

        /// <summary>
        /// Builds a full measurement for the sample already selected on the device, reading stored
        /// data per spectral set and wavelength and keeping only the sets named "45" as 0/45
        /// curves.
        /// </summary>
        private IMeasurement GetCurrentSampleMeasurement(int sampleIndex, string serialNumber, string calPlaqueSerialNumber, string bootVersion, string firmwareVersion)
        {
            var wavelengths = _currentDriver.GetWavelengthCount();
            var spectralSets = _currentDriver.GetSpectralSetCount();

            var curves = new List<ISpectralCurve>();

            for (var i = 0; i < spectralSets; i++)
            {
                var values = new List<ISpectralValue>();

                for (var j = 0; j < wavelengths; j++)
                {
                    values.Add(new SpectralValue(_currentDriver.GetWavelengthValue(j),
                        _currentDriver.GetSampleData(i, j)));
                }

                // Sets with any other name are read but discarded; if none is named "45", the
                // check below throws.
                if (_currentDriver.GetSpectralSetName(i) == "45")
                {
                    curves.Add(new SpectralCurve(SpectralGeometry.Zero45, values));
                }
            }

            if (curves.Count <= 0)
            {
                throw new Exception("No spectral data was found.");
            }

            // Colour values come from the first kept curve only.
            var xyz = _colorLib.ReflToXYZ(curves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var rgba = _colorLib.XYZtoRGB(xyz);

            // The date comes from the device's record for this index, unlike live results, and
            // gloss is passed as null.
            var timestamp = GetSampleTimeStamp(sampleIndex);

            return new InstrumentMeasurement(curves, timestamp, null, 0.0f,
                lab, xyz, InstrumentType.MimeNex.ToString(), serialNumber, calPlaqueSerialNumber, bootVersion, firmwareVersion,
                CalibrationPlaqueIlluminantObserver, rgba, true, null, null);
        }

        /// <summary>
        /// Formats the driver's last error code as uppercase hex, so 255 becomes "0xFF".
        /// </summary>
        private string GetErrorCodeHex()
        {
            return "0x" + _currentDriver.GetLastErrorCode().ToString("X");
        }

        /// <summary>
        /// Builds the result of a live measurement from the driver's current spectral data and
        /// stamps it with the local clock, not a device time.
        /// </summary>
        private IMeasurement GetMeasurementResult()
        {
            var wavelengths = _currentDriver.GetWavelengthCount();
            var spectralSets = _currentDriver.GetSpectralSetCount();

            var curves = new List<ISpectralCurve>();

            for (var i = 0; i < spectralSets; i++)
            {
                var values = new List<ISpectralValue>();

                for (var j = 0; j < wavelengths; j++)
                {
                    values.Add(new SpectralValue(_currentDriver.GetWavelengthValue(j), _currentDriver.GetSpectralData(i, j)));
                }

                if (_currentDriver.GetSpectralSetName(i) == "45")
                {
                    curves.Add(new SpectralCurve(SpectralGeometry.Zero45, values));
                }
            }

            if (curves.Count <= 0)
            {
                throw new Exception("No spectral data was found.");
            }

            var xyz = _colorLib.ReflToXYZ(curves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var rgba = _colorLib.XYZtoRGB(xyz);

            var gloss = 0.0;

            // Gloss needs two kept curves, and the first two are passed to ReflToGloss60; with
            // only one curve the value stays 0.0 and is still reported as a 60-degree gloss.
            if (curves.Count > 1)
            {
                _colorLib.ReflToGloss60(curves[0].Reflectance, curves[1].Reflectance, CalibrationPlaqueIlluminantObserver,
                    _pCoeffs, ref gloss);
            }
            var gv = new GlossValue(60.0f, (float)gloss);
            Log.Info($"Measure Completed with Gloss Value: [{gv}].");

            // Identifiers are fetched again for each live result; a failing plaque-serial request
            // throws, and in both measurement methods that ends up as MeasurementError.
            return new InstrumentMeasurement(curves, DateTime.Now, gv,
                0.0f, lab, xyz, InstrumentType.MimeNex.ToString(), GetSerialNumber(), GetCalPlaqueSerialNumber(), GetBootVersion(), GetFirmwareVersion(),
                CalibrationPlaqueIlluminantObserver, rgba, false, null, null);
        }

        /// <summary>
        /// Selects the sample on the device, then reads spectral set 0 at every wavelength index;
        /// the device's current sample stays changed afterwards.
        /// </summary>
        private double[] GetReflectancesForSampleIndex(int sampleIndex)
        {
            _currentDriver.SetCurrentSample(sampleIndex);
            var wavelengths = _currentDriver.GetWavelengthCount();
            var values = new double[wavelengths];

            for (var j = 0; j < wavelengths; j++)
            {
                values[j] = _currentDriver.GetSampleData(0, j);
            }

            return values;
        }

        /// <summary>
        /// The reply holds six comma-separated integers in the order hour, minute, second, month,
        /// day, year; the year counts from 1900, so a field of 123 gives 2023.
        /// </summary>
        private DateTime GetSampleTimeStamp(int sampleIndex)
        {
            try
            {
                // Calls the driver directly rather than Execute, so an empty reply becomes a parse
                // failure caught below and LastInstrumentError is left untouched.
                var timestamp = _currentDriver.Execute(string.Format(GetSampleInformation, sampleIndex)).Split(',');
                var hour = int.Parse(timestamp[0].Trim());
                var minute = int.Parse(timestamp[1].Trim());
                var second = int.Parse(timestamp[2].Trim());
                var month = int.Parse(timestamp[3].Trim());
                var day = int.Parse(timestamp[4].Trim());
                var year = int.Parse(timestamp[5].Trim()) + 1900;

                var dt = new DateTime(year, month, day, hour, minute, second);

                return dt;
            }
            catch (Exception ex)
            {
                // Any send, split, parse or DateTime range failure lands here; the fixed fallback
                // date lets retrieval of the whole list carry on.
                Log.Warn($"Failed to parse timestamp for Sample [{sampleIndex}] with error [{ex.Message}].  Returning timestamp of 'Epoch'");
                return new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// Runs once per polling pass under the shared lock.
        /// </summary>
        private bool IsMeasurementDataReady()
        {
            lock (PollingLock)
            {
                return _currentDriver.IsDataReady();
            }
        }

        private void SetInstrumentToMeasurementMode()
        {
            lock (PollingLock)
            {
                // Both sends happen inside one lock, so no data-ready poll or disconnect runs
                // between them; either send throws through Execute on an empty reply.
                Execute("0101sm");
                Execute("0101sm");//for 962 & 964 measure mode we need to send the command twice
            }
        }

        /// <summary>
        /// Expands the 21-point plaque curve to 31 points: inputs 1 to 7 are copied directly, then
        /// each later pair of outputs is the midpoint of two neighbouring inputs followed by the
        /// second of them. With the labels in _calibrationWavelengths, 400 to 460 copy across, 470
        /// is the mean of 460 and 480, and so on up to 700, giving 400 to 700 in steps of 10; the
        /// 390 and 710 inputs are not used.
        /// </summary>
        private double[] SynthesizeCalPlaqueValuesTo31Point(double[] calPlaqueRefls)
        {
            var refls = new double[31];
            Array.Copy(calPlaqueRefls, 1, refls, 0, 7);

            // For example, inputs of 0.80 at index 7 and 0.90 at index 8 give refls[7] = 0.85 and
            // refls[8] = 0.90.
            refls[7] = (calPlaqueRefls[7] + calPlaqueRefls[8]) / 2.0;
            refls[8] = calPlaqueRefls[8];

            refls[9] = (calPlaqueRefls[8] + calPlaqueRefls[9]) / 2.0;
            refls[10] = calPlaqueRefls[9];

            refls[11] = (calPlaqueRefls[9] + calPlaqueRefls[10]) / 2.0;
            refls[12] = calPlaqueRefls[10];

            refls[13] = (calPlaqueRefls[10] + calPlaqueRefls[11]) / 2.0;
            refls[14] = calPlaqueRefls[11];

            refls[15] = (calPlaqueRefls[11] + calPlaqueRefls[12]) / 2.0;
            refls[16] = calPlaqueRefls[12];

            refls[17] = (calPlaqueRefls[12] + calPlaqueRefls[13]) / 2.0;
            refls[18] = calPlaqueRefls[13];

            refls[19] = (calPlaqueRefls[13] + calPlaqueRefls[14]) / 2.0;
            refls[20] = calPlaqueRefls[14];

            refls[21] = (calPlaqueRefls[14] + calPlaqueRefls[15]) / 2.0;
            refls[22] = calPlaqueRefls[15];

            refls[23] = (calPlaqueRefls[15] + calPlaqueRefls[16]) / 2.0;
            refls[24] = calPlaqueRefls[16];

            refls[25] = (calPlaqueRefls[16] + calPlaqueRefls[17]) / 2.0;
            refls[26] = calPlaqueRefls[17];

            refls[27] = (calPlaqueRefls[17] + calPlaqueRefls[18]) / 2.0;
            refls[28] = calPlaqueRefls[18];

            refls[29] = (calPlaqueRefls[18] + calPlaqueRefls[19]) / 2.0;
            refls[30] = calPlaqueRefls[19];

            return refls;

        }

        /// <summary>
        /// Tries each port in order and sets it as the driver's connection option before
        /// connecting; the first port that connects is saved to settings and its link is left open.
        /// Returns false with no port saved when the list is empty or every port fails.
        /// </summary>
        private bool TryConnect(IXDS4Driver driverToTry, IEnumerable<string> availableComPorts)
        {
            foreach (var comPort in availableComPorts)
            {
                Log.Info(string.Format("Attempting to connect using serial port '{0}'", comPort));
                driverToTry.SetOption(ConnectionMethodSetting, comPort);
                if (driverToTry.Connect())
                {
                    _settings.ConnectionMethod96x = comPort;
                    return true;
                }
                Log.Warn(string.Format("Failed to connect using serial port '{0}'", comPort));
            }

            return false;
        }

        /// <summary>
        /// Delegates to the driver, while the transform members below return fixed values or do
        /// nothing.
        /// </summary>
        public bool IsTransformSupported()
        {
            return _currentDriver.IsTransformSupported();
        }
        
        public IEnumerable<string> GetSupportedTransformations()
        {
            // Returns an empty list whatever IsTransformSupported reports.
            return new List<string>();
        }

        public string GetActiveTransform()
        {
            return null;
        }

        /// <summary>
        /// Returns false for every name without contacting the device.
        /// </summary>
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
        #endregion
    }
}
