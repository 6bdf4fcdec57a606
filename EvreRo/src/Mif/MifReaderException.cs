/*
 * Exception thrown by the MIF code for content it cannot accept, offering the usual message,
 * inner-exception and serialization constructors.
 */
using System;
using System.Runtime.Serialization;

namespace EvreRo.Mif
{
    public class MifReaderException : Exception
    {
        public MifReaderException()
        {
        }

        public MifReaderException(string message)
            : base(message)
        {
        }

        public MifReaderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected MifReaderException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
