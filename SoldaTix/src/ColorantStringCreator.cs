/*
 * Turns one colorant's amounts into a printable string by joining each amount with the prefix and
 * suffix its delimiters define. CreateString picks between two layouts: the one with "/" after the
 * major amount and before the sub-minor amount writes zero amounts as well, while the other writes
 * only positive ones. Both paths scale amounts through a "<*n>" suffix marker, strip that marker
 * from the printed suffix, and finish in AppendTerminationString, which uppercases the whole
 * result.
 */
#region Using

using System.Text;

#endregion
using SoldaTix.Utility;

namespace SoldaTix
{
    /// <summary>
    /// Represents a factory class for creating colorants from color formula amounts
    /// </summary>
    public static class ColorantStringCreator
    {
        /// <summary>
        /// Create a colorant string from a colorant amount and colorant delimiters
        /// </summary>
        /// <param name="pigmentQuanity">colorant amounts</param>
        /// <param name="delimiters">colorant delimiters (to affix to the colorant amounts)</param>
        /// <returns></returns>
        public static string CreateString(IPigmentQuantity pigmentQuanity, IDelimiters delimiters)
        {
            var sb = new StringBuilder();

            // Both slashes select the fixed layout; that path ignores SubSubMinorAmount and writes
            // the sub-minor part only when IsSubMinorDefined is set.
            if (delimiters.MajorSuffix == "/" && delimiters.SubMinorPrefix == "/")
            {
                return GetImatchStandardFormatString(pigmentQuanity, delimiters, sb);
            }
            float majorAmount = 0;
            float minorAmount = 0;
            float minorAmount2 = 0;
            float singleChipAmount = 0;
            if (pigmentQuanity.MajorAmount > 0)
            {
                majorAmount = pigmentQuanity.MajorAmount;
                ConditionSuffix(delimiters.MajorSuffix, ref majorAmount);
                sb.Append(delimiters.MajorPrefix + majorAmount + FixSuffix(delimiters.MajorSuffix));
            }
            // The ratio to 0.033814 is truncated after adding 0.1, so the test holds for ratios
            // from 0.9 up to but not including 1.9, that is MajorUnit from about 0.0304 to 0.0642.
            bool isOunceAmount = ((int)((delimiters.MajorUnit / 0.033814) + .1) == 1);
            if (pigmentQuanity.MinorAmount > 0)
            {
                minorAmount = pigmentQuanity.MinorAmount;
                ConditionSuffix(delimiters.MinorSuffix, ref minorAmount);
                if (isOunceAmount)
                {
                    if (delimiters.MinorUnit != 0.0f)
                    {
                        // A zero MinorUnit leaves the amount unscaled rather than dividing by
                        // zero.
                        minorAmount = minorAmount / delimiters.MinorUnit;
                    }
                    // Two-decimal format, then StringUtils.Right with 2; for example 24 with
                    // MinorUnit 48 gives 0.5, which formats as ".50".
                    string r = string.Format("{0:#.00}", minorAmount);
                    r = StringUtils.Right(r, 2);
                    sb.Append(FixPrefix(delimiters.MinorPrefix) + r + FixSuffix(delimiters.MinorSuffix));
                }
                else
                {
                    // Floats are concatenated with their default ToString, so the decimal
                    // separator follows the current culture.
                    sb.Append(FixPrefix(delimiters.MinorPrefix) + minorAmount + FixSuffix(delimiters.MinorSuffix));
                }
            }
            if (pigmentQuanity.SubMinorAmount > 0)
            {
                minorAmount2 = pigmentQuanity.SubMinorAmount;
                ConditionSuffix(delimiters.SubMinorSuffix, ref minorAmount2);
                sb.Append(FixPrefix(delimiters.SubMinorPrefix) + minorAmount2 + FixSuffix(delimiters.SubMinorSuffix));
            }

            if (pigmentQuanity.SubSubMinorAmount > 0)
            {
                singleChipAmount = pigmentQuanity.SubSubMinorAmount;
                ConditionSuffix(delimiters.SubSubMinorSuffix, ref singleChipAmount);
                sb.Append(FixPrefix(delimiters.SubSubMinorPrefix) + singleChipAmount + FixSuffix(delimiters.SubSubMinorSuffix));
            }

            return AppendTerminationString(delimiters, sb);
        }

        private static string AppendTerminationString(IDelimiters delimiters, StringBuilder sb)
        {
            if (!StringUtils.IsEmpty(delimiters.TerminationString))
            {
                sb.Append(" ").Append(delimiters.TerminationString);
            }
            // Uppercasing runs before the replace, so every "none" in any case, whether from
            // delimiters or termination text, is removed from the output; an empty
            // TerminationString adds no trailing space.
            return sb.ToString().ToUpper().Replace("NONE", "");
        }

        private static string GetImatchStandardFormatString(IPigmentQuantity pigmentQuanity, IDelimiters delimiters,
                                                            StringBuilder sb)
        {
            float majorAmount = pigmentQuanity.MajorAmount;
            float minorAmount = pigmentQuanity.MinorAmount;
            float minorAmount2 = pigmentQuanity.SubMinorAmount;

            // Unlike CreateString, zero amounts pass these >= 0 checks, so a zero major amount
            // still prints as 0 with its delimiters; only negative amounts are skipped.
            if (majorAmount >= 0)
            {
                ConditionSuffix(delimiters.MajorSuffix, ref majorAmount);
                sb.Append(delimiters.MajorPrefix + majorAmount + FixSuffix(delimiters.MajorSuffix));
            }
            bool isOunceAmount = ((int)((delimiters.MajorUnit / 0.033814) + .1) == 1);
            if (minorAmount >= 0)
            {
                ConditionSuffix(delimiters.MinorSuffix, ref minorAmount);
                if (isOunceAmount)
                {
                    if (delimiters.MinorUnit != 0.0f)
                    {
                        minorAmount = minorAmount / delimiters.MinorUnit;
                    }
                    string r = string.Format("{0:#.00}", minorAmount);
                    r = StringUtils.Right(r, 2);
                    sb.Append(FixPrefix(delimiters.MinorPrefix) + r + FixSuffix(delimiters.MinorSuffix));
                }
                else
                {
                    sb.Append(FixPrefix(delimiters.MinorPrefix) + minorAmount + FixSuffix(delimiters.MinorSuffix));
                }
            }
            if (minorAmount2 >= 0 && delimiters.IsSubMinorDefined)
            {
                ConditionSuffix(delimiters.SubMinorSuffix, ref minorAmount2);
                sb.Append(FixPrefix(delimiters.SubMinorPrefix) + minorAmount2 + FixSuffix(delimiters.SubMinorSuffix));
            }

            return AppendTerminationString(delimiters, sb);
        }

        private static string FixSuffix(string suffix)
        {
            suffix = StringUtils.EmptyStringIfNull(suffix);

            // Matching "none" ignores case, so "None" or "NONE" also suppresses the suffix.
            if (StringUtils.EqualsIgnoreCase(suffix, "none"))
            {
                return "";
            }
            // For a scaling suffix such as "<*10>g" only the text after the first ">" is printed,
            // here "g"; "<*10>" alone prints nothing.
            if (StringUtils.AllFound(suffix, "<*", ">"))
            {
                int i = suffix.IndexOf(">");
                suffix = suffix.Length > i + 1 ? suffix.Substring(i + 1) : "";
            }
            return suffix;
        }

        private static string FixPrefix(string prefix)
        {
            prefix = StringUtils.EmptyStringIfNull(prefix);

            if (StringUtils.EqualsIgnoreCase(prefix, "none"))
            {
                return "";
            }
            return prefix;
        }

        /// <summary>
        /// Multiplies amount in place by the integer written between "&lt;*" and "&gt;", so suffix
        /// "&lt;*10&gt;g" turns 1.5 into 15; a suffix without both markers leaves the amount
        /// unchanged.
        /// </summary>
        private static void ConditionSuffix(string suffix, ref float amount)
        {
            if (!StringUtils.AllFound(suffix, "<*", ">"))
            {
                return;
            }
            var multiplier = StringUtils.ToInt(StringUtils.Between(suffix, "<*", ">"));
            amount = amount * multiplier;
        }
    }
}
