/*
 * Exception type that InstrumentManager throws when a driver call fails, carrying only a message.
 */
using System;

namespace diagnostics
{
    public class InstrumentException : Exception
    {
        public InstrumentException(string errorStr) : base(errorStr)
        {
        }
    }
}
