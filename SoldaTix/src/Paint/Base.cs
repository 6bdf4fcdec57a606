/*
 * Represents a paint base by name, display name and number, with value equality over those three
 * fields and a helper that keeps one base per display name in display-name order. The == and !=
 * operators go through object.Equals, which calls the runtime type's Equals override, so
 * subclasses that override it are compared by their own rules.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using log4net;
using SoldaTix.Properties;
using SoldaTix.Utility;

namespace SoldaTix.Paint
{
    public class Base : IBase
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public int BaseNumber { get; set; }

        public Base(string name, string displayName, int number)
        {
            Name = name;
            DisplayName = displayName;
            BaseNumber = number;
        }

        /// <summary>
        /// Keeps the first base seen for each DisplayName, in input order, then sorts by
        /// DisplayName; for display names B, A, B the result is the first B and the A, ordered A
        /// then B. ToList runs the query once, so callers get a fixed list.
        /// </summary>
        public static IEnumerable<IBase> GetAllDistinctOrderedBases(IEnumerable<IBase> bases)
        {
            var output = bases
                .GroupBy(x => x.DisplayName)
                .Select(x => x.First())
                .OrderBy(x => x.DisplayName);

            return output.ToList();
        }

        public Base() { }

        public Base(IBase baseSelection)
        {
            Name = baseSelection.Name;
            BaseNumber = baseSelection.BaseNumber;
            DisplayName = baseSelection.DisplayName;
        }

        public bool Equals(Base other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other.Name, Name) 
                && Equals(other.DisplayName, DisplayName) 
                && other.BaseNumber == BaseNumber;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact runtime type Base, so an instance of a subclass never equals a
            // plain Base here, even with matching fields.
            if (obj.GetType() != typeof(Base))
            {
                return false;
            }
            return Equals((Base)obj);
        }

        public override int GetHashCode()
        {
            // Combines the three fields with the multiplier 397 and lets overflow wrap; with null
            // names and BaseNumber 5 the result is 5.
            unchecked
            {
                var hashCode = (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DisplayName != null ? DisplayName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ BaseNumber;
                return hashCode;
            }
        }

        public static bool operator ==(Base left, Base right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(Base left, Base right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return string.Format("Name: {0}, DisplayName: {1}, BaseNumber: {2}", Name, DisplayName, BaseNumber);
        }
    }

    public class BaseNameComparer : IEqualityComparer<IBase>
    {
        /// <summary>
        /// Matches on Name alone; DisplayName and BaseNumber are ignored, and neither argument may
        /// be null.
        /// </summary>
        public bool Equals(IBase x, IBase y)
        {
            return x.Name == y.Name;
        }

        public int GetHashCode(IBase obj)
        {
            return base.GetHashCode();
        }
    }
}
