/*
 * Represents one can size (name, short name, volume and index number, plus a settable BaseBarCode)
 * and offers static helpers to compare sizes and reduce a collection to one entry per name. Equals
 * and GetHashCode use only the four constructor fields, so BaseBarCode plays no part in equality
 * and is not carried over by Clone. IsSameVolume allows a tolerance of 0.01, but Equals compares
 * Volume exactly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldaTix.CanSizes
{
    public class CanSize : ICanSize, ICloneable
    {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public float Volume { get; set; }
        public int Number { get; set; }
        public CanSize(string name, string shortName, float volume, int number)
        {
            Name = name;
            ShortName = shortName;
            Volume = volume;
            Number = number;
        }
        public String BaseBarCode { get; set; }

        /// <summary>
        /// True only when the difference is strictly below 0.01. For example, 16.907 and 16.9
        /// differ by 0.007 and match, while 16 and 16.02 differ by 0.02 and do not.
        /// </summary>
        public static bool IsSameVolume(float volumeA, float volumeB)
        {
            const float resolution = 0.01f;
            var diff = Math.Abs(volumeA - volumeB);
            return (diff < resolution);
        }

        /// <summary>
        /// The name is compared exactly and case-sensitively, and the volume with the 0.01
        /// tolerance. A null canA or canA.Name throws.
        /// </summary>
        public static bool IsCanSizeSameNameAndVolume(ICanSize canA, ICanSize canB)
        {
            return canA.Name.Equals(canB.Name) && CanSize.IsSameVolume(canA.Volume, canB.Volume);
        }

        #region Constructors

        public CanSize()
        {

        }

        #endregion

        #region Equals methods

        /// <summary>
        /// Compares all four constructor fields, with Volume compared exactly rather than with the
        /// IsSameVolume tolerance.
        /// </summary>
        public bool Equals(CanSize other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other.Name, Name) && Equals(other.ShortName, ShortName) && other.Volume.Equals(Volume) && other.Number == Number;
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

            // Exact type check, so an instance of a CanSize subclass never equals a plain CanSize,
            // even with identical fields.
            if (obj.GetType() != typeof(CanSize))
            {
                return false;
            }

            return Equals((CanSize)obj);
        }

        /// <summary>
        /// Mixes the same four fields that Equals compares: multiply by 397, then XOR the next
        /// field. A null string adds 0, and unchecked lets overflow wrap instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = (Name != null ? Name.GetHashCode() : 0);
                result = (result * 397) ^ (ShortName != null ? ShortName.GetHashCode() : 0);
                result = (result * 397) ^ Volume.GetHashCode();
                result = (result * 397) ^ Number;
                return result;
            }
        }

        #endregion

        public override string ToString()
        {
            return
                string.Format(
                    "Name: {0}, ShortName: {1}, Volume: {2}, Number: {3}",
                    Name, ShortName, Volume, Number
                );
        }

        public object Clone()
        {
            // BaseBarCode is not passed on, so the clone's BaseBarCode is null.
            return new CanSize(Name, ShortName, Volume, Number);
        }

        public static IEnumerable<ICanSize> GetAllDistinctOrderedCanSizes(IEnumerable<ICanSize> allCanSizes)
        {
            // GroupBy keeps source order, so the first can seen for each Name wins, and the
            // survivors are sorted by Volume ascending. For example, Pint 16, Quart 32, Pint
            // 16.907 gives Pint 16, Quart 32.
            return allCanSizes.GroupBy(x => x.Name).Select(x => x.First()).OrderBy(x => x.Volume).ToList();
        }
    }
}
