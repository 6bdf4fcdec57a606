/*
 * An exception that carries a numeric error code alongside its message, read back through
 * ErrorNumber.
 */
using System;

namespace RaimaNet.Dao
{
    public class RaimaDbException : Exception {

        readonly int _errorNumber;

        public RaimaDbException(string message, int errorNumber) : base(message) {
            _errorNumber = errorNumber;
        }

        public int ErrorNumber => _errorNumber;
    }
}
