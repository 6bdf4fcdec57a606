/*
 * Binds the exported functions of the RM400 native library through P/Invoke and exposes them as
 * IXDS4Driver, so RM400Driver reaches the instrument only through that interface. Each export is
 * declared as a public static extern and paired with an explicit interface member that forwards to
 * it unchanged. Functions that return text hand back a native char pointer, which
 * Marshal.PtrToStringAnsi copies into a managed string. The calls carry no handle, so any
 * connection or option state lives in the native library and is shared by every instance.
 * IsTransformSupported is the one member with no native counterpart.
 */
using System.Runtime.InteropServices;

namespace InstrumentDrivers.RM400
{
    /// <summary>
    /// Explicit interface implementations keep the IXDS4Driver members apart from the static
    /// externs of the same names. Inside each one, the unqualified name resolves to the static
    /// extern, not back to the interface member.
    /// </summary>
    public class RM400XDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// With no MarshalAs, each bool return is read as a 4-byte Win32 BOOL, so any nonzero value
        /// becomes true.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "AbortCalibration")]
        public static extern bool AbortCalibration();
        bool IXDS4Driver.AbortCalibration()
        {
            return AbortCalibration();
        }

        [DllImport("RM400.dll", EntryPoint = "Calibrate")]
        public static extern bool Calibrate();
        bool IXDS4Driver.Calibrate()
        {
            return Calibrate();
        }

        [DllImport("RM400.dll", EntryPoint = "CalibrateStep")]
        public static extern bool CalibrateStep(string calstep);
        bool IXDS4Driver.CalibrateStep(string calstep)
        {
            return CalibrateStep(calstep);
        }

        [DllImport("RM400.dll", EntryPoint = "ClearSamples")]
        public static extern bool ClearSamples();
        bool IXDS4Driver.ClearSamples()
        {
            return ClearSamples();
        }

        [DllImport("RM400.dll", EntryPoint = "Configure")]
        public static extern bool Configure();
        bool IXDS4Driver.Configure()
        {
            return Configure();
        }

        [DllImport("RM400.dll", EntryPoint = "Connect")]
        public static extern bool Connect();
        bool IXDS4Driver.Connect()
        {
            return Connect();
        }

        [DllImport("RM400.dll", EntryPoint = "Disconnect")]
        public static extern bool Disconnect();
        bool IXDS4Driver.Disconnect()
        {
            return Disconnect();
        }

        /// <summary>
        /// The returned pointer is never freed here, so the buffer stays owned by the native
        /// library. A zero pointer becomes a null string.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "Execute")]
        public static extern System.IntPtr Execute(string cmdstring);
        /// <summary>
        /// String arguments are marshalled as ANSI text by default, which matches the
        /// PtrToStringAnsi decoding of replies.
        /// </summary>
        string IXDS4Driver.Execute(string setting)
        {
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        /// <summary>
        /// [Out] copies outputBuffer back to the caller after the call. The native side receives
        /// inputLength and outputBufferSize exactly as given, not taken from the arrays.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "ExecuteBinary")]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);
        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
        {
            return ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
        }

        [DllImport("RM400.dll", EntryPoint = "GetAvailableSettings")]
        public static extern System.IntPtr GetAvailableSettings();
        string IXDS4Driver.GetAvailableSettings()
        {
            return Marshal.PtrToStringAnsi(GetAvailableSettings());
        }

        [DllImport("RM400.dll", EntryPoint = "GetCalMode")]
        public static extern System.IntPtr GetCalMode();
        string IXDS4Driver.GetCalMode()
        {
            return Marshal.PtrToStringAnsi(GetCalMode());
        }

        /// <summary>
        /// Returned as is. RM400Driver treats 1 as still running, 0 as finished and any other value
        /// as failure.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "GetCalProgress")]
        public static extern int GetCalProgress();
        int IXDS4Driver.GetCalProgress()
        {
            return GetCalProgress();
        }

        [DllImport("RM400.dll", EntryPoint = "GetCalStatus")]
        public static extern int GetCalStatus();
        int IXDS4Driver.GetCalStatus()
        {
            return GetCalStatus();
        }

        [DllImport("RM400.dll", EntryPoint = "GetCalSteps")]
        public static extern System.IntPtr GetCalSteps();
        string IXDS4Driver.GetCalSteps()
        {
            return Marshal.PtrToStringAnsi(GetCalSteps());
        }

        /// <summary>
        /// RM400Driver reads this code and GetLastErrorString right after a call reports failure,
        /// formatting the code as hex.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "GetLastErrorCode")]
        public static extern int GetLastErrorCode();
        int IXDS4Driver.GetLastErrorCode()
        {
            return GetLastErrorCode();
        }

        [DllImport("RM400.dll", EntryPoint = "GetLastErrorString")]
        public static extern System.IntPtr GetLastErrorString();
        string IXDS4Driver.GetLastErrorString()
        {
            return Marshal.PtrToStringAnsi(GetLastErrorString());
        }

        [DllImport("RM400.dll", EntryPoint = "GetOption")]
        public static extern System.IntPtr GetOption(string setting);
        string IXDS4Driver.GetOption(string setting)
        {
            return Marshal.PtrToStringAnsi(GetOption(setting));
        }

        [DllImport("RM400.dll", EntryPoint = "GetSampleCount")]
        public static extern int GetSampleCount();
        int IXDS4Driver.GetSampleCount()
        {
            return GetSampleCount();
        }

        [DllImport("RM400.dll", EntryPoint = "GetSampleData")]
        public static extern float GetSampleData(int dataSet, int wl);
        float IXDS4Driver.GetSampleData(int dataSet, int wl)
        {
            return GetSampleData(dataSet, wl);
        }

        [DllImport("RM400.dll", EntryPoint = "GetSerialNum")]
        public static extern System.IntPtr GetSerialNum();
        string IXDS4Driver.GetSerialNum()
        {
            return Marshal.PtrToStringAnsi(GetSerialNum());
        }

        /// <summary>
        /// Returns a ';'-separated list that RM400Driver.Connect splits and tries in order, one
        /// SetOption and Connect per entry.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "GetSettingOptions")]
        public static extern System.IntPtr GetSettingOptions(string setting);
        string IXDS4Driver.GetSettingOptions(string setting)
        {
            return Marshal.PtrToStringAnsi(GetSettingOptions(setting));
        }

        /// <summary>
        /// dataSet and wl are indexes, not values. RM400Driver passes 0 to GetSpectralSetCount()-1
        /// and 0 to GetWavelengthCount()-1, and gets the wavelength itself from GetWavelengthValue.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "GetSpectralData")]
        public static extern float GetSpectralData(int dataSet, int wl);
        float IXDS4Driver.GetSpectralData(int dataSet, int wl)
        {
            return GetSpectralData(dataSet, wl);
        }

        [DllImport("RM400.dll", EntryPoint = "GetSpectralSetCount")]
        public static extern int GetSpectralSetCount();
        int IXDS4Driver.GetSpectralSetCount()
        {
            return GetSpectralSetCount();
        }

        /// <summary>
        /// RM400Driver compares this name with "45" to decide which sets become Zero45 curves.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "GetSpectralSetName")]
        public static extern System.IntPtr GetSpectralSetName(int index);
        string IXDS4Driver.GetSpectralSetName(int index)
        {
            return Marshal.PtrToStringAnsi(GetSpectralSetName(index));
        }

        [DllImport("RM400.dll", EntryPoint = "GetWavelengthCount")]
        public static extern int GetWavelengthCount();
        int IXDS4Driver.GetWavelengthCount()
        {
            return GetWavelengthCount();
        }

        [DllImport("RM400.dll", EntryPoint = "GetWavelengthValue")]
        public static extern int GetWavelengthValue(int index);
        int IXDS4Driver.GetWavelengthValue(int index)
        {
            return GetWavelengthValue(index);
        }

        [DllImport("RM400.dll", EntryPoint = "IsConnected")]
        public static extern bool IsConnected();
        bool IXDS4Driver.IsConnected()
        {
            return IsConnected();
        }

        /// <summary>
        /// RM400Driver polls this under its static PollingLock and drains a pending reading with
        /// one GetSpectralData call before polling begins.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "IsDataReady")]
        public static extern bool IsDataReady();
        bool IXDS4Driver.IsDataReady()
        {
            return IsDataReady();
        }

        [DllImport("RM400.dll", EntryPoint = "Measure")]
        public static extern bool Measure();
        bool IXDS4Driver.Measure()
        {
            return Measure();
        }

        [DllImport("RM400.dll", EntryPoint = "ScanAbort")]
        public static extern bool ScanAbort();
        bool IXDS4Driver.ScanAbort()
        {
            return ScanAbort();
        }

        [DllImport("RM400.dll", EntryPoint = "ScanConfig")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);
        bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth)
        {
            return ScanConfig(patchCount, patchWidth);
        }

        [DllImport("RM400.dll", EntryPoint = "ScanGetCount")]
        public static extern int ScanGetCount();
        int IXDS4Driver.ScanGetCount()
        {
            return ScanGetCount();
        }

        /// <summary>
        /// Scan data comes back as text rather than numbers, copied from the native pointer like
        /// the other string results.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "ScanGetData")]
        public static extern System.IntPtr ScanGetData(int patchIndex, int dataSet);
        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
        {
            return Marshal.PtrToStringAnsi(ScanGetData(patchIndex, dataSet));
        }

        [DllImport("RM400.dll", EntryPoint = "ScanGetStatus")]
        public static extern int ScanGetStatus();
        int IXDS4Driver.ScanGetStatus()
        {
            return ScanGetStatus();
        }

        [DllImport("RM400.dll", EntryPoint = "ScanIsSupported")]
        public static extern bool ScanIsSupported();
        bool IXDS4Driver.ScanIsSupported()
        {
            return ScanIsSupported();
        }

        [DllImport("RM400.dll", EntryPoint = "ScanStart")]
        public static extern bool ScanStart();
        bool IXDS4Driver.ScanStart()
        {
            return ScanStart();
        }

        [DllImport("RM400.dll", EntryPoint = "SetCurrentSample")]
        public static extern bool SetCurrentSample(int sample);
        bool IXDS4Driver.SetCurrentSample(int sample)
        {
            return SetCurrentSample(sample);
        }

        /// <summary>
        /// Returns false when the library refuses the value. RM400Driver turns that into a thrown
        /// exception, except in CreateLastKnownConnectionFor, where only the following Connect is
        /// checked.
        /// </summary>
        [DllImport("RM400.dll", EntryPoint = "SetOption")]
        public static extern bool SetOption(string setting, string option);
        bool IXDS4Driver.SetOption(string setting, string option)
        {
            return SetOption(setting, option);
        }

        /// <summary>
        /// Answered in managed code with no native call, so RM400Driver reports transforms as
        /// unsupported for this binding.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported()
        {
            return false;
        }
    }
}
