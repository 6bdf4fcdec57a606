/*
 * Exception whose Message holds the short text and whose ErrorDetails holds the longer details
 * given with it.
 */
using System;

namespace Dalmelor.Housekeeping.ColorMatch
{
    public class ColorMatchConfigurationException : Exception
    {
        public string ErrorDetails { get; private set; }

        public ColorMatchConfigurationException(string message, string details) : base(message)
        {
            ErrorDetails = details;
        }
    }
}
