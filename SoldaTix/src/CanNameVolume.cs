/*
 * Pairs a name with a volume. Equality needs both the name and the volume to match, while
 * CompareTo orders by volume alone. So two entries with different names but the same volume sort
 * as equal yet are not Equal.
 */
using System;
using SoldaTix.Utility;

namespace SoldaTix
{
	public class CanNameVolume : IComparable<CanNameVolume>, ICanNameVolume
	{
        public string Name { get; set; }

        public double Volume { get; set; }

        #region Constructors

        public CanNameVolume()
		{
		}

        public CanNameVolume(string name, double volume)
		{
            Name = name;
            Volume = volume;
		}

	    #endregion

		public bool Equals(CanNameVolume other)
		{
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}
			// The static object.Equals treats two null names as equal. It compares the volumes as
			// boxed doubles, which also counts two NaN volumes as equal.
			return Equals(other.Name, Name) && Equals(other.Volume, Volume);
		}

		/// <summary>
		/// Sorts by ascending volume and ignores names. For example, 1.0 against 4.0 returns -1,
		/// and two 4.0 entries return 0.
		/// </summary>
		public int CompareTo(CanNameVolume other)
		{
			if (Volume > other.Volume)
			{
				return 1;
			}
			if (Volume < other.Volume)
			{
				return -1;
			}
			return 0;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (ReferenceEquals(this, obj))
			{
				return true;
			}
			// The exact type check means an instance of a derived class is never equal to a
			// CanNameVolume, even when its values match.
			if (obj.GetType() != typeof (CanNameVolume))
			{
				return false;
			}
			return Equals((CanNameVolume) obj);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// A null name hashes as 0. The unchecked block lets the multiply by 397 wrap on
				// overflow instead of throwing.
				return ((Name != null ? Name.GetHashCode() : 0)*397) ^ Volume.GetHashCode();
			}
		}
	}
}
