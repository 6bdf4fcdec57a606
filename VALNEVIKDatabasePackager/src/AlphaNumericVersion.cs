using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace VALNEVIKDatabasePackager
{
    /// <summary>
    /// A database version such as "2.10", "3.0b" or "R5.1": dot-separated segments of digits and
    /// letters. Segments are compared in order; inside a segment, runs of digits compare as numbers
    /// and runs of letters alphabetically without case, a number sorting before letters. A version
    /// that is a prefix of another is the lower one ("2.1" &lt; "2.1.1").
    /// </summary>
    public class AlphaNumericVersion : IComparable<AlphaNumericVersion>
    {
        private static readonly Regex Token = new Regex(@"\d+|[A-Za-z]+");
        private static readonly Regex Valid = new Regex(@"^[A-Za-z0-9]+(\.[A-Za-z0-9]+)*$");

        private readonly List<string[]> _segments;

        private AlphaNumericVersion(List<string[]> segments)
        {
            _segments = segments;
        }

        /// <summary>
        /// Parses a version; throws FormatException when it is empty or holds other characters.
        /// </summary>
        public static AlphaNumericVersion Parse(string version)
        {
            var trimmed = version?.Trim() ?? string.Empty;
            if (!Valid.IsMatch(trimmed))
            {
                throw new FormatException($"'{version}' is not a version.");
            }
            return new AlphaNumericVersion(trimmed.Split('.')
                .Select(segment => Token.Matches(segment).Cast<Match>().Select(match => match.Value).ToArray())
                .ToList());
        }

        public int CompareTo(AlphaNumericVersion other)
        {
            var left = _segments.SelectMany(segment => segment.Concat(new string[] { null }));
            var right = other._segments.SelectMany(segment => segment.Concat(new string[] { null }));
            using (var l = left.GetEnumerator())
            using (var r = right.GetEnumerator())
            {
                while (true)
                {
                    var hasLeft = l.MoveNext();
                    var hasRight = r.MoveNext();
                    if (!hasLeft || !hasRight)
                    {
                        return hasLeft.CompareTo(hasRight);
                    }
                    var result = CompareTokens(l.Current, r.Current);
                    if (result != 0)
                    {
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// null marks the end of a segment and sorts before any token, so "1.2" &lt; "1.2a".
        /// </summary>
        private static int CompareTokens(string left, string right)
        {
            if (left == null || right == null)
            {
                return (left != null).CompareTo(right != null);
            }
            var leftIsNumber = char.IsDigit(left[0]);
            var rightIsNumber = char.IsDigit(right[0]);
            if (leftIsNumber != rightIsNumber)
            {
                return leftIsNumber ? -1 : 1;
            }
            if (!leftIsNumber)
            {
                return string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
            }
            var leftDigits = left.TrimStart('0');
            var rightDigits = right.TrimStart('0');
            return leftDigits.Length != rightDigits.Length
                ? leftDigits.Length.CompareTo(rightDigits.Length)
                : string.CompareOrdinal(leftDigits, rightDigits);
        }

        public static bool operator <=(AlphaNumericVersion left, AlphaNumericVersion right)
        {
            return left.CompareTo(right) <= 0;
        }

        public static bool operator >=(AlphaNumericVersion left, AlphaNumericVersion right)
        {
            return left.CompareTo(right) >= 0;
        }
    }
}
