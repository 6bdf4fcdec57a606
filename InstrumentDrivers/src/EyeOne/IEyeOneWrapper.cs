namespace InstrumentDrivers.EyeOne
{
    public interface IEyeOneWrapper
    {
        bool IsConnected();
        bool IsKeyPressed();
        void Calibrate();
        void TriggerMeasurement();
        float[] GetMeasurementResults();
        void SetOption(EyeOneSetOption option, string value);
        string GetOption(EyeOneOption option);
    }

    /// <summary>
    /// Status codes of the EyeOne library.
    /// </summary>
    public enum EyeOneErrorType { NoError, KeyNotPressed }

    /// <summary>
    /// Option keys written to the device; the member name is the key.
    /// </summary>
    public enum EyeOneSetOption { MeasurementMode, Reset }

    /// <summary>
    /// Option keys read from the device; the member name is the key.
    /// </summary>
    public enum EyeOneOption { LastError, SerialNumber, Version, LastCalibrationTime }
}
