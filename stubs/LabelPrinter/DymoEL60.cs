// Stand-in for the label printer COM server MR_PRINTERLib.DymoEL60, which renders the program's label
// XML on a label printer. No printer is attached here: each label document is checked to be well-formed
// XML and kept, in print order, in Printed.
using System.Collections.Generic;
using System.Xml.Linq;

namespace MR_PRINTERLib
{
    public class DymoEL60
    {
        private static readonly List<XDocument> PrintedLabels = new List<XDocument>();

        /// <summary>The label documents printed in this run, oldest first.</summary>
        public static IList<XDocument> Printed
        {
            get { lock (PrintedLabels) return PrintedLabels.ToArray(); }
        }

        /// <summary>The label sizes the printer takes.</summary>
        public string GetSupportedFormats()
        {
            return "<Formats><Format>HK_Narrow</Format><Format>HK_Wide</Format><Format>HK_Rounded</Format></Formats>";
        }

        public void PrintUsingStrings(string printerXml)
        {
            var label = XDocument.Parse(printerXml);
            lock (PrintedLabels) PrintedLabels.Add(label);
        }
    }
}
