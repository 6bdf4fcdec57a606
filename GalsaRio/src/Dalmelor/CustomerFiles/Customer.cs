/*
 * Customer record holding last name, first name, phone number and a Guid, all set only in the
 * constructor. Equality compares all four values, and the hash combines the same four, so equal
 * customers hash alike. ToString builds a comma-separated display line.
 */
using System;
using System.Text;

namespace Dalmelor.CustomerFiles
{
    public class Customer : ICustomer
    {
        public string LastName { get; private set; }
        public string FirstName { get; private set; }
        public string PhoneNumber { get; private set; }
        public Guid Guid { get; private set; }

        public Customer(string lastName, string firstName, string phoneNumber, Guid guid)
        {
            Guid = guid;
            LastName = lastName;
            FirstName = firstName;
            PhoneNumber = phoneNumber;
        }

        public bool Equals(Customer other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The Guid is compared first. The strings go through static object.Equals, so two
            // nulls count as equal and a match is ordinal and case-sensitive.
            return other.Guid.Equals(Guid) && Equals(other.LastName, LastName) && Equals(other.FirstName, FirstName) && Equals(other.PhoneNumber, PhoneNumber);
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
            // Requires the exact Customer type, so an instance of a derived class never equals a
            // Customer.
            if (obj.GetType() != typeof (Customer))
            {
                return false;
            }
            return Equals((Customer) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply by 397 wrap on overflow instead of throwing. A null
                // field adds 0, matching Equals, which treats two nulls as equal.
                int result = Guid.GetHashCode();
                result = (result*397) ^ (LastName != null ? LastName.GetHashCode() : 0);
                result = (result*397) ^ (FirstName != null ? FirstName.GetHashCode() : 0);
                result = (result*397) ^ (PhoneNumber != null ? PhoneNumber.GetHashCode() : 0);
                return result;
            }
        }

        public override String ToString()
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrEmpty(LastName))
            {
                sb.Append(LastName);
            }
            // The comma is always written. Last name "L", first name "F" and phone "P" give "L, F
            // P"; an empty last name and phone give ", F".
            sb.Append(", ").Append(FirstName);
            if (!string.IsNullOrEmpty(PhoneNumber))
            {
                sb.Append(" ").Append(PhoneNumber);
            }
            return sb.ToString();
        }

    }
}
