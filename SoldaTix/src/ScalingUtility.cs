using System.Collections.Generic;
using System.Linq;
using SoldaTix.Formulation;

namespace SoldaTix
{
    /// <summary>
    /// Scales a formula's colorant amounts from one can volume to another, in the units of each
    /// colorant's delimiters.
    /// </summary>
    public static class ScalingUtility
    {
        /// <summary>
        /// True when every colorant scales to the other can: none drops to nothing and, without
        /// formula rounding, none has to be rounded.
        /// </summary>
        public static bool WillCanSizeScale(IList<IPigmentQuantity> pigmentQuantities, float fromVolume, float toVolume, bool formulaRounding)
        {
            bool couldScale;
            Scale(pigmentQuantities, fromVolume, toVolume, formulaRounding, out couldScale);
            return couldScale;
        }

        /// <summary>Copies of the colorants, scaled from the one can volume to the other.</summary>
        public static IList<IPigmentQuantity> ScalePigmentList(IList<IPigmentQuantity> pigmentQuantities, float fromVolume, float toVolume, bool formulaRounding)
        {
            bool couldScale;
            return Scale(pigmentQuantities, fromVolume, toVolume, formulaRounding, out couldScale);
        }

        /// <summary>
        /// Copies of the colorants scaled from the one can volume to the other; couldScale is false
        /// when one of them did not scale.
        /// </summary>
        public static List<IPigmentQuantity> ScalePigmentCollection(IList<IPigmentQuantity> pigmentQuantities, double fromVolume, double toVolume, bool formulaRounding, out bool couldScale)
        {
            return (List<IPigmentQuantity>)Scale(pigmentQuantities, (float)fromVolume, (float)toVolume, formulaRounding, out couldScale);
        }

        private static IList<IPigmentQuantity> Scale(IEnumerable<IPigmentQuantity> pigmentQuantities, float fromVolume, float toVolume, bool formulaRounding, out bool couldScale)
        {
            couldScale = true;
            var scaled = new List<IPigmentQuantity>();
            foreach (var pigmentQuantity in pigmentQuantities.Select(p => (IPigmentQuantity)p.Clone()))
            {
                var delimiters = pigmentQuantity.Delimiters;
                var scaler = new FormulaScaler(delimiters.MajorUnit, delimiters.MinorUnit, delimiters.SubMinorUnit, delimiters.SubSubMinorUnit)
                {
                    IsUsingFormulaRounding = formulaRounding
                };
                couldScale &= scaler.ScaleBy(toVolume / fromVolume, pigmentQuantity);
                scaled.Add(pigmentQuantity);
            }
            return scaled;
        }
    }
}
