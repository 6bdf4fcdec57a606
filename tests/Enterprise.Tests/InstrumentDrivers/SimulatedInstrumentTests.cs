/*
 * Drives the simulated spot instrument end to end through InstrumentDriverManager for two
 * instrument types. It is configured only through process environment variables and a readings
 * file in a temporary folder. The constructor writes the file and sets the variables before each
 * case, and the theory adds the model variable. It then walks through connection information,
 * white calibration, one good measurement and one error reading, in that order. Dispose clears all
 * four variables and deletes the folder. Because environment variables are process-wide, the class
 * sits in a shared xUnit collection, so it never runs in parallel with other tests in that
 * collection.
 */
using System;
using System.IO;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Utility;
using Xunit;

namespace Enterprise.Tests.InstrumentDrivers
{
    /// <summary>
    /// Hardware drivers through the manager's public constructor on the simulated instrument of
    /// stubs/Instruments (one device for every instrument DLL, shared with the 008 tests).
    /// </summary>
    [Collection("008 simulated instrument")]
    public class SimulatedInstrumentTests : IDisposable
    {
        /// <summary>
        /// Thirty-one comma-separated values, 10.00 through 40.00 in steps of 1, written with
        /// invariant-culture decimal points. The reflectance assertion parses this same string
        /// back, so editing it also changes the expected curve.
        /// </summary>
        private const string Reading = "10.00,11.00,12.00,13.00,14.00,15.00,16.00,17.00,18.00,19.00,20.00,21.00,22.00,23.00,24.00,25.00," +
                                       "26.00,27.00,28.00,29.00,30.00,31.00,32.00,33.00,34.00,35.00,36.00,37.00,38.00,39.00,40.00";
        /// <summary>
        /// Each test instance gets its own GUID-named folder, because xUnit builds a new class
        /// instance per test case, so cases never share a readings file.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "xds4drivers_" + Guid.NewGuid().ToString("N"));

        public SimulatedInstrumentTests()
        {
            Directory.CreateDirectory(_folder);
            var readings = Path.Combine(_folder, "readings.txt");
            // The file holds two lines in a fixed order. The first PerformSpotMeasurement is
            // expected to return the numeric line as a reading, and the next call to return the
            // ERROR line as a failure, so the test depends on this order.
            File.WriteAllText(readings, Reading + "\nERROR 0x1A INSTRUMENT_ERROR_LAMP_WEAK\n");
            Environment.SetEnvironmentVariable("XDS4_INSTRUMENT_DIR", _folder);
            Environment.SetEnvironmentVariable("XDS4_MEASUREMENTS", readings);
            Environment.SetEnvironmentVariable("XDS4_SERIAL", "SIM4242");
        }

        public void Dispose()
        {
            // XDS4_MODEL is only set inside the test method, yet it is cleared here too, so a
            // later test in the collection never sees a leftover model.
            foreach (var name in new[] { "XDS4_INSTRUMENT_DIR", "XDS4_MEASUREMENTS", "XDS4_SERIAL", "XDS4_MODEL" })
            {
                Environment.SetEnvironmentVariable(name, null);
            }
            Directory.Delete(_folder, true);
        }

        [Theory]
        [InlineData(InstrumentType.RM400)]
        [InlineData(InstrumentType.VS3100)]
        public void ConnectCalibrateMeasureAndReadTheSerialNumber(InstrumentType instrument)
        {
            // Set per case, so the simulated device reports this model; the part number and the
            // measurement's InstrumentType are compared against the same enum name.
            Environment.SetEnvironmentVariable("XDS4_MODEL", instrument.ToString());
            var manager = new InstrumentDriverManager(new NoWaitCalibrationTimer(), new TestInstrumentSettings());

            manager.GetSpotDeviceAutoConnection(instrument);
            manager.EnableInstrumentConnectionInformation();
            Assert.Equal("SIM4242", manager.GetInstrumentInformationSerialNumber());
            Assert.Equal(instrument.ToString(), manager.GetInstrumentPartNumber());
            manager.DisableInstrumentConnectionInformation();

            // A fresh connection is expected to need calibration, and the flag must be cleared by
            // a successful White calibration before measuring.
            Assert.True(manager.IsCalibrationRequired());
            // The calibration result only arrives through the CalibrateSuccess event, so the
            // handler is subscribed before the calibration starts and Wait returns the value
            // passed to Set.
            var calibrated = new Awaited<ECalibrationType>();
            manager.CalibrateSuccess += calibrated.Set;
            manager.PerformSpotCalibration(ECalibrationType.White);
            Assert.Equal(ECalibrationType.White, calibrated.Wait());
            Assert.False(manager.IsCalibrationRequired());

            manager.ConnectForSpotMeasurement();
            var measured = new Awaited<IMeasurement>();
            manager.MeasurementCompleted += measured.Set;
            manager.PerformSpotMeasurement();
            var measurement = measured.Wait();
            var reflectance = measurement.SpectralCurves[0].Reflectance;
            // The reflectance must equal the file line exactly, so the driver is expected to pass
            // values through unscaled: 10.00 stays 10.0.
            Assert.Equal(Reading.Split(',').Select(value => double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)), reflectance);
            // Y is recomputed from the same reflectance and illuminant/observer with ColorLib,
            // tying the manager's XYZ to that calculation.
            Assert.Equal(new ColorLib().ReflToXYZ(reflectance, measurement.IlluminantObserver).Y, measurement.Xyz.Y);
            Assert.Equal(instrument.ToString(), measurement.InstrumentType);
            Assert.Equal("SIM4242", measurement.SerialNumber);

            // The second measurement consumes the ERROR line, which surfaces through
            // MeasurementError rather than MeasurementCompleted. The extension methods read the
            // driver message and the hex error number, 0x1A, back out of the exception.
            var failed = new Awaited<Exception>();
            manager.MeasurementError += failed.Set;
            manager.PerformSpotMeasurement();
            var error = failed.Wait();
            Assert.Equal("Lamp is weak and measurements may be inaccurate.", error.GetInstrumentDriverMessage());
            Assert.Equal("0x1A", error.GetInstrumentErrorNumber());
            manager.DisconnectSpotMeasurement();
        }
    }
}
