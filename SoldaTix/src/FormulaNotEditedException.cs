/*
 * Exception that carries only a message and no inner exception.
 */
using System;

namespace SoldaTix
{
    public class FormulaNotEditedException : Exception
    {
        public FormulaNotEditedException(String message) : base(message){}
    }
}
