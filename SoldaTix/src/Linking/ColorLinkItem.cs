namespace SoldaTix.Linking
{
    /// <summary>
    /// A colour named by its name and number, equal to any other with the same two values (the
    /// key of the fandeck / formula book colour link tables).
    /// </summary>
    public class ColorLinkItem
    {
        public string Name { get; set; }

        public string Number { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ColorLinkItem;
            return other != null && Equals(other.Name, Name) && Equals(other.Number, Number);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Name != null ? Name.GetHashCode() : 0) * 397) ^ (Number != null ? Number.GetHashCode() : 0);
            }
        }
    }
}
