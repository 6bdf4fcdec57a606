/*
 * Test doubles for the instrument driver tests. FakeXds4Driver plays the XDS4 device: tests set
 * its public fields to choose what connecting, calibrating and measuring return, and every other
 * call gets a fixed answer. The drivers read those fields on each call, so a test can change them
 * between steps. The settings and timer stubs fix the culture and make calibration ready at once.
 * Awaited carries one event value from the thread that raises it to the waiting test.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using InstrumentDrivers;

namespace Enterprise.Tests.InstrumentDrivers
{
    /// <summary>
    /// Scriptable XDS4 instrument for the driver tests where the device is not the point.
    /// </summary>
    internal class FakeXds4Driver : IXDS4Driver
    {
        /// <summary>
        /// Public fields rather than properties; they are read on every call, so a test can script
        /// the next result at any point.
        /// </summary>
        public bool ConnectResult = true;
        public bool CalibrateStepResult = true;
        public bool MeasureResult = true;
        public int LastErrorCode;
        public string LastErrorString = "";
        /// <summary>
        /// Calibration steps, separated by semicolons. The VS3100 tests show that a type not listed
        /// here is refused.
        /// </summary>
        public string CalSteps = "White;Black";
        /// <summary>
        /// 31 zero readings by default; GetWavelengthCount follows the array length.
        /// </summary>
        public float[] Reflectances = new float[31];
        /// <summary>
        /// Replies to Execute, looked up by exact setting text; any other setting gets the fixed
        /// default reply.
        /// </summary>
        public readonly Dictionary<string, string> Replies = new Dictionary<string, string>();
        /// <summary>
        /// Follows the last Connect result, so IsConnected is false after a failed connect and
        /// after Disconnect.
        /// </summary>
        private bool _connected;

        public bool Connect() { _connected = ConnectResult; return ConnectResult; }
        public bool Disconnect() { _connected = false; return true; }
        public bool IsConnected() { return _connected; }
        public bool CalibrateStep(string calstep) { return CalibrateStepResult; }
        public bool Measure() { return MeasureResult; }
        public int GetLastErrorCode() { return LastErrorCode; }
        public string GetLastErrorString() { return LastErrorString; }
        public string GetCalSteps() { return CalSteps; }
        public string Execute(string setting) { string reply; return Replies.TryGetValue(setting, out reply) ? reply : "<00>"; }
        public string GetSerialNum() { return "FAKE01"; }
        public int GetWavelengthCount() { return Reflectances.Length; }
        /// <summary>
        /// Wavelengths step by 10 from 400, so the default 31 values run from 400 to 700.
        /// </summary>
        public int GetWavelengthValue(int index) { return 400 + 10 * index; }
        public int GetSpectralSetCount() { return 1; }
        /// <summary>
        /// dataSet is ignored, since there is only one spectral set.
        /// </summary>
        public float GetSpectralData(int dataSet, int wl) { return Reflectances[wl]; }
        public string GetSpectralSetName(int index) { return "SIMPLE"; }
        /// <summary>
        /// Returns 0 and leaves the output buffer unchanged.
        /// </summary>
        public int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, byte[] outputBuffer, uint outputBufferSize) { return 0; }

        /// <summary>
        /// The members from here on return fixed values. Calibration looks finished (progress 100,
        /// status 0), data is always ready, and scanning reports that it is unsupported.
        /// </summary>
        public bool AbortCalibration() { return true; }
        public bool Calibrate() { return true; }
        public bool ClearSamples() { return true; }
        public bool Configure() { return true; }
        public string GetAvailableSettings() { return ""; }
        public string GetCalMode() { return ""; }
        public int GetCalProgress() { return 100; }
        public int GetCalStatus() { return 0; }
        public string GetOption(string setting) { return ""; }
        public int GetSampleCount() { return 0; }
        public float GetSampleData(int dataSet, int wl) { return 0; }
        public string GetSettingOptions(string setting) { return ""; }
        public bool IsDataReady() { return true; }
        public bool ScanAbort() { return false; }
        public bool ScanConfig(int patchCount, float patchWidth) { return false; }
        public int ScanGetCount() { return 0; }
        public string ScanGetData(int patchIndex, int dataSet) { return ""; }
        public int ScanGetStatus() { return 0; }
        public bool ScanIsSupported() { return false; }
        public bool ScanStart() { return false; }
        public bool SetCurrentSample(int sample) { return true; }
        public bool SetOption(string setting, string option) { return true; }
        public bool IsTransformSupported() { return false; }
    }

    internal class TestInstrumentSettings : IInstrumentDriverSettings
    {
        /// <summary>
        /// The culture is fixed at en-US. The connection method properties only store what is set
        /// and start as null.
        /// </summary>
        public string CurrentCulture { get { return "en-US"; } }
        public string ConnectionMethod552 { get; set; }
        public string ConnectionMethodSP52 { get; set; }
        public string ConnectionMethodSp6x { get; set; }
        public string ConnectionMethodCfs57 { get; set; }
        public string ConnectionMethodCf57 { get; set; }
        public string ConnectionMethodRM400 { get; set; }
        public string ConnectionMethodRM425 { get; set; }
        public string ConnectionMethodRM61 { get; set; }
        public string ConnectionMethod96x { get; set; }
        public string Sp6xInstrumentType { get; set; }
    }

    /// <summary>
    /// Every calibration type is ready at once, and the remaining wait is reported as -1.
    /// </summary>
    internal class NoWaitCalibrationTimer : ICalibrationWaitTimer
    {
        public bool IsCalibrationReady(ECalibrationType calibrationType) { return true; }
        public void StartWaitTimer() { }
        public int GetRemainingWaitSeconds() { return -1; }
    }

    /// <summary>
    /// Waits for one event that the manager raises on another thread.
    /// </summary>
    internal class Awaited<T>
    {
        /// <summary>
        /// ManualResetEventSlim stays set once signalled, so a Wait that starts after the event has
        /// fired returns at once.
        /// </summary>
        private readonly ManualResetEventSlim _raised = new ManualResetEventSlim();
        private T _value;

        /// <summary>
        /// The value is stored before the signal, so Wait reads it only after it is there. A second
        /// raise overwrites the first value.
        /// </summary>
        public void Set(T value) { _value = value; _raised.Set(); }

        public T Wait()
        {
            // Throws TimeoutException after 20 seconds so a missing event fails the test instead
            // of hanging the run.
            if (!_raised.Wait(TimeSpan.FromSeconds(20))) { throw new TimeoutException("The event was not raised"); }
            return _value;
        }
    }
}
