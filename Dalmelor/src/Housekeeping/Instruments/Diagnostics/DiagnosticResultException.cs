/*
 * Wraps a DiagnosticResult in an exception so a failed instrument diagnostic can carry its result
 * to whoever catches it. Each constructor mirrors a base Exception constructor and stores the
 * given result, which Result exposes read-only.
 */
using System;
using System.Runtime.Serialization;
using InstrumentDrivers;

namespace Dalmelor.Housekeeping.Instruments.Diagnostics
{
    public class DiagnosticResultException : Exception
    {
        private readonly DiagnosticResult _result;

        public DiagnosticResultException(DiagnosticResult result)
        {
            _result = result;
        }

        public DiagnosticResultException(string message, DiagnosticResult result)
            : base(message)
        {
            _result = result;
        }

        public DiagnosticResultException(string message, Exception innerException, DiagnosticResult result)
            : base(message, innerException)
        {
            _result = result;
        }

        /// <summary>
        /// The result is passed in rather than read from the serialization info, so the base
        /// constructor restores only the standard exception data.
        /// </summary>
        protected DiagnosticResultException(SerializationInfo info, StreamingContext context, DiagnosticResult result)
            : base(info, context)
        {
            _result = result;
        }

        public DiagnosticResult Result
        {
            get { return _result; }
        }
    }

}
