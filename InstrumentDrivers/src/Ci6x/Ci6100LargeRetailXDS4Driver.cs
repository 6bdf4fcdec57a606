/*
 * Adapts a native instrument library to the IXDS4Driver interface through platform invoke. Every
 * interface member except IsTransformSupported is an explicit implementation that passes its
 * arguments unchanged to a public static extern entry point of the same name and returns the
 * result. The class holds no state, and it enforces no order between calls such as Connect,
 * Configure, Measure and the data getters, so the caller and the native side must follow that
 * order. Entry points that hand back native text are declared as IntPtr, and their interface
 * wrappers turn them into managed strings.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.Ci6x
{
    public class Ci6100LargeRetailXDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// These imports set no CallingConvention or CharSet, so the platform defaults apply. A
        /// bool return is marshalled as a 4-byte Win32 BOOL, where any nonzero value reads as true.
        /// </summary>
        [DllImport("Ci61+RTL.dll")]
        public static extern bool AbortCalibration();

        bool IXDS4Driver.AbortCalibration()
        {
            // Inside an explicit interface implementation the simple name cannot refer back to the
            // interface member. It therefore binds to the static extern above, and the call does
            // not recurse. The same holds for every wrapper below.
            return AbortCalibration();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool Calibrate();

        bool IXDS4Driver.Calibrate()
        {
            return Calibrate();
        }

        /// <summary>
        /// The string parameter is marshalled as a null-terminated ANSI copy of calstep by default.
        /// Characters outside the ANSI code page do not survive the conversion. String parameters
        /// on later imports behave the same way.
        /// </summary>
        [DllImport("Ci61+RTL.dll")]
        public static extern bool CalibrateStep(string calstep);

        bool IXDS4Driver.CalibrateStep(string calstep)
        {
            return CalibrateStep(calstep);
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool ClearSamples();

        bool IXDS4Driver.ClearSamples()
        {
            return ClearSamples();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool Configure();

        bool IXDS4Driver.Configure()
        {
            return Configure();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool Connect();

        bool IXDS4Driver.Connect()
        {
            return Connect();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool Disconnect();

        bool IXDS4Driver.Disconnect()
        {
            return Disconnect();
        }

        /// <summary>
        /// The native function returns a pointer to text, not a managed string. Ownership of that
        /// memory stays on the native side, and nothing here frees it.
        /// </summary>
        [DllImport("Ci61+RTL.dll")]
        public static extern IntPtr Execute(string cmdstring);

        string IXDS4Driver.Execute(string setting)
        {
            // PtrToStringAnsi copies characters up to the first null into a new managed string,
            // and a zero pointer gives null. Callers of the string-returning members must
            // therefore allow for null. The same conversion is used by GetAvailableSettings,
            // GetCalMode, GetCalSteps, GetLastErrorString, GetOption, GetSerialNum,
            // GetSettingOptions, GetSpectralSetName and ScanGetData.
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        /// <summary>
        /// The byte counts are passed separately from the arrays, so the native side gets only
        /// these numbers to bound its reads and writes. inputLength must not exceed
        /// inputBuffer.Length, and outputBufferSize must not exceed outputBuffer.Length. [Out] asks
        /// the marshaller to carry native writes back into outputBuffer.
        /// </summary>
        [DllImport("Ci61+RTL.dll")]
        public static extern Int32 ExecuteBinary(byte[] inputBuffer, UInt32 inputLength, UInt32 timeout,
                                                 [Out] byte[] outputBuffer, UInt32 outputBufferSize);

        Int32 IXDS4Driver.ExecuteBinary(byte[] inputBuffer, UInt32 inputLength, UInt32 timeout, byte[] outputBuffer,
                                    UInt32 outputBufferSize)
        {
            // The Int32 result is returned raw, with no interpretation or error check here; its
            // meaning is whatever the native library defines.
            return ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern IntPtr GetAvailableSettings();

        string IXDS4Driver.GetAvailableSettings()
        {
            return Marshal.PtrToStringAnsi(GetAvailableSettings());
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern IntPtr GetCalMode();

        string IXDS4Driver.GetCalMode()
        {
            return Marshal.PtrToStringAnsi(GetCalMode());
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern int GetCalProgress();

        int IXDS4Driver.GetCalProgress()
        {
            return GetCalProgress();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern int GetCalStatus();

        int IXDS4Driver.GetCalStatus()
        {
            return GetCalStatus();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern IntPtr GetCalSteps();

        string IXDS4Driver.GetCalSteps()
        {
            return Marshal.PtrToStringAnsi(GetCalSteps());
        }

        /// <summary>
        /// Boolean results carry no detail, so after a false return this code and
        /// GetLastErrorString are the only way this interface exposes why a call failed.
        /// </summary>
        [DllImport("Ci61+RTL.dll")]
        public static extern int GetLastErrorCode();

        int IXDS4Driver.GetLastErrorCode()
        {
            return GetLastErrorCode();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern IntPtr GetLastErrorString();

        string IXDS4Driver.GetLastErrorString()
        {
            return Marshal.PtrToStringAnsi(GetLastErrorString());
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern IntPtr GetOption(string setting);

        string IXDS4Driver.GetOption(string setting)
        {
            return Marshal.PtrToStringAnsi(GetOption(setting));
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern int GetSampleCount();

        int IXDS4Driver.GetSampleCount()
        {
            return GetSampleCount();
        }

        /// <summary>
        /// dataSet and wl are passed through unvalidated. Keeping them in range, for example
        /// against GetSpectralSetCount and GetWavelengthCount, is left to the caller and the native
        /// side.
        /// </summary>
        [DllImport("Ci61+RTL.dll")]
        public static extern float GetSampleData(int dataSet, int wl);

        float IXDS4Driver.GetSampleData(int dataSet, int wl)
        {
            return GetSampleData(dataSet, wl);
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern IntPtr GetSerialNum();

        string IXDS4Driver.GetSerialNum()
        {
            return Marshal.PtrToStringAnsi(GetSerialNum());
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern IntPtr GetSettingOptions(string setting);

        string IXDS4Driver.GetSettingOptions(string setting)
        {
            return Marshal.PtrToStringAnsi(GetSettingOptions(setting));
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern float GetSpectralData(int dataSet, int wl);

        float IXDS4Driver.GetSpectralData(int dataSet, int wl)
        {
            return GetSpectralData(dataSet, wl);
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern int GetSpectralSetCount();

        int IXDS4Driver.GetSpectralSetCount()
        {
            return GetSpectralSetCount();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern IntPtr GetSpectralSetName(int index);

        string IXDS4Driver.GetSpectralSetName(int index)
        {
            return Marshal.PtrToStringAnsi(GetSpectralSetName(index));
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern int GetWavelengthCount();

        int IXDS4Driver.GetWavelengthCount()
        {
            return GetWavelengthCount();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern int GetWavelengthValue(int index);

        int IXDS4Driver.GetWavelengthValue(int index)
        {
            return GetWavelengthValue(index);
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool IsConnected();

        bool IXDS4Driver.IsConnected()
        {
            return IsConnected();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool IsDataReady();

        bool IXDS4Driver.IsDataReady()
        {
            return IsDataReady();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool Measure();

        bool IXDS4Driver.Measure()
        {
            return Measure();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool ScanAbort();

        bool IXDS4Driver.ScanAbort()
        {
            return ScanAbort();
        }

        /// <summary>
        /// patchCount and patchWidth reach the native scan setup unchecked. Zero or negative values
        /// are not rejected here.
        /// </summary>
        [DllImport("Ci61+RTL.dll")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);

        bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth)
        {
            return ScanConfig(patchCount, patchWidth);
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern int ScanGetCount();

        int IXDS4Driver.ScanGetCount()
        {
            return ScanGetCount();
        }

        /// <summary>
        /// ScanGetData returns text rather than a float, so each patch result is converted as a
        /// native string like the other IntPtr imports.
        /// </summary>
        [DllImport("Ci61+RTL.dll")]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);

        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
        {
            return Marshal.PtrToStringAnsi(ScanGetData(patchIndex, dataSet));
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern int ScanGetStatus();

        int IXDS4Driver.ScanGetStatus()
        {
            return ScanGetStatus();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool ScanIsSupported();

        bool IXDS4Driver.ScanIsSupported()
        {
            return ScanIsSupported();
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool ScanStart();

        bool IXDS4Driver.ScanStart()
        {
            return ScanStart();
        }

        /// <summary>
        /// sample is forwarded as given. It is not checked against GetSampleCount before the call.
        /// </summary>
        [DllImport("Ci61+RTL.dll")]
        public static extern bool SetCurrentSample(int sample);

        bool IXDS4Driver.SetCurrentSample(int sample)
        {
            return SetCurrentSample(sample);
        }

        [DllImport("Ci61+RTL.dll")]
        public static extern bool SetOption(string setting, string option);

        bool IXDS4Driver.SetOption(string setting, string option)
        {
            return SetOption(setting, option);
        }

        bool IXDS4Driver.IsTransformSupported()
        {
            // The Ci6100 Large device does not support Transform functionality, this
            // is left in here for future reference, in case the feature is ever
            // implemented on the large device.
            return false;
        }
    }
}
