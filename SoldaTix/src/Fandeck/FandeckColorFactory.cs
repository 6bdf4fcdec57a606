/*
 * Builds a FandeckColor from up to three reflectance sets, one for each measuring geometry.
 * CreateFandeckColor first checks the set or sets that the geometry calls for. It then turns the
 * chosen set into XYZ with the injected IColorMath under the stored illuminant, and derives LCh
 * and an RGB display color from that XYZ with the injected IColorLib. One illuminant setting
 * drives both steps: it goes straight into the XYZ calculation, and it is mapped through
 * MelbezaIlluminantConverter to the illuminant/observer pair used for LCh.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using ColorLibWrapper.ColorSpace;

namespace SoldaTix.Fandeck
{
    public class FandeckColorFactory : IFandeckColorFactory
    {
        private readonly IColorLib _colorLib;
        private readonly IColorMath _colorMath;
        /// <summary>
        /// Fixed for each factory; Daylight, for example, gives XYZ computed under Daylight and LCh
        /// computed under D65_10.
        /// </summary>
        private readonly EColorMath16Illuminant _illuminant;
        
        /// <summary>
        /// A reflectance array must hold exactly one of these two counts; ValidateRefls throws for
        /// any other length, such as 20.
        /// </summary>
        private const int NumberFandeckReflectances16 = 16;
        private const int NumberFandeckReflectances31 = 31;

       public FandeckColorFactory(IColorLib colorLib, IColorMath colorMath, EColorMath16Illuminant illuminant)
        {
            _colorLib = colorLib;
            _colorMath = colorMath;
            _illuminant = illuminant;
       }

        public FandeckColor CreateFandeckColor(string name, string number, int index, EGeometry nativeGeometry, float[] refls045, float[] reflsSphereIncluded, float[] reflsSphereColorgen)
        {
            switch (nativeGeometry)
            {
                case EGeometry.None:
                    //has to have at least one set of reflectances
                    if (!ValidateRefls(refls045) && !ValidateRefls(reflsSphereIncluded) && !ValidateRefls(reflsSphereColorgen))
                        throw new ApplicationException("No valid reflectances for color: " + name + " number: " + number);
                    break;
                case EGeometry.Geometry045:
                    ValidateRefls(refls045);
                    break;
                case EGeometry.GeometrySphereIncluded:
                    ValidateRefls(reflsSphereIncluded);
                    break;
                case EGeometry.GeometrySphereColorgen:
                    ValidateRefls(reflsSphereColorgen);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("nativeGeometry");
            }

            var xyz = CalculateXYZ(nativeGeometry, refls045, reflsSphereIncluded, reflsSphereColorgen);
            var lch = _colorLib.XYZtoCIELCh(xyz, GetIlluminant());
            var rgb = CalculateRGB(xyz);
            return new FandeckColor(name, number, index, nativeGeometry, refls045, reflsSphereIncluded, reflsSphereColorgen, xyz, lch, rgb, null);
        }

       private EIllumObs GetIlluminant()
        {
           return MelbezaIlluminantConverter.ConvertToColorLibIllumObs(_illuminant);
        }

        private Color CalculateRGB(XYZ xyz)
        {
            return _colorLib.XYZtoRGB(xyz);
        }

        private XYZ CalculateXYZ(EGeometry nativeGeometry, float[] refls045, float[] reflsSphereIncluded, float[] reflsSphereColorgen)
        {
            switch (nativeGeometry)
            {
                case EGeometry.Geometry045:
                    return CalculateXYZ(refls045);
                case EGeometry.GeometrySphereIncluded:
                    return CalculateXYZ(reflsSphereIncluded);
                case EGeometry.GeometrySphereColorgen:
                    return CalculateXYZ(reflsSphereColorgen);
                case EGeometry.None:
                    // If both geometries are present use the 45/0
                    return CalculateXYZ(refls045 ?? (reflsSphereIncluded ?? reflsSphereColorgen));
                default:
                    throw new ApplicationException("Geometry " + nativeGeometry + " is not supported.");
            }
        }

        private XYZ CalculateXYZ(float[] refls)
        {
            return _colorMath.CalculateXYZfromRefls(refls, _illuminant);
        }

        private static bool ValidateRefls(ICollection<float> refls)
        {
            // Null counts as "no set" rather than as an error, so the caller decides whether a
            // missing set is fatal.
            if (refls == null)
                return false;

            if (refls.Count != NumberFandeckReflectances16 && refls.Count != NumberFandeckReflectances31)
                throw new ApplicationException("Fandeck color reflectances must be " + NumberFandeckReflectances16 + " or " + NumberFandeckReflectances31 + " values");

            return true;
        }
    }
}
