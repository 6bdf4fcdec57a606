/*
 * Classes that XmlSerializer maps XML onto: a ColorDesignerIndex root holds a Fandecks element,
 * and the other holders turn repeated FormulaBook and Color elements into lists.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Xml.Serialization;
using SoldaTix.Core;

namespace SoldaTix.Linking
{
    [XmlRoot(ElementName = "ColorDesignerIndex")]
    public class ColorDesignerIndex
    {
        public Fandecks Fandecks { get; set; }
    }

    public class Fandecks
    {
        /// <summary>
        /// Without XmlArray, each Fandeck child of Fandecks becomes one list entry, with no extra
        /// wrapper element between them.
        /// </summary>
        [XmlElement(ElementName = "Fandeck")]
        public List<Core.Fandeck> FandeckList { get; set; }
    }


    public class FormulaBookIndex
    {
        [XmlElement(ElementName = "FormulaBook")]
        public List<FormulaBook> FormulaBooks { get; set; }
    }

    public class ColorsIndex
    {
        [XmlElement(ElementName = "Color")]
        public List<ColorElement> Colors { get; set; }
    }
}
