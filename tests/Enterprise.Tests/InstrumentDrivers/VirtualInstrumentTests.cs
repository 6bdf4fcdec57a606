/*
 * Measures with the Virtual instrument through the manager, which returns reflectance lines from
 * the file that VirtualMeasurementsFile names for 0/45. The constructor backs up any file already
 * at that path and copies the shipped Measurement045.txt over it. Dispose deletes the copy and
 * moves the backup back, so the machine's own file survives the test. The test reads the same
 * shipped file to know what each successive measurement must return. The collection attribute
 * keeps it apart from other tests that touch this machine state.
 */
using System;
using System.IO;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Virtual;
using Xunit;

namespace Enterprise.Tests.InstrumentDrivers
{
    /// <summary>
    /// The Virtual instrument as the program reaches it: the manager's public constructor, the
    /// shipped Virtual/Measurement045.txt installed in the data directory.
    /// </summary>
    [Collection("ColorDesigner machine state")]
    public class VirtualInstrumentTests : IDisposable
    {
        private readonly string _installed = new VirtualInstrumentUtility().VirtualMeasurementsFile(EGeometry.Geometry045);
        private readonly string _shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Virtual", "Measurement045.txt");
        /// <summary>
        /// Stays null when nothing was installed before the test; Dispose then only deletes the
        /// copy.
        /// </summary>
        private readonly string _backup;

        public VirtualInstrumentTests()
        {
            // On a clean machine the directory may not exist, and File.Copy needs it.
            Directory.CreateDirectory(Path.GetDirectoryName(_installed));
            if (File.Exists(_installed))
            {
                _backup = _installed + ".test-backup";
                File.Copy(_installed, _backup, true);
            }
            File.Copy(_shipped, _installed, true);
        }

        public void Dispose()
        {
            File.Delete(_installed);
            if (_backup != null)
            {
                File.Move(_backup, _installed);
            }
        }

        [Fact]
        public void SelectConnectCalibrateAndMeasureTheFileReadings()
        {
            var manager = new InstrumentDriverManager(new NoWaitCalibrationTimer(), new TestInstrumentSettings());
            // Virtual must appear among the supported spot devices before it is selected.
            Assert.Contains(InstrumentType.Virtual, manager.GetSupportedSpotDevices());

            manager.GetSpotDeviceAutoConnection(InstrumentType.Virtual);
            manager.ConnectForSpotMeasurement();
            var calibrated = new Awaited<ECalibrationType>();
            manager.CalibrateSuccess += calibrated.Set;
            manager.PerformSpotCalibration(ECalibrationType.White);
            Assert.Equal(ECalibrationType.White, calibrated.Wait());

            var lines = File.ReadAllLines(_shipped);
            var labs = new Lab[2];
            // Each PerformSpotMeasurement is expected to return the next file line, so measurement
            // i is compared with line i.
            for (var index = 0; index < 2; index++)
            {
                var line = lines[index];
                var measured = new Awaited<IMeasurement>();
                Action<IMeasurement> handler = measured.Set;
                manager.MeasurementCompleted += handler;
                manager.PerformSpotMeasurement();
                var measurement = measured.Wait();
                // The handler is removed each pass; otherwise the second measurement would also
                // call Set on the first pass's Awaited.
                manager.MeasurementCompleted -= handler;

                var expected = line.Split(',').Select(v => double.Parse(v, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                var curve = Assert.Single(measurement.SpectralCurves);
                Assert.Equal(SpectralGeometry.Zero45, curve.SpectralType);
                Assert.Equal(Enumerable.Range(0, 31).Select(i => 400 + 10 * i), curve.Values.Select(v => v.WaveLength));
                // Reflectance is rounded to two decimals before comparing, the precision of the
                // shipped file.
                Assert.Equal(expected, curve.Reflectance.Select(r => Math.Round(r, 2)));

                var colorLib = new ColorLib();
                // XYZ, Lab and RGB are recomputed under D50/2, the illuminant/observer the manager
                // is expected to use for Virtual readings.
                var xyz = colorLib.ReflToXYZ(curve.Reflectance, EIllumObs.D50_2);
                var lab = colorLib.ReflToCIELab(curve.Reflectance, EIllumObs.D50_2);
                Assert.Equal(new[] { xyz.X, xyz.Y, xyz.Z }, new[] { measurement.Xyz.X, measurement.Xyz.Y, measurement.Xyz.Z });
                Assert.Equal(new[] { lab.L, lab.A, lab.B }, new[] { measurement.Lab.L, measurement.Lab.A, measurement.Lab.B });
                Assert.Equal(colorLib.XYZtoRGB(xyz), measurement.Color);
                Assert.Equal("Virtual", measurement.InstrumentType);
                labs[index] = measurement.Lab;
            }
            // Plausibility checks on the shipped data: the first line should be near white and the
            // second clearly red.
            Assert.True(labs[0].L > 90, "the first reading is near white");
            Assert.True(labs[1].A > 20, "the second reading is red");
        }
    }
}
