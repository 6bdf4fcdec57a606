using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using com.colorexchangeformat.v3;
using ColorLibWrapper.ColorSpace;
using SoldaTix.Formulation;
using EvreRo.Crf;
using EvreRo.Properties;

namespace EvreRo.Cxf3
{
    /// <summary>
    /// Reads CxF3 files: the colours of a fandeck, the colours, formulas, colour specifications and
    /// IFS files of an iMatch paint line, and the colorants of a paint line.
    /// A colour is an object of type Standard or Target; its number and collection come from its
    /// COLORNUMBER and COLORCOLLECTION tags, its barcode from the BARCODE tag. The formulas sit in the
    /// custom resources, one Recipe element each (attributes ObjectId, Name, Product, ColorSpecification,
    /// Approved, Comment) holding one Colorant element per component (Name, Id, Amount in percent of the
    /// volume), the base first.
    /// </summary>
    public class Cxf3Parser
    {
        private const string ColorNumberTag = "COLORNUMBER";
        private const string ColorCollectionTag = "COLORCOLLECTION";
        private const string BarcodeTag = "BARCODE";
        private const string StandardObjectType = "Standard";
        private const string TargetObjectType = "Target";
        private const string ColorantObjectType = "Colorant";

        public IDictionary<string, Cxf3ColorSpecification> GetFandeckColorsForSource(string cxf3FileName, out List<Cxf3ColorItem> colorItems)
        {
            var cxf = Load(cxf3FileName);
            var colorSpecifications = GetColorSpecifications(cxf);
            colorItems = cxf.Objects.Where(IsColor).Select(BuildColorItem).ToList();
            return colorSpecifications;
        }

        /// <summary>
        /// Colours that lack a tag are logged and counted as discarded; the rest are returned with
        /// their formulas, together with the colour specifications and the IFS files of the file.
        /// </summary>
        public Cxf3PaintLine ParseCxf3PaintLine(string cxf3FileName, IConversionLogger conversionLogger, ref int recordsDiscarded)
        {
            var cxf = Load(cxf3FileName);
            var paintLine = new Cxf3PaintLine();
            foreach (var colorSpecification in GetColorSpecifications(cxf))
            {
                paintLine.AddCxf3ColorSpecifications(colorSpecification.Key, colorSpecification.Value);
            }

            var recipes = GetRecipes(cxf.CustomResources, cxf.Objects.Where(o => o.ObjectType == ColorantObjectType && o.Id != null)
                .ToDictionary(o => o.Id, o => o.ColorSRGB ?? "FFFFFF"));
            foreach (var cxfObject in cxf.Objects.Where(IsColor))
            {
                Cxf3ColorItem colorItem;
                try
                {
                    colorItem = BuildColorItem(cxfObject);
                }
                catch (Cxf3ParseException exception)
                {
                    conversionLogger.LogWarning(exception.Message);
                    recordsDiscarded++;
                    continue;
                }
                colorItem.AddCxf3Recipes(recipes[cxfObject.Id].ToList());
                paintLine.AddCxf3ColorItem(colorItem);
            }

            paintLine.AddIFSFiles(GetIFSContents(new CxfSlicerDicer(cxf3FileName).IFSParts));
            return paintLine;
        }

        public List<Cxf3Colorant> GetCxf3colorants(string cxf3FileName)
        {
            return Load(cxf3FileName).Objects.Where(o => o.ObjectType == ColorantObjectType)
                .Select(o => new Cxf3Colorant(o.Name, 0, o.Id ?? "", o.ColorSRGB ?? "FFFFFF")).ToList();
        }

        /// <summary>The tristimulus tables (e.g. "E308_Table6") the colour specifications use.</summary>
        public IEnumerable<string> GetIlluminantTableVersions(string cxf3FileName)
        {
            return Load(cxf3FileName).ColorSpecifications.Select(spec => spec.Method).Distinct().ToList();
        }

        /// <summary>The IFS files of a paint line, which must all come from one spectrophotometer model.</summary>
        public IEnumerable<Cxf3FormulationInfo> GetIFSContents(IEnumerable<Cxf3FormulationInfo> ifsParts)
        {
            var ifsFiles = ifsParts.ToList();
            if (ifsFiles.Select(ifsFile => ifsFile.SpectroModel).Distinct().Count() > 1)
            {
                throw new Cxf3ParseException(Strings.MismatchedSpectroModels);
            }
            return ifsFiles;
        }

        private static CxF Load(string cxf3FileName)
        {
            var cxf = new CxF();
            Cxf3Utility.AssertNoLmxError(cxf.Unmarshal(cxf3FileName));
            Cxf3Utility.AssertObjectIsValid(cxf.IsValid());
            return cxf;
        }

        private static bool IsColor(CxfObject cxfObject)
        {
            return cxfObject.ObjectType == StandardObjectType || cxfObject.ObjectType == TargetObjectType;
        }

        private static IDictionary<string, Cxf3ColorSpecification> GetColorSpecifications(CxF cxf)
        {
            if (!cxf.ColorSpecifications.Any())
            {
                throw new Cxf3ParseException(Strings.CxFFileDoesNotContainColorSpecification);
            }
            return cxf.ColorSpecifications.ToDictionary(spec => spec.Id, spec => new Cxf3ColorSpecification(
                GetGeometry(spec), Cxf3Utility.GetIllumObs(spec.Illuminant, spec.Observer), spec.StartWavelength,
                spec.WavelengthIncrement, spec.Method, spec.DeviceModel, spec.DeviceSerialNumber));
        }

        private static EGeometry GetGeometry(ColorSpecification spec)
        {
            GeometryChoiceType geometryChoice;
            Enum.TryParse(spec.GeometryChoice, out geometryChoice);
            switch (geometryChoice)
            {
                case GeometryChoiceType.SingleAngle:
                    return EGeometry.Geometry045;
                case GeometryChoiceType.SphereGeometry:
                    return spec.SpecularIncluded ? EGeometry.GeometrySphereIncluded : EGeometry.GeometrySphereExcluded;
                default:
                    return EGeometry.None;
            }
        }

        private static Cxf3ColorItem BuildColorItem(CxfObject cxfObject)
        {
            string number, collection, barcode;
            if (!cxfObject.Tags.TryGetValue(ColorNumberTag, out number))
            {
                throw new Cxf3ParseException(string.Format("{0} ({1})", Strings.COLORNUMBERTagMissingFromCXF, cxfObject.Name));
            }
            if (!cxfObject.Tags.TryGetValue(ColorCollectionTag, out collection))
            {
                throw new Cxf3ParseException(string.Format("{0} ({1})", Strings.COLORCOLLECTIONTagMissingFromCXF, cxfObject.Name));
            }
            cxfObject.Tags.TryGetValue(BarcodeTag, out barcode);

            var lab = cxfObject.ColorCIELab;
            var colorItem = new Cxf3ColorItem(cxfObject.Name, number, cxfObject.Id, collection,
                lab == null ? null : new Cxf3ColorCIELab(lab.L, lab.A, lab.B, lab.ColorSpecification), barcode ?? "",
                cxfObject.ObjectType == StandardObjectType)
            {
                ColorSpecification = cxfObject.ReflectanceSpectra.Select(r => r.ColorSpecification).FirstOrDefault() ?? lab?.ColorSpecification
            };
            foreach (var spectrum in cxfObject.ReflectanceSpectra)
            {
                colorItem.AddCxf3ReflectanceSpectrum(new Cxf3ReflectanceSpectrum(spectrum.Name, spectrum.Values, spectrum.ColorSpecification));
            }
            return colorItem;
        }

        /// <summary>The formulas by colour id; each component takes the sRGB of the colorant object it names.</summary>
        private static ILookup<string, Cxf3Recipe> GetRecipes(XElement customResources, IDictionary<string, string> colorantRgbs)
        {
            var recipes = customResources == null ? Enumerable.Empty<XElement>() : customResources.Descendants().Where(e => e.Name.LocalName == "Recipe");
            return recipes.ToLookup(recipe => (string)recipe.Attribute("ObjectId") ?? "", recipe => new Cxf3Recipe(
                (string)recipe.Attribute("Name") ?? "", (string)recipe.Attribute("Product") ?? "", (string)recipe.Attribute("ColorSpecification") ?? "",
                (string)recipe.Attribute("Approved") ?? "", (string)recipe.Attribute("Comment"),
                recipe.Elements().Where(e => e.Name.LocalName == "Colorant").Select(colorant => new Cxf3Colorant(
                    (string)colorant.Attribute("Name") ?? "", double.Parse((string)colorant.Attribute("Amount") ?? "0", CultureInfo.InvariantCulture),
                    (string)colorant.Attribute("Id") ?? "", colorantRgbs.TryGetValue((string)colorant.Attribute("Id") ?? "", out var rgb) ? rgb : "")).ToList()));
        }
    }
}
