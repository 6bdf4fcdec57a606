/*
 * Exposes the native CF57.dll instrument library to managed code through the IXDS4Driver
 * interface. Each native export is declared as a public static extern, and a matching explicit
 * interface member forwards to it, so Cf57Driver can depend on the interface and accept another
 * IXDS4Driver through its constructor. Natives that return text hand back a raw pointer, which the
 * interface member turns into a managed string; numeric and bool results pass straight through.
 * Apart from IsTransformSupported, no member holds state or logic of its own.
 */
using System.Runtime.InteropServices;

namespace InstrumentDrivers.Cf57
{
    public class Cf57XDS4Driver : IXDS4Driver
    {
        /// <summary>
        /// No CharSet or calling convention is given, so string arguments are marshaled as ANSI,
        /// the platform default calling convention applies and bool returns are read as a 4-byte
        /// Win32 BOOL. The DLL is loaded on the first call to any export, so a missing CF57.dll
        /// surfaces as DllNotFoundException at that call, not when the class is constructed.
        /// </summary>
        [DllImport("CF57.dll")]
        public static extern bool AbortCalibration();
        [DllImport("CF57.dll")]
        public static extern bool Calibrate();
        [DllImport("CF57.dll")]
        public static extern bool CalibrateStep(string calstep);
        [DllImport("CF57.dll")]
        public static extern bool ClearSamples();
        [DllImport("CF57.dll")]
        public static extern bool Configure();
        [DllImport("CF57.dll")]
        public static extern bool Connect();
        [DllImport("CF57.dll")]
        public static extern bool Disconnect();
        /// <summary>
        /// Returning IntPtr rather than string keeps the runtime from taking ownership of the
        /// native buffer, which it would try to release with CoTaskMemFree if the return type were
        /// string; the other text-returning exports follow the same pattern.
        /// </summary>
        [DllImport("CF57.dll")]
        public static extern System.IntPtr Execute(string cmdstring);
        /// <summary>
        /// Marked [Out] so the bytes the native side writes into outputBuffer are copied back to
        /// the managed array; the caller must allocate outputBuffer with at least outputBufferSize
        /// bytes.
        /// </summary>
        [DllImport("CF57.dll")]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);
        [DllImport("CF57.dll")]
        public static extern System.IntPtr GetAvailableSettings();
        [DllImport("CF57.dll")]
        public static extern System.IntPtr GetCalMode();
        [DllImport("CF57.dll")]
        public static extern int GetCalProgress();
        /// <summary>
        /// Cf57Driver treats any non-zero status as meaning a calibration is required.
        /// </summary>
        [DllImport("CF57.dll")]
        public static extern int GetCalStatus();
        /// <summary>
        /// Cf57Driver splits this on ';' and matches entries against ECalibrationType names, so
        /// "White;Black" makes White and Black supported; Gray is accepted by the driver without
        /// consulting this list.
        /// </summary>
        [DllImport("CF57.dll")]
        public static extern System.IntPtr GetCalSteps();
        /// <summary>
        /// Read after a false result from another call; Cf57Driver formats it in hex, e.g. 255
        /// becomes "0xFF".
        /// </summary>
        [DllImport("CF57.dll")]
        public static extern int GetLastErrorCode();
        [DllImport("CF57.dll")]
        public static extern System.IntPtr GetLastErrorString();
        [DllImport("CF57.dll")]
        public static extern System.IntPtr GetOption(string setting);
        [DllImport("CF57.dll")]
        public static extern int GetSampleCount();
        [DllImport("CF57.dll")]
        public static extern float GetSampleData(int dataSet, int wl);
        [DllImport("CF57.dll")]
        public static extern System.IntPtr GetSerialNum();
        /// <summary>
        /// For the Connection_Method setting, Cf57Driver splits the result on ';' and tries each
        /// option in turn until Connect succeeds, then saves the winning option in its settings.
        /// </summary>
        [DllImport("CF57.dll")]
        public static extern System.IntPtr GetSettingOptions(string setting);
        /// <summary>
        /// Indexed by spectral set, then by wavelength index from 0 to GetWavelengthCount() - 1;
        /// GetWavelengthValue with the same index gives the wavelength for that sample.
        /// </summary>
        [DllImport("CF57.dll")]
        public static extern float GetSpectralData(int dataSet, int wl);
        [DllImport("CF57.dll")]
        public static extern int GetSpectralSetCount();
        /// <summary>
        /// Cf57Driver keeps only the set whose name is "45" and fails the measurement when none
        /// matches.
        /// </summary>
        [DllImport("CF57.dll")]
        public static extern System.IntPtr GetSpectralSetName(int index);
        [DllImport("CF57.dll")]
        public static extern int GetWavelengthCount();
        [DllImport("CF57.dll")]
        public static extern int GetWavelengthValue(int index);
        [DllImport("CF57.dll")]
        public static extern bool IsConnected();
        [DllImport("CF57.dll")]
        public static extern bool IsDataReady();
        [DllImport("CF57.dll")]
        public static extern bool Measure();
        [DllImport("CF57.dll")]
        public static extern bool ScanAbort();
        [DllImport("CF57.dll")]
        public static extern bool ScanConfig(int patchCount, float patchWidth);
        [DllImport("CF57.dll")]
        public static extern int ScanGetCount();
        [DllImport("CF57.dll")]
        public static extern System.IntPtr ScanGetData(int patchIndex, int dataSet);
        [DllImport("CF57.dll")]
        public static extern int ScanGetStatus();
        [DllImport("CF57.dll")]
        public static extern bool ScanIsSupported();
        [DllImport("CF57.dll")]
        public static extern bool ScanStart();
        [DllImport("CF57.dll")]
        public static extern bool SetCurrentSample(int sample);
        [DllImport("CF57.dll")]
        public static extern bool SetOption(string setting, string option);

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

        /// <summary>
        /// Inside an explicit interface member the simple name Connect() binds to the static
        /// extern, because explicit members cannot be called by simple name, so these forwards
        /// reach the DLL and do not recurse.
        /// </summary>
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
            // PtrToStringAnsi copies the native text up to its first null character into a new
            // managed string and returns null for IntPtr.Zero; Cf57Driver.Execute treats a null or
            // empty reply as a failed command.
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
            // A false result leaves the reason in GetLastErrorString and GetLastErrorCode, which
            // Cf57Driver reads to build its exception.
            return SetOption(setting, option);
        }

        /// <summary>
        /// Not backed by the native library and always false, so Cf57Driver.IsTransformSupported,
        /// which forwards here, always reports that transforms are unsupported.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported() {
            return false;
        }
    }
} 
