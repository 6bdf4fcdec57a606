/*
 * Wraps a native instrument library behind the IXDS4Driver interface. Each interface method except
 * IsTransformSupported calls the static extern of the same name, declared further down and bound
 * to the library named by dllName, and passes its arguments and result through unchanged. Native
 * string results come back as pointers. Execute copies its result byte by byte up to the first
 * zero and decodes it as UTF-8. The other string-returning methods read their results as ANSI
 * through Marshal.PtrToStringAnsi. The instance holds no state of its own, so all instances reach
 * the same native library.
 */
namespace InstrumentDrivers.VS3100
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;

    /// <summary>
    /// This is a member of the software development kit for the VS3100 spectrophotometer.
    /// </summary>
    public sealed class VS3100XDS4Driver : IXDS4Driver
    {
        #region IXDS4Driver


        /// <summary>
        /// These are explicit interface implementations, so they can only be called through an
        /// IXDS4Driver reference. The public static externs with the same names are separate
        /// members that anyone can call directly.
        /// </summary>
        bool IXDS4Driver.AbortCalibration()
        {
            return VS3100XDS4Driver.AbortCalibration();
        }


        bool IXDS4Driver.Calibrate()
        {
            return VS3100XDS4Driver.Calibrate();
        }


        /// <summary>
        /// With DllImport's default marshaling, calstep reaches the native side as a NUL-terminated
        /// ANSI string.
        /// </summary>
        bool IXDS4Driver.CalibrateStep(string calstep)
        {
            return VS3100XDS4Driver.CalibrateStep(calstep);
        }


        bool IXDS4Driver.ClearSamples()
        {
            return VS3100XDS4Driver.ClearSamples();
        }


        bool IXDS4Driver.Configure()
        {
            return VS3100XDS4Driver.Configure();
        }


        bool IXDS4Driver.Connect()
        {
            return VS3100XDS4Driver.Connect();
        }


        bool IXDS4Driver.Disconnect()
        {
            return VS3100XDS4Driver.Disconnect();
        }


        /// <summary>
        /// Unlike the other string methods, this one decodes the native result as UTF-8 rather than
        /// ANSI.
        /// </summary>
        string IXDS4Driver.Execute(string command)
        {
            // The loop expects a non-null pointer to a buffer that ends in a zero byte, and it has
            // no length limit of its own.
            IntPtr ptr = VS3100XDS4Driver.Execute(command);
            // A capacity of 100 is only the starting size, and the list grows for longer replies.
            List<Byte> list = new List<Byte>(100);
            int index = 0;

            while (true)
            {
                // The post-increment reads offset 0, then 1, and so on. For native bytes 0x4F 0x4B
                // 0x00, it adds the first two bytes and stops at offset 2.
                byte b = Marshal.ReadByte(ptr, index++);
                if (b == 0)
                {
                    break;
                }

                list.Add(b);
            }

            byte[] buffer = list.ToArray();
            // Taking the collected bytes through UTF-8 keeps multi-byte characters intact, so the
            // example bytes 0x4F 0x4B decode to "OK". If the first byte is zero, the result is an
            // empty string.
            return Encoding.UTF8.GetString(buffer);
        }


        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
        {
            // The native side writes into outputBuffer, and the [Out] attribute on the extern
            // copies those bytes back into the caller's array. The int result goes back to the
            // caller unchanged.
            return VS3100XDS4Driver.ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
        }


        string IXDS4Driver.GetAvailableSettings()
        {
            IntPtr objPtr = VS3100XDS4Driver.GetAvailableSettings();
            // PtrToStringAnsi copies characters up to the first NUL into a new managed string, and
            // it returns null when the pointer is IntPtr.Zero.
            return Marshal.PtrToStringAnsi(objPtr);
        }


        string IXDS4Driver.GetCalMode()
        {
            IntPtr objPtr = VS3100XDS4Driver.GetCalMode();
            return Marshal.PtrToStringAnsi(objPtr);
        }


        int IXDS4Driver.GetCalProgress()
        {
            return VS3100XDS4Driver.GetCalProgress();
        }


        int IXDS4Driver.GetCalStatus()
        {
            return VS3100XDS4Driver.GetCalStatus();
        }


        string IXDS4Driver.GetCalSteps()
        {
            IntPtr objPtr = VS3100XDS4Driver.GetCalSteps();
            return Marshal.PtrToStringAnsi(objPtr);
        }


        int IXDS4Driver.GetLastErrorCode()
        {
            return VS3100XDS4Driver.GetLastErrorCode();
        }


        string IXDS4Driver.GetLastErrorString()
        {
            IntPtr objPtr = VS3100XDS4Driver.GetLastErrorString();
            return Marshal.PtrToStringAnsi(objPtr);
        }


        string IXDS4Driver.GetOption(string setting)
        {
            IntPtr objPtr = VS3100XDS4Driver.GetOption(setting);
            return Marshal.PtrToStringAnsi(objPtr);
        }


        int IXDS4Driver.GetSampleCount()
        {
            return VS3100XDS4Driver.GetSampleCount();
        }


        /// <summary>
        /// dataSet and wl go to the native call without any range check here, so any validation is
        /// left to the library.
        /// </summary>
        float IXDS4Driver.GetSampleData(int dataSet, int wl)
        {
            return VS3100XDS4Driver.GetSampleData(dataSet, wl);
        }


        string IXDS4Driver.GetSerialNum()
        {
            IntPtr objPtr = VS3100XDS4Driver.GetSerialNum();
            return Marshal.PtrToStringAnsi(objPtr);
        }


        string IXDS4Driver.GetSettingOptions(string setting)
        {
            IntPtr objPtr = VS3100XDS4Driver.GetSettingOptions(setting);
            return Marshal.PtrToStringAnsi(objPtr);
        }


        float IXDS4Driver.GetSpectralData(int dataSet, int wl)
        {
            return VS3100XDS4Driver.GetSpectralData(dataSet, wl);
        }


        int IXDS4Driver.GetSpectralSetCount()
        {
            return VS3100XDS4Driver.GetSpectralSetCount();
        }


        string IXDS4Driver.GetSpectralSetName(int index)
        {
            IntPtr objPtr = VS3100XDS4Driver.GetSpectralSetName(index);
            return Marshal.PtrToStringAnsi(objPtr);
        }


        int IXDS4Driver.GetWavelengthCount()
        {
            return VS3100XDS4Driver.GetWavelengthCount();
        }


        /// <summary>
        /// The wavelength comes back as an int. The index is not checked against GetWavelengthCount
        /// here.
        /// </summary>
        int IXDS4Driver.GetWavelengthValue(int index)
        {
            return VS3100XDS4Driver.GetWavelengthValue(index);
        }


        bool IXDS4Driver.IsConnected()
        {
            return VS3100XDS4Driver.IsConnected();
        }


        bool IXDS4Driver.IsDataReady()
        {
            return VS3100XDS4Driver.IsDataReady();
        }


        bool IXDS4Driver.Measure()
        {
            return VS3100XDS4Driver.Measure();
        }


        bool IXDS4Driver.ScanAbort()
        {
            return VS3100XDS4Driver.ScanAbort();
        }


        bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth)
        {
            return VS3100XDS4Driver.ScanConfig(patchCount, patchWidth);
        }


        int IXDS4Driver.ScanGetCount()
        {
            return VS3100XDS4Driver.ScanGetCount();
        }


        /// <summary>
        /// The patch data comes back as a single ANSI string, not as numbers, so callers have to
        /// parse it themselves.
        /// </summary>
        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
        {
            IntPtr objPtr = VS3100XDS4Driver.ScanGetData(patchIndex, dataSet);
            return Marshal.PtrToStringAnsi(objPtr);
        }


        int IXDS4Driver.ScanGetStatus()
        {
            return VS3100XDS4Driver.ScanGetStatus();
        }


        bool IXDS4Driver.ScanIsSupported()
        {
            return VS3100XDS4Driver.ScanIsSupported();
        }


        bool IXDS4Driver.ScanStart()
        {
            return VS3100XDS4Driver.ScanStart();
        }


        bool IXDS4Driver.SetCurrentSample(int sample)
        {
            return VS3100XDS4Driver.SetCurrentSample(sample);
        }


        bool IXDS4Driver.SetOption(string setting, string option)
        {
            return VS3100XDS4Driver.SetOption(setting, option);
        }

        /// <summary>
        /// VS3100Driver offers no transforms (its transform list is empty), so this is false.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported()
        {
            return false;
        }

        #endregion


        #region Native methods
        /// <summary>
        /// By default a bool return is marshaled as a 4-byte Win32 BOOL, where any nonzero value is
        /// true, and string parameters in these declarations go out as ANSI.
        /// </summary>
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "AbortCalibration")]
        public static extern bool AbortCalibration();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "Calibrate")]
        public static extern bool Calibrate();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "CalibrateStep")]
        public static extern bool CalibrateStep(string calstep);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "ClearSamples")]
        public static extern bool ClearSamples();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "Configure")]
        public static extern bool Configure();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "Connect")]
        public static extern bool Connect();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "Disconnect")]
        public static extern bool Disconnect();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "Execute")]
        public static extern IntPtr Execute(string cmdstring);
        /// <summary>
        /// inputBuffer is only passed in, while the [Out] attribute on outputBuffer makes the
        /// marshaler copy data back after the call. The two uint lengths are passed as they stand
        /// and not checked against the arrays.
        /// </summary>
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "ExecuteBinary")]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetAvailableSettings")]
        public static extern IntPtr GetAvailableSettings();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetCalMode")]
        public static extern IntPtr GetCalMode();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetCalProgress")]
        public static extern int GetCalProgress();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetCalStatus")]
        public static extern int GetCalStatus();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetCalSteps")]
        public static extern IntPtr GetCalSteps();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetLastErrorCode")]
        public static extern int GetLastErrorCode();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetLastErrorString")]
        public static extern IntPtr GetLastErrorString();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetOption")]
        public static extern IntPtr GetOption(string setting);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetSampleCount")]
        public static extern int GetSampleCount();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetSampleData")]
        public static extern float GetSampleData(int dataSet, int wl);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetSerialNum")]
        public static extern IntPtr GetSerialNum();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetSettingOptions")]
        public static extern IntPtr GetSettingOptions(string setting);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetSpectralData")]
        public static extern float GetSpectralData(int dataSet, int wl);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetSpectralSetCount")]
        public static extern int GetSpectralSetCount();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetSpectralSetName")]
        public static extern IntPtr GetSpectralSetName(int index);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetWavelengthCount")]
        public static extern int GetWavelengthCount();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "GetWavelengthValue")]
        public static extern int GetWavelengthValue(int index);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "IsConnected")]
        public static extern bool IsConnected();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "IsDataReady")]
        public static extern bool IsDataReady();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "Measure")]
        public static extern bool Measure();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "ScanAbort")]
        public static extern bool ScanAbort();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "ScanConfig")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "ScanGetCount")]
        public static extern int ScanGetCount();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "ScanGetData")]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "ScanGetStatus")]
        public static extern int ScanGetStatus();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "ScanIsSupported")]
        public static extern bool ScanIsSupported();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "ScanStart")]
        public static extern bool ScanStart();
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "SetCurrentSample")]
        public static extern bool SetCurrentSample(int sample);
        [DllImport(VS3100XDS4Driver.dllName, EntryPoint = "SetOption")]
        public static extern bool SetOption(string setting, string option);
        #endregion
        /// <summary>
        /// The name must be a constant because attribute arguments must be known at compile time.
        /// The library is loaded when the first extern is called, so a missing file raises
        /// DllNotFoundException then, not when the driver is created.
        /// </summary>
        private const string dllName = "VS3x00.dll";
    }
}
