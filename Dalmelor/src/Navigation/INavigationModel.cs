/*
 * Holds the current ENavigationMode, with a CurrentModeChanged event that carries an
 * ENavigationMode. SetCurrentModeDontRunInitializationCode is a second setter beside
 * SetCurrentMode. It also exposes a settings wrapper, launches formula correction and manual
 * entry, and answers instrument, calibration and paint database availability checks.
 */
using SoldaTix.Utility;

namespace Dalmelor.Navigation
{
	public interface INavigationModel
	{
		event GenericEventWithArgumentHandler<ENavigationMode> CurrentModeChanged;
		ENavigationMode CurrentMode { get; }
		void SetCurrentMode(ENavigationMode navigationMode);
		void SetCurrentModeDontRunInitializationCode(ENavigationMode navigationMode);
		ISettingsWrapper GetSettingsWrapper();
	    void LaunchFormulaCorrection();
        bool IsInstrumentSelected();
        bool IsCalibrationRequired();
        void VerifyConnectionCreated();
        bool AreValidPaintDatabasesAvailable();

        void LaunchManualEntry();
        bool AreAnyPaintLinesAvailable();
        string GetBackgroundImageFromLogoKit();
	}
}
