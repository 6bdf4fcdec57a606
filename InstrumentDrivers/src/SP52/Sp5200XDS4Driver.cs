/*
 * Wraps the native SP52.dll library behind the IXDS4Driver interface so that callers can drive the
 * instrument without touching P/Invoke. The DLL interface region declares each native entry point
 * as a public static extern method. Every interface member is implemented explicitly and passes
 * its arguments unchanged to the extern of the same name. Native calls that return text hand back
 * a raw pointer, which the wrapper turns into a managed string with Marshal.PtrToStringAnsi. The
 * class has no fields, so any state is held inside the native library and is shared by every
 * instance.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.SP52
{
    public class Sp5200XDS4Driver : IXDS4Driver
    {
        #region DLL interface

        /// <summary>
        /// No CharSet or calling convention is given, so DllImport marshals string arguments as
        /// ANSI and each bool return as a four-byte Win32 BOOL. These defaults apply to every
        /// declaration in this region.
        /// </summary>
        [DllImport("SP52.dll")]
        public static extern bool AbortCalibration();
        [DllImport("SP52.dll")]
        public static extern bool Calibrate();
        [DllImport("SP52.dll")]
        public static extern bool CalibrateStep(string calstep);
        [DllImport("SP52.dll")]
        public static extern bool ClearSamples();
        [DllImport("SP52.dll")]
        public static extern bool Configure();
        [DllImport("SP52.dll")]
        public static extern bool Connect();
        [DllImport("SP52.dll")]
        public static extern bool Disconnect();
        /// <summary>
        /// The return type is a pointer rather than a string so that the wrapper converts the text
        /// itself. A string return type would make the marshaler treat the native memory as its own
        /// to free.
        /// </summary>
        [DllImport("SP52.dll")]
        public static extern System.IntPtr Execute(string cmdstring);
        /// <summary>
        /// Marshaled arrays carry no length, so inputLength and outputBufferSize pass the sizes
        /// separately. [Out] marks outputBuffer as written by the native side and copied back into
        /// the caller's array after the call.
        /// </summary>
        [DllImport("SP52.dll")]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);
        [DllImport("SP52.dll")]
        public static extern System.IntPtr GetAvailableSettings();
        [DllImport("SP52.dll")]
        public static extern System.IntPtr GetCalMode();
        [DllImport("SP52.dll")]
        public static extern int GetCalProgress();
        [DllImport("SP52.dll")]
        public static extern int GetCalStatus();
        [DllImport("SP52.dll")]
        public static extern System.IntPtr GetCalSteps();
        [DllImport("SP52.dll")]
        public static extern int GetLastErrorCode();
        [DllImport("SP52.dll")]
        public static extern System.IntPtr GetLastErrorString();
        [DllImport("SP52.dll")]
        public static extern System.IntPtr GetOption(string setting);
        [DllImport("SP52.dll")]
        public static extern int GetSampleCount();
        [DllImport("SP52.dll")]
        public static extern float GetSampleData(int dataSet, int wl);
        [DllImport("SP52.dll")]
        public static extern System.IntPtr GetSerialNum();
        [DllImport("SP52.dll")]
        public static extern System.IntPtr GetSettingOptions(string setting);
        [DllImport("SP52.dll")]
        public static extern float GetSpectralData(int dataSet, int wl);
        [DllImport("SP52.dll")]
        public static extern int GetSpectralSetCount();
        [DllImport("SP52.dll")]
        public static extern System.IntPtr GetSpectralSetName(int index);
        [DllImport("SP52.dll")]
        public static extern int GetWavelengthCount();
        [DllImport("SP52.dll")]
        public static extern int GetWavelengthValue(int index);
        [DllImport("SP52.dll")]
        public static extern bool IsConnected();
        [DllImport("SP52.dll")]
        public static extern bool IsDataReady();
        [DllImport("SP52.dll")]
        public static extern bool Measure();
        [DllImport("SP52.dll")]
        public static extern bool ScanAbort();
        [DllImport("SP52.dll")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);
        [DllImport("SP52.dll")]
        public static extern int ScanGetCount();
        [DllImport("SP52.dll")]
        public static extern System.IntPtr ScanGetData(int patchIndex, int dataSet);
        [DllImport("SP52.dll")]
        public static extern int ScanGetStatus();
        [DllImport("SP52.dll")]
        public static extern bool ScanIsSupported();
        [DllImport("SP52.dll")]
        public static extern bool ScanStart();
        [DllImport("SP52.dll")]
        public static extern bool SetCurrentSample(int sample);
        [DllImport("SP52.dll")]
        public static extern bool SetOption(string setting, string option);

        #endregion

        /// <summary>
        /// Each interface member is implemented explicitly because a class cannot declare a static
        /// and an instance method with the same signature. An explicit implementation cannot be
        /// reached by simple name, so the unqualified call inside resolves to the static extern and
        /// does not recurse.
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
            // PtrToStringAnsi copies the null-terminated ANSI text into a new managed string. It
            // returns null when the pointer is IntPtr.Zero, so any string member of this class may
            // return null.
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
        {
            // The caller's own arrays are passed through, so the bytes that the native call writes
            // end up in the array the caller supplied. The int result is returned unchanged.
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
            // No range check is made here, and dataSet and wl reach the native call exactly as
            // given.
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
            // Unlike GetSpectralData, scan results come back as text, so each patch and data set
            // yields a string built from the native pointer rather than a float.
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
            // Both strings are marshaled as ANSI on the way in, and the bool is the only outcome
            // this member reports.
            return SetOption(setting, option);
        }

        bool IXDS4Driver.IsTransformSupported()
        {
            // This is answered in managed code without a call into SP52.dll, so this driver always
            // reports that transforms are unsupported.
            return false;
        }
    }
}
