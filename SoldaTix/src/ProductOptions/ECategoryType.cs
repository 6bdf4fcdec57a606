namespace SoldaTix.ProductOptions
{
    /// <summary>
    /// The kind of a product option category. The first three are the option menus by position
    /// (an 803 database casts its menu index 0..2 to this type).
    /// </summary>
    public enum ECategoryType
    {
        Ink,
        Base,
        Color,
        ProductLine,
        SpecialCode,
        ArbitraryList,

        Option1 = Ink,
        Option2 = Base,
        Option3 = Color
    }
}
