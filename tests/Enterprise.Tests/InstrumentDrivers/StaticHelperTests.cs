/*
 * Calls the static lookups and parsers of the instrument and measurement layers directly, with no
 * device and no shared state. It covers error codes to messages, Ci5x status codes, supported
 * geometries per device, and instrument names to types. It also covers XML measurement conversion,
 * calibration plaque hex parsing, gray calibration limits and spectral-to-measuring geometry
 * mapping. Each case passes inline data to one helper and compares its result.
 */
using System;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Cfs57;
using InstrumentDrivers.Ci5x;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Utility;
using Xunit;

namespace Enterprise.Tests.InstrumentDrivers
{
    public class StaticHelperTests
    {
        [Theory]
        [InlineData("INSTRUMENT_ERROR_LAMP_FAILED", "Lamp has failed and measurements are no longer available.")]
        [InlineData("INSTRUMENT_ERROR_CI5X_BAD_CMD", "Instrument error ci5x bad cmd")]
        [InlineData("0x7F unknown", "0x7F unknown")]
        [InlineData(null, null)]
        public void ErrorMessageForAnErrorCodeComesFromInstrumentErrors(string code, string expected)
        {
            // The cases set the expected translations. A listed code gets fixed text. An
            // INSTRUMENT_ERROR code is shown with underscores turned to spaces and the rest
            // lowercased. Any other string passes through unchanged, and null stays null without
            // throwing.
            Assert.Equal(expected, InstrumentDriverManager.GetErrorMessageForInstrumentError(code));
            // HasErrorMessageForInstrumentError is expected to be true exactly when the code is
            // non-null and starts with INSTRUMENT_ERROR, the lowercased-text case included.
            Assert.Equal(code != null && code.StartsWith("INSTRUMENT_ERROR"), InstrumentDriverManager.HasErrorMessageForInstrumentError(code));
        }

        [Theory]
        [InlineData("0x00", "")]
        [InlineData("0x8D", "Instrument error ci5x cal plaque dirty")]
        [InlineData("0x77", "Instrument error ci5x unknown 0x77")]
        public void Ci5xStatusCodeBecomesItsMessage(string statusCode, string expected)
        {
            // 0x00 means no error and yields an empty string. A code with no entry, such as 0x77,
            // yields generic text that keeps the hex code.
            Assert.Equal(expected, StatusCodeErrors.GetMessageForStatusCode(statusCode));
        }

        [Theory]
        [InlineData(InstrumentType.CF57, new[] { (int)EGeometry.Geometry045 })]
        [InlineData(InstrumentType.Ci4x00, new[] { (int)EGeometry.GeometrySphereIncluded, (int)EGeometry.GeometrySphereExcluded })]
        [InlineData(InstrumentType.None, new int[0])]
        public void SupportedGeometriesForDevice(InstrumentType device, int[] expected)
        {
            // Geometries are compared as ints so the expected arrays fit InlineData.
            // InstrumentType.None returns an empty list instead of throwing.
            Assert.Equal(expected, InstrumentDriverManager.GetSupportedGeometriesForDevice(device).Select(geometry => (int)geometry));
        }

        [Fact]
        public void SupportedGeometriesOfAnUnlistedDeviceAreRefused()
        {
            // RM4x has no geometry list, so unlike None it raises ApplicationException.
            Assert.Throws<ApplicationException>(() => InstrumentDriverManager.GetSupportedGeometriesForDevice(InstrumentType.RM4x));
        }

        [Theory]
        [InlineData("CF57", InstrumentType.CF57)]
        [InlineData("vs3100", InstrumentType.VS3100)]
        [InlineData("VirtualSP", InstrumentType.VirtualSP)]
        [InlineData("962/964", InstrumentType.MimeNex)]
        public void InstrumentTypeFromName(string name, InstrumentType expected)
        {
            // Name matching ignores case ('vs3100'), and the display name '962/964' maps to
            // MimeNex.
            Assert.Equal(expected, InstrumentDriverManager.GetInstrumentType(name));
        }

        [Fact]
        public void UnknownInstrumentNameIsRefused()
        {
            // The enum name MimeNex itself is not accepted as an instrument name, only its display
            // form.
            Assert.Throws<ApplicationException>(() => InstrumentDriverManager.GetInstrumentType("MimeNex"));
        }

        [Fact]
        public void XmlMeasurementBecomesAMeasurement()
        {
            var xml = "<Measurement>" +
                      "<Spectral Type=\"XRite Included\"><R400>12.5</R400><R410>13.25</R410></Spectral>" +
                      "<Gloss Angle=\"60\">4.5</Gloss><Texture_DE>0.75</Texture_DE>" +
                      "<XYZ_Lab IlluminantObserver=\"D65/10\"><Data Type=\"X\">20</Data><Data Type=\"Y\">21.5</Data><Data Type=\"Z\">22</Data>" +
                      "<Data Type=\"L*\">53.5</Data><Data Type=\"a*\">-1.25</Data><Data Type=\"b*\">2</Data></XYZ_Lab>" +
                      "<Information><InstrumentType>RM61</InstrumentType><SerialNumber>S123</SerialNumber><CalPlaqueSerialNum>P9</CalPlaqueSerialNum>" +
                      "<BOOTVersion>B1</BOOTVersion><SoftwareVersion>V2</SoftwareVersion></Information></Measurement>";

            // R400 and R410 become wavelength and reflectance pairs. The Spectral Type attribute
            // gives the geometry, and the Gloss angle attribute and value, Texture_DE, the
            // IlluminantObserver attribute, the XYZ and Lab Data entries and the Information
            // fields each fill one property.
            var measurement = new XMLToMeasurementConverter().ToMeasurement(xml);

            var curve = Assert.Single(measurement.SpectralCurves);
            Assert.Equal(SpectralGeometry.Included, curve.SpectralType);
            Assert.Equal(new[] { 400, 410 }, curve.Values.Select(v => v.WaveLength));
            Assert.Equal(new[] { 12.5, 13.25 }, curve.Reflectance);
            Assert.Equal(60f, measurement.Gloss.Angle);
            Assert.Equal(4.5f, measurement.Gloss.Value);
            Assert.Equal(0.75f, measurement.TextureDE);
            Assert.Equal(EIllumObs.D65_10, measurement.IlluminantObserver);
            Assert.Equal(21.5, measurement.Xyz.Y, 5);
            Assert.Equal(-1.25, measurement.Lab.A, 5);
            Assert.Equal(new[] { "RM61", "S123", "P9", "B1", "V2" },
                new[] { measurement.InstrumentType, measurement.SerialNumber, measurement.CalPlaqueSerialNumber, measurement.BootVersion, measurement.SoftwareVersion });
        }

        [Fact]
        public void CalibrationPlaqueValuesAreHundredthsInEightDigitHex()
        {
            // Eleven values, 1000 to 1010, each written as eight uppercase hex digits, give an
            // 88-character string; 1000 becomes 000003E8.
            var raw = string.Concat(Enumerable.Range(0, 11).Select(i => (1000 + i).ToString("X8")));

            var values = CalibrationPlaqueValuesParser.ParsePlaqueValues(raw);

            // Each 8-digit group is read as hex and divided by 100, so 000003E8 (1000) yields 10.0
            // and the last group (1010) yields 10.1.
            Assert.Equal(Enumerable.Range(0, 11).Select(i => (1000 + i) / 100.0), values);
        }

        [Theory]
        [InlineData("000003E8")]
        [InlineData("000003E8000003E8000003E8000003E8000003E8000003E8000003E8000003E8000003E8000003E8000003EZ")]
        public void MalformedCalibrationPlaqueValuesAreRefused(string raw)
        {
            // Both a single group and eleven groups ending in a non-hex digit must throw exactly
            // System.Exception, since Assert.Throws<T> rejects derived exception types.
            Assert.Throws<Exception>(() => CalibrationPlaqueValuesParser.ParsePlaqueValues(raw));
        }

        [Theory]
        [InlineData(3, 20, 40, true)]
        [InlineData(2.9, 20, 20, false)]
        [InlineData(20, 20, 40.1, false)]
        public void GrayCalibrationNeedsXyzBetween3And40(double x, double y, double z, bool valid)
        {
            // X, Y and Z must all lie in 3..40 inclusive: 3 and 40 pass, while 2.9 for X or 40.1
            // for Z fail.
            Assert.Equal(valid, GrayCalibrationValidator.ValidateGrayReflectances(new XYZ(x, y, z)));
        }

        [Theory]
        [InlineData(SpectralGeometry.Zero45, EGeometry.Geometry045)]
        [InlineData(SpectralGeometry.Included, EGeometry.GeometrySphereIncluded)]
        [InlineData(SpectralGeometry.Excluded, EGeometry.GeometrySphereExcluded)]
        public void SpectralGeometryOfALoggedCurve(SpectralGeometry geometry, EGeometry expected)
        {
            Assert.Equal(expected, geometry.ToEGeometry());
        }
    }
}
