/*
 * Exception that carries the EyeOneErrorType code returned by a failed EyeOne instrument call.
 */
using System;

namespace InstrumentDrivers.EyeOne
{
    internal class EyeOneDeviceErrorException : Exception
    {
        public EyeOneErrorType Error { get; private set; }

        public EyeOneDeviceErrorException(EyeOneErrorType result) : base()
        {
            Error = result;
        }
    }
}
