/*
 * Pairs a measurement geometry with its ordered list of spectral values. It also maps the
 * instrument's geometry names to SpectralGeometry members.
 */
using System;
using System.Collections.Generic;

namespace InstrumentDrivers.Measurement
{
    public class SpectralCurve : ISpectralCurve
    {
        public SpectralGeometry SpectralType { get; private set; }
        public IList<ISpectralValue> Values { get; private set; }

        public SpectralCurve(SpectralGeometry spectralType, IList<ISpectralValue> values)
        {
            SpectralType = spectralType;
            Values = values;
        }

        public int ReflectanceValuesCount
        {
            // Reads the count from Values, so a curve built with a null list throws here and in
            // Reflectance.
            get { return Values.Count; }
        }

        public ISpectralValue GetSpectralValueAt(int index)
        {
            return Values[index];
        }

        public double[] Reflectance
        {
            // Builds a new array on each read by copying each entry's Value in order, so changing
            // the returned array does not affect the curve. An empty list gives an empty array.
            get
            {
                var reflectance = new double[ReflectanceValuesCount];
                for (var index = 0; index < reflectance.Length; index++)
                {
                    reflectance[index] = Values[index].Value;
                }

                return reflectance;
            }
        }

        public override string ToString()
        {
            return string.Format("SpectralType: {0}, Values: {1}", SpectralType, Values);
        }

        /// <summary>
        /// The match is exact and case-sensitive; "Reflectance" maps to Zero45. Any other text
        /// throws ArgumentException, and a null argument fails on the first Equals call.
        /// </summary>
        public static SpectralGeometry SpectralTypeFromString(string spectralType)
        {
            if(spectralType.Equals("Reflectance"))
            {
                return SpectralGeometry.Zero45;
            }
            if(spectralType.Equals("XRite Included"))
            {
                return SpectralGeometry.Included;
            }
            if(spectralType.Equals("XRite Excluded"))
            {
                return SpectralGeometry.Excluded;
            }
            if(spectralType.Equals("Colorgen Included"))
            {
                return SpectralGeometry.ColorgenIncluded;
            }
            if (spectralType.Equals("Colorgen Excluded"))
            {
                return SpectralGeometry.ColorgenExcluded;
            }
            

            throw new ArgumentException("Unknown spectralType " + spectralType);
        }
    }
}
