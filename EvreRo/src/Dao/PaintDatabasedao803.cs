/*
 * Reads one paint database's options.xml menu tree and delimiter.xml, and answers UI lookups from
 * them: categories, filtered options, can sizes, bases, illuminants and source metadata. Every
 * lookup starts from the parsed options.xml that GetDatabaseFor caches per database. The tree
 * alternates MenuOption and Option elements, and a user's selections are walked down it one level
 * at a time. Product-name mappings come from the injected factory and are cached lazily per
 * database. Several members return fixed empty values or throw, because colorant files, gloss and
 * barcodes are not read from this format.
 */
namespace EvreRo.Dao
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    using log4net;

    using SoldaTix;
    using SoldaTix.BaseBarcode;
    using SoldaTix.CanSizes;
    using SoldaTix.Paint;
    using SoldaTix.ProductNames;
    using SoldaTix.ProductOptions;
    using SoldaTix.Utility;

    using EvreRo.BaseBarcode;
    using EvreRo.Formulation;

    public class PaintDatabasedao803 : IPaintDatabaseDao803
    {
        /// <summary>
        /// Only DeliminterUnitFromXML writes to this logger.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (PaintDatabasedao803));

        private const string MenuOption = "MenuOption";
        private const string Option = "Option";
        private const string Value = "value";
        private const string SourceData = "SourceData";
        /// <summary>
        /// Also used by GetCanSizesFor(database), which looks for can sizes only below menus with
        /// this name.
        /// </summary>
        private const string ProductLineMenuOptionName = "Product Line";
        /// <summary>
        /// ID of the menus whose options are product lines; GetAutoIlluminantFor searches only
        /// these.
        /// </summary>
        private const string ProductLineMenuOptionID = "4";
        /// <summary>
        /// ID of the base menu; GetFilteredOptionsForCategorySelections tests the same ID as the
        /// literal "6" to show retail names.
        /// </summary>
        private const string BaseMenuOptionID = "6";
        private readonly IProductNameFactory _productNameFactory;
        private readonly FormulaDisplayParser _formulaDisplayParser;

        /// <summary>
        /// Chains to the other constructor, wrapping the generator in a ProductNameFactory.
        /// </summary>
        public PaintDatabasedao803(IProductNameGenerator productNameGenerator) : this(new ProductNameFactory(productNameGenerator))
        {
        }

        /// <summary>
        /// Parsed options.xml per database, filled only by GetDatabaseFor and never cleared, so an
        /// edited file is not re-read by this instance.
        /// </summary>
        private readonly Dictionary<IDatabase, XDocument> _paintDatabases = new Dictionary<IDatabase, XDocument>();
        /// <summary>
        /// Product-name sets per database, added by LoadProductNames the first time a product-name
        /// lookup needs them.
        /// </summary>
        private readonly IDictionary<IDatabase, IProductNames> _databasesToProductNames = new Dictionary<IDatabase, IProductNames>();

        // This is public so tests can override it, should be private
        public LoadXMLFromLocationDelegate LoadXML = pathLocation => XDocument.Load(Path.Combine(pathLocation, "options.xml"));

        // This is public so tests can override it, should be private
        public Func<string, XDocument> LoadDelimitersXMLDocument = pathLocation => XDocument.Load(Path.Combine(pathLocation, "delimiter.xml"));

        public PaintDatabasedao803(IProductNameFactory productNameFactory)
        {
            _productNameFactory = productNameFactory;
            // One parser per instance; GetColorantsForDatabase delegates to it.
            _formulaDisplayParser = new FormulaDisplayParser();

        }

        public IProductNames GetProductLinesFor(IDatabase database)
        {
            // Loads on first use; later calls go straight to the cached entry.
            if (!HasProductNames(database)) {
                LoadProductNames(database);
            }
            
            if (!HasProductNames(database)) {
                return _productNameFactory.CreateEmptyProductNames();
            }
            return _databasesToProductNames[database];
        }

        /// <summary>
        /// Gets all the bases for the specified database
        /// </summary>
        /// <param name="database">The IDatabase object representing the desired database</param>
        /// <returns>A List of all bases in the specified database</returns>
        public List<IBase> GetBasesForDatabase(IDatabase database)
        {            
            // Searches the whole document, so options of every base menu in every branch are
            // collected, not just one product line's.
            IEnumerable<XElement> elements = GetDatabaseFor(database).Root.Descendants(MenuOption).Where(m => m.IDAttribute().Value.Equals(BaseMenuOptionID));
            var bases = new List<IBase>();
            foreach (var option in elements.Elements(Option)) {
                // Each Option element becomes one base; equal bases from different branches are
                // merged by the Contains check below, which uses the base type's equality.
                var currentBase = Base803.FromXML(option);

                if(!bases.Contains(currentBase)){
                    bases.Add(currentBase);
                }
            }
            return bases;
        }

        /// <summary>
        /// Gets all the bases for the combination of database and can size.
        /// </summary>
        /// <param name="database">Selected IDatabase object for which to get bases</param>
        /// <param name="canSize">The ICanSize object representing the desired can size</param>
        /// <returns>A List of all bases available for the specified database and can size</returns>
        public List<IBase> GetBasesForDatabaseAndCanSize(IDatabase database, ICanSize canSize)
        {
            XDocument paintDatabaseDocument = GetDatabaseFor(database);
            var allBases = GetBasesForDatabase(database);
            // Scans every Can Size menu in the document, so the result is the union over all
            // product lines that offer this can size.
            IEnumerable<XElement> canSizeMenuOptions = paintDatabaseDocument.Root.Descendants(MenuOption).Where(m => m.NameElement().Value.Equals("Can Size"));
            var bases = new List<IBase>();
            foreach(XElement menuOption in canSizeMenuOptions){                
                foreach (XElement optionElement in menuOption.Elements(Option)) {
                    // Exact string match between the option's value and the can size name.
                    if (optionElement.ValueElement().Value.Equals(canSize.Name)) {
                        // The bases for a can size are the options of the menu nested directly
                        // under that can-size option.
                        foreach (XElement baseOptionElement in optionElement.MenuOptionElement().Elements(Option)) {
                            IBase matchingBase = GetMatchingBase(baseOptionElement, allBases);
                            if(matchingBase != null && !bases.Contains(matchingBase)){
                                bases.Add(matchingBase);
                            }                            
                        }
                    }
                }
            }
            return bases;
        }

        /// <summary>
        /// Resolves a base option in the XML to the catalogue from GetBasesForDatabase by matching
        /// both value to Name and RetailName to DisplayName; List.Find gives null when nothing
        /// matches, and callers skip nulls.
        /// </summary>
        private IBase GetMatchingBase(XElement baseOptionElement, List<IBase> allBases)
        {
            var baseName = baseOptionElement.ValueElement().Value;
            var baseDisplayName = baseOptionElement.RetailNameElement().Value;
            return allBases.Find(b => b.Name.Equals(baseName) && b.DisplayName.Equals(baseDisplayName));
        }


        /// <summary>
        /// Gets a list of all bases available for the specified combions of database and selections. Includes bases for all available can sizes.
        /// </summary>
        /// <param name="database">Selected IDatabase object for which to get bases</param>
        /// <param name="selections">IList of product selections already made</param>
        /// <returns>A List of all bases available for the specified database and selections</returns>
        /// <remarks>Used to get all of the bases for the current database when the user selects a specific product name only.
        /// Result list is a superset of the bases for a particular product name</remarks>
        public List<IBase> GetBasesFor(IDatabase database, IList<string> selections)
        {            
            // A null or empty selection list gives an empty result without loading the database.
            if (selections == null || selections.Count < 1) {
                return new List<IBase>();
            }

            var allBases = GetBasesForDatabase(database);
            XDocument doc = GetDatabaseFor(database);
            // The returned node may be the deepest matched Option or, when a selection fails to
            // match, the menu where matching stopped; Descendants works from either.
            XElement lastMatchingMenu = GetLastMatchingMenuOptionNode(selections, doc);
            // Takes every Can Size menu below that node, so bases for all can sizes in the branch
            // are gathered.
            IEnumerable<XElement> canSizeMenus = GetAllCanSizeMenuOptionNodes(lastMatchingMenu);
            var availableBases = new List<IBase>();
            foreach(XElement canSizeMenu in canSizeMenus){
                foreach(var canSizeOption in canSizeMenu.Elements(Option)){
                    foreach(var baseOption in canSizeOption.MenuOptionElement().Elements(Option)){
                        var matchingBase = GetMatchingBase(baseOption, allBases);
                        if(matchingBase != null && !availableBases.Contains(matchingBase)){
                            availableBases.Add(matchingBase);
                        }
                    }
                }
            }
            return availableBases;
        }
        
        public List<IBase> GetBasesForDatabaseAndProductLine(IDatabase database, string targetProductLine)
        {
            // A product name that maps to no selections yields an empty list through the guard in
            // GetBasesFor.
            return GetBasesFor(database, GetSelectionsForProductName(database, targetProductLine));            
        }

        public List<IBase> GetBasesFor(IDatabase database, string productLine, ICanSize canSize)
        {
            return GetBasesFor(database, GetSelectionsForProductName(database, productLine), canSize);
        }

        /// <summary>
        /// Gives the position in a selection list that holds the product line, assuming selections
        /// follow category order; with no categories the fallback returns -1.
        /// </summary>
        private int GetProductLineIndex(IDatabase database)
        {
            List<Category> categories = GetOptionCategoriesForDatabase(database);
            for(int i = 0; i < categories.Count; i++) {
                if(categories[i].Type == ECategoryType.ProductLine) {
                    return i;
                }
            }
            // For some reason the last chosen option is the product line
            return categories.Count - 1;
        }


        public string GetProductLineSelectionFromSelections(IDatabase database, IList<string> selections)
        {
            int index = GetProductLineIndex(database);
            // Covers both the -1 fallback and selection lists too short to reach the product line,
            // giving an empty string in either case.
            if (index >= 0 && index < selections.Count) {
                return selections[index];
            }
            return String.Empty;
        }

        public string GetAutoIlluminantFor(IDatabase database, string lastProductSelection)
        {
            // Only options of product-line menus (ID 4) are searched; the first option in document
            // order whose value equals the selection wins.
            IEnumerable<XElement> productLineMenuOptions = GetDatabaseFor(database).Root.Descendants(MenuOption).Where(m => m.IDAttribute().Value.Equals(ProductLineMenuOptionID));
            XElement foundProductLineNode = FindMatchingElement(productLineMenuOptions, lastProductSelection);
            if(foundProductLineNode != null) {
                return foundProductLineNode.GetChildValue("AutoIlluminant");
            }
            // Reaching here means no product-line option carried that value.
            throw new ApplicationException("Could not find a default illuminant for Product Line:  " + lastProductSelection);
        }

        public List<IBase> GetBasesFor(IDatabase database, IList<string> selections, ICanSize canSize)
        {
            if (selections == null || selections.Count < 1) {
                return new List<IBase>();
            }

            // Same walk as the other GetBasesFor overload, but only the option matching
            // canSize.Name inside each Can Size menu is expanded.
            var allBases = GetBasesForDatabase(database);
            XDocument paintDatabaseDocument = GetDatabaseFor(database);
            XElement lastMatchingMenuNode = GetLastMatchingMenuOptionNode(selections, paintDatabaseDocument);
            IEnumerable<XElement> canSizeOptions = GetAllCanSizeMenuOptionNodes(lastMatchingMenuNode);
            var bases = new List<IBase>();
            foreach(var menuOption in canSizeOptions) {
                foreach (XElement optionElement in menuOption.Elements(Option)) {
                    if (optionElement.ValueElement().Value.Equals(canSize.Name)) {
                        foreach (XElement baseOptionElement in optionElement.MenuOptionElement().Elements(Option)) {
                            IBase matchingBase = GetMatchingBase(baseOptionElement, allBases);
                            if (matchingBase != null && !bases.Contains(matchingBase)) {
                                bases.Add(matchingBase);
                            }
                        }
                    }
                }
            }
            return bases;
        }

        public List<IBase> GetBasesForColorantFile(IDatabase database, string colorantFile)
        {
            // This format has no colorant-file data, so callers get an exception instead of an
            // empty list.
            throw new NotSupportedException("Colorant Files are not supported in 803 databases");
        }

        public List<Category> GetOptionCategoriesForDatabase(IDatabase database)
        {
            IEnumerable<XElement> availableMenuOptions = GetDatabaseFor(database).Root.Descendants(MenuOption).Select(m => m);
            var categories = new List<Category>();
            var optionType = 0;
            // Descendants visits menus depth-first in document order, so categories come out in
            // the order the menus are first met.
            foreach (XElement menuOption in availableMenuOptions){
                var categoryName = menuOption.GetChildValue("Name");
                
                // Stops at the first Can Size menu; only menus met before it become categories,
                // and can size, base and anything after are excluded.
                if (categoryName.Equals("Can Size")) {
                    break;
                }
                var categoryOptions = new List<Option>();
                foreach (XElement option in menuOption.Elements(Option))
                {
                    var optionValue = option.GetChildValue(Value);
                    categoryOptions.Add(new Option(optionValue, optionValue));
                }

                // When several menus share a name, only the first one met is kept, together with
                // its options; later menus with that name add nothing.
                if (!categories.Exists(c => c.Name.Equals(categoryName)))
                {
                    // "Product Line" is always ProductLine. Other categories take enum values 0, 1
                    // and 2 in order of appearance, and the fourth unnamed category also becomes
                    // ProductLine. A fifth one throws.
                    ECategoryType type;
                    if(categoryName.Equals(ProductLineMenuOptionName)) {
                        type = ECategoryType.ProductLine;
                    } else if(optionType < 3) {
                        type = (ECategoryType) optionType;
                        // optionType is not raised in the branch below, so it stays at 3 and every
                        // unnamed category from the fourth on takes that branch.
                        optionType++;
                    } else if(optionType == 3) {
                        type = ECategoryType.ProductLine;
                    } else {
                        throw new NotImplementedException("Not sure what to do with Category Type");
                    }
                    
                    categories.Add(new Category(categoryName, type, categoryOptions));
                }
            }
            return categories;
        }

        /// <summary>
        /// Builds one selection list, in category order, for each product name the product-name set
        /// reports as enabled given the disabled list.
        /// </summary>
        private IList<IList<string>> GetSelectionListsForEnabledProductNames(IDatabase database, IList<string> disabledProductNames)
        {
            var productNames = GetProductLinesFor(database);
            return productNames.GetAllEnabledProductNames(disabledProductNames)
                .Select(enabledProduct => productNames.GetSelectionsForProductName(enabledProduct)).ToList();
        }

        /// <summary>
        /// An option is enabled when the current selections plus that option form a prefix of some
        /// enabled product's selection list. Example: current ["A"], option "B" gives ["A","B"],
        /// which matches the product list ["A","B","C"].
        /// </summary>
        private bool IsEnabledOption(IEnumerable<string> currentSelections, Option option, IList<IList<string>> enabledSelections)
        {
            var proposedList = new List<string>();
            proposedList.AddRange(currentSelections);
            proposedList.Add(option.Name);
            foreach (var selections in enabledSelections) {
                // A proposed list longer than an enabled list counts as enabled at once, ending
                // the loop before any later list is checked; this also keeps the prefix comparison
                // from indexing past the end.
                if(proposedList.Count > selections.Count) {
                    return true;
                }
                if(AreTwoSelectionListsMatching(proposedList, selections)) {
                    return true;
                }
            }
            return false;
        }

        private bool AreTwoSelectionListsMatching(IList<string> proposedSelections, IList<string> masterSelections)
        {
            // Compares only the first proposedSelections.Count entries; the caller has already
            // ensured the master list is at least that long.
            for(int i = 0; i < proposedSelections.Count; i++) {
                if(!proposedSelections[i].Equals(masterSelections[i])) {
                    return false;
                }
            }
            return true;
        }

        private List<Option> GetFilteredOptionsForCategorySelections(IDatabase database, List<string> selections)
        {
            XDocument doc = GetDatabaseFor(database);
            List<Category> categories = GetOptionCategoriesForDatabase(database);
            // With nothing selected yet, the first category's full option list is returned,
            // unfiltered.
            if (selections.Count < 1) {
                return categories[0].Options;
            }
            
            // Throws ApplicationException when the root or its PaintDatabase child is missing.
            XElement currentElement = GetPaintDatabaseNode(doc, database);
            
            for (int i = 0; i < selections.Count; i++) {
                string currentSelection = selections[i];
                // Matches on the Option's value child; an Option with no value child yields null
                // and never matches a selection.
                IEnumerable<XElement> matchingElements = currentElement.MenuOptionElement().Elements(Option).Where(p => (string) p.Element(Value) == currentSelection);

                // if there are no matching elements, we are at the correct level to get all unfiltered options.
                if (!matchingElements.Any()) {
                    // On a miss at step i, the remaining selections.Count - i levels are skipped
                    // through every branch. Example: 3 selections, miss at i = 1; the menus under
                    // the Option matched at step 0 are descended 2 levels, and the options
                    // returned are those at level 3, the category after the selections.
                    return GetAllUnfilteredOptions(currentElement.Elements(MenuOption), selections.Count - i);
                }
                currentElement = matchingElements.First();
            }

            // Every selection matched, so the options offered are those of the menus directly
            // under the last matched Option.
            var options = new List<Option>();
            foreach (XElement menu in currentElement.Elements(MenuOption)) {
                foreach (XElement element in menu.Elements(Option)) {
                    var attib = menu.Attribute("ID");
                    string value;
                    // Base menus (ID 6) show the retail name instead of the value, so these Option
                    // names differ from the values in the XML.
                    if (attib != null && attib.Value.Equals("6")) {
                        value = element.RetailNameElement().Value;
                    }
                    else {
                        value = element.GetChildValue(Value);
                    }
                    options.Add(new Option(value, value));
                }
            }
            return options;
        }



        public List<Option> GetFilteredOptionsForCategory(IDatabase database, List<string> selections, IList<string> disabledProductNames)
        {
            IList<IList<string>> enabledSelections = GetSelectionListsForEnabledProductNames(database, disabledProductNames);
            // Builds the candidate options from the XML first, then keeps only those that lead
            // towards at least one enabled product.
            return GetFilteredOptionsForCategorySelections(database, selections).Where(option => IsEnabledOption(selections, option, enabledSelections)).ToList();
        }

        public List<ICanSize> GetCanSizesFor(IDatabase database, IList<string> selections)
        {   
            XDocument doc = GetDatabaseFor(database);
            XElement lastMatchingMenuOption = GetLastMatchingMenuOptionNode(selections, doc);

            // Only the first MenuOption child is tested; if it is not the Can Size menu, or the
            // node is itself a menu, the list falls back to all can sizes in the database.
            if(lastMatchingMenuOption.Element(MenuOption) != null && lastMatchingMenuOption.Element(MenuOption).NameElement().Value.Equals("Can Size")){
                return GetCanSizesForCanSizeMenuOption(lastMatchingMenuOption);
            }
            return GetCanSizesFor(database);
        }

        public List<ICanSize> GetCanSizesFor(IDatabase database)
        {
            // Despite the variable name, this picks the Product Line menus; can sizes are then
            // gathered from every Can Size menu below them.
            IEnumerable<XElement> canSizeMenus = GetDatabaseFor(database).Root.Descendants(MenuOption).Where(p => p.NameElement().Value == ProductLineMenuOptionName);

            var canSizes = new List<ICanSize>();
            if (!canSizeMenus.Any()) {
                return canSizes;
            }
            var currentCount = 0;
            foreach (var element in canSizeMenus) {
                foreach (var canSizeMenus2 in element.Descendants(MenuOption).Where(p => p.NameElement().Value == "Can Size")) {
                    foreach (var optionNode in canSizeMenus2.Elements(Option)) {
                        var canName = optionNode.GetChildValue(Value);
                        // Duplicate can names across branches are kept once, with the volume from
                        // their first occurrence.
                        if (!canSizes.Any(c => c.Name.Equals(canName))) {
                            var virtualVol = optionNode.ChildFloatEnglish("Volume");
                            // Positions are numbered 1, 2, 3… in the order the unique names are
                            // found.
                            canSizes.Add(new CanSize(canName, canName, virtualVol, ++currentCount));
                        }
                    }
                }
            }
            return canSizes;
        }


        /// <summary>
        /// Returns an empty string for every product name.
        /// </summary>
        public string GetColorantFileFor(IDatabase database, string productName)
        {            
            return "";
        }

        /// <summary>
        /// Returns an empty string for every selection list.
        /// </summary>
        public string GetColorantFileFor(IDatabase database, List<string> selections)
        {
            return "";
        }


        public bool IsGlossDataAvailableFor(IDatabase database, List<string> selections)
        {
            // Gloss data is always reported unavailable.
            return false;
        }

        public string GetSheenSelectionFor(IDatabase database, List<string> selections, double measuredGloss)
        {
            // Returns an empty string for every gloss reading.
            return "";
        }


        public IDelimiters GetDelimiters(IDatabase database)
        {
            // Unlike options.xml, delimiter.xml is loaded again on every call; nothing caches it.
            XDocument doc = GetDelimitersFor(database);
            const string Major = "Major";
            const string Minor = "Minor";
            const string SubMinor = "SubMinor";
            const string SubSubMinor = "SubSubMinor";

            DelimiterUnit major = DeliminterUnitFromXML(doc, Major);
            DelimiterUnit minor = DeliminterUnitFromXML(doc, Minor);
            DelimiterUnit subMinor = DeliminterUnitFromXML(doc, SubMinor);
            DelimiterUnit subSubMinor = DeliminterUnitFromXML(doc, SubSubMinor);                        
            string terminationString = doc.Root.GetChildValue("TerminationString");

            // Combines the four units and termination string from the file with the database's
            // path, part and version.
            return new Delimiters(major, minor, subMinor, subSubMinor, database.Path, terminationString, database.Part, database.Version);
        }
        
        public IPaintDatabase GetPaintDatabase(IDatabase database)
        {
            // This format provides no IPaintDatabase object, so this always throws.
            throw new NotSupportedException();
        }

        public IBaseBarcodeReader GetBaseBarcodeReader(IDatabase database, string selectedBarCodeSet)
        {
            // Returns a NullBaseBarcodeReader for every barcode set name.
            return new NullBaseBarcodeReader();
        }

        public string GetProductNameForSelections(IDatabase database, IList<string> selections)
        {
            if (!HasProductNames(database)) {
                LoadProductNames(database);
            }

            if (!HasProductNames(database)) {
                return "";
            }
            // Goes through the product-name set, not the options.xml tree.
            return _databasesToProductNames[database].GetProductNameFor(selections);
        }

        public IList<string> GetSelectionsForProductName(IDatabase database, string productName)
        {
            if (!HasProductNames(database)) {
                LoadProductNames(database);
            }
            if (!HasProductNames(database)) {
                return new List<string>();
            }
            return _databasesToProductNames[database].GetSelectionsForProductName(productName);
        }

        public List<ICanSize> GetUnsortedCanSizesFor(IDatabase database)
        {
            // Same list as GetCanSizesFor(database); that list is already in discovery order and
            // is not sorted.
            return GetCanSizesFor(database);
        }

        public IList<IBase> GetBasesForColorantFileAndCanSize(IDatabase database, string colorantFile, ICanSize canSize)
        {
            // Always throws; no combined colorant-file and can-size lookup exists here.
            throw new NotImplementedException();
        }

        public List<IColorant> GetColorantsForDatabase(IDatabase database)
        {
            return _formulaDisplayParser.GetColorantsFromFile(database);            
        }

        public List<ICanSize> GetCanSizesFor(IDatabase database, string productLine)
        {
            var selections = GetSelectionsForProductName(database, productLine);
            // An unknown product line gives an empty list instead of every can size in the
            // database.
            if (selections == null || selections.Count == 0) {
                return new List<ICanSize>();
            }
            else {
                return GetCanSizesFor(database, selections);
            }
        }

        public string GetVelocisNameForDatabase(IDatabase database)
        {
            XDocument doc = GetDatabaseFor(database);
            // This getter and the three after it read a single child of the root's SourceData
            // element from the cached document.
            return doc.Root.Element(SourceData).GetChildValue("VelocisName");
        }

        public double GetShotSizeForDatabase(IDatabase database)
        {
            XDocument doc = GetDatabaseFor(database);
            return doc.Root.Element(SourceData).ChildDouble("ShotSize");
        }

        public string GetPartNumberForDatabase(IDatabase database)
        {
            XDocument doc = GetDatabaseFor(database);
            return doc.Root.Element(SourceData).GetChildValue("PartNumber");
        }

        public string GetSortCriteriaForDatabase(IDatabase database)
        {
            XDocument doc = GetDatabaseFor(database);
            return doc.Root.Element(SourceData).GetChildValue("SortCriteria");
        }

        /// <summary>
        /// Builds one delimiter unit from the Title, unit, prefix and suffix children of the named
        /// element under the root.
        /// </summary>
        public static DelimiterUnit DeliminterUnitFromXML(XDocument doc, string elementName)
        {
            XElement element = doc.Root.Element(elementName);
            if(element == null) {
                Log.Warn("Delimiters file doesn't seem to be valid couldn't find " + elementName);
            }
            var d = new DelimiterUnit(element.GetChildValue("Title"), element.ChildFloatEnglish("unit"), element.GetChildValue("prefix"), element.GetChildValue("suffix"));
            return d;
        }

        #region Paint Database navigation helper methods

        /// <summary>
        /// Applies GetMenuOptionNodesForAllOptions depthOfDesiredOptions times, fanning out through
        /// every option at each level, then merges the options of the resulting menus, dropping
        /// duplicates by Option equality.
        /// </summary>
        private static List<Option> GetAllUnfilteredOptions(IEnumerable<XElement> menuOptionNodes, int depthOfDesiredOptions)
        {
            var allOptions = new List<Option>();
            for (int i = 0; i < depthOfDesiredOptions; i++) {
                menuOptionNodes = GetMenuOptionNodesForAllOptions(menuOptionNodes);
            }

            foreach (XElement menuOptionNode in menuOptionNodes) {
                foreach (XElement optionNode in menuOptionNode.Elements(Option)) {
                    var value = optionNode.GetChildValue(Value);
                    var o = new Option(value, value);
                    if (!allOptions.Contains(o)) {
                        allOptions.Add(o);
                    }
                }
            }
            return allOptions;
        }

        private static IEnumerable<XElement> GetMenuOptionNodesForAllOptions(IEnumerable<XElement> menuOptions)
        {
            // Moves one level down every branch: from a set of menus to all menus nested under any
            // of their options.
            return menuOptions.Elements(Option).Elements(MenuOption);
        }

        /// <summary>
        /// Descends from the top PaintDatabase menu, matching each selection against the current
        /// level's option values, and stops at the first empty selection or the first miss.
        /// </summary>
        private static XElement GetLastMatchingMenuOptionNode(IList<string> selections, XDocument doc)
        {
            IEnumerable<XElement> paintDb = doc.Root.Element("PaintDatabase").MenuOptionElement().Elements(Option).Where(p => (string)p.Element(Value) == selections[0]);

            // When even the first selection is missing, the top-level menu is returned, so callers
            // search the whole tree.
            if (!paintDb.Any()) {
                //The requested selection is not in the paint database
                return doc.Root.PaintDatabaseElement().MenuOptionElement();
            }

            XElement first = paintDb.First();
            for (int i = 1; i < selections.Count; i++) {
                string targetSelection = selections[i];
                // An empty entry ends the walk; later entries are ignored.
                if (targetSelection.IsEmpty()) {
                    //We got to the end of the list
                    break;
                }
                // An option with no nested menu leaves first unchanged, so that selection is
                // skipped and the next one is tried at the same place.
                if (first.Element(MenuOption) != null) {
                    paintDb = first.MenuOptionElement().Elements(Option).Where(p => (string)p.Element(Value) == targetSelection);

                    if (!paintDb.Any()) {
                        // On a miss, the menu whose options failed to match is returned instead of
                        // an Option.
                        return first.MenuOptionElement();
                    }

                    first = paintDb.First();
                }
            }
            // Example: for ["A","B",""], with both A and B found, this is B's Option element.
            return first;
        }

        /// <summary>
        /// Lists every option of every menu directly under the node, numbered from 1, without
        /// removing duplicates.
        /// </summary>
        private static List<ICanSize> GetCanSizesForCanSizeMenuOption(XElement menuNode)
        {
            var canSizes = new List<ICanSize>();

            var currentCount = 0;
            foreach (var menu in menuNode.Elements(MenuOption)) {
                foreach (var optionNode in menu.Elements(Option)) {
                    var canName = optionNode.GetChildValue(Value);
                    var virtualVol = optionNode.ChildFloatEnglish("Volume");
                    canSizes.Add(new CanSize(canName, canName, virtualVol, ++currentCount));
                }
            }
            return canSizes;
        }


        private bool HasProductNames(IDatabase database)
        {
            return _databasesToProductNames.ContainsKey(database);
        }

        private void LoadProductNames(IDatabase database)
        {
            // Dictionary.Add throws if the key exists, so callers check HasProductNames first.
            _databasesToProductNames.Add(database, _productNameFactory.LoadProductNames(database));
        }

        /// <summary>
        /// Loads (if not already loaded) and returns the XML document for the options.xml file specified in the IDatabase
        /// </summary>
        /// <param name="database">The IDatabase object representing the desired database</param>
        /// <returns>An XDocument object representing the options.xml file</returns>
        private XDocument GetDatabaseFor(IDatabase database)
        {             
             XDocument paintDatabaseDocument;
             // Cached per database using IDatabase's equality, so each options.xml is parsed once
             // per instance.
             if (_paintDatabases.TryGetValue(database, out paintDatabaseDocument)) {
                return paintDatabaseDocument;
            }
            // If loading throws, nothing is cached and the next call tries again.
            paintDatabaseDocument = LoadXML(database.Path);
            _paintDatabases[database] = paintDatabaseDocument;
            return paintDatabaseDocument;
        }

        private XDocument GetDelimitersFor(IDatabase database)
        {
            // Delegates to the replaceable loader; no caching.
            return LoadDelimitersXMLDocument(database.Path);
        }

        public GlossValue GetGlossValueForSelections(string colorantFile, IDatabase database, IList<string> selections, float glossAngle)
        {
            // Returns an empty gloss regardless of arguments.
            return GlossValue.CreateEmptyGloss();
        }

        #endregion

        #region Random code

        private static XElement FindMatchingElement(IEnumerable<XElement> productLineElements, string productLine)
        {
            // Flattens the options of all given menus and returns the first whose value equals
            // productLine, or null.
            return productLineElements.SelectMany(productLineElement => productLineElement.Elements(Option)).FirstOrDefault(optionElement => optionElement.GetChildValue(Value).Equals(productLine));
        }

        private static IEnumerable<XElement> GetAllCanSizeMenuOptionNodes(XElement element)
        {
            // Descendants excludes the element itself but includes menus at every depth below it.
            return element.Descendants(MenuOption).Where(m => m.NameElement().Value.Equals("Can Size"));
        }

        private static XElement GetPaintDatabaseNode(XDocument doc, IDatabase database)
        {            
            XElement root = doc.Root;
            if(root == null) {
                // The same message is used for a missing root and a missing PaintDatabase element,
                // naming the database by its part.
                throw new ApplicationException(string.Format("803 Database {0} does not contain a valid options.xml file", database.Part));                
            }

            var paintDatabaseNode = root.Element("PaintDatabase");
            if(paintDatabaseNode == null){
                throw new ApplicationException(string.Format("803 Database {0} does not contain a valid options.xml file", database.Part));                
            }            
            return paintDatabaseNode;
        }
        #endregion
    }
}
