/*
 * Exception carrying a message and, through its second constructor, an optional wrapped cause as
 * InnerException.
 */
using System;

namespace InstrumentDrivers
{
    public class ConnectionFailedException : Exception
    {
        public ConnectionFailedException(string message) : base(message) { }
        public ConnectionFailedException(string message, Exception innerException) : base(message, innerException) { }
    }
}
