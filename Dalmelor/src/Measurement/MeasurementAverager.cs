/*
 * Collects instrument measurements and combines them into one averaged measurement. Callers add
 * measurements and then call GetAveragedMeasurement, which returns null for none, the stored
 * instance for one, and otherwise builds a new InstrumentMeasurement. Gloss is averaged by
 * GlossAverager and texture by arithmetic mean, while spectral curves are grouped by geometry and
 * averaged per group. XYZ, Lab and RGB are then recomputed from the averaged curves through
 * ColorLib. Date, instrument and version details and the illuminant/observer come from the most
 * recently added measurement.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using SoldaTix.ProductOptions;

namespace Dalmelor.Measurement
{
    public class MeasurementAverager : IMeasurementAverager
    {
        private readonly GlossAverager _glossAverager;
        private readonly SpectralCurveAverager _spectralCurveAverager;
        private readonly WombatReflectanceDeterminer _reflectanceDeterminer;
        private readonly ColorLib _colorLib;
        /// <summary>
        /// Measurements in the order added; LastMeasurement relies on this order, and the list
        /// keeps growing until ClearMeasurements is called.
        /// </summary>
        private readonly List<IMeasurement> _measurements;

        public MeasurementAverager(GlossAverager glossAverager, SpectralCurveAverager spectralCurveAverager, WombatReflectanceDeterminer reflectanceDeterminer, ColorLib colorLib)
        {
            _glossAverager = glossAverager;
            _spectralCurveAverager = spectralCurveAverager;
            _reflectanceDeterminer = reflectanceDeterminer;
            _colorLib = colorLib;
            _measurements = new List<IMeasurement>();
        }

        /// <summary>
        /// Parameterless constructor wiring default helpers; the other constructor allows
        /// substitutes to be passed in.
        /// </summary>
        public MeasurementAverager() : this(new GlossAverager(), new SpectralCurveAverager(), new WombatReflectanceDeterminer(), new ColorLib())
        {
        }

        public void AddMeasurement(IMeasurement measurement)
        {
            // Null measurements are ignored, so they never count toward the divisor in the
            // averages.
            if (measurement != null)
            {
                _measurements.Add(measurement);
            }
        }

        public void ClearMeasurements()
        {
            _measurements.Clear();
        }

        public int GetNumberofMeasurements()
        {
            return _measurements.Count;
        }

        public IMeasurement GetAveragedMeasurement()
        {
            if (GetNumberofMeasurements() < 1)
            {
                return null;
            }
            if (GetNumberofMeasurements() == 1)
            {
                // One measurement is returned as the same instance and is not recomputed, so its
                // color values come straight from that measurement.
                return _measurements[0];
            }
            return AverageMeasurements();
        }

        private IMeasurement AverageMeasurements()
        {
            var averagedGloss = GetAverageGloss();
            var averagedTextureDE = GetAverageTextureDE();
            var averagedSpectralCurves = GetAverageSpectralCurves();
            // XYZ is computed once and reused for RGB, while Lab is computed separately from the
            // same averaged curves.
            var xyz = CalculateXYZ(averagedSpectralCurves);

            return new InstrumentMeasurement(averagedSpectralCurves, LastMeasurement.DateOfMeasurement, averagedGloss, averagedTextureDE, CalculateLab(averagedSpectralCurves), xyz, LastMeasurement.InstrumentType, LastMeasurement.SerialNumber, LastMeasurement.CalPlaqueSerialNumber, LastMeasurement.BootVersion, LastMeasurement.SoftwareVersion, LastMeasurement.IlluminantObserver, CalculateRGB(xyz));
        }

        private XYZ CalculateXYZ(IList<ISpectralCurve> averagedSpectralCurves)
        {
            return _colorLib.ReflToXYZ(GetReflectancesForColorLib(averagedSpectralCurves), LastMeasurement.IlluminantObserver);
        }

        private Color CalculateRGB(XYZ xyz)
        {
            return _colorLib.XYZtoRGB(xyz);
        }

        private Lab CalculateLab(IList<ISpectralCurve> averagedSpectralCurves)
        {
            return _colorLib.ReflToCIELab(GetReflectancesForColorLib(averagedSpectralCurves), LastMeasurement.IlluminantObserver);
        }

        /// <summary>
        /// Reduces the averaged curves to the single curve chosen by the reflectance determiner and
        /// copies its point values, in list order, into a plain double array for ColorLib.
        /// </summary>
        private double[] GetReflectancesForColorLib(IList<ISpectralCurve> averagedSpectralCurves)
        {
            var spectralCurveForDisplay = _reflectanceDeterminer.GetSpectralCurveForDisplay(averagedSpectralCurves);
            var reflectances = new double[spectralCurveForDisplay.Values.Count];
            for (var index = 0; index < reflectances.Length; index++)
            {
                reflectances[index] = spectralCurveForDisplay.Values[index].Value;
            }
            return reflectances;
        }

        private IList<ISpectralCurve> GetAverageSpectralCurves()
        {
            var averagedSpectralCurves = new List<ISpectralCurve>();

            var includeWhiteCalCurves = new List<ISpectralCurve>();
            var regualCurves = new List<ISpectralCurve>();
            var excludeUVCurves = new List<ISpectralCurve>();
            var excludeFlourecenceCurves = new List<ISpectralCurve>();
            var excludeFlourecenceAndUVCurves = new List<ISpectralCurve>();

            // Flattens the curves from every measurement and buckets them by geometry; curves of
            // any other geometry are dropped.
            foreach (var spectralCurve in _measurements.SelectMany(measurement => measurement.SpectralCurves))
            {
                switch (spectralCurve.SpectralType)
                {
                    case SpectralGeometry.Zero45:
                        includeWhiteCalCurves.Add(spectralCurve);
                        break;
                    case SpectralGeometry.Included:
                        regualCurves.Add(spectralCurve);
                        break;
                    case SpectralGeometry.Excluded:
                        excludeUVCurves.Add(spectralCurve);
                        break;
                    case SpectralGeometry.ColorgenIncluded:
                        excludeFlourecenceCurves.Add(spectralCurve);
                        break;
                    case SpectralGeometry.ColorgenExcluded:
                        excludeFlourecenceAndUVCurves.Add(spectralCurve);
                        break;
                }
            }
            // Groups are averaged in a fixed order, so the result lists at most one curve per
            // geometry in that order; empty groups are skipped.
            AverageAndAddCurve(averagedSpectralCurves, includeWhiteCalCurves);
            AverageAndAddCurve(averagedSpectralCurves, regualCurves);
            AverageAndAddCurve(averagedSpectralCurves, excludeUVCurves);
            AverageAndAddCurve(averagedSpectralCurves, excludeFlourecenceCurves);
            AverageAndAddCurve(averagedSpectralCurves, excludeFlourecenceAndUVCurves);

            return averagedSpectralCurves;
        }

        private void AverageAndAddCurve(ICollection<ISpectralCurve> allCurves, IList<ISpectralCurve> measurementsForCurve)
        {
            if (measurementsForCurve.Count == 0)
            {
                return;
            }
            // The number of curves in a group must equal the number of measurements; e.g. three
            // measurements with only two Excluded curves in total throws ApplicationException.
            ValidateNumberSpectralCurve(measurementsForCurve.Count);
            allCurves.Add(_spectralCurveAverager.AverageSpectralCurves(measurementsForCurve));
        }

        private void ValidateNumberSpectralCurve(int specificSpectralCurveCount)
        {
            if (_measurements.Count != specificSpectralCurveCount)
            {
                throw new System.ApplicationException("The spectral measurement geometries are inconsistent");
            }
        }

        private float GetAverageTextureDE()
        {
            // Mean of TextureDE over all measurements, e.g. 1.0, 2.0 and 3.0 give 2.0.
            return _measurements.Sum(measurement => measurement.TextureDE) / GetNumberofMeasurements();
        }

        private GlossValue GetAverageGloss()
        {
            // Measurements with no gloss contribute null entries, which makes GlossAverager throw
            // unless every gloss is null.
            var allGlosses = _measurements.Select(measurement => measurement.Gloss).ToList();
            var averagedGloss = _glossAverager.AverageGlossValues(allGlosses);
            return averagedGloss;
        }

        private IMeasurement LastMeasurement
        {
            // The most recently added measurement; only read when at least two measurements are
            // present.
            get { return _measurements[_measurements.Count - 1]; }
        }
    }
}
