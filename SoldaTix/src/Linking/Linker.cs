/*
 * Resolves links between fandeck, formula book and paint databases by reading link files kept in
 * each database's folder: ColorLinks.xml for fandeck colors, ProductLinks.xml for formula book
 * products, and a line-per-GUID CapsureLinks.dat. Every lookup builds a path from a database's
 * Path plus one of the fixed file names, checks existence through the replaceable GetFileUtils
 * delegate, and then reads the XML. The XML is loaded through GetLinkFile or GetColorLinkFile,
 * which cache parsed documents per path for the lifetime of the instance. Fandeck-to-formula-book
 * color mappings are also built lazily into a nested dictionary on first request per fandeck and
 * reused afterwards. Most queries answer with null, an empty list, false or empty strings when a
 * file or matching element is absent, rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using static SoldaTix.Database;
using log4net;
using SoldaTix.ProductLinks;
using SoldaTix.Utility;

namespace SoldaTix.Linking
{
    public class Linker : ILinker
    {
        /// <summary>
        /// Fixed file names combined with a database folder path; all lookups in this class locate
        /// their data only through these three names.
        /// </summary>
        public static readonly string CapsureLinkFileName = "CapsureLinks.dat";
        public static readonly string ColorLinkFileName = "ColorLinks.xml";
        public static readonly string ProductLinkFileName = "ProductLinks.xml";

        /// <summary>
        /// Used to report duplicate formula book parts and duplicate color links found while
        /// building the color link dictionaries.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (Linker));

        /// <summary>
        /// Lazily filled cache keyed by fandeck database, then by formula book part number, mapping
        /// each formula book color (name and number) to the fandeck color that links to it. A
        /// fandeck gets an entry only after its ColorLinks.xml has been read successfully by
        /// CreateColorLinksForFandeck.
        /// </summary>
        private readonly IDictionary<IDatabase, IDictionary<string, IDictionary<ColorLinkItem, ColorLinkItem>>>
            _fandeckColorLinks = new Dictionary
                <IDatabase, IDictionary<string, IDictionary<ColorLinkItem, ColorLinkItem>>>();

        /// <summary>
        /// Parsed XML link files keyed by the exact combined path string; entries are never
        /// removed, so edits to a file on disk after its first load are not seen by this instance.
        /// </summary>
        private readonly Dictionary<string, XDocument> _linkDocuments =
            new Dictionary<string, XDocument>();

        /// <summary>
        /// Separate cache of ColorLinks.xml files deserialized into ColorDesignerIndex objects, so
        /// the same file can be held here and in _linkDocuments at once.
        /// </summary>
        private readonly Dictionary<string, ColorDesignerIndex> _colorLinkDocuments =
            new Dictionary<string, ColorDesignerIndex>();

        /// <summary>
        ///     The file writer utility
        /// </summary>
        public GetFileUtilsDelegate GetFileUtils = () => new FileUtils();

        /// <summary>
        /// Replaceable loader used by GetLinkFile, so callers can supply documents without touching
        /// the file system; defaults to XDocument.Load.
        /// </summary>
        public OpenLinkDocumentDelegate OpenLinkDocument = OpenLinkDocumentFile;

        /// <summary>
        ///     Delegate logic to open a link file to perform real logic
        /// </summary>
        /// <param name="fileNamePath">The file path to open</param>
        /// <returns>The XDocument object</returns>
        private static XDocument OpenLinkDocumentFile(string fileNamePath)
        {
            return XDocument.Load(fileNamePath);
        }

        /// <summary>
        /// Gets the formula book color ID for fandeck color.
        /// </summary>
        /// <param name="fandeckDatabase">The fandeck database.</param>
        /// <param name="formulaBookDatabase">The formula book database.</param>
        /// <param name="colorID">The color ID.</param>
        /// <param name="colorName">Name of the color.</param>
        /// <returns>The linked formula book color ID, or null if there is no link</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "3-#GetColorLinkFile(System.String)"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public string GetFormulaBookColorIDForFandeckColor(IDatabase fandeckDatabase, IDatabase formulaBookDatabase,
            string colorID,
            string colorName)
        {
            // The null checks cover the fandeck, color ID and name; formulaBookDatabase is
            // dereferenced later without a check.
            if (fandeckDatabase == null)
            {
                throw new ArgumentNullException("fandeckDatabase");
            }
            if (colorID == null)
            {
                throw new ArgumentNullException("colorID");
            }
            if (colorName == null)
            {
                throw new ArgumentNullException("colorName");
            }
            // Rejects any database that fails this part-type check before any file access happens.
            if (!fandeckDatabase.IsDatabaseTypeOfPart("706"))
            {
                throw new ArgumentException("Not a fandeck");
            }

            var colorLinkFileNamePath = Path.Combine(fandeckDatabase.Path, ColorLinkFileName);

            // A fandeck with no color link file has no links, which is reported as null rather
            // than an error.
            if (!GetFileUtils.Invoke().FileExist(colorLinkFileNamePath))
            {
                return null;
            }

            var doc = GetLinkFile(colorLinkFileNamePath);

            // Each First() call throws InvalidOperationException when no element matches, so a
            // missing fandeck, color or link all end in the catch below and yield null.
            try
            {
                // Picks the Fandeck element whose part_number equals this fandeck's Part,
                // searching under Root/Fandecks.
                var fandeckElement =
                    doc.Root.Element("Fandecks").Elements("Fandeck")
                        .Where(c => c.GetAttributeValue("part_number").Equals(fandeckDatabase.Part))
                        .First();

                if (fandeckElement == null) return null;

                // A color matches only when both its name and number attributes equal the
                // arguments exactly, case included.
                var colorElement =
                    fandeckElement.Element("ColorsIndex").Elements("Color")
                        .Where(c => c.GetAttributeValue("name").Equals(colorName) && c.GetAttributeValue("number").Equals(colorID))
                        .First();

                // Among the color's Link elements, the one whose ID is the formula book's Part
                // carries the formula book color number in LinkToNumber.
                var linkElement = colorElement.Elements("Link").Where(l => l.GetAttributeValue("ID").Equals(formulaBookDatabase.Part)).First();

                return linkElement.GetAttributeValue("LinkToNumber");
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public string GetFormulaBookProductLineNameForPaintDatabaseProductLine(IDatabase formulaBookDatabase,
            IDatabase paintDatabase,
            string paintDatabaseProductLine)
        {
            // Product links are read from the formula book's folder, not the paint database's.
            var linkFileName = Path.Combine(formulaBookDatabase.Path, ProductLinkFileName);

            if (!GetFileUtils.Invoke().FileExist(linkFileName))
            {
                return null;
            }

            // Walks every Product element and each of its ProductLink children, keeping pairs
            // whose link points at this paint database (ID equals Part) with LinkToName equal to
            // the given line, and returns the owning Product's name. The first match in document
            // order wins; no match gives null.
            return
                GetLinkFile(linkFileName).Root().Descendants("Product")
                    .SelectMany(productElement => productElement.Elements("ProductLink"),
                        (productElement, productLink) => new {productElement, productLink})
                    .Where(
                        a =>
                            a.productLink.GetAttributeValue("ID").Equals(paintDatabase.Part) &&
                            a.productLink.GetAttributeValue("LinkToName").Equals(paintDatabaseProductLine))
                    .Select(a => a.productElement.GetAttributeValue("name"))
                    .FirstOrDefault();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public IEnumerable<Guid> GetLinkedCapsureFandeckGuids(String databasePath)
        {
            var fandecks = new List<Guid>();
            // Each non-empty line of the file is expected to hold one GUID.
            var filePath = Path.Combine(databasePath, CapsureLinkFileName);

            if (!GetFileUtils.Invoke().FileExist(filePath))
            {
                // A missing file yields an empty list, not null.
                return fandecks;
            }
            var fileLines = File.ReadAllLines(filePath);

            // Lines are trimmed before parsing; a line that is not a valid GUID makes the Guid
            // constructor throw a FormatException, which is not caught here.
            fandecks.AddRange(fileLines.Where(line => !StringUtils.IsEmpty(line)).Select(line => new Guid(line.Trim())));

            return fandecks;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public List<ILinkColorResult> GetLinkedFormulaBookColorsFromFandeck(IDatabase fandeck,
            IColorItem fandeckColorItem)
        {
            // Existence is tested with File.Exists directly rather than through GetFileUtils.
            var pathFilename = Path.Combine(fandeck.Path, ColorLinkFileName);

            if (!File.Exists(pathFilename))
            {
                // Returns null when the fandeck has no color link file, but an empty list when the
                // file exists and the color or its fandeck entry is not found.
                return null;
            }

            var doc = GetLinkFile(pathFilename);

            var linkedColors = new List<ILinkColorResult>();

            //1 - Get all links to ALL formulaBooks
            try
            {
                // Locates the fandeck by part_number, then the color whose name and number equal
                // the item's; either First() throws when nothing matches, which is caught below.
                var colorElement =
                    doc.Root.Element("Fandecks").Elements("Fandeck").Where(f => f.GetAttributeValue("part_number").Equals(fandeck.Part)).First()
                        .Element("ColorsIndex").Elements("Color").Where(c => c.GetAttributeValue("name").Equals(fandeckColorItem.Name) && c.GetAttributeValue("number").Equals(fandeckColorItem.Number)).First();

                // Yields one result per Link element of the color, covering links to every formula
                // book, each carrying the link's ID, LinkToName and LinkToNumber.
                linkedColors.AddRange(colorElement.Elements("Link").Select(
                    linkElement =>
                        new LinkColorResult(linkElement.GetAttributeValue("ID"), linkElement.GetAttributeValue("LinkToName"),
                            linkElement.GetAttributeValue("LinkToNumber"))));
            }
            catch (InvalidOperationException)
            {
                //This means we didnt find the link, doesnt matter in this case, we di a Fist() call
            }

            return linkedColors;
        }

        /// <summary>
        /// Maps a paint database product name to the formula book product that links to it, falling
        /// back to the given name whenever no mapping can be found.
        /// </summary>
        public string GetLinkedFormulaBookProduct(IDatabase formulaBook, string paintDatabaseProduct)
        {
            // If the paint database product is null then just return null
            if (paintDatabaseProduct == null)
            {
                return null;
            }

            // Get the name of our link file
            var pathName = Path.Combine(formulaBook.Path, ProductLinkFileName);

            // If the link file doesnt exist
            if (!GetFileUtils.Invoke().FileExist(pathName))
            {
                // Just return the name we were given
                return paintDatabaseProduct;
            }

            //1 - Get all Link elements for our paintDatabaseProduct
            var links =
                GetLinkFile(pathName)
                    .Root()
                    .Descendants("ProductLink")
                    .Where(l => l.GetAttributeValue("LinkToName").Equals(paintDatabaseProduct))
                    .Select(l => l.Parent);

            // If we found no links
            if (!links.Any())
            {
                // The query is deferred, so Any() and First() each run it over the cached
                // document.
                return paintDatabaseProduct;
            }
            // The parent of a ProductLink is its Product element, whose name attribute is the
            // formula book product name; matches are on LinkToName alone, so links from any paint
            // database count and the first in document order wins.
            var nameAttribute = links.First().Attribute("name");
            if (nameAttribute != null)
            {
                return nameAttribute.Value;
            }

            return paintDatabaseProduct;
        }

        /// <summary>
        /// Reverse of GetFormulaBookProductLineNameForPaintDatabaseProductLine: from a formula book
        /// product line name to the linked paint database line name.
        /// </summary>
        public string GetLinkedProductLineName(IDatabase sourceFormulaBook,
            IDatabase linkedPaintDatabase, string formulaBookProductLine)
        {
            // A missing product link file yields null.
            var pathname = Path.Combine(sourceFormulaBook.Path, ProductLinkFileName);

            if (!GetFileUtils.Invoke().FileExist(pathname))
            {
                return null;
            }

            // Filters Product elements by name, then their ProductLink children by ID equal to the
            // paint database Part, and returns that link's LinkToName; the first match in document
            // order wins, and no match gives null.
            return
                GetLinkFile(pathname).Root().Descendants("Product").Where(
                    productElements =>
                        productElements.GetAttributeValue("name").Equals(formulaBookProductLine))
                    .SelectMany(productElements => productElements.Elements("ProductLink"),
                        (productElements, productLink) => new {productElements, productLink})
                    .Where(
                        a => a.productLink.GetAttributeValue("ID").Equals(linkedPaintDatabase.Part))
                    .Select(a => a.productLink.GetAttributeValue("LinkToName")).FirstOrDefault();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public List<ILinkProductResult> GetLinkedProductsFromFormulaBook(IDatabase formulabook, string productName)
        {
            // The returned list is never null; it stays empty when the file is missing or nothing
            // matches.
            var linkedProducts = new List<ILinkProductResult>();

            //Get our link file
            var pathName = Path.Combine(formulabook.Path, ProductLinkFileName);

            //If the link file exists
            if (GetFileUtils.Invoke().FileExist(pathName))
            {
                //Load the link file
                var linkDoc = GetLinkFile(pathName);
                // The try covers only the query and loop; when the catch is reached, whatever was
                // already added is returned.
                try
                {
                    // Every Product with this name is scanned, so duplicated product entries each
                    // contribute their links.
                    var products =
                        linkDoc.Root().Descendants("Product").Where(f => f.GetAttributeValue("name").Equals(productName));

                    foreach (var product in products)
                    {
                        foreach (var linkElement in product.Elements("ProductLink"))
                        {
                            // One result per ProductLink, pairing the link's ID (the paint
                            // database part) and LinkToName with the formula book product name.
                            linkedProducts.Add(
                                new LinkProductResult(linkElement.GetAttributeValue("ID"),
                                    productName,
                                    linkElement.GetAttributeValue("LinkToName")));
                        }
                    }
                }
                catch (InvalidOperationException)
                {
                    return linkedProducts;
                }
            }

            return linkedProducts;
        }

        /// <summary>
        ///     Determine whether the specified paint database product is linked.
        /// </summary>
        /// <param name="formulaBooks">The formula books.</param>
        /// <param name="paintDatabase">The paint database.</param>
        /// <param name="paintProduct">The paint product.</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public bool IsPaintDatabaseProductLinked(IList<IDatabase> formulaBooks, IDatabase paintDatabase,
            string paintProduct)
        {
            // Narrows the formula books to those whose PaintDBIndex lists this paint database;
            // those books are known to have a product link file, since the part number list comes
            // back empty otherwise.
            var linkedFormulaBooks = GetFormulaBooksLinkedToPaintDatabase(formulaBooks, paintDatabase);
            // No linked formula book means the product cannot be linked.
            if (linkedFormulaBooks.Count == 0) return false;

            // For each linked book, looks for a ProductLink pointing at this paint database (ID
            // equals Part) whose LinkToName equals the product; Any() stops at the first book that
            // has one. Example: books A and B both list the paint database, and only B links the
            // product, so the result is true after checking B.
            return linkedFormulaBooks
                .Select(linkedFormulaBook => Path.Combine(linkedFormulaBook.Path, ProductLinkFileName))
                .Select(linkFilePath => GetLinkFile(linkFilePath).Root())
                .Select(
                    root =>
                        root.Descendants("ProductLink")
                            .Where(
                                l => l.GetAttributeValue("ID").Equals(paintDatabase.Part) &&
                                     l.GetAttributeValue("LinkToName").Equals(paintProduct))
                            .Select(l => l.Parent))
                .Any(linkedProducts => linkedProducts.Any());
        }

        private XDocument GetLinkFile(string pathName)
        {
            // A cached document is returned even if the file has since been deleted.
            if (_linkDocuments.ContainsKey(pathName))
            {
                return _linkDocuments[pathName];
            }

            // Missing files are not cached, so a file that appears later is loaded on the next
            // call; the caller gets null meanwhile.
            if (!GetFileUtils.Invoke().FileExist(pathName))
            {
                return null;
            }

            var doc = OpenLinkDocument(pathName);

            // Stored under the exact path string, so two spellings of the same path are loaded and
            // cached separately.
            _linkDocuments[pathName] = doc;

            return doc;
        }

        /// <summary>
        /// Same caching rules as GetLinkFile, but the file is deserialized into a
        /// ColorDesignerIndex object instead of being parsed into an XDocument.
        /// </summary>
        private ColorDesignerIndex GetColorLinkFile(string pathName)
        {
            if (_colorLinkDocuments.ContainsKey(pathName))
            {
                return _colorLinkDocuments[pathName];
            }

            if (!GetFileUtils.Invoke().FileExist(pathName))
            {
                return null;
            }

            var colorLinkFile = XmlSerializationHelper.Deserialize<ColorDesignerIndex>(pathName);

            _colorLinkDocuments[pathName] = colorLinkFile;

            return colorLinkFile;
        }

        /// <summary>
        ///     Determines which formula books are linked to a fan deck
        /// </summary>
        /// <param name="fandeckPath">The full path to the fan deck</param>
        /// <returns>A list of part numbers representing linked formula books</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public List<string> GetFormulaBooksForFandeck(string fandeckPath)
        {
            // A null path throws here; a missing link file simply leaves the result empty because
            // GetLinkFile returns null.
            if (fandeckPath == null) throw new ArgumentNullException("fandeckPath");

            var formulaBooks = new List<string>();
            var doc = GetLinkFile(Path.Combine(fandeckPath, ColorLinkFileName));

            if (doc != null)
            {
                // Element() takes only the first Fandeck element, so formula books listed under
                // later fandeck entries in the same file are not included.
                formulaBooks.AddRange(
                    doc.Root.Element("Fandecks").Element("Fandeck").Element("FormulaBookIndex").Elements("FormulaBook")
                        .Select(formulaBookElement => formulaBookElement.GetAttributeValue("part_number")));
            }

            return formulaBooks;
        }

        /// <summary>
        ///     Gets the linked paint database part numbers for formula book.
        /// </summary>
        /// <param name="formulaBookPath">The formula book path.</param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public List<string> GetLinkedPaintDatabasePartNumbersForFormulaBook(string formulaBookPath)
        {
            // Same pattern as GetFormulaBooksForFandeck, but it reads the formula book's
            // ProductLinks.xml.
            if (formulaBookPath == null) throw new ArgumentNullException("formulaBookPath");

            var paintDatabases = new List<string>();
            var productLinkFileNamePath = Path.Combine(formulaBookPath, ProductLinkFileName);

            if (!GetFileUtils.Invoke().FileExist(productLinkFileNamePath))
            {
                return paintDatabases;
            }

            var doc = GetLinkFile(productLinkFileNamePath);

            // Only the first FormulaBook element's PaintDBIndex is read; each PaintDB part_number
            // becomes one entry, duplicates included.
            paintDatabases.AddRange(
                doc.Root.Element("FormulaBooks").Element("FormulaBook").Element("PaintDBIndex").Elements("PaintDB")
                    .Select(paintDBElement => paintDBElement.GetAttributeValue("part_number")));

            return paintDatabases;
        }

        /// <summary>
        ///     Gets a list of fandeck databases that are linked to this formula book.
        /// </summary>
        /// <param name="allFandecks">all fandecks.</param>
        /// <param name="formulaBook">The formula book.</param>
        /// <returns>A list of fan decks linked to this formula book</returns>
        public List<IDatabase> GetFandecksLinkedToFormulaBook(IList<IDatabase> allFandecks, IDatabase formulaBook)
        {
            // A fandeck is added once for every matching part number in its file, so a formula
            // book listed twice makes that fandeck appear twice.
            var fandecks = new List<IDatabase>();

            foreach (var fandeck in allFandecks)
            {
                // Reads each fandeck's ColorLinks.xml through the cache; a fandeck without the
                // file contributes nothing.
                var formulaBooks = GetFormulaBooksForFandeck(fandeck.Path);

                foreach (var partNumer in formulaBooks)
                {
                    if (partNumer.Equals(formulaBook.Part))
                    {
                        fandecks.Add(fandeck);
                    }
                }
            }

            return fandecks;
        }

        /// <summary>
        ///     Gets a list of formula book databases that are linked to this paint database.
        /// </summary>
        /// <param name="allFormulaBooks">The list of all formula books</param>
        /// <param name="paintDatabase">The paint database.</param>
        /// <returns>A list of formula books that have a link with this paint database</returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public IList<IDatabase> GetFormulaBooksLinkedToPaintDatabase(IList<IDatabase> allFormulaBooks,
            IDatabase paintDatabase)
        {
            // A formula book is added once per PaintDB entry equal to the paint database Part, so
            // repeated entries repeat the book in the result.
            var linkedFormulaBooks = new List<IDatabase>();

            foreach (var formulaBook in allFormulaBooks)
            {
                var paintDatabases = GetLinkedPaintDatabasePartNumbersForFormulaBook(formulaBook.Path);

                // The lambda below captures this local, which holds the formula book of the
                // current iteration.
                var formulaBookCpy = formulaBook;

                linkedFormulaBooks.AddRange(
                    paintDatabases.Where(
                        paintDatabasePartNumber => paintDatabasePartNumber.Equals(paintDatabase.Part))
                        .Select(paintDatabasePartNumber => formulaBookCpy));
            }

            return linkedFormulaBooks;
        }

        /// <summary>
        ///     Ares the fandecks linked to formula book.
        /// </summary>
        /// <param name="allFandecks">all fandecks.</param>
        /// <param name="formulaBook">The formula book.</param>
        /// <returns></returns>
        public bool IsFandecksLinkedToFormulaBook(List<IDatabase> allFandecks, IDatabase formulaBook)
        {
            // Builds the full list of linked fandecks and only tests whether it is non-empty.
            return GetFandecksLinkedToFormulaBook(allFandecks, formulaBook).Count > 0;
        }

        /// <summary>
        /// Determine if the specified color is linked in the linked color collection
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="colorCollectionItem">The color collection item.</param>
        /// <param name="allFandecks">All fandecks.</param>
        /// <returns>True represents the color is linked in the linked color collection</returns>
        public bool IsColorLinkedInLinkedColorCollection(IDatabase database, IColorCollectionItem colorCollectionItem,
            List<IDatabase> allFandecks)
        {
            if (database == null) throw new ArgumentNullException("database");
            if (colorCollectionItem == null) throw new ArgumentNullException("colorCollectionItem");

            // Collects every color number from the chosen color link file; only the number is
            // compared, not the name or any link.
            var partNumbers = new List<string>();
            // Stays empty for database types other than Fandeck and FormulaBook, and for a formula
            // book when no linked fandeck's Name equals the item's ColorCollection.
            string colorLinkPath = string.Empty;
            if (database.Type == EDatabaseType.Fandeck)
            {
                colorLinkPath = Path.Combine(database.Path, ColorLinkFileName);
            }
            else if (database.Type == EDatabaseType.FormulaBook)
            {
                // Returns false early when no fandeck lists this formula book; the loop below then
                // scans the same linked fandecks again.
                if (!IsFandecksLinkedToFormulaBook(allFandecks, database))
                {
                    return false;
                }

                foreach (var fandeck in GetFandecksLinkedToFormulaBook(allFandecks, database))
                {
                    // The first linked fandeck whose Name equals the item's ColorCollection
                    // supplies the color link file.
                    if (fandeck.Name == colorCollectionItem.ColorCollection)
                    {
                        colorLinkPath = Path.Combine(fandeck.Path, ColorLinkFileName);
                        break;
                    }
                }
            }

            // Existence is checked through GetFileUtils before GetLinkFile is called.
            if (!GetFileUtils.Invoke().FileExist(colorLinkPath))
            {
                return false;
            }

            var xDoc = GetLinkFile(colorLinkPath);

            // Reads colors from the first Fandeck element only.
            partNumbers.AddRange(
                xDoc.Root.Element("Fandecks").Element("Fandeck").Element("ColorsIndex").Elements("Color").
                    Select(colorElement => colorElement.GetAttributeValue("number")));

            // Numbers are compared case-insensitively. Example: a file number "ab12" matches an
            // item number "AB12".
            return partNumbers.Any(partNumber => partNumber.Equals(colorCollectionItem.Number, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Determine if the specified color is linked in the linked color collection
        /// </summary>
        /// <param name="database">The database.</param>
        /// <param name="colorItem">The color collection item.</param>
        /// <param name="allFandecks">All fandecks.</param>
        /// <returns>True represents the color is linked in the linked color collection</returns>
        public bool IsColorLinkedInLinkedColorCollection(IDatabase database, IColorItem colorItem,
            List<IDatabase> allFandecks)
        {
            if (database == null) throw new ArgumentNullException("database");
            if (colorItem == null) throw new ArgumentNullException("colorItem");

            // The path is chosen exactly as in the IColorCollectionItem overload; the difference
            // lies in how the file is read and matched.
            string colorLinkPath = string.Empty;
            if (database.Type == EDatabaseType.Fandeck)
            {
                colorLinkPath = Path.Combine(database.Path, ColorLinkFileName);
            }
            else if (database.Type == EDatabaseType.FormulaBook)
            {
                if (!IsFandecksLinkedToFormulaBook(allFandecks, database))
                {
                    return false;
                }

                foreach (var fandeck in GetFandecksLinkedToFormulaBook(allFandecks, database))
                {
                    if (fandeck.Name == colorItem.ColorCollection)
                    {
                        colorLinkPath = Path.Combine(fandeck.Path, ColorLinkFileName);
                        break;
                    }
                }
            }

            // Uses the deserialized index rather than the XDocument cache; a null result, such as
            // from a missing file, leads to false.
            var xDoc = GetColorLinkFile(colorLinkPath);

            // Looks only at the first fandeck entry. A color counts as linked when its name and
            // number equal the item's exactly and one of its links has an ID equal to the given
            // database's Part, which for a fandeck database means a link carrying the fandeck's
            // own part.
            if (xDoc != null &&
                xDoc.Fandecks.FandeckList.First().ColorsIndex.Colors.Any(
                    color =>
                        color.name == colorItem.Name && color.number == colorItem.Number &&
                        GetListLinkedFormulaBookParts(color.Links).Any(element => element == database.Part)))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the IDs of the given links, skipping links whose ID is null.
        /// </summary>
        private IEnumerable<string> GetListLinkedFormulaBookParts(IEnumerable<Link> linkElements)
        {
            return linkElements.Where(linkElement => linkElement.ID != null)
                .Select(linkElement => linkElement.ID);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public void GetFandeckLinkToNumberForFormulaBookNumber(IDatabase fandeck, IDatabase formulaBook,
            IColorItem colorItem,
            out string fandeckColorID, out string fandeckColorName)
        {
            // Unpacks the color item's name and number and delegates to the string overload.
            GetFandeckLinkToNumberForFormulaBookNumber(fandeck, formulaBook, colorItem.Name, colorItem.Number,
                out fandeckColorID, out fandeckColorName);
        }

        [SuppressMessage("Microsoft.Design", "CA1030:UseEventsWhereAppropriate"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        public void GetFandeckLinkToNumberForFormulaBookNumber(IDatabase fandeck, IDatabase formulaBook,
            string colorName, string colorNumber,
            out string fandeckColorID, out string fandeckColorName)
        {
            // Builds the mapping for this fandeck on first use. If the fandeck has no color link
            // file, no entry is stored, so the build is attempted again on every call.
            if (!_fandeckColorLinks.ContainsKey(fandeck))
            {
                CreateColorLinksForFandeck(fandeck);
            }

            // The second check is needed because the build may have stored nothing, or the fandeck
            // may not list this formula book part.
            if (_fandeckColorLinks.ContainsKey(fandeck) && _fandeckColorLinks[fandeck].ContainsKey(formulaBook.Part))
            {
                var formulaBookColorDictionary = _fandeckColorLinks[fandeck][formulaBook.Part];

                // The lookup key is a new object, so a match depends on ColorLinkItem comparing
                // equal by its Name and Number values.
                var key = new ColorLinkItem {Name = colorName, Number = colorNumber};

                if (formulaBookColorDictionary.ContainsKey(key))
                {
                    // The stored value is the fandeck color that links to the given formula book
                    // color.
                    var fandeckColor = formulaBookColorDictionary[key];
                    fandeckColorID = fandeckColor.Number;
                    fandeckColorName = fandeckColor.Name;
                    return;
                }
            }

            // Empty strings, not null, signal that no link was found.
            fandeckColorID = "";
            fandeckColorName = "";
        }

        private void CreateColorLinksForFandeck(IDatabase fandeck)
        {
            // File.Exists is used here directly rather than GetFileUtils.
            var colorLinkFilePath = Path.Combine(fandeck.Path, ColorLinkFileName);

            if (!File.Exists(colorLinkFilePath))
            {
                return;
            }

            var doc = GetLinkFile(colorLinkFilePath);

            // Takes part numbers from FormulaBook elements anywhere in the document, so entries
            // from every fandeck section are included.
            var partNumbers =
                doc.Root().Descendants("FormulaBook")
                    .Select(l => l.GetAttributeValue("part_number"));

            var combinedDictionary =
                new Dictionary<string, IDictionary<ColorLinkItem, ColorLinkItem>>();

            foreach (var partNumber in partNumbers)
            {
                // The dictionary is built before the Add, so a duplicate part number is fully
                // processed and then rejected.
                var colorsDictionary = CreateDictionaryForLinkedFormulaBook(doc, partNumber);
                try
                {
                    // Dictionary.Add throws ArgumentException when a part number repeats; it is
                    // logged and rethrown, and the fandeck is not cached, so later calls hit the
                    // same error.
                    combinedDictionary.Add(partNumber, colorsDictionary);
                }
                catch (Exception e)
                {
                    Log.Error(
                        string.Format(
                            "Color Linking Error on formula book part: {0}. Verify part is unique in colorlinks.xml file.",
                            partNumber), e);
                    throw;
                }
            }
            // Stored only after every part was added, so a failure leaves no partial entry behind.
            _fandeckColorLinks.Add(fandeck, combinedDictionary);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        private static IDictionary<ColorLinkItem, ColorLinkItem> CreateDictionaryForLinkedFormulaBook(
            XDocument doc, string partNumber)
        {
            // Keys are formula book colors and values are fandeck colors, which is the direction
            // GetFandeckLinkToNumberForFormulaBookNumber looks them up.
            var colorsDictionary = new Dictionary<ColorLinkItem, ColorLinkItem>();

            //1 - Get all links to ALL formulaBooks
            foreach (var linkElement in doc.Root().Descendants("Link").Where(l => l.GetAttributeValue("ID").Equals(partNumber)))
            {
                var formulaBookColor = new ColorLinkItem
                {
                    Name = linkElement.GetAttributeValue("LinkToName"),
                    Number = linkElement.GetAttributeValue("LinkToNumber")
                };

                // The Link's parent is the fandeck Color element, whose name and number identify
                // the fandeck color.
                var fandeckColor = new ColorLinkItem
                {
                    Name = linkElement.Parent.GetAttributeValue("name"),
                    Number = linkElement.Parent.GetAttributeValue("number")
                };

                // The first link to a formula book color wins. Example: fandeck colors A/1 and B/2
                // both link to formula book color X/10, so X/10 maps to A/1 and a warning is
                // logged for B/2's link.
                if (!colorsDictionary.ContainsKey(formulaBookColor))
                {
                    colorsDictionary.Add(formulaBookColor, fandeckColor);
                }
                else
                {
                    Log.Warn(string.Format("The ColorLinks.xml file for {0} is attempting to add duplicate Formula Book items Name[{1}] Number[{2}]", partNumber, formulaBookColor.Name, formulaBookColor.Number));
                }
            }

            return colorsDictionary;
        }
    }
}
