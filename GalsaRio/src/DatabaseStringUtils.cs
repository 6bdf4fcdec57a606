/*
 * Returns true if StringUtils.AnyFound reports a find in the input for the part prefixed with
 * "cf", "cfl" or "cfh", trying them in that order and stopping at the first hit.
 */
using System;
using SoldaTix.Utility;

namespace GalsaRio
{
    public static class DatabaseStringUtils
    {
        public static bool IsDatabaseTypeOfPart(this string input, String part)
        {
            if (StringUtils.AnyFound(input, "cf" + part))
            {
                return true;
            }
            if (StringUtils.AnyFound(input, "cfl" + part))
            {
                return true;
            }
            return StringUtils.AnyFound(input, "cfh" + part);
        }
    }
}
