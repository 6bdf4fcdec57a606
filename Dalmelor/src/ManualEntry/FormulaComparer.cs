/*
 * Decides whether edited pigment rows differ from a stored formula. The rows become pigment
 * quantities: blank rows, rows named "none" and rows whose amounts are all zero are dropped, and
 * each amount is clamped to 0–9998. The result is then compared with the formula's list, first by
 * count and then by exact name and amounts.
 */
using System.Collections.Generic;
using System.Linq;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.ManualEntry
{
    public class FormulaComparer
    {
        public bool AreFormulasDifferent(IFormulaColorItem formulaColorItem, IEnumerable<AllPigmentValuesViewModel> pigmentList)
        {
            // The comparison never looks at delimiters, so null is passed.
            var editedPigments = GeneratePigmentList(pigmentList, null);     
            // With no stored pigments, the formula counts as different only if some edited row
            // survives filtering. For example, if every row is blank or zero, the result is false.
            if (formulaColorItem == null || (formulaColorItem.PigmentQuantityList == null) || (formulaColorItem.PigmentQuantityList.Count < 1))
            {
                return editedPigments.Count > 0;
            }

            // A differing count settles the answer without any per-pigment checks.
            if (formulaColorItem.PigmentQuantityList.Count != editedPigments.Count)
            {
                return true;
            }

            // Each stored pigment must find some edited entry with the same name and all four
            // amounts. Entries are not paired one to one, so one edited entry can satisfy several
            // stored ones.
            return formulaColorItem.PigmentQuantityList.Any(pigmentQuantity => !HasMatchingPigmentAmount(pigmentQuantity, editedPigments));
        }
        
        private static bool HasMatchingPigmentAmount(IPigmentQuantity pigmentQuantity, IEnumerable<IPigmentQuantity> editedPigments)
        {
            foreach (var editedPigment in editedPigments)
            {
                // Name matching is case-sensitive and the amounts must be exactly equal floats, so
                // 1.0 against 1.0001 counts as a difference.
                if (editedPigment.PigmentName.Equals(pigmentQuantity.PigmentName))
                {
                    if ((editedPigment.MajorAmount == pigmentQuantity.MajorAmount) &&
                        (editedPigment.MinorAmount == pigmentQuantity.MinorAmount) &&
                        (editedPigment.SubMinorAmount == pigmentQuantity.SubMinorAmount) &&
                        (editedPigment.SubSubMinorAmount == pigmentQuantity.SubSubMinorAmount))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual List<IPigmentQuantity> GeneratePigmentList(IEnumerable<AllPigmentValuesViewModel> pigmentList, IDelimiters delimiters)
        {
            // Rows named empty or "none" in any letter case are skipped before parsing. Each
            // anonymous step then adds one clamped amount, and rows whose four amounts are all
            // zero are dropped while row order is kept. For example, "Red" with "12000", "", "-2",
            // "0" becomes major 9998 with the rest 0, and is kept.
            return pigmentList.Where(pigmentRow => !string.IsNullOrEmpty(pigmentRow.PigmentName) && (!pigmentRow.PigmentName.ToLower().Equals("none")))
                        .Select(pigmentRow => new { pigmentRow, majorAmount = GetSafeAmount(pigmentRow.MajorAmount, 9999) })
                        .Select(withMajor => new { withMajor, minorAmount = GetSafeAmount(withMajor.pigmentRow.MinorAmount, 9999) })
                        .Select(withMinor => new { withMinor, subMinorAmount = GetSafeAmount(withMinor.withMajor.pigmentRow.SubMinorAmount, 9999) })
                        .Select(withSubMinor => new { withSubMinor, subSubMinorAmount = GetSafeAmount(withSubMinor.withMinor.withMajor.pigmentRow.SubSubMinorAmount, 9999) })
                        .Where(a => a.withSubMinor.withMinor.withMajor.majorAmount > 0 || a.withSubMinor.withMinor.minorAmount > 0 || a.withSubMinor.subMinorAmount > 0 || a.subSubMinorAmount > 0)
                        .Select(a => new PigmentQuantity
                                         {
                                             PigmentName = a.withSubMinor.withMinor.withMajor.pigmentRow.PigmentName,
                                             MajorAmount = a.withSubMinor.withMinor.withMajor.majorAmount,
                                             MinorAmount = a.withSubMinor.withMinor.minorAmount,
                                             SubMinorAmount = a.withSubMinor.subMinorAmount,
                                             SubSubMinorAmount = a.subSubMinorAmount,
                                             IsColorSquareVisible = a.withSubMinor.withMinor.withMajor.pigmentRow.IsColorSwatchVisible,
                                             Delimiters = delimiters
                                         })
                        .Cast<IPigmentQuantity>()
                        .ToList();
        }
        
        /// <summary>
        /// Returns 0 for a zero limit or for text that StringUtils.IsEmpty rejects; otherwise it
        /// clamps the parsed value into [0, maxVal − 1]. With maxVal 9999, a parsed 12000 becomes
        /// 9998, −3 becomes 0 and 5.5 stays 5.5.
        /// </summary>
        private static float GetSafeAmount(string value, float maxVal)
        {
            if (maxVal == 0.0f || StringUtils.IsEmpty(value))
            {
                return 0.0f;
            }

            float safe = StringUtils.ToFloat(value);

            if (safe >= maxVal)
            {
                safe = maxVal - 1.0f;
            }

            if (safe < 0.0f)
            {
                safe = 0.0f;
            }

            return safe;
        }
    }
}
