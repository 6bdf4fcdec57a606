/*
 * Averages spectral curves wavelength by wavelength into a new curve that has the first curve's
 * spectral type. Short cases are settled before any math. A null list throws, an empty or all-null
 * list gives null, and a one-element list returns that element itself, even when it is null.
 * Otherwise every curve must be non-null and match the first in spectral type, value count and
 * wavelengths, or an exception is thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InstrumentDrivers.Measurement;

namespace Dalmelor.Measurement
{
    public class SpectralCurveAverager
    {
        /// <summary>
        /// Provides the overall average of all non-null spectral curves.
        /// </summary>
        /// <param name="curves">Input spectral curves.</param>
        public virtual ISpectralCurve AverageSpectralCurves(IList<ISpectralCurve> curves)
        {
            if (curves == null)
            {
                throw new ArgumentNullException();
            }

            if (curves.Count == 0)
            {
                return null;
            }

            if (curves.Count == 1)
            {
                return curves[0];
            }

            if (AllCurvesNull(curves))
            {
                return null;
            }

            return AverageCurves(curves);
        }

        private static bool AllCurvesNull(IEnumerable<ISpectralCurve> curves)
        {
            // True only when every entry is null; a single non-null curve sends the list on to
            // averaging, where any null entry throws.
            return curves.All(glossValue => glossValue == null);
        }

        /// <summary>
        /// Sums each wavelength's values across all curves in a dictionary keyed by wavelength,
        /// then divides each sum by the curve count. For example, two curves with 0.2 and 0.4 at
        /// one wavelength give 0.3. Validation has already rejected null entries, so the divisor
        /// equals the number of curves summed.
        /// </summary>
        private static ISpectralCurve AverageCurves(IList<ISpectralCurve> curves)
        {
            // Assumptions:
            // All of the curves are either null or have the same geometry.
            // All of the curves have the same number of values.
            // All of the values have the same wavelength.

            // Validate assumptions
            if (curves[0] == null)
            {
                // A null first curve is rejected here because its spectral type and values are the
                // reference for both the validation and the result.
                ThrowInconsistentSpectralCurvesException();
            }

            ValidateSpectralValuesAndGeometry(curves);

            // Calculate average values
            var averageSpectralData = new Dictionary<int, float>();
            // SelectMany walks every value of every curve, so a wavelength gets its key on first
            // sight and adds to its sum afterwards.
            foreach (ISpectralValue spectralValue in curves.SelectMany(curve => curve.Values))
            {
                if (!averageSpectralData.ContainsKey(spectralValue.WaveLength))
                {
                    averageSpectralData.Add(spectralValue.WaveLength, 0);
                }

                averageSpectralData[spectralValue.WaveLength] += spectralValue.Value;
            }

            List<ISpectralValue> averageSpectralValues = averageSpectralData
                .Select(wavelengthsToValueSum => new SpectralValue(wavelengthsToValueSum.Key, wavelengthsToValueSum.Value / curves.Count))
                .Cast<ISpectralValue>()
                .ToList();

            // Make & return average spectral curve
            return new SpectralCurve(curves[0].SpectralType, averageSpectralValues);
        }

        private static void ThrowInconsistentSpectralCurvesException()
        {
            throw new ApplicationException("Inconsistent spectral curve values.  They must all use the same geometry and contain consistent wavelengths.");
        }

        /// <summary>
        /// Takes the first curve as the reference and compares each later curve to it. A null curve
        /// throws ArgumentNullException. A different spectral type, a different value count, or a
        /// wavelength missing from the reference throws ApplicationException. Equal counts plus
        /// this containment check mean each curve's wavelengths match the reference's, as long as
        /// no curve repeats a wavelength.
        /// </summary>
        private static void ValidateSpectralValuesAndGeometry(IList<ISpectralCurve> curves)
        {
            if (curves[0] == null)
            {
                throw new ArgumentNullException();
            }

            var geometry = curves[0].SpectralType;
            var valueCount = curves[0].Values.Count;
            var expectedWavelengths = curves[0].Values.Select(spectralValue => spectralValue.WaveLength).ToList();

            for (int i = 1; i < curves.Count; i++)
            {
                ISpectralCurve curve = curves[i];
                if (curve == null)
                {
                    throw new ArgumentNullException();
                }

                if (geometry != curve.SpectralType)
                {
                    throw new ApplicationException("Inconsistent spectral curve values.  They must all use the same geometry.");
                }

                if (curve.Values.Count != valueCount)
                {
                    throw new ApplicationException("Inconsistent spectral curve values.  They must all contain the same number of reflectance values.");
                }

                if (curve.Values.Any(spectralValue => !expectedWavelengths.Contains(spectralValue.WaveLength)))
                {
                    throw new ApplicationException("Inconsistent spectral curve values.  They must all contain the same wavelengths.");
                }
            }
        }
    }
}
