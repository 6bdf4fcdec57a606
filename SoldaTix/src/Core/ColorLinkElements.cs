using System.Collections.Generic;
using System.Xml.Serialization;
using SoldaTix.Linking;

namespace SoldaTix.Core
{
    /// <summary>
    /// The elements of a fandeck's ColorLinks.xml below ColorDesignerIndex/Fandecks: a fandeck
    /// with the formula books it links to and its colours, each colour with its links.
    /// </summary>
    public class Fandeck
    {
        [XmlAttribute]
        public string part_number { get; set; }

        public FormulaBookIndex FormulaBookIndex { get; set; }

        public ColorsIndex ColorsIndex { get; set; }
    }

    public class FormulaBook
    {
        [XmlAttribute]
        public string part_number { get; set; }
    }

    public class ColorElement
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string number { get; set; }

        [XmlElement(ElementName = "Link")]
        public List<Link> Links { get; set; }
    }
}

namespace SoldaTix.Linking
{
    /// <summary>
    /// A link from a fandeck colour to a colour (LinkToName, LinkToNumber) of the formula book
    /// whose part number is ID.
    /// </summary>
    public class Link
    {
        [XmlAttribute]
        public string ID { get; set; }

        [XmlAttribute]
        public string LinkToName { get; set; }

        [XmlAttribute]
        public string LinkToNumber { get; set; }
    }
}
