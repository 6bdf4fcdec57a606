/*
 * Formats instrument events into log lines through the log4net logger named InstrumentEvents. Most
 * events are a single InfoFormat line built from the model, serial number and event data. Both
 * measurement events go through LogMeasurement, which writes one summary line and then one line
 * per reflectance geometry. Image data is never written, only its byte count.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace SoldaTix.Calibration
{
    /// <summary>
    /// Writes the instrument events (connect, calibration, measurement, odometers, diagnostics) to
    /// the "InstrumentEvents" log.
    /// </summary>
    public static class EventHelper
    {
        /// <summary>
        /// The logger is looked up once, when the class is initialized, and shared by all methods.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger("InstrumentEvents");

        public static void LogInstrumentConnectEvent(string model, string serialNumber)
        {
            Log.InfoFormat("Connect: model [{0}] serial [{1}]", model, serialNumber);
        }

        public static void LogInstrumentDisconnectEvent(string model, string serialNumber)
        {
            Log.InfoFormat("Disconnect: model [{0}] serial [{1}]", model, serialNumber);
        }

        public static void LogInstrumentCalibrationEvent(string model, string serialNumber, bool passed, string calibrationType)
        {
            // With calibrationType "Full" and passed true, the line reads "Calibration Full: model
            // [..] serial [..] passed [True]", since a bool formats as True or False.
            Log.InfoFormat("Calibration {0}: model [{1}] serial [{2}] passed [{3}]", calibrationType, model, serialNumber, passed);
        }

        public static void LogInstrumentMeasurementEvent(string model, string serialNumber, List<Reflectance> reflectances, byte[] sampleImage, string measurementType)
        {
            LogMeasurement("Measurement", model, serialNumber, reflectances, sampleImage, measurementType);
        }

        public static void LogInstrumentMeasurementRetrievedEvent(string model, string serialNumber, List<Reflectance> reflectances, byte[] sampleImage, string measurementType)
        {
            LogMeasurement("Stored measurement retrieved", model, serialNumber, reflectances, sampleImage, measurementType);
        }

        public static void LogInstrumentOdometerEvent(string model, string serialNumber, InstrumentOdometers odometers)
        {
            // The filter wheel and lamp values are labelled in seconds, and the three lamp values
            // print in the order Illum1, Illum2, Illum3.
            Log.InfoFormat("Odometers: model [{0}] serial [{1}] measurements [{2}] calibrations [{3}] filter wheel [{4} s] lamps [{5} s, {6} s, {7} s]",
                model, serialNumber, odometers.Measurements, odometers.Calibrations, odometers.FilterWheelSeconds,
                odometers.Illum1Seconds, odometers.Illum2Seconds, odometers.Illum3Seconds);
        }

        public static void LogInstrumentDiagnosticsEvent(string model, string serialNumber, int baselineValue, string xyz)
        {
            Log.InfoFormat("Diagnostics: model [{0}] serial [{1}] baseline [{2}] XYZ [{3}]", model, serialNumber, baselineValue, xyz);
        }

        private static void LogMeasurement(string what, string model, string serialNumber, List<Reflectance> reflectances, byte[] sampleImage, string measurementType)
        {
            // A null sampleImage is logged as 0 bytes instead of throwing, but reflectances must
            // not be null because the loop below enumerates it.
            Log.InfoFormat("{0} ({1}): model [{2}] serial [{3}] image bytes [{4}]", what, measurementType, model, serialNumber,
                sampleImage == null ? 0 : sampleImage.Length);
            foreach (var reflectance in reflectances)
            {
                // Each geometry's values are joined with spaces as wavelength=value pairs, e.g.
                // "400=12.5 410=13.1".
                Log.InfoFormat("  {0}: {1}", reflectance.Geometry,
                    string.Join(" ", reflectance.ReflectanceValues.Select(value => value.Wavelength + "=" + value.Value)));
            }
        }
    }
}
