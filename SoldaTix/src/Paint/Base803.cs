/*
 * Extends a paint base with a calibration set, white and top-off colorant IDs, and overfill and
 * prefill percentages, built either directly or from one base element of an options XML document.
 * Equality and hashing cover the inherited fields plus all five of these, so two instances built
 * from identical XML compare equal.
 */
using System;
using System.Data.SqlClient;
using System.Xml.Linq;
using log4net;
using SoldaTix.Properties;
using SoldaTix.Utility;

namespace SoldaTix.Paint
{
    public class Base803 : Base
    {
        public int CalsetID { get; private set; }
        public int WhiteColorantID { get; private set; }
        public int TopoffColorantID { get; private set; }
        public float CanOverfillPct { get; private set; }
        public float PrefillPct { get; private set; }

        public Base803(string name, string displayName, int number, int calsetID, int whiteColorantID, int topoffColorantID, float canOverfillPct, float prefillPct)
            : base(name, displayName, number)
        {
            CalsetID = calsetID;
            WhiteColorantID = whiteColorantID;
            TopoffColorantID = topoffColorantID;
            CanOverfillPct = canOverfillPct;
            PrefillPct = prefillPct;
        }

        /// <summary>
        /// Takes the base name from the required value child and the display name from RetailName
        /// when present, falling back to the name; the numeric children are read through the
        /// ChildInt and ChildFloatEnglish helpers. BaseNumber is always 0 for bases read this way.
        /// Throws ArgumentNullException for a null element and ApplicationException when value is
        /// missing.
        /// </summary>
        public static Base803 FromXML(XElement xmlElement)
        {
            if (xmlElement == null)
            {
                throw new ArgumentNullException("xmlElement");
            }

            var val = xmlElement.Element("value");

            if (val == null)
            {
                throw new ApplicationException(string.Format("The Options.xml is malformed.  Could not parse the value element of a Base [{0}]", xmlElement));
            }

            var tempBaseName = val.Value;

            var tempRetailName = xmlElement.Element("RetailName");

            var tempBaseDisplayName = tempRetailName != null ? tempRetailName.Value : tempBaseName;

            var tempCalsetID = xmlElement.ChildInt("CalSetID");
            var tempWhiteColorantID = xmlElement.ChildInt("WhiteColorantID");
            var tempTopoffColorantID = xmlElement.ChildInt("TopoffColorantID");
            var tempCanOverfillPct = xmlElement.ChildFloatEnglish("OverfillPercent");
            var tempPrefillPct = xmlElement.ChildFloatEnglish("PrefillPercent");

            return new Base803(tempBaseName, tempBaseDisplayName, 0, tempCalsetID, tempWhiteColorantID, tempTopoffColorantID, tempCanOverfillPct, tempPrefillPct);
        }

        public bool Equals(Base803 other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // base.Equals binds to Equals(Base) here, comparing name, display name and number; the
            // percentages use float.Equals, under which two NaN values count as equal.
            return base.Equals(other)
                && other.CalsetID == CalsetID
                && other.WhiteColorantID == WhiteColorantID
                && other.TopoffColorantID == TopoffColorantID
                && other.CanOverfillPct.Equals(CanOverfillPct)
                && other.PrefillPct.Equals(PrefillPct);
        }

        /// <summary>
        /// Lists only the five added fields; name, display name and number are left out.
        /// </summary>
        public override string ToString()
        {
            return string.Format("CalsetID: {0}, WhiteColorantID: {1}, TopoffColorantID: {2}, CanOverfillPct: {3}, PrefillPct: {4}", CalsetID, WhiteColorantID, TopoffColorantID, CanOverfillPct, PrefillPct);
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
            // The as cast yields null for any object that is not a Base803 or a subclass of it,
            // and Equals(Base803) returns false for null.
            return Equals(obj as Base803);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Continues the base hash with the same multiplier over the five added fields,
                // matching the fields Equals compares.
                var hashCode = base.GetHashCode();
                hashCode = (hashCode * 397) ^ CalsetID;
                hashCode = (hashCode * 397) ^ WhiteColorantID;
                hashCode = (hashCode * 397) ^ TopoffColorantID;
                hashCode = (hashCode * 397) ^ CanOverfillPct.GetHashCode();
                hashCode = (hashCode * 397) ^ PrefillPct.GetHashCode();
                return hashCode;
            }
        }
    }
}
