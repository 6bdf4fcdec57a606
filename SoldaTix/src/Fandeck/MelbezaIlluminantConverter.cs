/*
 * Translates illuminant values between three enums: the ColorMath16 illuminant, the Formulation
 * Melbeza illuminant and the color library's illuminant/observer pair. The two three-value enums
 * map one to one by name. Each of them maps to a single ten-degree pair: Daylight to D65_10,
 * Fluorescent to F11_10 and Incandescent to A10. Every method throws ApplicationException for a
 * value it has no case for.
 */
using ColorLibWrapper.ColorMath16;
using ColorLibWrapper.ColorSpace;
using System;

namespace SoldaTix.Fandeck
{
    public static class MelbezaIlluminantConverter
    {
        /// <summary>
        /// Paired with the overload below, so converting Fluorescent one way and then back returns
        /// Fluorescent.
        /// </summary>
        public static Formulation.EMelbezaIlluminant Convert(EColorMath16Illuminant illum)
        {
            switch (illum)
            {
                case EColorMath16Illuminant.Daylight: return Formulation.EMelbezaIlluminant.Daylight;
                case EColorMath16Illuminant.Fluorescent : return Formulation.EMelbezaIlluminant.Fluorescent;
                case EColorMath16Illuminant.Incandescent : return Formulation.EMelbezaIlluminant.Incandescent ;
                default :
                    throw new ApplicationException("The EMelbezaIlluminant struct and EColorMath16Illuminant struct are inconsistent.  That is bad");
            }
        }

        public static EColorMath16Illuminant Convert(Formulation.EMelbezaIlluminant illum)
        {
            switch (illum)
            {
                case Formulation.EMelbezaIlluminant.Daylight: return EColorMath16Illuminant.Daylight;
                case Formulation.EMelbezaIlluminant.Fluorescent : return EColorMath16Illuminant.Fluorescent;
                case Formulation.EMelbezaIlluminant.Incandescent: return EColorMath16Illuminant.Incandescent;
                default:
                    throw new ApplicationException("The EMelbezaIlluminant struct and EColorMath16Illuminant struct are inconsistent.  That is bad");
            }
        }

        /// <summary>
        /// Gives the same pairs as the ColorMath16 overload further down, so either enum reaches
        /// the color library as the same illuminant/observer pair.
        /// </summary>
        public static EIllumObs ConvertToColorLibIllumObs(Formulation.EMelbezaIlluminant illum)
        {
            switch (illum)
            {
                case Formulation.EMelbezaIlluminant.Daylight: return EIllumObs.D65_10;
                case Formulation.EMelbezaIlluminant.Fluorescent: return EIllumObs.F11_10;
                case Formulation.EMelbezaIlluminant.Incandescent: return EIllumObs.A10;
                default:
                    throw new ApplicationException("The EMelbezaIlluminant struct and EIllumObs struct are inconsistent.  That is bad");
            }
        }

        /// <summary>
        /// Accepts only the three ten-degree pairs produced by ConvertToColorLibIllumObs; any other
        /// pair, such as D65_2, lands in default and throws.
        /// </summary>
        public static Formulation.EMelbezaIlluminant ConvertToMelbezaIllumObs(EIllumObs illum)
        {
            switch (illum)
            {
                case EIllumObs.D65_10: return Formulation.EMelbezaIlluminant.Daylight;
                case EIllumObs.F11_10: return Formulation.EMelbezaIlluminant.Fluorescent;
                case EIllumObs.A10: return Formulation.EMelbezaIlluminant.Incandescent;
                default:
                    throw new ApplicationException("The EMelbezaIlluminant struct and EIllumObs struct are inconsistent.  That is bad");
            }
        }

        public static EIllumObs ConvertToColorLibIllumObs(EColorMath16Illuminant illum)
        {
            switch (illum)
            {
                case EColorMath16Illuminant.Daylight: return EIllumObs.D65_10;
                case EColorMath16Illuminant.Fluorescent: return EIllumObs.F11_10;
                case EColorMath16Illuminant.Incandescent: return EIllumObs.A10;
                default:
                    throw new ApplicationException("The EColorMath16Illuminant struct and EIllumObs struct are inconsistent.  That is bad");
            }
        }

        /// <summary>
        /// Unlike the method above, this folds many pairs into one value by light-source family. C,
        /// D50, D65 and D75 at either observer become Daylight; F2, F7, F11 and F12 become
        /// Fluorescent; A becomes Incandescent. The round trip loses detail: D50_2 becomes
        /// Daylight, which ConvertToColorLibIllumObs turns back into D65_10.
        /// </summary>
        public static EColorMath16Illuminant ConvertToColorMath16IllumObs(EIllumObs illum)
        {
            switch (illum)
            {
                case EIllumObs.C2: case EIllumObs.C10: case EIllumObs.D50_2: case EIllumObs.D50_10: case EIllumObs.D65_2:
                case EIllumObs.D65_10: case EIllumObs.D75_2: case EIllumObs.D75_10:
                    return EColorMath16Illuminant.Daylight;

                case EIllumObs.F2_2: case EIllumObs.F2_10: case EIllumObs.F11_2: case EIllumObs.F11_10:
                case EIllumObs.F7_2: case EIllumObs.F7_10: case EIllumObs.F12_2: case EIllumObs.F12_10:
                    return EColorMath16Illuminant.Fluorescent;

                case EIllumObs.A2: case EIllumObs.A10:
                    return EColorMath16Illuminant.Incandescent;
                default:
                    throw new ApplicationException("The EColorMath16Illuminant struct and EIllumObs struct are inconsistent.  That is bad");
            }
        }
    }
}
