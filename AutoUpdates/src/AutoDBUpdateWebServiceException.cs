/*
 * Declares an exception type with no members of its own; each constructor hands its arguments
 * unchanged to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace AutoUpdates
{
    public class AutoDBUpdateWebServiceException : Exception
    {
        public AutoDBUpdateWebServiceException()
        {
        }

        public AutoDBUpdateWebServiceException(string message) : base(message)
        {
        }

        public AutoDBUpdateWebServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when deserializing the exception; it is protected, so only the serialization
        /// machinery and subclasses reach it.
        /// </summary>
        protected AutoDBUpdateWebServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
