/*
 * Declares the contract the application uses for color instruments: one spot instrument that
 * calibrates and measures live, and one portable instrument whose stored readings are read back.
 * Calibration, verification and measurement start through void methods, and their results arrive
 * only through the events, so a caller subscribes before starting them. The spot and portable
 * sides have parallel members for identity, plaque values and wavelengths. CurrentInstrumentType
 * and CurrentPortableInstrumentType tell which device each side is bound to.
 */
using System;
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.SpecialDeviceServices;

namespace InstrumentDrivers
{
    /// <summary>
    /// The instrument facade the application uses: one current spot instrument and one current
    /// portable instrument, chosen by InstrumentType.
    /// </summary>
    public interface IInstrumentDriverManager
    {
        /// <summary>
        /// Success and failure share one delegate type. A caller needs CalibrateSuccess,
        /// CalibrateFail and CalibrateError together to hear every outcome of a calibration.
        /// </summary>
        event CalibrationComplete CalibrateSuccess;
        event CalibrationComplete CalibrateFail;
        event CalibrationError CalibrateError;
        event VerifyComplete VerifyComplete;
        /// <summary>
        /// Carries the finished IMeasurement. MeasurementError and MeasurementCancelled report the
        /// other outcomes of a spot measurement.
        /// </summary>
        event Action<IMeasurement> MeasurementCompleted;
        event Action<Exception> MeasurementError;
        event Action MeasurementCancelled;

        InstrumentType CurrentInstrumentType { get; }
        InstrumentType CurrentPortableInstrumentType { get; }

        void ConnectToPortableDevice(InstrumentType instrumentType);
        void DisconnectPortableDevice();
        /// <summary>
        /// Reads everything the portable device holds. RetrievedStoredSamplesRanged and
        /// RetrieveStoredMeasurementFromPortableDevice read parts of it by sample index.
        /// </summary>
        IEnumerable<IMeasurement> RetrieveStoredMeasurementsFromPortableDevice();
        IEnumerable<IStoredSample> RetrieveStoredSamplesFromPortableDevice();
        /// <summary>
        /// The indices select a span of stored samples, and GetNumberOfStoredMeasurements gives the
        /// count to keep them within.
        /// </summary>
        IEnumerable<IStoredSample> RetrievedStoredSamplesRanged(int startSampleIndex, int endSampleIndex);
        IMeasurement RetrieveStoredMeasurementFromPortableDevice(int sampleIndex);
        int GetNumberOfStoredMeasurements();
        void DestroyPortableConnection();
        bool IsPortableConnected();

        XYZLAB GetCalibrationPlaqueXYZLAB();
        double GetCalibrationPlaqueTolerance();
        List<InstrumentType> GetSupportedSpotDevices();
        List<InstrumentType> GetSupportedPortableDevices();
        bool IsConnectionCreated();
        bool IsPortableConnectionCreated();
        /// <summary>
        /// Creating a connection and connecting to it are separate steps here, each with its own
        /// check: IsPortableConnectionCreated and IsPortableConnected.
        /// </summary>
        void CreatePortableDeviceConnection(InstrumentType instrumentType);
        void RecreatePortableDeviceConnection(InstrumentType instrumentType);
        void GetSpotDeviceAutoConnection(InstrumentType instrumentDesc);
        void RecreateInstrumentConnection(InstrumentType instrumentDescription);
        bool VerifyConnectionCreated();
        bool IsConnected();
        void DestroyConnection();
        void LogOdometers();
        List<IDiagnosticResult> RunDiagnostics();
        bool IsDiagnosticsSupportedForConnectedInstrument();

        /// <summary>
        /// Returns nothing. The outcome comes through CalibrateSuccess, CalibrateFail or
        /// CalibrateError, and IsCalibrationSupported tells which ECalibrationType values the
        /// instrument accepts.
        /// </summary>
        void PerformSpotCalibration(ECalibrationType calibrationType);
        bool IsCalibrationSupported(ECalibrationType calibrationType);
        bool IsCalibrationRequired();
        bool IsCalibrationRequiredNoConnect();
        /// <summary>
        /// Returns an Exception object, not a numeric code.
        /// </summary>
        Exception GetLastInstrumentErrorCode();
        EInstrumentActivationType GetCalibrationActivationType();
        EInstrumentActivationType GetMeasurementActivationType();
        string GetInstrumentInformationSerialNumber();
        string GetInstrumentFirmwareVersion();
        string GetInstrumentPartNumber();
        string GetPortableInstrumentInformationSerialNumber();
        string GetPortableInstrumentFirmwareVersion();
        string GetPortableInstrumentPartNumber();
        /// <summary>
        /// Tells whether PerformVerifyCalibration applies; its outcome arrives through
        /// VerifyComplete.
        /// </summary>
        bool IsVerifyInstrumentCalibration();
        void PerformVerifyCalibration();

        void ConnectForSpotMeasurement();
        void DisconnectSpotMeasurement();
        void CancelSpotMeasurement();
        /// <summary>
        /// Starts a measurement whose result is raised on MeasurementCompleted or MeasurementError.
        /// PollForSpotMeasurement is its polling counterpart.
        /// </summary>
        void PerformSpotMeasurement();
        void PerformSpotMeasurementWithTextureVerify();
        void PollForSpotMeasurement();
        void EnableSpotCalibrationNoPerform();
        void DisableSpotCalibration();
        void SetCalibrationInProgress(bool inProgress);
        bool IsCalibrationInProgress();
        void AbortSpotCalibration();
        void EnableInstrumentConnectionInformation();
        void DisableInstrumentConnectionInformation();
        double[] GetCalPlaqueValues();
        double[] GetPortableCalPlaqueValues();
        void EnablePortableInstrumentConnectionInformation();
        void DisablePortableInstrumentConnectionInformation();
        string[] GetCalWavelengths();
        string[] GetPortableCalWavelengths();

        bool IsChangeSpotSizeSupported();
        void SetSmallSpotSize();
        void SetLargeSpotSize();
        ESpotSize GetCurrentSpotSize();
        bool IsInstrumentPositionNormal();
        /// <summary>
        /// Hands back a separate ISpecialDeviceServices object for the given instrument type, apart
        /// from this facade's own spot and portable connections.
        /// </summary>
        ISpecialDeviceServices GetLivePreviewDriver(InstrumentType instrumentType);
        void EnableBackgroundLights();
        void DisableBackgroundLights();
        void PollForCalibration(ECalibrationType calType);
        bool CanConnect();
        bool IsConditionalAveragingSupported();
        bool IsAutoSheenSupported();
        bool IsPortableAutoSheenSupported();
        bool IsLivePreviewSupported();
        bool IsDominantColorExtractionSupported();
        bool IsButtonPressSupported();
        bool IsCalPlaqueSliderPresent();
        ESliderPosition GetCalPlaqueSliderPosition();
        bool IsDASTDiagnosticsSupported();

        /// <summary>
        /// SetActiveTransform takes one of the names from GetSupportedTransformations and reports
        /// through its bool whether the change was accepted.
        /// </summary>
        bool IsTransformSupported();
        IEnumerable<string> GetSupportedTransformations();
        string GetActiveTransform();
        bool SetActiveTransform(string transformName);
        /// <summary>
        /// The cache and restore calls form a pair for switching the active transform off and then
        /// back on.
        /// </summary>
        void CacheAndThenTurnOffTransform();
        void TurnTransformBackOnFromCache();
    }
}
