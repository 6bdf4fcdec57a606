using System;
using System.Runtime.Serialization;

namespace Dalmelor.Dispensers
{
    /// <summary>
    /// Exception indicating a dispenser is busy
    /// </summary>
    public class DispenserBusyException : Exception
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DispenserBusyException()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DispenserBusyException(string message) : base(message)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public DispenserBusyException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        protected DispenserBusyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
