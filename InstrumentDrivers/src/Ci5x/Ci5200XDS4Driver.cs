/*
 * Binds the entry points of Ci52.dll through P/Invoke and exposes them as an IXDS4Driver with the
 * same members as the Ci51 binding, so callers can swap libraries behind the interface. Each
 * interface member forwards its arguments unchanged to the matching static extern, and pointer
 * results are copied into managed strings with Marshal.PtrToStringAnsi. Because the two bindings
 * load differently named libraries, both can be loaded in one process, each with its own state.
 * All instances of this class share the single loaded Ci52.dll, and no member checks connection
 * state or call order before forwarding.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.Ci5x
{
    /// <summary>
    /// Explicit interface implementation keeps the public externs and the interface members from
    /// clashing by name; the class's public surface is the raw IntPtr-returning externs, and the
    /// string wrappers are reachable only through IXDS4Driver.
    /// </summary>
    public class Ci5200XDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// Ci52.dll is resolved lazily on the first call into any entry here, so a missing library
        /// or entry point throws at that call, not at construction.
        /// </summary>
        [DllImport("Ci52.dll", EntryPoint = "AbortCalibration")]
        public static extern bool AbortCalibration();
        [DllImport("Ci52.dll", EntryPoint = "Calibrate")]
        public static extern bool Calibrate();
        /// <summary>
        /// calstep is marshaled as a null-terminated ANSI copy by default; characters the system
        /// code page cannot represent may be changed on the way.
        /// </summary>
        [DllImport("Ci52.dll", EntryPoint = "CalibrateStep")]
        public static extern bool CalibrateStep(string calstep);
        [DllImport("Ci52.dll", EntryPoint = "ClearSamples")]
        public static extern bool ClearSamples();
        [DllImport("Ci52.dll", EntryPoint = "Configure")]
        public static extern bool Configure();
        /// <summary>
        /// The default bool marshaling treats the native return as a 4-byte BOOL, so any nonzero
        /// value becomes true.
        /// </summary>
        [DllImport("Ci52.dll", EntryPoint = "Connect")]
        public static extern bool Connect();
        [DllImport("Ci52.dll", EntryPoint = "Disconnect")]
        public static extern bool Disconnect();
        /// <summary>
        /// The returned pointer is only read by the wrapper and never released by this class.
        /// </summary>
        [DllImport("Ci52.dll", EntryPoint = "Execute")]
        public static extern IntPtr Execute(string cmdstring);
        /// <summary>
        /// Both arrays are pinned for the duration of the call, and [Out] marks outputBuffer as
        /// filled by the library; the length arguments are forwarded as given and must stay within
        /// the real array lengths.
        /// </summary>
        [DllImport("Ci52.dll", EntryPoint = "ExecuteBinary")]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);
        [DllImport("Ci52.dll", EntryPoint = "GetAvailableSettings")]
        public static extern IntPtr GetAvailableSettings();
        [DllImport("Ci52.dll", EntryPoint = "GetCalMode")]
        public static extern IntPtr GetCalMode();
        [DllImport("Ci52.dll", EntryPoint = "GetCalProgress")]
        public static extern int GetCalProgress();
        [DllImport("Ci52.dll", EntryPoint = "GetCalStatus")]
        public static extern int GetCalStatus();
        [DllImport("Ci52.dll", EntryPoint = "GetCalSteps")]
        public static extern IntPtr GetCalSteps();
        [DllImport("Ci52.dll", EntryPoint = "GetLastErrorCode")]
        public static extern int GetLastErrorCode();
        [DllImport("Ci52.dll", EntryPoint = "GetLastErrorString")]
        public static extern IntPtr GetLastErrorString();
        [DllImport("Ci52.dll", EntryPoint = "GetOption")]
        public static extern IntPtr GetOption(string setting);
        [DllImport("Ci52.dll", EntryPoint = "GetSampleCount")]
        public static extern int GetSampleCount();
        /// <summary>
        /// One float per call, so callers loop over dataSet and wl themselves.
        /// </summary>
        [DllImport("Ci52.dll", EntryPoint = "GetSampleData")]
        public static extern float GetSampleData(int dataSet, int wl);
        [DllImport("Ci52.dll", EntryPoint = "GetSerialNum")]
        public static extern IntPtr GetSerialNum();
        [DllImport("Ci52.dll", EntryPoint = "GetSettingOptions")]
        public static extern IntPtr GetSettingOptions(string setting);
        [DllImport("Ci52.dll", EntryPoint = "GetSpectralData")]
        public static extern float GetSpectralData(int dataSet, int wl);
        [DllImport("Ci52.dll", EntryPoint = "GetSpectralSetCount")]
        public static extern int GetSpectralSetCount();
        [DllImport("Ci52.dll", EntryPoint = "GetSpectralSetName")]
        public static extern IntPtr GetSpectralSetName(int index);
        [DllImport("Ci52.dll", EntryPoint = "GetWavelengthCount")]
        public static extern int GetWavelengthCount();
        [DllImport("Ci52.dll", EntryPoint = "GetWavelengthValue")]
        public static extern int GetWavelengthValue(int index);
        [DllImport("Ci52.dll", EntryPoint = "IsConnected")]
        public static extern bool IsConnected();
        [DllImport("Ci52.dll", EntryPoint = "IsDataReady")]
        public static extern bool IsDataReady();
        [DllImport("Ci52.dll", EntryPoint = "Measure")]
        public static extern bool Measure();
        [DllImport("Ci52.dll", EntryPoint = "ScanAbort")]
        public static extern bool ScanAbort();
        /// <summary>
        /// No validation of patchCount or patchWidth happens here; they are forwarded as a 32-bit
        /// int and a 32-bit float.
        /// </summary>
        [DllImport("Ci52.dll", EntryPoint = "ScanConfig")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);
        [DllImport("Ci52.dll", EntryPoint = "ScanGetCount")]
        public static extern int ScanGetCount();
        /// <summary>
        /// Patch results arrive as a native string pointer rather than a float, and the wrapper
        /// copies them into a managed string.
        /// </summary>
        [DllImport("Ci52.dll", EntryPoint = "ScanGetData")]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);
        [DllImport("Ci52.dll", EntryPoint = "ScanGetStatus")]
        public static extern int ScanGetStatus();
        [DllImport("Ci52.dll", EntryPoint = "ScanIsSupported")]
        public static extern bool ScanIsSupported();
        [DllImport("Ci52.dll", EntryPoint = "ScanStart")]
        public static extern bool ScanStart();
        [DllImport("Ci52.dll", EntryPoint = "SetCurrentSample")]
        public static extern bool SetCurrentSample(int sample);
        [DllImport("Ci52.dll", EntryPoint = "SetOption")]
        public static extern bool SetOption(string setting, string option);

        /// <summary>
        /// The unqualified names in these bodies bind to the static externs, since explicit
        /// implementations cannot be called by simple name, so no wrapper calls itself.
        /// </summary>
        bool IXDS4Driver.AbortCalibration() { return AbortCalibration(); }
        bool IXDS4Driver.Calibrate() { return Calibrate(); }
        bool IXDS4Driver.CalibrateStep(string calstep) { return CalibrateStep(calstep); }
        bool IXDS4Driver.ClearSamples() { return ClearSamples(); }
        bool IXDS4Driver.Configure() { return Configure(); }
        bool IXDS4Driver.Connect() { return Connect(); }
        bool IXDS4Driver.Disconnect() { return Disconnect(); }
        /// <summary>
        /// PtrToStringAnsi stops at the first null byte; a null pointer gives a null string.
        /// </summary>
        string IXDS4Driver.Execute(string setting) { return Marshal.PtrToStringAnsi(Execute(setting)); }
        /// <summary>
        /// The caller's outputBuffer receives the library's writes directly, and the int result is
        /// returned without interpretation.
        /// </summary>
        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize) { return ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize); }
        string IXDS4Driver.GetAvailableSettings() { return Marshal.PtrToStringAnsi(GetAvailableSettings()); }
        string IXDS4Driver.GetCalMode() { return Marshal.PtrToStringAnsi(GetCalMode()); }
        int IXDS4Driver.GetCalProgress() { return GetCalProgress(); }
        int IXDS4Driver.GetCalStatus() { return GetCalStatus(); }
        string IXDS4Driver.GetCalSteps() { return Marshal.PtrToStringAnsi(GetCalSteps()); }
        /// <summary>
        /// Forwarded as is; this class never reads it after a failure, so callers must check it
        /// themselves.
        /// </summary>
        int IXDS4Driver.GetLastErrorCode() { return GetLastErrorCode(); }
        string IXDS4Driver.GetLastErrorString() { return Marshal.PtrToStringAnsi(GetLastErrorString()); }
        string IXDS4Driver.GetOption(string setting) { return Marshal.PtrToStringAnsi(GetOption(setting)); }
        int IXDS4Driver.GetSampleCount() { return GetSampleCount(); }
        float IXDS4Driver.GetSampleData(int dataSet, int wl) { return GetSampleData(dataSet, wl); }
        string IXDS4Driver.GetSerialNum() { return Marshal.PtrToStringAnsi(GetSerialNum()); }
        string IXDS4Driver.GetSettingOptions(string setting) { return Marshal.PtrToStringAnsi(GetSettingOptions(setting)); }
        float IXDS4Driver.GetSpectralData(int dataSet, int wl) { return GetSpectralData(dataSet, wl); }
        int IXDS4Driver.GetSpectralSetCount() { return GetSpectralSetCount(); }
        string IXDS4Driver.GetSpectralSetName(int index) { return Marshal.PtrToStringAnsi(GetSpectralSetName(index)); }
        int IXDS4Driver.GetWavelengthCount() { return GetWavelengthCount(); }
        int IXDS4Driver.GetWavelengthValue(int index) { return GetWavelengthValue(index); }
        bool IXDS4Driver.IsConnected() { return IsConnected(); }
        bool IXDS4Driver.IsDataReady() { return IsDataReady(); }
        bool IXDS4Driver.Measure() { return Measure(); }
        bool IXDS4Driver.ScanAbort() { return ScanAbort(); }
        bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth) { return ScanConfig(patchCount, patchWidth); }
        int IXDS4Driver.ScanGetCount() { return ScanGetCount(); }
        /// <summary>
        /// A fresh managed string is built on every call from the native buffer as it stands then.
        /// </summary>
        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet) { return Marshal.PtrToStringAnsi(ScanGetData(patchIndex, dataSet)); }
        int IXDS4Driver.ScanGetStatus() { return ScanGetStatus(); }
        bool IXDS4Driver.ScanIsSupported() { return ScanIsSupported(); }
        bool IXDS4Driver.ScanStart() { return ScanStart(); }
        bool IXDS4Driver.SetCurrentSample(int sample) { return SetCurrentSample(sample); }
        bool IXDS4Driver.SetOption(string setting, string option) { return SetOption(setting, option); }
        /// <summary>
        /// Hard-coded false with no call into Ci52.dll, so it does not vary with the device or the
        /// library.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported() { return false; }
    }
}
