/*
 * Holds one delimiter level's title, unit, prefix and suffix, set only through the constructor,
 * and compares by value. Two instances are equal when all four values are equal, and equal
 * instances produce the same hash.
 */
using System;
using SoldaTix;

namespace EvreRo.Formulation
{
    public class DelimiterUnit 
    {
        public string Title { get; private set; }
        public float Unit { get; private set; }
        public string Prefix { get; private set; }
        public string Suffix { get; private set; }

        public DelimiterUnit(string title, float unit, string prefix, string suffix) 
        {
            Title = title;
            Unit = unit;
            Prefix = prefix;
            Suffix = suffix;
        }
        public bool Equals(DelimiterUnit other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            // Strings are compared with the static Equals, so two null titles count as equal. Unit
            // uses float.Equals.
            return Equals(other.Title, Title) && other.Unit.Equals(Unit) && Equals(other.Prefix, Prefix) && Equals(other.Suffix, Suffix);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type check: an instance of a derived type never equals a DelimiterUnit through
            // this overload.
            if (obj.GetType() != typeof (DelimiterUnit)) return false;
            return Equals((DelimiterUnit) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiply-by-397 and XOR steps wrap on overflow instead of
            // throwing. Null strings contribute 0.
            unchecked
            {
                int result = (Title != null ? Title.GetHashCode() : 0);
                result = (result*397) ^ Unit.GetHashCode();
                result = (result*397) ^ (Prefix != null ? Prefix.GetHashCode() : 0);
                result = (result*397) ^ (Suffix != null ? Suffix.GetHashCode() : 0);
                return result;
            }
        }

        public override string ToString()
        {
            return $"Title: {Title}, Unit: {Unit}, Prefix: {Prefix}, Suffix: {Suffix}";
        }
    }

}
