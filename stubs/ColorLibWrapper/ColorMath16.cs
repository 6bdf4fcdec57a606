// Stand-in for the outside ColorLibWrapper colour library (namespace ColorLibWrapper.ColorMath16): XYZ from 16-point
// (20 nm) reflectances, using the same CIE weights as ColorLib; 31-point curves are accepted too.
using System;
using System.Linq;
using ColorLibWrapper.ColorSpace;

namespace ColorLibWrapper.ColorMath16
{
    /// <summary>
    /// Daylight is D65/10°, Fluorescent F11/10° and Incandescent A/10° (the pairs the fan-deck converter maps
    /// them to); D50 is D50/2°. E_NONE names no illuminant.
    /// </summary>
    public enum EColorMath16Illuminant
    {
        E_NONE = -1,
        Daylight = 0,
        Fluorescent = 1,
        Incandescent = 2,
        D50 = 3,

        eCmIlluminantF2 = Fluorescent
    }

    public interface IColorMath
    {
        XYZ CalculateXYZfromRefls16(double[] refls16, EColorMath16Illuminant illuminant);
        XYZ CalculateXYZfromRefls(float[] refls, EColorMath16Illuminant illuminant);
    }

    public class ColorMath : IColorMath
    {
        public XYZ CalculateXYZfromRefls16(double[] refls16, EColorMath16Illuminant illuminant)
        {
            return Colorimetry.ToXYZ(refls16, Colorimetry.Weights(ToIllumObs(illuminant)));
        }

        public XYZ CalculateXYZfromRefls(float[] refls, EColorMath16Illuminant illuminant)
        {
            return CalculateXYZfromRefls16(refls?.Select(r => (double)r).ToArray(), illuminant);
        }

        private static EIllumObs ToIllumObs(EColorMath16Illuminant illuminant)
        {
            switch (illuminant)
            {
                case EColorMath16Illuminant.Daylight: return EIllumObs.D65_10;
                case EColorMath16Illuminant.Fluorescent: return EIllumObs.F11_10;
                case EColorMath16Illuminant.Incandescent: return EIllumObs.A10;
                case EColorMath16Illuminant.D50: return EIllumObs.D50_2;
                default: throw new ArgumentOutOfRangeException(nameof(illuminant), illuminant, "No illuminant to compute XYZ under");
            }
        }
    }
}
