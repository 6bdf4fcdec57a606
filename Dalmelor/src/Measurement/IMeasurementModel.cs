/*
 * Takes measurements from a main instrument and a portable one, and extends
 * IMeasurementPerformedModel with its MeasurementCompleted and MeasurementTaken events. It covers
 * connecting for calibration or measurement, spot size, averaging of stored measurements, and
 * titles and instructions by activation type. It also triggers measurements and polls for them.
 * Portable samples come as IStoredSample values. StartGetRemainingSamples pairs with the
 * GetRemainingSamplesCompleted event, which carries samples, and the GetRemainingSamplesError
 * event, which carries an Exception.
 */
using System.Collections.Generic;
using InstrumentDrivers;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;
using System;
using SoldaTix.Utility;

namespace Dalmelor.Measurement
{
	public interface IMeasurementModel : IMeasurementPerformedModel
	{
		event GenericEventWithStringHandler MeasurementFailed;

		event Action ReloadText;

		event Action ReloadAveragingStatus;

		event Action MeasurementCancelled;

		InstrumentType CurrentlyConnectedInstrument { get; }

		InstrumentType CurrentlyConnectedPortableInstrument { get; }

		EInstrumentActivationType GetDeviceActivationType();

		bool IsInstrumentEnabled();

		bool IsInstrumentConnected();

		bool IsInstrumentSelected();

		void ConnectForCalibration();

		bool IsCalibrationRequired();

		void DisconnectCalibration();

		bool IsSpotSizeChangingAvailable();

		bool IsAlreadyConnected();

		ESpotSize GetCurrentSpotSize();

		void SetSpotSize(ESpotSize spotSize);

		bool IsAveragingEnabled();

		int GetNumberOfMeasurementsTaken();

		void AcceptAveragedMeasurements();

		void ClearStoredMeasurements();

		bool IsConditionalAveragingTriggered();

		string GetMeasurementTitle();

		string GetMeasurementInstructions(EInstrumentActivationType eInstrumentActivationType);

		string GetMeasurementButtonInstructions(EInstrumentActivationType type);

		/// <summary>
		/// The given determiner supplies the mode through its read-only CurrentMeasurementMode
		/// property.
		/// </summary>
		void SetCurrentMeasurementModeDeterminer(IMeasurementModeDeterminer measurementMode);

		void VerifyConnectionCreated();

		bool IsActivateMeasurementAvailable();

		bool IsMeasurementActivated();

		void ConnectForMeasurement();

		void StartMeasurementPolling();

		void TriggerMeasurement();

		bool IsMeasurementInProgress();

		void DisconnectMeasurement();

		bool ArePortableMeasurementsEnabled();

		bool IsPortableDeviceConnected();

		IEnumerable<IStoredSample> GetPortableSamples();

		/// <summary>
		/// Takes the current sample count as an int.
		/// </summary>
		bool AreMorePortableSamplesAvailable(int currentNumberSamples);

		void StartGetRemainingSamples(int numberOfCurrentSamples);

		event RetrieveSamplesDelegate GetRemainingSamplesCompleted;

		event Action<Exception> GetRemainingSamplesError;

		void VerifyPortableConnection();

		void SelectPortableMeasurement(IStoredSample sample);
	}
}
