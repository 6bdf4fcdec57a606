/*
 * Turns manual-entry pigment rows into pigment quantities for a formula. It skips rows with no
 * pigment name, parses the four amount strings through GetSafeAmount, and keeps only rows whose
 * computed total volume is positive.
 */
using System.Collections.Generic;
using System.Windows;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.ManualEntry
{
    public static class AllPigmentValuesUtility
    {
        /// <summary>
        /// Output order follows the input rows. Any row that is nameless or whose total works out
        /// to zero or less is left out, so the result can be empty. Every kept entry has its color
        /// square shown, whatever the row's IsColorSwatchVisible was.
        /// </summary>
        public static List<IPigmentQuantity> CreatePigmentListQuantitiesFromPigmentViewAmounts(IEnumerable<AllPigmentValuesViewModel> pigmentList, IDelimiters delimiters)
        {
            var returnedPigmentList = new List<IPigmentQuantity>();
            foreach (var pigment in pigmentList)
            {
                if (!StringUtils.IsEmpty(pigment.PigmentName))
                {
                    var pq = new PigmentQuantity
                    {
                        Delimiters = delimiters,
                        MajorAmount = GetSafeAmount(pigment.MajorAmount, 9999),
                        MinorAmount = GetSafeAmount(pigment.MinorAmount, 9999),
                        SubMinorAmount = GetSafeAmount(pigment.SubMinorAmount, 9999),
                        SubSubMinorAmount = GetSafeAmount(pigment.SubSubMinorAmount, 9999),
                        PigmentName = pigment.PigmentName,
                        IsColorSquareVisible = pigment.IsColorSwatchVisible,
                        ARGB = pigment.ARGB
                    };
                    // The total is computed only after all four parts and the delimiters are set
                    // on the quantity.
                    pq.Amount = pq.CalculateVolumeFromParts();

                    if (pq.Amount > 0)
                    {
                        pq.IsColorSquareVisible = true;
                        returnedPigmentList.Add(pq);
                    }
                }
            }

            return returnedPigmentList;
        }

        /// <summary>
        /// Clamps a parsed amount into the range 0 to maxVal - 1. With maxVal 9999, "12.5" gives
        /// 12.5, "10000" gives 9998 and "-3" gives 0. An empty string or a maxVal of zero gives 0.
        /// </summary>
        private static float GetSafeAmount(string value, float maxVal)
        {
            if (StringUtils.IsEmpty(value) || maxVal == 0)
            {
                // whether base or pigment, return 0
                return 0;
            }

            // take care of display rounding issues that get passed as qty 29.9999998 and trc giving us a divide by 0 error
            float amount = StringUtils.ToFloat(value);
            if (amount >= maxVal)
            {
                amount = maxVal - 1;
            }

            if (amount < 0)
            {
                amount = 0;
            }

            return amount;
        }
    }
}
