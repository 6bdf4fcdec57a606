/*
 * Color match setup values: the formula search type, an illuminant observer for each palette
 * search light, quality thresholds, the difference function, and auto illuminant and base
 * selection.
 */
using Activation;
using EvreRo.Formulation;

namespace Dalmelor.Housekeeping.ColorMatch
{
    public enum EPaletteSearchIllumiantSelection { Daylight, Incadescent, Florescent }
    /// <summary>
    /// Difference formulas offered for palette search; note that PaletteSearchDifferenceFunction is
    /// an int, not this enum.
    /// </summary>
    public enum EPaletteSearchDifferenceFunction { DE, DEcmc, DE94 }

    public interface IColorMatchSetupModel
    {
        EFormulaSearchOptions FormulaSearchType { get; set; }
        int PaletteSearchDaylightIlluminantObserver { get; set; }
        int PaletteSearchIncandecentIlluminantObserver { get; set; }
        int PaletteSearchFlorescentIlluminantObserver { get; set; }
        EPaletteSearchIllumiantSelection SearchIlluminant { get; set; }
        /// <summary>
        /// Three quality thresholds, good, excellent and acceptable, stored as floats.
        /// </summary>
        float PaletteSearchSearchQualityGood { get; set; }
        float PaletteSearchSearchQualityExcellent { get; set; }
        float PaletteSearchSearchQualityAcceptable { get; set; }
        int PaletteSearchDifferenceFunction { get; set; }
        bool PaletteSearchShowLightingSelection { get; set; }
        /// <summary>
        /// Auto selections are stored through methods and read through get-only properties.
        /// </summary>
        void StoreUseAutoIlluminantSelection(bool enabled);
        void StoreUseAutoBaseSelection(bool enabled);

	    bool UseAutoIlluminantSelection { get; }
	    bool UseAutoBaseSelection { get; }
        EBaseSelectionMethod BaseSelectionMethod { get; set; }
	    EInstalledPackageLevel GetPurchasedPackageLevel();
	}
}
