/*
 * Exception type for CxF3 parsing failures, with empty and message-only constructors.
 */
using System;

namespace EvreRo.Cxf3
{
    public class Cxf3ParseException :Exception
    {
        public Cxf3ParseException()
        {}

        public Cxf3ParseException(String message)
            : base(message)
        {}
    }
}
