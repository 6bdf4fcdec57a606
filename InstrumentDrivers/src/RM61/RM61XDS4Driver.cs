/*
 * Exposes the functions of the native RM61.dll to managed code and adapts them to the IXDS4Driver
 * interface. Each native entry point is declared once as a public static extern, and a matching
 * explicit interface member forwards to it with the same arguments. Native character pointers are
 * turned into managed strings with Marshal.PtrToStringAnsi, while numeric and bool results pass
 * through unchanged. The class has no fields, so all state lives in the native library, and it
 * enforces no call order of its own.
 */
using System;
using System.Runtime.InteropServices;

namespace InstrumentDrivers.RM61 {
    /// <summary>
    /// The interface members are implemented explicitly, so they are reachable only through an
    /// IXDS4Driver reference. The static externs stay public and can also be called directly on the
    /// class.
    /// </summary>
    public class RM61XDS4Driver : IXDS4Driver {
        /// <summary>
        /// CharSet.Ansi makes string arguments such as calstep, setting and option marshal as
        /// single-byte ANSI strings. A bool result uses the default 4-byte Win32 BOOL marshaling,
        /// where any nonzero value becomes true.
        /// </summary>
        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool AbortCalibration();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool Calibrate();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool CalibrateStep(string calstep);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool ClearSamples();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool Configure();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool Connect();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool Disconnect();

        /// <summary>
        /// This returns a pointer to a native string rather than a string, so the interface wrapper
        /// converts it. The same pattern applies to every IntPtr-returning declaration below.
        /// </summary>
        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr Execute(string cmdstring);

        /// <summary>
        /// The arrays reach native code as bare pointers, so inputLength and outputBufferSize are
        /// the only sizes the native side receives. The [Out] attribute marks outputBuffer as
        /// written by native code, and the written bytes appear in the caller's own array after the
        /// call.
        /// </summary>
        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern int ExecuteBinary(byte[] inputBuffer, 
                                               uint inputLength, 
                                               uint timeout, 
                                               [Out] byte[] outputBuffer, 
                                               uint outputBufferSize);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetAvailableSettings();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetCalMode();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern int GetCalProgress();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern int GetCalStatus();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetCalSteps();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern int GetLastErrorCode();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetLastErrorString();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetOption(string setting);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern int GetSampleCount();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern float GetSampleData(int dataSet, int wl);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetSerialNum();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetSettingOptions(string setting);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern float GetSpectralData(int dataSet, int wl);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern int GetSpectralSetCount();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr GetSpectralSetName(int index);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern int GetWavelengthCount();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern int GetWavelengthValue(int index);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool IsConnected();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool IsDataReady();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool Measure();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool ScanAbort();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool ScanConfig(int patchCount, float patchWidth);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern int ScanGetCount();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr ScanGetData(int patchIndex, int dataSet);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern int ScanGetStatus();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool ScanIsSupported();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool ScanStart();

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool SetCurrentSample(int sample);

        [DllImport("RM61.dll", CharSet = CharSet.Ansi)]
        public static extern bool SetOption(string setting, string option);

        /// <summary>
        /// Inside an explicit implementation, the simple name AbortCalibration resolves to the
        /// static extern, because explicitly implemented interface members cannot be called by
        /// simple name. This is therefore a forward to the DLL and not a recursive call, and the
        /// same holds for every forwarder below.
        /// </summary>
        bool IXDS4Driver.AbortCalibration() {
            return AbortCalibration();
        }

        bool IXDS4Driver.Calibrate() {
            return Calibrate();
        }

        bool IXDS4Driver.CalibrateStep(string calstep) {
            return CalibrateStep(calstep);
        }

        bool IXDS4Driver.ClearSamples() {
            return ClearSamples();
        }

        bool IXDS4Driver.Configure() {
            return Configure();
        }

        bool IXDS4Driver.Connect() {
            return Connect();
        }

        bool IXDS4Driver.Disconnect() {
            return Disconnect();
        }
        
        /// <summary>
        /// Marshal.PtrToStringAnsi copies bytes up to the first null into a new managed string and
        /// returns null for IntPtr.Zero, so any string-returning member here may return null. The
        /// interface parameter is named setting but is passed as cmdstring.
        /// </summary>
        string IXDS4Driver.Execute(string setting) {
            return Marshal.PtrToStringAnsi(Execute(setting));
        }

        int IXDS4Driver.ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize) {
            return ExecuteBinary(inputBuffer, inputLength, timeout, outputBuffer, outputBufferSize);
        }

        string IXDS4Driver.GetAvailableSettings() {
            return Marshal.PtrToStringAnsi(GetAvailableSettings());
        }

        string IXDS4Driver.GetCalMode() {
            return Marshal.PtrToStringAnsi(GetCalMode());
        }

        int IXDS4Driver.GetCalProgress() {
            return GetCalProgress();
        }

        int IXDS4Driver.GetCalStatus() {
            return GetCalStatus();
        }

        string IXDS4Driver.GetCalSteps() {
            return Marshal.PtrToStringAnsi(GetCalSteps());
        }

        int IXDS4Driver.GetLastErrorCode() {
            return GetLastErrorCode();
        }

        string IXDS4Driver.GetLastErrorString() {
            return Marshal.PtrToStringAnsi(GetLastErrorString());
        }
        
        string IXDS4Driver.GetOption(string setting) {
            return Marshal.PtrToStringAnsi(GetOption(setting));
        }

        int IXDS4Driver.GetSampleCount() {
            return GetSampleCount();
        }

        /// <summary>
        /// No range check on dataSet or wl is made here, so any index goes straight to the native
        /// library and its float comes back as is.
        /// </summary>
        float IXDS4Driver.GetSampleData(int dataSet, int wl) {
            return GetSampleData(dataSet, wl);
        }

        string IXDS4Driver.GetSerialNum() {
            return Marshal.PtrToStringAnsi(GetSerialNum());
        }

        string IXDS4Driver.GetSettingOptions(string setting) {
            return Marshal.PtrToStringAnsi(GetSettingOptions(setting));
        }

        float IXDS4Driver.GetSpectralData(int dataSet, int wl) {
            return GetSpectralData(dataSet, wl);
        }

        int IXDS4Driver.GetSpectralSetCount() {
            return GetSpectralSetCount();
        }

        string IXDS4Driver.GetSpectralSetName(int index) {
            return Marshal.PtrToStringAnsi(GetSpectralSetName(index));
        }

        int IXDS4Driver.GetWavelengthCount() {
            return GetWavelengthCount();
        }

        int IXDS4Driver.GetWavelengthValue(int index) {
            return GetWavelengthValue(index);
        }

        bool IXDS4Driver.IsConnected() {
            return IsConnected();
        }

        bool IXDS4Driver.IsDataReady() {
            return IsDataReady();
        }

        bool IXDS4Driver.Measure() {
            return Measure();
        }

        bool IXDS4Driver.ScanAbort() {
            return ScanAbort();
        }

        bool IXDS4Driver.ScanConfig(int patchCount, float patchWidth) {
            return ScanConfig(patchCount, patchWidth);
        }

        int IXDS4Driver.ScanGetCount() {
            return ScanGetCount();
        }

        /// <summary>
        /// Patch data comes back as an ANSI string rather than as floats like GetSpectralData, so
        /// the caller must parse it.
        /// </summary>
        string IXDS4Driver.ScanGetData(int patchIndex, int dataSet) {
            return Marshal.PtrToStringAnsi(ScanGetData(patchIndex, dataSet));
        }

        int IXDS4Driver.ScanGetStatus() {
            return ScanGetStatus();
        }

        bool IXDS4Driver.ScanIsSupported() {
            return ScanIsSupported();
        }

        bool IXDS4Driver.ScanStart() {
            return ScanStart();
        }

        bool IXDS4Driver.SetCurrentSample(int sample) {
            return SetCurrentSample(sample);
        }

        bool IXDS4Driver.SetOption(string setting, string option) {
            return SetOption(setting, option);
        }

        /// <summary>
        /// This member is answered in managed code with a constant false and never calls RM61.dll,
        /// so the result does not depend on device or connection state.
        /// </summary>
        bool IXDS4Driver.IsTransformSupported() {
            return false;
        }
    }
}
