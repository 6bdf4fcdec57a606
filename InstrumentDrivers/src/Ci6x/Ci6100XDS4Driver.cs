/*
 * Exposes the instrument functions of the native Ci61.dll library through the IXDS4Driver
 * interface, one interface member per export of the same name. Each interface method passes its
 * arguments straight to the matching static extern and returns the result unchanged. Exports that
 * return text hand back a raw pointer, which is turned into a managed string with
 * Marshal.PtrToStringAnsi. IsTransformSupported is the one member that never calls the library.
 * The class has no fields, so any connection, calibration or sample state lives inside the loaded
 * library and is shared by every instance in the process.
 */
using System;
using System.Runtime.InteropServices;


namespace InstrumentDrivers.Ci6x
{
    /// <summary>
    /// The interface is implemented explicitly, so its members can only be reached through an
    /// IXDS4Driver reference. The public static externs of the same names stay directly callable on
    /// the class and touch the same native state.
    /// </summary>
    public class Ci6100XDS4Driver : IXDS4Driver
    {
        #region XDS4 Ci61.dll imports

        /// <summary>
        /// These declarations set no CallingConvention or CharSet, so they use the platform
        /// defaults: Winapi calling convention and ANSI strings. A bool return is marshaled as a
        /// 4-byte Win32 BOOL, where any nonzero value reads as true. The library is loaded on the
        /// first call to any of these methods. A missing DLL raises DllNotFoundException at that
        /// call, and a missing export raises EntryPointNotFoundException.
        /// </summary>
        [DllImport("Ci61.dll", EntryPoint = "AbortCalibration")]
        public static extern bool AbortCalibration();

        [DllImport("Ci61.dll", EntryPoint = "Calibrate")]
        public static extern bool Calibrate();

        /// <summary>
        /// The string argument is sent as a null-terminated ANSI char pointer, and a null string is
        /// sent as a null pointer.
        /// </summary>
        [DllImport("Ci61.dll", EntryPoint = "CalibrateStep")]
        public static extern bool CalibrateStep(string calstep);

        [DllImport("Ci61.dll", EntryPoint = "ClearSamples")]
        public static extern bool ClearSamples();

        [DllImport("Ci61.dll", EntryPoint = "Configure")]
        public static extern bool Configure();

        [DllImport("Ci61.dll", EntryPoint = "Connect")]
        public static extern bool Connect();

        [DllImport("Ci61.dll", EntryPoint = "Disconnect")]
        public static extern bool Disconnect();

        /// <summary>
        /// The return is declared as IntPtr rather than string. With a string return type, the
        /// marshaler would take ownership of the buffer and free it with CoTaskMemFree. Here the
        /// pointer is only read by the wrapper below.
        /// </summary>
        [DllImport("Ci61.dll", EntryPoint = "Execute")]
        public static extern System.IntPtr Execute(string cmdstring);

        /// <summary>
        /// The caller allocates outputBuffer. [Out] makes the marshaler copy whatever the native
        /// side writes back into that managed array after the call.
        /// </summary>
        [DllImport("Ci61.dll", EntryPoint = "ExecuteBinary")]
        public static extern int ExecuteBinary(
            byte[] inputBuffer,
            uint inputLength,
            uint timeout,
            [Out]  byte[] outputBuffer,
            uint outputBufferSize);

        [DllImport("Ci61.dll", EntryPoint = "GetAvailableSettings")]
        public static extern System.IntPtr GetAvailableSettings();

        [DllImport("Ci61.dll", EntryPoint = "GetCalMode")]
        public static extern System.IntPtr GetCalMode();

        [DllImport("Ci61.dll", EntryPoint = "GetCalProgress")]
        public static extern int GetCalProgress();

        [DllImport("Ci61.dll", EntryPoint = "GetCalStatus")]
        public static extern int GetCalStatus();

        [DllImport("Ci61.dll", EntryPoint = "GetCalSteps")]
        public static extern System.IntPtr GetCalSteps();

        [DllImport("Ci61.dll", EntryPoint = "GetLastErrorCode")]
        public static extern int GetLastErrorCode();

        [DllImport("Ci61.dll", EntryPoint = "GetLastErrorString")]
        public static extern System.IntPtr GetLastErrorString();

        [DllImport("Ci61.dll", EntryPoint = "GetOption")]
        public static extern System.IntPtr GetOption(string setting);

        [DllImport("Ci61.dll", EntryPoint = "GetSampleCount")]
        public static extern int GetSampleCount();

        [DllImport("Ci61.dll", EntryPoint = "GetSampleData")]
        public static extern float GetSampleData(int dataSet, int wl);

        [DllImport("Ci61.dll", EntryPoint = "GetSerialNum")]
        public static extern System.IntPtr GetSerialNum();

        [DllImport("Ci61.dll", EntryPoint = "GetSettingOptions")]
        public static extern System.IntPtr GetSettingOptions(string setting);

        [DllImport("Ci61.dll", EntryPoint = "GetSpectralData")]
        public static extern float GetSpectralData(int dataSet, int wl);

        [DllImport("Ci61.dll", EntryPoint = "GetSpectralSetCount")]
        public static extern int GetSpectralSetCount();

        [DllImport("Ci61.dll", EntryPoint = "GetSpectralSetName")]
        public static extern System.IntPtr GetSpectralSetName(int index);

        [DllImport("Ci61.dll", EntryPoint = "GetWavelengthCount")]
        public static extern int GetWavelengthCount();

        [DllImport("Ci61.dll", EntryPoint = "GetWavelengthValue")]
        public static extern int GetWavelengthValue(int index);

        [DllImport("Ci61.dll", EntryPoint = "IsConnected")]
        public static extern bool IsConnected();

        [DllImport("Ci61.dll", EntryPoint = "IsDataReady")]
        public static extern bool IsDataReady();

        [DllImport("Ci61.dll", EntryPoint = "Measure")]
        public static extern bool Measure();

        [DllImport("Ci61.dll", EntryPoint = "ScanAbort")]
        public static extern bool ScanAbort();

        [DllImport("Ci61.dll", EntryPoint = "ScanConfig")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);

        [DllImport("Ci61.dll", EntryPoint = "ScanGetCount")]
        public static extern int ScanGetCount();

        /// <summary>
        /// Unlike GetSampleData and GetSpectralData, which return one float, scan data comes back
        /// as text through a pointer.
        /// </summary>
        [DllImport("Ci61.dll", EntryPoint = "ScanGetData")]
        public static extern System.IntPtr ScanGetData(int patchIndex, int dataSet);

        [DllImport("Ci61.dll", EntryPoint = "ScanGetStatus")]
        public static extern int ScanGetStatus();

        [DllImport("Ci61.dll", EntryPoint = "ScanIsSupported")]
        public static extern bool ScanIsSupported();

        [DllImport("Ci61.dll", EntryPoint = "ScanStart")]
        public static extern bool ScanStart();

        [DllImport("Ci61.dll", EntryPoint = "SetCurrentSample")]
        public static extern bool SetCurrentSample(int sample);

        [DllImport("Ci61.dll", EntryPoint = "SetOption")]
        public static extern bool SetOption(string setting, string option);
        #endregion

        #region IXDS4Driver methods
        bool IXDS4Driver.AbortCalibration()
        {
            // Inside an explicit interface implementation, the member cannot be called by its
            // simple name. This call therefore binds to the static extern above and does not
            // recurse, and every wrapper in this region relies on that.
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
            // PtrToStringAnsi copies bytes up to the first zero byte into a new managed string. If
            // the export returns a null pointer, the result is null rather than an empty string.
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

         int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout,
            byte[] outputBuffer, uint outputBufferSize)
        {
            // Both lengths reach the native side exactly as the caller passed them. They are not
            // taken from the arrays' Length.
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

         string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
        {
            // A separate string is built for each (patchIndex, dataSet) pair requested.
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
            // The constant is returned without loading Ci61.dll, so this member answers even when
            // the library cannot be found.
            return false;
        }

    }
}
