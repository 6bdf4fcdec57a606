#region Using

using System.Drawing;
using ColorLibWrapper.ColorSpace;

#endregion

namespace SoldaTix
{
    /// <summary>
    /// Represents a physical paint or graphic art match
    /// </summary>
    public class ColorItem : IColorItem
    {
        /// <summary>
        /// Color name as known to the database
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Color number as known to the database
        /// </summary>
        public string Number { get; private set; }

        /// <summary>
        /// System.Drawing.Color of the match
        /// </summary>
        public Color Color { get; set; }

        /// <summary>
        /// L*Ch* coordinate of the match
        /// </summary>
        public LCh LCh { get; set; }

        /// <summary>
        /// Name of the color collection the match belongs to
        /// </summary>
        public string ColorCollection { get; private set; }

        /// <summary>
        /// Part number of the color collection the match belongs to and is used in the association with imaging lexicons
        /// </summary>
        public string ColorCollectionPartNumber { get; private set; }

        /// <summary>
        /// Flag indicating if this colorItem should be used for recipe lookup.
        /// </summary>
        public bool UseForLookup { get; set; }

        /// <summary>
        /// Spectrophotometric data from the color reading
        /// </summary>
        public IReflectanceSet Reflectances { get; private set; }

        /// <summary>
        /// Flag indicating if this color is in the base or linked database (if its returned as possible match) 
        /// </summary>
        public EDatabaseType ColorCollectionDatabaseType { get; private set; }

        /// <summary>
        /// Set to an empty string, not null, by the constructors that take no bar code.
        /// </summary>
        public string BarCode { get; set; }

        /// <summary>
        /// Create an instance of ColorItem to represent a physical color without display color or L*C*h value
        /// </summary>
        /// <param name="name">Name of the color</param>
        /// <param name="number">Number of the color</param>
        /// <param name="colorCollectionName">the describes the collection where the color is known (ie. Paint Database, Graphics Art Database)</param>
        /// <param name="colorCollectionPartNumber">the part number of the color collection</param>
        /// <param name="colorCollectionDatabaseType">Flag indicating if the color is in the base database (not linked)</param>
        public ColorItem(string name, string number, string colorCollectionName, string colorCollectionPartNumber,
                         EDatabaseType colorCollectionDatabaseType)
        {
            // This constructor leaves Color, LCh and Reflectances at their defaults.
            Name = name;
            Number = number;
            ColorCollection = colorCollectionName;
            ColorCollectionPartNumber = colorCollectionPartNumber;
            ColorCollectionDatabaseType = colorCollectionDatabaseType;
            this.BarCode = "";
        }

        /// <summary>
        /// Create an instance of ColorItem to represent a physical color
        /// </summary>
        /// <param name="name">Name of the color</param>
        /// <param name="number">Number of the color</param>
        /// <param name="color">Real (display) color of the color. Can be null</param>
        /// <param name="lch">The L*C*h value of the color. Can be null</param>
        /// <param name="colorCollection">the describes the collection where the color is known (ie. Paint Database, Graphics Art Database)</param>
        /// <param name="colorCollectionPartNumber">the part number of the color collection</param>
        /// <param name="colorCollectionDatabaseType">Flag indicating if the color is in the base database (not linked)</param>
        public ColorItem(string name, string number, Color color, LCh lch, string colorCollection,
                         string colorCollectionPartNumber, EDatabaseType colorCollectionDatabaseType)
        {
            Name = name;
            Number = number;
            Color = color;
            LCh = lch;
            ColorCollection = colorCollection;
            ColorCollectionPartNumber = colorCollectionPartNumber;
            ColorCollectionDatabaseType = colorCollectionDatabaseType;
            this.BarCode = "";
        }

        /// <summary>
        /// Create an instance of ColorItem to represent a physical color
        /// </summary>
        /// <param name="name">Name of the color</param>
        /// <param name="number">Number of the color</param>
        /// <param name="color">Real (display) color of the color. Can be null</param>
        /// <param name="lch">The L*C*h value of the color. Can be null</param>
        /// <param name="colorCollection">the describes the collection where the color is known (ie. Paint Database, Graphics Art Database)</param>
        /// <param name="colorCollectionPartNumber">the part number of the color collection</param>
        /// <param name="colorCollectionDatabaseType">Flag indicating if the color is in the base database (not linked)</param>
        public ColorItem(string name, string number, Color color, LCh lch, string colorCollection,
                         string colorCollectionPartNumber, string barCode, EDatabaseType colorCollectionDatabaseType)
        {
            Name = name;
            Number = number;
            Color = color;
            LCh = lch;
            ColorCollection = colorCollection;
            ColorCollectionPartNumber = colorCollectionPartNumber;
            ColorCollectionDatabaseType = colorCollectionDatabaseType;
            this.BarCode = barCode;
        }

        /// <summary>
        /// Create an instance of ColorItem to represent a physical color
        /// </summary>
        /// <param name="name">Name of the color</param>
        /// <param name="number">Number of the color</param>
        /// <param name="color">Real (display) color of the color. Can be null</param>
        /// <param name="lch">The L*C*h value of the color. Can be null</param>
        /// <param name="colorCollection">the describes the collection where the color is known (ie. Paint Database, Graphics Art Database)</param>
        /// <param name="colorCollectionPartNumber">the part number of the color collection</param>
        /// <param name="colorCollectionDatabaseType">Flag indicating if the color is in the base database (not linked)</param>
        /// <param name="reflectanceSet">the reflectances of the color</param>
        public ColorItem(string name, string number, Color color, LCh lch, string colorCollection,
                         string colorCollectionPartNumber, string barCode, EDatabaseType colorCollectionDatabaseType,
                         IReflectanceSet reflectanceSet)
        {
            Name = name;
            Number = number;
            Color = color;
            LCh = lch;
            ColorCollection = colorCollection;
            ColorCollectionPartNumber = colorCollectionPartNumber;
            ColorCollectionDatabaseType = colorCollectionDatabaseType;
            this.BarCode = barCode;
            Reflectances = reflectanceSet;
        }

        /// <summary>
        /// The only constructor that sets UseForLookup; all others leave it false.
        /// </summary>
        public ColorItem(string name, string number, Color color, LCh lch, string colorCollection,
                         string colorCollectionPartNumber, string barCode, EDatabaseType colorCollectionDatabaseType,
                         IReflectanceSet reflectanceSet, bool useForLookup)
        {
            Name = name;
            Number = number;
            Color = color;
            LCh = lch;
            ColorCollection = colorCollection;
            ColorCollectionPartNumber = colorCollectionPartNumber;
            ColorCollectionDatabaseType = colorCollectionDatabaseType;
            this.BarCode = barCode;
            Reflectances = reflectanceSet;
            UseForLookup = useForLookup;
        }

        public override string ToString()
        {
            return string.Format("Name: {0}, Number: {1}", Name, Number);
        }

        #region Equality members

        public bool Equals(ColorItem other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Every stored field takes part, including Reflectances, which is compared with object
            // Equals, so two reflectance sets that are separate objects match only if their own
            // Equals says so.
            return Equals(other.Name, Name) 
                && Equals(other.Number, Number) 
                && other.Color.Equals(Color) 
                && Equals(other.LCh, LCh) 
                && Equals(other.ColorCollection, ColorCollection) 
                && Equals(other.ColorCollectionPartNumber, ColorCollectionPartNumber) 
                && Equals(other.ColorCollectionDatabaseType, ColorCollectionDatabaseType) 
                && Equals(other.Reflectances, Reflectances) 
                && Equals(other.BarCode, BarCode) 
                && Equals(other.UseForLookup, UseForLookup);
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
            // Exact type check, so subclasses never compare equal to a ColorItem.
            if (obj.GetType() != typeof (ColorItem))
            {
                return false;
            }
            return Equals((ColorItem) obj);
        }

        /// <summary>
        /// Must hash the same fields as Equals; add any new field to both.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var result = (Name != null ? Name.GetHashCode() : 0);
                result = (result*397) ^ (Number != null ? Number.GetHashCode() : 0);
                result = (result*397) ^ Color.GetHashCode();
                result = (result*397) ^ (LCh != null ? LCh.GetHashCode() : 0);
                result = (result*397) ^ (ColorCollection != null ? ColorCollection.GetHashCode() : 0);
                result = (result*397) ^ (ColorCollectionPartNumber != null ? ColorCollectionPartNumber.GetHashCode() : 0);
                result = (result*397) ^ ColorCollectionDatabaseType.GetHashCode();
                result = (result*397) ^ (Reflectances != null ? Reflectances.GetHashCode() : 0);
                result = (result*397) ^ (BarCode != null ? BarCode.GetHashCode() : 0);
                result = (result*397) ^ UseForLookup.GetHashCode();
                return result;
            }
        }

        #endregion
    }
}
