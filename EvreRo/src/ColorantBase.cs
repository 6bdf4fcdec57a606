/*
 * Holds a colorant file and a base name as a pair compared by value. Two instances are equal when
 * both strings match, and equal instances produce the same hash.
 */
namespace EvreRo
{
    internal class ColorantBase
    {
        internal string ColorantFile { get; private set; }

        internal string BaseName { get; private set; }

        internal ColorantBase(string colorantFile, string baseName)
        {
            ColorantFile = colorantFile;
            BaseName = baseName;
        }

        public bool Equals(ColorantBase other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            // This two-argument Equals is the static object.Equals, so a null on both sides counts
            // as a match.
            return Equals(other.ColorantFile, ColorantFile) && Equals(other.BaseName, BaseName);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type check: an instance of a derived type never equals a ColorantBase.
            if (obj.GetType() != typeof(ColorantBase)) return false;
            return Equals((ColorantBase)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((ColorantFile != null ? ColorantFile.GetHashCode() : 0) * 397) ^ (BaseName != null ? BaseName.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return string.Format("ColorantFile: {0}, BaseName: {1}", ColorantFile, BaseName);
        }
    }
}
