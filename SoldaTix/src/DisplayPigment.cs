/*
 * A colorant as shown to the user and used in formulation: its name, color, hex text, cost,
 * volume, and the database and colorant set it came from. Equality needs the same pigment name
 * plus the same colorant set name when both sides have one, or the same database part otherwise;
 * DatabaseVersion plays no part. Clone copies every property into a new instance through the
 * constructor, so an empty ARGB comes back as "White".
 */
using System;
using System.Drawing;

namespace SoldaTix
{
    [Serializable]
    public class DisplayPigment : IPigment, ICloneable
    {
        public DisplayPigment(string pigmentName, Color rgb, string aRGB, bool isVisible)
        {
            PigmentName = pigmentName;
            RGB = rgb;
            // A missing hex string falls back to the named color White, so ARGB is never null or
            // empty after this constructor.
            ARGB = string.IsNullOrEmpty(aRGB) ? "White" : aRGB;
            IsColorSquareVisible = isVisible;
		}


		public DisplayPigment()
		{
		}

        public string PigmentName { get; set; }

        public Color RGB { get; set; }

        public string ARGB { get; set; }

        public bool IsColorSquareVisible { get; set; }

		public string DatabasePart { get; set; }
		public string DatabaseVersion { get; set; }

	    public string ColorantSetName { get; set; }

		public double PigmentCost { get; set; }

		public double PigmentVolume { get; set; }

		public bool IsAvailableForFormulation { get; set; }

        /// <summary>
        /// Copies this pigment.
        /// </summary>
        /// <returns></returns>
		public object Clone()
		{
            return new DisplayPigment(PigmentName, RGB, ARGB, IsColorSquareVisible)
            {
                DatabasePart = DatabasePart,
                DatabaseVersion = DatabaseVersion,
                ColorantSetName = ColorantSetName,
                PigmentCost = PigmentCost,
                PigmentVolume = PigmentVolume,
                IsAvailableForFormulation = IsAvailableForFormulation,
                IsColorSquareVisible = IsColorSquareVisible
            };
        }

	    public bool Equals(DisplayPigment other)
	    {
		    if (other == null)
		    {
			    return false;
		    }
		    if (ReferenceEquals(this, other))
		    {
			    return true;
		    }
			// The other pigment's values go in as the arguments. A pigment with a null name or
			// null database part therefore equals nothing except itself, through the reference
			// check above.
			return Equals(other.PigmentName, other.ColorantSetName, other.DatabasePart, other.DatabaseVersion);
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
		    if (obj.GetType() != typeof(DisplayPigment))
		    {
			    return false;
		    }
		    return Equals((DisplayPigment) obj);
	    }

	    /// <summary>
	    /// Only PigmentName is hashed, since equality may ignore DatabasePart, DatabaseVersion and
	    /// ColorantSetName.
	    /// </summary>
	    public override int GetHashCode()
	    {
		    int hashCode = (PigmentName != null ? PigmentName.GetHashCode() : 0);
		    return hashCode;
	    }

	    /// <summary>
		/// Overloaded for reporting purposed only. Not to be used to print to serialize a colorant.
		/// </summary>
		/// <returns>String representation of pigment.</returns>
		public override string ToString()
		{
            return $"PigmentName: {PigmentName}, RGB: {RGB}";
        }


        /// <summary>
        /// Names, set names and parts are compared case-sensitively. For example, two "Red"
        /// pigments both in set "S1" but with parts "P1" and "P2" are equal through the set branch.
        /// If either set name is empty, the parts decide and the result is false.
        /// </summary>
        public bool Equals(string pigmentId, string colorantSetName, string databasePartNumber, string databaseVersionNumber)
        {
            if (pigmentId == null || databasePartNumber == null)
            {
                return false;
            }
            if (PigmentName == null || DatabasePart == null)
            {
                return false;
            }
            if (!string.IsNullOrEmpty(colorantSetName) && !string.IsNullOrEmpty(ColorantSetName))
            {
                return PigmentName.Equals(pigmentId) && ColorantSetName.Equals(colorantSetName);
            }
            return PigmentName.Equals(pigmentId) && DatabasePart.Equals(databasePartNumber);
        }
	}
}
