/*
 * Contract for converting either a formula color item or a reflectance set to Lab under a
 * palette-search illuminant selection, and for mapping that selection to an EIllumObs value.
 */
using ColorLibWrapper.ColorSpace;
using Dalmelor.Housekeeping.ColorMatch;
using SoldaTix;

namespace Dalmelor.PaletteSearch
{
    public interface IPaletteSearchHelper
    {
        Lab CalculateLab(IFormulaColorItem formulaColorItem, EPaletteSearchIllumiantSelection illuminantSelection);
        Lab CalculateLab(ReflectanceSet reflectanceSet, EPaletteSearchIllumiantSelection illuminantSelection);
        EIllumObs GetPaletteSearchIllumObserver(EPaletteSearchIllumiantSelection illuminantSelection);
    }
}
