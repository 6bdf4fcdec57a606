/*
 * Stores how formula amounts are written out: a major unit (millilitres or US fluid ounces, chosen
 * by SelectedMajorUnitIndex) and minor, sub-minor and sub-sub-minor levels, each with title,
 * value, prefix and suffix text. The *Str properties fill blanks with defaults. Basic mode derives
 * them from ShotSize, Delimiter and HalfShots, while IsAdvancedSettings uses the raw fields. The
 * *Val properties parse those strings to floats. GetShotSize combines the levels into one number
 * and rescales it when the major unit is millilitres.
 */
using System;
using log4net;
using SoldaTix.Utility;

namespace SoldaTix
{
    public class FormulaDisplaySettings : IFormulaDisplaySettings
    {
        /// <summary>
        /// Shared logger for values that fail to parse in MajorVal, MinorVal and SubMinorVal.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (FormulaDisplaySettings));
        public bool BasicSettings;

        public string MajorUnit { get; set; }

        public string ShotSize { get; set; }

        public string Delimiter { get; set; }

        public bool HalfShots { get; set; }

        public string BasicShotSize { get; set; }

        public string BasicDelimiter { get; set; }

        public bool BasicHalfShot { get; set; }

        public string MajorTitle { get; set; }

        public string MajorValue { get; set; }

        public string MajorPrefix { get; set; }

        public string MajorSuffix { get; set; }

        public string MinorTitle { get; set; }

        public string MinorValue { get; set; }

        public string MinorPrefix { get; set; }

        public string MinorSuffix { get; set; }

        public string SubMinorTitle { get; set; }

        public string SubMinorValue { get; set; }

        public string SubMinorPrefix { get; set; }

        public string SubMinorSuffix { get; set; }

        public string SubSubMinorTitle { get; set; }

        public string SubSubMinorValue { get; set; }

        public string SubSubMinorPrefix { get; set; }

        public string SubSubMinorSuffix { get; set; }

        public string TerminationString { get; set; }

        public string Units { get; set; }

        public int SelectedMajorUnitIndex { get; set; }

        public virtual bool GeometrySphere { get; set; }

        public bool IsAdvancedSettings { get; set; }
        /// <summary>
        /// Checks the major title string. If the field is null or empty then build
        /// a us oz supported title.  Must be supportable by the v2000.  
        /// </summary>
        public string MajorTitleStr
        {
            get
            {
                if (!string.IsNullOrEmpty(MajorTitle))
                {
                    return MajorTitle;
                }
                // Index 1 means millilitres here, in MajorValInUsOz and in GetShotSize; any other
                // index falls back to ounces.
                if (SelectedMajorUnitIndex == 1)
                {
                    return "ml";
                }
                return "US Fl. Oz.";
            }
        }

        /// <summary>
        /// Checks the major value string. If the field is null or empty then return 1.0
        /// </summary>
        public string MajorValueStr
        {
            get
            {
                if (!string.IsNullOrEmpty(MajorValue))
                {
                    return MajorValue;
                }
                return "1.0";
            }
        }

        /// <summary>
        /// Checks the major suffix string. If the field is null or empty then we use
        /// the delimiter. If the delimiter is not set use nothing.
        /// </summary>
        public string MajorSuffixStr
        {
            // Only null falls through. An empty MajorSuffix is returned as it is and is not
            // replaced by Delimiter.
            get { return MajorSuffix ?? Delimiter ?? ""; }
        }

        public string MinorTitleStr
        {
            get
            {
                // A title of "none", in any letter case, blanks the label. This check runs first,
                // so it overrides the "Shots" default.
                if (MinorTitle != null && StringUtils.EqualsIgnoreCase(MinorTitle, "none"))
                {
                    return "";
                }
                // In basic mode, an unset title with a positive minor value (taken from ShotSize)
                // displays as "Shots". If the value fails to parse, MinorVal is 0, so no label
                // appears and an error is logged.
                if (!IsAdvancedSettings && string.IsNullOrEmpty(MinorTitle) && MinorVal > 0)
                {
                    return "Shots";
                }
                return MinorTitle ?? "";
            }
        }

        public string SubMinorTitleStr
        {
            get
            {
                if (SubMinorTitle != null && StringUtils.EqualsIgnoreCase(SubMinorTitle, "none"))
                {
                    return "";
                }
                if (!string.IsNullOrEmpty(SubMinorTitle))
                {
                    return SubMinorTitle;
                }
                // With HalfShots on and no overrides, the sub-minor level shows title "Half
                // Shots", value 2, prefix "." and suffix "<*5>". With it off, they become empty
                // text and "0.0".
                return HalfShots ? "Half Shots" : "";
            }
        }

        public string SubMinorValueStr
        {
            get
            {
                if (!string.IsNullOrEmpty(SubMinorValue))
                {
                    return SubMinorValue;
                }
                return HalfShots ? "2" : "0.0";
            }
        }

        public string SubMinorPrefixStr
        {
            get
            {
                if (!string.IsNullOrEmpty(SubMinorPrefix))
                {
                    return SubMinorPrefix;
                }
                return HalfShots ? "." : "";
            }
        }

        public string SubMinorSuffixStr
        {
            get
            {
                if (!string.IsNullOrEmpty(SubMinorSuffix))
                {
                    return SubMinorSuffix;
                }
                return HalfShots ? "<*5>" : "";
            }
        }
        public string SubSubMinorTitleStr
        {
            get
            {
                if (SubSubMinorTitle != null && StringUtils.EqualsIgnoreCase(SubSubMinorTitle, "none"))
                {
                    return "";
                }
                // Unlike the other title strings, this returns null, not empty text, when the
                // title is unset.
                return SubSubMinorTitle;
            }
        }

        public float MajorVal
        {
            get
            {
                float majorValue;
                if (!float.TryParse(MajorValueStr, out majorValue))
                {
                    Log.ErrorFormat("Could not parse value {0} as a float", MajorValueStr);
                }

                // TryParse leaves 0 in the out value on failure, so an unparsable major value logs
                // an error and returns 0.
                return majorValue;
            }
        }

        public float MajorValInUsOz
        {
            get
            {
                float majorValue;
                if (float.TryParse(MajorValueStr, out majorValue))
                {
                    if (SelectedMajorUnitIndex == 1)
                    {
                        // Converts millilitres to US fluid ounces; for example, "100" becomes
                        // about 3.38. A parse failure skips this step and returns 0 without
                        // logging.
                        majorValue *= 0.033814024f;
                    }
                }
                return majorValue;
            }
        }

        public float MinorVal
        {
            get
            {
                float minorValue;
                if (!float.TryParse(MinorValueStr, out minorValue))
                {
                    Log.ErrorFormat("Could not parse value {0} as a float", MinorValueStr);
                }

                return minorValue;
            }
        }

        public string MinorValueStr
        {
            get
            {
                // In advanced mode the raw MinorValue is used even when empty, which gives "". In
                // basic mode an empty MinorValue falls back to ShotSize.
                if (IsAdvancedSettings || !string.IsNullOrEmpty(MinorValue))
                {
                    return StringUtils.EmptyStringIfNull(MinorValue);
                }
                return ShotSize;
            }
        }

        public float SubMinorVal
        {
            get
            {
                float subMinorValue;
                if (!float.TryParse(SubMinorValueStr, out subMinorValue))
                {
                    Log.ErrorFormat("Could not parse value {0} as a float", SubMinorValueStr);
                }

                return subMinorValue;
            }
        }

        public float SubSubMinorVal
        {
            get
            {
                float tempVal;
                // Reads the raw field, not a defaulted string, and logs nothing: a null or
                // unparsable value yields 0.
                float.TryParse(SubSubMinorValue, out tempVal);

                return tempVal;
            }
        }


        public float GetShotSize()
        {
            float shotSize;

            var isMl = SelectedMajorUnitIndex == 1;

            if (IsAdvancedSettings)
            {
                // Each level defaults to 1 when empty or unparsable, so it has no effect on the
                // product. For example, minor "10", sub-minor "2" and an empty sub-sub value give
                // 20.
                float subMinorVal = 1;
                float subSubMinorVal = 1;
                float minorVal = 1;

                if (!string.IsNullOrEmpty(MinorValue))
                {
                    if (!float.TryParse(MinorValue, out minorVal))
                    {
                        minorVal = 1;
                    }
                }
                if (!string.IsNullOrEmpty(SubMinorValue))
                {
                    if (!float.TryParse(SubMinorValue, out subMinorVal))
                    {
                        subMinorVal = 1;
                    }
                }
                if (!string.IsNullOrEmpty(SubSubMinorValue))
                {
                    if (!float.TryParse(SubSubMinorValue, out subSubMinorVal))
                    {
                        subSubMinorVal = 1;
                    }
                }
                shotSize = minorVal*subMinorVal*subSubMinorVal;
            }
            else
            {
                if (!float.TryParse(ShotSize, out shotSize))
                {
                    // With no parsable ShotSize, basic mode uses 100 for millilitres or 48 for
                    // ounces. HalfShots then doubles the value, so 48 becomes 96.
                    shotSize = isMl ? 100 : 48;
                }
                if (HalfShots)
                {
                    shotSize *= 2;
                }
            }
            // Millilitre results are divided by 0.033815, the US fluid ounces in a millilitre, so
            // 100 becomes about 2957.
            return isMl 
                ? shotSize / 0.033815f 
                : shotSize;
        }
    }
}
