namespace EvreRo.Printer
{
    /// <summary>
    /// An enumeration describing the default label template types.
    /// </summary>
    /// <remarks>
    /// Duplicated here for legacy support.
    /// </remarks>
    public enum ELabelTemplateType
    {
        /// <summary>
        /// Narrow custom label template type.
        /// </summary>
        NarrowCustom,

        /// <summary>
        /// Narrow standard label template type.
        /// </summary>
        NarrowStandard,

        /// <summary>
        /// Rounded landscape label template type.
        /// </summary>
        RoundedLandscape,

        /// <summary>
        /// Rounded portrait label template type.
        /// </summary>
        RoundedPortrait,

        /// <summary>
        /// Wide portrait label template type.
        /// </summary>
        WidePortrait,

        /// <summary>
        /// Wide standard label template type.
        /// </summary>
        WideStandard,

        /// <summary>
        /// Custom label template type.
        /// </summary>
        Custom,

        /// <summary>
        /// Shipping label template type.
        /// </summary>
        ShippingLandscape
    }
}
