/*
 * Exposes the functions of a native library, 962.dll, to managed callers through the IXDS4Driver
 * interface. Each native entry point is declared as a private static extern. Each interface member
 * is implemented explicitly as a thin pass-through that forwards its arguments and returns the
 * native result unchanged. Functions that return IntPtr are turned into managed strings with
 * Marshal.PtrToStringAnsi before being returned. The class holds no fields, so any connection,
 * calibration, sample or scan state lives in the native library, and the order of calls is
 * whatever that library requires.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.MimeNex
{
    public class ZALRADOR2Driver : IXDS4Driver
    {
        #region imported functions
        /// <summary>
        /// Every import here uses the DllImport defaults: the library is found through the
        /// runtime's normal DLL search, String arguments are marshalled as ANSI, and a bool return
        /// is read as a 4-byte Win32 BOOL, so each signature must match the native export exactly.
        /// </summary>
        [DllImport("962.dll")]
        private static extern bool AbortCalibration();

        [DllImport("962.dll")]
        private static extern bool Calibrate();

        [DllImport("962.dll")]
        private static extern bool CalibrateStep(String calstep);

        [DllImport("962.dll")]
        private static extern bool ClearSamples();

        [DllImport("962.dll")]
        private static extern bool Configure();

        [DllImport("962.dll")]
        private static extern bool Connect();

        [DllImport("962.dll")]
        private static extern bool Disconnect();

        /// <summary>
        /// Declared as IntPtr rather than String so the marshaller does not take ownership of the
        /// returned buffer; the explicit wrapper below copies it into a managed string instead.
        /// </summary>
        [DllImport("962.dll")]
        private static extern IntPtr Execute(String cmdstring);

        /// <summary>
        /// Byte arrays are blittable, so the runtime pins them for the call and the native side
        /// writes straight into outputBuffer; [Out] marks that array as the one receiving data.
        /// </summary>
        [DllImport("962.dll")]
        private static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);

        [DllImport("962.dll")]
        private static extern IntPtr GetAvailableSettings();

        [DllImport("962.dll")]
        private static extern IntPtr GetCalMode();

        [DllImport("962.dll")]
        private static extern int GetCalProgress();

        [DllImport("962.dll")]
        private static extern int GetCalStatus();

        [DllImport("962.dll")]
        private static extern IntPtr GetCalSteps();

        [DllImport("962.dll")]
        private static extern int GetLastErrorCode();

        [DllImport("962.dll")]
        private static extern IntPtr GetLastErrorString();

        [DllImport("962.dll")]
        private static extern IntPtr GetOption(String setting);

        [DllImport("962.dll")]
        private static extern int GetSampleCount();

        [DllImport("962.dll")]
        private static extern float GetSampleData(int dataSet, int wl);

        [DllImport("962.dll")]
        private static extern IntPtr GetSerialNum();

        [DllImport("962.dll")]
        private static extern IntPtr GetSettingOptions(String setting);

        [DllImport("962.dll")]
        private static extern float GetSpectralData(int dataSet, int wl);

        [DllImport("962.dll")]
        private static extern int GetSpectralSetCount();

        [DllImport("962.dll")]
        private static extern IntPtr GetSpectralSetName(int index);

        [DllImport("962.dll")]
        private static extern int GetWavelengthCount();

        [DllImport("962.dll")]
        private static extern int GetWavelengthValue(int index);

        [DllImport("962.dll")]
        private static extern bool IsConnected();

        [DllImport("962.dll")]
        private static extern bool IsDataReady();

        [DllImport("962.dll")]
        private static extern bool Measure();

        [DllImport("962.dll")]
        private static extern bool ScanAbort();

        [DllImport("962.dll")]
        private static extern bool ScanConfig(int patchCount, float patchWidth);

        [DllImport("962.dll")]
        private static extern int ScanGetCount();

        [DllImport("962.dll")]
        private static extern IntPtr ScanGetData(int patchIndex, int dataSet);

        [DllImport("962.dll")]
        private static extern int ScanGetStatus();

        [DllImport("962.dll")]
        private static extern bool ScanIsSupported();

        [DllImport("962.dll")]
        private static extern bool ScanStart();

        [DllImport("962.dll")]
        private static extern bool SetCurrentSample(int sample);

        [DllImport("962.dll")]
        private static extern bool SetOption(String setting, String option);
      
        #endregion

        /// <summary>
        /// Each interface member is implemented explicitly, so inside its body the simple name
        /// resolves to the private static extern of the same name, not to itself. A public instance
        /// method with the same signature would clash with the extern. Callers reach these members
        /// only through an IXDS4Driver reference.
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
        /// and returns null when the native call returns a zero pointer; every String-returning
        /// member below follows this same pattern.
        /// </summary>
        String IXDS4Driver.Execute(String setting)
        {
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        /// <summary>
        /// inputLength and outputBufferSize reach native code unchanged, so callers must keep them
        /// within the real lengths of inputBuffer and outputBuffer.
        /// </summary>
        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
        {
            return ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
        }

        String IXDS4Driver.GetAvailableSettings()
        {
            return Marshal.PtrToStringAnsi(GetAvailableSettings());
        }

        String IXDS4Driver.GetCalMode()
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
            return Marshal.PtrToStringAnsi(GetLastErrorString());
        }

        String IXDS4Driver.GetOption(String setting)
        {
            return Marshal.PtrToStringAnsi(GetOption(setting));
        }

        int IXDS4Driver.GetSampleCount()
        {
            return GetSampleCount();
        }

        /// <summary>
        /// dataSet and wl pass through without range checks here, so any bounds checking is left to
        /// the native call.
        /// </summary>
        float IXDS4Driver.GetSampleData(int dataSet, int wl)
        {
            return GetSampleData(dataSet, wl);
        }

        String IXDS4Driver.GetSerialNum()
        {
            return Marshal.PtrToStringAnsi(GetSerialNum());
        }

        String IXDS4Driver.GetSettingOptions(string setting)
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

        String IXDS4Driver.GetSpectralSetName(int index)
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
        /// Unlike GetSampleData and GetSpectralData, which return a float, scan results come back
        /// as a string for each patch and data set.
        /// </summary>
        String IXDS4Driver.ScanGetData(int patchIndex, int dataSet)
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

        bool IXDS4Driver.SetOption(String setting, String option)
        {
            return SetOption(setting, option);
        }

        /// <summary>
        /// Answered in managed code without calling the library, so this driver reports false
        /// whatever device is connected.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported()
        {
            return false;
        }
    }
}
