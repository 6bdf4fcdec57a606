using System.Collections.Generic;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Measurement;

namespace InstrumentDrivers {
    public class MeasurementUtils {
        /// <summary>
        /// Given a Measurement with multiple spectral curves, create a new Measurement with just the selected spectral curve.
        /// </summary>
        /// <param name="spectralCurveIndex">What spectral curve to use for the new measurement.  Should only use 0 or 1.</param>
        /// <param name="multiCurveMeasurement">The original measurement with multiple curves.</param>
        /// <param name="colorLib">The color library to use.  This is passed in so that it can be used by the calling thread.</param>
        /// <returns>The new IMeasurement.</returns>
        public static IMeasurement CreateMeasurementWithLoneSpectralCurve(int spectralCurveIndex, IMeasurement multiCurveMeasurement, IColorLib colorLib) {
            // The index is not range-checked, so an index beyond SpectralCurves throws from the
            // list indexer.
            XYZ newXYZ = colorLib.ReflToXYZ(multiCurveMeasurement.SpectralCurves[spectralCurveIndex].Reflectance, EIllumObs.D50_2);
            Lab newLab = colorLib.XYZtoCIELab(newXYZ, EIllumObs.D50_2);
            System.Drawing.Color newColor = colorLib.XYZtoRGB(newXYZ);
            // Gloss, texture, instrument identity and the sample image are carried over unchanged;
            // only the spectral curve, Lab, XYZ and colour come from the chosen curve.
            return new InstrumentMeasurement(new List<ISpectralCurve> { multiCurveMeasurement.SpectralCurves[spectralCurveIndex] }, multiCurveMeasurement.DateOfMeasurement, multiCurveMeasurement.Gloss, multiCurveMeasurement.TextureDE, newLab, newXYZ, multiCurveMeasurement.InstrumentType, multiCurveMeasurement.SerialNumber, multiCurveMeasurement.CalPlaqueSerialNumber, multiCurveMeasurement.BootVersion, multiCurveMeasurement.SoftwareVersion, multiCurveMeasurement.IlluminantObserver, newColor, multiCurveMeasurement.IsFromPortable, multiCurveMeasurement.SampleImage, null);
        }
    }
}
