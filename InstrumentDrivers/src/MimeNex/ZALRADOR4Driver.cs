/*
 * Adapts a native library's flat exports to the IXDS4Driver interface so that callers can drive
 * the instrument without P/Invoke code of their own. Each interface member forwards its arguments
 * to a private static extern of the same name and returns the result unchanged. The only change is
 * for returned char pointers, which become managed strings. The object holds no fields, so any
 * connection, calibration or sample state lives inside the native library, and this wrapper
 * enforces no call order.
 */
using System;
using System.Runtime.InteropServices;
namespace InstrumentDrivers.MimeNex
{
    public class ZALRADOR4Driver : IXDS4Driver
    {
        /// <summary>
        /// Every import names the same library file and keeps the DllImport defaults: string
        /// arguments are marshaled as ANSI and bool results as a four-byte Win32 BOOL. The library
        /// is located and loaded on the first call, so a missing file surfaces as
        /// DllNotFoundException at that call, not when the class is constructed.
        /// </summary>
        [DllImport("964.dll")]
        private static extern bool AbortCalibration();
        [DllImport("964.dll")]
        private static extern bool Calibrate();
        [DllImport("964.dll")]
        private static extern bool CalibrateStep(string calstep);
        [DllImport("964.dll")]
        private static extern bool ClearSamples();
        [DllImport("964.dll")]
        private static extern bool Configure();
        [DllImport("964.dll")]
        private static extern bool Connect();
        [DllImport("964.dll")]
        private static extern bool Disconnect();
        /// <summary>
        /// Text-returning exports are declared as IntPtr rather than string so the marshaler does
        /// not release the returned native buffer with CoTaskMemFree; the matching interface method
        /// copies the text instead.
        /// </summary>
        [DllImport("964.dll")]
        private static extern IntPtr Execute(string cmdstring);
        /// <summary>
        /// [Out] marks outputBuffer as filled by the native side; byte arrays are blittable, so
        /// they are pinned and written in place. The lengths travel separately from the arrays, so
        /// a caller passing inputLength 16 needs an inputBuffer of at least 16 bytes, and
        /// outputBufferSize must not exceed outputBuffer.Length.
        /// </summary>
        [DllImport("964.dll")]
        private static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);
        [DllImport("964.dll")]
        private static extern IntPtr GetAvailableSettings();
        [DllImport("964.dll")]
        private static extern IntPtr GetCalMode();
        [DllImport("964.dll")]
        private static extern int GetCalProgress();
        [DllImport("964.dll")]
        private static extern int GetCalStatus();
        [DllImport("964.dll")]
        private static extern IntPtr GetCalSteps();
        [DllImport("964.dll")]
        private static extern int GetLastErrorCode();
        [DllImport("964.dll")]
        private static extern IntPtr GetLastErrorString();
        [DllImport("964.dll")]
        private static extern IntPtr GetOption(string setting);
        [DllImport("964.dll")]
        private static extern int GetSampleCount();
        [DllImport("964.dll")]
        private static extern float GetSampleData(int dataSet, int wl);
        [DllImport("964.dll")]
        private static extern IntPtr GetSerialNum();
        [DllImport("964.dll")]
        private static extern IntPtr GetSettingOptions(string setting);
        [DllImport("964.dll")]
        private static extern float GetSpectralData(int dataSet, int wl);
        [DllImport("964.dll")]
        private static extern int GetSpectralSetCount();
        [DllImport("964.dll")]
        private static extern IntPtr GetSpectralSetName(int index);
        [DllImport("964.dll")]
        private static extern int GetWavelengthCount();
        [DllImport("964.dll")]
        private static extern int GetWavelengthValue(int index);
        [DllImport("964.dll")]
        private static extern bool IsConnected();
        [DllImport("964.dll")]
        private static extern bool IsDataReady();
        [DllImport("964.dll")]
        private static extern bool Measure();
        [DllImport("964.dll")]
        private static extern bool ScanAbort();
        [DllImport("964.dll")]
        private static extern bool ScanConfig(int patchCount, float patchWidth);
        [DllImport("964.dll")]
        private static extern int ScanGetCount();
        [DllImport("964.dll")]
        private static extern IntPtr ScanGetData(int patchIndex, int dataSet);
        [DllImport("964.dll")]
        private static extern int ScanGetStatus();
        [DllImport("964.dll")]
        private static extern bool ScanIsSupported();
        [DllImport("964.dll")]
        private static extern bool ScanStart();
        [DllImport("964.dll")]
        private static extern bool SetCurrentSample(int sample);
        [DllImport("964.dll")]
        private static extern bool SetOption(string setting, string option);

        /// <summary>
        /// These are explicit implementations, so they are reachable only through an IXDS4Driver
        /// reference. Inside each body, the unqualified name binds to the private static extern
        /// with the matching parameter list, so the call reaches the native export and does not
        /// recurse into the interface method.
        /// </summary>
        bool IXDS4Driver.AbortCalibration() { return AbortCalibration(); }
        bool IXDS4Driver.Calibrate() { return Calibrate(); }
        bool IXDS4Driver.CalibrateStep(string calstep) { return CalibrateStep(calstep); }
        bool IXDS4Driver.ClearSamples() { return ClearSamples(); }
        bool IXDS4Driver.Configure() { return Configure(); }
        bool IXDS4Driver.Connect() { return Connect(); }
        bool IXDS4Driver.Disconnect() { return Disconnect(); }
        /// <summary>
        /// PtrToStringAnsi copies native characters up to the first null into a new managed string
        /// and returns null when the pointer is IntPtr.Zero. The wrapper never frees that pointer.
        /// Every string-returning member below converts its result the same way.
        /// </summary>
        string IXDS4Driver.Execute(string setting) { return Marshal.PtrToStringAnsi(Execute(setting)); }
        /// <summary>
        /// The return value and the contents written to outputBuffer come straight from the native
        /// call, with no checking or conversion here.
        /// </summary>
        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize) { return ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize); }
        string IXDS4Driver.GetAvailableSettings() { return Marshal.PtrToStringAnsi(GetAvailableSettings()); }
        string IXDS4Driver.GetCalMode() { return Marshal.PtrToStringAnsi(GetCalMode()); }
        int IXDS4Driver.GetCalProgress() { return GetCalProgress(); }
        int IXDS4Driver.GetCalStatus() { return GetCalStatus(); }
        string IXDS4Driver.GetCalSteps() { return Marshal.PtrToStringAnsi(GetCalSteps()); }
        int IXDS4Driver.GetLastErrorCode() { return GetLastErrorCode(); }
        string IXDS4Driver.GetLastErrorString() { return Marshal.PtrToStringAnsi(GetLastErrorString()); }
        string IXDS4Driver.GetOption(string setting) { return Marshal.PtrToStringAnsi(GetOption(setting)); }
        int IXDS4Driver.GetSampleCount() { return GetSampleCount(); }
        float IXDS4Driver.GetSampleData(int dataSet, int wl) {return GetSampleData(dataSet, wl); }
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
        /// Each call copies the patch's data as a string, so callers that loop over ScanGetCount
        /// patches get one string per patch and data set.
        /// </summary>
        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet) { return Marshal.PtrToStringAnsi(ScanGetData(patchIndex, dataSet)); }
        int IXDS4Driver.ScanGetStatus() { return ScanGetStatus(); }
        bool IXDS4Driver.ScanIsSupported() { return ScanIsSupported(); }
        bool IXDS4Driver.ScanStart() { return ScanStart(); }
        bool IXDS4Driver.SetCurrentSample(int sample) { return SetCurrentSample(sample); }
        bool IXDS4Driver.SetOption(string setting, string option) { return SetOption(setting, option); }

        /// <summary>
        /// Returns false without calling the library, so this driver always reports transforms as
        /// unsupported, whether or not it is connected.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported() { return false; }
    }
}
