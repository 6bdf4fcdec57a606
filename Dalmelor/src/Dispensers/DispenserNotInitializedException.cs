using System;
using System.Runtime.Serialization;

namespace Dalmelor.Dispensers
{
    /// <summary>
    /// Exception indicating a dispenser is not initialized
    /// </summary>
    public class DispenserNotInitializedException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DispenserNotInitializedException()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DispenserNotInitializedException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DispenserNotInitializedException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected DispenserNotInitializedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
