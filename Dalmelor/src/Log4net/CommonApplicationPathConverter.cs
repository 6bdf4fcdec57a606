/*
 * Registers a log4net pattern converter named "CommonApplicationPathConverter" whose output is the
 * machine-wide common application data folder, so patterns using that name resolve to that folder.
 */
using System;
using System.IO;
using log4net.Util;

namespace Dalmelor.Log4net
{
    public class CommonApplicationPathConverterPatternString : PatternString
    {
        public CommonApplicationPathConverterPatternString()
        {
            AddConverter("CommonApplicationPathConverter", typeof (CommonApplicationPathConverter));
        }
    }

    public class CommonApplicationPathConverter : PatternConverter
    {
        protected override void Convert(TextWriter writer, object state)
        {
            writer.Write(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
        }
    }
}
