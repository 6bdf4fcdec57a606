using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace SoldaTix.Utility
{
    /// <summary>
    /// String helpers, callable both as StringUtils.X(s, ...) and as s.X(...). Comparisons ignore
    /// case; the ToX conversions throw InvalidCastException on text that does not parse, the
    /// English ones read '.' as the decimal point whatever the current culture.
    /// </summary>
    public static class StringUtils
    {
        private static readonly CultureInfo English = CultureInfo.GetCultureInfo("en-US");

        private static readonly Regex EmailAddress =
            new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.Compiled);

        /// <summary>
        /// Null, empty and white space only all count as empty.
        /// </summary>
        public static bool IsEmpty(this string source)
        {
            return source == null || source.Trim().Length == 0;
        }

        public static string EmptyStringIfNull(this string source)
        {
            return source ?? string.Empty;
        }

        public static bool EqualsIgnoreCase(this string source, string other)
        {
            return string.Equals(source, other, StringComparison.OrdinalIgnoreCase);
        }

        public static bool ContainsIqnoreCase(this string source, string value)
        {
            return source != null && value != null && source.IndexOf(value, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static bool StartsWithIgnoreCase(this string source, string value)
        {
            return source != null && value != null && source.StartsWith(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when the source contains at least one of the values (ignoring case).
        /// </summary>
        public static bool AnyFound(this string source, params string[] values)
        {
            return values.Any(source.ContainsIqnoreCase);
        }

        /// <summary>
        /// True when the source contains every one of the values (ignoring case).
        /// </summary>
        public static bool AllFound(this string source, params string[] values)
        {
            return values.All(source.ContainsIqnoreCase);
        }

        /// <summary>
        /// Gives the replacement when the source starts with the prefix (ignoring case), else the source.
        /// </summary>
        public static string StringIfStartsWith(this string source, string prefix, string replacement)
        {
            return source.StartsWithIgnoreCase(prefix) ? replacement : source;
        }

        public static string Right(this string source, int length)
        {
            return length >= source.Length ? source : source.Substring(source.Length - length);
        }

        /// <summary>
        /// The text after the first occurrence of the marker; empty when the marker is missing.
        /// </summary>
        public static string After(this string source, string marker)
        {
            int index = source.IndexOf(marker, StringComparison.Ordinal);
            return index < 0 ? string.Empty : source.Substring(index + marker.Length);
        }

        /// <summary>
        /// The text between the first start marker and the next end marker; empty when either is missing.
        /// </summary>
        public static string Between(this string source, string start, string end)
        {
            string rest = source.After(start);
            int index = rest.IndexOf(end, StringComparison.Ordinal);
            return index < 0 ? string.Empty : rest.Substring(0, index);
        }

        public static string LastStringAfterSepearator(this string source, char separator)
        {
            return source.Substring(source.LastIndexOf(separator) + 1);
        }

        /// <summary>
        /// Cuts the text at the first carriage return or line feed.
        /// </summary>
        public static string TrimAtCR(this string source)
        {
            int index = source.IndexOfAny(new[] { '\r', '\n' });
            return index < 0 ? source : source.Substring(0, index);
        }

        public static string RemoveSpaces(this string source)
        {
            return source.Replace(" ", string.Empty);
        }

        public static string AddToFrontAndBack(this string source, string toAdd)
        {
            return toAdd + source + toAdd;
        }

        /// <summary>
        /// True when value stands both at the start and, separately, at the end (as a scanner wraps
        /// a barcode in "?"); a lone value is not both.
        /// </summary>
        public static bool StartsAndEndsWith(this string source, string value)
        {
            return source.Length >= 2 * value.Length && source.StartsWith(value, StringComparison.Ordinal) && source.EndsWith(value, StringComparison.Ordinal);
        }

        public static string AppendToEndIfNotLastCharacter(this string source, string toAppend)
        {
            return source.EndsWith(toAppend, StringComparison.Ordinal) ? source : source + toAppend;
        }

        public static bool IsValidEmailAddress(this string source)
        {
            return source != null && EmailAddress.IsMatch(source.Trim());
        }

        public static bool IsFloat(this string source)
        {
            float value;
            return float.TryParse(source, NumberStyles.Float, CultureInfo.CurrentCulture, out value);
        }

        public static bool IsInt64(this string source)
        {
            long value;
            return long.TryParse(source, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public static float ToFloat(this string source)
        {
            return ToFloat(source, CultureInfo.CurrentCulture);
        }

        public static float ToFloatEnglish(this string source)
        {
            return ToFloat(source, English);
        }

        public static double ToDouble(this string source)
        {
            return ToDouble(source, CultureInfo.CurrentCulture);
        }

        public static double ToDoubleEnglish(this string source)
        {
            return ToDouble(source, English);
        }

        public static int ToInt(this string source)
        {
            int value;
            if (!int.TryParse(source, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            {
                throw NotConvertible(source, "int");
            }
            return value;
        }

        public static int ToIntDefaultZero(this string source)
        {
            int value;
            return int.TryParse(source, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        /// <summary>
        /// "true" (any case), "1" and "Y" are true; "false", "0" and "N" are false; anything else
        /// throws.
        /// </summary>
        public static bool ToBool(this string source)
        {
            bool value;
            if (bool.TryParse(source?.Trim(), out value))
            {
                return value;
            }
            switch (source?.Trim())
            {
                case "1":
                case "Y":
                    return true;
                case "0":
                case "N":
                    return false;
                default:
                    throw NotConvertible(source, "bool");
            }
        }

        public static DateTime ToDateTimeEnglish(this string source)
        {
            DateTime value;
            if (!DateTime.TryParse(source, English, DateTimeStyles.None, out value))
            {
                throw NotConvertible(source, "DateTime");
            }
            return value;
        }

        /// <summary>
        /// Splits on the separator (empty fields dropped) and reads each field in the given culture.
        /// </summary>
        public static float[] ToFloatArray(this string source, char separator, CultureInfo culture)
        {
            return source.Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries)
                .Select(field => ToFloat(field.Trim(), culture))
                .ToArray();
        }

        public static string ToStringEnglish(this float value)
        {
            return value.ToString(English);
        }

        public static string ToStringEnglish2DecimalPlaces(this double value)
        {
            return value.ToString("0.00", English);
        }

        public static string FormatAsDegreesCelsius(this string value)
        {
            return value.Trim() + " \u00B0C";
        }

        public static string FormatAsPercent(this string value)
        {
            return value.Trim() + "%";
        }

        public static string FormatAsIntWithThousands(this string value)
        {
            return ToInt(value.Trim()).ToString("N0", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The part numbers of the paint lines in the order given, blank entries dropped.
        /// </summary>
        public static List<string> GetPartNumbersFromPaintLineStrings(List<string> paintLines)
        {
            return paintLines.Where(paintLine => !paintLine.IsEmpty()).Select(paintLine => paintLine.Trim()).ToList();
        }

        /// <summary>
        /// A value that was never set (null) reads as 0, as the paint-line parser's unset sub-units need.
        /// </summary>
        private static float ToFloat(string source, IFormatProvider culture)
        {
            float value;
            if (source == null)
            {
                return 0;
            }
            if (!float.TryParse(source, NumberStyles.Float, culture, out value))
            {
                throw NotConvertible(source, "float");
            }
            return value;
        }

        private static double ToDouble(string source, IFormatProvider culture)
        {
            double value;
            if (!double.TryParse(source, NumberStyles.Float, culture, out value))
            {
                throw NotConvertible(source, "double");
            }
            return value;
        }

        private static InvalidCastException NotConvertible(string source, string typeName)
        {
            return new InvalidCastException(string.Format("'{0}' can not be converted to {1}.", source, typeName));
        }
    }
}
