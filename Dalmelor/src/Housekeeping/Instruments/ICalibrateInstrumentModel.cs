/*
 * Drives instrument calibration by ECalibrationType: queries for supported, ready, required and
 * progress-available sit beside actions that perform, poll for, abort or verify a calibration.
 * Outcomes are reported through four events, CalibrationSuccess, CalibrationFailure,
 * CalibrationError and VerifyComplete. The last error is also available as an Exception, a
 * message, details and a number string. Connection checks, spot and background light controls, and
 * the remaining wait seconds complete the set, and UserCancelled can be both read and set.
 */
using System;
using InstrumentDrivers;

namespace Dalmelor.Housekeeping.Instruments
{
	public interface ICalibrateInstrumentModel
	{
		bool ValidateConnectionToCurrentlySelectedInstrument();

		void PerformCalibration(ECalibrationType whichCalType);

		/// <summary>
		/// The property is typed as object, so callers must cast it to whatever concrete instrument
		/// type they expect.
		/// </summary>
		object CurrentlyConnectedInstrument { get; }

		bool UserCancelled { get; set; }

		bool IsCalibrationReady(ECalibrationType calibrationType);

		bool IsCalibrationSupported(ECalibrationType calibrationType);

		bool IsCalibrationRequired();

		EInstrumentActivationType GetCalibrationActivationType();

		bool CheckForCalibrationError();

		void DisableSpotCalibration();

		void AbortSpotCalibration();

		int GetRemainingWaitSeconds();

		Exception GetInstrumentError();

		string GetErrorMessage();

		string GetErrorDetails();

		string GetErrorNumber();

		bool IsConnected();

		bool DoesCalPlaqueHaveCover();

		bool IsCurrentInstrumentiVue();

		bool IsWaitForCalibrationReadySupported();

		string GetBlackCalibrationInstructionsForInstrument();

		string GetBlackCalibrationHeaderForInstrument();

		bool IsVerifyWhiteCalibrationSupported();

		void VerifyWhiteCalibration();

		void EnableBackgroundLights();

		void DisableBackgroundLights();

		void StartPollingForCalibration(ECalibrationType calType);

		event CalibrationComplete CalibrationSuccess;

		event CalibrationComplete CalibrationFailure;

		event CalibrationError CalibrationError;

		event VerifyComplete VerifyComplete;

		bool CanConnect();

		bool IsUpdateCalibrationProgressAvailable(ECalibrationType calibrationType);

		double GetExpectedCalibrationTimeSeconds();

		void ShowiVueCleaningVideo();
	}
}
