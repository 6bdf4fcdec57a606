/*
 * Exception type with the four usual constructors: none, a message, a message with an inner
 * exception, and the protected serialization constructor that passes its data to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace GalsaRio.CustomerFiles {
    public class InvalidCustomerFileDataException : Exception
    {
        public InvalidCustomerFileDataException(){}
        public InvalidCustomerFileDataException(string message) : base(message){}
        public InvalidCustomerFileDataException(string message, Exception innerException) : base(message, innerException){}
        protected InvalidCustomerFileDataException(SerializationInfo info, StreamingContext context) : base(info, context){}
    }
}
