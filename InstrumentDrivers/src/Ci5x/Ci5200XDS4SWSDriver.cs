/*
 * Makes the functions of the native library Ci52+SWS.dll callable from managed code and routes the
 * IXDS4Driver interface calls to them. Each interface method except IsTransformSupported passes
 * its arguments unchanged to the native entry point of the same name. Native results that are
 * character pointers are copied into managed strings. No handle or instance field goes to the
 * library, so every instance of the class drives the same native state. The class enforces no call
 * order of its own; any sequencing rules are left to the library.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.Ci5x
{
    /// <summary>
    /// The externs are public and static, so code can also call the library directly without going
    /// through the interface or creating an instance.
    /// </summary>
    public class Ci5200XDS4SWSDriver : IXDS4Driver
    {
        /// <summary>
        /// The library is loaded on the first call to any of these imports, not when the class is
        /// constructed. A missing DLL or entry point surfaces as DllNotFoundException or
        /// EntryPointNotFoundException at that first call. A bool return marshals as a 4-byte Win32
        /// BOOL by default, so the native functions must return that width.
        /// </summary>
        [DllImport ("Ci52+SWS.dll", EntryPoint = "AbortCalibration" )]
         public static extern bool AbortCalibration();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "Calibrate" )]
        public static extern bool Calibrate();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "CalibrateStep" )]
        public static extern bool CalibrateStep( string calstep);

        [DllImport ("Ci52+SWS.dll", EntryPoint = "ClearSamples" )]
        public static extern bool ClearSamples();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "Configure" )]
         public static extern bool Configure();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "Connect" )]
        public static extern bool Connect();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "Disconnect" )]
        public static extern bool Disconnect();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "Execute" )]
        public static extern System.IntPtr Execute( string cmdstring );

        [DllImport("Ci52+SWS.dll", EntryPoint = "ExecuteBinary")]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetAvailableSettings" )]
        public static extern System.IntPtr GetAvailableSettings();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetCalMode" )]
        public static extern System.IntPtr GetCalMode();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetCalProgress" )]
        public static extern int GetCalProgress();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetCalStatus" )]
        public static extern int GetCalStatus();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetCalSteps" )]
        public static extern System.IntPtr GetCalSteps();

        [DllImport("Ci52+SWS.dll", EntryPoint = "GetLastErrorCode")]
        public static extern int GetLastErrorCode();

        [DllImport("Ci52+SWS.dll", EntryPoint = "GetLastErrorString")]
        public static extern System.IntPtr GetLastErrorString();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetOption" )]
        public static extern System.IntPtr GetOption( string setting );

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetSampleCount" )]
        public static extern int GetSampleCount();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetSampleData" )]
        public static extern float GetSampleData( int dataSet, int wl );

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetSerialNum" )]
        public static extern System.IntPtr GetSerialNum();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetSettingOptions" )]
        public static extern System.IntPtr GetSettingOptions(string setting);

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetSpectralData" )]
        public static extern float GetSpectralData( int dataSet, int wl );

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetSpectralSetCount" )]
        public static extern int GetSpectralSetCount();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetSpectralSetName" )]
        public static extern System.IntPtr GetSpectralSetName( int index );

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetWavelengthCount" )]
        public static extern int GetWavelengthCount();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "GetWavelengthValue" )]
        public static extern int GetWavelengthValue( int index );

        [DllImport ("Ci52+SWS.dll", EntryPoint = "IsConnected" )]
        public static extern bool IsConnected();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "IsDataReady" )]
        public static extern bool IsDataReady();
 
        [DllImport ("Ci52+SWS.dll", EntryPoint = "Measure" )]
        public static extern bool Measure();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "ScanAbort" )]
        public static extern bool ScanAbort();

         
        [DllImport ("Ci52+SWS.dll", EntryPoint = "ScanConfig" )]
        public static extern bool ScanConfig( int patchCount, float patchWidth );

         
        [DllImport ("Ci52+SWS.dll", EntryPoint = "ScanGetCount" )]
        public static extern int ScanGetCount();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "ScanGetData" )]
        public static extern System.IntPtr ScanGetData( int patchIndex, int dataSet );

        [DllImport ("Ci52+SWS.dll", EntryPoint = "ScanGetStatus" )]
        public static extern int ScanGetStatus();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "ScanIsSupported" )]
        public static extern bool ScanIsSupported();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "ScanStart" )]
        public static extern bool ScanStart();

        [DllImport ("Ci52+SWS.dll", EntryPoint = "SetCurrentSample" )]
        public static extern bool SetCurrentSample( int sample );

        [DllImport ("Ci52+SWS.dll", EntryPoint = "SetOption" )]
        public static extern bool SetOption( string setting, string option );


        // IXDS4Driver implementation
        bool IXDS4Driver.AbortCalibration()
        {
            // The interface methods are implemented explicitly because C# does not allow an
            // instance method with the same name and parameter list as an existing static one.
            // Inside these bodies, the simple name binds to the static extern rather than back to
            // the interface method, so the call does not recurse.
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
            // PtrToStringAnsi copies characters up to the first null into a new managed string. A
            // null pointer from the library yields null rather than an empty string, so callers of
            // this and the other string-returning methods may receive null.
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize)
        {
            // The caller's arrays are forwarded as is, so the data the library writes ends up in
            // the same outputBuffer the caller passed in. The int result is returned without
            // interpretation.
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
            // The text is copied at once, so the returned string stays valid even if later native
            // calls reuse or overwrite the library's error buffer.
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
            // The index is forwarded unchecked; a value from 0 up to GetSpectralSetCount() minus
            // one is the range that count describes.
            return Marshal.PtrToStringAnsi(GetSpectralSetName(index));
        }

        int IXDS4Driver.GetWavelengthCount()
        {
            return GetWavelengthCount();
        }

        int IXDS4Driver.GetWavelengthValue(int index)
        {
            // The index is forwarded unchecked; GetWavelengthCount() gives the number of entries
            // this index ranges over.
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
            // Each call copies the current native text for one patch and data set. Reading all
            // patches means looping patchIndex from 0 up to ScanGetCount() minus one.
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
            // This answer is a constant and makes no native call, unlike ScanIsSupported, which
            // asks the library.
            return true;
        }
    }
}
