/*
 * Checks database version strings and part numbers against fixed regular expressions. A part
 * number check stores why it failed in a static field read by GetLastValidationError, so that
 * result always reflects the latest call from any caller.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SoldaTix.Utility;

namespace SoldaTix.NamingRules
{
    public class DatabaseNaming
    {
        /// <summary>
        /// One digit, a dot, two digits, an optional letter: "4.05" and "4.05b" match, "4.5" does
        /// not.
        /// </summary>
        private static readonly Regex VersionPattern = new Regex(@"^([0-9]{1,1})\.([0-9]{1,1})([0-9]{1,1})([A-z]{0,1})$");
        /// <summary>
        /// CF, optional H or L, three digits, a dash, one to nine digits, capitals or commas,
        /// optional E, then optionally a dash and one to nine more; "CFH123-45A" matches.
        /// </summary>
        private static readonly Regex PartPattern = new Regex(@"^CF[HL]?([0-9]{3,3})-([0-9,A-Z]{1,9})E?(-([0-9,A-Z]{1,9}))?$");

        private static DatabaseNamingValidationError _errorCode;

        public static bool VerifyDatabaseVersion(string version)
        {
            return !(string.IsNullOrEmpty(version)) && VersionPattern.IsMatch(version);
        }

        public static bool VerifyDatabasePartNumber(string partNumber)
        {
            // Reset first so a success does not leave an earlier failure reported.
            _errorCode = DatabaseNamingValidationError.None;

            if (partNumber.IsEmpty())
            {
                _errorCode = DatabaseNamingValidationError.PartNumberWasEmpty;
                return false;
            }
            // Over 15 characters fails before the pattern is tried.
            if (partNumber.Length > 15)
            {
                _errorCode = DatabaseNamingValidationError.PartNumberWasTooLong;
                return false;
            }
            if (!PartPattern.IsMatch(partNumber))
            {
                _errorCode = DatabaseNamingValidationError.PartNumberWasNotAMatch;
                return false;
            }

            return true;
        }

        public static DatabaseNamingValidationError GetLastValidationError()
        {
            return _errorCode;
        }

        /// <summary>
        /// Accepts up to ten characters that are all digits once one trailing E is dropped: "123E"
        /// passes, "12A" fails.
        /// </summary>
        private static bool ValidateSuffixSuffix(string suffixSuffix)
        {
            if (suffixSuffix.Length > 10)
                return false;

            // Suffix can be ended with a single "E". If so remove it before validating the rest of the charactors
            if (suffixSuffix[suffixSuffix.Length - 1] == 'E')
                suffixSuffix = suffixSuffix.Substring(0, suffixSuffix.Length - 1);

            if (suffixSuffix.Any(character => !Char.IsDigit(character)))
                return false;

            return true;
        }
    }
}
