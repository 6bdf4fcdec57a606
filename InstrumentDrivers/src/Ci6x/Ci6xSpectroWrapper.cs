/*
 * Exposes two native spectrophotometer libraries, Ci64L.dll and Ci64.dll, through the common
 * IXDS4Driver interface, with one class per library and identical export lists. Each class
 * declares stdcall static extern entry points and then implements the interface explicitly,
 * forwarding every call to the matching extern. Exports that return IntPtr are turned into managed
 * strings with Marshal.PtrToStringAnsi; all other results pass through unchanged. Neither class
 * holds fields, so all instrument state lives in the loaded native library and is shared by every
 * instance of the same class. IsTransformSupported answers false in both classes without touching
 * native code.
 */
using System;
using System.Runtime.InteropServices;
using log4net;

namespace InstrumentDrivers.Ci6x
{
    /// <summary>
    /// Pinvoke references for CI6400DEV calls
    /// </summary>
    public class Ci6400LargeXDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// Every extern in this class binds by name to an export of Ci64L.dll. The runtime locates
        /// and loads the library on the first call to any of them, not when the class is
        /// constructed, so a missing DLL or export surfaces as DllNotFoundException or
        /// EntryPointNotFoundException at that first call.
        /// </summary>
        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool AbortCalibration();

        /// <summary>
        /// A bool return uses default marshaling as a 4-byte Win32 BOOL, so any nonzero native
        /// result reads as true and only zero reads as false.
        /// </summary>
        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Calibrate();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool CalibrateStep(string calstep);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClearSamples();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Configure();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Connect();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Disconnect();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr Execute(string cmdstring);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out]byte[] outputBuffer, uint outputBufferSize);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetAvailableSettings();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetCalMode();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCalProgress();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCalStatus();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetCalSteps();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetLastErrorCode();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetLastErrorString();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetOption(string setting);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetSampleCount();

        /// <summary>
        /// dataSet and wl are passed as plain 32-bit ints and the float result comes back by value,
        /// with no string or buffer handling.
        /// </summary>
        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern float GetSampleData(int dataSet, int wl);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetSerialNum();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetSettingOptions(string setting);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern float GetSpectralData(int dataSet, int wl);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetSpectralSetCount();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetSpectralSetName(int index);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetWavelengthCount();

        /// <summary>
        /// The wavelength comes back as an int, not a float, unlike the sample and spectral
        /// readings.
        /// </summary>
        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetWavelengthValue(int index);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool IsConnected();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool IsDataReady();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Measure();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ScanAbort();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ScanConfig(int patchCount, float patchWidth);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ScanGetCount();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ScanGetStatus();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ScanIsSupported();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ScanStart();

        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetCurrentSample(int sample);

        /// <summary>
        /// Both setting and option go out as ANSI strings; characters the active ANSI code page
        /// cannot represent are replaced during conversion.
        /// </summary>
        [DllImport("Ci64L.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetOption(string setting, string option);



        /// <summary>
        /// The explicit form is what lets each wrapper share its name and parameters with a static
        /// extern. Inside it, the simple name AbortCalibration() binds to the static extern,
        /// because an explicit implementation cannot be called by simple name, so there is no
        /// recursion. Turning these into public instance methods would clash with the externs'
        /// signatures.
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
        /// PtrToStringAnsi copies characters up to the first null byte into a new managed string
        /// and does not free the native pointer; an IntPtr.Zero result yields null rather than an
        /// exception.
        /// </summary>
        string IXDS4Driver.Execute(string setting)
        {
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        /// <summary>
        /// The int result of the native call is returned untouched; its meaning is decided entirely
        /// by the native library.
        /// </summary>
        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
        {
            return ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
        }

        /// <summary>
        /// Same copy-to-string conversion as Execute, so a null native pointer gives the caller
        /// null.
        /// </summary>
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

        /// <summary>
        /// The calibration step list comes back as one string; any splitting into steps for
        /// CalibrateStep is left to the caller.
        /// </summary>
        string IXDS4Driver.GetCalSteps()
        {
            return Marshal.PtrToStringAnsi(GetCalSteps());
        }

        /// <summary>
        /// Error code and error string are separate native calls, so reading both right after the
        /// failing call keeps them describing the same failure.
        /// </summary>
        int IXDS4Driver.GetLastErrorCode()
        {
            return GetLastErrorCode();
        }

        /// <summary>
        /// The text is copied immediately, so later native calls that reuse the error buffer do not
        /// alter the returned string.
        /// </summary>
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
        /// Passes the float through unchanged; no range check is done here on dataSet or wl.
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

        /// <summary>
        /// index is forwarded as is, and the resulting pointer is copied into a managed string.
        /// </summary>
        string IXDS4Driver.GetSpectralSetName(int index)
        {
            return Marshal.PtrToStringAnsi(GetSpectralSetName(index));
        }

        int IXDS4Driver.GetWavelengthCount()
        {
            return GetWavelengthCount();
        }

        /// <summary>
        /// The native int is returned as is, with no conversion to a floating-point wavelength.
        /// </summary>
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

        /// <summary>
        /// Each call makes a fresh managed copy of the native text for the requested patch and data
        /// set.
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

        /// <summary>
        /// The sample index is forwarded unchanged; the native library decides which sample later
        /// GetSampleData calls read.
        /// </summary>
        bool IXDS4Driver.SetCurrentSample(int sample)
        {
            return SetCurrentSample(sample);
        }

        bool IXDS4Driver.SetOption(string setting, string option)
        {
            return SetOption(setting, option);
        }

        /// <summary>
        /// Hard-coded false with no native call, so this answer is available even when Ci64L.dll
        /// cannot be loaded.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported()
        {
            return false;
        }
    }


    /// <summary>
    /// Mirrors Ci6400LargeXDS4Driver export for export but binds to Ci64.dll. The two classes
    /// differ only in the library name, so a signature change to one export must be repeated in
    /// both to keep their behaviour in step.
    /// </summary>
    public class Ci6400XDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// These externs resolve against Ci64.dll, loaded on first use in the same way. Because
        /// they are static, every instance of this class drives the same loaded native library.
        /// </summary>
        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool AbortCalibration();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Calibrate();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool CalibrateStep(string calstep);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ClearSamples();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Configure();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Connect();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Disconnect();

        /// <summary>
        /// As in the other class, the IntPtr return leaves the native buffer unreleased by the
        /// marshaler, so the wrapper can copy it safely.
        /// </summary>
        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr Execute(string cmdstring);

        /// <summary>
        /// The [Out] outputBuffer receives the native result bytes; the int result is passed back
        /// to the caller unchanged.
        /// </summary>
        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out]byte[] outputBuffer, uint outputBufferSize);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetAvailableSettings();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetCalMode();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCalProgress();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCalStatus();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetCalSteps();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetLastErrorCode();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetLastErrorString();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetOption(string setting);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetSampleCount();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern float GetSampleData(int dataSet, int wl);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetSerialNum();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetSettingOptions(string setting);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern float GetSpectralData(int dataSet, int wl);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetSpectralSetCount();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetSpectralSetName(int index);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetWavelengthCount();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int GetWavelengthValue(int index);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool IsConnected();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool IsDataReady();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool Measure();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ScanAbort();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ScanConfig(int patchCount, float patchWidth);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ScanGetCount();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern int ScanGetStatus();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ScanIsSupported();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool ScanStart();

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetCurrentSample(int sample);

        [DllImport("Ci64.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetOption(string setting, string option);


        /// <summary>
        /// Explicit interface implementation forwarding to the static extern of the same name. The
        /// simple-name call cannot reach this wrapper again, so it goes straight to Ci64.dll.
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
        /// Copies the ANSI result into a managed string; a null native pointer becomes null.
        /// </summary>
        string IXDS4Driver.Execute(string setting)
        {
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        /// <summary>
        /// Forwards all five arguments in the same order as the extern declaration.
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

        /// <summary>
        /// The error text is copied as soon as it is read, so it stays valid after later native
        /// calls.
        /// </summary>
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

        /// <summary>
        /// Converts the per-patch scan result to a managed string, giving null if the native
        /// pointer is null.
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

        bool IXDS4Driver.SetOption(string setting, string option)
        {
            return SetOption(setting, option);
        }

        /// <summary>
        /// Answers false without loading Ci64.dll, matching the other driver class.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported()
        {
            return false;
        }
    }
}
