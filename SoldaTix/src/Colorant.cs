#region Using

using System.Drawing;

#endregion

namespace SoldaTix
{
    /// <summary>
    /// Represents a color formula colorant
    /// </summary>
    public class Colorant : IColorant
    {
        /// <summary>
        /// ID of the colorant
        /// </summary>
        public string ID { get; private set; }

        /// <summary>
        /// ARGB value formatted as a string
        /// </summary>
        public string ARGB { get; set; }

        /// <summary>
        /// Real color of the colorant
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// Create a new instance of the Colorant class
        /// </summary>
        /// <param name="id">colorant ID</param>
        /// <param name="color">colorant color represented as a System.Drawing.Color</param>
        /// <param name="argb">colorant color in string ARGB format</param>
        public Colorant(string id, Color color, string argb)
        {
            ID = id;
            ARGB = argb;
            Color = color;
        }

        /// <summary>
        /// Create a new instance of the Colorant class. The Color is left at its default value.
        /// </summary>
        /// <param name="id">colorant ID</param>
        /// <param name="argb">colorant color in string ARGB format</param>
        /// <remarks>This constructor is useful if you wish to set the Color property later</remarks>
        public Colorant(string id, string argb)
        {
            // Color keeps default(Color), which takes part in Equals and GetHashCode until it is
            // set.
            ID = id;
            ARGB = argb;
        }

        public override string ToString()
        {
            return string.Format("ID: {0}, ARGB: {1}", ID, ARGB);
        }

        #region Equality members

        /// <summary>
        /// Equality covers ID, ARGB and Color together, so two colorants with the same ID but a
        /// different colour are not equal.
        /// </summary>
        public bool Equals(Colorant other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return Equals(other.ID, ID) && Equals(other.ARGB, ARGB) && other.Color.Equals(Color);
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
            // Exact type check, so a derived type never compares equal to a Colorant even when
            // every field matches.
            if (obj.GetType() != typeof (Colorant))
            {
                return false;
            }
            return Equals((Colorant) obj);
        }

        /// <summary>
        /// Combines the same three fields as Equals, so equal colorants hash alike; a null ID or
        /// ARGB contributes zero.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var result = (ID != null ? ID.GetHashCode() : 0);
                result = (result*397) ^ (ARGB != null ? ARGB.GetHashCode() : 0);
                result = (result*397) ^ Color.GetHashCode();
                return result;
            }
        }

        #endregion
    }
}
