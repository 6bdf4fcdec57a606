/*
 * Implements IXDS4Driver on top of the native Ci62L+RTL.dll library, with the same set of members
 * as the Ci61.dll driver. Each interface member forwards to a static extern bound to the export of
 * the same name. Integer, float and bool results pass through unchanged, and pointer results are
 * read as ANSI text. IsTransformSupported answers false on its own. The class keeps no state, so
 * two instances in one process drive the same loaded library.
 */
using System.Runtime.InteropServices;

namespace InstrumentDrivers.Ci6x
{
    /// <summary>
    /// Interface members are explicit implementations. Code holding the concrete type reaches only
    /// the public static externs, not these wrappers.
    /// </summary>
    public class Ci6200LargeRetailXDS4Driver : IXDS4Driver
    {
        #region XDS4 Ci62L+RTL.dll imports

        /// <summary>
        /// The library name, including its plus sign, is passed to the loader exactly as written.
        /// Each EntryPoint repeats its method name, so renaming a C# method does not change which
        /// export it binds to. With no CallingConvention or CharSet given, the platform defaults of
        /// Winapi and ANSI apply.
        /// </summary>
        [DllImport("Ci62L+RTL.dll", EntryPoint = "AbortCalibration")]
        public static extern bool AbortCalibration();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "Calibrate")]
        public static extern bool Calibrate();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "CalibrateStep")]
        public static extern bool CalibrateStep(string calstep);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "ClearSamples")]
        public static extern bool ClearSamples();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "Configure")]
        public static extern bool Configure();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "Connect")]
        public static extern bool Connect();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "Disconnect")]
        public static extern bool Disconnect();

        /// <summary>
        /// The result is taken as a raw pointer so the marshaler does not try to free native memory
        /// with CoTaskMemFree, as it would for a string return.
        /// </summary>
        [DllImport("Ci62L+RTL.dll", EntryPoint = "Execute")]
        public static extern System.IntPtr Execute(string cmdstring);

        /// <summary>
        /// The four value parameters travel as 32-bit unsigned integers. [Out] on outputBuffer
        /// makes the bytes written by the export appear in the caller's array once the call
        /// returns.
        /// </summary>
        [DllImport("Ci62L+RTL.dll", EntryPoint = "ExecuteBinary")]
        public static extern int ExecuteBinary(
            byte[] inputBuffer,
            uint inputLength,
            uint timeout,
            [Out] byte[] outputBuffer,
            uint outputBufferSize);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetAvailableSettings")]
        public static extern System.IntPtr GetAvailableSettings();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetCalMode")]
        public static extern System.IntPtr GetCalMode();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetCalProgress")]
        public static extern int GetCalProgress();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetCalStatus")]
        public static extern int GetCalStatus();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetCalSteps")]
        public static extern System.IntPtr GetCalSteps();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetLastErrorCode")]
        public static extern int GetLastErrorCode();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetLastErrorString")]
        public static extern System.IntPtr GetLastErrorString();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetOption")]
        public static extern System.IntPtr GetOption(string setting);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetSampleCount")]
        public static extern int GetSampleCount();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetSampleData")]
        public static extern float GetSampleData(int dataSet, int wl);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetSerialNum")]
        public static extern System.IntPtr GetSerialNum();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetSettingOptions")]
        public static extern System.IntPtr GetSettingOptions(string setting);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetSpectralData")]
        public static extern float GetSpectralData(int dataSet, int wl);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetSpectralSetCount")]
        public static extern int GetSpectralSetCount();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetSpectralSetName")]
        public static extern System.IntPtr GetSpectralSetName(int index);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetWavelengthCount")]
        public static extern int GetWavelengthCount();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "GetWavelengthValue")]
        public static extern int GetWavelengthValue(int index);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "IsConnected")]
        public static extern bool IsConnected();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "IsDataReady")]
        public static extern bool IsDataReady();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "Measure")]
        public static extern bool Measure();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "ScanAbort")]
        public static extern bool ScanAbort();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "ScanConfig")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "ScanGetCount")]
        public static extern int ScanGetCount();

        /// <summary>
        /// This export yields a pointer to text for one patch and data set, not a number.
        /// </summary>
        [DllImport("Ci62L+RTL.dll", EntryPoint = "ScanGetData")]
        public static extern System.IntPtr ScanGetData(int patchIndex, int dataSet);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "ScanGetStatus")]
        public static extern int ScanGetStatus();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "ScanIsSupported")]
        public static extern bool ScanIsSupported();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "ScanStart")]
        public static extern bool ScanStart();

        [DllImport("Ci62L+RTL.dll", EntryPoint = "SetCurrentSample")]
        public static extern bool SetCurrentSample(int sample);

        [DllImport("Ci62L+RTL.dll", EntryPoint = "SetOption")]
        public static extern bool SetOption(string setting, string option);

        #endregion
        #region IXDS4Driver methods
        bool IXDS4Driver.AbortCalibration()
        {
            // Explicit implementations are not visible by simple name inside the class, so this
            // resolves to the static extern rather than to itself.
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
            // The wrapper's parameter is named setting, but it is passed as the export's command
            // string. PtrToStringAnsi returns null when the export returns a null pointer.
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
        {
            // The two lengths are forwarded as given, and the int result is returned without being
            // interpreted.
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
            // The float comes straight from the export, with no range or error check at this
            // layer.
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

        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
        {
            // The native text is copied into a new managed string on each call.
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
        #endregion

        bool IXDS4Driver.IsTransformSupported()
        {
            // This returns false without calling into Ci62L+RTL.dll, so it neither loads the
            // library nor throws if the library is absent.
            return false;
        }
    }
}
