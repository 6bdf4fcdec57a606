/*
 * Matches one harmony target against the available fandeck colors by hue, chroma and lightness
 * tolerances, picks the match closest in hue as best, and removes every match from the caller's
 * list so later targets cannot reuse it.
 */
using System;
using System.Collections.Generic;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Fandeck;

namespace Dalmelor.ColorHarmony.ColorHarmonyEngine
{
    public class HarmonyResultFactory
    {
        public virtual IHarmonyResult FindMatchingColors(LCh targetLCh, IList<FandeckColor> availableColors)
        {
            var harmonyResults = new List<IHarmonyColor>();
            IHarmonyColor bestResult = null;
            var matchedFandeckColors = new List<FandeckColor>();

            foreach (var fandeckColor in availableColors)
            {
                // Hue difference wraps around the hue circle, so 355 and 5 count as 10 apart.
                var deltaH = Math.Abs(targetLCh.H - fandeckColor.LCh.H);
                if (deltaH > 180) deltaH = 360 - deltaH;
                var deltaC = Math.Abs(targetLCh.C - fandeckColor.LCh.C);
                var deltaL = Math.Abs(targetLCh.L - fandeckColor.LCh.L);

                // Target L 50, C 30, H 100 matches a color at L 60, C 32, H 110 (differences 10,
                // 2, 10), but not one at C 35, since chroma must differ by less than 4.
                var isHarmonyMatch = deltaH < 20 && deltaC < 4 && deltaL < 20;
                if (isHarmonyMatch)
                {
                    var harmonyColor = new HarmonyColor(fandeckColor.RGBColor, fandeckColor.Name, fandeckColor.Number, deltaH, fandeckColor.LCh);
                    matchedFandeckColors.Add(fandeckColor);
                    harmonyResults.Add(harmonyColor);

                    if (bestResult == null)
                    {
                        bestResult = harmonyColor;
                    }
                    else if (bestResult.DeltaH > harmonyColor.DeltaH)
                    {
                        bestResult = harmonyColor;
                    }
                }
            }

            // Removal waits until the loop ends, since changing the list while iterating it would
            // invalidate the enumeration.
            foreach (var fandeckColor in matchedFandeckColors)
            {
                availableColors.Remove(fandeckColor);
            }

            // Sorts by ascending L; equal L compares as 0.
            harmonyResults.Sort(HarmonyColorLighterToDarkerComparer());
            return new HarmonyResult(harmonyResults, bestResult);
        }

        private static Comparison<IHarmonyColor> HarmonyColorLighterToDarkerComparer()
        {
            return (harmonyColor1, harmonyColor2) => harmonyColor1.LCh.L != harmonyColor2.LCh.L ? ((harmonyColor1.LCh.L < harmonyColor2.LCh.L) ? -1 : 1) : 0;
        }
    }
}
