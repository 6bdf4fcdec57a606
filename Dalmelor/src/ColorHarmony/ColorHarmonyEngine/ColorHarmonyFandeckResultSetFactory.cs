/*
 * Turns each category of computed harmony hue targets into matched fandeck colors, building one
 * result per target. Every target draws from the same availableColors list, and matching removes
 * the colors it takes, so a fandeck color lands in at most one result, and categories earlier in
 * the constructor call get first pick. The caller's list is changed by this.
 */
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorHarmonyMath;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Fandeck;

namespace Dalmelor.ColorHarmony.ColorHarmonyEngine
{
    public class ColorHarmonyFandeckResultSetFactory
    {
        private readonly HarmonyResultFactory _harmonyResultFactory;

        public ColorHarmonyFandeckResultSetFactory()
            : this(new HarmonyResultFactory())
        {}

        /// <summary>
        /// Lets a subclass supply its own matcher.
        /// </summary>
        protected ColorHarmonyFandeckResultSetFactory(HarmonyResultFactory harmonyResultFactory)
        {
            _harmonyResultFactory = harmonyResultFactory;
        }

        public virtual IColorHarmonyFandeckResultSet CreateColorHarmonyResultSet(IHarmonyResultSet harmonyResultSet, List<FandeckColor> availableColors)
        {
            return new ColorHarmonyFandeckResultSet(CreateHarmonyResults(harmonyResultSet.GetComplementary(),availableColors),
                                                    CreateHarmonyResults(harmonyResultSet.GetAchromatic(),availableColors), 
                                                    CreateHarmonyResults(harmonyResultSet.GetMonochromatic(), availableColors),
                                                    CreateHarmonyResults(harmonyResultSet.GetNearNeighborPlus30(), availableColors), 
                                                    CreateHarmonyResults(harmonyResultSet.GetNearNeighborMinus30(), availableColors),
                                                    CreateHarmonyResults(harmonyResultSet.GetFarNeighborPlus150(), availableColors), 
                                                    CreateHarmonyResults(harmonyResultSet.GetFarNeighborMinus150(), availableColors),
                                                    CreateHarmonyResults(harmonyResultSet.GetHueMonochromatic(), availableColors),
                                                    CreateHarmonyResults(harmonyResultSet.GetTriadicPlus(), availableColors), 
                                                    CreateHarmonyResults(harmonyResultSet.GetTriadicMinus(), availableColors));
        }

        private IEnumerable<IHarmonyResult> CreateHarmonyResults(IEnumerable<LCh> harmonyTargets, List<FandeckColor> availableColors)
        {
            // ToList forces matching to run now, one category after another in argument order;
            // left lazy, removals would happen whenever the results were enumerated, and category
            // order would no longer decide which colors each one gets.
            return harmonyTargets.Select(targetLCh => _harmonyResultFactory.FindMatchingColors(targetLCh, availableColors)).ToList();
        }
    }
}
