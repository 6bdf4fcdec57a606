// Stand-in for the label printer SDK calls (Dymo.Printer): loading a label template and reading its
// paper size. A template in the SDK's XML label format gives its size (in twips) from the label outline
// (the first RoundRectangle or Rectangle of its DrawCommands); any other readable file gives size 0 x 0.
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Dymo
{
    public static class Printer
    {
        public enum BOOL
        {
            False = 0,
            True = 1
        }

        public struct Size
        {
            public int x;
            public int y;
        }

        public struct LabelInfo
        {
            public Size LabelSize;
        }

        private static string _labelFile;

        public static BOOL ReadLabelFile(string fileName)
        {
            if (!File.Exists(fileName)) return BOOL.False;
            _labelFile = fileName;
            return BOOL.True;
        }

        /// <summary>Describes the label file last read.</summary>
        public static BOOL GetLabelInfo(ref LabelInfo labelInfo)
        {
            if (_labelFile == null) return BOOL.False;
            labelInfo.LabelSize = new Size();
            try
            {
                var outline = XDocument.Load(_labelFile).Descendants()
                    .FirstOrDefault(e => (e.Name.LocalName == "RoundRectangle" || e.Name.LocalName == "Rectangle") && e.Attribute("Width") != null && e.Attribute("Height") != null);
                if (outline != null)
                {
                    labelInfo.LabelSize.x = (int)outline.Attribute("Width");
                    labelInfo.LabelSize.y = (int)outline.Attribute("Height");
                }
            }
            catch (XmlException)
            {
            }
            return BOOL.True;
        }
    }
}
