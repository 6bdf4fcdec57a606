using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.MR552
{
    /// <summary>
    /// Exposes the native 552.dll library through the IXDS4Driver interface. Each export is
    /// declared as a public static extern, and each interface member is an explicit implementation
    /// that forwards to the extern with the same name. Exports that return IntPtr are treated as
    /// pointers to ANSI text and are copied into managed strings with Marshal.PtrToStringAnsi.
    /// Boolean and integer results are passed through unchanged, so any error detail comes from the
    /// separate GetLastErrorCode and GetLastErrorString exports. IsTransformSupported is the one
    /// member not backed by the library.
    /// </summary>
    public class Mr552XDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// These declarations use the default DllImport settings. Strings are therefore marshaled
        /// as ANSI text, and bool returns are read as 4-byte Win32 BOOL values.
        /// </summary>
        [DllImport("552.dll")] public static extern bool AbortCalibration();
        [DllImport("552.dll")] public static extern bool Calibrate();
        [DllImport("552.dll")] public static extern bool CalibrateStep(string calstep);
        [DllImport("552.dll")] public static extern bool ClearSamples();
        [DllImport("552.dll")] public static extern bool Configure();
        [DllImport("552.dll")] public static extern bool Connect();
        [DllImport("552.dll")] public static extern bool Disconnect();
        /// <summary>
        /// Returns a pointer to the library's reply text rather than a managed string. The matching
        /// interface member performs the copy.
        /// </summary>
        [DllImport("552.dll")] public static extern IntPtr Execute(string cmdstring);
        /// <summary>
        /// The [Out] attribute makes the marshaler copy what the native code writes back into the
        /// managed outputBuffer. outputBufferSize tells the library how much room that buffer has.
        /// </summary>
        [DllImport("552.dll")] public static extern Int32 ExecuteBinary(byte[] inputBuffer, UInt32 inputLength, UInt32 timeout, [Out] byte[] outputBuffer, UInt32 outputBufferSize);
        [DllImport("552.dll")] public static extern IntPtr GetAvailableSettings();
        [DllImport("552.dll")] public static extern IntPtr GetCalMode();
        [DllImport("552.dll")] public static extern Int32 GetCalProgress();
        [DllImport("552.dll")] public static extern Int32 GetCalStatus();
        [DllImport("552.dll")] public static extern IntPtr GetCalSteps();
        [DllImport("552.dll")] public static extern Int32 GetLastErrorCode();
        [DllImport("552.dll")] public static extern IntPtr GetLastErrorString();
        [DllImport("552.dll")] public static extern IntPtr GetOption(string setting);
        [DllImport("552.dll")] public static extern Int32 GetSampleCount();
        [DllImport("552.dll")] public static extern Single GetSampleData(Int32 dataSet, Int32 wl);
        [DllImport("552.dll")] public static extern IntPtr GetSerialNum();
        [DllImport("552.dll")] public static extern IntPtr GetSettingOptions(string setting);
        [DllImport("552.dll")] public static extern Single GetSpectralData(Int32 dataSet, Int32 wl);
        [DllImport("552.dll")] public static extern Int32 GetSpectralSetCount();
        [DllImport("552.dll")] public static extern IntPtr GetSpectralSetName(Int32 index);
        [DllImport("552.dll")] public static extern Int32 GetWavelengthCount();
        [DllImport("552.dll")] public static extern Int32 GetWavelengthValue(Int32 index);
        [DllImport("552.dll")] public static extern Boolean IsConnected();
        [DllImport("552.dll")] public static extern Boolean IsDataReady();
        [DllImport("552.dll")] public static extern Boolean Measure();
        [DllImport("552.dll")] public static extern Boolean ScanAbort();
        [DllImport("552.dll")] public static extern Boolean ScanConfig(Int32 patchCount, Single patchWidth);
        [DllImport("552.dll")] public static extern Int32 ScanGetCount();
        [DllImport("552.dll")] public static extern IntPtr ScanGetData(Int32 patchIndex, Int32 dataSet);
        [DllImport("552.dll")] public static extern Int32 ScanGetStatus();
        [DllImport("552.dll")] public static extern Boolean ScanIsSupported();
        [DllImport("552.dll")] public static extern Boolean ScanStart();
        [DllImport("552.dll")] public static extern Boolean SetCurrentSample(Int32 sample);
        [DllImport("552.dll")] public static extern Boolean SetOption(string setting, string option);

        /// <summary>
        /// Because this member is an explicit implementation, the simple name AbortCalibration
        /// inside it binds to the static extern and not to itself, so the call does not recurse.
        /// The same holds for every forwarding member below.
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

        string IXDS4Driver.Execute(string setting)
        {
            // A zero pointer returned by the library comes back as null rather than an empty
            // string.
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        /// <summary>
        /// The length arguments are forwarded separately from the arrays. The caller must keep
        /// inputLength and outputBufferSize within the actual sizes of inputBuffer and
        /// outputBuffer.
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
            // Returns a single float per call, so reading a whole curve takes one call for each
            // value of wl.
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
            // The index is passed unchanged, so the caller must keep it below
            // GetSpectralSetCount().
            return Marshal.PtrToStringAnsi(GetSpectralSetName(index));
        }

        int IXDS4Driver.GetWavelengthCount()
        {
            return GetWavelengthCount();
        }

        int IXDS4Driver.GetWavelengthValue(int index)
        {
            // The index is passed unchanged, so the caller must keep it below
            // GetWavelengthCount().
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
            // The patch count and width are forwarded as given, with no range checks on this side.
            return ScanConfig(patchCount, patchWidth);
        }

        int IXDS4Driver.ScanGetCount()
        {
            return ScanGetCount();
        }

        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
        {
            // Scan results arrive as text for each patch and data set, so any parsing into numbers
            // is left to the caller.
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
        /// This member has no export among the declarations above, and it always answers false for
        /// this instrument.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported()
        {
            return false;
        }
    }
}
