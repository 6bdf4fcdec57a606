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
        None,

        // Other names the callers use for the same illuminants.
        D65 = Daylight,
        Lamp = Daylight,
        TL83 = Daylight,
        EMelbezaIlluminant_Daylight = Daylight,
        MELBEZA_ILLUM_DAYLIGHT = Daylight,
        A = Incandescent,
        EMelbezaIlluminant_Incandescent = Incandescent,
        MELBEZA_ILLUM_INCANDESCENT = Incandescent,
        F11 = Fluorescent,
        CWF = Fluorescent,
        CWF2 = Fluorescent,
        DWithUVLamp = Fluorescent,
        EMelbezaIlluminant_Fluorescent = Fluorescent,
        MELBEZA_ILLUM_FLUORESCENT = Fluorescent
    }
}
