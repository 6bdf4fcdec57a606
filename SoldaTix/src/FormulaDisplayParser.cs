/*
 * Reads FormulaDisplay.xml from a database folder to get its pigments and display colors, its
 * colorant set name, and the IDs of colorants marked out of stock. Each call loads and parses the
 * file again through GetFormulaDisplayDoc, which returns null when the file is absent. Callers
 * handle that null differently: an empty list, a name built from the database, or an exception.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using SoldaTix.Utility;
using System.Xml.Linq;
using SoldaTix.Formulation;

namespace SoldaTix
{
    public class FormulaDisplayParser
    {
        private const string FormulaDisplayFile = "FormulaDisplay.xml";

        public virtual List<IColorant> GetColorantsFromFile(IDatabase database)
        {
            var colorantList = new List<IColorant>();
            var formulaDisplayDoc = GetFormulaDisplayDoc(database.Path);
            if (formulaDisplayDoc == null)
            {
                return colorantList;
            }

            // Expects a root with an AvailablePigments element whose Pigment children each have an
            // ID attribute and an RGB child holding an HTML color string. That same string is kept
            // as the colorant's ARGB text.
            colorantList.AddRange((from pigment in formulaDisplayDoc.Root.Element("AvailablePigments").Elements("Pigment")
                                  let id = XElementUtils.GetAttributeValue(pigment, "ID")
                                  let rgbStr = XElementUtils.GetChildValue(pigment, "RGB")
                                  let color = ColorTranslator.FromHtml(rgbStr)
                                  let argb = rgbStr
                                  select new Colorant(id, color, argb)));
            return colorantList;
        }

        public string GetColorantSetName(IDatabase database)
        {
            var formulaDisplayDoc = GetFormulaDisplayDoc(database.Path);
            if (formulaDisplayDoc == null || formulaDisplayDoc.Root == null)
            {
                // With no file, the name is built as "Name (Part)" from the database. A file
                // without a ColorantSetName element gives an empty string instead.
                return CreateColorantSetNameFromDatabase(database);
            }
            var colorantSetElement = formulaDisplayDoc.Root.Element("ColorantSetName");
            if (colorantSetElement == null)
            {
                return "";
            }
            var colorantSetName = colorantSetElement.Value.Trim();
	        return colorantSetName;
        }

        public static IEnumerable<string> GetOutOfStockColorants(string databasePath)
        {
            var formulaDisplayDoc = GetFormulaDisplayDoc(databasePath);
            if (formulaDisplayDoc == null || formulaDisplayDoc.Root == null)
            {
                throw new ApplicationException("Invalid FormulaDisplay.xml");
            }

	        // Takes every child of AvailablePigments, whatever its name, and yields the ID of each
	        // one whose InStock text StringUtils.ToBool reads as false. The query is lazy and runs
	        // only when the result is enumerated.
	        return
		        formulaDisplayDoc.Element("FormulaDisplay")
			        .Element("AvailablePigments")
			        .Elements()
			        .Where(colorant => !StringUtils.ToBool(colorant.Element("InStock").Value))
			        .Select(colorant => colorant.Attribute("ID").Value);
        }

        private static string CreateColorantSetNameFromDatabase(IDatabase database)
        {
            return string.Format("{0} ({1})", database.Name, database.Part);
        }

        public bool HasFormulaDisplayFile(IDatabase database)
        {
            var fileName = Path.Combine(database.Path, FormulaDisplayFile);
            return File.Exists(fileName);
        }

        private static XDocument GetFormulaDisplayDoc(string databasePath)
        {
            var fileUtils = new FileUtils();
            var fileName = fileUtils.PathCombine(databasePath, FormulaDisplayFile);
            if (!fileUtils.FileExist(fileName))
            {
                return null;
            }

            // The text is read through FileUtils and then parsed, so malformed XML throws here
            // rather than returning null.
            return XDocument.Parse(fileUtils.ReadAllText(fileName));
        }
    }
}
