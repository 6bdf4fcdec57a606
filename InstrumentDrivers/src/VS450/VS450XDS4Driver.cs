/*
 * Exposes a spectrophotometer-style instrument through the IXDS4Driver interface by forwarding
 * each interface call to an exported function of the native VS450.dll library. The interface
 * members are explicit implementations that call public static extern declarations of the same
 * name, so code holding an IXDS4Driver gets managed types while code calling the statics directly
 * gets raw native values. Native functions that return text hand back an IntPtr, which the wrapper
 * converts with Marshal.PtrToStringAnsi. The class keeps no state of its own, so connection,
 * calibration, sample and scan state all live inside the native library.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.VS450
{
    /// <summary>
    /// Every instance forwards to the same process-wide native library, so two instances share one
    /// connection and one set of samples rather than driving separate devices.
    /// </summary>
    public class VS450XDS4Driver : IXDS4Driver
    {
        #region IXDS4Driver Members

        /// <summary>
        /// Each explicit member forwards to the static extern of the same name; the explicit form
        /// is what lets the interface methods and the externs share names without clashing.
        /// </summary>
        bool IXDS4Driver.AbortCalibration()      { return AbortCalibration(); }
        bool IXDS4Driver.Calibrate()             { return Calibrate(); }
        bool IXDS4Driver.CalibrateStep(string calstep)      { return CalibrateStep(calstep); }
        bool IXDS4Driver.ClearSamples()          { return ClearSamples(); }
        bool IXDS4Driver.Configure()             { return Configure(); }
        bool IXDS4Driver.Connect()               { return Connect(); }
        bool IXDS4Driver.Disconnect()            { return Disconnect(); }
        /// <summary>
        /// PtrToStringAnsi copies the native text into a new managed string, so the result stays
        /// valid whatever the library later does with its buffer, and a null pointer comes back as
        /// null rather than throwing.
        /// </summary>
        string IXDS4Driver.Execute(string setting)             { return Marshal.PtrToStringAnsi(Execute(setting)); }
        /// <summary>
        /// Nothing here checks inputLength or outputBufferSize against the array lengths, so
        /// callers must keep both within the arrays they pass; the int result is returned
        /// unchanged.
        /// </summary>
        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[ ] outputBuffer, uint outputBufferSize) => 
            ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
        string IXDS4Driver.GetAvailableSettings() { return Marshal.PtrToStringAnsi(GetAvailableSettings()); }
        string IXDS4Driver.GetCalMode()          { return Marshal.PtrToStringAnsi(GetCalMode()); }
        /// <summary>
        /// Progress and status codes pass through unchanged, with no mapping to named values in
        /// this layer.
        /// </summary>
        int IXDS4Driver.GetCalProgress()         { return GetCalProgress(); }
        int IXDS4Driver.GetCalStatus()           { return GetCalStatus(); }
        string IXDS4Driver.GetCalSteps()         { return Marshal.PtrToStringAnsi(GetCalSteps()); }
        int IXDS4Driver.GetLastErrorCode()       { return GetLastErrorCode(); }
        string IXDS4Driver.GetLastErrorString()  { return Marshal.PtrToStringAnsi(GetLastErrorString()); }
        string IXDS4Driver.GetOption(string setting)            { return Marshal.PtrToStringAnsi(GetOption(setting)); }
        int IXDS4Driver.GetSampleCount()         { return GetSampleCount(); }
        /// <summary>
        /// The dataSet and wl indices reach the native library unvalidated; their valid ranges are
        /// whatever the library reports, for example through GetSpectralSetCount and
        /// GetWavelengthCount.
        /// </summary>
        float IXDS4Driver.GetSampleData(int dataSet, int wl)    { return GetSampleData(dataSet, wl); }
        string IXDS4Driver.GetSerialNum()        { return Marshal.PtrToStringAnsi(GetSerialNum()); }
        string IXDS4Driver.GetSettingOptions(string setting)    { return Marshal.PtrToStringAnsi(GetSettingOptions(setting)); }
        float IXDS4Driver.GetSpectralData(int dataSet, int wl)  { return GetSpectralData(dataSet, wl); }
        int IXDS4Driver.GetSpectralSetCount()    { return GetSpectralSetCount(); }
        string IXDS4Driver.GetSpectralSetName(int index) { return Marshal.PtrToStringAnsi(GetSpectralSetName(index)); }
        int IXDS4Driver.GetWavelengthCount()     { return GetWavelengthCount(); }
        int IXDS4Driver.GetWavelengthValue(int index) { return GetWavelengthValue(index); }
        bool IXDS4Driver.IsConnected()           { return IsConnected(); }
        bool IXDS4Driver.IsDataReady()           { return IsDataReady(); }
        bool IXDS4Driver.Measure()               { return Measure(); }
        bool IXDS4Driver.ScanAbort()             { return ScanAbort(); }
        /// <summary>
        /// The patch count and width are passed through unchanged for the native library to accept
        /// or reject.
        /// </summary>
        bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth) => ScanConfig(patchCount, patchWidth);
        int IXDS4Driver.ScanGetCount()           { return ScanGetCount(); }
        /// <summary>
        /// Scan results arrive as native text rather than numbers, converted the same way as the
        /// other string getters.
        /// </summary>
        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet) { return Marshal.PtrToStringAnsi(ScanGetData(patchIndex, dataSet)); }
        int IXDS4Driver.ScanGetStatus()          { return ScanGetStatus(); }
        bool IXDS4Driver.ScanIsSupported()       { return ScanIsSupported(); }
        bool IXDS4Driver.ScanStart()             { return ScanStart(); }
        bool IXDS4Driver.SetCurrentSample(int sample) { return SetCurrentSample(sample); }
        bool IXDS4Driver.SetOption(string setting, string option)      { return SetOption(setting, option); }
        /// <summary>
        /// Answered in managed code without calling the native library, so this driver always
        /// reports that transforms are unsupported.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported() => false;

        #endregion

        /// <summary>
        /// With no CharSet or marshaling attributes, these declarations use the DllImport defaults:
        /// strings go out as ANSI, and bool returns are read as a 4-byte Win32 BOOL. The library
        /// loads on the first call, which throws DllNotFoundException if it cannot be found or
        /// EntryPointNotFoundException if an export is missing.
        /// </summary>
        [DllImport("VS450.dll", EntryPoint = "AbortCalibration") ]
        public static extern bool AbortCalibration(); 

        [DllImport("VS450.dll", EntryPoint = "Calibrate") ]
        public static extern bool Calibrate();

        [DllImport("VS450.dll", EntryPoint = "CalibrateStep") ]
        public static extern bool CalibrateStep( string calstep );

        [DllImport("VS450.dll", EntryPoint = "ClearSamples") ]
        public static extern bool ClearSamples();

        [DllImport("VS450.dll", EntryPoint = "Configure") ]
        public static extern bool Configure();

        [DllImport("VS450.dll", EntryPoint = "Connect") ]
        public static extern bool Connect();

        [DllImport("VS450.dll", EntryPoint = "Disconnect") ]
        public static extern bool Disconnect(); 

        /// <summary>
        /// Returns a pointer owned by the native library; calling this directly yields the raw
        /// IntPtr, not the converted string that the interface member gives.
        /// </summary>
        [DllImport("VS450.dll", EntryPoint = "Execute") ]
        public static extern IntPtr Execute( string cmdstring );

        /// <summary>
        /// The Out attribute copies the array contents back from the native side after the call, so
        /// outputBuffer holds whatever the library wrote.
        /// </summary>
        [DllImport("VS450.dll", EntryPoint = "ExecuteBinary")]
        public static extern int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);

        [DllImport("VS450.dll", EntryPoint = "GetAvailableSettings") ]
        public static extern IntPtr GetAvailableSettings() ;

        [DllImport("VS450.dll", EntryPoint = "GetCalMode") ]
        public static extern IntPtr GetCalMode() ;

        [DllImport("VS450.dll", EntryPoint = "GetCalProgress") ]
        public static extern int GetCalProgress() ;

        [DllImport("VS450.dll", EntryPoint = "GetCalStatus") ]
        public static extern int GetCalStatus() ;

        [DllImport("VS450.dll", EntryPoint = "GetCalSteps") ]
        public static extern IntPtr GetCalSteps() ;

        [DllImport("VS450.dll", EntryPoint = "GetLastErrorCode") ]
        public static extern int GetLastErrorCode() ;

        [DllImport("VS450.dll", EntryPoint = "GetLastErrorString") ]
        public static extern IntPtr GetLastErrorString() ;

        [DllImport("VS450.dll", EntryPoint = "GetOption") ]
        public static extern IntPtr GetOption( string setting ) ;

        [DllImport("VS450.dll", EntryPoint = "GetSampleCount") ]
        public static extern int GetSampleCount() ;

        [DllImport("VS450.dll", EntryPoint = "GetSampleData") ]
        public static extern float GetSampleData( int dataSet, int wl ) ;

        [DllImport("VS450.dll", EntryPoint = "GetSerialNum") ]
        public static extern IntPtr GetSerialNum() ;

        [DllImport("VS450.dll", EntryPoint = "GetSettingOptions") ]
        public static extern IntPtr GetSettingOptions( string setting ) ;

        [DllImport("VS450.dll", EntryPoint = "GetSpectralData") ]
        public static extern float GetSpectralData( int dataSet, int wl );

        [DllImport("VS450.dll", EntryPoint = "GetSpectralSetCount") ]
        public static extern int GetSpectralSetCount() ;

        [DllImport("VS450.dll", EntryPoint = "GetSpectralSetName") ]
        public static extern IntPtr GetSpectralSetName( int index );

        [DllImport("VS450.dll", EntryPoint = "GetWavelengthCount") ]
        public static extern int GetWavelengthCount( ) ;

        [DllImport("VS450.dll", EntryPoint = "GetWavelengthValue") ]
        public static extern int GetWavelengthValue( int index ) ;

        /// <summary>
        /// The bool result is read as a 4-byte native BOOL, so any nonzero value from the library
        /// maps to true.
        /// </summary>
        [DllImport("VS450.dll", EntryPoint = "IsConnected") ]
        public static extern bool IsConnected();

        [DllImport("VS450.dll", EntryPoint = "IsDataReady") ]
        public static extern bool IsDataReady() ;

        [DllImport("VS450.dll", EntryPoint = "Measure") ]
        public static extern bool Measure() ;

        [DllImport("VS450.dll", EntryPoint = "ScanAbort") ]
        public static extern bool ScanAbort();

        [DllImport("VS450.dll", EntryPoint = "ScanConfig") ]
        public static extern bool ScanConfig( int patchCount, float patchWidth );

        [DllImport("VS450.dll", EntryPoint = "ScanGetCount") ]
        public static extern int ScanGetCount();

        [DllImport("VS450.dll", EntryPoint = "ScanGetData") ]
        public static extern IntPtr ScanGetData( int patchIndex, int dataSet );

        [DllImport("VS450.dll", EntryPoint = "ScanGetStatus") ]
        public static extern int ScanGetStatus();

        [DllImport("VS450.dll", EntryPoint = "ScanIsSupported") ]
        public static extern bool ScanIsSupported();

        [DllImport("VS450.dll", EntryPoint = "ScanStart") ]
        public static extern bool ScanStart();

        [DllImport("VS450.dll", EntryPoint = "SetCurrentSample") ]
        public static extern bool SetCurrentSample( int sample );

        /// <summary>
        /// Both the setting and the option are marshaled as ANSI strings, so characters outside the
        /// current ANSI code page may not reach the library intact.
        /// </summary>
        [DllImport("VS450.dll", EntryPoint = "SetOption") ]
        public static extern bool SetOption( string setting, string option );
    }
}
