/*
 * Holds one paint formula: product line, up to three options, pigment quantities, cost values,
 * flag bits, message ID, can size, base name and delimiters. Instances are built by one of three
 * constructors. Only the options and can size are writable from outside. LastProductLine picks the
 * most specific product line level. Equality compares pigment lists by content through
 * PigmentQuantityComparer, while the other members use their own Equals.
 */
using System.Collections.Generic;
using System.Text;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Utility;

namespace RaimaNet.Dao
{
    public class Formula
    {
        private string _productLine;

        /// <summary>
        /// Takes the three options as separate arguments; any of them may be null.
        /// </summary>
        public Formula(string productLine, float[] cost, short misFlags,
            IList<IPigmentQuantity> pigmentQuantities, ICanSize cansize, string baseName, IDelimiters delimiters,
            short messageID, string option1, string option2, string option3)
        {
            ProductLine = productLine;
            Option1 = option1;
            Option2 = option2;
            Option3 = option3;
            PigmentQuantities = pigmentQuantities;
            Cost = cost;
            MisFlags = misFlags;
            CanSize = cansize;
            BaseName = baseName;
            Delimiters = delimiters;
            MessageID = messageID;
        }

        /// <summary>
        /// Maps the first three entries of options to Option1, Option2 and Option3, and leaves
        /// missing ones null. Entries beyond the third are ignored, and a null list throws.
        /// </summary>
        public Formula(string productLine, float[] cost, short misFlags,
            IList<IPigmentQuantity> pigmentQuantities, ICanSize cansize, string baseName, IDelimiters delimiters,
            short messageID, IList<string> options)
        {
            ProductLine = productLine;
            Option1 = options.Count > 0 ? options[0] : null;
            Option2 = options.Count > 1 ? options[1] : null;
            Option3 = options.Count > 2 ? options[2] : null;
            PigmentQuantities = pigmentQuantities;
            Cost = cost;
            MisFlags = misFlags;
            CanSize = cansize;
            BaseName = baseName;
            Delimiters = delimiters;
            MessageID = messageID;
        }

        /// <summary>
        /// Leaves every member null or zero. GetPigmentList, and so ToString, needs a non-null
        /// PigmentQuantities.
        /// </summary>
        public Formula()
        {}

        public string ProductLine
        {
            get { return _productLine; }
            private set { _productLine = value; }
        }

        public IList<IPigmentQuantity> PigmentQuantities { get; private set; }
        
        public string Option1 { get; set; }
        
        public string Option2 { get; set; }
        
        public string Option3 { get; set; }

        public float[] Cost { get; private set; }

        public short MisFlags { get; private set; }

        public short MessageID { get; private set; }

        public ICanSize CanSize { get; set; }

        public string BaseName { get; private set; }

        public IDelimiters Delimiters { get; private set; }

        /// <summary>
        /// Returns the deepest set level: Option3, else Option2, else Option1, else ProductLine.
        /// StringUtils.IsEmpty decides what counts as unset. For example, with Option1 "A" and
        /// Options 2 and 3 unset, the result is "A".
        /// </summary>
        public string LastProductLine
        {
            get
            {
                if (!StringUtils.IsEmpty(Option3))
                    return Option3;
                return !StringUtils.IsEmpty(Option2) ? Option2 : (!StringUtils.IsEmpty(Option1) ? Option1 : ProductLine);

            }
        }

        /// <summary>
        /// Overloads Equals for Formula only. A null argument gives false and the same reference
        /// gives true, both before the member-by-member comparison.
        /// </summary>
        public bool Equals(Formula other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other._productLine, _productLine)
                            && ArePigmentQuantitiesSame(other)
                            && Equals(other.Option1, Option1)
                            && Equals(other.Option2, Option2)
                            && Equals(other.Option3, Option3)
                            && Equals(other.Cost, Cost)
                            && other.MisFlags == MisFlags
                            && other.MessageID == MessageID
                            && Equals(other.CanSize, CanSize)
                            && Equals(other.BaseName, BaseName)
                            && Equals(other.Delimiters, Delimiters);
        }

        /// <summary>
        /// Pigment lists are compared by content through PigmentQuantityComparer, not by list
        /// reference. A new comparer is created on each call.
        /// </summary>
        private bool ArePigmentQuantitiesSame(Formula other)
        {
            var _pigmentQuantityComparer = new PigmentQuantityComparer();
            return _pigmentQuantityComparer.ArePigmentQuantityListEqual(PigmentQuantities, other.PigmentQuantities);
        }

        public override int GetHashCode()
        {
            // unchecked lets the repeated multiply by 397 wrap on overflow instead of throwing.
            // Each null member contributes 0 to the result.
            unchecked
            {
                int result = _productLine != null ? _productLine.GetHashCode() : 0;
                result = ( result * 397 ) ^ ( PigmentQuantities != null ? PigmentQuantities.GetHashCode() : 0 );
                result = ( result * 397 ) ^ ( Option1 != null ? Option1.GetHashCode() : 0 );
                result = ( result * 397 ) ^ ( Option2 != null ? Option2.GetHashCode() : 0 );
                result = ( result * 397 ) ^ ( Option3 != null ? Option3.GetHashCode() : 0 );
                result = ( result * 397 ) ^ ( Cost != null ? Cost.GetHashCode() : 0 );
                result = ( result * 397 ) ^ MisFlags.GetHashCode();
                result = ( result * 397 ) ^ MessageID.GetHashCode();
                result = ( result * 397 ) ^ ( CanSize != null ? CanSize.GetHashCode() : 0 );
                result = ( result * 397 ) ^ ( BaseName != null ? BaseName.GetHashCode() : 0 );
                result = ( result * 397 ) ^ ( Delimiters != null ? Delimiters.GetHashCode() : 0 );
                return result;
            }
        }
        
        public override string ToString()
        {
            return string.Format("ProductLine: {0}, Pigments: {1}, Cost: {2}, MisFlags: {3}, MessageID: {4}", ProductLine, GetPigmentList(), Cost, MisFlags, MessageID);
        }

        private string GetPigmentList()
        {
            // Each pigment's FormulaString is prefixed by one space. The result therefore starts
            // with a space when there is at least one pigment, and is empty when there are none.
            var sb = new StringBuilder();
            foreach (var p in PigmentQuantities)
            {
                sb.Append(" " + p.FormulaString);
            }
            return sb.ToString();
        }
    }
}
