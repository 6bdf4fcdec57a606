using System;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.InstrumentDriverService;
using log4net;
using ColorLibWrapper;

namespace InstrumentDrivers
{
    /// <summary>
    /// Raised for success and for failure of one calibration step. The type identifies which step
    /// finished.
    /// </summary>
    public delegate void CalibrationComplete(ECalibrationType calibrationType);

    /// <summary>
    /// Carries the step that failed along with the cause. For the CF57 this can be
    /// LastInstrumentError.
    /// </summary>
    public delegate void CalibrationError(ECalibrationType calibrationType, Exception exception);

    public delegate void MeasurementSuccess(Measurement.IMeasurement measurement);

    public delegate void MeasurementError(Exception exception);

    public delegate void VerifyComplete(EVerifyCalResult result);

    /// <summary>
    /// Factory signatures differ: some drivers take persisted settings, for example to store the
    /// last port, and others take no arguments.
    /// </summary>
    public delegate ISupportedDriver Create96xDriverDelegate(IInstrumentDriverSettings settings);
    public delegate ISupportedDriver CreateCF57DriverDelegate(IInstrumentDriverSettings settings);
    public delegate ISupportedDriver CreateCFS57DriverDelegate(IInstrumentDriverSettings settings);
    public delegate ISupportedDriver CreateCi4X00DriverDelegate();
    public delegate ISupportedDriver CreateCi5XDriverDelegate();
    public delegate ISupportedDriver CreateCi6XDriverDelegate();
    public delegate ISupportedDriver CreateEyeOneProDriverDelegate();
    public delegate ISupportedDriver CreateMR552DriverDelegate(IInstrumentDriverSettings settings);
    public delegate ISupportedDriver CreateNoInstrumentDriverDelegate();
    public delegate ISupportedDriver CreateRM400DriverDelegate(IInstrumentDriverSettings settings);
    public delegate ISupportedDriver CreateRM425DriverDelegate(IInstrumentDriverSettings settings);
    public delegate ISupportedDriver CreateRM61DriverDelegate(IInstrumentDriverSettings settings);
    public delegate ISupportedDriver CreateSP52DriverDelegate(IInstrumentDriverSettings settings);
    public delegate ISupportedDriver CreateSP6XDriverDelegate(IInstrumentDriverSettings settings);
    public delegate ISupportedDriver CreateVS205DriverDelegate();
    public delegate ISupportedDriver CreateVS3100DriverDelegate();
    public delegate ISupportedDriver CreateVirtualDriverDelegate();
    public delegate ISupportedDriver CreateVirtualSPDriverDelegate();
    public delegate ISupportedDriver CreateWebServiceDriverDelegate(ICalibrationWaitTimer calibrationWaitTimer);

    /// <summary>
    /// Calibration Type.
    /// </summary>
    public enum ECalibrationType
    {
        /// <summary>
        /// Member names are sent to the instrument as calibration step names, so renaming a member
        /// changes what is sent.
        /// </summary>
        White,
        Black,
        Gray,
        Null,
        DeviceDisplay,
        ForceWhite,
        FOVSS,
        ForceFOVSS,
        Reflectance
    }

    /// <summary>
    /// The PC starts (Direct), the user starts on the host instrument (User), either (UserOrDirect),
    /// or a portable measures and the PC retrieves (UserAndDirect).
    /// </summary>
    public enum EInstrumentActivationType
    {
        Direct, User, UserAndDirect, UserOrDirect, InstrumentDisplay
    }

    /// <summary>
    /// AlraLioSphere is another name for XRiteSphere.
    /// </summary>
    public enum EInstrumentSupportedGeometry
    {
        All, Zero45, XRiteSphere, ColorgenSphere, AllSphere,
        AlraLioSphere = XRiteSphere
    }

    /// <summary>
    /// Member names are persisted and sent to the instrument service (ToString), so each value has
    /// exactly one name. CA22, MiniScan, CiStyle, Colorimeter and MetaSensePlus_Serial are
    /// instruments the application names but no driver here supports.
    /// </summary>
    public enum InstrumentType
    {
        None, Virtual, VirtualSP, EyeOne, CF57, CFS57, Ci4x00, Ci5x, Ci6x, MR552, SP52, SP6x,
        RM400, RM425, RM4x, RM61, VS205, VS3100, MimeNex, MA_T6, CA22, MiniScan, CiStyle, Colorimeter,
        MetaSensePlus_Serial
    }

    /// <summary>
    /// Kind of spectral set a VS3100 returns (its first set name SIMPLE, SMART or DCE).
    /// </summary>
    public enum EMeasurementType { Simple, Smart, DCE }

    /// <summary>
    /// Calibration plaque slider of the VS3100 (MEAS, CAL, OTHER).
    /// </summary>
    public enum ESliderPosition { Measure, Calibrate, Other }

    public enum ESpotSize { Large, Small };

    public enum EVerifyCalResult { Pass, MissingCalPlaque, DirtyCalPlaque, NotSupported }

    public interface ICalibrationWaitTimer
    {
        /// <summary>
        /// Returns true if the instrument is ready to calibrate, false otherwise.
        /// </summary>
        /// <param name="calibrationType">Which calibration type to check the timeout for.</param>
        /// <returns>True if we can calibrate, false otherwise</returns>
        bool IsCalibrationReady(ECalibrationType calibrationType);

        /// <summary>
        /// Start the waiting timer, used for white and black calibration timing.
        /// </summary>
        void StartWaitTimer();

        /// <summary>
        /// Get the remaining seconds we have to wait before calibrating.  ONLY VALID FOR WHITE AND BLACK CALIBRATION TYPES.
        /// </summary>
        /// <returns>Remaining wait seconds before we can calibrate, if negative then we can calibrate now.</returns>
        int GetRemainingWaitSeconds();
    }
}
