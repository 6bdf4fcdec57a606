/*
 * Holds one customer formula record for display. All values are fixed at construction except
 * Selected. The constructor turns the timestamp into text and decides swatch visibility from the
 * brush colour. Equality and hashing use only FormulaID, so items with the same ID but different
 * text compare equal.
 */
using System;
using System.Windows.Media;

namespace GalsaRio.CustomerFiles
{
    public class CustomerFormulaItem
    {
        #region Properties
        public String ColorName { get; private set; }
        
        public String ColorDescription { get; private set; }
        
        public String JobDescription { get; private set; }

        public String FormulaCode { get; private set; }
        
        public String Notes { get; private set; }
        
        public Guid FormulaID { get; private set; }

        public String ColorNumber { get; private set; }
        
        public String TimeStamp { get; private set; }
        
        public Brush FillColor { get; private set; }

        public bool IsColorSwatchVisible { get; private set; }
        #endregion

        #region Constructor
        public CustomerFormulaItem(String colorName, String colorDescription, String jobDescription, String formulaCode, String notes, Guid formulaID, String colorNumber, DateTime timeStamp, SolidColorBrush fillColor)
        {
            ColorName = colorName;
            ColorDescription = colorDescription;
            JobDescription = jobDescription;
            FormulaCode = formulaCode;
            Notes = notes;
            FormulaID = formulaID;
            ColorNumber = colorNumber;
            // The text uses the current culture's short date and short time patterns, joined by
            // one space; the DateTime itself is not kept.
            TimeStamp = timeStamp.ToShortDateString() + " " + timeStamp.ToShortTimeString();
            FillColor = fillColor;
            // fillColor must not be null. Any brush whose R, G and B are all 0 hides the swatch
            // whatever its alpha, e.g. ARGB 128,0,0,0.
            IsColorSwatchVisible = (!(fillColor.Color.R == 0 && fillColor.Color.G == 0 && fillColor.Color.B == 0));
        }
        #endregion

        #region For checkbox list
        /// <summary>
        /// Selected is the only settable property and plays no part in equality.
        /// </summary>
        public bool Selected { get; set; }
        #endregion

        #region Display Overrides
        public override string ToString()
        {
            // A null FormulaCode is formatted as an empty string.
            return string.Format("{0}", this.FormulaCode);
        }
        #endregion

        #region Equals and GetHashCode implementation
        public bool Equals(CustomerFormulaItem other)
        {
            // if other is null, return false
            if (other == null) return false;

            // if other's reference is equal to this reference, return true
            if (ReferenceEquals(this, other)) return true;

            return (other.FormulaID.Equals(this.FormulaID));
        }

        public override bool Equals(object obj)
        {
            // if other's reference is null, return false
            if (obj == null)
                return false;

            // if other's reference is equal to this reference, return true
            if (ReferenceEquals(this, obj))
                return true;

            // The exact-type check means an instance of a derived type never equals a
            // CustomerFormulaItem through this overload.
            if (obj.GetType() != typeof(CustomerFormulaItem))
                return false;

            return Equals((CustomerFormulaItem)obj);
        }

        public override int GetHashCode()
        {
            // Hashing FormulaID alone keeps this consistent with Equals.
            return FormulaID.GetHashCode();
        }
        #endregion
    }
}
