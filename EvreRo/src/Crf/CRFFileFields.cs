/*
 * Maps each field of a CRF line to its zero-based column: eight descriptive fields, then seven
 * colorant groups of five fields each, then a can bitmask.
 */
namespace EvreRo.Crf
{
    /// <summary>
    /// The order (zero based) that the fields appear
    /// in a CRF file.
    /// </summary>
    public enum CRFFileFields
    {
        /// <summary>
        /// Every value is explicit, so reordering members keeps the column mapping.
        /// </summary>
        ColorName = 0,
        ColorId = 1,
        Use = 2,
        Type = 3,
        Sheen = 4,
        QualityProductLine = 5,
        CanSizeCode = 6,
        BaseName = 7,
        /// <summary>
        /// Colorant slot n starts at 8 + 5 × (n − 1), so slot 3 starts at 18, which is
        /// Colorant3Name.
        /// </summary>
        Colorant1Name = 8,
        Ounces1 = 9,
        Shots1 = 10,
        HalfShots1 = 11,
        QuarterShots1 = 12,
        Colorant2Name = 13,
        Ounces2 = 14,
        Shots2 = 15,
        HalfShots2 = 16,
        QuarterShots2 = 17,
        Colorant3Name = 18,
        Ounces3 = 19,
        Shots3 = 20,
        HalfShots3 = 21,
        QuarterShots3 = 22,
        Colorant4Name = 23,
        Ounces4 = 24,
        Shots4 = 25,
        HalfShots4 = 26,
        QuarterShots4 = 27,
        Colorant5Name = 28,
        Ounces5 = 29,
        Shots5 = 30,
        HalfShots5 = 31,
        QuarterShots5 = 32,
        Colorant6Name = 33,
        Ounces6 = 34,
        Shots6 = 35,
        HalfShots6 = 36,
        QuarterShots6 = 37,
        Colorant7Name = 38,
        Ounces7 = 39,
        Shots7 = 40,
        HalfShots7 = 41,
        QuarterShots7 = 42,
        /// <summary>
        /// This is the highest index, so a complete line has 44 fields.
        /// </summary>
        AvailableCanBitMask = 43
    }
}
