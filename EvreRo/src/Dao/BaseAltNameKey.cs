/*
 * Composite dictionary key made of a colorant file name, a can size and a base name. Two keys are
 * equal when all three parts are equal, and the hash combines the same three parts, so Dictionary
 * lookups agree with equality. Any part may be null: a null hashes as 0, and two nulls count as
 * equal.
 */
using SoldaTix.CanSizes;

namespace EvreRo.Dao
{
    public class BaseAltNameKey
    {
        private readonly string _colorantFile;
        private readonly ICanSize _canSize;
        private readonly string _baseName;

        public BaseAltNameKey(string colorantFile, ICanSize canSize, string baseName)
        {
            _colorantFile = colorantFile;
            _canSize = canSize;
            _baseName = baseName;
        }

        public bool Equals(BaseAltNameKey other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Static object.Equals treats two nulls as equal and otherwise uses the part's own
            // Equals, so the can size matches by whatever equality its type defines.
            return Equals(other._colorantFile, _colorantFile) && Equals(other._canSize, _canSize) && Equals(other._baseName, _baseName);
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
            // The exact type check means an instance of a subclass is never equal to a
            // BaseAltNameKey.
            if (obj.GetType() != typeof(BaseAltNameKey))
            {
                return false;
            }
            return Equals((BaseAltNameKey) obj);
        }

        public override string ToString()
        {
            return string.Format("ColorantFile: {0}, CanSize: {1}, BaseName: {2}", _colorantFile, _canSize, _baseName);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Each step multiplies the running hash by 397 and XORs in the next part's hash;
                // unchecked lets the multiply wrap on overflow instead of throwing.
                var result = (_colorantFile != null ? _colorantFile.GetHashCode() : 0);
                result = (result*397) ^ (_canSize != null ? _canSize.GetHashCode() : 0);
                result = (result*397) ^ (_baseName != null ? _baseName.GetHashCode() : 0);
                return result;
            }
        }
    }
}
