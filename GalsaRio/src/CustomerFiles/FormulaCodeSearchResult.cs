/*
 * Holds one formula search hit (customer, formula ID, code and timestamp), set once in the
 * constructor. Equality and hashing use the code, formula ID and customer ID but not the
 * timestamp, so hits differing only in time count as equal and collapse as set members or
 * dictionary keys.
 */
using System;

namespace GalsaRio.CustomerFiles
{
    public class FormulaCodeSearchResult
    {
        public string FormulaCode { get; private set; }
        public Guid FormulaID { get; private set; }
        public Guid CustomerID { get; private set; }
        public DateTime FormulaDateTime { get; private set; }


        public FormulaCodeSearchResult(Guid customerID, Guid formulaID, string formulaCode, DateTime dateTime)
        {
            CustomerID = customerID;
            FormulaCode = formulaCode;
            FormulaID = formulaID;
            FormulaDateTime = dateTime;
        }


        public bool Equals(FormulaCodeSearchResult other)
        {
            if (other == null)
                return false;
            if (ReferenceEquals(this, other))
                return true;

            return Equals(other.FormulaCode, FormulaCode) && other.FormulaID.Equals(FormulaID) &&
                   other.CustomerID.Equals(CustomerID);
        }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // An exact type match is required, so a subclass instance never equals this type.
            if (obj.GetType() != typeof (FormulaCodeSearchResult))
                return false;
            return Equals((FormulaCodeSearchResult) obj);
        }


        public override int GetHashCode()
        {
            unchecked
            {
                // A null code hashes to 0, matching Equals, where two null codes compare equal.
                var result = FormulaCode != null ? FormulaCode.GetHashCode() : 0;
                // Multiplying by 397 before each XOR mixes the fields, and overflow wraps instead
                // of throwing.
                result = (result*397) ^ FormulaID.GetHashCode();
                result = (result*397) ^ CustomerID.GetHashCode();
                return result;
            }
        }


        public override string ToString()
        {
            // Formatting turns a null code into an empty string.
            return string.Format("{0}", FormulaCode);
        }
    }
}
