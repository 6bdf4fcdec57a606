/*
 * Exception thrown by ColorMatchSetupModel when a new search-quality threshold would break their
 * order: excellent, good, acceptable, ascending. It offers the standard exception constructors.
 */
using System;

namespace Dalmelor.Housekeeping.ColorMatch
{
    public class ColorMatchQualityOutOfOrderException : ApplicationException
    {
        public ColorMatchQualityOutOfOrderException()
        {
        }

        public ColorMatchQualityOutOfOrderException(string message) : base(message)
        {
        }

        public ColorMatchQualityOutOfOrderException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the exception be rebuilt during serialization.
        /// </summary>
        protected ColorMatchQualityOutOfOrderException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
