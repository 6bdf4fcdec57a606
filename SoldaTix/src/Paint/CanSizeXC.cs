/*
 * Pairs a colorant file name with a can size volume and gives the pair value equality, so two
 * instances with the same file and volume compare equal and hash alike.
 */
using System.Data.SqlClient;
using log4net;
using SoldaTix.Properties;
using SoldaTix.Utility;

namespace SoldaTix.Paint
{
    internal class CanSizeXC
    {
        internal string ColorantFile { get; private set; }
        internal double CanSizeVolume { get; private set; }

        internal CanSizeXC(string xcColorantFile, double canSizeVolume)
        {
            CanSizeVolume = canSizeVolume;
            ColorantFile = xcColorantFile;
        }

        public bool Equals(CanSizeXC other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The static object.Equals call boxes the volumes and compares them with
            // double.Equals, so two NaN volumes count as equal.
            return Equals(other.ColorantFile, ColorantFile) && Equals(other.CanSizeVolume, CanSizeVolume);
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
            // Requires the exact runtime type rather than a cast, so only CanSizeXC instances
            // themselves can match.
            if (obj.GetType() != typeof(CanSizeXC))
            {
                return false;
            }
            return Equals((CanSizeXC)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same two fields Equals compares, with a null file contributing 0.
                int result = (ColorantFile != null ? ColorantFile.GetHashCode() : 0);
                result = (result * 397) ^ CanSizeVolume.GetHashCode();
                return result;
            }
        }

        public override string ToString()
        {
            return string.Format("ColorantFile: {0}, CanSizeVolume: {1}", ColorantFile, CanSizeVolume);
        }
    }
}
