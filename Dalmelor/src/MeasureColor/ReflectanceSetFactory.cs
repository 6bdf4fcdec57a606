/*
 * Turns a measurement into a ReflectanceSet. Each spectral curve fills the array slot chosen by
 * its spectral type. Types the switch does not handle are skipped, missing types leave their slot
 * null, and a later curve of the same type replaces an earlier one. The set's geometry is
 * GeometrySphereIncluded for sphere instruments and Geometry045 otherwise.
 */
using System;
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using SoldaTix;

namespace Dalmelor.MeasureColor
{
    public class ReflectanceSetFactory
    {
        private const int ExpectedNumberOfReflectanceOfMeasurement = 31;

        public virtual ReflectanceSet CreateReflectanceSet(IMeasurement measurement)
        {
            if(measurement == null)
            {
                throw new ArgumentNullException("measurement");
            }

            double[] reflectance45As = null, reflectance45Ts = null, reflectance45Ps = null, reflectance0ds = null, reflectance20ds = null;
            foreach (var spectralCurve in measurement.SpectralCurves)
            {
                switch (spectralCurve.SpectralType)
                {
                    case SpectralGeometry.Zero45:
                        reflectance45As = GetReflectanceValuesForSpectralCurve(spectralCurve);
                        break;
                    case SpectralGeometry.Included:
                        reflectance45Ts = GetReflectanceValuesForSpectralCurve(spectralCurve);
                        break;
                    case SpectralGeometry.Excluded:
                        reflectance45Ps = GetReflectanceValuesForSpectralCurve(spectralCurve);
                        break;
                    case SpectralGeometry.ColorgenIncluded:
                        reflectance0ds = GetReflectanceValuesForSpectralCurve(spectralCurve);
                        break;
                    case SpectralGeometry.ColorgenExcluded:
                        reflectance20ds = GetReflectanceValuesForSpectralCurve(spectralCurve);
                        break;
                }
            }

            // The geometry depends only on the instrument type, not on which curves were present.
            var geometry = InstrumentDriverManager.IsInstrumentSphere(measurement.InstrumentType) ? EGeometry.GeometrySphereIncluded : EGeometry.Geometry045;

            return new ReflectanceSet(reflectance45As, reflectance45Ts, reflectance45Ps, reflectance0ds, reflectance20ds, geometry);
        }

        /// <summary>
        /// Copies the curve's values by index into a new array. A curve without exactly 31 values
        /// throws ArgumentException, which stops the whole set from being built.
        /// </summary>
        private static double[] GetReflectanceValuesForSpectralCurve(ISpectralCurve spectralCurve)
        {
            if(spectralCurve.ReflectanceValuesCount != ExpectedNumberOfReflectanceOfMeasurement)
            {
                throw new ArgumentException("Only support 31 spectral elements");
            }
            var reflectanceValues = new List<double>();
            for(int i=0; i < ExpectedNumberOfReflectanceOfMeasurement; i++)
            {
                var spectralValue = spectralCurve.GetSpectralValueAt(i);
                reflectanceValues.Add(spectralValue.Value);
            }
            return reflectanceValues.ToArray();
        }
    }
}
