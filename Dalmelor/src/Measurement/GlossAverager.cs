/*
 * Averages a list of gloss readings into one GlossValue at a single angle. AverageGlossValues
 * handles the null, empty and single-entry cases itself, and returns null when every entry is
 * null. Otherwise AverageGlosses sums the values and divides by the count, throwing
 * ApplicationException if any entry is null or its angle differs from the first entry's angle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InstrumentDrivers;
using SoldaTix.ProductOptions;

namespace Dalmelor.Measurement
{
    public class GlossAverager
    {
        public virtual GlossValue AverageGlossValues(List<GlossValue> glosses)
        {
            if (glosses == null)
            {
                throw new ArgumentNullException();
            }
            if (glosses.Count == 0)
            {
                return null;
            }
            if (glosses.Count == 1)
            {
                // A single entry is returned as is, even when it is null.
                return glosses[0];
            }

            if (AllGlossesNull(glosses))
            {
                return null;
            }

            return AverageGlosses(glosses);
        }

        private static bool AllGlossesNull(IEnumerable<GlossValue> glosses)
        {
            var allGlossesNull = glosses.All(glossValue => glossValue == null);
            return allGlossesNull;
        }

        private static GlossValue AverageGlosses(List<GlossValue> glosses)
        {
            if (glosses[0] == null)
            {
                ThrowInconsistentGlossValuesException();
            }
            var expectedAngle = glosses[0].Angle;
            var sum = 0F;

            foreach (var glossValue in glosses)
            {
                if (glossValue == null || glossValue.Angle != expectedAngle)
                {
                    ThrowInconsistentGlossValuesException();
                    continue;
                }

                sum += glossValue.Value;
            }

            // Divides by the full count, e.g. 10 and 20 at one angle give 15.
            return new GlossValue(expectedAngle, sum / glosses.Count);
        }

        private static void ThrowInconsistentGlossValuesException()
        {
            throw new ApplicationException("Inconsistent gloss values.  They must all have the same gloss angle.");
        }
    }
}
