/*
 * Drives Ci6x portable spectrophotometers by wrapping eight model-specific XDS4 drivers behind the
 * spot and portable driver interfaces. CreateAutoConnection probes the model drivers in a fixed
 * order and keeps the first one that connects as _currentDriver; every later instrument call goes
 * through that one driver. Measurements are taken either by polling for a pressure-triggered
 * reading or by a software-triggered Measure call. Either way, the spectral sets are turned into
 * curves, converted to XYZ, Lab and RGB under D50/2, and delivered through events rather than
 * return values. Calibration sends a text command and polls a status code. Stored samples are read
 * back by 1-based index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Measurement;
using log4net;
using SoldaTix;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;

namespace InstrumentDrivers.Ci6x
{
    /// <summary>
    /// One object serves as both the spot and the portable driver. GetSpotMeasurementDriver and
    /// GetPortableDriver both return this instance, so the two roles share the same connection
    /// state and the same cancel flags.
    /// </summary>
    internal class Ci6xDriver : IWombatDriver, IWombatPortableDriver, ISupportedDriver
    {
        /// <summary>
        /// There is one XDS4 driver per supported model variant. Each is tried in
        /// CreateAutoConnection, and whichever connects first is copied into _currentDriver.
        /// </summary>
        private readonly IXDS4Driver _ci61XDS4;
        private readonly IXDS4Driver _ci61RTLXDS4;
        private readonly IXDS4Driver _ci62XDS4;
        private readonly IXDS4Driver _ci62LXDS4;
        private readonly IXDS4Driver _ci62SXDS4;
        private readonly IXDS4Driver _ci62LRTLXDS4;
        private readonly IXDS4Driver _ci64XDS4;
        private readonly IXDS4Driver _ci64LXDS4;
        /// <summary>
        /// Converts reflectance arrays to XYZ and from XYZ to Lab and RGB. It is used for live
        /// readings, stored samples and the calibration plaque.
        /// </summary>
        private readonly IColorLib _colorLib;
        /// <summary>
        /// Every polling wait goes through this injected sleeper instead of a direct thread sleep,
        /// so the default constructor's ThreadSleep can be replaced with a double.
        /// </summary>
        private readonly ISleep _sleep;
        /// <summary>
        /// Stays null until CreateAutoConnection finds a working model driver. Nearly every public
        /// member dereferences it, so that call has to succeed first.
        /// </summary>
        private IXDS4Driver _currentDriver;
        /// <summary>
        /// Every reflectance-to-XYZ and XYZ-to-Lab conversion in this class uses this single
        /// illuminant/observer pair, and it is also stamped onto each InstrumentMeasurement.
        /// </summary>
        private const EIllumObs CalibrationPlaqueIlluminantObserver = EIllumObs.D50_2;
        /// <summary>
        /// Only White and Black are listed, and GetCalCommandHeader maps exactly these two. A type
        /// added here also needs a case there, or calibration throws ArgumentOutOfRangeException.
        /// </summary>
        private static readonly List<ECalibrationType> SupportedCalibrationTypes = new List<ECalibrationType>
        {
            ECalibrationType.White,
            ECalibrationType.Black
        };

        /// <summary>
        /// Static, so it is shared by every Ci6xDriver instance. It serialises the connection
        /// check, the data-ready check and the repeated calibration status polls against
        /// Disconnect.
        /// </summary>
        private static readonly object PollingLock = new object();

        private static readonly ILog Log = LogManager.GetLogger(typeof(Ci6xDriver));

        // Used to determine if the driver has a valid connection to the instrument, specifically
        // the driver will have called the Create connection command, but will not necessarily 
        // have called any of the subsequent "Drv_Connect()" calls.
        private bool _isConnectionCreated;


        /// <summary>
        /// Set to true by CancelCurrentCalibration or CancelCurrentMeasurement, usually while a
        /// polling loop is running, and read on each loop iteration. Each polling method resets its
        /// flag to false before it starts.
        /// </summary>
        private bool _isCalCancelled;
        private bool _isMeasCancelled;

        /// <summary>
        /// Recorded by PollForCalibration so that CancelCurrentCalibration knows which abort
        /// command to send.
        /// </summary>
        private ECalibrationType _currentCalibrationType;

        /// <summary>
        /// The {0} here, and in the other sample commands, takes the instrument's 1-based sample
        /// index.
        /// </summary>
        private const string GetSampleName = "sample get name {0}";
        private const string GetVersionInfoCommand = "version get";
        private const string GetCalPlaqueSerialCommand = "calplaque get serial";
        private const string GetCalPlaqueSpinValuesCommand = "calplaque get spin";
        private const string SetGuiMeasurementCommand = "GUI set measure";
        private const string SetGuiMainMenuCommand = "GUI set main";
        private const string ReadingModeOption = "Reading_Mode";
        private const string ReadingModeSettingPressure = "Pressure";
        private const string ReadingModeSettingSoftware = "Software";
        /// <summary>
        /// Index 0 reads the gloss of the reading just taken. GetSampleMeasurementGlossCommand with
        /// an index reads a stored sample instead.
        /// </summary>
        private const string GetMeasurementGlossCommand = "sample get gloss 0";
        private const string GetSampleMeasurementGlossCommand = "sample get gloss {0}";
        private const string GetMeasurementTimeStamp = "sample get timestamp {0}";
        private const string ConnectionMethodSetting = "Connection_Method";
        /// <summary>
        /// These are the XDS4 last-error codes seen after a "done?" query. Codes 5, 6 and 7 keep
        /// the calibration loop polling, 0 means success, and any other value is treated as a
        /// calibration failure.
        /// </summary>
        private const int OperationPending = 5;
        private const int OperationWrongMode = 6;
        private const int NoneYet = 7;
        /// <summary>
        /// The gloss geometry angle attached to every GlossValue this class produces, including the
        /// zero fallback.
        /// </summary>
        private const float GlossAngle = 60.0f;
        /// <summary>
        /// The measurement loop checks data readiness every 250 ms until data arrives or the flag
        /// is cancelled.
        /// </summary>
        private const int MeasurementPollingInterval = 250; // in mS
        /// <summary>
        /// The calibration loop waits 250 ms between "done?" queries.
        /// </summary>
        private const int CalibrationPollingInterval = 250; // in mS

        /// <summary>
        /// Caps the ranged stored-sample retrieval and is the default count for
        /// RetrievedStoredSamples.
        /// </summary>
        private const int MaximumNumberOfSamples = 4000;

        /// <summary>
        /// Passes the concrete drivers in the positional order of the injecting constructor: Ci61,
        /// Ci62, Ci64, Ci61RTL, Ci62L, Ci62S, Ci62LRTL, Ci64L. All parameters share the type
        /// IXDS4Driver, so a swapped argument would still compile but would bind a model to the
        /// wrong field.
        /// </summary>
        internal Ci6xDriver()
            : this(new Ci6100XDS4Driver(),
                new Ci6200XDS4Driver(),
                new Ci6400XDS4Driver(),
                new Ci6100LargeRetailXDS4Driver(),
                new Ci6200LargeXDS4Driver(),
                new Ci6200SmallXDS4Driver(),
                new Ci6200LargeRetailXDS4Driver(),
                new Ci6400LargeXDS4Driver(),
                new ColorLib(),
                new ThreadSleep())
        {
        }
        /// <summary>
        /// Thirty-three wavelength labels from 390 to 710 in steps of 10, returned as-is by
        /// GetCalibrationWavelengths.
        /// </summary>
        private readonly string[] _calibrationWavelengths = { "390", "400", "410", "420", "430", "440", "450", "460", "470", "480", "490", "500", "510", "520", "530", "540", "550", "560", "570", "580", "590", "600", "610", "620", "630", "640", "650", "660", "670", "680", "690", "700", "710" };

        // Begin: driven by addition of Ci64L devices to Ci6x portable driver.
        internal Ci6xDriver(IXDS4Driver ci61, IXDS4Driver ci62, IXDS4Driver ci64, IXDS4Driver ci61RTL, IXDS4Driver ci62L, IXDS4Driver ci62S, IXDS4Driver ci62LRTL, IXDS4Driver ci64L, IColorLib colorLib, ISleep sleep)
        {
            // Fields are assigned by name, so their declaration order does not have to match the
            // parameter order.
            _ci61XDS4 = ci61;
            _ci62XDS4 = ci62;
            _ci62SXDS4 = ci62S;
            _ci62LXDS4 = ci62L;
            _ci62LRTLXDS4 = ci62LRTL;
            _ci64XDS4 = ci64;
            _ci64LXDS4 = ci64L;
            _ci61RTLXDS4 = ci61RTL;
            _colorLib = colorLib;
            _sleep = sleep;
            _currentDriver = null;
            LastInstrumentError = null;
            _isConnectionCreated = false;
            _isCalCancelled = false;
            _isMeasCancelled = false;
        }
        // End: driven by addition of Ci64L devices to Ci6x portable driver.
        public Exception LastInstrumentError { get; private set; }

        #region ISupportedDriver

        /// <summary>
        /// Both the spot list and the portable list below report only the Ci6x type, and that is
        /// the only type CreateAutoConnection accepts.
        /// </summary>
        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType>
                {
                    InstrumentType.Ci6x
                };
        }

        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType>
                {
                    InstrumentType.Ci6x
                };
        }
        #endregion

        #region IWombatPortableDriver

        /// <summary>
        /// Returns the same instance, so spot and portable callers observe the same _currentDriver
        /// and the same events.
        /// </summary>
        public IWombatDriver GetSpotMeasurementDriver()
        {
            return this;
        }

        public IWombatPortableDriver GetPortableDriver()
        {
            return this;
        }

        /// <summary>
        /// True from a successful CreateAutoConnection until DestroyConnection. It does not query
        /// the port, unlike IsConnected.
        /// </summary>
        public bool IsConnectionCreated()
        {
            return _isConnectionCreated;
        }

        /// <summary>
        /// Rejects any type other than Ci6x, closes all eight model drivers, then opens the first
        /// one that connects. It switches the instrument GUI to the measure screen and finally
        /// calls Disconnect. If every driver fails, it logs each driver's last error and throws
        /// ConnectionFailedException.
        /// </summary>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.Ci6x)
            {
                var msg = string.Format("Attempted to create a connection for an instrument [{0}] not supported by the Ci6x Driver",
                                             instrumentType);
                Log.Error(msg);
                throw new ApplicationException(msg);
            }

            // Every driver is closed first because Connect returns true at once for a driver that
            // is already open. Without this step, a driver left open from an earlier session would
            // be chosen ahead of the probe order.
            _ci61XDS4.Disconnect();
            _ci62XDS4.Disconnect();
            _ci62SXDS4.Disconnect();
            _ci62LXDS4.Disconnect();
            _ci62LRTLXDS4.Disconnect();
            _ci64XDS4.Disconnect();
            _ci64LXDS4.Disconnect();
            _ci61RTLXDS4.Disconnect();

            // The probe order is Ci61, Ci62, Ci62S, Ci62L, Ci62LRTL, Ci64, Ci64L, Ci61RTL. If more
            // than one model driver could open the attached device, the earlier one in this chain
            // wins.
            if (Connect(_ci61XDS4))
            {
                _currentDriver = _ci61XDS4;
            }
            else if (Connect(_ci62XDS4))
            {
                _currentDriver = _ci62XDS4;
            }
            else if (Connect(_ci62SXDS4))
            {
                _currentDriver = _ci62SXDS4;
            }
            else if (Connect(_ci62LXDS4))
            {
                _currentDriver = _ci62LXDS4;
            }
            else if (Connect(_ci62LRTLXDS4))
            {
                _currentDriver = _ci62LRTLXDS4;
            }
            else if (Connect(_ci64XDS4))
            {
                _currentDriver = _ci64XDS4;
            }
            else if (Connect(_ci64LXDS4))
            {
                _currentDriver = _ci64LXDS4;
            }
            else if (Connect(_ci61RTLXDS4))
            {
                _currentDriver = _ci61RTLXDS4;
            }
            else
            {
                // Reached only after all eight Connect attempts returned false. Each driver's last
                // error string and code are logged so the failures can be told apart.
                String msg;
                //Log all the untaken errors.
                msg = string.Format("Failed to connect using Ci61 driver with driver error [{0}] and error code [{1}]", _ci61XDS4.GetLastErrorString(), _ci61XDS4.GetLastErrorCode());
                Log.Error(msg);
                msg = string.Format("Failed to connect using Ci62 driver with driver error [{0}] and error code [{1}]", _ci62XDS4.GetLastErrorString(), _ci62XDS4.GetLastErrorCode());
                Log.Error(msg);
                msg = string.Format("Failed to connect using Ci62S driver with driver error [{0}] and error code [{1}]", _ci62SXDS4.GetLastErrorString(), _ci62SXDS4.GetLastErrorCode());
                Log.Error(msg);
                msg = string.Format("Failed to connect using Ci62L driver with driver error [{0}] and error code [{1}]", _ci62LXDS4.GetLastErrorString(), _ci62LXDS4.GetLastErrorCode());
                Log.Error(msg);
                msg = string.Format("Failed to connect using Ci62L+RTL driver with driver error [{0}] and error code [{1}]", _ci62LRTLXDS4.GetLastErrorString(), _ci62LRTLXDS4.GetLastErrorCode());
                Log.Error(msg);
                msg = string.Format("Failed to connect using Ci64 driver with driver error [{0}] and error code [{1}]", _ci64XDS4.GetLastErrorString(), _ci64XDS4.GetLastErrorCode());
                Log.Error(msg);
                msg = string.Format("Failed to connect using Ci64L driver with driver error [{0}] and error code [{1}]", _ci64LXDS4.GetLastErrorString(), _ci64LXDS4.GetLastErrorCode());
                Log.Error(msg);
                msg = string.Format("Failed to connect using Ci61RTL driver with driver error [{0}] and error code [{1}]", _ci61RTLXDS4.GetLastErrorString(), _ci61RTLXDS4.GetLastErrorCode());
                Log.Error(msg);

                // Clean Up the drivers, dump one last attempt at destroying all the drivers so there
                // are no extended driver issues from a failed attempt.
                DestroyConnection();

                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }

            // Set before the GUI command. If that command returns an empty response, Execute
            // throws, but this flag and _currentDriver stay set.
            _isConnectionCreated = true;

            // Goes through the checking Execute wrapper, so an empty reply aborts the connection
            // with an exception instead of silently continuing.
            Execute(SetGuiMeasurementCommand);

            Disconnect();
        }
        

        /// <summary>
        /// Reopens the model driver chosen during auto-connect. ConnectAndVerify throws if that
        /// fails.
        /// </summary>
        public void ConnectPortable()
        {
            ConnectAndVerify();
        }

        public void DisconnectPortable()
        {
            Disconnect();
        }

        private void Disconnect()
        {
            // Taking PollingLock makes this wait for any status check that currently holds the
            // lock. As the note says, no device call is made here.
            lock (PollingLock)
            {
                // NOTE: USB DISCONNECT HAS A BUG WHERE IT FAILS BECAUSE THE DEVICE IS NOT PRESENT ANYMORE. 
                // NOTE: THIS IS A KNOWN ISSUE IN THE DEVICE DRIVERS AND THE ONLY WAY TO FIX THIS IS TO CLOSE THE POrT.
                // NOTE: DO NOT TRY TO "DISCONNECT", ONLY THEN YOU WILL GET AN ERROR.
            }
        }

        /// <summary>
        /// Queries the serial number, plaque serial, boot version and firmware version, then
        /// selects the sample with SetCurrentSample. That selection must come before
        /// GetCurrentSampleMeasurement, because its GetSampleData calls read from the currently
        /// selected sample.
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
        /// A fixed value of 3 that does not depend on how many samples the device holds.
        /// </summary>
        public int MaximumSamplesToRetrieve
        {
            get
            {
                return 3;
            }
        }

        /// <summary>
        /// The count comes straight from the XDS4 driver. Indices 1 through this count are valid
        /// for the sample commands.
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
        /// Sends "sample get refl {i} spin" and expects exactly 31 space-separated numbers. A reply
        /// with a trailing space splits into 32 tokens, one of them empty, and so throws here.
        /// Tokens are parsed with English number formatting, so "0.5" means one half regardless of
        /// the machine's culture.
        /// </summary>
        private double[] GetSampleRefls(int i)
        {
            var response = _currentDriver.Execute(string.Format("sample get refl {0} spin", i));
            var values = response.Split(' ');
            if (values.Length != 31)
            {
                throw new Exception(string.Format("Could not retrieve reflectance values for Sample Measurement {0}",
                                                  i));
            }

            return values.Select(refl => StringUtils.ToDoubleEnglish(refl)).ToArray();
        }

        
        /// <summary>
        /// Clamps the requested range to 1..min(end, 4000, stored count). For example, start 0, end
        /// 5000 and 120 stored gives samples 1 to 120. If the clamped start ends up past the end,
        /// the loop is skipped and an empty list is returned.
        /// </summary>
        public IEnumerable<IStoredSample> RetrievedStoredSamplesRanged(int startSampleIndex, int endSampleIndex)
        {
            TimeTracer.Reset();

            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored samples.");
                throw new Exception("You must first connect to instrument prior to retrieving stored samples.");
            }

            var measurements = new List<StoredSample>();

            // Ask for a count of how many samples the device is holding.
            var numberOfSamples = GetNumberOfStoredMeasurements();
            Console.WriteLine("Device has {0} stored samples from device", numberOfSamples);

            

            // Clamp the starting index to no lower than 1
            startSampleIndex = Math.Max(startSampleIndex, 1);

            // Clamp the ending index to no higher than the max or stored number of samples
            endSampleIndex = Math.Min(Math.Min(endSampleIndex, MaximumNumberOfSamples), numberOfSamples);
            
            Console.WriteLine("Retrieving Samples {0} to {1}", startSampleIndex, endSampleIndex);

            // Ci64 uses a 1 based index, not 0 based
            for (int index = startSampleIndex; index <= endSampleIndex; index++)
            {
                // Each sample costs several round trips: timestamp, reflectance, and then the
                // name, which also re-reads the sample count.
                var timestamp = GetSampleTimeStamp(index);
                var reflectance = GetSampleRefls(index);
                // Colour comes only from the 31 SPIN reflectances via XYZ to RGB. No Lab value is
                // computed for stored-sample summaries.
                var xyz = _colorLib.ReflToXYZ(reflectance, CalibrationPlaqueIlluminantObserver);
                var color = _colorLib.XYZtoRGB(xyz);

                var sampleName = RetrieveSampleName(index);

                measurements.Add(new StoredSample
                {
                    DateOfMeasurement = timestamp,
                    SampleIndex = index,
                    Color = color,
                    SampleName = sampleName
                });
            }

            // Sorting ascending and then reversing leaves the newest sample first. Samples whose
            // timestamp failed to parse carry the fallback epoch, so they end up last.
            measurements.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            measurements.Reverse();

            TimeTracer.Trace(string.Format("Retrieved {0} samples", measurements.Count));

            return measurements;
        }

        /// <summary>
        /// Reads the most recent maxNumberToRetrieve samples by walking indices downward from the
        /// highest. For example, 120 stored and max 50 gives start 71 and end 120, so indices 120
        /// to 71 are read. A max above the count clamps the start to 1, and a max of 0 makes start
        /// exceed end, which returns an empty list.
        /// </summary>
        public IEnumerable<IStoredSample> RetrievedStoredSamples(int maxNumberToRetrieve = MaximumNumberOfSamples)
        {
            TimeTracer.Reset();

            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored samples.");
                throw new Exception("You must first connect to instrument prior to retrieving stored samples.");
            }

            var measurements = new List<StoredSample>();

            // Ask for a count of how many samples the device is holding.
            var numberOfSamples = GetNumberOfStoredMeasurements();
            Console.WriteLine("Device has {0} stored samples from device", numberOfSamples);

            // Clamp the number we can retrieve to the device's available number
            var actualNumberOfSamples = Math.Min(numberOfSamples, maxNumberToRetrieve);
            Console.WriteLine("Retrieving {0} stored samples from device", actualNumberOfSamples);

			// Clamp the starting and stopping indices to get everything within the maximum number of samples we want.
            var startingIndex = Math.Max(1, numberOfSamples - maxNumberToRetrieve + 1);
            var endingIndex = numberOfSamples;
            
            // Iterate backwards from the last stored sample and build up the list of samples
            // (Ci64 uses a 1 based index, not 0 based)
            for (int index = endingIndex; index >= startingIndex; index--)
            {
                var timestamp = GetSampleTimeStamp(index);
                var reflectance = GetSampleRefls(index);
                var xyz = _colorLib.ReflToXYZ(reflectance, CalibrationPlaqueIlluminantObserver);
                var color = _colorLib.XYZtoRGB(xyz);

                var sampleName = RetrieveSampleName(index);

                measurements.Add(new StoredSample
                    {
                        DateOfMeasurement = timestamp,
                        SampleIndex = index,
                        Color = color,
                        SampleName = sampleName
                    });
            }

            // Sorted by timestamp in the same way as the ranged version, newest first, so the
            // result order does not depend on the downward walk.
            measurements.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            measurements.Reverse();

            TimeTracer.Trace(string.Format("Retrieved {0} samples", measurements.Count));

            return measurements;
        }

        /// <summary>
        /// Returns full measurements for every stored sample, from 1 up to the device count, with
        /// no MaximumNumberOfSamples cap.
        /// </summary>
        public IEnumerable<IMeasurement> RetrieveStoredMeasurements()
        {
            if (!IsConnected())
            {
                Log.Error("You must first connect to instrument prior to retrieving stored measurements.");
                throw new Exception("You must first connect to instrument prior to retrieving stored measurements.");
            }

            var measurements = new List<IMeasurement>();

            // Ask for a count of how many samples the device is holding.
            var numberOfSamples = GetNumberOfStoredMeasurements();
            Console.WriteLine("Retrieving {0} stored samples from device", numberOfSamples);

            // Since these get an attach to the Sample object return, get them before the loop
            // since they only need to be queried from the instrument one time
            var serialNumber = GetSerialNumber();
            var calPlaqueSerialNumber = GetCalPlaqueSerialNumber();
            var bootVersion = GetBootVersion();
            var firmwareVersion = GetFirmwareVersion();

            // Ci64 uses a 1 based index, not 0 based
            for (int index = 1; index <= numberOfSamples; index++)
            {
                // The sample has to be selected before each build, because the spectral values are
                // read from the selected sample, while gloss and timestamp use explicit index
                // commands.
                _currentDriver.SetCurrentSample(index);
                measurements.Add(GetCurrentSampleMeasurement(index, serialNumber, calPlaqueSerialNumber, bootVersion, firmwareVersion));
            }

            // Sort the measurements by time, most recent first.
            measurements.Sort((a, b) => a.DateOfMeasurement.CompareTo(b.DateOfMeasurement));
            measurements.Reverse();

            return measurements;                        
        }

        /// <summary>
        /// Builds one curve per spectral set, reading every wavelength from the driver. Only sets
        /// named SPIN or SPEX are kept, and any other set name is dropped silently. The first kept
        /// curve, in set order, is the one used for XYZ, Lab and RGB.
        /// </summary>
        private IMeasurement GetCurrentSampleMeasurement(int sampleIndex, string serialNumber, string calPlaqueSerialNumber, string bootVersion, string firmwareVersion)
        {
            var numberOfWavelengths = _currentDriver.GetWavelengthCount();
            var numberOfSpectralSets = _currentDriver.GetSpectralSetCount();

            // Spot off can have multiple spectral sets for each measurement
            var spectralCurves = new List<ISpectralCurve>();

            // All spectral sets have a list of wavelengths, reflectances
            for (int setIndex = 0; setIndex < numberOfSpectralSets; ++setIndex)
            {
                // Get the wavelengths with reflectances for the set.
                var wavelengthReflectance = new List<ISpectralValue>();
                for (int wavelengthIndex = 0; wavelengthIndex < numberOfWavelengths; ++wavelengthIndex)
                {
                    // Add a wavelength value with associated reflectance value for the set.
                    wavelengthReflectance.Add(new SpectralValue(_currentDriver.GetWavelengthValue(wavelengthIndex), _currentDriver.GetSampleData(setIndex, wavelengthIndex)));
                }

                // Create either a SPIN or SPEX spectral curve for the current set depending on the measurement mode type.
                // SPIN = specular included, SPEX = specular excluded.
                if (_currentDriver.GetSpectralSetName(setIndex) == "SPIN")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Included, wavelengthReflectance));
                }
                else if (_currentDriver.GetSpectralSetName(setIndex) == "SPEX")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Excluded, wavelengthReflectance));
                }
            }

            // Validate that we got a curve back for the mode.
            if (spectralCurves.Count <= 0)
            {
                // Thrown when no set was named SPIN or SPEX, including the case where the driver
                // reports zero spectral sets or zero wavelengths.
                throw new Exception("No spectral data was found.");
            }

            // Gloss failures do not abort the measurement. GetGlossValueForSample falls back to a
            // zero gloss at 60 degrees.
            var gloss = GetGlossValueForSample(sampleIndex);

            // Lab and RGB are both derived from this one XYZ, so all three colour values describe
            // the same curve.
            var xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var rgb = _colorLib.XYZtoRGB(xyz);

            var timestamp = GetSampleTimeStamp(sampleIndex);

            // Passes true in the same argument position where GetMeasurementResult passes false.
            // Otherwise the two builders supply the same kinds of arguments.
            var insMeas = new InstrumentMeasurement(
                spectralCurves,
                timestamp,
                gloss,
                0.0f,
                lab,
                xyz,
                InstrumentType.Ci6x.ToString(),
                serialNumber,
                calPlaqueSerialNumber,
                bootVersion,
                firmwareVersion,
                CalibrationPlaqueIlluminantObserver,
                rgb,
                true,
                null,
                null);

            return insMeas;
        }

        /// <summary>
        /// Reads the stored sample's gloss as a single number. An empty reply makes Execute throw
        /// and a non-numeric reply makes the parse throw. Both are caught, logged as warnings, and
        /// turned into a zero gloss.
        /// </summary>
        private GlossValue GetGlossValueForSample(int sampleIndex)
        {
            try
            {
                var response = Execute(string.Format(GetSampleMeasurementGlossCommand, sampleIndex)).Trim();
                var gloss = StringUtils.ToFloatEnglish(response);
                return new GlossValue(GlossAngle, gloss);
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("Got Error [{0}] retrieving Gloss for Sample [{1}]", ex.Message, sampleIndex), ex);
                return new GlossValue(GlossAngle, 0);
            }
        }

        /// <summary>
        /// Parses the device timestamp with en-US rules, so month comes before day. Any failure is
        /// logged and replaced by the fixed epoch DateTime below rather than propagated.
        /// </summary>
        private DateTime GetSampleTimeStamp(int sampleIndex)
        {
            try
            {
                // This call uses the raw driver Execute, not the checking wrapper, so a null reply
                // reaches DateTime.Parse. That throws and is caught by the handler below.
                return DateTime.Parse(_currentDriver.Execute(string.Format(GetMeasurementTimeStamp, sampleIndex)), CultureInfo.CreateSpecificCulture("en-US"));
            }
            catch (Exception tse)
            {
                Log.Warn(string.Format("Failed to parse timestamp for Sample [{0}] with error [{1}].  Returning timestamp of 'Epoch'",
                                       sampleIndex, tse.Message));
                return new DateTime(1970, 1, 1);
            }
        }

        /// <summary>
        /// Re-reads the sample count to reject indices outside 1..count with
        /// ArgumentOutOfRangeException. Otherwise it returns the trimmed name, with the literal
        /// reply "&lt;00&gt;" mapped to an empty string.
        /// </summary>
        private string RetrieveSampleName(int index)
        {
            int count = _currentDriver.GetSampleCount();
            if (index < 1 || index > count)
            {
                throw new ArgumentOutOfRangeException("index", "Invalid sample index: " + index);
            }
            var name = _currentDriver.Execute(string.Format(GetSampleName, index)).Trim();
            if (name == "<00>")
            {
                name = "";
            }
            return name;
        }

        /// <summary>
        /// A failed connect throws the exception built by CreateAndLogException, which also records
        /// it in LastInstrumentError.
        /// </summary>
        private void ConnectAndVerify()
        {
            if (!Connect(_currentDriver))
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Connect");
            }
        }

        /// <summary>
        /// Returns true at once if the driver is already open. Otherwise it reads the driver's
        /// semicolon-separated list of connection methods and tries each in turn, setting it as the
        /// Connection_Method option before calling Connect. For example, "A;B" tries A and then B,
        /// stopping at the first success.
        /// </summary>
        private bool Connect(IXDS4Driver driver)
        {
            if (driver.IsConnected())
            {
                return true;
            }

            var connectionSettingOptions = driver.GetSettingOptions(ConnectionMethodSetting).Split(';');
            foreach (var setting in connectionSettingOptions)
            {
                // If setting a method fails, SetOption throws instead of moving on to the next
                // method. During auto-connect that exception leaves CreateAutoConnection without
                // trying the remaining model drivers.
                SetOption(driver, ConnectionMethodSetting, setting);

                var stopwatch = Stopwatch.StartNew();

                var result = driver.Connect();

                stopwatch.Stop();

                if (result)
                {
                    return result;
                }
            }

            return false;
        }

        /// <summary>
        /// Logs the command, status code and description, then stores the result in
        /// LastInstrumentError with the status code as the inner exception's message. The exception
        /// is returned so the caller can decide whether to throw it or pass it to an event.
        /// </summary>
        private Exception CreateAndLogException(string msg, string statusCode, string cmd)
        {
            Log.Error(string.Format("Error While Performing Command [{0}]: StatusCode[{1}]  Description[{2}]",
                                    cmd, statusCode, msg));

            LastInstrumentError = new Exception(msg , new Exception(statusCode));
            return LastInstrumentError;
        }
        #endregion

        #region IWombatDriver

        /// <summary>
        /// Does the same full probe as auto-connect. No previously used model driver is remembered.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            CreateAutoConnection(instrumentType);
        }

        /// <summary>
        /// Requires CreateAutoConnection to have set _currentDriver. The lock keeps this check from
        /// overlapping a data-ready or calibration poll.
        /// </summary>
        public bool IsConnected()
        {
            lock (PollingLock)
            {
                return _currentDriver.IsConnected();
            }
        }

        /// <summary>
        /// Only clears the created flag and calls Disconnect. _currentDriver keeps its value, so a
        /// later ConnectPortable reopens the same model driver without probing again.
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
        /// Always returns an empty list, consistent with IsDiagnosticsSupported returning false.
        /// </summary>
        public List<IDiagnosticResult> RunDiagnostics()
        {
            // If the SDK still provided an API for this as described in spec, you would have to have a valid gloss tile placed on port
            // in a specific orientation and then run a function call to perform the diagnostic.
            var results = new List<IDiagnosticResult>();
            return results;
        }

        public bool IsDiagnosticsSupported()
        {
            return false;
        }

        public InstrumentOdometers GetOdometers()
        {
            throw new ApplicationException("Odometers are not supported for Ci6xDriver devices");
        }

        public bool IsOdometerSupported()
        {
            return false;
        }

        #endregion

        #region IWombatPortableCalibration

        public void ConnectForCalibration()
        {
            ConnectAndVerify();
        }

        public void DisconnectCalibration()
        {
            Disconnect();
        }

        /// <summary>
        /// Sets the flag first, so a running calibration loop stops at its next check even if the
        /// abort command is never sent. If the device is open, it sends "&lt;header&gt; abort" for
        /// the type recorded by PollForCalibration.
        /// </summary>
        public void CancelCurrentCalibration()
        {
            _isCalCancelled = true;

            if (!_currentDriver.IsConnected())
            {
                return;
            }

            var cmd = GetCalCommandHeader(_currentCalibrationType);

            _currentDriver.Execute(string.Format("{0} abort", cmd));
        }

        /// <summary>
        /// Connects and switches to pressure reading mode on the main menu, then starts the
        /// calibration and polls "done?" every 250 ms while the status is 5, 6 or 7. For example,
        /// statuses 5, 7, 0 give two sleeps and then CalibrateSuccess, while a final status of 3
        /// raises CalibrateException. The finally block disconnects on every path, including an
        /// unsupported type.
        /// </summary>
        public void PollForCalibration(ECalibrationType calibrationType)
        {
            _isCalCancelled = false;
            _currentCalibrationType = calibrationType;

            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    CalibrateException(calibrationType,
                                        new ApplicationException(string.Format("Calibration type [{0}] not supported",
                                                                                calibrationType)));
                    return;
                }

                ConnectForCalibration();

                SetReadingModePressure();
                _currentDriver.Execute(SetGuiMainMenuCommand);

                // Sending the bare header, such as "CalWhite", starts the calibration. The same
                // header with " done?" or " abort" appended queries or stops it.
                _currentDriver.Execute(string.Format("{0}", GetCalCommandHeader(calibrationType)));

                // The first status query runs outside PollingLock, and the repeated queries inside
                // the loop take the lock.
                var calibrationStatus = IsCalibrationCompleted(calibrationType);
                while (!_isCalCancelled &&
                       (calibrationStatus == OperationWrongMode || calibrationStatus == OperationPending ||
                        calibrationStatus == NoneYet))
                {
                    _sleep.SleepMS(CalibrationPollingInterval);
                    lock (PollingLock)
                    {
                        calibrationStatus = IsCalibrationCompleted(calibrationType);
                    }
                }

                // A cancelled calibration raises no event at all. The cancelled measurement path,
                // by contrast, raises MeasurementCancelled.
                if (_isCalCancelled)
                {
                    // Do not invoke callback.
                    return;
                }

                // Any final code other than 0, after leaving the 5/6/7 waiting states, is reported
                // as a failure using the driver's last error string.
                if (calibrationStatus != 0)
                {
                    CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Calibrate " + calibrationType);
                    CalibrateException(calibrationType, LastInstrumentError);
                    return;
                }

                CalibrateSuccess(calibrationType);
            }
            catch (Exception e)
            {
                CalibrateException(calibrationType, e);
            }
            finally
            {
                DisconnectCalibration();
            }
        }

        /// <summary>
        /// White maps to "CalWhite" and Black to "CalBlack". Any other type throws
        /// ArgumentOutOfRangeException, and the calibration methods catch that and report it
        /// through CalibrateException.
        /// </summary>
        private string GetCalCommandHeader(ECalibrationType calibrationType)
        {
            switch (calibrationType)
            {
                case ECalibrationType.White:
                    return "CalWhite";
                case ECalibrationType.Black:
                    return "CalBlack";
                default:
                    throw new ArgumentOutOfRangeException(string.Format("The calibration type '{0}' is not supported by the Ci6x device", calibrationType));
            }
        }

        /// <summary>
        /// Returns the code left by the "done?" command. As the comment below explains, this code
        /// comes from that command's reply rather than from a fresh device read, so the query must
        /// run before it.
        /// </summary>
        private int IsCalibrationCompleted(ECalibrationType calibrationType)
        {
            var cmd = GetCalCommandHeader(calibrationType);

            // This command will do a few things:
            // a) The command will return the error status directly in the response and also in the GetLastErrorCode.
            // b) GetLastErrorCode will not attempt to read from the device to get the "last" error code if you call it,
            // it just returns the last error code the device response to the "Execute" call.
            _currentDriver.Execute(string.Format("{0} done?", cmd));

            return _currentDriver.GetLastErrorCode();
        }

        /// <summary>
        /// Formats the driver's last error code as uppercase hex with a "0x" prefix. For example,
        /// 26 becomes "0x1A".
        /// </summary>
        private string GetErrorCodeHex()
        {
            return "0x" + _currentDriver.GetLastErrorCode().ToString("X");
        }

        /// <summary>
        /// Every command whose reply this class relies on goes through here. A null or empty reply
        /// becomes a logged exception that carries the command text.
        /// </summary>
        private string Execute(string cmd)
        {
            // In the XDS4.Execute(), the driver has a IO read/write embedded in it.  It is possible that
            // the IO read can fail or time out for any number of reasons.  XDS4 sdk driver returns
            // a null value in that case.
            var response = _currentDriver.Execute(cmd);

            // Returning null range causes issues downstream, fail immediately instead and
            // return a result indicating the error, also log it as well so the user gets the error
            // right away and wouldn't have to wait for the app to break.
            if (StringUtils.IsEmpty(response))
            {
                throw CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Execute : " + cmd);
            }

            return response;
        }

        /// <summary>
        /// Pressure mode is set before the calibration and measurement polling loops, so the
        /// reading is triggered by pressing the instrument against a sample.
        /// </summary>
        private void SetReadingModePressure()
        {
            SetOption(ReadingModeOption, ReadingModeSettingPressure);
        }

        private void SetOption(string setting, string option)
        {
            SetOption(_currentDriver, setting, option);
        }

        /// <summary>
        /// Overload that takes the driver explicitly, used by Connect before any driver has become
        /// _currentDriver. A false result throws after recording LastInstrumentError.
        /// </summary>
        private void SetOption(IXDS4Driver driver, string setting, string option)
        {
            if (!driver.SetOption(setting, option))
            {
                // The hex code is read from the driver passed in, which during auto-connect is
                // not yet _currentDriver.
                var error = CreateAndLogException(driver.GetLastErrorString(), "0x" + driver.GetLastErrorCode().ToString("X"), "Set Option");
                throw error;
            }
        }
        #endregion

        #region IWombatSpotCalibration

        /// <summary>
        /// Uses software reading mode and one blocking CalibrateStep, passing the enum name
        /// ("White" or "Black"). Each path calls DisconnectCalibration before raising its event.
        /// This method does not update _currentCalibrationType, so a later cancel uses the type
        /// from the last PollForCalibration.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            _isCalCancelled = false;

            try
            {
                if (!IsCalibrationSupported(calibrationType))
                {
                    CalibrateException(calibrationType,
                                        new ApplicationException(string.Format("Calibration type [{0}] not supported",
                                                                                calibrationType)));
                    return;
                }

                ConnectForCalibration();

                SetReadingModeSoftware();

                if (!_currentDriver.CalibrateStep(calibrationType.ToString()))
                {
                    var ex = CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Calibrate");
                    DisconnectCalibration();
                    CalibrateException(calibrationType, ex);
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

        private void SetReadingModeSoftware()
        {
            SetOption(ReadingModeOption, ReadingModeSettingSoftware);
        }

        /// <summary>
        /// A linear check against the two-entry SupportedCalibrationTypes list.
        /// </summary>
        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            return SupportedCalibrationTypes.Any(
                calStep => calibrationType == calStep);
        }

        /// <summary>
        /// Connects before entering the try block, so a failed connect throws without the finally
        /// block's Disconnect. Once connected, Disconnect runs whether the status read succeeds or
        /// throws.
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
        /// Any nonzero calibration status from the driver means calibration is required. An open
        /// connection is needed, because no connect is done here.
        /// </summary>
        public bool IsCalibrationRequiredAlreadyConnected()
        {
            return _currentDriver.GetCalStatus() != 0;
        }

        /// <summary>
        /// Calibration is started by the user, matching GetMeasurementActivationType.
        /// </summary>
        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return EInstrumentActivationType.User;
        }

        public event CalibrationComplete CalibrateSuccess;
        public event CalibrationComplete CalibrateFail;
        public event CalibrationError CalibrateException;
        #endregion

        #region IWombatSpotVerification

        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify calibration is not supported for Ci6x Driver devices");
        }

        public event VerifyComplete VerifyComplete;

        #endregion

        #region IWombatPortableMeasurement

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
        /// Only sets the flag. The polling loop in PollForMeasurement sees it at its next check and
        /// raises MeasurementCancelled.
        /// </summary>
        public void CancelCurrentMeasurement()
        {
            _isMeasCancelled = true;
        }

        /// <summary>
        /// Does not connect by itself, so the caller must have opened the device, for example with
        /// ConnectForMeasurement. It sets software reading mode, triggers a blocking Measure, and
        /// reports the result or the error through the measurement events. Exceptions never escape
        /// this method.
        /// </summary>
        public void PerformMeasurement()
        {
            _isMeasCancelled = false;
            try
            {
                SetReadingModeSoftware();

                if (!_currentDriver.Measure())
                {
                    MeasurementError(
                        CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Measure"));
                    return;
                }

                MeasurementSuccess(GetMeasurementResult());
            }
            catch (Exception ex)
            {
                MeasurementError(ex);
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
        /// Flushes any stale reading, switches to pressure mode and the measure screen, then waits
        /// in 250 ms steps until data is ready or the poll is cancelled. The result is reported
        /// through MeasurementSuccess, MeasurementError or MeasurementCancelled.
        /// </summary>
        public void PollForMeasurement()
        {
            // Cleanup any partially pulled, but not transferred data before polling.
            // This is required if they poll for a measurement and it doesn't get set.
            ClearBufferedMeasurement();

            _isMeasCancelled = false;

            try
            {
                SetReadingModePressure();
                Execute(SetGuiMeasurementCommand);

                // IsMeasurementDataReady takes PollingLock on every check, so a Disconnect waits
                // until the current check has finished.
                while (!_isMeasCancelled && !IsMeasurementDataReady())
                {
                    // If IsDataReady returns false, then getting the error you get here is related to us NOT calling the setting "SetReadingModePressure"
                    // instead of the code path being followed that would get the correct value
                    _sleep.SleepMS(MeasurementPollingInterval);
                }

                if (_isMeasCancelled)
                {
                    MeasurementCancelled();
                    return;
                }

                // Data can be ready while the driver still reports an error code. Only a zero code
                // goes on to building the measurement.
                if (_currentDriver.GetLastErrorCode() != 0)
                {
                    MeasurementError(
                        CreateAndLogException(_currentDriver.GetLastErrorString(), GetErrorCodeHex(), "Measure"));

                    return;
                }

                var measurement = GetMeasurementResult();

                MeasurementSuccess(measurement);
            }
            catch (Exception ex)
            {
                MeasurementError(ex);
            }
        }

        /// <summary>
        /// Returns immediately when no data is pending. If a reading from before is still marked
        /// ready, the loop in PollForMeasurement would exit at once without this step, so one
        /// spectral value is read here first, as the comment below describes.
        /// </summary>
        private void ClearBufferedMeasurement()
        {
            if (!IsMeasurementDataReady())
            {
                return;
            }
            
            // Calling get values would, determine if a measurement is ready
            // and set if that is the case (as opposed to blocking)
            _currentDriver.GetSpectralData(0,0);
        }

        /// <summary>
        /// Builds the current reading the same way stored samples are built, but reads values with
        /// GetSpectralData and uses sample index 0 for the timestamp. It also re-queries the serial
        /// number, plaque serial and version strings on every measurement.
        /// </summary>
        private IMeasurement GetMeasurementResult()
        {
            var numberOfWavelengths = _currentDriver.GetWavelengthCount();
            var numberOfSpectralSets = _currentDriver.GetSpectralSetCount();

            // Spot off can have multiple spectral sets for each measurement
            var spectralCurves = new List<ISpectralCurve>();

            // All spectral sets have a list of wavelengths, reflectances
            for (int setIndex = 0; setIndex < numberOfSpectralSets; ++setIndex)
            {
                // Get the wavelengths with reflectances for the set.
                var wavelengthReflectance = new List<ISpectralValue>();
                for (int wavelengthIndex = 0; wavelengthIndex < numberOfWavelengths; ++wavelengthIndex)
                {
                    // Add a wavelength value with associated reflectance value for the set.
                    wavelengthReflectance.Add(new SpectralValue(_currentDriver.GetWavelengthValue(wavelengthIndex),
                                                                _currentDriver.GetSpectralData(setIndex, wavelengthIndex)));
                }

                // Create either a SPIN or SPEX spectral curve for the current set depending on the measurement mode type.
                // SPIN = specular included, SPEX = specular excluded.
                if (_currentDriver.GetSpectralSetName(setIndex) == "SPIN")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Included, wavelengthReflectance));
                }
                else if (_currentDriver.GetSpectralSetName(setIndex) == "SPEX")
                {
                    spectralCurves.Add(new SpectralCurve(SpectralGeometry.Excluded, wavelengthReflectance));
                }
            }

            // Validate that we got a curve back for the mode.
            if (spectralCurves.Count <= 0)
            {
                throw new Exception("No spectral data was found.");
            }

            // Takes the first space-separated token of the gloss reply as the 60 degree value. For
            // example, "87.5 12.0" gives 87.5. An empty reply has already thrown in Execute, and a
            // non-numeric token throws during parsing, which the callers report through
            // MeasurementError.
            var splitOutputOfCommand = Execute(GetMeasurementGlossCommand).Trim().Split(' ');
            GlossValue gloss;
            if (splitOutputOfCommand.Length != 0)
            {
                var gloss60 = StringUtils.ToFloatEnglish(splitOutputOfCommand[0]);
                Log.Info(string.Format("Measure Completed with Gloss Value: [{0}].", gloss60));
                gloss = new GlossValue(GlossAngle, gloss60);
            }
            else
            {
                Log.Warn("Could not retrieve a gloss value for this reading");
                gloss = GlossValue.CreateEmptyGloss();
            }

            var xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, CalibrationPlaqueIlluminantObserver);
            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);
            var rgb = _colorLib.XYZtoRGB(xyz);

            // Index 0 asks for the timestamp of the reading just taken. A parse failure falls back
            // to the epoch and does not abort.
            var timestamp = GetSampleTimeStamp(0);
            var insMeas = new InstrumentMeasurement(
                spectralCurves,
                timestamp,
                gloss,
                0.0f,
                lab,
                xyz,
                InstrumentType.Ci6x.ToString(),
                GetSerialNumber(),
                GetCalPlaqueSerialNumber(),
                GetBootVersion(),
                GetFirmwareVersion(),
                CalibrationPlaqueIlluminantObserver,
                rgb,
                false,
                null,
                null);

            return insMeas;
        }

        /// <summary>
        /// Returns the third space-separated token of the "version get" reply. For a reply such as
        /// "a b c d", the model is b, the boot version is c and the firmware version is d. A reply
        /// with fewer than three tokens throws IndexOutOfRangeException.
        /// </summary>
        private string GetBootVersion()
        {
            return Execute(GetVersionInfoCommand).Split(' ')[2];
        }

        /// <summary>
        /// Returns the raw reply without trimming, unlike the sample name and gloss readers.
        /// </summary>
        private string GetCalPlaqueSerialNumber()
        {
            return Execute(GetCalPlaqueSerialCommand);
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for Ci6xDriver devices");
        }

        public event MeasurementSuccess MeasurementSuccess;

        public event MeasurementError MeasurementError;

        public event Action MeasurementCancelled;
        #endregion

        #region IWombatPortableUSBDevice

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
            // Read through the driver's serial-number call rather than a text command, so it
            // bypasses the empty-reply check in Execute.
            return _currentDriver.GetSerialNum();
        }

        public string GetFirmwareVersion()
        {
            // Token index 3 is used only when at least four tokens exist. Otherwise the result is
            // an empty string rather than an exception, unlike the boot-version and model-number
            // readers.
            var versionObn = Execute(GetVersionInfoCommand).Split(' ');
            if (versionObn.Count() > 3)
            {
                return versionObn[3];
            }
            return "";
        }

        public string GetModelNumber()
        {
            // Token index 1 of the version reply. A reply without a space throws
            // IndexOutOfRangeException.
            return Execute(GetVersionInfoCommand).Split(' ')[1];
        }
        #endregion

        #region IWombatConfiguration

        /// <summary>
        /// Opens the connection itself and always disconnects in the finally block. Every token is
        /// parsed and returned, even when the count is not the expected 33. A wrong count is only
        /// logged, and a non-numeric token throws out of this method.
        /// </summary>
        public double[] GetCalibrationPlaqueValues()
        {
            ConnectForInstrumentInformation();

            try
            {
                // These values are returned in a space delimited sting, that starts with an index on the front agains 0 based
                // so we can just trim off the first value and iterate the rest
                var results = Execute(GetCalPlaqueSpinValuesCommand).Split(' ');

                // Thirty-three tokens are expected, and GetCalibrationPlaqueXYZLAB relies on at
                // least 32 of them being present.
                if (results.Length != 33)
                {
                    Log.Error(string.Format("The get calibration plaque values command has returned an invalid number of results.  Expecting 33 values, got {0} values.", results.Length));
                }

                var values = new double[results.Length];
                for (int i = 0; i < results.Length; ++i)
                {
                    values[i] = StringUtils.ToDoubleEnglish(results[i].Trim());
                }

                return values;

            }
            finally
            {
                DisconnectInstrumentInformation();
            }
        }

        /// <summary>
        /// Skips element 0 and copies elements 1 to 31 as the 31 reflectances, then converts them
        /// to XYZ and Lab under D50/2. For example, with 33 values, element 32 is ignored. With
        /// fewer than 32 values, Array.Copy throws ArgumentException.
        /// </summary>
        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            var calibrationData = GetCalibrationPlaqueValues();

            var reflectance = new double[31];
            Array.Copy(calibrationData, 1, reflectance, 0, 31);

            var xyz = _colorLib.ReflToXYZ(reflectance, CalibrationPlaqueIlluminantObserver);

            var lab = _colorLib.XYZtoCIELab(xyz, CalibrationPlaqueIlluminantObserver);

            return new XYZLAB(xyz, lab);
        }

        /// <summary>
        /// Returns the field's own array, so a caller that writes into it changes what every later
        /// call returns.
        /// </summary>
        public string[] GetCalibrationWavelengths()
        {
            return _calibrationWavelengths;
        }

        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        /// <summary>
        /// This setter and the two members that follow throw, consistent with
        /// IsChangeSpotSizeSupported returning false.
        /// </summary>
        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Ci6xDriver devices");
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Ci6xDriver devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for Ci6xDriver devices");
        }

        /// <summary>
        /// Always true. No position query is sent to the instrument.
        /// </summary>
        public bool IsInstrumentInNormalPosition()
        {
            return true;
        }

        public void EnableBackgroundLights()
        {
            // Background lights are not supported for Ci6x portable instruments, nothing to do.
        }

        public void DisableBackgroundLights()
        {
            // Background lights are not supported for Ci6x portable instruments, nothing to do.
        }

        public bool IsPerformMeasurementWithTextureVerifySupported()
        {
            return false;
        }

        /// <summary>
        /// True because both measurement builders attach a GlossValue, even when it is the zero
        /// fallback.
        /// </summary>
        public bool IsGlossSuppliedWithMeasurement()
        {
            return true;
        }
        #endregion

        #region IWombatCapabilities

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
        /// Delegated to the current model driver, even though the transform members below report no
        /// transforms and accept none.
        /// </summary>
        public bool IsTransformSupported()
        {
            return _currentDriver.IsTransformSupported();
        }

        #endregion

        #region IWombatTransformCommands
        /// <summary>
        /// Always an empty list. SetActiveTransform below likewise always returns false.
        /// </summary>
        public IEnumerable<string> GetSupportedTransformations()
        {
            return new List<string>();
        }

        public string GetActiveTransform()
        {
            // No device supports this right now per the API
            return null;
        }

        public bool SetActiveTransform(string transformName)
        {
            // No device supports this right now per the API
            return false;
        }

        public void CacheAndThenTurnOffTransform()
        {
            // Nothing to do, we don't support transformations.
        }

        public void TurnTransformBackOnFromCache()
        {
            // Nothing to do, we don't support transformations.
        }
        #endregion
    }
}
