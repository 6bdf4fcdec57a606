/*
 * Routes instrument operations to one of a fixed set of drivers, tracking a spot-measurement
 * instrument type and a separate portable instrument type. Two private properties turn the current
 * types into driver objects on every access, so each public call reaches whichever driver the type
 * selects at that moment. Changing the spot type moves the calibration and measurement event
 * subscriptions from the old driver to the new one. Driver events are logged through EventHelper
 * and then re-raised to the manager's own subscribers through the delegate helper's BeginInvoke.
 * Static helpers map device names to InstrumentType, supported geometries and sphere flags, and
 * resource lookups turn instrument error codes into messages.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using log4net;

using System;

using ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.Calibration;
using SoldaTix.Utility;
using InstrumentDrivers.Ci4x00;
using InstrumentDrivers.Ci5x;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Cf57;
using InstrumentDrivers.Cfs57;
using InstrumentDrivers.EyeOnePro;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.MR552;
using InstrumentDrivers.RM400;
using InstrumentDrivers.RM425;
using InstrumentDrivers.RM61;
using InstrumentDrivers.SP52;
using InstrumentDrivers.SP6x;
using InstrumentDrivers.SpecialDeviceServices;
using InstrumentDrivers.Utility;
using InstrumentDrivers.VS205;
using InstrumentDrivers.VS3100;
using InstrumentDrivers.Virtual;
using InstrumentDrivers.WebServiceDrivers;
using InstrumentDrivers.MimeNex;

namespace InstrumentDrivers
{
    /// <summary>
    /// Provides measurements and transaction based 
    /// interaction with currently supported
    /// Instruments.
    /// </summary>
    public class InstrumentDriverManager : IInstrumentDriverManager
    {
        /// <summary>
        /// One log4net logger shared by every instance; it records connection failures and the
        /// transform errors that are caught and swallowed further down.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(InstrumentDriverManager));

        /// <summary>
        /// An override able delegate for creating a web driveer
        /// </summary>
        public static CreateWebServiceDriverDelegate CreateWebDriver = (calibrationWaitTimer) => new ServiceDriver(calibrationWaitTimer);

        /// <summary>
        /// The public constructor builds its drivers only through these static factory delegates.
        /// Because they are static and writable, reassigning one substitutes that driver for every
        /// manager constructed afterwards, while managers already built keep the drivers they were
        /// given. The factories that take settings receive the same IInstrumentDriverSettings
        /// object that was passed to the constructor.
        /// </summary>
        public static CreateCi5XDriverDelegate CreateCi5XDriver = () => new Ci5XDriver();
        public static CreateEyeOneProDriverDelegate CreateEyeOneProDriver = () => new EyeOneProDriver();
        public static CreateVS205DriverDelegate CreateVS205Driver = () => new VS205Driver();
        internal static CreateVS3100DriverDelegate CreateVS3100Driver = () => new VS3100Driver();
        internal static CreateNoInstrumentDriverDelegate CreateNoInstrumentDriver = () => new NoInstrumentDriver();
        /// <summary>
        /// Both virtual drivers are the same VirtualDriver class and differ only in geometry: 0/45
        /// here and sphere-included on the next line. The device lists add each one only when the
        /// virtual instrument utility reports an instrument for that geometry.
        /// </summary>
        public static CreateVirtualDriverDelegate CreateVirtualDriver = () => new VirtualDriver(EGeometry.Geometry045);
        public static CreateVirtualSPDriverDelegate CreateVirtualSPDriver = () => new VirtualDriver(EGeometry.GeometrySphereIncluded);
        public static CreateCi4X00DriverDelegate CreateCi4X00Driver = () => new Ci4X00Driver();
        internal static CreateCi6XDriverDelegate CreateCi6xDriver = () => new Ci6xDriver();
        public static CreateRM400DriverDelegate CreateRM400Driver = (settings) => new RM400Driver(settings);
        public static CreateRM425DriverDelegate CreateRM425Driver = (settings) => new RM425Driver(settings);
        public static CreateRM61DriverDelegate CreateRM61Driver = (settings) => new RM61Driver(settings);
        public static CreateCF57DriverDelegate CreateCF57Driver = (settings) => new Cf57Driver(settings);
        public static CreateCFS57DriverDelegate CreateCFS57Driver = (settings) => new Cfs57Driver(settings);
        internal static CreateMR552DriverDelegate CreateMR552Driver = (settings) => new MR552Driver(settings);
        internal static CreateSP52DriverDelegate CreateSP52Driver = (settings) => new SP52Driver(settings);
        internal static CreateSP6XDriverDelegate CreateSP6xDriver = (settings) => new Sp6XDriver(settings);
        public static Create96xDriverDelegate Create96XDriver = (settings) => new MimeNexDriver(settings);
        /// <summary>
        /// Fallback driver. CurrentDriver and CurrentPortableDriver return it for None and for any
        /// type without a case of its own, so calls made with no instrument chosen still reach a
        /// driver object.
        /// </summary>
        private readonly ISupportedDriver _noInstrumentDriver;
        /// <summary>
        /// Used only when building the supported-device lists, where its types are merged in
        /// without duplicates. No instrument type selects it in CurrentDriver.
        /// </summary>
        private readonly ISupportedDriver _webServiceDriver;

        /// <summary>
        /// Changed only through SetCalibrationInProgress. None of the calibration handlers below
        /// touch it, so callers must set and clear it themselves.
        /// </summary>
        private bool _isCalibrationInProgress;
        private readonly ISupportedDriver _ci5XDriver;
        private readonly ISupportedDriver _virtualDriver;
        private readonly ISupportedDriver _virtualSPDriver;
        private readonly ISupportedDriver _eyeOneProDriver;
        /// <summary>
        /// Decides whether the two virtual drivers appear in the supported spot and portable device
        /// lists.
        /// </summary>
        private readonly IVirtualInstrumentUtility _virtualInstrumentUtility;
        private readonly ISupportedDriver _vs205Driver;
        private readonly ISupportedDriver _ci4X00Driver;
        private readonly ISupportedDriver _ci6XDriver;
        private readonly ISupportedDriver _mr552Driver;
        private readonly ISupportedDriver _sp52Driver;
        private readonly ISupportedDriver _sp6XDriver;
        private readonly ISupportedDriver _rm400Driver;
        private readonly ISupportedDriver _rm425Driver;
        private readonly ISupportedDriver _rm61Driver;
        private readonly ISupportedDriver _cf57Driver;
        private readonly ISupportedDriver _cfs57Driver;
        private readonly ISupportedDriver _vs3100Driver;
        private readonly ISupportedDriver _96xDriver;
        /// <summary>
        /// Every forwarded event and every deferred driver call (calibration, measurement and
        /// polling) is handed to this helper's BeginInvoke rather than called directly.
        /// </summary>
        private readonly IDelegateHelper _delegateHelper;
        public event CalibrationComplete CalibrateSuccess;
        public event CalibrationComplete CalibrateFail;
        public event CalibrationError CalibrateError;
        public event VerifyComplete VerifyComplete;
        /// <summary>
        /// Backing delegate for MeasurementCompleted. The custom add accessor keeps it to at most
        /// one handler.
        /// </summary>
        private event Action<IMeasurement> measurementCompleted;

        /// <summary>
        /// Event will be invoked when a measurement has completed.
        /// </summary>
        public event Action<IMeasurement> MeasurementCompleted
        {
            // Only the first handler is kept. An add made while any handler is attached is
            // silently ignored, so a second subscriber is not attached until the first one removes
            // itself.
            add { if (measurementCompleted == null) { measurementCompleted += value; } }
            remove { measurementCompleted -= value; }
        }

        private event Action<Exception> measurementError;
        /// <summary>
        /// Event will be invoked when a call to obtain a measurement has failed
        /// </summary>
        public event Action<Exception> MeasurementError
        {
            // The same single-subscriber rule applies to measurement errors: a later add is
            // dropped while one handler is present.
            add {if (measurementError == null) { measurementError += value; } }
            remove { measurementError -= value; }
        }

        private event Action measurementCancelled;
        /// <summary>
        /// Event will be invoked when the current measurement has been cancelled
        /// </summary>
        public event Action MeasurementCancelled
        {
            // The same single-subscriber rule applies to cancellation notifications.
            add { if (measurementCancelled == null) { measurementCancelled += value; } }
            remove { measurementCancelled -= value; }
        }

        /// <summary>
        /// Builds every driver up front through the static factory delegates and passes them to the
        /// internal constructor. Only the drivers selected by the current types are then used for
        /// operations.
        /// </summary>
        public InstrumentDriverManager(ICalibrationWaitTimer calibrationWaitTimer, IInstrumentDriverSettings settings)
            : this(CreateNoInstrumentDriver(), 
                   CreateWebDriver(calibrationWaitTimer),
                   CreateCi5XDriver(),
                   CreateVirtualDriver(),
                   CreateVirtualSPDriver(),
                   CreateEyeOneProDriver(),
                   new VirtualInstrumentUtility(),
                   CreateVS205Driver(),
                   CreateCi4X00Driver(),
                   CreateCi6xDriver(),
                   CreateMR552Driver(settings),
                   CreateSP52Driver(settings),
                   CreateSP6xDriver(settings),
                   CreateRM400Driver(settings),
                   CreateRM425Driver(settings),
                   CreateRM61Driver(settings),
                   CreateCF57Driver(settings),
                   CreateCFS57Driver(settings),
                   CreateVS3100Driver(),
                   Create96XDriver(settings),
                   new DelegateHelper(),
                   settings)
        {
        }

        /// <summary>
        /// Stores the supplied drivers unchanged. Both instrument types start at None, so the
        /// listener attachment at the end of construction goes to the no-instrument driver.
        /// </summary>
        internal InstrumentDriverManager(
            ISupportedDriver noInstrumentDriver, 
            ISupportedDriver webServiceDriver, 
            ISupportedDriver ci5XDriver, 
            ISupportedDriver virtualDriver, 
            ISupportedDriver virtualSPDriver, 
            ISupportedDriver eyeOneProDriver, 
            IVirtualInstrumentUtility virtualInstrumentUtility, 
            ISupportedDriver vs205Driver, 
            ISupportedDriver ci4X00Driver, 
            ISupportedDriver ci6XDriver, 
            ISupportedDriver mr552Driver, 
            ISupportedDriver sp52Driver, 
            ISupportedDriver sp6XDriver, 
            ISupportedDriver rm400Driver, 
            ISupportedDriver rm425Driver, 
            ISupportedDriver rm61Driver, 
            ISupportedDriver cf57Driver, 
            ISupportedDriver cfs57Driver, 
            ISupportedDriver vs3100Driver,
            ISupportedDriver mimenexDriver,
            IDelegateHelper delegateHelper, 
            IInstrumentDriverSettings settings)
        {
            _noInstrumentDriver = noInstrumentDriver;
            _webServiceDriver = webServiceDriver;
            _ci5XDriver = ci5XDriver;
            _virtualDriver = virtualDriver;
            _virtualSPDriver = virtualSPDriver;
            _eyeOneProDriver = eyeOneProDriver;
            _virtualInstrumentUtility = virtualInstrumentUtility;
            _vs205Driver = vs205Driver;
            _ci4X00Driver = ci4X00Driver;
            _ci6XDriver = ci6XDriver;
            _mr552Driver = mr552Driver;
            _sp52Driver = sp52Driver;
            _sp6XDriver = sp6XDriver;
            _rm400Driver = rm400Driver;
            _rm425Driver = rm425Driver;
            _rm61Driver = rm61Driver;
            _cf57Driver = cf57Driver;
            _cfs57Driver = cfs57Driver;
            _vs3100Driver = vs3100Driver;
            _96xDriver = mimenexDriver;
            _delegateHelper = delegateHelper;

            _isCalibrationInProgress = false;

            // Must be set before AttachCalibrationListeners runs, because CurrentDriver reads this
            // value to choose which driver receives the handlers.
            CurrentInstrumentType = InstrumentType.None;
            CurrentPortableInstrumentType = InstrumentType.None;

            // Subscribes to the no-instrument spot driver. SetSpotMeasurementInstrumentType later
            // detaches from whichever driver holds these handlers and attaches them to the newly
            // selected driver.
            AttachCalibrationListeners();
            AttachMeasurementListeners();

            //
            // Ensure we notify underlying instrument DLL's culture spec.
            //
            Properties.Settings.Default.CurrentCulture = settings.CurrentCulture;
        }

        /// <summary>
        /// Private setter: the spot type changes only through SetSpotMeasurementInstrumentType,
        /// which also moves the event subscriptions.
        /// </summary>
        public InstrumentType CurrentInstrumentType { get; private set; }

        /// <summary>
        /// Changed only through SetPortableInstrumentType, which moves no event subscriptions.
        /// </summary>
        public InstrumentType CurrentPortableInstrumentType { get; private set; }

        #region IInstrumentDriverManager Members

        /// <summary>
        /// Reuses the existing back-end connection only when one exists and was made for the
        /// requested type. Otherwise RecreatePortableDeviceConnection switches the type and
        /// rebuilds the connection, and if that fails it resets the type to None and throws. For
        /// example, a manager connected for SP6x that is asked for Ci6x sees a different type and
        /// recreates the connection.
        /// </summary>
        public void ConnectToPortableDevice(InstrumentType instrumentType)
        {
            //
            // there was either no connection or we previously connected to a different type of device
            // so create a new back end connection.
            //
            if (!CurrentPortableDriver.IsConnectionCreated() || CurrentPortableInstrumentType != instrumentType)
            {
                RecreatePortableDeviceConnection(instrumentType);
            }

            // The connect is attempted even when the connection was reused. A connect event is
            // logged only if the driver reports that it is connected afterwards.
            CurrentPortableDriver.ConnectPortable();

            if (CurrentPortableDriver.IsConnected())
            {
                EventHelper.LogInstrumentConnectEvent(
                    CurrentPortableDriver.GetModelNumber(),
                    CurrentPortableDriver.GetSerialNumber());
            }
        }

        public void DisconnectPortableDevice()
        {
            // Model and serial are read and logged before the disconnect call.
            EventHelper.LogInstrumentDisconnectEvent(
                CurrentPortableDriver.GetModelNumber(),
                CurrentPortableDriver.GetSerialNumber());

            CurrentPortableDriver.DisconnectPortable();
        }

        public IEnumerable<IMeasurement> RetrieveStoredMeasurementsFromPortableDevice()
        {
            // ToList enumerates the driver's result once, so every measurement is logged and the
            // same materialized list is returned. Without it, the logging and the caller would
            // each enumerate the driver's sequence separately.
            var measurements = CurrentPortableDriver.RetrieveStoredMeasurements().ToList();
            measurements.ForEach(LogPortableMeasurement);
            return measurements;
        }

        public IEnumerable<IStoredSample> RetrieveStoredSamplesFromPortableDevice()
        {
            // Requests as many samples as the portable driver's own MaximumSamplesToRetrieve
            // allows.
            return CurrentPortableDriver.RetrievedStoredSamples(CurrentPortableDriver.MaximumSamplesToRetrieve);
        }

        public IEnumerable<IStoredSample> RetrievedStoredSamplesRanged(int startSampleIndex, int endSampleIndex)
        {
            // The indexes are passed through unchanged. Whether they start at zero and whether the
            // end index is included is decided by the driver.
            return CurrentPortableDriver.RetrievedStoredSamplesRanged(startSampleIndex, endSampleIndex);
        }

        public IMeasurement RetrieveStoredMeasurementFromPortableDevice(int sampleIndex)
        {
            // A single retrieved measurement is logged the same way as a bulk retrieval, using the
            // portable driver's model and serial.
            var measurement = CurrentPortableDriver.RetrieveStoredMeasurement(sampleIndex);
            LogPortableMeasurement(measurement);
            return measurement;
        }

        public int GetNumberOfStoredMeasurements()
        {
            return CurrentPortableDriver.GetNumberOfStoredMeasurements();
        }

        public void DestroyPortableConnection()
        {
            CurrentPortableDriver.DestroyConnection();
        }

        public bool IsPortableConnected()
        {
            return CurrentPortableDriver.IsConnected();
        }

        /// <summary>
        /// Sets no driver field and no delegate helper, and attaches no listeners. Any member that
        /// goes through CurrentDriver or CurrentPortableDriver would therefore dereference a null
        /// field unless a subclass overrides it.
        /// </summary>
        protected InstrumentDriverManager() { }

        #endregion

        public static string GetErrorMessageForInstrumentError(string rawMessage)
        {
            // A null message gives null back, so callers can pass an absent error straight
            // through.
            if(rawMessage == null){ return null; }
            // The raw message itself is the resource key. A key with an entry returns that text
            // trimmed, so an entry of "  text  " yields "text". A key with a missing or empty
            // entry returns the raw message unchanged.
            var errorMessage = InstrumentErrors.ResourceManager.GetString(rawMessage);
            return string.IsNullOrEmpty(errorMessage) ? rawMessage : errorMessage.Trim();
        }
        
        public static bool HasErrorMessageForInstrumentError(string errorCode)
        {
            // True only for a non-null key whose resource entry exists and is non-empty. This
            // matches exactly the cases where GetErrorMessageForInstrumentError returns translated
            // text instead of its input.
            if(errorCode == null){return false;}
            var errorMessage = InstrumentErrors.ResourceManager.GetString(errorCode);
            return !string.IsNullOrEmpty(errorMessage);
        }

        /// <summary>
        /// The XYZLAB values of the current CalibrationPlaque White Tile, based on SpectralWhiteQuaTileTile.txt. 
        /// Can be overriden by calling DeployCalibrationWhiteTile.
        /// </summary>
        public XYZLAB GetCalibrationPlaqueXYZLAB() { return CurrentDriver.GetCalibrationPlaqueXYZLAB(); }

        /// <summary>
        /// The tolerance for the instrument to match the GetCalibrationPlaqueXYZLAB Values.
        /// </summary>
        /// <returns></returns>
        public double GetCalibrationPlaqueTolerance()
        {
            // The tolerance is chosen from the spot instrument type, never the portable type. Any
            // type without a case here, including None, Virtual and VirtualSP, falls to 0.2.
            switch (CurrentInstrumentType)
            {
                case InstrumentType.CF57:
                    return 0.2;
                case InstrumentType.CFS57:
                    return 0.2;
                case InstrumentType.Ci5x:
                    return 0.1;
                case InstrumentType.RM400:
                    return 0.2;
                case InstrumentType.RM425:
                    return 0.2;
                case InstrumentType.RM4x:
                    return 0.2;
                case InstrumentType.RM61:
                    return 0.2;
                case InstrumentType.VS205:
                    return 0.08;
                case InstrumentType.EyeOne:
                    return 0.2;
                case InstrumentType.MR552:
                    return 0.2;
                case InstrumentType.SP6x:
                    return 0.1;
                case InstrumentType.SP52:
                    return 0.1;
                case InstrumentType.VS3100:
                    return 0.08;
                case InstrumentType.Ci4x00:
                    // The model number decides the value: a model containing "4200" gets 0.1, and
                    // every other Ci4x00 model gets 0.2.
                    var partNumber = CurrentDriver.GetModelNumber();
                    if (partNumber.Contains("4200"))
                    {
                        return 0.1; //ci4200
                    }
                    else
                    {
                        return 0.2; //ci4160/ci4220/ci4260
                    }
                case InstrumentType.Ci6x:
                    var model = CurrentDriver.GetModelNumber();
                    // "64" is tested before "62", so a model string containing both would get
                    // 0.08. For example, "ci620" has no "64" but has "62", giving 0.1, while
                    // "ci607" has neither and gives 0.2.
                    if (model.Contains("64"))
                    {
                        return 0.08; //ci640,ci640bt
                    }
                    else if (model.Contains("62"))
                    {
                        return 0.1; //ci620,ci620bt                        
                    }
                    else
                    {
                        return 0.2; //ci667,ci668,ci607
                    }
                    
                case InstrumentType.MimeNex:
                    // An MimeNex model containing "964" gets 0.1; any other, such as a 962, gets
                    // 0.2.
                    var xr_96_model = CurrentDriver.GetModelNumber();
                    // The model string is matched by substring, so any model number containing
                    // "964" anywhere gets the tighter 0.1.
                    if (xr_96_model.Contains("964"))
                    {
                        return 0.1;
                    }
                    else
                    {
                        return 0.2;
                    }
                default:
                    return 0.2;
            }
        }

        /// <summary>
        /// In this enum form VirtualSP is not listed and returns false, while the string form below
        /// returns true for "virtualsp".
        /// </summary>
        public static bool IsInstrumentSphere(InstrumentType instrumentType)
        {
            switch (instrumentType)
            {
                case InstrumentType.CFS57:
                case InstrumentType.RM61:
                case InstrumentType.Ci5x:
                case InstrumentType.Ci4x00:
                case InstrumentType.Ci6x:
                case InstrumentType.SP6x:
                case InstrumentType.SP52:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Each call builds a new list, so a caller can modify the result without affecting later
        /// calls. None yields an empty list, and any type without a case, such as RM4x, throws
        /// ApplicationException.
        /// </summary>
        public static IEnumerable<EGeometry> GetSupportedGeometriesForDevice(InstrumentType instrumentType)
        {
            switch (instrumentType)
            {
                case InstrumentType.CF57:
                case InstrumentType.RM400:
                case InstrumentType.RM425:
                case InstrumentType.VS205:
                case InstrumentType.MR552:
                case InstrumentType.VS3100:
                    return new List<EGeometry> { EGeometry.Geometry045 };

                case InstrumentType.CFS57:
                case InstrumentType.RM61:
                case InstrumentType.SP6x:
                    // These three types report four sphere geometries, in this order.
                    return new List<EGeometry>
                    {
                        EGeometry.GeometrySphereColorgen,
                        EGeometry.GeometrySphereColorgenExcluded,
                        EGeometry.GeometrySphereIncluded,
                        EGeometry.GeometrySphereExcluded
                    };

                case InstrumentType.Ci5x:
                case InstrumentType.SP52:
                    return new List<EGeometry> {EGeometry.GeometrySphereIncluded};

                case InstrumentType.Ci4x00:
                    return new List<EGeometry> { EGeometry.GeometrySphereIncluded, EGeometry.GeometrySphereExcluded };

                case InstrumentType.Ci6x:
                    return new List<EGeometry> { EGeometry.GeometrySphereIncluded, EGeometry.GeometrySphereExcluded };

                case InstrumentType.None:
                    return new List<EGeometry>();

                case InstrumentType.Virtual:
                    return new List<EGeometry> { EGeometry.Geometry045 };

                case InstrumentType.VirtualSP:
                    return new List<EGeometry> { EGeometry.GeometrySphereIncluded };

                case InstrumentType.EyeOne:
                    return new List<EGeometry> { EGeometry.Geometry045 };

                case InstrumentType.MimeNex:
                    return new List<EGeometry> { EGeometry.Geometry045 };

                default:
                    throw new ApplicationException(string.Format("This device [{0}] is not supported", instrumentType));
            }
        }

        public static IEnumerable<EGeometry> GetSupportedGeometriesForDevice(string instrumentType)
        {
            // The name is parsed first, so an unknown name throws from GetInstrumentType before
            // any geometry lookup is made.
            return GetSupportedGeometriesForDevice(GetInstrumentType(instrumentType));
        }
        
        public static InstrumentType GetInstrumentType(string device)
        {
            // ToLower makes the match case-insensitive, so "VirtualSP" becomes "virtualsp" and
            // maps to InstrumentType.VirtualSP. A null device throws NullReferenceException at
            // this call.
            switch (device.ToLower())
            {
                case "cf57":
                    return InstrumentType.CF57;
                case "cfs57":
                    return InstrumentType.CFS57;
                case "ci4x00":
                    return InstrumentType.Ci4x00;
                case "ci6x":
                    return InstrumentType.Ci6x;
                case "ci5x":
                    return InstrumentType.Ci5x;
                case "rm400":
                    return InstrumentType.RM400;
                case "rm425":
                    return InstrumentType.RM425;
                case "none":
                    return InstrumentType.None;
                case "rm61":
                    return InstrumentType.RM61;
                case "mr552":
                    return InstrumentType.MR552;
                case "sp52":
                    return InstrumentType.SP52;
                case "sp6x":
                    return InstrumentType.SP6x;
                case "vs205":
                    return InstrumentType.VS205;
                case "vs3100":
                    return InstrumentType.VS3100;
                case "virtual":
                    return InstrumentType.Virtual;
                case "virtualsp":
                    return InstrumentType.VirtualSP;
                case "eyeone":
                    return InstrumentType.EyeOne;
				// The MimeNex family is identified by the literal "962/964", not by an "mimenex" key.
				case "962/964":
                    return InstrumentType.MimeNex;

            // Any other string throws, including "rm4x" and "mimenex", even though those types
            // exist in the enum or the drivers.
            default:
                    throw new ApplicationException(string.Format("The device [{0}] is not a known device", device));
            }
        }

        public static bool IsInstrumentSphere(string instrumentType)
        {
            // The name is lowercased again for each comparison. The result is true for seven
            // sphere device names plus "virtualsp". Unknown names return false here rather than
            // throwing as GetInstrumentType does, and a null name throws NullReferenceException.
            return instrumentType.ToLower().Equals("cfs57") ||
                   instrumentType.ToLower().Equals("rm61") ||
                   instrumentType.ToLower().Equals("ci5x") || 
                   instrumentType.ToLower().Equals("ci4x00") ||
                   instrumentType.ToLower().Equals("ci6x") ||
                   instrumentType.ToLower().Equals("sp6x") ||
                   instrumentType.ToLower().Equals("sp52") ||
                   instrumentType.ToLower().Equals("virtualsp");
        }

        /// <summary>
        /// This command performs a query based on the current connection and returns back all devices that are 
        /// supported for that session.  
        /// </summary>
        /// <returns></returns>
        public virtual List<InstrumentType> GetSupportedSpotDevices()
        {
            // Asks each hardware driver for its spot devices in a fixed order. Duplicates reported
            // by different hardware drivers are kept as reported.
            var returning = new List<InstrumentType>();

            returning.Clear();

            returning.AddRange(_ci5XDriver.GetSupportedSpotDevices());
            returning.AddRange(_ci6XDriver.GetSupportedSpotDevices());
            returning.AddRange(_eyeOneProDriver.GetSupportedSpotDevices());
            returning.AddRange(_vs205Driver.GetSupportedSpotDevices());
            returning.AddRange(_ci4X00Driver.GetSupportedSpotDevices());
            returning.AddRange(_mr552Driver.GetSupportedSpotDevices());
            returning.AddRange(_sp52Driver.GetSupportedSpotDevices());
            returning.AddRange(_sp6XDriver.GetSupportedSpotDevices());
            returning.AddRange(_rm400Driver.GetSupportedSpotDevices());
            returning.AddRange(_rm425Driver.GetSupportedSpotDevices());
            returning.AddRange(_rm61Driver.GetSupportedSpotDevices());
            returning.AddRange(_cf57Driver.GetSupportedSpotDevices());
            returning.AddRange(_cfs57Driver.GetSupportedSpotDevices());
            returning.AddRange(_vs3100Driver.GetSupportedSpotDevices());
            returning.AddRange(_96xDriver.GetSupportedSpotDevices());

            // Where is lazy, so each web-service type is checked against the list as it stands
            // when reached, after earlier web entries have already been added. A type the web
            // driver reports twice is therefore added only once. For example, local [Ci6x] and web
            // [Ci6x, RM400, RM400] add only RM400, and only once.
            var serviceSpViewDevices = _webServiceDriver.GetSupportedSpotDevices().Where(instrumentType => !returning.Contains(instrumentType));
            foreach (var dev in serviceSpViewDevices)
            {
                returning.Add(dev);
            }

            // The virtual drivers are appended without the duplicate check, and only when a
            // virtual instrument exists for that driver's geometry.
            if (_virtualInstrumentUtility.IsVirtualInstrumentAvailable(EGeometry.Geometry045))
            {
                returning.AddRange(_virtualDriver.GetSupportedSpotDevices());
            }

            if (_virtualInstrumentUtility.IsVirtualInstrumentAvailable(EGeometry.GeometrySphereIncluded))
            {
                returning.AddRange(_virtualSPDriver.GetSupportedSpotDevices());
            }

            // The final order comes from InstrumentTypeComparer, not from the order of the calls
            // above.
            returning.Sort(new InstrumentTypeComparer());

            return returning;
        }

        public List<InstrumentType> GetSupportedPortableDevices()
        {
            // Built with the same merge as the spot list, except that the CF57, CFS57, RM400,
            // RM425, RM61 and VS3100 drivers are not asked.
            var returning = new List<InstrumentType>();

            returning.AddRange(_ci5XDriver.GetSupportedPortableDevices());

            returning.AddRange(_ci6XDriver.GetSupportedSpotDevices());

            returning.AddRange(_eyeOneProDriver.GetSupportedPortableDevices());

            returning.AddRange(_vs205Driver.GetSupportedPortableDevices());

            returning.AddRange(_ci4X00Driver.GetSupportedPortableDevices());

            returning.AddRange(_mr552Driver.GetSupportedPortableDevices());

            returning.AddRange(_sp52Driver.GetSupportedPortableDevices());

            returning.AddRange(_sp6XDriver.GetSupportedPortableDevices());

            returning.AddRange(_96xDriver.GetSupportedPortableDevices());

            var serviceSpViewDevices = _webServiceDriver.GetSupportedPortableDevices().Where(instrumentType => !returning.Contains(instrumentType));
            foreach (var dev in serviceSpViewDevices)
            {
                returning.Add(dev);
            }

            if (_virtualInstrumentUtility.IsVirtualInstrumentAvailable(EGeometry.Geometry045))
            {
                returning.AddRange(_virtualDriver.GetSupportedPortableDevices());
            }

            if (_virtualInstrumentUtility.IsVirtualInstrumentAvailable(EGeometry.GeometrySphereIncluded))
            {
                returning.AddRange(_virtualSPDriver.GetSupportedPortableDevices());
            }

            returning.Sort(new InstrumentTypeComparer());

            return returning;
        }

        /// <summary>
        /// Determines if the instrument manager has currently made a connection to a device.
        /// </summary>
        public virtual bool IsConnectionCreated()
        {
            // Answers for whichever driver the current spot type selects. With None this asks the
            // no-instrument driver.
            return CurrentDriver.IsConnectionCreated();
        }

        /// <summary>
        /// Determines if the instrument manager is currently connected to a portable device.
        /// </summary>
        public virtual bool IsPortableConnectionCreated()
        {
            return CurrentPortableDriver.IsConnectionCreated();
        }

        /// <summary>
        /// The type is set first so that CurrentPortableDriver resolves to the new driver before
        /// the connection is created. On failure the type goes back to None, the error is logged,
        /// and the original exception is rethrown with its stack intact.
        /// </summary>
        public void CreatePortableDeviceConnection(InstrumentType instrumentType)
        {
            try
            {
                SetPortableInstrumentType(instrumentType);
                CurrentPortableDriver.CreateAutoConnection(instrumentType);
            }
            catch (Exception ex)
            {
                SetPortableInstrumentType(InstrumentType.None);
                Log.Error(string.Format("Error Creating Connection to portable device {0}", instrumentType), ex);
                throw;
            }
        }

        /// <summary>
        /// Follows the same set-then-reset-on-failure pattern but rebuilds from the last known
        /// connection. ConnectToPortableDevice depends on it throwing, with the type reset to None,
        /// when this fails.
        /// </summary>
        public virtual void RecreatePortableDeviceConnection(InstrumentType instrumentType)
        {
            try
            {
                SetPortableInstrumentType(instrumentType);
                CurrentPortableDriver.CreateLastKnownConnectionFor(instrumentType);
            }
            catch (Exception ex)
            {
                SetPortableInstrumentType(InstrumentType.None);
                Log.Error(string.Format("Error recreating connection to device {0}", instrumentType), ex);
                throw;
            }
        }

        /// <summary>
        /// Spot counterpart of the portable connection methods. Because the type change goes
        /// through SetSpotMeasurementInstrumentType, event subscriptions move to the new driver
        /// before connecting, and they move to the no-instrument driver if the connection fails.
        /// </summary>
        public virtual void GetSpotDeviceAutoConnection(InstrumentType instrumentDesc)
        {
            try
            {
                SetSpotMeasurementInstrumentType(instrumentDesc);
                CurrentDriver.CreateAutoConnection(CurrentInstrumentType);
            }
            catch (Exception ex)
            {
                SetSpotMeasurementInstrumentType(InstrumentType.None);
                Log.Error(string.Format("Error Creating Auto Connection to device {0}", instrumentDesc), ex);
                throw;
            }
        }

        /// <summary>
        /// Uses the same pattern as GetSpotDeviceAutoConnection but connects from the last known
        /// connection instead of auto-detection.
        /// </summary>
        public virtual void RecreateInstrumentConnection(InstrumentType instrumentDescription)
        {
            try
            {
                SetSpotMeasurementInstrumentType(instrumentDescription);
                CurrentDriver.CreateLastKnownConnectionFor(CurrentInstrumentType);
            }
            catch (Exception ex)
            {
                SetSpotMeasurementInstrumentType(InstrumentType.None);
                Log.Error(string.Format("Error recreating connection to device {0}", instrumentDescription), ex);
                throw;
            }
        }

        /// <summary>
        /// This command will check to see if there is currently only one supported device. If the instrument 
        /// manager is not currently connected to a supported device it will return false.
        /// </summary>
        public virtual bool VerifyConnectionCreated()
        {
            // Returns exactly what IsConnectionCreated returns.
            return CurrentDriver.IsConnectionCreated();
        }

        /// <summary>
        /// Used to determine if a call to retrieve instrument or perform measurements can be made
        /// </summary>
        /// <returns></returns>
        public virtual bool IsConnected()
        {
            // && short-circuits, so IsConnected is never queried on a driver that has no
            // connection created.
            return(CurrentDriver.IsConnectionCreated() && CurrentDriver.IsConnected());
        }

        /// <summary>
        /// This command performs a shutdown operation. It removes whatever instrument has
        /// been connected and restores the Instrument Manager's state as if it had just been
        /// constructed
        /// </summary>
        public void DestroyConnection()
        {
            // Only the driver's DestroyConnection runs. CurrentInstrumentType and the attached
            // listeners are left as they are, so later calls still reach the same driver.
            CurrentDriver.DestroyConnection();
        }

        /// <summary>
        /// This command walks through the supported instruments and logs the odometer for any which
        /// support odometers
        /// </summary>
        public virtual void LogOdometers()
        {
            // Odometers are read only from drivers that support them. The closing
            // DisconnectInstrumentInformation runs only in this branch.
            if (CurrentDriver.IsOdometerSupported())
            {
                var instrumentOdometers = CurrentDriver.GetOdometers();
                var model = CurrentDriver.GetModelNumber();
                var serial = CurrentDriver.GetSerialNumber();

                EventHelper.LogInstrumentOdometerEvent(model, serial, instrumentOdometers);
                CurrentDriver.DisconnectInstrumentInformation();
            }
        }

        /// <summary>
        /// This command allows the caller to invoke the run diagnostics method
        /// on the currently supported device. 
        /// </summary>
        public virtual List<IDiagnosticResult> RunDiagnostics()
        {
            // The results are returned unchanged after logging. The logging step opens and closes
            // an instrument-information session around its reads.
            var results = CurrentDriver.RunDiagnostics();
            LogDiagnosticsResults(results);
            return results;
        }

        private void LogDiagnosticsResults(List<IDiagnosticResult> diags)
        {
            // Opening the information session also logs a connect event when it succeeds, and the
            // matching disconnect at the end logs a disconnect event.
            EnableInstrumentConnectionInformation();
            if (CurrentDriver.IsConnected())
            {
                var serialNumber = CurrentDriver.GetSerialNumber();
                var modelNumber = CurrentDriver.GetModelNumber();

                // Requires at least four diagnostic results, with entry 1 holding at least one
                // extended value and entry 3 holding at least two. A shorter list makes this index
                // throw ArgumentOutOfRangeException.
                var baselineValueResult = diags[1];
                var baselineValue = baselineValueResult.ResultDto.extendedData[0];
                
                var xyzResult = diags[3];
                // The first two values are joined with a comma, so extended values "0.31" and
                // "0.33" become "0.31,0.33".
                var xyz = xyzResult.ResultDto.extendedData[0] + "," + xyzResult.ResultDto.extendedData[1];

                // The baseline string is converted with StringUtils.ToInt before logging, while
                // the xyz pair is logged as text.
                EventHelper.LogInstrumentDiagnosticsEvent(modelNumber, serialNumber, StringUtils.ToInt(baselineValue), xyz);
            }
            // Runs whether or not the device connected, so the information session is always
            // closed. A disconnect event is logged only if the device was connected.
            DisableInstrumentConnectionInformation();
        }

        /// <summary>
        /// This command allows the caller to verify if run diagnostics is supported. Examples
        /// where it would not be supported are if the instrument does not have a shutter.
        /// </summary>
        public virtual bool IsDiagnosticsSupportedForConnectedInstrument()
        {
            return CurrentDriver.IsDiagnosticsSupported();
        }

        /// <summary>
        /// This command allows the caller to initiate a spot calibration for the currently connected device. The 
        /// success or failure of the transaction will be reported via a separate event callback.
        /// </summary>
        public virtual void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            // Returns as soon as the work is handed to the helper. The lambda reads CurrentDriver
            // when it runs, not when it is queued, so a type change in between sends the
            // calibration to the newly selected driver. The outcome arrives through
            // CalibrateSuccess, CalibrateFail or CalibrateError.
            _delegateHelper.BeginInvoke(() => CurrentDriver.PerformSpotCalibration(calibrationType));
        }

        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            return CurrentDriver.IsCalibrationSupported(calibrationType);
        }

        /// <summary>
        /// This command allows the caller to query the device to see if calibration is required.
        /// </summary>
        /// <returns></returns>
        public virtual bool IsCalibrationRequired()
        {
            return CurrentDriver.IsCalibrationRequired();
        }

        public virtual bool IsCalibrationRequiredNoConnect()
        {
            // Delegates to the driver's already-connected check rather than to
            // IsCalibrationRequired.
            return CurrentDriver.IsCalibrationRequiredAlreadyConnected();
        }

        /// <summary>
        /// This command allows the caller to check to see if an error happened while trying to talk to the
        /// device.  The error code is the optical device error code and not a SpectraScan error code. 
        /// This method if capturing the value of the error code.  It's up to the caller to map it to a 
        /// device error.
        /// </summary>
        /// <returns></returns>
        public System.Exception GetLastInstrumentErrorCode()
        {
            // Returns the exception object the driver keeps, not a numeric code.
            return CurrentDriver.LastInstrumentError;
        }

        /// <summary>
        /// Determines the activation type of the currently connected device
        /// </summary>
        /// <returns></returns>
        public virtual EInstrumentActivationType GetCalibrationActivationType()
        {
            return CurrentDriver.GetCalibrationActivationType();
        }

        /// <summary>
        /// Determines the activation type of the currently connected device
        /// </summary>
        /// <returns></returns>
        public virtual EInstrumentActivationType GetMeasurementActivationType()
        {
            // Reports Direct when no connection has been created, so callers get a value without
            // needing a connection first.
            return IsConnectionCreated() ? CurrentDriver.GetMeasurementActivationType() : EInstrumentActivationType.Direct;
        }

        public string GetInstrumentInformationSerialNumber()
        {
            return CurrentDriver.GetSerialNumber();
        }

        public string GetInstrumentFirmwareVersion()
        {
            return CurrentDriver.GetFirmwareVersion();
        }

        public string GetInstrumentPartNumber()
        {
            return CurrentDriver.GetModelNumber();
        }

        public string GetPortableInstrumentInformationSerialNumber()
        {
            return CurrentPortableDriver.GetSerialNumber();
        }

        public string GetPortableInstrumentFirmwareVersion()
        {
            return CurrentPortableDriver.GetFirmwareVersion();
        }

        public string GetPortableInstrumentPartNumber()
        {
            return CurrentPortableDriver.GetModelNumber();
        }

        public bool IsVerifyInstrumentCalibration()
        {
            return CurrentDriver.IsVerifyInstrumentCalibrationSupported();
        }

        /// <summary>
        /// This command kicks off the Verify Calibration for supported devices
        /// </summary>
        public void PerformVerifyCalibration()
        {
            CurrentDriver.VerifyCalibration();
        }

        /// <summary>
        /// This command enables a spot measurement
        /// </summary>
        public virtual void ConnectForSpotMeasurement()
        {
			Log.Info("ConnectForSpotMeasurement: Connecting");
            // The connect event is logged through EventHelper only when the driver reports that it
            // is connected after this call.
            CurrentDriver.ConnectForMeasurement();
			Log.Info("ConnectForSpotMeasurement: Connecting");

            if (CurrentDriver.IsConnected())
            {
                EventHelper.LogInstrumentConnectEvent(
                    CurrentDriver.GetModelNumber(),
                    CurrentDriver.GetSerialNumber());
            }
        }

        /// <summary>
        /// This command disables a spot measurement
        /// </summary>
        public virtual void DisconnectSpotMeasurement()
        {
            // Only the driver's measurement session is closed. Unlike
            // DisableInstrumentConnectionInformation, no disconnect event is logged here.
            CurrentDriver.DisconnectMeasurement();
            Log.Info("DisconnectSpotMeasurement: Disconnected");
        }

        /// <summary>
        /// Cancels an instrument spot measurement.
        /// </summary>
        public virtual void CancelSpotMeasurement()
        {
            CurrentDriver.CancelCurrentMeasurement();
        }

        /// <summary>
        /// This command kicks off a spot measurement
        /// </summary>
        public virtual void PerformSpotMeasurement()
        {
            // Deferred through the helper, with CurrentDriver read when the work runs. The result
            // comes back through MeasurementCompleted, MeasurementError or MeasurementCancelled,
            // forwarded by the handlers below.
            _delegateHelper.BeginInvoke(() => CurrentDriver.PerformMeasurement());
        }

        /// <summary>
        /// This command kicks off a spot measurement
        /// </summary>
        public virtual void PerformSpotMeasurementWithTextureVerify()
        {
            // Uses the same deferred path, but asks the driver for its texture-verified
            // measurement. IsConditionalAveragingSupported reports whether the driver supports it.
            _delegateHelper.BeginInvoke(() => CurrentDriver.PerformMeasurementWithTextureVerify());
        }

        /// <summary>
        /// Polls for the currently pending spot measurement.
        /// </summary>
        public void PollForSpotMeasurement()
        {
            // Polling is queued through the helper as well, so it returns before the driver
            // responds.
            _delegateHelper.BeginInvoke(() => CurrentDriver.PollForMeasurement());
        }

        /// <summary>
        /// This command enables a spot calibration on the device. 
        /// </summary>
        public virtual void EnableSpotCalibrationNoPerform()
        {
            // Opens a calibration session without starting a calibration. DisableSpotCalibration
            // closes it.
            CurrentDriver.ConnectForCalibration();
        }

        /// <summary>
        /// This command disables a spot measurement on the device
        /// </summary>
        public virtual void DisableSpotCalibration()
        {
            CurrentDriver.DisconnectCalibration();
        }

        public void SetCalibrationInProgress(bool inProgress)
        {
            // This is a plain flag, so nothing prevents two callers from setting it to conflicting
            // values.
            _isCalibrationInProgress = inProgress;
        }

        public virtual bool IsCalibrationInProgress()
        {
            return _isCalibrationInProgress;
        }

        /// <summary>
        /// This command aborts any currently pending calibration
        /// </summary>
        public void AbortSpotCalibration()
        {
            // Cancels on the current spot driver. How the cancellation is reported depends on the
            // events that driver raises.
            CurrentDriver.CancelCurrentCalibration();
        }

        /// <summary>
        /// This command instructs the device to gather all of the firmware and serial
        /// number information about the current device.
        /// </summary>
        public virtual void EnableInstrumentConnectionInformation()
        {
            // The connect event is logged only when the information session actually connected.
            // DisableInstrumentConnectionInformation is the matching call.
            CurrentDriver.ConnectForInstrumentInformation();

            if (CurrentDriver.IsConnected())
            {
                EventHelper.LogInstrumentConnectEvent(
                    CurrentDriver.GetModelNumber(),
                    CurrentDriver.GetSerialNumber());
            }
        }

        /// <summary>
        /// This command instructs the device to stop collecting the firmware and serial information
        /// about a device
        /// </summary>
        public virtual void DisableInstrumentConnectionInformation()
        {
            // Model and serial are read for the disconnect event before disconnecting. The
            // disconnect itself runs whether or not the device was connected.
            if (CurrentDriver.IsConnected())
            {
                EventHelper.LogInstrumentDisconnectEvent(
                    CurrentDriver.GetModelNumber(),
                    CurrentDriver.GetSerialNumber());
            }

            CurrentDriver.DisconnectInstrumentInformation();
        }

        /// <summary>
        /// This command provides the current calibration plaque values that should
        /// be uploaded to the current device
        /// </summary>
        /// <returns></returns>
        public double[] GetCalPlaqueValues()
        {
            // Returns the values the spot driver provides for upload. GetPortableCalPlaqueValues
            // asks the portable driver instead.
            return CurrentDriver.GetCalibrationPlaqueValues();
        }

        public double[] GetPortableCalPlaqueValues()
        {
            return CurrentPortableDriver.GetCalibrationPlaqueValues();
        }

        /// <summary>
        /// This command instructs the device to gather all of the firmware and serial
        /// number information about the current device.
        /// </summary>
        public void EnablePortableInstrumentConnectionInformation()
        {
            // Portable counterpart of EnableInstrumentConnectionInformation, acting on the driver
            // selected by CurrentPortableInstrumentType.
            CurrentPortableDriver.ConnectForInstrumentInformation();

            if (CurrentPortableDriver.IsConnected())
            {
                EventHelper.LogInstrumentConnectEvent(
                    CurrentPortableDriver.GetModelNumber(),
                    CurrentPortableDriver.GetSerialNumber());
            }
        }

        /// <summary>
        /// This command instructs the device to stop collecting the firmware and serial information
        /// about a device
        /// </summary>
        public void DisablePortableInstrumentConnectionInformation()
        {
            // Portable counterpart of DisableInstrumentConnectionInformation: it logs before
            // disconnecting, and the disconnect runs unconditionally.
            if (CurrentPortableDriver.IsConnected())
            {
                EventHelper.LogInstrumentDisconnectEvent(
                    CurrentPortableDriver.GetModelNumber(),
                    CurrentPortableDriver.GetSerialNumber());
            }

            CurrentPortableDriver.DisconnectInstrumentInformation();
        }

        /// <summary>
        /// Determines the cal wavelengths required for a cal get which may be 63,41 or 21 for a 
        /// 6 position (buck), 4 position (ouija) or 2 position (dime store) calibration plaque 
        /// respectively
        /// </summary>
        public string[] GetCalWavelengths()
        {
            // Whatever wavelength strings the spot driver reports are returned unchanged.
            return CurrentDriver.GetCalibrationWavelengths();
        }

        public string[] GetPortableCalWavelengths()
        {
            return CurrentPortableDriver.GetCalibrationWavelengths();
        }

        public virtual bool IsChangeSpotSizeSupported()
        {
            return CurrentDriver.IsChangeSpotSizeSupported();
        }

        public virtual void SetSmallSpotSize()
        {
            // No support check is made here. IsChangeSpotSizeSupported is the separate query for
            // that.
            CurrentDriver.SetSmallSpotSize();
        }

        public virtual void SetLargeSpotSize()
        {
            CurrentDriver.SetLargeSpotSize();
        }

        public virtual ESpotSize GetCurrentSpotSize()
        {
            return CurrentDriver.GetCurrentSpotSize();
        }

        public virtual bool IsInstrumentPositionNormal()
        {
            // Delegates to the spot driver's own position check.
            return CurrentDriver.IsInstrumentInNormalPosition();
        }

        #region IInstrumentManager Additions

        private IWombatPortableDriver CurrentPortableDriver
        {
            get
            {
                // Only seven types have their own portable driver. Any other type, including CF57
                // and RM61, uses the no-instrument portable driver, so portable calls made with
                // such a type reach that driver instead of a null field.
                switch (CurrentPortableInstrumentType)
                {
                    case InstrumentType.Virtual:
                        return _virtualDriver.GetPortableDriver();
                    case InstrumentType.VirtualSP:
                        return _virtualSPDriver.GetPortableDriver();
                    case InstrumentType.Ci6x:
                        return _ci6XDriver.GetPortableDriver();
                    case InstrumentType.MR552:
                        return _mr552Driver.GetPortableDriver();
                    case InstrumentType.SP52:
                        return _sp52Driver.GetPortableDriver();
                    case InstrumentType.SP6x:
                        return _sp6XDriver.GetPortableDriver();
                    case InstrumentType.MimeNex:
                        return _96xDriver.GetPortableDriver();
                    case InstrumentType.None:
                    default:
                        return _noInstrumentDriver.GetPortableDriver();
                }
            }
        }

        private IWombatDriver CurrentDriver
        {
            get
            {
                // Evaluated on every access, so each member re-reads CurrentInstrumentType. The
                // web service driver is never returned from here.
                switch (CurrentInstrumentType)
                {
                    case InstrumentType.CF57:
                        return _cf57Driver.GetSpotMeasurementDriver();
                    case InstrumentType.CFS57:
                        return _cfs57Driver.GetSpotMeasurementDriver();
                    case InstrumentType.RM400:
                        return _rm400Driver.GetSpotMeasurementDriver();
                    case InstrumentType.RM425:
                        return _rm425Driver.GetSpotMeasurementDriver();
                    case InstrumentType.RM61:
                        return _rm61Driver.GetSpotMeasurementDriver();
                    case InstrumentType.VS205:
                        return _vs205Driver.GetSpotMeasurementDriver();
                    case InstrumentType.VS3100:
                        return _vs3100Driver.GetSpotMeasurementDriver();
                    case InstrumentType.Ci4x00:
                        return _ci4X00Driver.GetSpotMeasurementDriver();
                    case InstrumentType.Ci6x:
                        return _ci6XDriver.GetSpotMeasurementDriver();
                    case InstrumentType.Ci5x:
                        return _ci5XDriver.GetSpotMeasurementDriver();
                    case InstrumentType.MR552:
                        return _mr552Driver.GetSpotMeasurementDriver();
                    case InstrumentType.SP52:
                        return _sp52Driver.GetSpotMeasurementDriver();
                    case InstrumentType.SP6x:
                        return _sp6XDriver.GetSpotMeasurementDriver();
                    case InstrumentType.None:
                        return _noInstrumentDriver.GetSpotMeasurementDriver();
                    case InstrumentType.Virtual:
                        return _virtualDriver.GetSpotMeasurementDriver();
                    case InstrumentType.VirtualSP:
                        return _virtualSPDriver.GetSpotMeasurementDriver();
                    case InstrumentType.EyeOne:
                        return _eyeOneProDriver.GetSpotMeasurementDriver();
                    case InstrumentType.MimeNex:
                        return _96xDriver.GetSpotMeasurementDriver();
                    default:
                        return _noInstrumentDriver.GetSpotMeasurementDriver();
                }
            }
        }

        public ISpecialDeviceServices GetLivePreviewDriver(InstrumentType instrumentType)
        {
            // Always returns the VS3100 driver regardless of instrumentType. The as cast yields
            // null if that driver does not implement ISpecialDeviceServices.
            return _vs3100Driver as ISpecialDeviceServices;
        }

        /// <summary>
        /// Sets the local instrument type variable as well as detaching the current listener 
        /// and attaching the listener for new instrument type.
        /// </summary>
        /// <param name="instrumentType">The instrument type.</param>
        private void SetSpotMeasurementInstrumentType(InstrumentType instrumentType)
        {
            // Order matters. The handlers are detached while CurrentDriver still resolves to the
            // old driver, then the type changes, then they are attached to the new driver.
            // Switching the type first would detach from the new driver and leave the old one
            // still forwarding events.
            DetachCalibrationListeners();
            DetachMeasurementListeners();
            CurrentInstrumentType = instrumentType;
            AttachCalibrationListeners();
            AttachMeasurementListeners();
        }

        /// <summary>
        /// Sets the local instrument type variable of the portable instrument.
        /// </summary>
        /// <param name="instrumentType">The instrument type.</param>
        private void SetPortableInstrumentType(InstrumentType instrumentType)
        {
            // No listener changes are made here, because the manager never subscribes to portable
            // driver events.
            CurrentPortableInstrumentType = instrumentType;
        }

        /// <summary>
        /// Detach all calibration event listeners.
        /// </summary>
        private void DetachCalibrationListeners()
        {
            // Removing a handler that is not attached is a no-op, so detaching twice, or before
            // any attach, does no harm.
            CurrentDriver.CalibrateSuccess -= OnCurrentDriverOnCalibrateSuccess;
            CurrentDriver.CalibrateFail -= OnCurrentDriverOnCalibrateFail;
            CurrentDriver.CalibrateException -= OnCurrentDriverOnCalibrateException;
            CurrentDriver.VerifyComplete -= OnCurrentDriverOnVerifyComplete;
        }

        /// <summary>
        /// Attach all calibration event listeners
        /// </summary>
        private void AttachCalibrationListeners()
        {
            CurrentDriver.CalibrateSuccess += OnCurrentDriverOnCalibrateSuccess;
            CurrentDriver.CalibrateFail += OnCurrentDriverOnCalibrateFail;
            CurrentDriver.CalibrateException += OnCurrentDriverOnCalibrateException;
            CurrentDriver.VerifyComplete += OnCurrentDriverOnVerifyComplete;
        }

        /// <summary>
        /// Attaches measurement event listeners.
        /// </summary>
        private void AttachMeasurementListeners()
        {
            // The same handler instances are added here and removed in DetachMeasurementListeners,
            // which is what lets -= find and remove them.
            CurrentDriver.MeasurementSuccess += CurrentDriverOnMeasurementSuccess;
            CurrentDriver.MeasurementError += CurrentDriverOnMeasurementError;
            CurrentDriver.MeasurementCancelled += CurrentDriverOnMeasurementCancelled;
        }

        /// <summary>
        /// Detaches measurement event listeners.
        /// </summary>
        private void DetachMeasurementListeners()
        {
            CurrentDriver.MeasurementSuccess -= CurrentDriverOnMeasurementSuccess;
            CurrentDriver.MeasurementError -= CurrentDriverOnMeasurementError;
            CurrentDriver.MeasurementCancelled -= CurrentDriverOnMeasurementCancelled;
        }

        /// <summary>
        /// Callback to handle when the driver has cancelled a measurement.
        /// </summary>
        private void CurrentDriverOnMeasurementCancelled()
        {
            // The field is checked before queueing, and the lambda reads it again when it runs.
            if (measurementCancelled != null)
            {
                _delegateHelper.BeginInvoke(() =>
                {
                    measurementCancelled.Invoke();
                });
            }
        }

        /// <summary>
        /// Callback to handle when driver has an error. Will invoke measurement error delegates
        /// and log to the console. Null pointer checks are required here since delegates are 
        /// invoked in other threads and thus disposed causing null pointer exceptions.
        /// </summary>
        /// <param name="exception"></param>
        private void CurrentDriverOnMeasurementError(Exception exception)
        {
            // Exceptions are forwarded as received. The manager does not log measurement errors
            // itself.
            if (measurementError != null)
            {
                _delegateHelper.BeginInvoke(() =>
                {
                    measurementError(exception);
                });
            }
        }

        /// <summary>
        /// Callback to handle when a measurement has completed successfully. Will invoke measurement
        /// complete delegates.
        /// </summary>
        /// <param name="measurement"></param>
        private void CurrentDriverOnMeasurementSuccess(IMeasurement measurement)
        {
            // The measurement is logged with the spot driver's model and serial before it is
            // forwarded, so logging happens even when no one is subscribed.
            LogMeasurement(measurement);

            if (measurementCompleted != null)
            {
                _delegateHelper.BeginInvoke(() =>
                {
                    measurementCompleted(measurement);
                });
            }
            
        }

        private void LogMeasurement(IMeasurement measurement)
        {
            //
            // generate all of the refl sets for this measurement
            //
            var reflSets = CreateReflSets(measurement);

            // Only VS3100 asks its live-preview service for the spectral set type. Every other
            // type logs Simple, and the value is written as the enum name string.
            var emissiveType = CurrentInstrumentType == InstrumentType.VS3100
                ? GetLivePreviewDriver(InstrumentType.VS3100).GetSpectralSetType()
                : EMeasurementType.Simple;

            EventHelper.LogInstrumentMeasurementEvent(
                CurrentDriver.GetModelNumber(),
                CurrentDriver.GetSerialNumber(),
                reflSets,
                measurement.SampleImage,
                emissiveType.ToString());
        }

        /// <summary>
        /// Builds one Reflectance per spectral curve, so a measurement with no curves produces an
        /// empty list.
        /// </summary>
        private static List<Reflectance> CreateReflSets(IMeasurement measurement)
        {
            var reflSets = new List<Reflectance>();
            //
            // generate all of the refl sets for this measurement
            //
            foreach (var spectralCurve in measurement.SpectralCurves)
            {
                // Select is lazy, but the List constructor below copies it at once into new
                // ReflectanceValue objects holding each wavelength and value.
                var reflVals = spectralCurve.Values.Select(val => new ReflectanceValue
                {
                    Wavelength = val.WaveLength,
                    Value = val.Value
                });

                var reflSet = new Reflectance
                {
                    ReflectanceValues = new List<ReflectanceValue>(reflVals),
                    Geometry = spectralCurve.SpectralType.ToEGeometry()
                };

                reflSets.Add(reflSet);
            }

            return reflSets;
        }

        private void LogPortableMeasurement(IMeasurement measurement)
        {
            //
            // generate all of the refl sets for this measurement
            //
            var reflSets = CreateReflSets(measurement);

            // Uses the portable driver's model and serial, and always logs the measurement type as
            // Simple.
            EventHelper.LogInstrumentMeasurementRetrievedEvent(
                CurrentPortableDriver.GetModelNumber(),
                CurrentPortableDriver.GetSerialNumber(),
                reflSets,
                measurement.SampleImage,
                EMeasurementType.Simple.ToString());
        }

        /// <summary>
        /// Delegate to invoke the verify complete event
        /// </summary>
        /// <param name="result"></param>
        private void OnCurrentDriverOnVerifyComplete(EVerifyCalResult result)
        {
            // Forwards the verify result through the helper, only if a handler is subscribed when
            // the driver raises it.
            if (VerifyComplete != null)
            {
                _delegateHelper.BeginInvoke(() =>
                {
                    VerifyComplete(result);
                });
            }
        }

        /// <summary>
        /// Delegate to invoke the calibrate exception event
        /// </summary>
        /// <param name="calibrationType"></param>
        /// <param name="error"></param>
        private void OnCurrentDriverOnCalibrateException(ECalibrationType calibrationType, System.Exception error)
        {
            // Opens a calibration session so model and serial can be read for the failure log,
            // then closes it before CalibrateError is forwarded through the helper.
            CurrentDriver.ConnectForCalibration();

            EventHelper.LogInstrumentCalibrationEvent(
                CurrentDriver.GetModelNumber(),
                CurrentDriver.GetSerialNumber(),
                false,
                calibrationType.ToString());

            CurrentDriver.DisconnectCalibration();

            if (CalibrateError != null) {
                _delegateHelper.BeginInvoke(() => CalibrateError(calibrationType, error));
            }
        }

        /// <summary>
        /// Delegate to invoke the calibrate failed events
        /// </summary>
        /// <param name="calibrationType"></param>
        private void OnCurrentDriverOnCalibrateFail(ECalibrationType calibrationType)
        {
            // Logs the failure without opening or closing a calibration session, reading model and
            // serial from the driver as it stands.
            EventHelper.LogInstrumentCalibrationEvent(
                CurrentDriver.GetModelNumber(),
                CurrentDriver.GetSerialNumber(),
                false,
                calibrationType.ToString());

            if (CalibrateFail != null)
            {
                _delegateHelper.BeginInvoke(() => CalibrateFail(calibrationType));
            }
        }

        /// <summary>
        /// Delegate to invoke the calibrate success event
        /// </summary>
        /// <param name="calibrationType"></param>
        private void OnCurrentDriverOnCalibrateSuccess(ECalibrationType calibrationType)
        {
            // Mirrors the exception handler, but the logged result is true. The session is opened
            // and closed before CalibrateSuccess is forwarded.
            CurrentDriver.ConnectForCalibration();

            EventHelper.LogInstrumentCalibrationEvent(
                CurrentDriver.GetModelNumber(),
                CurrentDriver.GetSerialNumber(),
                true,
                calibrationType.ToString());

            CurrentDriver.DisconnectCalibration();

            if (CalibrateSuccess != null)
            {
                _delegateHelper.BeginInvoke(() => CalibrateSuccess(calibrationType));    
            }
        }

        /// <summary>
        /// Enables the device lights, this method was added to support the needs 
        /// of the ColorFlow rendering station. As such, only those instruments
        /// required to support that functionality need implement this.
        /// </summary>
        public void EnableBackgroundLights()
        {
            // Passed straight to the spot driver, with no support check here.
            CurrentDriver.EnableBackgroundLights();
        }

        /// <summary>
        /// Disables the device lights, this method was added to support the needs 
        /// of the ColorFlow rendering station.  As such, only those instruments 
        /// required to support that functionality need implement this.
        /// </summary>
        public void DisableBackgroundLights()
        {
            CurrentDriver.DisableBackgroundLights();
        }

        /// <summary>
        /// Polls for the currently pending calibration.
        /// </summary>
        public void PollForCalibration(ECalibrationType calType)
        {
            // Queued through the helper, with CurrentDriver read when the poll runs. The result
            // arrives through the calibration events.
            _delegateHelper.BeginInvoke(() => CurrentDriver.PollForCalibration(calType));
        }

        /// <summary>
        /// Determines if the connection assigned to the instrument manager is capable of connecting at the time of the call.
        /// This call does not actually connect the instrument.
        /// </summary>
        /// <returns></returns>
        public bool CanConnect()
        {
            var result = false;
            // The early return avoids opening and closing an information session on an already
            // connected driver, which would otherwise disconnect it in the finally block.
            if(CurrentDriver.IsConnected()){ return true; }
            try
            {
                CurrentDriver.ConnectForInstrumentInformation();
                result = CurrentDriver.IsConnected();
            }
            finally
            {
                // Runs even when the connect throws. The exception still propagates, so CanConnect
                // throws rather than returning false when connecting fails.
                CurrentDriver.DisconnectInstrumentInformation();
            }
            return result;
        }

        public bool IsConditionalAveragingSupported()
        {
            // Conditional averaging support is reported as the driver's support for
            // texture-verified measurements.
            return CurrentDriver.IsPerformMeasurementWithTextureVerifySupported();
        }

        public bool IsAutoSheenSupported()
        {
            // Auto sheen is reported as supported when the driver supplies gloss with its
            // measurements.
            return CurrentDriver.IsGlossSuppliedWithMeasurement();
        }

        public bool IsPortableAutoSheenSupported()
        {
            return CurrentPortableDriver.IsGlossSuppliedWithMeasurement();
        }

        public bool IsLivePreviewSupported()
        {
            return CurrentDriver.IsLivePreviewSupported();
        }

        public bool IsDominantColorExtractionSupported()
        {
            return CurrentDriver.IsDominantColorExtractionSupported();
        }

        public bool IsButtonPressSupported()
        {
            // Decided from the type alone, without querying the driver.
            return CurrentInstrumentType == InstrumentType.VS3100;
        }

        public bool IsCalPlaqueSliderPresent()
        {
            return CurrentInstrumentType == InstrumentType.VS3100;
        }

        public ESliderPosition GetCalPlaqueSliderPosition()
        {
            // Non-VS3100 types get Other without touching the driver.
            if (!IsCalPlaqueSliderPresent()) { return ESliderPosition.Other; }

            // Requires the spot driver returned for VS3100 to be a VS3100Driver. Any other driver
            // object makes this cast throw InvalidCastException.
            var drv = (VS3100Driver)CurrentDriver;
            return drv.GetSliderPosition();
        }

        public bool IsDASTDiagnosticsSupported()
        {
            return CurrentDriver.IsDASTDiagnosticsSupported();
        }

        public bool IsTransformSupported()
        {
            // Any exception from the driver is logged together with the full exception text and
            // turned into false. The other transform queries follow the same rule, returning an
            // empty list, null or false.
            try
            {
                return CurrentDriver.IsTransformSupported();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("An error occurred attempting to determine if device supports transforms.{0}{1}", Environment.NewLine, ex));
                return false;
            }
        }

        public IEnumerable<string> GetSupportedTransformations()
        {
            try
            {
                return CurrentDriver.GetSupportedTransformations();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("An error occurred attempting to get available device transformations.{0}{1}", Environment.NewLine, ex));
                return new List<string>();
            }
        }

        public string GetActiveTransform()
        {
            try
            {
                return CurrentDriver.GetActiveTransform();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("An error occurred attempting to get the active transformation.{0}{1}", Environment.NewLine, ex));
                return null;
            }
        }

        public bool SetActiveTransform(string transformName)
        {
            try
            {
                return CurrentDriver.SetActiveTransform(transformName);
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("An error occurred attempting to set the active transformation.{0}{1}", Environment.NewLine, ex));
                return false;
            }
        }

        public void CacheAndThenTurnOffTransform()
        {
            // Has no try/catch, so driver exceptions reach the caller. It pairs with
            // TurnTransformBackOnFromCache, which restores the transform from the cache this call
            // fills.
            CurrentDriver.CacheAndThenTurnOffTransform();
        }

        public void TurnTransformBackOnFromCache()
        {
            // Relies on CacheAndThenTurnOffTransform having cached a transform on the same spot
            // driver. Any exception propagates unchanged.
            CurrentDriver.TurnTransformBackOnFromCache();
        }

        #endregion
    }
}
