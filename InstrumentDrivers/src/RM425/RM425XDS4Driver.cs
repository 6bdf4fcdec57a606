/*
 * Binds the native RM425 library through static P/Invoke declarations and implements IXDS4Driver
 * by forwarding each interface member to the extern of the same name. Numeric and boolean results
 * pass straight through. Functions whose native result is a character pointer are turned into
 * managed strings with Marshal.PtrToStringAnsi inside the interface member. The class has no
 * fields, so all device state lives in the native library, along with any needed order of calls,
 * such as choosing a sample with SetCurrentSample before GetSampleData. IsTransformSupported is
 * the one member answered in managed code.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.RM425
{
    /// <summary>
    /// Thin wrapper over the native RM425.dll. Every entry point is static, so all instances share
    /// one device state.
    /// </summary>
    public class RM425XDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// None of these imports sets CharSet or a calling convention, so string arguments are
        /// marshalled as ANSI strings and every call uses the platform default convention.
        /// </summary>
        [DllImport(@"RM425.dll")]
        public static extern bool AbortCalibration();

        /// <summary>
        /// A bool return with no MarshalAs attribute is read as a 4-byte Win32 BOOL, so any nonzero
        /// native result becomes true.
        /// </summary>
        [DllImport(@"RM425.dll")]
        public static extern bool Calibrate();

        /// <summary>
        /// calstep is passed as a temporary ANSI copy that exists only for the duration of the
        /// call.
        /// </summary>
        [DllImport(@"RM425.dll")]
        public static extern bool CalibrateStep(string calstep);

        [DllImport(@"RM425.dll")]
        public static extern bool ClearSamples();

        [DllImport(@"RM425.dll")]
        public static extern bool Configure();

        [DllImport(@"RM425.dll")]
        public static extern bool Connect();

        [DllImport(@"RM425.dll")]
        public static extern bool Disconnect();

        /// <summary>
        /// The native code returns these string results as IntPtr. The wrappers below copy each one
        /// with PtrToStringAnsi and never free the pointer.
        /// </summary>
        [DllImport(@"RM425.dll")]
        public static extern IntPtr Execute(string cmdstring);

        /// <summary>
        /// Only pointers to the two arrays reach the native code, so inputLength and
        /// outputBufferSize are the only bounds it receives. [Out] makes the bytes it writes into
        /// outputBuffer appear in the caller's array once the call returns. The int result is
        /// passed back unchanged.
        /// </summary>
        [DllImport(@"RM425.dll")]
        public static extern int ExecuteBinary(Byte[] inputBuffer, UInt32 inputLength, UInt32 timeout, [Out] Byte[] outputBuffer, UInt32 outputBufferSize);

        [DllImport(@"RM425.dll")]
        public static extern IntPtr GetAvailableSettings();

        [DllImport(@"RM425.dll")]
        public static extern IntPtr GetCalMode();

        [DllImport(@"RM425.dll")]
        public static extern int GetCalProgress();

        [DllImport(@"RM425.dll")]
        public static extern int GetCalStatus();

        [DllImport(@"RM425.dll")]
        public static extern IntPtr GetCalSteps();

        [DllImport(@"RM425.dll")]
        public static extern int GetLastErrorCode();

        [DllImport(@"RM425.dll")]
        public static extern IntPtr GetLastErrorString();

        [DllImport(@"RM425.dll")]
        public static extern IntPtr GetOption(string setting);

        [DllImport(@"RM425.dll")]
        public static extern int GetSampleCount();

        /// <summary>
        /// GetSampleData reads from the sample chosen by SetCurrentSample. GetSpectralData is the
        /// call that the driver uses to clear a pending reading.
        /// </summary>
        [DllImport(@"RM425.dll")]
        public static extern float GetSampleData(int dataSet, int wl);

        [DllImport(@"RM425.dll")]
        public static extern IntPtr GetSerialNum();

        [DllImport(@"RM425.dll")]
        public static extern IntPtr GetSettingOptions(string setting);

        [DllImport(@"RM425.dll")]
        public static extern float GetSpectralData(int dataSet, int wl);

        [DllImport(@"RM425.dll")]
        public static extern int GetSpectralSetCount();

        [DllImport(@"RM425.dll")]
        public static extern IntPtr GetSpectralSetName(int index);

        [DllImport(@"RM425.dll")]
        public static extern int GetWavelengthCount();

        [DllImport(@"RM425.dll")]
        public static extern int GetWavelengthValue(int index);

        [DllImport(@"RM425.dll")]
        public static extern bool IsConnected();

        [DllImport(@"RM425.dll")]
        public static extern bool IsDataReady();

        [DllImport(@"RM425.dll")]
        public static extern bool Measure();

        [DllImport(@"RM425.dll")]
        public static extern bool ScanAbort();

        [DllImport(@"RM425.dll")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);

        [DllImport(@"RM425.dll")]
        public static extern int ScanGetCount();

        [DllImport(@"RM425.dll")]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);

        [DllImport(@"RM425.dll")]
        public static extern int ScanGetStatus();

        [DllImport(@"RM425.dll")]
        public static extern bool ScanIsSupported();

        [DllImport(@"RM425.dll")]
        public static extern bool ScanStart();

        [DllImport(@"RM425.dll")]
        public static extern bool SetCurrentSample(int sample);

        [DllImport(@"RM425.dll")]
        public static extern bool SetOption(string setting, string option);

        /// <summary>
        /// The interface members are implemented explicitly so the same names can be used for both
        /// the extern methods and the interface members.
        /// </summary>
        bool IXDS4Driver.AbortCalibration()
        {
            // Inside an explicit implementation the simple name resolves to the static extern, not
            // to this member, so this forwards to the native call rather than recursing.
            return AbortCalibration();
        }

        bool IXDS4Driver.Calibrate()
        {
            // Each member below follows the same pattern: the call goes straight to the static
            // extern, with no IsConnected check and no translation of the result.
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
            // A null pointer gives a null string, which RM425Driver.Execute treats as an empty
            // reply.
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
        {
            return ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
        }

        string IXDS4Driver.GetAvailableSettings()
        {
            // Each string member copies the native characters into a new managed string before
            // returning, so the result does not depend on that native memory after later calls.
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
            // IsDataReady is forwarded as is; any waiting for data to become ready is left to the
            // caller.
            return IsDataReady();
        }

        bool IXDS4Driver.Measure()
        {
            // Measure only reports the native bool; it does not read GetLastErrorCode or
            // GetLastErrorString itself.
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
            // The scan data for one patch and data set arrives as a string, not as a float like
            // GetSpectralData, so the caller gets the native text as it is.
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
        /// This always returns false and never calls the native library.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported()
        {
            return false;
        }
    }
}
