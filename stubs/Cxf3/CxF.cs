// Stand-in for the CxF3 .NET binding (com.colorexchangeformat.v3), which reads and writes CxF3 colour
// exchange documents. This one reads them with System.Xml.Linq: the objects (name, type, id, tags,
// reflectance spectra, CIELab and sRGB values), the colour specifications (illuminant, observer and
// table of the tristimulus spec; geometry, wavelength range and device of the measurement spec) and the
// custom resources, left as XML. Elements are matched by local name in the CxF3 core namespace.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace com.colorexchangeformat.v3
{
    public enum elmx_error
    {
        LMX_ERROR_NONE,
        LMX_FILE_NOT_FOUND,
        LMX_BADLY_FORMED,
        LMX_UNEXPECTED_ELEMENT
    }

    public class Illuminant
    {
        public enum Eenum_Illuminant
        {
            Illuminant_none,
            Illuminant_A,
            Illuminant_C,
            Illuminant_D50,
            Illuminant_D55,
            illuminant_D65,
            Illumincant_D75,
            Illuminant_F2,
            Illuminant_F7,
            Illuminant_F10,
            Illuminant_F11,
            Illuminant_F12
        }

        /// <summary>The enumeration member of an illuminant name such as "D65".</summary>
        internal static Eenum_Illuminant Parse(string name)
        {
            return Enum.GetValues(typeof(Eenum_Illuminant)).Cast<Eenum_Illuminant>()
                .FirstOrDefault(value => value.ToString().EndsWith("_" + name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class Observer
    {
        public enum Eenum_Observer
        {
            Observer_none,
            Observer_2,
            Observer_10
        }

        /// <summary>The enumeration member of an observer name such as "10_Degree".</summary>
        internal static Eenum_Observer Parse(string name)
        {
            if (name == null) return Eenum_Observer.Observer_none;
            if (name.StartsWith("10")) return Eenum_Observer.Observer_10;
            return name.StartsWith("2") ? Eenum_Observer.Observer_2 : Eenum_Observer.Observer_none;
        }
    }

    public class ReflectanceSpectrum
    {
        public string Name { get; internal set; }
        public string ColorSpecification { get; internal set; }
        public double[] Values { get; internal set; }
    }

    public class ColorCIELab
    {
        public string ColorSpecification { get; internal set; }
        public double L { get; internal set; }
        public double A { get; internal set; }
        public double B { get; internal set; }
    }

    public class CxfObject
    {
        public string ObjectType { get; internal set; }
        public string Name { get; internal set; }
        public string Id { get; internal set; }
        public IDictionary<string, string> Tags { get; } = new Dictionary<string, string>();
        public IList<ReflectanceSpectrum> ReflectanceSpectra { get; } = new List<ReflectanceSpectrum>();
        public ColorCIELab ColorCIELab { get; internal set; }
        /// <summary>The sRGB value as "RRGGBB", or null.</summary>
        public string ColorSRGB { get; internal set; }
    }

    public class ColorSpecification
    {
        public string Id { get; internal set; }
        public Illuminant.Eenum_Illuminant Illuminant { get; internal set; }
        public Observer.Eenum_Observer Observer { get; internal set; }
        /// <summary>The tristimulus table, e.g. "E308_Table6".</summary>
        public string Method { get; internal set; }
        /// <summary>The geometry choice: "SingleAngle", "SphereGeometry", "MultiAngle" or "EmissiveMode".</summary>
        public string GeometryChoice { get; internal set; }
        public bool SpecularIncluded { get; internal set; }
        public short StartWavelength { get; internal set; }
        public short WavelengthIncrement { get; internal set; }
        public string DeviceModel { get; internal set; }
        public string DeviceSerialNumber { get; internal set; }
    }

    public class CxF
    {
        public IList<CxfObject> Objects { get; } = new List<CxfObject>();
        public IList<ColorSpecification> ColorSpecifications { get; } = new List<ColorSpecification>();
        public XElement CustomResources { get; private set; }

        public elmx_error Unmarshal(string fileName)
        {
            if (!File.Exists(fileName)) return elmx_error.LMX_FILE_NOT_FOUND;
            XDocument document;
            try
            {
                document = XDocument.Load(fileName);
            }
            catch (XmlException)
            {
                return elmx_error.LMX_BADLY_FORMED;
            }
            if (document.Root == null || document.Root.Name.LocalName != "CxF") return elmx_error.LMX_UNEXPECTED_ELEMENT;

            foreach (var element in Find(document.Root, "Object")) Objects.Add(ReadObject(element));
            foreach (var element in Find(document.Root, "ColorSpecification")) ColorSpecifications.Add(ReadColorSpecification(element));
            CustomResources = Find(document.Root, "CustomResources").FirstOrDefault();
            return elmx_error.LMX_ERROR_NONE;
        }

        /// <summary>Every object has a name and a type, and every spectrum names a colour specification the document holds.</summary>
        public bool IsValid()
        {
            var ids = ColorSpecifications.Select(spec => spec.Id).ToList();
            return Objects.All(o => !string.IsNullOrEmpty(o.Name) && !string.IsNullOrEmpty(o.ObjectType))
                   && Objects.SelectMany(o => o.ReflectanceSpectra).All(r => ids.Contains(r.ColorSpecification));
        }

        private static IEnumerable<XElement> Find(XContainer parent, string localName)
        {
            return parent.Descendants().Where(e => e.Name.LocalName == localName);
        }

        private static string Text(XContainer parent, string localName)
        {
            return Find(parent, localName).Select(e => e.Value.Trim()).FirstOrDefault();
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }

        private static CxfObject ReadObject(XElement element)
        {
            var cxfObject = new CxfObject
            {
                ObjectType = (string)element.Attribute("ObjectType"),
                Name = (string)element.Attribute("Name"),
                Id = (string)element.Attribute("Id")
            };
            foreach (var tag in Find(element, "Tag")) cxfObject.Tags[(string)tag.Attribute("Name")] = (string)tag.Attribute("Value");
            foreach (var spectrum in Find(element, "ReflectanceSpectrum"))
            {
                cxfObject.ReflectanceSpectra.Add(new ReflectanceSpectrum
                {
                    Name = (string)spectrum.Attribute("Name"),
                    ColorSpecification = (string)spectrum.Attribute("ColorSpecification"),
                    Values = spectrum.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries).Select(Number).ToArray()
                });
            }
            var lab = Find(element, "ColorCIELab").FirstOrDefault();
            if (lab != null)
            {
                cxfObject.ColorCIELab = new ColorCIELab
                {
                    ColorSpecification = (string)lab.Attribute("ColorSpecification"),
                    L = Number(Text(lab, "L")),
                    A = Number(Text(lab, "A")),
                    B = Number(Text(lab, "B"))
                };
            }
            var rgb = Find(element, "ColorSRGB").FirstOrDefault();
            if (rgb != null)
            {
                cxfObject.ColorSRGB = string.Concat(new[] { "R", "G", "B" }.Select(c => ((int)Number(Text(rgb, c))).ToString("X2")));
            }
            return cxfObject;
        }

        private static ColorSpecification ReadColorSpecification(XElement element)
        {
            var geometry = Find(element, "GeometryChoice").Elements().FirstOrDefault();
            var range = Find(element, "WavelengthRange").FirstOrDefault();
            return new ColorSpecification
            {
                Id = (string)element.Attribute("Id"),
                Illuminant = v3.Illuminant.Parse(Text(element, "Illuminant")),
                Observer = v3.Observer.Parse(Text(element, "Observer")),
                Method = Text(element, "Method"),
                GeometryChoice = geometry?.Name.LocalName,
                SpecularIncluded = geometry != null && geometry.Value.IndexOf("Excluded", StringComparison.OrdinalIgnoreCase) < 0,
                StartWavelength = (short)(range != null ? (int)range.Attribute("StartWL") : 0),
                WavelengthIncrement = (short)(range != null ? (int)range.Attribute("Increment") : 0),
                DeviceModel = Text(element, "Model") ?? "",
                DeviceSerialNumber = Text(element, "SerialNumber") ?? ""
            };
        }
    }
}
