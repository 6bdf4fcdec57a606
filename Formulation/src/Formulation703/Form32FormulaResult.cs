/*
 * Carries one formula result: its values are fixed at construction, and pigment quantities are
 * added afterwards through AddPigmentQuantity, starting from an empty list.
 */
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;

namespace Formulation.Formulation703
{
    public class Form32FormulaResult : IForm32FormulaResult
    {
        public Form32FormulaResult(string ID, Lab expectedLab, double volume, int formulaCategory, double matchRating, double originalMatchRating, double realDE1, double realDE2, double realDE3)
        {
            this.ID = ID;
            ExpectedLab = expectedLab;
            Volume = volume;
            FormulaCategory = formulaCategory;
            MatchRating = matchRating;
            OriginalMatchRating = originalMatchRating;
            RealDE1 = realDE1;
            RealDE2 = realDE2;
            RealDE3 = realDE3;

            // Starts empty rather than null so AddPigmentQuantity can append at once; the getter
            // hands out this same list, so callers can also change it directly.
            PigmentQuantities = new List<IForm32PigmentQuantity>();
        }

        public string ID { get; private set; }
        public Lab ExpectedLab { get; private set; }
        public List<IForm32PigmentQuantity> PigmentQuantities { get; private set; }
        public double Volume { get; private set; }
        public int FormulaCategory { get; private set; }
        public double MatchRating { get; private set; }
        public double OriginalMatchRating { get; private set; }
        public double RealDE1 { get; private set; }
        public double RealDE2 { get; private set; }
        public double RealDE3 { get; private set; }

        /// <summary>
        /// Keeps insertion order and accepts duplicates or null, as List.Add does.
        /// </summary>
        public void AddPigmentQuantity(IForm32PigmentQuantity pigmentQuantity)
        {
            PigmentQuantities.Add(pigmentQuantity);
        }
    }
}
