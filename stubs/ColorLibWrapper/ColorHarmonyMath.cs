// Stand-in for the outside ColorLibWrapper colour library (namespace ColorLibWrapper.ColorHarmonyMath): harmony
// targets computed from a colour's CIE LCh by hue rotation and lightness/chroma steps.
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorSpace;

namespace ColorLibWrapper.ColorHarmonyMath
{
    public interface IColorHarmony
    {
        IHarmonyResultSet Harmonize(LCh target);
    }

    public interface IHarmonyResultSet
    {
        IEnumerable<LCh> GetComplementary();
        IEnumerable<LCh> GetAchromatic();
        IEnumerable<LCh> GetMonochromatic();
        IEnumerable<LCh> GetNearNeighborPlus30();
        IEnumerable<LCh> GetNearNeighborMinus30();
        IEnumerable<LCh> GetFarNeighborPlus150();
        IEnumerable<LCh> GetFarNeighborMinus150();
        IEnumerable<LCh> GetHueMonochromatic();
        IEnumerable<LCh> GetTriadicPlus();
        IEnumerable<LCh> GetTriadicMinus();
    }

    /// <summary>
    /// Hue sets keep the target's L and C and turn its hue (complementary 180°, triadic ±120°, near ±30°,
    /// far ±150°). Monochromatic steps L by ±10 and ±20, hue-monochromatic steps C the same way, achromatic
    /// is C = 0 at L and L ±10, ±20; steps outside L 0-100 or below C 0 are left out.
    /// </summary>
    public class ColorHarmony : IColorHarmony
    {
        private static readonly double[] Steps = { -20, -10, 10, 20 };

        public IHarmonyResultSet Harmonize(LCh target)
        {
            if (target == null)
                return null;

            return new HarmonyResultSet
            {
                Complementary = Rotate(target, 180),
                TriadicPlus = Rotate(target, 120),
                TriadicMinus = Rotate(target, -120),
                NearNeighborPlus30 = Rotate(target, 30),
                NearNeighborMinus30 = Rotate(target, -30),
                FarNeighborPlus150 = Rotate(target, 150),
                FarNeighborMinus150 = Rotate(target, -150),
                Monochromatic = Steps.Select(s => new LCh(target.L + s, target.C, target.H)).Where(c => c.L >= 0 && c.L <= 100).ToList(),
                HueMonochromatic = Steps.Select(s => new LCh(target.L, target.C + s, target.H)).Where(c => c.C >= 0).ToList(),
                Achromatic = new[] { -20.0, -10, 0, 10, 20 }.Select(s => new LCh(target.L + s, 0, 0)).Where(c => c.L >= 0 && c.L <= 100).ToList()
            };
        }

        private static IEnumerable<LCh> Rotate(LCh target, double degrees)
        {
            return new[] { new LCh(target.L, target.C, ((target.H + degrees) % 360 + 360) % 360) };
        }

        private class HarmonyResultSet : IHarmonyResultSet
        {
            public IEnumerable<LCh> Complementary, Achromatic, Monochromatic, NearNeighborPlus30, NearNeighborMinus30,
                FarNeighborPlus150, FarNeighborMinus150, HueMonochromatic, TriadicPlus, TriadicMinus;

            public IEnumerable<LCh> GetComplementary() => Complementary;
            public IEnumerable<LCh> GetAchromatic() => Achromatic;
            public IEnumerable<LCh> GetMonochromatic() => Monochromatic;
            public IEnumerable<LCh> GetNearNeighborPlus30() => NearNeighborPlus30;
            public IEnumerable<LCh> GetNearNeighborMinus30() => NearNeighborMinus30;
            public IEnumerable<LCh> GetFarNeighborPlus150() => FarNeighborPlus150;
            public IEnumerable<LCh> GetFarNeighborMinus150() => FarNeighborMinus150;
            public IEnumerable<LCh> GetHueMonochromatic() => HueMonochromatic;
            public IEnumerable<LCh> GetTriadicPlus() => TriadicPlus;
            public IEnumerable<LCh> GetTriadicMinus() => TriadicMinus;
        }
    }
}
