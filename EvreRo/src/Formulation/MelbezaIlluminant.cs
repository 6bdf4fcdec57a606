/*
 * Converts the three illuminant enum values to and from text. ToString gives the localized display
 * name from Properties.Strings, and To803String gives a short code. ToIlluminant reads either a
 * name or such a code back, ignoring case.
 */
using System;
using SoldaTix.Formulation;

namespace EvreRo.Formulation
{
    public static class MelbezaIlluminant
    {
        /// <summary>
        /// Any value outside the three cases throws ApplicationException.
        /// </summary>
        public static string ToString(EMelbezaIlluminant illuminant)
        {
            switch (illuminant)
            {
                case EMelbezaIlluminant.Daylight:
                    return Properties.Strings.Daylight;
                case EMelbezaIlluminant.Fluorescent:
                    return Properties.Strings.Fluorescent;
                case EMelbezaIlluminant.Incandescent:
                    return Properties.Strings.Incandescent;
                default:
                    throw new ApplicationException("EMelbezaIlluminant [" + illuminant + "] is not supported");
            }
        }

        public static EMelbezaIlluminant ToIlluminant(string illuminant)
        {
            // The input is lowercased first, so "D65_10", "d65_10" and "Daylight" all give
            // Daylight. A null input throws before the switch, and unknown text throws
            // ApplicationException.
            switch (illuminant.ToLower())
            {
                case "daylight":
                case "d65_10":
                    return EMelbezaIlluminant.Daylight;
                case "fluorescent":
                case "f7_10":
                    return EMelbezaIlluminant.Fluorescent;
                case "incandescent":
                case "a_10":
                    return EMelbezaIlluminant.Incandescent;
                default:
                    throw new ApplicationException("Invalid illuminant:  " + illuminant);
            }
        }

        /// <summary>
        /// Every code returned here is accepted by ToIlluminant, so To803String output parses back
        /// to the same value. Other values throw NotImplementedException.
        /// </summary>
        public static string To803String(EMelbezaIlluminant illuminant)
        {
            switch (illuminant)
            {
                case EMelbezaIlluminant.Daylight:
                    return "D65_10";
                case EMelbezaIlluminant.Fluorescent:
                    return "F7_10";
                case EMelbezaIlluminant.Incandescent:
                    return "A_10";
                default:
                    throw new NotImplementedException(illuminant + " not implemented");
            }
        }
    }
}
