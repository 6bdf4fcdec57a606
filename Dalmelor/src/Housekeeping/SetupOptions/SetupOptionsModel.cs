/*
 * Adapts the persisted application settings and the activation status to the setup-options screen.
 * Every Store method, and the CustomTitleText setter, writes one value to the settings wrapper and
 * saves at once, so each change is persisted on its own rather than in a batch. The matching Is
 * and Get methods read straight from the settings wrapper and keep no local copy. Two methods
 * consult IActivationStatus to decide which package level and which Capsure options the screen may
 * offer.
 */
using Activation;

namespace Dalmelor.Housekeeping.SetupOptions
{
    /// <summary>
    /// Holds no state beyond the two injected services and acts as a pass-through behind
    /// ISetupOptionsModel.
    /// </summary>
    public class SetupOptionsModel : ISetupOptionsModel
    {
        /// <summary>
        /// Save follows each single assignment, so changing several options costs one save per
        /// option.
        /// </summary>
        public void StoreColorHarmony(bool value)
        {
            _settingsWrapper.ColorHarmony = value;
            _settingsWrapper.Save();
        }

        public bool IsColorHarmony()
        {
            return (_settingsWrapper.ColorHarmony);
        }

        public void StoreCustomerFiles(bool value)
        {
            _settingsWrapper.CustomerFiles = value;
            _settingsWrapper.Save();
        }

        public bool IsCustomerFiles()
        {
            return (_settingsWrapper.CustomerFiles);
        }

        public void StoreMeasureColor(bool value)
        {
            _settingsWrapper.MeasureColor = value;
            _settingsWrapper.Save();
        }

        public bool IsMeasureColor()
        {
            return (_settingsWrapper.MeasureColor);
        }

        public void StoreFormulaCorrection(bool value)
        {
            _settingsWrapper.FormulaCorrection = value;
            _settingsWrapper.Save();
        }

        public bool IsFormulaCorrection()
        {
            return (_settingsWrapper.FormulaCorrection);
        }

        public void StoreManualEntryEditing(bool value)
        {
            _settingsWrapper.ManualEntryEditing = value;
            _settingsWrapper.Save();
        }

        public bool IsManualEntryEditing()
        {
            return (_settingsWrapper.ManualEntryEditing);
        }

        public void StoreToolsTips(bool value)
        {
            _settingsWrapper.ToolsTips = value;
            _settingsWrapper.Save();
        }

        public bool IsToolTips()
        {
            return (_settingsWrapper.ToolsTips);
        }

        public void StorePaletteSearch(bool value)
        {
            _settingsWrapper.PaletteSearch = value;
            _settingsWrapper.Save();
        }

        public bool IsPaletteSearch()
        {
            return (_settingsWrapper.PaletteSearch);
        }

        public void StoreColorLookup(bool value)
        {
            _settingsWrapper.ColorLookup = value;
            _settingsWrapper.Save();
        }

        public bool IsColorLookup()
        {
            return (_settingsWrapper.ColorLookup);
        }

        public void StoreLanguageSelection(bool value)
        {
            _settingsWrapper.LanguageSelection = value;
            _settingsWrapper.Save();
        }

        public bool IsLanguageSelection()
        {
            return (_settingsWrapper.LanguageSelection);
        }


        /// <summary>
        /// Follows the same write-then-save rule as the Store methods, in property form; the getter
        /// reads the setting each time.
        /// </summary>
        public string CustomTitleText
        {
            get { return _settingsWrapper.CustomTitleText; }
            set { _settingsWrapper.CustomTitleText = value; _settingsWrapper.Save(); }
        }

        public void StoreKioskMode(bool value)
        {
            _settingsWrapper.KioskMode = value;
            _settingsWrapper.Save();
        }

        public bool IsKioskMode()
        {
            return (_settingsWrapper.KioskMode);
        }

        /// <summary>
        /// When IsWombatLicensed is false, the full PackageAdvanced level is reported whatever is
        /// installed. Only a Wombat-licensed install asks the activation status for its actual
        /// level.
        /// </summary>
        public EInstalledPackageLevel GetPurchasedPackageLevel()
        {
            return _activationStatus.IsWombatLicensed() ? _activationStatus.GetInstalledPackageLevel() : EInstalledPackageLevel.PackageAdvanced;
        }

        /// <summary>
        /// The paths and names of the three custom buttons are stored as given. No check is made
        /// that a path exists or that a name is non-empty.
        /// </summary>
        public void StoreCustomButton1Path(string value)
        {
            _settingsWrapper.CustomButton1Path = value;
            _settingsWrapper.Save();
        }

        public string GetCustomButton1Path()
        {
            return _settingsWrapper.CustomButton1Path;
        }

        public void StoreCustomButton2Path(string value)
        {
            _settingsWrapper.CustomButton2Path = value;
            _settingsWrapper.Save();
        }

        public string GetCustomButton2Path()
        {
            return _settingsWrapper.CustomButton2Path;
        }

        public void StoreCustomButton3Path(string value)
        {
            _settingsWrapper.CustomButton3Path = value;
            _settingsWrapper.Save();
        }

        public string GetCustomButton3Path()
        {
            return _settingsWrapper.CustomButton3Path;
        }

        public void StoreCustomButton1Name(string value)
        {
            _settingsWrapper.CustomButton1Name = value;
            _settingsWrapper.Save();
        }

        public string GetCustomButton1Name()
        {
            return _settingsWrapper.CustomButton1Name;
        }

        public void StoreCustomButton2Name(string value)
        {
            _settingsWrapper.CustomButton2Name = value;
            _settingsWrapper.Save();
        }

        public string GetCustomButton2Name()
        {
            return _settingsWrapper.CustomButton2Name;
        }

        public void StoreCustomButton3Name(string value)
        {
            _settingsWrapper.CustomButton3Name = value;
            _settingsWrapper.Save();
        }

        public string GetCustomButton3Name()
        {
            return _settingsWrapper.CustomButton3Name;
        }

        /// <summary>
        /// The three external-button flags follow the same store-and-save pattern.
        /// </summary>
        public void StoreExternalButton1Checked(bool value)
        {
            _settingsWrapper.ExternalButton1Checked = value;
            _settingsWrapper.Save();
        }

        public bool IsExternalButton1Checked()
        {
            return _settingsWrapper.ExternalButton1Checked;
        }

        public void StoreExternalButton2Checked(bool value)
        {
            _settingsWrapper.ExternalButton2Checked = value;
            _settingsWrapper.Save();
        }

        public bool IsExternalButton2Checked()
        {
            return _settingsWrapper.ExternalButton2Checked;
        }

        public void StoreExternalButton3Checked(bool value)
        {
            _settingsWrapper.ExternalButton3Checked = value;
            _settingsWrapper.Save();
        }

        public bool IsExternalButton3Checked()
        {
            return _settingsWrapper.ExternalButton3Checked;
        }

        /// <summary>
        /// True in two cases: the install is not Wombat licensed, or it is licensed and the Capsure
        /// connection option is enabled. Example: licensed with the option off gives false, which
        /// makes SetupOptionsViewModel hide Capsure sync and store it as off.
        /// </summary>
        public bool IsCapsureSupportPurchased()
        {
            return (!_activationStatus.IsWombatLicensed() || _activationStatus.IsCapsureConnectionOptionEnabled());
        }

        /// <summary>
        /// The parameter has a different name, but the value lands in CapsureSyncChecked and is
        /// saved at once.
        /// </summary>
        public void StoreCapsureSync(bool isRetrieveMeasurementsEnabled)
        {
            _settingsWrapper.CapsureSyncChecked = isRetrieveMeasurementsEnabled;
            _settingsWrapper.Save();
        }

        public bool IsCapsureSyncEnabled()
        {
            return _settingsWrapper.CapsureSyncChecked;
        }

        /// <summary>
        /// Both services are kept for the model's lifetime. No null check is made, so a null
        /// argument surfaces only when a method first uses it.
        /// </summary>
        public SetupOptionsModel(ISettingsWrapper settingsWrapper, IActivationStatus activationStatus)
        {
            _settingsWrapper = settingsWrapper;
            _activationStatus = activationStatus;
        }

        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IActivationStatus _activationStatus;
    }
}
