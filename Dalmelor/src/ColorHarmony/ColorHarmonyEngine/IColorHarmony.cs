/*
 * Harmonizes a target LCh color against the given fandeck colors and returns one result set
 * grouped by harmony kind, with the source name and number labeling the target.
 */
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Fandeck;

namespace Dalmelor.ColorHarmony.ColorHarmonyEngine
{
public interface IColorHarmony
    {
    IColorHarmonyFandeckResultSet Harmonize(LCh targetLch,
        IEnumerable<FandeckColor> availableColors,
        string sourceName,
        string sourceNumber);
    }
}
