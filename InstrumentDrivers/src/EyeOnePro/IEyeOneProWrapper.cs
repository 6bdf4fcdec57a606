using System;

namespace InstrumentDrivers.EyeOnePro
{
    public interface IEyeOneProWrapper
    {
        IntPtr Handle { get; }
        String DeviceType { get; }
        String DriverVersion { get; }
        Boolean IsOpen { get; }
        String Name { get; }
        String SerialNumber { get; }

        event EventHandler<EyeOneProEventArgs> DeviceButtonPressed;
        event EventHandler<EyeOneProEventArgs> DeviceConnected;
        event EventHandler<EyeOneProEventArgs> DeviceDisconnected;
        event EventHandler<EyeOneProEventArgs> DeviceLampRestored;
        event EventHandler<EyeOneProEventArgs> DeviceScanReady;
        event EventHandler<EyeOneProLogTypeEventArgs> LogEvent;

        void Calibrate();
        void CloseDevice();
        EyeOneProButtonStatus GetButtonStatus();
        string GetGlobalOption(string key);
        int GetNumberOfAvailableSamples();
        string GetOption(EyeOneProGetOption option);
        void GetMeasurement(float[] spectrum, int index);
        bool IsConnectionOpen();
        void OpenDevice();
        void SetGlobalOption(EyeOneProSetOption option, string value);
        void SetOption(EyeOneProSetOption option, string value);
        void TriggerMeasurement();
    }

    /// <summary>
    /// Status codes of the i1Pro library, in the order EyeOneProInstrument lists their messages.
    /// </summary>
    public enum EyeOneProResult
    {
        eNoError, eException, eBadBuffer, eInvalidHandle, eInvalidArgument, eDeviceNotOpen,
        eDeviceNotConnected, eDeviceNotCalibrated, eNoDataAvailable, eNoMeasureModeSet,
        eNoReferenceChartLine, eNoSubstrateWhite, eNotLicensed, eDeviceAlreadyOpen,
        eDeviceAlreadyInUse, eDeviceCommunicationError, eUsbPowerProblem, eNotOnWhiteTile,
        eStripRecognitionFailed, eChartCorrelationFailed, eInsufficientMovement, eExcessiveMovement,
        eEarlyScanStart, eUserTimeout, eIncompleteScan, eDeviceNotMoved, eDeviceCorrupt,
        eWavelengthShift
    }

    public enum EyeOneProButtonStatus { eButtonNotPressed, eButtonIsPressed }

    /// <summary>
    /// Option keys read from the device; the member name is the key.
    /// </summary>
    public enum EyeOneProGetOption
    {
        DeviceTypeKey, SDKVersion, SerialNumber, LastError, AvailableMeasurementModes,
        HasLowResolution, TimeUntilCalibrationExpire
    }

    /// <summary>
    /// Option keys and values written to the device; the member name is sent.
    /// </summary>
    public enum EyeOneProSetOption { MeasurementMode, Reset, All }

    /// <summary>
    /// Measurement modes; the device lists the ones it offers by these names.
    /// </summary>
    public enum EyeOneProMeasurementModeType { Undefined, ReflectanceSpot }

    public enum EyeOneProLogType { }
}
