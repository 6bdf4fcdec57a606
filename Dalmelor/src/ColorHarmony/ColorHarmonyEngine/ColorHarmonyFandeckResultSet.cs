/*
 * Immutable holder of the ten harmony categories produced for one fandeck, each a sequence with
 * one IHarmonyResult per harmony target. The getters return the stored references as passed in,
 * without copying or filtering, so the cursor state inside each result is shared with every
 * caller.
 */
using System.Collections.Generic;

namespace Dalmelor.ColorHarmony.ColorHarmonyEngine
{
    public class ColorHarmonyFandeckResultSet : IColorHarmonyFandeckResultSet
    {
        /// <summary>
        /// Null is not checked here; a null argument comes back as null from its getter.
        /// </summary>
        private readonly IEnumerable<IHarmonyResult> _complementaryHarmonies;
        private readonly IEnumerable<IHarmonyResult> _aChromaticHarmonies;
        private readonly IEnumerable<IHarmonyResult> _monochromaticHarmonies;
        private readonly IEnumerable<IHarmonyResult> _nearNeighborPlus30Harmonies;
        private readonly IEnumerable<IHarmonyResult> _nearNeighborMinus30Harmonies;
        private readonly IEnumerable<IHarmonyResult> _farNeighborPlus150Harmonies;
        private readonly IEnumerable<IHarmonyResult> _farNeighborMinus150Harmonies;
        private readonly IEnumerable<IHarmonyResult> _hueMonochromaticHarmonies;
        private readonly IEnumerable<IHarmonyResult> _triadicPlusHarmonies;
        private readonly IEnumerable<IHarmonyResult> _triadicMinusHarmonies;

        /// <summary>
        /// All ten parameters share one type, so arguments passed in the wrong order compile and
        /// silently land in the wrong category; the hueChromatic argument is the one stored as the
        /// hue monochromatic harmonies.
        /// </summary>
        public ColorHarmonyFandeckResultSet(IEnumerable<IHarmonyResult> complementary, IEnumerable<IHarmonyResult> aChromatic, IEnumerable<IHarmonyResult> monochromatic, IEnumerable<IHarmonyResult> nearNeighborPlus30,
                                            IEnumerable<IHarmonyResult> nearNeighborMinus30, IEnumerable<IHarmonyResult> farNeighborPlus150, IEnumerable<IHarmonyResult> farNeighborMinus150, IEnumerable<IHarmonyResult> hueChromatic,
                                            IEnumerable<IHarmonyResult> triadicPlus, IEnumerable<IHarmonyResult> triadicMinus)
        {
            _complementaryHarmonies = complementary;
            _aChromaticHarmonies = aChromatic;
            _monochromaticHarmonies = monochromatic;
            _nearNeighborPlus30Harmonies = nearNeighborPlus30;
            _nearNeighborMinus30Harmonies = nearNeighborMinus30;
            _farNeighborPlus150Harmonies = farNeighborPlus150;
            _farNeighborMinus150Harmonies = farNeighborMinus150;
            _hueMonochromaticHarmonies = hueChromatic;
            _triadicPlusHarmonies = triadicPlus;
            _triadicMinusHarmonies = triadicMinus;
        }

        /// <summary>
        /// Returned as given; the factory fills each category with one result per target, in target
        /// order.
        /// </summary>
        public IEnumerable<IHarmonyResult> GetComplementary()
        {
            return _complementaryHarmonies;
        }

        public IEnumerable<IHarmonyResult> GetAchromatic()
        {
            return _aChromaticHarmonies;
        }

        public IEnumerable<IHarmonyResult> GetMonochromatic()
        {
            return _monochromaticHarmonies;
        }

        public IEnumerable<IHarmonyResult> GetNearNeighborPlus30()
        {
            return _nearNeighborPlus30Harmonies;
        }

        public IEnumerable<IHarmonyResult> GetNearNeighborMinus30()
        {
            return _nearNeighborMinus30Harmonies;
        }

        public IEnumerable<IHarmonyResult> GetFarNeighborPlus150()
        {
            return _farNeighborPlus150Harmonies;
        }

        public IEnumerable<IHarmonyResult> GetFarNeighborMinus150()
        {
            return _farNeighborMinus150Harmonies;
        }

        /// <summary>
        /// Backed by the constructor's hueChromatic argument.
        /// </summary>
        public IEnumerable<IHarmonyResult> GetHueMonochromatic()
        {
            return _hueMonochromaticHarmonies;
        }

        /// <summary>
        /// The plus and minus triadic sets are separate sequences; neither getter combines them.
        /// </summary>
        public IEnumerable<IHarmonyResult> GetTriadicPlus()
        {
            return _triadicPlusHarmonies;
        }

        public IEnumerable<IHarmonyResult> GetTriadicMinus()
        {
            return _triadicMinusHarmonies;
        }
    }
}
