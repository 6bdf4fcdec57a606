/*
 * Wraps the exports of Ci4200.dll behind IXDS4Driver in the same shape as Ci4100XDS4Driver,
 * differing only in the DLL each extern is bound to. Because the two classes name different
 * libraries, both can be loaded in one process without their native state mixing. Calls flow from
 * the interface member to the same-named static extern, with IntPtr results copied into managed
 * strings on the way back. The class holds no fields, so instances are interchangeable and
 * everything stateful sits in the native library. IsTransformSupported answers false without a
 * native call.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.Ci4x00
{
    /// <summary>
    /// Defines entry-points in Ci4200.dll.
    /// </summary>
    public class Ci4200XDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// With the default DllImport settings, strings go out as ANSI and bool returns are read as
        /// a 4-byte BOOL where any nonzero value is true. Ci4200.dll is resolved lazily: nothing is
        /// loaded until one of these methods first runs, and a missing library or entry point
        /// throws at that call.
        /// </summary>
        [DllImport("Ci4200.dll")]
        public static extern bool AbortCalibration();
        [DllImport("Ci4200.dll")]
        public static extern bool Calibrate();
        [DllImport("Ci4200.dll")]
        public static extern bool CalibrateStep(string calstep);
        [DllImport("Ci4200.dll")]
        public static extern bool ClearSamples();
        [DllImport("Ci4200.dll")]
        public static extern bool Configure();
        [DllImport("Ci4200.dll")]
        public static extern bool Connect();
        [DllImport("Ci4200.dll")]
        public static extern bool Disconnect();
        /// <summary>
        /// The IntPtr is a native null-terminated string. Direct callers of this public static must
        /// convert it themselves. The interface member does this with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("Ci4200.dll")]
        public static extern IntPtr Execute(string cmdstring);
        /// <summary>
        /// The DLL sees only pointers into the arrays, so both length arguments must stay within
        /// the real array lengths. [Out] ensures bytes the DLL writes into outputBuffer are visible
        /// to the caller afterward.
        /// </summary>
        [DllImport("Ci4200.dll")]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out]byte[] outputBuffer, uint outputBufferSize);
        [DllImport("Ci4200.dll")]
        public static extern IntPtr GetAvailableSettings();
        [DllImport("Ci4200.dll")]
        public static extern IntPtr GetCalMode();
        [DllImport("Ci4200.dll")]
        public static extern int GetCalProgress();
        [DllImport("Ci4200.dll")]
        public static extern int GetCalStatus();
        [DllImport("Ci4200.dll")]
        public static extern IntPtr GetCalSteps();
        [DllImport("Ci4200.dll")]
        public static extern int GetLastErrorCode();
        [DllImport("Ci4200.dll")]
        public static extern IntPtr GetLastErrorString();
        [DllImport("Ci4200.dll")]
        public static extern IntPtr GetOption(string setting);
        [DllImport("Ci4200.dll")]
        public static extern int GetSampleCount();
        /// <summary>
        /// Returns a float by value, with dataSet and wl passed through unchecked, so range rules
        /// are whatever the DLL enforces.
        /// </summary>
        [DllImport("Ci4200.dll")]
        public static extern float GetSampleData(int dataSet, int wl);
        [DllImport("Ci4200.dll")]
        public static extern IntPtr GetSerialNum();
        [DllImport("Ci4200.dll")]
        public static extern IntPtr GetSettingOptions(string setting);
        [DllImport("Ci4200.dll")]
        public static extern float GetSpectralData(int dataSet, int wl);
        [DllImport("Ci4200.dll")]
        public static extern int GetSpectralSetCount();
        [DllImport("Ci4200.dll")]
        public static extern IntPtr GetSpectralSetName(int index);
        [DllImport("Ci4200.dll")]
        public static extern int GetWavelengthCount();
        [DllImport("Ci4200.dll")]
        public static extern int GetWavelengthValue(int index);
        [DllImport("Ci4200.dll")]
        public static extern bool IsConnected();
        [DllImport("Ci4200.dll")]
        public static extern bool IsDataReady();
        [DllImport("Ci4200.dll")]
        public static extern bool Measure();
        [DllImport("Ci4200.dll")]
        public static extern bool ScanAbort();
        [DllImport("Ci4200.dll")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);
        [DllImport("Ci4200.dll")]
        public static extern int ScanGetCount();
        [DllImport("Ci4200.dll")]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);
        [DllImport("Ci4200.dll")]
        public static extern int ScanGetStatus();
        [DllImport("Ci4200.dll")]
        public static extern bool ScanIsSupported();
        [DllImport("Ci4200.dll")]
        public static extern bool ScanStart();
        [DllImport("Ci4200.dll")]
        public static extern bool SetCurrentSample(int sample);
        [DllImport("Ci4200.dll")]
        public static extern bool SetOption(string setting, string option);
        
        /// <summary>
        /// Explicit interface members are not reachable by simple name inside the class. The call
        /// below therefore binds to the static extern, which keeps this and each later forwarding
        /// member from recursing.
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
        /// PtrToStringAnsi makes an immediate managed copy up to the first null byte and returns
        /// null if the DLL hands back a null pointer. The argument is named setting here but is
        /// passed as the native command string.
        /// </summary>
        string IXDS4Driver.Execute(string setting)
        {
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        int IXDS4Driver.ExecuteBinary(Byte[] inputBuffer, uint inputLength, uint timeout, Byte[] outputBuffer, uint outputBufferSize)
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

        /// <summary>
        /// Forwarded without conversion. A float result needs no marshaling beyond the return value
        /// itself.
        /// </summary>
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

        /// <summary>
        /// patchCount goes out as a 32-bit int and patchWidth as a 32-bit float. A false result is
        /// returned as is, with no exception raised here.
        /// </summary>
        bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth)
        {
            return ScanConfig(patchCount, patchWidth);
        }

        int IXDS4Driver.ScanGetCount()
        {
            return ScanGetCount();
        }

        /// <summary>
        /// Each patchIndex and dataSet pair yields one string that the caller must parse. A null
        /// pointer from the DLL becomes a null string.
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

        /// <summary>
        /// Both strings are marshaled to ANSI for the call, so characters outside the system code
        /// page can be altered on the way in.
        /// </summary>
        bool IXDS4Driver.SetOption(string setting, string option)
        {
            return SetOption(setting, option);
        }

        /// <summary>
        /// Decided in managed code without calling into Ci4200.dll, so the answer is false whether
        /// or not the library loads or a device is connected.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported()
        {
            return false;
        }
    }
}
