/*
 * Declares the contract an instrument driver implements: connecting, configuring through named
 * string settings and options, calibrating, measuring, reading sample and spectral values indexed
 * by data set and wavelength, patch scanning and last-error queries. Most methods report success
 * as bool or return strings and counts, and nothing here enforces an order of calls.
 */
namespace InstrumentDrivers
{
    using System.Runtime.InteropServices;

    public interface IXDS4Driver
    {
        bool AbortCalibration();

        bool Calibrate();

        bool CalibrateStep(string calstep);

        bool ClearSamples();

        bool Configure();

        bool Connect();

        bool Disconnect();

        string Execute(string setting);

        /// <summary>
        /// The [Out] attribute marks outputBuffer as filled by the callee, so under interop
        /// marshalling its contents are copied back to the caller; both lengths travel separately
        /// from their arrays.
        /// </summary>
        int ExecuteBinary(byte[] inputBuffer, uint inputLength, uint timeout, [Out] byte[] outputBuffer, uint outputBufferSize);

        string GetAvailableSettings();

        string GetCalMode();

        int GetCalProgress();

        int GetCalStatus();

        string GetCalSteps();

        int GetLastErrorCode();

        string GetLastErrorString();

        string GetOption(string setting);

        int GetSampleCount();

        float GetSampleData(int dataSet, int wl);

        string GetSerialNum();

        string GetSettingOptions(string setting);

        float GetSpectralData(int dataSet, int wl);

        int GetSpectralSetCount();

        string GetSpectralSetName(int index);

        int GetWavelengthCount();

        int GetWavelengthValue(int index);

        bool IsConnected();

        bool IsDataReady();

        bool Measure();

        bool ScanAbort();

        bool ScanConfig(int patchCount, float patchWidth);

        int ScanGetCount();

        string ScanGetData(int patchIndex, int dataSet);

        int ScanGetStatus();

        bool ScanIsSupported();

        bool ScanStart();

        bool SetCurrentSample(int sample);

        bool SetOption(string setting, string option);

        bool IsTransformSupported();
    }
}
