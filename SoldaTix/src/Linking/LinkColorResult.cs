/*
 * An immutable value holding an ID, a name and a link-to number, with equality and hashing based
 * on those three strings.
 */
namespace SoldaTix.Linking
{
    public class LinkColorResult : ILinkColorResult
    {
        public string ID { get; private set; }
        public string Name { get; private set; }
        public string LinkToNumber { get; private set; }

        public LinkColorResult(string id, string name, string linkToNumber)
        {
            ID = id;
            Name = name;
            LinkToNumber = linkToNumber;
        }

        public override string ToString()
        {
            return $"ID: {ID}, Name: {Name}, LinkToNumber: {LinkToNumber}";
        }

        public bool Equals(LinkColorResult other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The static object.Equals treats two nulls as equal, so two results that both have a
            // null ID still match on that field.
            return Equals(other.ID, ID)
                   && Equals(other.Name, Name)
                   && Equals(other.LinkToNumber, LinkToNumber);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // An exact type check rather than "is" means an instance of a derived type never
            // equals a LinkColorResult, which keeps equality symmetric.
            if (obj.GetType() != typeof(LinkColorResult))
                return false;

            return Equals((LinkColorResult)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashes the same three fields that Equals compares, with null counting as 0. The
                // multiply by 397 and XOR mix in each field, and unchecked lets overflow wrap
                // instead of throwing.
                var hashCode = (ID != null ? ID.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (LinkToNumber != null ? LinkToNumber.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
