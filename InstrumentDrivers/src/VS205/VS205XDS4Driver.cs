/*
 * Adapts the native VS205.dll to the IXDS4Driver interface. The class has no fields, so every
 * instance drives the same state inside the one loaded library, and any required order of connect,
 * calibrate, measure and scan calls is set by the native side. Numeric and bool results pass
 * through unchanged, and pointer results are copied into managed strings. The DLL is loaded on the
 * first call, so a missing library or export shows up as DllNotFoundException or
 * EntryPointNotFoundException at that call, not when the class is constructed.
 */
using System;
using System.Runtime.InteropServices;
using SoldaTix.ProductOptions;

namespace InstrumentDrivers.VS205
{
    /// <summary>
    /// Thin pass-through to the native VS205.dll. Each IXDS4Driver member forwards to the export of
    /// the same name, and string results are copied out of native pointers as ANSI text.
    /// </summary>
    public sealed class VS205XDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// These declarations use default P/Invoke marshaling: string arguments go out as ANSI and
        /// bool is a 4-byte Win32 BOOL. Every signature must match the native export exactly, or
        /// the stack and return values are misread.
        /// </summary>
        [DllImport("VS205.dll")]
        public static extern bool AbortCalibration();
        [DllImport("VS205.dll")]
        public static extern bool Calibrate();
        [DllImport("VS205.dll")]
        public static extern bool CalibrateStep(string calstep);
        [DllImport("VS205.dll")]
        public static extern bool ClearSamples();
        [DllImport("VS205.dll")]
        public static extern bool Configure();
        /// <summary>
        /// No handle crosses the boundary in Connect, Disconnect or IsConnected, so the library
        /// itself tracks the one connection that all instances share.
        /// </summary>
        [DllImport("VS205.dll")]
        public static extern bool Connect();
        [DllImport("VS205.dll")]
        public static extern bool Disconnect();
        /// <summary>
        /// Returns a pointer, not a string, so the wrapper can copy the text while ownership of the
        /// native buffer stays with the library.
        /// </summary>
        [DllImport("VS205.dll")]
        public static extern IntPtr Execute(string cmdstring);
        /// <summary>
        /// Because of [Out], the marshaler copies whatever the native code writes into outputBuffer
        /// back into the managed array after the call.
        /// </summary>
        [DllImport("VS205.dll")]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);
        [DllImport("VS205.dll")]
        public static extern IntPtr GetAvailableSettings();
        [DllImport("VS205.dll")]
        public static extern IntPtr GetCalMode();
        [DllImport("VS205.dll")]
        public static extern int GetCalProgress();
        [DllImport("VS205.dll")]
        public static extern int GetCalStatus();
        [DllImport("VS205.dll")]
        public static extern IntPtr GetCalSteps();
        /// <summary>
        /// Errors are read through the library's own exports, not through
        /// Marshal.GetLastWin32Error, because none of these imports sets SetLastError.
        /// </summary>
        [DllImport("VS205.dll")]
        public static extern int GetLastErrorCode();
        [DllImport("VS205.dll")]
        public static extern IntPtr GetLastErrorString();
        [DllImport("VS205.dll")]
        public static extern IntPtr GetOption(string setting);
        [DllImport("VS205.dll")]
        public static extern int GetSampleCount();
        /// <summary>
        /// The float return comes back as a 4-byte value, so the native export must return a
        /// single-precision float, not a double.
        /// </summary>
        [DllImport("VS205.dll")]
        public static extern float GetSampleData(int dataSet, int wl);
        [DllImport("VS205.dll")]
        public static extern IntPtr GetSerialNum();
        [DllImport("VS205.dll")]
        public static extern IntPtr GetSettingOptions(string setting);
        [DllImport("VS205.dll")]
        public static extern float GetSpectralData(int dataSet, int wl);
        [DllImport("VS205.dll")]
        public static extern int GetSpectralSetCount();
        [DllImport("VS205.dll")]
        public static extern IntPtr GetSpectralSetName(int index);
        [DllImport("VS205.dll")]
        public static extern int GetWavelengthCount();
        /// <summary>
        /// Wavelength values come back as int, so only whole numbers are carried.
        /// </summary>
        [DllImport("VS205.dll")]
        public static extern int GetWavelengthValue(int index);
        [DllImport("VS205.dll")]
        public static extern bool IsConnected();
        [DllImport("VS205.dll")]
        public static extern bool IsDataReady();
        [DllImport("VS205.dll")]
        public static extern bool Measure();
        [DllImport("VS205.dll")]
        public static extern bool ScanAbort();
        /// <summary>
        /// patchWidth is passed as a 4-byte float and patchCount as a 4-byte int.
        /// </summary>
        [DllImport("VS205.dll")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);
        [DllImport("VS205.dll")]
        public static extern int ScanGetCount();
        [DllImport("VS205.dll")]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);
        [DllImport("VS205.dll")]
        public static extern int ScanGetStatus();
        [DllImport("VS205.dll")]
        public static extern bool ScanIsSupported();
        [DllImport("VS205.dll")]
        public static extern bool ScanStart();
        [DllImport("VS205.dll")]
        public static extern bool SetCurrentSample(int sample);
        /// <summary>
        /// Both arguments are marshaled as ANSI strings, so characters outside the current code
        /// page do not arrive unchanged.
        /// </summary>
        [DllImport("VS205.dll")]
        public static extern bool SetOption(string setting, string option);

        /// <summary>
        /// Explicit implementation lets each interface member share its name with the public static
        /// extern. Callers using IXDS4Driver reach these wrappers, and the class-qualified call
        /// inside always binds to the extern.
        /// </summary>
        bool IXDS4Driver.AbortCalibration()
        {
            return VS205XDS4Driver.AbortCalibration();
        }

        bool IXDS4Driver.Calibrate()
        {
            return VS205XDS4Driver.Calibrate();
        }

        bool IXDS4Driver.CalibrateStep(string calstep)
        {
            return VS205XDS4Driver.CalibrateStep(calstep);
        }

        bool IXDS4Driver.ClearSamples()
        {
            return VS205XDS4Driver.ClearSamples();
        }

        bool IXDS4Driver.Configure()
        {
            return VS205XDS4Driver.Configure();
        }

        bool IXDS4Driver.Connect()
        {
            return VS205XDS4Driver.Connect();
        }

        bool IXDS4Driver.Disconnect()
        {
            return VS205XDS4Driver.Disconnect();
        }

        string IXDS4Driver.Execute(string setting)
        {
            // PtrToStringAnsi gives null for a null pointer, so every string-returning member can
            // hand null to callers.
            return Marshal.PtrToStringAnsi(VS205XDS4Driver.Execute(setting));
        }

        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
        {
            // The lengths are passed unchecked, so the caller must keep inputLength within
            // inputBuffer and outputBufferSize within outputBuffer. The native side trusts these
            // values when it reads and writes.
            return VS205XDS4Driver.ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
        }

        string IXDS4Driver.GetAvailableSettings()
        {
            // The result is only copied, so a later native call may reuse the pointer's buffer.
            // That does not change the returned managed string.
            return Marshal.PtrToStringAnsi(VS205XDS4Driver.GetAvailableSettings());
        }

        string IXDS4Driver.GetCalMode()
        {
            return Marshal.PtrToStringAnsi(VS205XDS4Driver.GetCalMode());
        }

        int IXDS4Driver.GetCalProgress()
        {
            return VS205XDS4Driver.GetCalProgress();
        }

        int IXDS4Driver.GetCalStatus()
        {
            return VS205XDS4Driver.GetCalStatus();
        }

        string IXDS4Driver.GetCalSteps()
        {
            return Marshal.PtrToStringAnsi(VS205XDS4Driver.GetCalSteps());
        }

        /// <summary>
        /// GetLastErrorCode and GetLastErrorString read the same native error state. Read them
        /// before another driver call replaces that state.
        /// </summary>
        int IXDS4Driver.GetLastErrorCode()
        {
            return VS205XDS4Driver.GetLastErrorCode();
        }

        string IXDS4Driver.GetLastErrorString()
        {
            return Marshal.PtrToStringAnsi(VS205XDS4Driver.GetLastErrorString());
        }

        string IXDS4Driver.GetOption(string setting)
        {
            return Marshal.PtrToStringAnsi(VS205XDS4Driver.GetOption(setting));
        }

        int IXDS4Driver.GetSampleCount()
        {
            // The count comes straight from the library. Nothing here ties it to the sample chosen
            // with SetCurrentSample.
            return VS205XDS4Driver.GetSampleCount();
        }

        /// <summary>
        /// dataSet and wl go straight to the native library, so range checks and index meanings are
        /// its own.
        /// </summary>
        float IXDS4Driver.GetSampleData(int dataSet, int wl)
        {
            return VS205XDS4Driver.GetSampleData(dataSet, wl);
        }

        string IXDS4Driver.GetSerialNum()
        {
            return Marshal.PtrToStringAnsi(VS205XDS4Driver.GetSerialNum());
        }

        string IXDS4Driver.GetSettingOptions(string setting)
        {
            return Marshal.PtrToStringAnsi(VS205XDS4Driver.GetSettingOptions(setting));
        }

        float IXDS4Driver.GetSpectralData(int dataSet, int wl)
        {
            return VS205XDS4Driver.GetSpectralData(dataSet, wl);
        }

        int IXDS4Driver.GetSpectralSetCount()
        {
            return VS205XDS4Driver.GetSpectralSetCount();
        }

        string IXDS4Driver.GetSpectralSetName(int index)
        {
            // The index goes to the library unchecked. Its valid range, as given by
            // GetSpectralSetCount, is enforced only on the native side.
            return Marshal.PtrToStringAnsi(VS205XDS4Driver.GetSpectralSetName(index));
        }

        int IXDS4Driver.GetWavelengthCount()
        {
            return VS205XDS4Driver.GetWavelengthCount();
        }

        int IXDS4Driver.GetWavelengthValue(int index)
        {
            // index is forwarded as is. The loop bound should come from GetWavelengthCount.
            return VS205XDS4Driver.GetWavelengthValue(index);
        }

        bool IXDS4Driver.IsConnected()
        {
            return VS205XDS4Driver.IsConnected();
        }

        bool IXDS4Driver.IsDataReady()
        {
            return VS205XDS4Driver.IsDataReady();
        }

        bool IXDS4Driver.Measure()
        {
            return VS205XDS4Driver.Measure();
        }

        bool IXDS4Driver.ScanAbort()
        {
            return VS205XDS4Driver.ScanAbort();
        }

        bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth)
        {
            return VS205XDS4Driver.ScanConfig(patchCount, patchWidth);
        }

        int IXDS4Driver.ScanGetCount()
        {
            return VS205XDS4Driver.ScanGetCount();
        }

        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
        {
            // Patch data comes back as text, not as a float array, so callers must parse it
            // themselves.
            return Marshal.PtrToStringAnsi(VS205XDS4Driver.ScanGetData(patchIndex, dataSet));
        }

        int IXDS4Driver.ScanGetStatus()
        {
            return VS205XDS4Driver.ScanGetStatus();
        }

        bool IXDS4Driver.ScanIsSupported()
        {
            return VS205XDS4Driver.ScanIsSupported();
        }

        bool IXDS4Driver.ScanStart()
        {
            // Only the native call's bool result is reported. Progress and the final status come
            // from ScanGetStatus and ScanGetCount, not from this return value.
            return VS205XDS4Driver.ScanStart();
        }

        bool IXDS4Driver.SetCurrentSample(int sample)
        {
            return VS205XDS4Driver.SetCurrentSample(sample);
        }

        bool IXDS4Driver.SetOption(string setting, string option)
        {
            // The bool result is the native result unchanged. On false, the reason is available
            // from GetLastErrorCode or GetLastErrorString.
            return VS205XDS4Driver.SetOption(setting, option);
        }

        /// <summary>
        /// Transforms are never offered through this driver, whatever the native library supports.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported()
        {
            // No native export is called here, so this holds even when the library is missing.
            return false;
        }
    }
}
