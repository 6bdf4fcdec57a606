using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using Newtonsoft.Json;

namespace SoldaTix
{
    /// <summary>
    /// The reflectances of one colour in up to five geometries (0/45, sphere specular included and
    /// excluded, Colorgen sphere included and excluded), each 16 points (400-700 nm by 20) or 31
    /// points (by 10). Read per EGeometry; None reads the first geometry held, in that order.
    /// Kept by its fields in JSON, as the FandeckColor that holds it (a fandeck's fd.json).
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class ReflectanceSet : IReflectanceSet
    {
        private static readonly EGeometry[] Geometries =
        {
            EGeometry.Geometry045, EGeometry.GeometrySphereIncluded, EGeometry.GeometrySphereExcluded,
            EGeometry.GeometrySphereColorgen, EGeometry.GeometrySphereColorgenExcluded
        };

        private readonly double[][] _reflectances;

        public EGeometry NativeGeometry { get; private set; }

        public string[] Wavelengths045 { get; set; }

        public string[] WavelengthsAlraLioSphereInc { get; set; }

        public string[] WavelengthsAlraLioSphereExc { get; set; }

        public string[] WavelengthsColorgenSphereInc { get; set; }

        public string[] WavelengthsColorgenSphereExc { get; set; }

        public ReflectanceSet(double[] refls045, double[] reflsSphereIncluded, double[] reflsSphereColorgen, EGeometry nativeGeometry)
            : this(refls045, reflsSphereIncluded, null, reflsSphereColorgen, null, nativeGeometry)
        {
        }

        [JsonConstructor]
        public ReflectanceSet(double[] refls045, double[] reflsSphereIncluded, double[] reflsSphereExcluded,
            double[] reflsColorgenSphereIncluded, double[] reflsColorgenSphereExcluded, EGeometry nativeGeometry)
        {
            _reflectances = new[] { refls045, reflsSphereIncluded, reflsSphereExcluded, reflsColorgenSphereIncluded, reflsColorgenSphereExcluded }
                .Select(refls => refls == null ? null : (double[])refls.Clone())
                .ToArray();
            NativeGeometry = nativeGeometry;
        }

        /// <summary>
        /// The points as stored (16 or 31); a geometry without data gives zeros of the native length.
        /// </summary>
        public double[] GetReflectances(EGeometry reflectanceType)
        {
            double[] refls = Stored(reflectanceType);
            if (refls == null)
            {
                double[] native = Stored(EGeometry.None);
                return new double[native == null ? 31 : native.Length];
            }
            return (double[])refls.Clone();
        }

        /// <summary>
        /// 16 points; 31-point data gives every second point.
        /// </summary>
        public double[] GetReflectances16(EGeometry reflectanceType)
        {
            double[] refls = Stored(reflectanceType);
            if (refls == null)
            {
                return new double[16];
            }
            return refls.Length == 16 ? (double[])refls.Clone() : Enumerable.Range(0, 16).Select(i => refls[i * 2]).ToArray();
        }

        /// <summary>
        /// The geometry's reflectances, or the native ones when the set has none in it.
        /// </summary>
        public double[] GetReflectancesWithConversion(EGeometry reflectanceType)
        {
            return HasReflectances(reflectanceType) ? GetReflectances(reflectanceType) : GetNativeReflectances();
        }

        public double[] GetNativeReflectances()
        {
            return GetReflectances(NativeGeometry);
        }

        public float[] GetFloatReflectances(EGeometry reflectanceType)
        {
            return GetReflectances(reflectanceType).Select(refl => (float)refl).ToArray();
        }

        public float[] GetFloatReflectances16(EGeometry reflectanceType)
        {
            return GetReflectances16(reflectanceType).Select(refl => (float)refl).ToArray();
        }

        public string[] GetNativeWavelengths()
        {
            switch (SlotOf(NativeGeometry))
            {
                case 0:
                    return Wavelengths045;
                case 1:
                    return WavelengthsAlraLioSphereInc;
                case 2:
                    return WavelengthsAlraLioSphereExc;
                case 3:
                    return WavelengthsColorgenSphereInc;
                case 4:
                    return WavelengthsColorgenSphereExc;
                default:
                    return null;
            }
        }

        public bool HasReflectances(EGeometry reflectanceType)
        {
            return Stored(reflectanceType) != null;
        }

        public IEnumerable<EGeometry> GetSupportedGeometries()
        {
            return Geometries.Where((geometry, slot) => _reflectances[slot] != null).ToList();
        }

        public bool IsGeometrySupported(EGeometry reflectanceType)
        {
            return GetSupportedGeometries().Contains(reflectanceType);
        }

        public bool IsEmpty()
        {
            return _reflectances.All(refls => refls == null);
        }

        public object Clone()
        {
            return new ReflectanceSet(_reflectances[0], _reflectances[1], _reflectances[2], _reflectances[3], _reflectances[4], NativeGeometry)
            {
                Wavelengths045 = Wavelengths045,
                WavelengthsAlraLioSphereInc = WavelengthsAlraLioSphereInc,
                WavelengthsAlraLioSphereExc = WavelengthsAlraLioSphereExc,
                WavelengthsColorgenSphereInc = WavelengthsColorgenSphereInc,
                WavelengthsColorgenSphereExc = WavelengthsColorgenSphereExc
            };
        }

        private double[] Stored(EGeometry geometry)
        {
            int slot = SlotOf(geometry);
            return slot < 0 ? null : _reflectances[slot];
        }

        /// <summary>
        /// None stands for the first geometry held; a geometry outside the five has no slot.
        /// </summary>
        private int SlotOf(EGeometry geometry)
        {
            return geometry == EGeometry.None
                ? Array.FindIndex(_reflectances, refls => refls != null)
                : Array.IndexOf(Geometries, geometry);
        }
    }
}
