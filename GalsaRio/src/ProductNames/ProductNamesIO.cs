/*
 * Reads and writes a database's product name list, each entry holding four menu options and a
 * product name. Entries come from ProductNames.xml in the database folder, falling back to the
 * subclass's database load when the file yields none. The loaded list is kept in ProductOptions,
 * which SaveAsCSV and the parameterless SaveAsXML write out. SaveAsXML writes the element layout
 * LoadFromXML reads, so a saved file loads back. Subclasses supply the database load and the part
 * number, name, version and file type written into headers.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoldaTix.ProductNames;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;

namespace GalsaRio.ProductNames
{
    public abstract class ProductNamesIO : IProductNamesIO
    {
        public string DatabasePath { get; private set; }

        public const string ProductNamesXML = "ProductNames.xml";

        /// <summary>
        /// A missing XML file and one with no ProductName elements both give an empty list and so
        /// trigger the database load; the result replaces the stored ProductOptions.
        /// </summary>
        public virtual List<SoldaTix.ProductOptions.ProductOptions> Load(bool isGetFromSQL)
        {
            ProductOptions = LoadFromXML();

            if (ProductOptions.Count == 0)
            {
                ProductOptions = LoadFromDatabase();
            }
            return ProductOptions;
        }

        
        public abstract List<SoldaTix.ProductOptions.ProductOptions> LoadFromDatabase();

        public abstract string PartNumber { get; }
        public abstract string Name { get; }
        public abstract string Version { get; }
        public abstract string FileType { get; }

        protected List<SoldaTix.ProductOptions.ProductOptions> ProductOptions = new List<SoldaTix.ProductOptions.ProductOptions>();
        /// <summary>
        /// The field initializer calls the static CreateFileUtils delegate for each instance, so
        /// assigning a new delegate affects only instances constructed afterwards.
        /// </summary>
        protected readonly IFileUtils FileUtils = CreateFileUtils();
        public static System.Func<IFileUtils> CreateFileUtils = () => new FileUtils();

        protected ProductNamesIO(string databasePath)
        {
            DatabasePath = databasePath;
        }

        /// <summary>
        /// Returns a fresh list from the database without replacing the stored ProductOptions.
        /// </summary>
        public List<SoldaTix.ProductOptions.ProductOptions> Reset()
        {
            return LoadFromDatabase();
        }

        public List<SoldaTix.ProductOptions.ProductOptions> LoadFromXML()
        {
            return LoadFromXML(DatabasePath);
        }
        
        /// <summary>
        /// Returns an empty list when ProductNames.xml is absent from the directory.
        /// </summary>
        public static List<SoldaTix.ProductOptions.ProductOptions> LoadFromXML(string directory)
        {
            var newProductOptions = new List<SoldaTix.ProductOptions.ProductOptions>();
            var xmlFile = Path.Combine(directory, ProductNamesXML);

            if (!File.Exists(xmlFile))
            {
                return newProductOptions;
            }

            // Each ProductName element must have Option children with ID 1 to 4; First throws
            // InvalidOperationException when one is missing. The option values are passed in ID
            // order, followed by the Name attribute.
            var nodes = SoldaTix.Utility.Extensions.Root(System.Xml.Linq.XDocument.Load(xmlFile)).Descendants("ProductName")
                .Select(productNameElement => new {productNameElement, option1Node = productNameElement.Elements("Option").Where(c => (string) c.Attribute("ID") == "1").First()})
                .Select(b => new {b, option2Node = b.productNameElement.Elements("Option").Where(c => (string)c.Attribute("ID") == "2").First() })
                .Select(b => new {b, option3Node = b.b.productNameElement.Elements("Option").Where(c => (string)c.Attribute("ID") == "3").First() })
                .Select(b => new {b, option4Node = b.b.b.productNameElement.Elements("Option").Where(c => (string)c.Attribute("ID") == "4").First() })
                .Select(b => new SoldaTix.ProductOptions.ProductOptions(b.b.b.b.option1Node.Value, b.b.b.option2Node.Value, b.b.option3Node.Value, b.option4Node.Value, b.b.b.b.productNameElement.GetAttributeValue("Name")));

            foreach (var node in nodes)
            {
                newProductOptions.Add(node);
            }

            return newProductOptions;
        }

        /// <summary>
        /// Overwrites MRDC_ProductNames.csv with a header of name, part number, version and path,
        /// then a column row, then one line per stored entry; it returns the file path.
        /// </summary>
        public string SaveAsCSV()
        {
            var fileName = FileUtils.PathCombine(DatabasePath, "MRDC_ProductNames.csv");
            using (TextWriter writer = new StreamWriter(fileName))
            {
                writer.WriteLine("{0},{1},{2},{3}", Name, PartNumber, Version, DatabasePath);
                writer.WriteLine("Menu1,Menu2,Menu3,Menu4,ProductName");
                ProductOptions.ForEach(o => writer.WriteLine(o.ToCommaSeperatedString()));
            }
            return fileName;
        }

        /// <summary>
        /// Writes a ProductNames root element carrying the part number, name, version and file
        /// type, with one ProductName element per entry holding Option elements with IDs 1 to 4.
        /// </summary>
        public string SaveAsXML(IList<SoldaTix.ProductOptions.ProductOptions> productOptions, bool option2IsProductName)
        {
            var fileName = FileUtils.PathCombine(DatabasePath, ProductNamesXML);

            var doc = new System.Xml.XmlDocument();
            var productNamesElement = doc.CreateElement("ProductNames");
            productNamesElement.SetAttribute("part_number", PartNumber);
            productNamesElement.SetAttribute("name", Name);
            productNamesElement.SetAttribute("version", Version);
            productNamesElement.SetAttribute("filetype", FileType);


            foreach (var option in productOptions)
            {
                var productNameElement = doc.CreateElement("ProductName");
                // With option2IsProductName set, an entry with Option2 "Gloss" is saved under the
                // name "Gloss"; an empty or null Option2 falls back to ProductName.
                productNameElement.SetAttribute("Name", option2IsProductName && !string.IsNullOrEmpty(option.Option2) ? option.Option2 : option.ProductName);
                var opt1 = doc.CreateElement("Option");
                opt1.SetAttribute("ID", "1");
                opt1.InnerText = option.Option1;

                var opt2 = doc.CreateElement("Option");
                opt2.SetAttribute("ID", "2");
                opt2.InnerText = option.Option2;

                var opt3 = doc.CreateElement("Option");
                opt3.SetAttribute("ID", "3");
                opt3.InnerText = option.Option3;

                var opt4 = doc.CreateElement("Option");
                opt4.SetAttribute("ID", "4");
                // A null Option4 is written as an empty string.
                opt4.InnerText = option.Option4.EmptyStringIfNull();

                productNameElement.AppendChild(opt1);
                productNameElement.AppendChild(opt2);
                productNameElement.AppendChild(opt3);
                productNameElement.AppendChild(opt4);

                productNamesElement.AppendChild(productNameElement);
            }
            doc.AppendChild(productNamesElement);
            doc.Save(fileName);
            // The message reports how many entries were saved and the file path, using the
            // RecordsSaved resource format.
            return string.Format(Properties.Strings.RecordsSaved, productOptions.Count(), fileName);
        }

        public string SaveAsXML(bool option2IsProductName)
        {
            return SaveAsXML(ProductOptions, option2IsProductName);
        }

        /// <summary>
        /// The path that SaveAsXML writes and LoadFromXML reads.
        /// </summary>
        protected string XMLFile => FileUtils.PathCombine(DatabasePath, ProductNamesXML);
    }
}
