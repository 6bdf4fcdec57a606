/*
 * Describes a named colorant with a display color, its color text and whether a swatch is shown.
 * Equality and hashing use only the name, so same-named pigments with different colors count as
 * one in sets and dictionaries.
 */
using System.Drawing;

namespace SoldaTix
{
    public class Pigment : IPigment
    {
        public Pigment(string pigmentName, Color rgb, string argb, bool isColorSwatchVisible)
        {
            PigmentName = pigmentName;
            RGB = rgb;
            ARGB = argb;
            IsColorSquareVisible = isColorSwatchVisible;
        }

        protected Pigment()
        {
        }


        public bool Equals(Pigment other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;
            // The static object.Equals handles a null name on either side, so two pigments with
            // null names compare equal.
            return Equals(other.PigmentName, PigmentName);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // The exact type check means a derived instance never equals a plain Pigment, even
            // with the same name.
            if (obj.GetType() != typeof(Pigment))
                return false;
            return Equals((Pigment)obj);
        }

        public override int GetHashCode()
        {
            return PigmentName == null ? 0 : PigmentName.GetHashCode();
        }

        public override string ToString()
        {

            return string.Format("PigmentName: {0}, RGB: {1}, ARGB: {2}", PigmentName, RGB, ARGB);
        }

        public string PigmentName { get; set; }
        public Color RGB { get; set; }
        public string ARGB { get; set; }
        public bool IsColorSquareVisible { get; set; }
    }
}
