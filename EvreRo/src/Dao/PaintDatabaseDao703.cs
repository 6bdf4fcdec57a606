/*
 * Serves paint data per IDatabase from dictionaries filled lazily on first request: paint
 * databases, product names, base barcode readers, delimiters and special menu data. Public queries
 * first ensure the needed entry, then delegate to the loaded object. Product-name queries first
 * turn a product name into its selection list through the product names. When a loader produces
 * nothing, no entry is stored, so the load is tried again on the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using SoldaTix.ProductNames;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using EvreRo.BaseBarcode;

namespace EvreRo.Dao
{
    public class PaintDatabaseDao703 : IPaintDatabaseDao, IDaoCommon
    {
        private readonly IBaseBarcodeReaderFactory _baseBarcodeReaderFactory;

        private readonly PaintDatabaseFactory _paintDatabaseFactory;

        private readonly ProductNameFactory _productNameFactory;

        private readonly Dictionary<IDatabase, IPaintDatabase> _paintDatabases;

        private readonly Dictionary<IDatabase, SpecialMenuData> _paintDatabaseSpecialMenuData;

        private readonly IDictionary<IDatabase, IDelimiters> _databasesToDelimiters;
        
        private readonly IDictionary<IDatabase, IBaseBarcodeReader> _databasesToBaseBarcodeReaders;

        private readonly IDictionary<IDatabase, IProductNames> _databasesToProductNames;

        private readonly FormulaDisplayParser _formulaDisplayParser;

        /// <summary>
        /// Wires default factories; the BaseTblFactory is passed into PaintDatabaseFactory.
        /// </summary>
        public PaintDatabaseDao703(IProductNameGenerator productNameGenerator) 
            : this(new BaseBarcodeReaderFactory(), new PaintDatabaseFactory(new CanSizeIniFactory(), new BaseTblFactory()), new ProductNameFactory(productNameGenerator)) {}

        public PaintDatabaseDao703(IBaseBarcodeReaderFactory baseBarcodeReaderFactory,
            PaintDatabaseFactory paintDatabaseFactory,
            ProductNameFactory productNameFactory)
        {
            _baseBarcodeReaderFactory = baseBarcodeReaderFactory;
            _paintDatabaseFactory = paintDatabaseFactory;
            _productNameFactory = productNameFactory;
            _paintDatabases = new Dictionary<IDatabase, IPaintDatabase>();
            _paintDatabaseSpecialMenuData = new Dictionary<IDatabase, SpecialMenuData>();
            _databasesToDelimiters = new Dictionary<IDatabase, IDelimiters>();
            _databasesToBaseBarcodeReaders = new Dictionary<IDatabase, IBaseBarcodeReader>();
            _databasesToProductNames = new Dictionary<IDatabase, IProductNames>();
            _formulaDisplayParser = new FormulaDisplayParser();
        }

        public IPaintDatabase GetPaintDatabase(IDatabase database)
        {
            // Returns null when nothing could be loaded. Methods below that call a member on the
            // result directly then throw NullReferenceException.
            if (HasPaintDatabase(database) == false) LoadPaintDatabase(database);
            return HasPaintDatabase(database) ? _paintDatabases[database] : null;
        }

        private bool HasPaintDatabase(IDatabase database)
        {
            return _paintDatabases.ContainsKey(database);
        }

        private void LoadPaintDatabase(IDatabase database)
        {
            // Databases whose type includes "803" are never loaded, so each request for them
            // repeats this check and yields null.
            if (database.IsDatabaseTypeOfPart("803")) return;
            _paintDatabases.Add(database, _paintDatabaseFactory.LoadDatabase(database.Path));
        }

        public IBaseBarcodeReader GetBaseBarcodeReader(IDatabase database, string selectedSetName)
        {
            if (HasBaseBarcodeReader(database) == false) LoadBaseBarcodeReader(database, selectedSetName);
            // A reader is cached on the first successful load, using the set name given then;
            // later calls get that reader whatever selectedSetName they pass. While nothing is
            // cached, a new NullBaseBarcodeReader is returned each time.
            return HasBaseBarcodeReader(database) ? _databasesToBaseBarcodeReaders[database] : new NullBaseBarcodeReader() as IBaseBarcodeReader;
        }

        public string GetProductNameForSelections(IDatabase database, IList<string> selections)
        {
            if (HasProductNames(database) == false) LoadProductNames(database);
            return !HasProductNames(database) ? "" : _databasesToProductNames[database].GetProductNameFor(selections);
        }

        public IList<string> GetSelectionsForProductName(IDatabase database, string productName)
        {
            if (HasProductNames(database) == false) LoadProductNames(database);
            return !HasProductNames(database) ? new List<string>() : _databasesToProductNames[database].GetSelectionsForProductName(productName);
        }

        private bool HasProductNames(IDatabase database)
        {
            return _databasesToProductNames.ContainsKey(database);
        }

        private void LoadProductNames(IDatabase database)
        {
            // The entry is added unconditionally, so the factory runs once per database unless it
            // throws.
            _databasesToProductNames.Add(database, _productNameFactory.LoadProductNames(database));
        }

        public bool HasBarCodes(IDatabase database)
        {
            // Rescans the folder on every call, and a missing folder counts as no barcodes. The
            // test is a case-insensitive substring match on each path string that EnumerateFiles
            // returns.
            var datFiles = Directory.Exists(database.Path) ? Directory.EnumerateFiles(database.Path).Where(datFile => datFile.ToUpper().Contains("BARCODE")) : new List<string>();
            return datFiles.Any();
        }

        private void LoadBaseBarcodeReader(IDatabase database, string selectedBarCodeSet)
        {
            if (HasBarCodes(database))
            {
                // May trigger the paint database load; when that yields null, no reader is cached
                // and the load is tried again later.
                var paintDatabase = GetPaintDatabase(database);
                if (paintDatabase != null)
                {
                    _databasesToBaseBarcodeReaders.Add(database, _baseBarcodeReaderFactory.CreateDatBaseBarCodeReader(paintDatabase, database, selectedBarCodeSet));
                }
            }
        }

        private bool HasBaseBarcodeReader(IDatabase database)
        {
            return _databasesToBaseBarcodeReaders.ContainsKey(database);
        }

        public IProductNames GetProductLinesFor(IDatabase database)
        {
            if (HasProductNames(database) == false) LoadProductNames(database);
            return HasProductNames(database) ? _databasesToProductNames[database] : _productNameFactory.CreateEmptyProductNames();
        }

        public List<IBase> GetBasesForDatabase(IDatabase database)
        {
            return GetPaintDatabase(database).GetAllBases();
        }

        public List<IBase> GetBasesForDatabaseAndCanSize(IDatabase database, ICanSize canSize)
        {
            return GetPaintDatabase(database).GetBasesForCanSizeAndAllProductLines(canSize);
        }

        public List<IBase> GetBasesForDatabaseAndProductLine(IDatabase database, string productName)
        {
            var selections = GetSelectionsForProductName(database, productName);
            return GetPaintDatabase(database).GetBasesForProductAndAllCanSizes(selections);
        }

        public List<IBase> GetBasesFor(IDatabase database, string productName, ICanSize canSize)
        {
            var selections = GetSelectionsForProductName(database, productName);
            return GetPaintDatabase(database).GetBasesFor(selections, canSize);
        }

        public List<IBase> GetBasesFor(IDatabase database, IList<string> selections, ICanSize canSize)
        {
            return GetPaintDatabase(database).GetBasesFor(selections, canSize);
        }

        public List<IBase> GetBasesForColorantFile(IDatabase database, string colorantFile)
        {
            return GetPaintDatabase(database).GetBasesForColorantFile(colorantFile);
        }

        public IList<IBase> GetBasesForColorantFileAndCanSize(IDatabase database, string colorantFile, ICanSize canSize)
        {
            return GetPaintDatabase(database).GetBasesForColorantFileAndCanSize(colorantFile, canSize);
        }

        public List<SoldaTix.ProductOptions.Category> GetOptionCategoriesForDatabase(IDatabase database)
        {
            return GetPaintDatabase(database).GetOptionCategories();
        }

        /// <summary>
        /// Produces one selection list for each product name not in disabledProductNames; these are
        /// the prefixes IsEnabledOption checks against.
        /// </summary>
        private IList<IList<string>> GetSelectionListsForEnabledProductNames(IDatabase database, IList<string> disabledProductNames)
        {
            IProductNames productNames = GetProductLinesFor(database);

            return productNames.GetAllEnabledProductNames(disabledProductNames).Select(enabledProduct => productNames.GetSelectionsForProductName(enabledProduct)).ToList();
        }

        public List<SoldaTix.ProductOptions.Option> GetFilteredOptionsForCategory(IDatabase database, List<string> selections, IList<string> disabledProductNames)
        {
            var enabledSelections = GetSelectionListsForEnabledProductNames(database, disabledProductNames);

            return GetPaintDatabase(database).GetFilteredOptionsForCategorySelections(selections).Where(option => IsEnabledOption(selections, option, enabledSelections)).ToList();
        }

        /// <summary>
        /// Appends the option to the current selections and accepts it if an enabled product's
        /// selections start with that proposed list. Enabled lists are checked in order, and the
        /// first one shorter than the proposed list accepts the option without comparing. Example:
        /// current [A] and option B give [A, B]; [A, B, C] matches, [A, C] does not, and [A]
        /// accepts because 2 &gt; 1. With no enabled products, the option is rejected.
        /// </summary>
        private bool IsEnabledOption(IEnumerable<string> currentSelections, SoldaTix.ProductOptions.Option option, IList<IList<string>> enabledSelections)
        {
            var proposedSelections = new List<string>();
            proposedSelections.AddRange(currentSelections);
            proposedSelections.Add(option.Name);
            
            foreach (var masterSelections in enabledSelections)
            {
                if (proposedSelections.Count > masterSelections.Count)
                {
                    return true;
                }
                if (AreTwoSelectionListsMatching(proposedSelections, masterSelections))
                {
                    return true;
                }
            }
            return false;           
        }

        /// <summary>
        /// Compares only the first proposedSelections.Count items, ordinal and case-sensitive; the
        /// caller ensures masterSelections is at least that long.
        /// </summary>
        private bool AreTwoSelectionListsMatching(IList<string> proposedSelections, IList<string> masterSelections)
        {
            for (var i = 0; i < proposedSelections.Count; i++)
            {
                if (!(proposedSelections[i].Equals(masterSelections[i])))
                {
                    return false;
                }
            }
            return true;
        }

        public List<ICanSize> GetCanSizesFor(IDatabase database, IList<string> selections)
        {
            return GetPaintDatabase(database).GetCanSizesForSelections(selections);
        }

        public List<ICanSize> GetCanSizesFor(IDatabase database, string productLine)
        {
            var selections = GetSelectionsForProductName(database, productLine);
            return GetPaintDatabase(database).GetCanSizesForSelections(selections);
        }

        public List<ICanSize> GetCanSizesFor(IDatabase database)
        {
            return GetPaintDatabase(database).GetAllCanSizes();
        }

        public List<ICanSize> GetUnsortedCanSizesFor(IDatabase database)
        {
            // Same source as GetCanSizesFor(database) but without its sorting.
            return GetPaintDatabase(database).GetAllCanSizesUnsorted();
        }

        public List<IColorant> GetColorantsForDatabase(IDatabase database)
        {
            // Colorants are read by the parser on each call, not taken from the cached paint
            // database.
            return _formulaDisplayParser.GetColorantsFromFile(database);
        }

        public string GetColorantFileFor(IDatabase database, string productName)
        {
            var selections = GetSelectionsForProductName(database, productName);
            return GetPaintDatabase(database).GetColorantFileFor(selections);
        }
        public string GetColorantFileFor(IDatabase database, List<string> selections)
        {
            // Unlike the product-name overload, this passes category selections straight to
            // GetColorantFileForCategorySelections.
            return GetPaintDatabase(database).GetColorantFileForCategorySelections(selections);
        }

        public bool IsGlossDataAvailableFor(IDatabase database, List<string> selections)
        {
            if (!HasSpecialMenuData(database)) LoadSpecialMenuData(database);
            // Returns false rather than throwing when the database has no special menu data.
            return HasSpecialMenuData(database) && GetSpecialMenuData(database).IsGlossDataAvailableForSelections(selections);           
        }

        public GlossValue GetGlossValueForSelections(string colorantFile, IDatabase database, IList<string> selections, float glossAngle)
        {
            if (!HasSpecialMenuData(database)) LoadSpecialMenuData(database);
            if (!HasSpecialMenuData(database)) return GlossValue.CreateEmptyGloss();
            var glossSelection = GetSpecialMenuData(database).GetGlossSelection(selections, glossAngle);
            if (StringUtils.IsEmpty(glossSelection))
            {
                return GlossValue.CreateEmptyGloss();
            }
            float glossValueMeasured;
            // TryParse uses the current culture. Example: "85.5" gives GlossValue(glossAngle,
            // 85.5), while a non-numeric selection gives an empty gloss.
            return float.TryParse(glossSelection, out glossValueMeasured) ? new GlossValue(glossAngle, glossValueMeasured) : GlossValue.CreateEmptyGloss();
        }

        public string GetSheenSelectionFor(IDatabase database, List<string> selections, double measuredGloss)
        {
            if (!HasSpecialMenuData(database)) LoadSpecialMenuData(database);
            if (HasSpecialMenuData(database)) return GetSpecialMenuData(database).GetSheenSelection(selections, measuredGloss);
            // Unlike the gloss methods, which fall back to false or an empty gloss, this throws
            // when no special menu data loads.
            throw new ApplicationException($"The database '{database.Name}' does not support Special Menu Data [SpecialMenuData.xml]");
        }

        public IDelimiters GetDelimiters(IDatabase database)
        {
            if (HasDelimiters(database) == false) LoadDelimiters(database);
            // Returns null when the factory gave no delimiters; that result is not cached, so the
            // factory is asked again on the next call.
            return !HasDelimiters(database) ? null : _databasesToDelimiters[database];
        }
        
        private bool HasDelimiters(IDatabase database)
        {
            return _databasesToDelimiters.ContainsKey(database);
        }

        private void LoadDelimiters(IDatabase database)
        {
            var delimiter = _paintDatabaseFactory.GetDelimiters(database);
            if (delimiter != null) _databasesToDelimiters.Add(database, delimiter);
        }

        private bool HasSpecialMenuData(IDatabase database)
        {
            return _paintDatabaseSpecialMenuData.ContainsKey(database);
        }

        private void LoadSpecialMenuData(IDatabase database)
        {
            var specialMenu = _paintDatabaseFactory.LoadSpecialMenuData(database.Path);
            // A null result is not stored, so the special menu data is looked up again on each
            // later request until it loads.
            if (specialMenu != null) _paintDatabaseSpecialMenuData.Add(database, specialMenu);           
        }

        private SpecialMenuData GetSpecialMenuData(IDatabase database)
        {
            // The indexer throws KeyNotFoundException for an unloaded database, so callers check
            // HasSpecialMenuData first.
            return _paintDatabaseSpecialMenuData[database];
        }
    }
}
