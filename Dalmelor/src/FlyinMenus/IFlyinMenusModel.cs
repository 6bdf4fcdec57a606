/*
 * Backs the fly-in menus: printer test, dispenser software start, Windows shutdown, instrument
 * checks, mode switching, log wrap-up, and language selection with relaunch. Availability
 * properties and Is... checks tell the view what to offer. Three events signal settings changes, a
 * reload and a change in shutdown availability.
 */
using System;
using System.Collections.Generic;
using Dalmelor.Navigation;

namespace Dalmelor.FlyinMenus
{
    public interface IFlyinMenusModel
    {
        bool PrinterEnabled { get; }
        bool ShutdownAvailable { get; }
        ENavigationMode CurrentMode { get; }
        bool IsGoToExpertModeVisible { get; }
        void TestPrinter();
	    bool StartDispenserSoftware();
        void ShutdownWindows();
        bool IsInstrumentSelected();
        void VerifyConnectionCreated();
        void VerifyCanConnect();
        bool IsCalibrationRequired();
        bool IsInstrumentDiagosticsAvailable();
        void SetCurrentMode(ENavigationMode mode);
        void WrapUpLogs();
        bool IsBypassPassword();
        IEnumerable<string> GetSupportedLanguages();
        string GetSelectedLanguage();
        bool SetLanguage(string selectedLanguage);
        bool IsLanguageSelectionEnabled();
        void RelaunchApplication();
        bool IsStartDispenserSoftwareAvailable();
        event Action SettingsPropertyChanged;
        event Action Reload;
        event Action ShutdownAvailableChanged;
        bool AreDatabasesAvailable();
        bool IsDispenserMaintenanceAvailable();
    }
}
