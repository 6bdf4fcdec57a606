/*
 * Wraps a color-math harmony engine for use with fandecks. Harmonize asks the engine for a harmony
 * result for the target LCh. It then removes the source color from the candidate fandeck colors
 * and passes both to a result-set factory that builds the fandeck-level result. A null engine
 * result returns null before any filtering or factory call happens.
 */
#region Using

using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorHarmonyMath;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Fandeck;
using SoldaTix.Utility;

#endregion

namespace Dalmelor.ColorHarmony.ColorHarmonyEngine
{
    public class ColorHarmony : IColorHarmony
    {
        #region Constructor

        public ColorHarmony(ColorLibWrapper.ColorHarmonyMath.IColorHarmony colorHarmonyEngine, ColorHarmonyFandeckResultSetFactory resultSetFactory)
        {
            _colorHarmonyEngine = colorHarmonyEngine;
            _resultSetFactory = resultSetFactory;
        }

        /// <summary>
        /// Uses a new default ColorHarmonyFandeckResultSetFactory when none is supplied.
        /// </summary>
        public ColorHarmony(ColorLibWrapper.ColorHarmonyMath.IColorHarmony colorHarmonyEngine)
            : this(colorHarmonyEngine, new ColorHarmonyFandeckResultSetFactory())
        {
        }
        #endregion

        #region IColorHarmony Implementation

        public IColorHarmonyFandeckResultSet Harmonize(LCh targetLch, IEnumerable<FandeckColor> availableColors, string sourceName, string sourceNumber)
        {
            var resultSet = _colorHarmonyEngine.Harmonize(targetLch);
            // Without an engine result there is nothing to match fandeck colors against, so the
            // caller gets null rather than an empty set.
            if (resultSet == null)
            {
                return null;
            }

            var availableColorsWithoutSourceColor = FilterAvailableColors(availableColors, sourceName, sourceNumber);
            // ToList materializes the filtered sequence, so the factory receives a concrete list.
            return _resultSetFactory.CreateColorHarmonyResultSet(resultSet, availableColorsWithoutSourceColor.ToList());
        }

        private static IEnumerable<FandeckColor> FilterAvailableColors(IEnumerable<FandeckColor> allColors, string sourceName, string sourceNumber)
        {
            // If either identifier is empty, the source color cannot be identified, so the input
            // sequence is returned unchanged.
            if (StringUtils.IsEmpty(sourceName) || StringUtils.IsEmpty(sourceNumber))
            {
                return allColors;
            }

            // A color is dropped only when both Name and Number match the source. For example,
            // with source "Ivory"/"12", an "Ivory"/"13" entry is kept.
            return allColors.Where(fandeckColor => (fandeckColor.Name != sourceName || fandeckColor.Number != sourceNumber)).ToList();
        }
        #endregion

        private readonly ColorLibWrapper.ColorHarmonyMath.IColorHarmony _colorHarmonyEngine;
        private readonly ColorHarmonyFandeckResultSetFactory _resultSetFactory;
    }
}
