using System.Drawing;
using ColorLibWrapper.ColorSpace;
using ColorLibWrapper.ReflectStrategies;
using Newtonsoft.Json;

namespace SoldaTix.Fandeck
{
    /// <summary>
    /// FandeckColor:  Data class to hold information for fan deck color.  All units are in standard units, (0-1, CIE XYZ Y 100) unless specified otherwise.
    /// </summary>
    [JsonObject(MemberSerialization.Fields)]
    public class FandeckColor
    {
        private readonly float[] _refls045;
        private readonly float[] _reflsSphereIncluded;
        private readonly float[] _reflsColorgenIncluded;
        private readonly ReflectanceSet _reflectanceSet;

        public virtual Color RGBColor { get; private set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public string ColorCollection { get; private set; }
        public string BarCode { get; set; }
        public int Index { get; set; }
        public XYZ XYZ { get; set; }
        public virtual LCh LCh { get; set; }
        public EGeometry NativeGeometry { get; private set; }
        public string InstrumentName { get; set; }
        public Reflectance Reflectance { get; set; }
        /// <summary>
        /// Parameterless constructor for derived types and serialization; it leaves the reflectance
        /// set null, so the reflectance getters fail until it is populated.
        /// </summary>
        protected FandeckColor()
        {
        }

        public FandeckColor(string name, string number, int index, EGeometry nativeGeometry, float[] refls045,
            float[] reflsSphereIncluded, float[] reflsSphereColorgen, XYZ xyz, LCh lch, Color rgbColor, string colorCollection = null)
        {
            Name = name;
            Number = number;
            Index = index;
            NativeGeometry = nativeGeometry;
            XYZ = xyz;
            LCh = lch;
            RGBColor = rgbColor;

            // Each non-null input array is copied into a fresh array of the same length, so later
            // changes to the caller's arrays do not reach this color; a null input stays null.
            _refls045 = refls045 != null ? new float[refls045.Length] : null;
            _reflsSphereIncluded = reflsSphereIncluded != null ? new float[reflsSphereIncluded.Length] : null;
            _reflsColorgenIncluded = reflsSphereColorgen != null ? new float[reflsSphereColorgen.Length] : null;

            refls045?.CopyTo(_refls045, 0);
            reflsSphereIncluded?.CopyTo(_reflsSphereIncluded, 0);
            reflsSphereColorgen?.CopyTo(_reflsColorgenIncluded, 0);
            // The reflectance set takes doubles, so the private float copies are widened here;
            // null geometries pass through as null.
            double[] refls045Dbl = GetDoubleArrayFromFloatArray(_refls045);
            double[] reflsSphereIncludedDbl = GetDoubleArrayFromFloatArray(_reflsSphereIncluded);
            double[] reflsColorgenIncludedDbl = GetDoubleArrayFromFloatArray(_reflsColorgenIncluded);
            // The reflectance set is built once from the constructor copies and is never rebuilt,
            // so later changes to other properties do not change the reflectances returned.
            _reflectanceSet = new ReflectanceSet(refls045Dbl, reflsSphereIncludedDbl, reflsColorgenIncludedDbl,NativeGeometry);

            this.ColorCollection = colorCollection;
            // BarCode and Reflectance always start out null and are filled in afterwards through
            // their setters.
            this.BarCode = null;
            this.Reflectance = null;
        }

        /// <summary>
        /// Utility method that converts an input array of floats into an array of doublea
        /// </summary>
        /// <param name="floatRefls">the input array of floats</param>
        /// <returns>The array of doubles or null in both the input and output are null</returns>
        private static double[] GetDoubleArrayFromFloatArray(float[] floatRefls)
        {
            // Null in gives null out, so a missing geometry stays missing rather than becoming an
            // empty array.
            if (floatRefls == null) return null;
            var reflsArray = new double[floatRefls.Length];
            for (int i = 0; i < floatRefls.Length; i++)
            {
                reflsArray[i] = floatRefls[i];
            }
            return reflsArray;
        }

        /// <summary>
        /// Returns the array of floats representing reflectances in a given geometry
        /// </summary>
        /// <param name="reflectanceType">the reflectance type specified -- a ColorLibWrapper EGeometry value</param>
        /// <returns>the array of floats representing reflectances</returns>
        public float[] GetReflectances(EGeometry reflectanceType)
        {
            return _reflectanceSet.GetFloatReflectances(reflectanceType);
        }

        /// <summary>
        /// Same lookup as GetReflectances, but through the reflectance set's 16-value variant.
        /// </summary>
        public float[] GetReflectances16(EGeometry reflectanceType)
        {
            return _reflectanceSet.GetFloatReflectances16(reflectanceType);
        }

        public double[] GetReflectancesAsDouble(EGeometry reflectanceType)
        {
            return _reflectanceSet.GetReflectances(reflectanceType);
        }

        public float[] GetNativeReflectances()
        {
            // Returns the reflectances of the geometry given at construction.
            return GetReflectances(NativeGeometry);
        }

        public virtual ReflectanceSet GetReflectanceSet()
        {
            return _reflectanceSet;
        }
    }
}
