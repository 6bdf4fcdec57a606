/*
 * Immutable record of one product link: the part number in the linked database, plus the product
 * name on the source side and on the linked side. Equality compares all three strings by value,
 * and GetHashCode mixes the same three. Results built from equal strings therefore compare equal
 * and hash alike, so they can be deduplicated in sets or used as dictionary keys.
 */
using System;

namespace SoldaTix.ProductLinks
{
    public class LinkProductResult : ILinkProductResult
    {
        public String LinkedDatabasePartNumber { get; private set; }
        public String SourceProductName { get; private set; }
        public String LinkedProductName { get; private set; }

        public LinkProductResult(string linkedDatabasePartNumber, string sourceProductName, string linkedProductName)
        {
            LinkedDatabasePartNumber = linkedDatabasePartNumber;
            SourceProductName = sourceProductName;
            LinkedProductName = linkedProductName;
        }

        public override string ToString()
        {
            return string.Format("LinkedDatabasePartNumber: {0}, SourceProductName: {1}, LinkedProductName: {2}", LinkedDatabasePartNumber, SourceProductName, LinkedProductName);
        }

        #region Equals methods

        public bool Equals(LinkProductResult other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // object.Equals is used on each pair, so two nulls count as equal and non-null strings
            // are compared ordinally and case-sensitively.
            return Equals(other.LinkedDatabasePartNumber, LinkedDatabasePartNumber) && Equals(other.SourceProductName, SourceProductName) && Equals(other.LinkedProductName, LinkedProductName);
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

            // Exact type check, so a subclass instance never equals a LinkProductResult.
            if (obj.GetType() != typeof(LinkProductResult))
            {
                return false;
            }

            return Equals((LinkProductResult)obj);
        }

        /// <summary>
        /// A null string contributes 0. Each step multiplies by 397 and XORs in the next hash, and
        /// unchecked lets overflow wrap.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int result = (LinkedDatabasePartNumber != null ? LinkedDatabasePartNumber.GetHashCode() : 0);
                result = (result*397) ^ (SourceProductName != null ? SourceProductName.GetHashCode() : 0);
                result = (result*397) ^ (LinkedProductName != null ? LinkedProductName.GetHashCode() : 0);
                return result;
            }
        }

        #endregion
    }
}
