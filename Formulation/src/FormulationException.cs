/*
 * An exception that carries an optional integer error code; the message-only constructor leaves
 * ErrorCode at zero.
 */
using System;

namespace Formulation
{
    public class FormulationException : Exception
    {
        public int ErrorCode { get; private set; }

        public FormulationException(string message) : base(message)
        { 
        }

        public FormulationException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
