/*
 * Binds the functions exported by sp62.dll through P/Invoke and exposes them as an IXDS4Driver, so
 * callers can drive that library through the common interface. Each public static extern is a raw
 * native entry point, and each explicit interface member forwards to it. Returned char pointers
 * become managed strings through Marshal.PtrToStringAnsi; numbers, flags and buffers pass through
 * unchanged. All device state lives inside the loaded native module, and because the externs are
 * static, every instance of this class shares that one module state. Only IsTransformSupported
 * skips native code: it answers false itself.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.SP6x
{
    /// <summary>
    /// Holds no fields. An instance exists only to be handed out as an IXDS4Driver, and several
    /// instances all reach the same loaded library state.
    /// </summary>
    public class Sp6200XDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// No CharSet or CallingConvention is given, so the defaults apply. String arguments are
        /// marshalled as ANSI, the calling convention is Winapi, and a bool return is read as a
        /// 4-byte Win32 BOOL. The DLL is located by file name at the first call, so a missing file
        /// shows up then as DllNotFoundException, not when the class is created.
        /// </summary>
        [DllImport("sp62.dll")]
        public static extern bool AbortCalibration();

        [DllImport("sp62.dll")]
        public static extern bool Calibrate();

        [DllImport("sp62.dll")]
        public static extern bool CalibrateStep(string calstep);

        [DllImport("sp62.dll")]
        public static extern bool ClearSamples();
       
        [DllImport("sp62.dll")]
        public static extern bool Configure();

        [DllImport("sp62.dll")]
        public static extern bool Connect();

        [DllImport("sp62.dll")]
        public static extern bool Disconnect();

        /// <summary>
        /// Returns a pointer to a string owned by the native side. The interface wrapper copies it
        /// into a managed string, and nothing here frees it.
        /// </summary>
        [DllImport("sp62.dll")]
        public static extern IntPtr Execute(string cmdstring);

        /// <summary>
        /// The [Out] attribute makes the marshaler carry what native code wrote back into
        /// outputBuffer after the call. Native code sees only a raw buffer, so outputBufferSize is
        /// the only capacity it is told.
        /// </summary>
        [DllImport("sp62.dll")]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);

        [DllImport("sp62.dll")]
        public static extern IntPtr GetAvailableSettings();

        [DllImport("sp62.dll")]
        public static extern IntPtr GetCalMode();
        
        [DllImport("sp62.dll")]
        public static extern int GetCalProgress();

        [DllImport("sp62.dll")]
        public static extern int GetCalStatus();

        [DllImport("sp62.dll")]
        public static extern IntPtr GetCalSteps();

        [DllImport("sp62.dll")]
        public static extern int GetLastErrorCode();

        [DllImport("sp62.dll")]
        public static extern IntPtr GetLastErrorString();

        [DllImport("sp62.dll")]
        public static extern IntPtr GetOption(string setting);

        [DllImport("sp62.dll")]
        public static extern int GetSampleCount();

        [DllImport("sp62.dll")]
        public static extern float GetSampleData(int dataSet, int wl);

        [DllImport("sp62.dll")]
        public static extern IntPtr GetSerialNum();

        [DllImport("sp62.dll")]
        public static extern IntPtr GetSettingOptions(string setting);

        [DllImport("sp62.dll")]
        public static extern float GetSpectralData(int dataSet, int wl);

        [DllImport("sp62.dll")]
        public static extern int GetSpectralSetCount();

        [DllImport("sp62.dll")]
        public static extern IntPtr GetSpectralSetName(int index);
 
        [DllImport("sp62.dll")]
        public static extern int GetWavelengthCount();

        [DllImport("sp62.dll")]
        public static extern int GetWavelengthValue(int index);

        [DllImport("sp62.dll")]
        public static extern bool IsConnected();

        [DllImport("sp62.dll")]
        public static extern bool IsDataReady();

        [DllImport("sp62.dll")]
        public static extern bool Measure();

        [DllImport("sp62.dll")]
        public static extern bool ScanAbort();

        [DllImport("sp62.dll")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);

        [DllImport("sp62.dll")]
        public static extern int ScanGetCount();

        [DllImport("sp62.dll")]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);

        [DllImport("sp62.dll")]
        public static extern int ScanGetStatus();

        [DllImport("sp62.dll")]
        public static extern bool ScanIsSupported();

        [DllImport("sp62.dll")]
        public static extern bool ScanStart();

        [DllImport("sp62.dll")]
        public static extern bool SetCurrentSample(int sample);

        [DllImport("sp62.dll")]
        public static extern bool SetOption(string setting, string option);

        /// <summary>
        /// Inside an explicit interface implementation, the bare name binds to the static extern,
        /// because explicit members cannot be called by simple name. These one-line bodies
        /// therefore forward to native code rather than recurse.
        /// </summary>
        bool IXDS4Driver.AbortCalibration()
        {
            return AbortCalibration();
        }

        bool IXDS4Driver.Calibrate()
        {
            return Calibrate();
        }

        bool IXDS4Driver.CalibrateStep(string calstep)
        {
            return CalibrateStep(calstep);
        }

        bool IXDS4Driver.ClearSamples()
        {
            return ClearSamples();
        }

        bool IXDS4Driver.Configure()
        {
            return Configure();
        }

        bool IXDS4Driver.Connect()
        {
            return Connect();
        }

        bool IXDS4Driver.Disconnect()
        {
            return Disconnect();
        }

        /// <summary>
        /// PtrToStringAnsi reads up to the first null byte. A null pointer from the DLL comes back
        /// as a null string, not an empty one, so every string-returning member here may hand
        /// callers null.
        /// </summary>
        string IXDS4Driver.Execute(string setting)
        {
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        /// <summary>
        /// Buffers and lengths go straight through, and the int result is the native return value
        /// with no translation.
        /// </summary>
        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
        {
            return ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
        }

        string IXDS4Driver.GetAvailableSettings()
        {
            return Marshal.PtrToStringAnsi(GetAvailableSettings());
        }

        string IXDS4Driver.GetCalMode()
        {
            return Marshal.PtrToStringAnsi(GetCalMode());
        }

        int IXDS4Driver.GetCalProgress()
        {
            return GetCalProgress();
        }

        int IXDS4Driver.GetCalStatus()
        {
            return GetCalStatus();
        }

        string IXDS4Driver.GetCalSteps()
        {
            return Marshal.PtrToStringAnsi(GetCalSteps());
        }

        int IXDS4Driver.GetLastErrorCode()
        {
            return GetLastErrorCode();
        }

        string IXDS4Driver.GetLastErrorString()
        {
            return Marshal.PtrToStringAnsi(GetLastErrorString());
        }

        string IXDS4Driver.GetOption(string setting)
        {
            return Marshal.PtrToStringAnsi(GetOption(setting));
        }

        int IXDS4Driver.GetSampleCount()
        {
            return GetSampleCount();
        }

        float IXDS4Driver.GetSampleData(int dataSet, int wl)
        {
            return GetSampleData(dataSet, wl);
        }

        string IXDS4Driver.GetSerialNum()
        {
            return Marshal.PtrToStringAnsi(GetSerialNum());
        }

        string IXDS4Driver.GetSettingOptions(string setting)
        {
            return Marshal.PtrToStringAnsi(GetSettingOptions(setting));
        }

        float IXDS4Driver.GetSpectralData(int dataSet, int wl)
        {
            return GetSpectralData(dataSet, wl);
        }

        int IXDS4Driver.GetSpectralSetCount()
        {
            return GetSpectralSetCount();
        }

        string IXDS4Driver.GetSpectralSetName(int index)
        {
            return Marshal.PtrToStringAnsi(GetSpectralSetName(index));
        }

        int IXDS4Driver.GetWavelengthCount()
        {
            return GetWavelengthCount();
        }

        int IXDS4Driver.GetWavelengthValue(int index)
        {
            return GetWavelengthValue(index);
        }

        bool IXDS4Driver.IsConnected()
        {
            return IsConnected();
        }

        bool IXDS4Driver.IsDataReady()
        {
            return IsDataReady();
        }

        bool IXDS4Driver.Measure()
        {
            return Measure();
        }

        bool IXDS4Driver.ScanAbort()
        {
            return ScanAbort();
        }

        bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth)
        {
            return ScanConfig(patchCount, patchWidth);
        }

        int IXDS4Driver.ScanGetCount()
        {
            return ScanGetCount();
        }

        /// <summary>
        /// Unlike the float-returning sample and spectral reads, patch data comes back as a string,
        /// copied from the native pointer the same way Execute's result is.
        /// </summary>
        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
        {
            return Marshal.PtrToStringAnsi(ScanGetData(patchIndex, dataSet));
        }

        int IXDS4Driver.ScanGetStatus()
        {
            return ScanGetStatus();
        }

        bool IXDS4Driver.ScanIsSupported()
        {
            return ScanIsSupported();
        }

        bool IXDS4Driver.ScanStart()
        {
            return ScanStart();
        }

        bool IXDS4Driver.SetCurrentSample(int sample)
        {
            return SetCurrentSample(sample);
        }

        bool IXDS4Driver.SetOption(string setting, string option)
        {
            return SetOption(setting, option);
        }

        /// <summary>
        /// Decided here rather than by the DLL: the constant false tells callers this driver offers
        /// no transform support.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported()
        {
            return false;
        }
    }
}
