/*
 * Declares one spot instrument driver. Its members mirror the spot side of
 * IInstrumentDriverManager, but its events use the MeasurementSuccess, MeasurementError and
 * CalibrationError delegates, and one of them is named CalibrateException. Calibration,
 * measurement and instrument information each have their own connect and disconnect pair. Results
 * of the void operations come back only through the events, and LastInstrumentError holds the most
 * recent failure as an Exception.
 */
using System;
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;
using SoldaTix;

namespace InstrumentDrivers
{
    /// <summary>
    /// Spot measurement driver: connection, calibration, measurement and instrument information.
    /// Results of calibrations and measurements arrive through the events.
    /// </summary>
    public interface IWombatDriver
    {
        Exception LastInstrumentError { get; }

        bool IsConnectionCreated();
        /// <summary>
        /// There are two ways to create a connection for an InstrumentType, and IsConnectionCreated
        /// reports whether one exists.
        /// </summary>
        void CreateAutoConnection(InstrumentType instrumentType);
        void CreateLastKnownConnectionFor(InstrumentType instrumentType);
        bool IsConnected();
        void DestroyConnection();

        List<IDiagnosticResult> RunDiagnostics();
        bool IsDiagnosticsSupported();
        bool IsDASTDiagnosticsSupported();
        InstrumentOdometers GetOdometers();
        bool IsOdometerSupported();

        void ConnectForCalibration();
        void DisconnectCalibration();
        void CancelCurrentCalibration();
        /// <summary>
        /// The outcome is raised on CalibrateSuccess, CalibrateFail or CalibrateException rather
        /// than returned.
        /// </summary>
        void PerformSpotCalibration(ECalibrationType calibrationType);
        void PollForCalibration(ECalibrationType calibrationType);
        bool IsCalibrationSupported(ECalibrationType calibrationType);
        bool IsCalibrationRequired();
        bool IsCalibrationRequiredAlreadyConnected();
        EInstrumentActivationType GetCalibrationActivationType();
        event CalibrationComplete CalibrateSuccess;
        event CalibrationComplete CalibrateFail;
        event CalibrationError CalibrateException;
        bool IsVerifyInstrumentCalibrationSupported();
        void VerifyCalibration();
        event VerifyComplete VerifyComplete;

        EInstrumentActivationType GetMeasurementActivationType();
        void ConnectForMeasurement();
        void DisconnectMeasurement();
        void CancelCurrentMeasurement();
        /// <summary>
        /// The result is raised on MeasurementSuccess or MeasurementError. PollForMeasurement and
        /// PerformMeasurementWithTextureVerify are the other ways to start one.
        /// </summary>
        void PerformMeasurement();
        void PollForMeasurement();
        void PerformMeasurementWithTextureVerify();
        event MeasurementSuccess MeasurementSuccess;
        event MeasurementError MeasurementError;
        event Action MeasurementCancelled;

        void ConnectForInstrumentInformation();
        void DisconnectInstrumentInformation();
        string GetSerialNumber();
        string GetFirmwareVersion();
        string GetModelNumber();
        /// <summary>
        /// Plaque data is offered both as a raw double array and as an XYZLAB value.
        /// </summary>
        double[] GetCalibrationPlaqueValues();
        XYZLAB GetCalibrationPlaqueXYZLAB();
        string[] GetCalibrationWavelengths();

        bool IsChangeSpotSizeSupported();
        void SetSmallSpotSize();
        void SetLargeSpotSize();
        ESpotSize GetCurrentSpotSize();
        bool IsInstrumentInNormalPosition();
        void EnableBackgroundLights();
        void DisableBackgroundLights();
        /// <summary>
        /// Tells whether PerformMeasurementWithTextureVerify is available on this driver.
        /// </summary>
        bool IsPerformMeasurementWithTextureVerifySupported();
        bool IsGlossSuppliedWithMeasurement();
        bool IsLivePreviewSupported();
        bool IsDominantColorExtractionSupported();

        bool IsTransformSupported();
        IEnumerable<string> GetSupportedTransformations();
        string GetActiveTransform();
        bool SetActiveTransform(string transformName);
        void CacheAndThenTurnOffTransform();
        void TurnTransformBackOnFromCache();
    }
}
