namespace SoldaTix.Formulation
{
    /// <summary>
    /// Melbeza illumination sources.
    /// </summary>
    public enum EMelbezaIlluminant
    {
        Daylight,
        Incandescent,
        Fluorescent,
        /// <summary>
        /// None is last with value 3, so default(EMelbezaIlluminant) is Daylight, not None.
        /// </summary>
        None
    }
}
