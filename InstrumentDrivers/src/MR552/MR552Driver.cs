/*
 * Drives one spectrophotometer through an IXDS4Driver wrapper and exposes spot measurement,
 * calibration, instrument information and stored-sample retrieval through the Wombat driver
 * interfaces. Most public operations open the device connection, issue commands and close it again
 * through paired Connect and Disconnect methods, while the stored-sample methods require the
 * caller to have connected first and check this through IsConnected. Raw spectral values from the
 * wrapper pass through IColorLib, from reflectance to XYZ and then to Lab and RGB under D65/10,
 * and end up in InstrumentMeasurement or StoredSample objects. Measurement and calibration
 * outcomes are reported by raising events instead of returning values, and failures are kept in
 * LastInstrumentError. A static lock serializes connection checks, data-ready polling, disconnects
 * and measurement-mode setup across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using EIllumObs = ColorLibWrapper.ColorSpace.EIllumObs;

namespace InstrumentDrivers.MR552
{
	/// <summary>
	/// Serves as its own spot driver and portable driver, so both getters below return this same
	/// instance and its state.
	/// </summary>
	internal class MR552Driver : IWombatDriver, IWombatPortableDriver, ISupportedDriver
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof (MR552Driver));
		/// <summary>
		/// Static, so it is shared by every instance; it keeps a polling loop on one thread from
		/// interleaving wrapper calls with a disconnect or connectivity check on another.
		/// </summary>
		private static readonly object PollingLock = new object();
		private readonly IXDS4Driver _mr552XDS4;
		private readonly IColorLib _colorLib;
		private readonly ISleep _sleep;
		private readonly IInstrumentDriverSettings _settings;
		/// <summary>
		/// Twenty-one labels, one per value expected from the calibration plaque command.
		/// GetCalibrationWavelengths returns this array itself, not a copy.
		/// </summary>
		private readonly string[] _calibrationWavelengths = new[] { "390", "400", "410", "420", "430", "440", "450", "460", "480", "500", "520", "540", "560", "580", "600", "620", "640", "660", "680", "700", "710" };
		/// <summary>
		/// Records that a connection was established at least once, not that the port is open now:
		/// both create methods set it to true and then disconnect straight away.
		/// </summary>
		private bool _isConnectionCreated;
		/// <summary>
		/// Set by CancelCurrentMeasurement and read by the PollForMeasurement loop; both
		/// measurement methods reset it on entry.
		/// </summary>
		private bool _isMeasCancelled;
		private const string GetCalPlaqueSerialCommand = "12XD";
		private const string GetCalPlaqueValuesCommand = "06XD";
		private const string GetVersionInfoCommand = "SV";
		private const string GetBootVersionCommand = "BV";
		/// <summary>
		/// The {0} placeholders take a sample index. The comma-separated reply to this command
		/// supplies the timestamp in fields 0 to 5, plus the type in field 9 and the name index in
		/// field 12.
		/// </summary>
		private const string GetSampleInformation = "{0}02GM";
		private const string GetSampleName = "{0}01GT";
		private const string GetLocationName = "{0}03GT";
		/// <summary>
		/// Passed to SetOption to choose the port, and also used to ask for the semicolon-separated
		/// list of ports to try.
		/// </summary>
		private const string ConnectionMethodSetting = "Connection_Method";

		/// <summary>
		/// Used for every color conversion in this class, including live and stored measurements,
		/// not only for the plaque.
		/// </summary>
		private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D65_10;

		// if performing a polling spot measurement, how long to wait between polling for data ready
		private const int MeasurementPollingInterval = 250;

		// 552 devices can store 4000 sample sessions
		private const int MaximumNumberOfSamples = 4000;

		/// <summary>
		/// Builds the real wrapper, color library and thread sleeper. The constructor below accepts
		/// substitutes, for example an ISleep that returns immediately during polling.
		/// </summary>
		internal MR552Driver(IInstrumentDriverSettings settings) : this(new Mr552XDS4Driver(), new ColorLib(), new ThreadSleep(), settings)
		{
		}

		internal MR552Driver(IXDS4Driver mr552, IColorLib colorLib, ISleep sleep, IInstrumentDriverSettings settings)
		{
			_mr552XDS4 = mr552;
			_colorLib = colorLib;
			_sleep = sleep;
			_settings = settings;
			LastInstrumentError = null;
			_isConnectionCreated = false;
			_isMeasCancelled = false;
		}

		/// <summary>
		/// Reports 1 as the maximum number of samples to retrieve.
		/// </summary>
		public int MaximumSamplesToRetrieve
		{
			get { return 1;}
		}

		/// <summary>
		/// A rejected option is logged, stored in LastInstrumentError and thrown.
		/// </summary>
		public void SetOption(string setting, string option)
		{
			if (!_mr552XDS4.SetOption(setting, option))
			{
				throw CreateAndLogException(_mr552XDS4.GetLastErrorString(), GetErrorCodeHex(), "Set Option");
			}
		}

		public string GetAvailableSettings()
		{
			return _mr552XDS4.GetAvailableSettings();
		}

		public string GetSettingOptions(string param)
		{
			return _mr552XDS4.GetSettingOptions(param);
		}

		/// <summary>
		/// Splits the option list on ';'. An empty option string gives one empty entry, which
		/// CreateAutoConnection will still try as a port.
		/// </summary>
		private IEnumerable<string> GetAvailableComPorts()
		{
			var options = GetSettingOptions(ConnectionMethodSetting);
		    return options.Split(new[] {';'});
		}

		/// <summary>
		/// Every event below is invoked directly without a null check, so handlers need to be
		/// attached before any method that raises them is called.
		/// </summary>
		public event CalibrationComplete CalibrateSuccess;
		public event CalibrationComplete CalibrateFail;
		public event CalibrationError CalibrateException;
		public event VerifyComplete VerifyComplete;
		public event MeasurementSuccess MeasurementSuccess;
		public event MeasurementError MeasurementError;
		public event Action MeasurementCancelled;

		/// <summary>
		/// Written only by the two CreateAndLog helpers and cleared only in the constructor, so it
		/// holds the most recent failure until it is overwritten.
		/// </summary>
		public Exception LastInstrumentError { get; private set; }

		public IEnumerable<InstrumentType> GetSupportedSpotDevices()
		{
			return new List<InstrumentType>{ InstrumentType.MR552 };
		}

		public IEnumerable<InstrumentType> GetSupportedPortableDevices()
		{
			return new List<InstrumentType> { InstrumentType.MR552 };
		}

		/// <summary>
		/// Returns this same instance.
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
		/// Checks that the port saved by an earlier auto-connect still works: it connects, marks
		/// the connection as created and disconnects at once. An empty saved port fails before any
		/// wrapper call is made.
		/// </summary>
		public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
		{
			if (StringUtils.IsEmpty(_settings.ConnectionMethod552))
			{
				Log.Error($"User attempted to recreate a known connection for a device [{instrumentType}] that they had no connection settings for");
				throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
			}
			Log.Info($"Attempting to connect using serial port '{_settings.ConnectionMethod552}'");
			_mr552XDS4.SetOption(ConnectionMethodSetting, _settings.ConnectionMethod552);
			if (!_mr552XDS4.Connect()) // Failure to connect when driver believes connection was created previously - e.g. user may have unplugged/plugged in a different device
			{
				Log.Error($"Failed to recreate spot device connection with driver error [{_mr552XDS4.GetLastErrorString()}] and error code [{_mr552XDS4.GetLastErrorCode()}] using serial port [{_settings.ConnectionMethod552}]");
				_isConnectionCreated = false;
				throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
			}
			_isConnectionCreated = true;
			Disconnect();
		}

		/// <summary>
		/// Tries each port from the option list in order and keeps the first one that connects,
		/// saving it in the settings so CreateLastKnownConnectionFor can reuse it later.
		/// </summary>
		public void CreateAutoConnection(InstrumentType instrumentType)
		{
			if (instrumentType != InstrumentType.MR552)
			{
				var msg = $"Attempted to create a connection for an instrument [{instrumentType}] not supported by the 552 Driver";
				Log.Error(msg);
				throw new ApplicationException(msg);
			}
			// Closes any open port before SetOption switches ports.
			_mr552XDS4.Disconnect();
			var comPorts = GetAvailableComPorts();
			var connected = false;
		    foreach (var comPort in comPorts)
		    {
		        Log.Info($"Attempting to connect using serial port '{comPort}'");
		        _mr552XDS4.SetOption(ConnectionMethodSetting, comPort);
		        if (_mr552XDS4.Connect())
		        {
		            connected = true;
		            _settings.ConnectionMethod552 = comPort;
		            break;
		        }
		        Log.Warn($"Failed to connect using serial port '{comPort}'");
		    }
		    if (!connected)
			{
				// The error text and code come from the last port tried, because the wrapper's
				// last error is overwritten on each attempt.
				var msg = $"Failed to connect using 552 driver with driver error [{_mr552XDS4.GetLastErrorString()}] and error code [{_mr552XDS4.GetLastErrorCode()}]";
				Log.Error(msg);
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

		/// <summary>
		/// Closes the port under the lock and clears the created flag, so IsConnectionCreated
		/// returns false until a create method succeeds again.
		/// </summary>
		public void DestroyConnection()
		{
			if (_mr552XDS4 != null)
			{
				Disconnect();
			}
			_isConnectionCreated = false;
		}
		
		/// <summary>
		/// Reads timestamp, spectral set 0 and name for each 1-based index in the clamped range. If
		/// the clamped start is after the clamped end, the result is an empty list.
		/// </summary>
		public IEnumerable<IStoredSample> RetrievedStoredSamplesRanged(int startSampleIndex, int endSampleIndex)
		{
			TimeTracer.Reset();

			if (!IsConnected())
			{
				Log.Error("You must first connect to instrument prior to retrieving stored samples.");
				throw new Exception("You must first connect to instrument prior to retrieving stored samples.");
			}
			var results = new List<StoredSample>();

			var numberOfStoredSessions = GetNumberOfStoredMeasurements();
			Console.WriteLine($"Device has {numberOfStoredSessions} stored samples from device");
			
			// The requested range is clamped to 1..4000 and to the actual stored count.
			startSampleIndex = Math.Max(startSampleIndex, 1);
			// Example: 10 stored, request 0 to 20 gives start max(0,1)=1 and end
			// min(min(20,4000),10)=10, so samples 1 to 10 are read.
			endSampleIndex = Math.Min(Math.Min(endSampleIndex, MaximumNumberOfSamples), numberOfStoredSessions);

			Console.WriteLine($"Retrieving Samples {startSampleIndex} to {endSampleIndex}");

			for (var currentIndex = startSampleIndex; currentIndex <= endSampleIndex; ++currentIndex)
			{
				var sampleDate = GetSampleTimeStamp(currentIndex);
				var reflectances = GetReflectancesForSampleIndex(currentIndex);
				// Color comes only from spectral set 0 of the sample, converted to XYZ and then
				// RGB.
				var XYZ = _colorLib.ReflToXYZ(reflectances, CalibrationPlaqueIlluminantObserver);
				var color = _colorLib.XYZtoRGB(XYZ);

				var sampleName = RetrieveSampleName(currentIndex);
				results.Add(new StoredSample
				{
					DateOfMeasurement = sampleDate,
					SampleIndex = currentIndex,
					Color = color,
					SampleName = sampleName
				});
			}
			// sort to show newest to oldest
			results.Sort( (a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
			// Sorting ascending and then reversing gives newest first. Samples whose timestamp
			// could not be parsed carry 1970-01-01 and end up last.
			results.Reverse();
			
			TimeTracer.Trace($"Retrieved {results.Count} samples");
			
			return results;
		}

		/// <summary>
		/// A port can be open while the device does not answer. Because GetFirmwareVersion returns
		/// an empty string on any failure, that case reports false here.
		/// </summary>
		public bool IsConnected()
		{
			lock(PollingLock)
			{
				if (!_mr552XDS4.IsConnected())
				{
					return false;
				}
				var xdsVersion = GetFirmwareVersion();
				return xdsVersion != "";
			}
		}
		
		/// <summary>
		/// Checks connectivity again and then returns the wrapper's count, which sets the upper
		/// index bound for the retrieval loops.
		/// </summary>
		public int GetNumberOfStoredMeasurements()
		{
			if (!IsConnected())
			{
				Log.Error("You must first connect to instrument prior to retrieving stored samples.");
				throw new Exception("You must first connect to instrument prior to retrieving stored samples.");
			}
			return _mr552XDS4.GetSampleCount();
		}

		/// <summary>
		/// Walks down from the newest index. Example: 50 stored with a maximum of 10 gives
		/// firstIndex max(1,41)=41, so samples 50 to 41 are read. With 0 stored, the loop starts at
		/// 0, below firstIndex 1, and returns an empty list.
		/// </summary>
		public IEnumerable<IStoredSample> RetrievedStoredSamples(int maxNumberToRetrieve = MaximumNumberOfSamples)
		{
			TimeTracer.Reset();

			if (!IsConnected())
			{
				Log.Error("You must first connect to instrument prior to retrieving stored samples.");
				throw new Exception("You must first connect to instrument prior to retrieving stored samples.");
			}
			var results = new List<StoredSample>();

			var nbrSampleSessions = GetNumberOfStoredMeasurements();
			Console.WriteLine($"Device has {nbrSampleSessions} stored samples from device");

			// This value only feeds the log line; the loop bounds come from nbrSampleSessions and
			// firstIndex.
			var nbrToRetrieve = Math.Min(nbrSampleSessions, maxNumberToRetrieve);
			Console.WriteLine($"Retrieving {nbrToRetrieve} stored samples from device");

			// from nbrSampleSessions down to 1 of samples to retrieve
			var firstIndex = Math.Max(1, (nbrSampleSessions - maxNumberToRetrieve + 1));
			for (var currentIndex = nbrSampleSessions; currentIndex >= firstIndex; --currentIndex)
			{
				var sampleDate = GetSampleTimeStamp(currentIndex);
				var reflectances = GetReflectancesForSampleIndex(currentIndex);
				var XYZ = _colorLib.ReflToXYZ(reflectances, CalibrationPlaqueIlluminantObserver);
				var color = _colorLib.XYZtoRGB(XYZ);

				var sampleName = RetrieveSampleName(currentIndex);
				results.Add(new StoredSample
				{
					DateOfMeasurement = sampleDate,
					SampleIndex = currentIndex,
					Color = color,
					SampleName = sampleName
				});
			}
			// sort to show newest to oldest
			results.Sort((a, b) => DateTime.Compare(a.DateOfMeasurement, b.DateOfMeasurement));
			results.Reverse();

			TimeTracer.Trace($"Retrieved {results.Count} samples");

			return results;
		}

		/// <summary>
		/// Fetches the identity strings first, then selects the sample. SetCurrentSample must come
		/// before GetCurrentSampleMeasurement because that method reads whatever sample is current.
		/// The index is not range-checked here.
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
			
			_mr552XDS4.SetCurrentSample(sampleIndex);
			var measurement = GetCurrentSampleMeasurement(sampleIndex, serialNumber, calPlaqueSerialNumber, bootVersion, firmwareVersion);

			return measurement;
		}

		/// <summary>
		/// Reads the identity strings once and shares them across samples 1 to count, then returns
		/// the measurements newest first.
		/// </summary>
		public IEnumerable<IMeasurement> RetrieveStoredMeasurements()
		{
			if (!IsConnected())
			{
				Log.Error("You must first connect to instrument prior to retrieving stored measurements.");
				throw new Exception("You must first connect to instrument prior to retrieving stored measurements.");
			}

			var measurements = new List<IMeasurement>();

			var nbrSampleSessions = GetNumberOfStoredMeasurements();
			Console.WriteLine($"Retrieving {nbrSampleSessions} stored samples from device");
			
			var serialNumber = GetSerialNumber();
			var calPlaqueSerialNumber = GetCalPlaqueSerialNumber();
			var bootVersion = GetBootVersion();
			var firmwareVersion = GetFirmwareVersion();
			for (var sampleIndex = 1; sampleIndex <= nbrSampleSessions; ++sampleIndex)
			{
				_mr552XDS4.SetCurrentSample(sampleIndex);
				var measurement = GetCurrentSampleMeasurement(sampleIndex, serialNumber, calPlaqueSerialNumber, bootVersion, firmwareVersion);
				measurements.Add(measurement);
			}

			// sort to show newest to oldest
			measurements.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
			measurements.Reverse();

			return measurements;
		}

		public List<IDiagnosticResult> RunDiagnostics() { return new List<IDiagnosticResult>(); }
		public bool IsDiagnosticsSupported() { return false; }
		/// <summary>
		/// Always throws, matching IsOdometerSupported, which returns false.
		/// </summary>
		public InstrumentOdometers GetOdometers() { throw new NotImplementedException(); }
		public bool IsOdometerSupported() { return false; }

		public void ConnectForCalibration()
		{
			ConnectAndVerify();
		}

		public void DisconnectCalibration()
		{
			Disconnect();
		}

		/// <summary>
		/// Does nothing when the wrapper reports no connection.
		/// </summary>
		public void CancelCurrentCalibration()
		{
			if (!_mr552XDS4.IsConnected()) return;
			_mr552XDS4.AbortCalibration();
		}

		/// <summary>
		/// Does nothing here; PerformSpotCalibration finishes the whole step before it returns.
		/// </summary>
		public void PollForCalibration(ECalibrationType calibrationType) { }

		/// <summary>
		/// The wrapper lists its calibration steps separated by ';'. A type counts as supported
		/// only when its enum name matches one entry exactly.
		/// </summary>
		public bool IsCalibrationSupported(ECalibrationType calibrationType)
		{
			var calSteps = _mr552XDS4.GetCalSteps();
			var isCalTypeSupported = calSteps.Split(new[] { ';' }).Any((calStep) => calibrationType.ToString() == calStep);
			return isCalTypeSupported;
		}

		/// <summary>
		/// An unsupported type raises CalibrateException without connecting. Every other outcome
		/// disconnects before its event is raised, and the catch turns any exception, including a
		/// failed connect, into CalibrateException.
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
				if (!_mr552XDS4.CalibrateStep(calibrationType.ToString()))
				{
					// The returned exception is not thrown; it reaches the event through
					// LastInstrumentError, which this call has just set.
					CreateAndLogException(_mr552XDS4.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
					DisconnectCalibration();
					CalibrateException(calibrationType, LastInstrumentError);
					return;
				}
				DisconnectCalibration();
				CalibrateSuccess(calibrationType);
			}
			catch (Exception e)
			{
				DisconnectCalibration();
				CalibrateException(calibrationType, e);
			}
		}
			
		public bool IsCalibrationRequired()
		{
			// Stays outside the try, so a failed connect throws without attempting a disconnect,
			// while the finally closes the port even if reading the status throws.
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
		/// Any non-zero calibration status means calibration is required. The port must already be
		/// open.
		/// </summary>
		public bool IsCalibrationRequiredAlreadyConnected()
		{
			var calStatus = _mr552XDS4.GetCalStatus();
			return calStatus != 0;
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
			throw new ApplicationException("Verify calibration is not supported for 552 Driver devices");
		}

		public EInstrumentActivationType GetMeasurementActivationType()
		{
			return EInstrumentActivationType.User;
		}

		/// <summary>
		/// The mode commands need the port that ConnectAndVerify has just opened, so these calls
		/// must stay in this order.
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
		/// Only raises the flag. PollForMeasurement notices it on its next loop check, up to one
		/// polling interval later, and PerformMeasurement never reads it.
		/// </summary>
		public void CancelCurrentMeasurement()
		{
			_isMeasCancelled = true;
		}

		public void PerformMeasurementWithTextureVerify()
		{
			throw new ApplicationException("Measurement with Texture Verify is not supported for 552 devices");
		}

		/// <summary>
		/// Measure blocks until the device reports a result; a false return is turned into a logged
		/// error and passed to MeasurementError.
		/// </summary>
		public void PerformMeasurement()
		{
			_isMeasCancelled = false;
			try
			{
				if (!_mr552XDS4.Measure())
				{
					MeasurementError(CreateAndLogException(_mr552XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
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
		/// Checks for data every 250 ms with no time limit until data is ready or the flag is set.
		/// A cancel requested before this call starts is cleared by the reset below and has no
		/// effect.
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
					MeasurementCancelled();
					return;
				}
				// A non-zero last error code after data becomes ready is still treated as a failed
				// measurement.
				if (_mr552XDS4.GetLastErrorCode() != 0)
				{
					MeasurementError(CreateAndLogException(_mr552XDS4.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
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
		/// Taken under the shared lock so a disconnect cannot run in the middle of the readiness
		/// query.
		/// </summary>
		private bool IsMeasurementDataReady()
		{
			lock(PollingLock)
			{
				return _mr552XDS4.IsDataReady();
			}
		}

		private void Disconnect()
		{
			lock(PollingLock)
			{
				_mr552XDS4.Disconnect();
			}
		}

		/// <summary>
		/// A failed connect becomes a ConnectionFailedException that carries the hex code, so
		/// callers can tell it apart from other instrument errors.
		/// </summary>
		private void ConnectAndVerify()
		{
			if (!_mr552XDS4.Connect())
			{
				throw CreateAndLogConnectionException(_mr552XDS4.GetLastErrorString(), GetErrorCodeHex(), "Connect");
			}
		}

		/// <summary>
		/// The status code travels as the message of the inner exception. Callers either throw the
		/// returned exception or pass it to an event.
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
			var retException = new ConnectionFailedException(msg, new Exception(statusCode));
			LastInstrumentError = retException;
			return retException;
		}

		/// <summary>
		/// Example: error code 255 is formatted as "0xFF".
		/// </summary>
		private string GetErrorCodeHex()
		{
			return "0x" + _mr552XDS4.GetLastErrorCode().ToString("X");
		}

		public string GetSerialNumber()
		{
			return _mr552XDS4.GetSerialNum();
		}

		private string GetCalPlaqueSerialNumber()
		{
			return Execute(GetCalPlaqueSerialCommand);
		}

		/// <summary>
		/// Takes the third space-separated token of the reply, so a reply "A B C" gives "C". With
		/// fewer tokens, or an empty reply, the exception is caught and an empty string is
		/// returned.
		/// </summary>
		private string GetBootVersion()
		{
			try
			{
				var result = Execute(GetBootVersionCommand);
				return result.Split( new[] { ' ' })[2];
			}
			catch (Exception e)
			{
				Log.Error($"Error [{e.Message}] getting Boot Version for 552 device", e);
				return "";
			}
			
		}

		/// <summary>
		/// Uses the same token rule as GetBootVersion. Its empty-string result on failure is what
		/// IsConnected relies on.
		/// </summary>
		public string GetFirmwareVersion()
		{
			try
			{
				var result = Execute(GetVersionInfoCommand);
				var versionString = result.Split(new[] {' '})[2];
				return versionString;
			}
			catch (Exception e)
			{
				Log.Error($"Error [{e.Message}] getting Firmware Version for 552 device", e);
				return "";
			}
		}

		/// <summary>
		/// Takes the second token of the same reply, but with no catch, so a short or empty reply
		/// makes the exception reach the caller.
		/// </summary>
		public string GetModelNumber()
		{
			var result = Execute(GetVersionInfoCommand);
			return result.Split(new[] { ' ' })[1];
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
		/// Opens and closes its own connection. A wrong value count is only logged, and the array
		/// is still returned at whatever length it has.
		/// </summary>
		public double[] GetCalibrationPlaqueValues()
		{
			ConnectForInstrumentInformation();
			try
			{
				var result = Execute(GetCalPlaqueValuesCommand);
				var values = ConvertCommaDelimitedDoublesToDoubleArray(result);
				if (values.Length != 21)
				{
					Log.Error($"The get calibration plaque values command has returned an invalid number of results.  " +
					                  $"Expecting 21 values, got {values.Length} values.");
				}
				return values;
			}
			finally
			{
				DisconnectInstrumentInformation();
			}
		}

		private double[] ConvertCommaDelimitedDoublesToDoubleArray(string valueList)
		{
			return valueList.Split(new[] {','}).Select(value => value.Trim().ToDoubleEnglish()).ToList().ToArray();
		}

		/// <summary>
		/// Turns the 21 plaque values into a 31-point curve before the conversion, so the XYZ and
		/// Lab values come from that synthesized curve.
		/// </summary>
		public XYZLAB GetCalibrationPlaqueXYZLAB()
		{
			var refl21Point = GetCalibrationPlaqueValues();
			var refl31Point = SynthesizeCalPlaqueValuesTo31Point(refl21Point);
			var xyz = _colorLib.ReflToXYZ(refl31Point, CalibrationPlaqueIlluminantObserver);
			var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
			return new XYZLAB(xyz, lab);
		}

		// builds a 31 point reflectance curve from the 21 calibration plaque values returned by the device:
		// the first values are copied as they are, the rest alternate between a value and the midpoint of its neighbours.
		// The result gives approximate color information for the calibration plaque.
		private double[] SynthesizeCalPlaqueValuesTo31Point(double[] calPlaqueRefls)
		{
			var ans = new double[31];
			// Copies source indices 1 to 7 into ans[0] to ans[6], so source index 0 is never used.
			// The input needs at least 20 values, and source index 20 is not read.
			Array.Copy(calPlaqueRefls,1,ans,0,7);
			// From here, each odd position k holds the mean of source (k+7)/2 and the next source
			// value, and each even position holds source k/2+4. Example: source[7]=0.80 and
			// source[8]=0.90 give ans[7]=0.85 and ans[8]=0.90.
			ans[7] = (calPlaqueRefls[7]+calPlaqueRefls[8])/2.0;
			ans[8] = calPlaqueRefls[8];
			ans[9] = (calPlaqueRefls[8] + calPlaqueRefls[9])/2.0;
			ans[10] = calPlaqueRefls[9];
			ans[11] = (calPlaqueRefls[9]+calPlaqueRefls[10])/2.0;
			ans[12] = calPlaqueRefls[10];
			ans[13] = (calPlaqueRefls[10]+calPlaqueRefls[11])/2.0;
			ans[14] = calPlaqueRefls[11];
			ans[15] = (calPlaqueRefls[11]+calPlaqueRefls[12])/2.0;
			ans[16] = calPlaqueRefls[12];
			ans[17] = (calPlaqueRefls[12] + calPlaqueRefls[13])/2.0;
			ans[18] = calPlaqueRefls[13];
			ans[19] = (calPlaqueRefls[13]+calPlaqueRefls[14])/2.0;
			ans[20] = calPlaqueRefls[14];
			ans[21] = (calPlaqueRefls[14]+calPlaqueRefls[15])/2.0;
			ans[22] = calPlaqueRefls[15];
			ans[23] = (calPlaqueRefls[15]+calPlaqueRefls[16])/2.0;
			ans[24] = calPlaqueRefls[16];
			ans[25] = (calPlaqueRefls[16]+calPlaqueRefls[17])/2.0;
			ans[26] = calPlaqueRefls[17];
			ans[27] = (calPlaqueRefls[17]+calPlaqueRefls[18])/2.0;
			ans[28] = calPlaqueRefls[18];
			ans[29] = (calPlaqueRefls[18] + calPlaqueRefls[19])/2.0;
			ans[30] = calPlaqueRefls[19];
			return ans;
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
			throw new ApplicationException("Spot size adjustment is not supported for 552 devices");
		}

		public void SetLargeSpotSize()
		{
			throw new ApplicationException("Spot size adjustment is not supported for 552 devices");
		}

		public ESpotSize GetCurrentSpotSize()
		{
			throw new ApplicationException("Spot size adjustment is not supported for 552 devices");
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
		/// A null or empty reply is treated as a failure: the wrapper's last error is logged,
		/// stored and thrown.
		/// </summary>
		private string Execute(string cmd)
		{
			var result = _mr552XDS4.Execute(cmd);
			if (StringUtils.IsEmpty(result))
			{
				throw CreateAndLogException(_mr552XDS4.GetLastErrorString(), GetErrorCodeHex(), $"Execute : {cmd}");
			}
			return result;
		}

		/// <summary>
		/// Reads hour, minute, second, month, day and a year offset from 1900, in that field order.
		/// The wrapper is called directly here rather than through Execute, so an empty reply fails
		/// parsing instead of throwing Execute's error.
		/// </summary>
		private DateTime GetSampleTimeStamp(int sampleIndex)
		{
			try
			{
				var datetime = _mr552XDS4.Execute(string.Format(GetSampleInformation, sampleIndex)).Split(new[] { ',' });
				var hour = int.Parse(datetime[0].Trim());
				var minutes = int.Parse(datetime[1].Trim());
				var seconds = int.Parse(datetime[2].Trim());
				var month = int.Parse(datetime[3].Trim());
				var day = int.Parse(datetime[4].Trim());
				var year = int.Parse(datetime[5].Trim()) + 1900;
				var datetime2 = new DateTime(year, month, day, hour, minutes, seconds);

				return datetime2;
			}
			catch (Exception e)
			{
				Log.Warn($"Failed to parse timestamp for Sample [{sampleIndex}] with error [{e.Message}].  Returning timestamp of 'Epoch'");
			}
			// Returned after any parse or DateTime range failure, which makes such samples sort as
			// the oldest.
			return new DateTime(1970, 1, 1);
		}

		/// <summary>
		/// Builds the live result from GetSpectralData. Only sets named "45" are kept, as Zero45
		/// curves, and the first kept curve supplies XYZ, Lab and RGB.
		/// </summary>
		private IMeasurement GetMeasurementResult()
		{
			var wavelengthCount = _mr552XDS4.GetWavelengthCount();
			var spectralSetCount = _mr552XDS4.GetSpectralSetCount();
			var spectralCurves = new List<ISpectralCurve>();

			for (var i = 0; i < spectralSetCount; ++i)
			{
				var values = new List<ISpectralValue>();
				for (var j = 0; j < wavelengthCount; ++j)
				{
					values.Add(new SpectralValue(_mr552XDS4.GetWavelengthValue(j), _mr552XDS4.GetSpectralData(i, j)));
				}

				// Map Geometry
				if (_mr552XDS4.GetSpectralSetName(i) == "45")
				{
					spectralCurves.Add(new SpectralCurve(SpectralGeometry.Zero45, values));
				}
			}
			if (spectralCurves.Count <= 0)
			{
				throw new Exception("No spectral data was found.");
			}

			var xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
			var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
			var color = _colorLib.XYZtoRGB(xyz);

			// Asks for the timestamp at index 0, while stored samples use their own 1-based index.
			var meastime = GetSampleTimeStamp(0);
			var serialNumber = GetSerialNumber();
			var calPlaqueSerialNumber = GetCalPlaqueSerialNumber();
			var bootVersion = GetBootVersion();
			var driverVersion = GetFirmwareVersion();

			// Passes false in the position where the stored-sample path passes true.
			return new InstrumentMeasurement(spectralCurves, meastime, null, 0f, lab, xyz, InstrumentType.MR552.ToString(), serialNumber, calPlaqueSerialNumber, bootVersion, driverVersion, CalibrationPlaqueIlluminantObserver, color, false, null, null);
		}

		/// <summary>
		/// Selects the sample and then reads set 0 at every wavelength, so the array length follows
		/// the wrapper's wavelength count.
		/// </summary>
		private double[] GetReflectancesForSampleIndex(int sampleIndex)
		{
			_mr552XDS4.SetCurrentSample(sampleIndex);
			var wavelengthCount = _mr552XDS4.GetWavelengthCount();
			var reflectances = new double[wavelengthCount];
			for (var spectralDataIndex = 0; spectralDataIndex < wavelengthCount; ++spectralDataIndex)
			{
				reflectances[spectralDataIndex] = _mr552XDS4.GetSampleData(0, spectralDataIndex);
			}

			return reflectances;
		}

		/// <summary>
		/// Reads from whichever sample is current, so callers must call SetCurrentSample with the
		/// same index first; the index is only used for the timestamp.
		/// </summary>
		private IMeasurement GetCurrentSampleMeasurement(int sampleIndex, string serialNumber, string calPlaqueSerialNumber, string bootVersion, string firmwareVersion)
		{
			var wavelengthCount = _mr552XDS4.GetWavelengthCount();
			var spectralSetCount = _mr552XDS4.GetSpectralSetCount();
			var spectralCurves = new List<ISpectralCurve>();

			for (var spectralSetIndex = 0; spectralSetIndex < spectralSetCount; ++spectralSetIndex)
			{
				var values = new List<ISpectralValue>();
				for (var wavelengthIndex = 0; wavelengthIndex < wavelengthCount; ++wavelengthIndex)
				{
					values.Add(new SpectralValue(_mr552XDS4.GetWavelengthValue(wavelengthIndex), _mr552XDS4.GetSampleData(spectralSetIndex,wavelengthIndex)));
				}

				// Map Geometry
				if (_mr552XDS4.GetSpectralSetName(spectralSetIndex) == "45")
				{
					spectralCurves.Add(new SpectralCurve(SpectralGeometry.Zero45, values));
				}
			}
			if (spectralCurves.Count <= 0)
			{
				throw new Exception("No spectral data was found.");
			}

			var xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
			var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
			var color = _colorLib.XYZtoRGB(xyz);

			var meastime = GetSampleTimeStamp(sampleIndex);

			return new InstrumentMeasurement(spectralCurves, meastime, null, 0f, lab, xyz, InstrumentType.MR552.ToString(), serialNumber, calPlaqueSerialNumber, bootVersion, firmwareVersion, CalibrationPlaqueIlluminantObserver, color, true, null, null);
		}

		/// <summary>
		/// Both sends go through the checking Execute, so an empty reply to either one throws. The
		/// lock keeps polling from interleaving with them.
		/// </summary>
		private void SetInstrumentToMeasurementMode()
		{
			lock(PollingLock)
			{
				Execute("0101sm");

				// 2nd call should always succeed after first call if the 552 is connected & powered on
				Execute("0101sm");
			}
		}

		/// <summary>
		/// Queries the count on every call to reject indices outside 1 to count. The type and name
		/// index come from fields 9 and 12 of the information reply.
		/// </summary>
		private string RetrieveSampleName(int index)
		{
			var count = _mr552XDS4.GetSampleCount();
			if (index < 1 || index > count)
			{
				throw new ArgumentOutOfRangeException("index", "Invalid sample index: " + index);
			}

			var res = _mr552XDS4.Execute(string.Format(GetSampleInformation, index));

			// parse results into respective elements
			var numbers = res.Split(new[] { ',' });
			var type = StringUtils.ToInt(numbers[9].Trim());
			var nameIndex = StringUtils.ToInt(numbers[12].Trim());

			// retrieve sample name
			var name = _mr552XDS4.Execute(string.Format(GetSampleName, nameIndex)).Trim();
			var location = _mr552XDS4.Execute(string.Format(GetLocationName, nameIndex)).Trim();
			var fullName = new SP52.FullSampleName(name, location, type);
			return fullName.BuildFullSampleName();
		}

		/// <summary>
		/// Passes on the wrapper's answer, while the other transform members here return empty or
		/// default results and change nothing.
		/// </summary>
		public bool IsTransformSupported()
		{
			return _mr552XDS4.IsTransformSupported();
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
