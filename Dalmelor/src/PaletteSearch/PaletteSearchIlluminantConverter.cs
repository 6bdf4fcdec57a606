/*
 * Maps the three palette search illuminant choices to ColorMath16 illuminants: daylight to
 * daylight, fluorescent to F2 and incandescent to incandescent. Any other value throws
 * ApplicationException.
 */
using ColorLibWrapper.ColorMath16;
using Dalmelor.Housekeeping.ColorMatch;
using Strings = Dalmelor.Properties.Strings;

namespace Dalmelor.PaletteSearch
{
    public static class PaletteSearchIlluminantConverter
    {
        public static EColorMath16Illuminant Convert(EPaletteSearchIllumiantSelection illuminantSelection)
        {
            switch (illuminantSelection)
            {
                case EPaletteSearchIllumiantSelection.Daylight:
                    return EColorMath16Illuminant.Daylight;
                case EPaletteSearchIllumiantSelection.Florescent:
                    return EColorMath16Illuminant.eCmIlluminantF2;
                case EPaletteSearchIllumiantSelection.Incadescent:
                    return EColorMath16Illuminant.Incandescent;                
            }
            // What the....the EPaletteSearchIllumiantSelection enum and the EColorMath16Illuminant struct are inconsistent, that is bad
            throw new System.ApplicationException("The EPaletteSearchIllumiantSelection struct and EColorMath16Illuminant struct are inconsistent.  That is bad");
        }
    }
}
