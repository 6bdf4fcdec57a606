/*
 * Checks that fandeck colours built from flat reflectance curves give the expected lightness,
 * chroma, XYZ and RGB, and that ReflectanceSet stores, resamples and falls back between
 * geometries. Every colour comes from DaylightFactory, so all colour values here are daylight
 * values. Flat supplies the spectra, with one reflectance at every point.
 */
using System;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.Fandeck;
using Xunit;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// Fandeck colours built from their reflectances (through the ColorLibWrapper stand-in) and the
    /// reflectance sets they keep.
    /// </summary>
    public class FandeckColorTests
    {
        /// <summary>
        /// Returns points copies of one reflectance. For example, Flat(31, 0.2f) gives 0.2 at each
        /// of 31 points.
        /// </summary>
        private static float[] Flat(int points, float reflectance)
        {
            return Enumerable.Repeat(reflectance, points).ToArray();
        }

        private static FandeckColorFactory DaylightFactory()
        {
            return new FandeckColorFactory(new ColorLib(), new ColorMath(), EColorMath16Illuminant.Daylight);
        }

        /// <summary>
        /// Both accepted point counts are tried. Reflectance 1 at every point must give L = 100, C
        /// = 0 and Y = 100 to one decimal, and 255 on every RGB channel.
        /// </summary>
        [Theory]
        [InlineData(31)]
        [InlineData(16)]
        public void APerfectWhiteIsLightness100WithoutChromaUnderDaylight(int points)
        {
            var white = DaylightFactory().CreateFandeckColor("White", "W1", 0, EGeometry.Geometry045, Flat(points, 1f), null, null);

            Assert.Equal(100, white.LCh.L, 1);
            Assert.Equal(0, white.LCh.C, 1);
            Assert.Equal(100, white.XYZ.Y, 1);
            Assert.Equal(new[] { 255, 255, 255 }, new int[] { white.RGBColor.R, white.RGBColor.G, white.RGBColor.B });
        }

        [Fact]
        public void AColourWithoutANativeGeometryIsComputedFromItsFirstGeometry()
        {
            // The geometry is None and no native array is passed, so the first geometry array (0.2
            // everywhere) becomes the native curve. L comes out near 51.8, point 10 of the native
            // reflectances reads 0.2, and both geometries are listed in argument order.
            var grey = DaylightFactory().CreateFandeckColor("Grey", "G1", 0, EGeometry.None, null, Flat(31, 0.2f), Flat(31, 0.9f));

            Assert.Equal(51.8, grey.LCh.L, 0);
            Assert.Equal(0.2f, grey.GetNativeReflectances()[10], 5);
            Assert.Equal(new[] { EGeometry.GeometrySphereIncluded, EGeometry.GeometrySphereColorgen }, grey.GetReflectanceSet().GetSupportedGeometries().ToArray());
        }

        [Theory]
        [InlineData(EGeometry.None, 0)]
        [InlineData(EGeometry.Geometry045, 20)]
        public void ReflectancesMustBeThereAndHave16Or31Points(EGeometry geometry, int points)
        {
            // Zero points means a null array, and 20 points is neither 16 nor 31, so both cases
            // must throw.
            float[] refls = points == 0 ? null : Flat(points, 0.5f);

            Assert.Throws<ApplicationException>(() => DaylightFactory().CreateFandeckColor("Bad", "B1", 0, geometry, refls, null, null));
        }

        [Fact]
        public void ReflectancesAreReadAsStoredOr16PointsOrFromTheNativeGeometry()
        {
            // Stored values 0, 1/30, …, 1 make the expected 16-point values 0, 1/15, …, 1, which
            // equal every second stored point.
            var rising31 = Enumerable.Range(0, 31).Select(i => i / 30.0).ToArray();
            var set = new ReflectanceSet(null, rising31, null, EGeometry.GeometrySphereIncluded);

            Assert.Equal(rising31, set.GetReflectances(EGeometry.GeometrySphereIncluded));
            Assert.Equal(Enumerable.Range(0, 16).Select(i => i / 15.0), set.GetReflectances16(EGeometry.GeometrySphereIncluded), new ToleranceComparer());
            // Geometry045 was never stored, so HasReflectances is false and a plain read returns
            // 31 zeros. The conversion read instead gives the native SphereIncluded curve.
            Assert.False(set.HasReflectances(EGeometry.Geometry045));
            Assert.Equal(new double[31], set.GetReflectances(EGeometry.Geometry045));
            Assert.Equal(rising31, set.GetReflectancesWithConversion(EGeometry.Geometry045));
            Assert.True(new ReflectanceSet(null, null, null, EGeometry.None).IsEmpty());
        }

        /// <summary>
        /// Compares doubles to within 1e-9, so the 16-point values need not match bit for bit.
        /// GetHashCode returns one constant, so hashing never separates values that Equals would
        /// match.
        /// </summary>
        private class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-9;

            public int GetHashCode(double value) => 0;
        }
    }
}
