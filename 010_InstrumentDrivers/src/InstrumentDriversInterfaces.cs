using System;
using Analytics;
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
        ForceFOVSS
    }

    public enum EInstrumentActivationType { Direct, User, UserAndDirect, UserOrDirect, InstrumentDisplay }

    public enum EInstrumentSupportedGeometry { All, Zero45, XRiteSphere, ColorgenSphere, AllSphere }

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

    public interface IDiagnosticResult
    {
        string DiagnosticName { get; }
        DiagnosticResultDTO ResultDto { get; }
    }
}
