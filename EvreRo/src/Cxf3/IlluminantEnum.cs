/*
 * Lists 22 illuminants, numbered 0 to 21 in order.
 */
namespace EvreRo.Cxf3
{
    public enum IlluminantEnum
    {
        A,
        B,
        C,
        D50,
        D55,
        D60,
        D65,
        D75,
        E,
        F2,
        F3,
        F7,
        F9,
        F10,
        F11,
        F12,
        TL84,
        TL83,
        UL30,
        UL35,
        UL50,
        /// <summary>
        /// Custom is 21; reordering members shifts stored values.
        /// </summary>
        Custom
    }
}
