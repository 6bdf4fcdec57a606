/*
 * Exposes color-match settings as properties that read and write through the settings wrapper, and
 * reports the licensed package level. Only FormulaSearchType and the two Store methods call Save;
 * the other setters change the wrapper's values without saving. Each search-quality setter checks
 * the new value against the currently stored thresholds. On a violation it throws
 * ColorMatchQualityOutOfOrderException before anything is written, so the stored setting stays
 * unchanged.
 */
using Activation;
using EvreRo.Formulation;

namespace Dalmelor.Housekeeping.ColorMatch
{
    public class ColorMatchSetupModel : IColorMatchSetupModel
    {
        private readonly ISettingsWrapper _settings;
        private readonly IActivationStatus _activationStatus;

        public ColorMatchSetupModel(ISettingsWrapper settings, IActivationStatus activationStatus)
        {
            _settings = settings;
            _activationStatus = activationStatus;
        }

        public EFormulaSearchOptions FormulaSearchType
        {
            get { return _settings.FormulaSearchOption; }
            set
            {
                _settings.FormulaSearchOption = value;
                _settings.Save();
            }
        }

        public int PaletteSearchDaylightIlluminantObserver
        {
            get { return _settings.PaletteSearchDaylightIlluminantObserver; }
            set { _settings.PaletteSearchDaylightIlluminantObserver = value; }
        }

        public int PaletteSearchIncandecentIlluminantObserver
        {
            get { return _settings.PaletteSearchIncandecentIlluminantObserver; }
            set { _settings.PaletteSearchIncandecentIlluminantObserver = value; }
        }

        public int PaletteSearchFlorescentIlluminantObserver
        {
            get { return _settings.PaletteSearchFlorescentIlluminantObserver; }
            set { _settings.PaletteSearchFlorescentIlluminantObserver = value; }
        }

        public float PaletteSearchSearchQualityGood
        {
            get { return _settings.PaletteSearchSearchQualityGood; }
            set
            {
                // Good may equal either neighbour: with Excellent 1.0 and Acceptable 3.0, any Good
                // from 1.0 to 3.0 is stored, while 0.5 or 3.5 throws.
                if (value < PaletteSearchSearchQualityExcellent) 
                    throw new ColorMatchQualityOutOfOrderException();

                if (PaletteSearchSearchQualityAcceptable < value) 
                    throw new ColorMatchQualityOutOfOrderException();

                _settings.PaletteSearchSearchQualityGood = value;
            }
        }

        public float PaletteSearchSearchQualityExcellent
        {
            get { return _settings.PaletteSearchSearchQualityExcellent; }
            set
            {
                // Excellent must be strictly below both others, so setting it equal to the current
                // Good throws. Because every setter checks against stored values, moving all three
                // up needs Acceptable, then Good, then Excellent; moving them down needs the
                // reverse order.
                if (value >= PaletteSearchSearchQualityAcceptable || value >= PaletteSearchSearchQualityGood) 
                    throw new ColorMatchQualityOutOfOrderException();

                _settings.PaletteSearchSearchQualityExcellent = value;
            }
        }

        public float PaletteSearchSearchQualityAcceptable
        {
            get { return _settings.PaletteSearchSearchQualityAcceptable; }
            set 
            {
                // Only Good is checked; if the stored order already holds, being at least Good
                // also keeps Acceptable above Excellent.
                if (value < PaletteSearchSearchQualityGood)
                    throw new ColorMatchQualityOutOfOrderException();
                _settings.PaletteSearchSearchQualityAcceptable = value;
            }
        }

        public EPaletteSearchIllumiantSelection SearchIlluminant
        {
            // Stored as an int and cast, so an int matching no enum member comes back as an
            // unnamed enum value.
            get { return (EPaletteSearchIllumiantSelection)(_settings.PaletteSearchIlluminant); }
            set { _settings.PaletteSearchIlluminant = (int)value; }
        }

        public int PaletteSearchDifferenceFunction
        {
            get { return _settings.PaletteSearchDifferenceFunction; }
            set { _settings.PaletteSearchDifferenceFunction = value; }
        }

        public bool PaletteSearchShowLightingSelection
        {
            get { return _settings.PaletteSearchShowLightingSelection; }
            set { _settings.PaletteSearchShowLightingSelection = value; }
        }

        /// <summary>
        /// Read-only here; StoreUseAutoIlluminantSelection changes it and saves at once.
        /// </summary>
        public bool UseAutoIlluminantSelection
        {
            get { return _settings.UseAutoIlluminantSelection; }
        }

        public bool UseAutoBaseSelection
        {
            get { return _settings.UseAutoBaseSelection; }
        }

        public EBaseSelectionMethod BaseSelectionMethod
        {
            get { return _settings.BaseSelectionMethod; }
            set { _settings.BaseSelectionMethod = value; }
        }

        public EInstalledPackageLevel GetPurchasedPackageLevel()
        {
            // An unlicensed installation reports the full package level; only a licensed one asks
            // activation status for its installed level.
            if (_activationStatus.IsWombatLicensed())
            {
                return _activationStatus.GetInstalledPackageLevel();
            }
            return EInstalledPackageLevel.ePackageLevel_Full;
        }

        public void StoreUseAutoIlluminantSelection(bool useAutoSelection)
        {
            _settings.UseAutoIlluminantSelection = useAutoSelection;
            _settings.Save();
        }

        public void StoreUseAutoBaseSelection(bool useAutoSelection)
        {
            _settings.UseAutoBaseSelection = useAutoSelection;
            _settings.Save();
        }
    }
}
