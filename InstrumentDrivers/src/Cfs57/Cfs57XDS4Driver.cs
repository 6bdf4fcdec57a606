/*
 * Binds a native instrument library through P/Invoke and exposes it as an IXDS4Driver. Each static
 * extern maps one exported function by name with default marshalling. The explicit interface
 * members forward to those externs, and turn returned char pointers into managed strings with
 * Marshal.PtrToStringAnsi. The class has no fields, so all instances call the same exports and
 * share whatever state the library keeps.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.Cfs57 //Purpose: Exposed dll methods that we can call from C#                        
{
    public class Cfs57XDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// Default DllImport settings apply: the library is found by file name when it is first
        /// called, strings go out as ANSI, and bool results come back as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("CFS57.dll")]
        public static extern bool AbortCalibration();

        [DllImport("CFS57.dll")]
        public static extern bool Calibrate();

        [DllImport("CFS57.dll")]
        public static extern bool CalibrateStep(string calstep);

        [DllImport("CFS57.dll")]
        public static extern bool ClearSamples();

        [DllImport("CFS57.dll")]
        public static extern bool Configure();

        [DllImport("CFS57.dll")]
        public static extern bool Connect();

        [DllImport("CFS57.dll")]
        public static extern bool Disconnect();

        /// <summary>
        /// Returns a pointer to a native ANSI string. The interface wrapper converts it to a
        /// managed string and frees nothing, so the native side keeps ownership of that memory.
        /// </summary>
        [DllImport("CFS57.dll")]
        public static extern IntPtr Execute(string cmdstring);

        /// <summary>
        /// Raw byte exchange. The [Out] attribute lets the callee's writes to outputBuffer reach
        /// the managed array, and the int result is passed back unchanged.
        /// </summary>
        [DllImport("CFS57.dll")]
        public static extern int ExecuteBinary(byte[] inputBuffer, UInt32 inputLength, UInt32 timeout, [Out] byte[] outputBuffer, UInt32 outputBufferSize);

        [DllImport("CFS57.dll")]
        public static extern IntPtr GetAvailableSettings();

        [DllImport("CFS57.dll")]
        public static extern IntPtr GetCalMode();

        [DllImport("CFS57.dll")]
        public static extern int GetCalProgress();

        /// <summary>
        /// Plain int status. Cfs57Driver treats any non-zero value as calibration required.
        /// </summary>
        [DllImport("CFS57.dll")]
        public static extern int GetCalStatus();

        /// <summary>
        /// Steps come back as one semicolon-separated string, which the driver splits and matches
        /// against enum names.
        /// </summary>
        [DllImport("CFS57.dll")]
        public static extern IntPtr GetCalSteps();

        [DllImport("CFS57.dll")]
        public static extern int GetLastErrorCode();

        [DllImport("CFS57.dll")]
        public static extern IntPtr GetLastErrorString();

        [DllImport("CFS57.dll")]
        public static extern IntPtr GetOption(string setting);

        [DllImport("CFS57.dll")]
        public static extern int GetSampleCount();

        [DllImport("CFS57.dll")]
        public static extern float GetSampleData(int dataSet, int wl);

        [DllImport("CFS57.dll")]
        public static extern IntPtr GetSerialNum();

        /// <summary>
        /// Also semicolon-separated; Connect splits it to get the connection methods it will probe.
        /// </summary>
        [DllImport("CFS57.dll")]
        public static extern IntPtr GetSettingOptions(string setting);

        [DllImport("CFS57.dll")]
        public static extern float GetSpectralData(int dataSet, int wl);

        [DllImport("CFS57.dll")]
        public static extern int GetSpectralSetCount();

        [DllImport("CFS57.dll")]
        public static extern IntPtr GetSpectralSetName(int index);

        [DllImport("CFS57.dll")]
        public static extern int GetWavelengthCount();

        /// <summary>
        /// The wavelength at an index, as an integer. The driver pairs it with GetSpectralData at
        /// the same index to build each curve point.
        /// </summary>
        [DllImport("CFS57.dll")]
        public static extern int GetWavelengthValue(int index);

        [DllImport("CFS57.dll")]
        public static extern bool IsConnected();

        [DllImport("CFS57.dll")]
        public static extern bool IsDataReady();

        [DllImport("CFS57.dll")]
        public static extern bool Measure();

        [DllImport("CFS57.dll")]
        public static extern bool ScanAbort();

        [DllImport("CFS57.dll")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);

        [DllImport("CFS57.dll")]
        public static extern int ScanGetCount();

        [DllImport("CFS57.dll")]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);

        [DllImport("CFS57.dll")]
        public static extern int ScanGetStatus();

        [DllImport("CFS57.dll")]
        public static extern bool ScanIsSupported();

        [DllImport("CFS57.dll")]
        public static extern bool ScanStart();

        [DllImport("CFS57.dll")]
        public static extern bool SetCurrentSample(int sample);

        [DllImport("CFS57.dll")]
        public static extern bool SetOption(string setting, string option);

        /// <summary>
        /// Explicit interface implementations. Because the externs have the same names, these
        /// members are reachable only through an IXDS4Driver reference, and each forwards its
        /// arguments unchanged.
        /// </summary>
        bool IXDS4Driver.AbortCalibration()
        {
            return AbortCalibration();
        }

        bool IXDS4Driver.Calibrate()
        {
            return Calibrate();
        }

        bool IXDS4Driver.CalibrateStep(String calstep)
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

        String IXDS4Driver.Execute(String setting)
        {
            // PtrToStringAnsi returns null for a null pointer, so a missing reply reaches the
            // caller as null rather than as an exception. The driver's Execute treats that as a
            // failure.
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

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

        String IXDS4Driver.GetCalSteps()
        {
            return Marshal.PtrToStringAnsi(GetCalSteps());
        }

        int IXDS4Driver.GetLastErrorCode()
        {
            return GetLastErrorCode();
        }

        String IXDS4Driver.GetLastErrorString()
        {
            // The error text comes from the library's last-error slot, so it describes whichever
            // native call failed most recently.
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

        String IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
        {
            // Scan data for each patch and data set comes back as text, converted the same way as
            // the other string results.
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

        bool IXDS4Driver.IsTransformSupported()
        {
            // Answered here without a native call, so transforms always report unsupported through
            // this binding.
            return false;
        }
    }
}
