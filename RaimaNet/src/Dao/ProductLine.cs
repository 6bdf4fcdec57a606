/*
 * A value object for a product line name and its second and third option strings; equality and
 * hashing cover all three, so two instances with the same text compare and hash alike.
 */
namespace RaimaNet.Dao
{
    public class ProductLine
    {

        public string Name { get; private set; }

        public string Option2 { get; private set; }

        public string Option3 { get; private set; }

        public ProductLine(string name, string option2, string option3)
        {
            Name = name;
            Option2 = option2;
            Option3 = option3;
        }

        public bool Equals(ProductLine other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Each pair goes through object.Equals, so null matches only null and strings compare
            // by content.
            return Equals(other.Name, Name) && Equals(other.Option2, Option2) && Equals(other.Option3, Option3);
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

            // Testing the exact runtime type rejects subclasses as well as unrelated types.
            if (obj.GetType() != typeof (ProductLine))
            {
                return false;
            }
            return Equals((ProductLine) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Null fields count as 0; the running value is multiplied by 397 and XORed with
                // the next field's hash, wrapping on overflow.
                int result = (Name != null ? Name.GetHashCode() : 0);
                result = (result*397) ^ (Option2 != null ? Option2.GetHashCode() : 0);
                result = (result*397) ^ (Option3 != null ? Option3.GetHashCode() : 0);
                return result;
            }
        }

        public override string ToString()
        {
            return $"Name: {Name}, Option2: {Option2}, Option3: {Option3}";
        }
    }
}
