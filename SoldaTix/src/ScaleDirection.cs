namespace SoldaTix
{
    /// <summary>
    /// Defines the scaling direction for lighter or darker colors
    /// </summary>
    public enum ScaleDirection
    {
        /// <summary>
        /// Passed to IPigmentQuantity.ScaleBy together with an int scale factor.
        /// </summary>
        Lighter,
        Darker
    }
}
