/*
 * Bridges the CxF3 library and the color-space library. Two checks turn a CxF3 result code or a
 * validity flag into an ApplicationException. The other methods convert between the combined
 * EIllumObs value and the CxF3 library's separate illuminant and observer enums: GetCxfIlluminant
 * and GetCxfObserver split one EIllumObs into its two halves, and GetIllumObs joins them back. The
 * split falls back to the none values for unmapped input, while the join throws instead, so a none
 * value from the split cannot be turned back into an EIllumObs.
 */
using System;
using System.Linq;
using com.colorexchangeformat.v3;
using ColorLibWrapper.ColorSpace;

namespace EvreRo.Cxf3
{
    static class Cxf3Utility
    {
        /// <summary>
        /// Returns true only for LMX_ERROR_NONE. Any other code either throws, with the enum
        /// member's name in the message, or returns false when throwException is false, so callers
        /// can choose to test the result instead of failing.
        /// </summary>
        internal static Boolean AssertNoLmxError(elmx_error resultCode, Boolean throwException)
        {
            if (resultCode != elmx_error.LMX_ERROR_NONE)
            {
                if (throwException) throw new ApplicationException("Bad result from CxF3 operation: " + Enum.GetName(typeof(elmx_error), resultCode));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Throwing form, for call sites that treat any result other than LMX_ERROR_NONE as fatal.
        /// </summary>
        internal static void AssertNoLmxError(elmx_error resultCode)
        {
            AssertNoLmxError(resultCode, true);
        }

        /// <summary>
        /// The caller does the validity check itself and passes only its outcome; a false flag
        /// throws with a generic message that carries no detail about the data.
        /// </summary>
        internal static void AssertObjectIsValid(Boolean validityResult)
        {
            if (!validityResult) throw new ApplicationException("CxF object failed the validity check, please check the data.");
        }

        /// <summary>
        /// Drops the observer half, so D65_10 and D65_2 both give illuminant_D65. Input outside the
        /// nine listed illuminant pairs yields Illuminant_none rather than an error.
        /// </summary>
        internal static Illuminant.Eenum_Illuminant GetCxfIlluminant(EIllumObs illumObs)
        {
            switch (illumObs)
            {
                case EIllumObs.D50_10:
                case EIllumObs.D50_2:
                    return Illuminant.Eenum_Illuminant.Illuminant_D50;
                case EIllumObs.D55_10:
                case EIllumObs.D55_2:
                    return Illuminant.Eenum_Illuminant.Illuminant_D55;
                case EIllumObs.D65_10:
                case EIllumObs.D65_2:
                    return Illuminant.Eenum_Illuminant.illuminant_D65;
                case EIllumObs.D75_10:
                case EIllumObs.D75_2:
                    return Illuminant.Eenum_Illuminant.Illumincant_D75;
                case EIllumObs.F10_10:
                case EIllumObs.F10_2:
                    return Illuminant.Eenum_Illuminant.Illuminant_F10;
                case EIllumObs.F2_10:
                case EIllumObs.F2_2:
                    return Illuminant.Eenum_Illuminant.Illuminant_F2;
                case EIllumObs.F7_10:
                case EIllumObs.F7_2:
                    return Illuminant.Eenum_Illuminant.Illuminant_F7;
                case EIllumObs.F11_10:
                case EIllumObs.F11_2:
                    return Illuminant.Eenum_Illuminant.Illuminant_F11;
                case EIllumObs.F12_10:
                case EIllumObs.F12_2:
                    return Illuminant.Eenum_Illuminant.Illuminant_F12;
                default:
                    return Illuminant.Eenum_Illuminant.Illuminant_none;
            }
        }

        /// <summary>
        /// Keeps only the observer half: every _10 member maps to Observer_10 and every _2 member
        /// to Observer_2, whatever the illuminant.
        /// </summary>
        internal static Observer.Eenum_Observer GetCxfObserver(EIllumObs illumObs)
        {
            switch (illumObs)
            {
                case EIllumObs.D50_10:
                case EIllumObs.D55_10:
                case EIllumObs.D65_10:
                case EIllumObs.D75_10:
                case EIllumObs.F10_10:
                case EIllumObs.F2_10:
                case EIllumObs.F7_10:
                case EIllumObs.F11_10:
                case EIllumObs.F12_10:
                    return Observer.Eenum_Observer.Observer_10;
                case EIllumObs.D50_2:
                case EIllumObs.D55_2:
                case EIllumObs.D65_2:
                case EIllumObs.D75_2:
                case EIllumObs.F10_2:
                case EIllumObs.F2_2:
                case EIllumObs.F7_2:
                case EIllumObs.F11_2:
                case EIllumObs.F12_2:
                    return Observer.Eenum_Observer.Observer_2;
                // Any other EIllumObs value, including one whose illuminant is missing from the
                // lists above, gives Observer_none.
                default:
                    return Observer.Eenum_Observer.Observer_none;
            }
        }

        /// <summary>
        /// Reverse of the two methods above. The observer picks the suffix and the illuminant picks
        /// the member, so Illuminant_F11 with Observer_10 yields F11_10. Only the nine illuminants
        /// listed in both inner switches come back through the conversion.
        /// </summary>
        internal static EIllumObs GetIllumObs(Illuminant.Eenum_Illuminant cxfIlum, Observer.Eenum_Observer cxfObserver)
        {
            switch (cxfObserver)
            {
                case Observer.Eenum_Observer.Observer_2:
                    switch (cxfIlum)
                    {
                        case Illuminant.Eenum_Illuminant.Illuminant_D50:
                            return EIllumObs.D50_2;
                        case Illuminant.Eenum_Illuminant.Illuminant_D55:
                            return EIllumObs.D55_2;
                        case Illuminant.Eenum_Illuminant.illuminant_D65:
                            return EIllumObs.D65_2;
                        case Illuminant.Eenum_Illuminant.Illumincant_D75:
                            return EIllumObs.D75_2;
                        case Illuminant.Eenum_Illuminant.Illuminant_F7:
                            return EIllumObs.F7_2;
                        case Illuminant.Eenum_Illuminant.Illuminant_F11:
                            return EIllumObs.F11_2;
                        case Illuminant.Eenum_Illuminant.Illuminant_F2:
                            return EIllumObs.F2_2;
                        case Illuminant.Eenum_Illuminant.Illuminant_F10:
                            return EIllumObs.F10_2;
                        case Illuminant.Eenum_Illuminant.Illuminant_F12:
                            return EIllumObs.F12_2;
                        // Illuminants not listed here, including Illuminant_none, are rejected
                        // rather than mapped to a default.
                        default:
                            throw new ApplicationException(String.Format("The Cxf3 Illuminant/Observer of {0}/{1} is not supported", cxfIlum, cxfObserver));
                    }
                case Observer.Eenum_Observer.Observer_10:
                    switch (cxfIlum)
                    {
                        case Illuminant.Eenum_Illuminant.Illuminant_D50:
                            return EIllumObs.D50_10;
                        case Illuminant.Eenum_Illuminant.Illuminant_D55:
                            return EIllumObs.D55_10;
                        case Illuminant.Eenum_Illuminant.illuminant_D65:
                            return EIllumObs.D65_10;
                        case Illuminant.Eenum_Illuminant.Illumincant_D75:
                            return EIllumObs.D75_10;
                        case Illuminant.Eenum_Illuminant.Illuminant_F7:
                            return EIllumObs.F7_10;
                        case Illuminant.Eenum_Illuminant.Illuminant_F11:
                            return EIllumObs.F11_10;
                        case Illuminant.Eenum_Illuminant.Illuminant_F2:
                            return EIllumObs.F2_10;
                        case Illuminant.Eenum_Illuminant.Illuminant_F10:
                            return EIllumObs.F10_10;
                        case Illuminant.Eenum_Illuminant.Illuminant_F12:
                            return EIllumObs.F12_10;
                        default:
                            throw new ApplicationException(String.Format("The Cxf3 Illuminant/Observer of {0}/{1} is not supported", cxfIlum, cxfObserver));
                    }
            }
            // Reached for any observer other than 2 or 10, such as Observer_none, because neither
            // outer case matched.
            throw new ApplicationException(String.Format("The Cxf3 Illuminant/Observer of {0}/{1} is not supported", cxfIlum, cxfObserver));
        }
    }
}
