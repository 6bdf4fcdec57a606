/*
 * Serves formula-book data for Raima-format databases: product lines, can sizes, menu selections,
 * delimiters, custom messages, barcode readers and colour items. It works mostly by delegating to
 * IRaimaDao and to factory objects. Results are cached per database in dictionaries that last as
 * long as the instance, and nothing in the class removes an entry. Public getters follow a check,
 * load, check-again pattern: look in the cache, load on a miss, then return a fallback (an empty
 * list, "", null or a NullBaseBarcodeReader) if the loader stored nothing. Part-number overloads
 * first resolve the IDatabase through IInstalledDatabasesDao, and several interface members throw
 * because this database type does not support them.
 */
namespace RaimaNet.Dao
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using SoldaTix;
    using SoldaTix.BaseBarcode;
    using SoldaTix.CanSizes;
    using SoldaTix.ProductNames;
    using SoldaTix.ProductOptions;
    using EvreRo.BaseBarcode;
    using EvreRo.Crf;
    using EvreRo.Dao;
    using IProductNames = SoldaTix.ProductNames.IProductNames;

    public class FormulaBookDaoRaima : IFormulaBookDaoRaima
    {
        /// <summary>
        /// File looked for directly under database.Path; when it is absent, a NullBaseBarcodeReader
        /// is cached in its place.
        /// </summary>
        private const string BarcodeFileName = "BaseBarcodes.xml";
        private readonly IRaimaDao _raimaDao;
        private readonly IBaseBarcodeReaderFactory _baseBarcodeReaderFactory;
        private readonly CustomMessageFactory _customMessageFactory;
        private readonly MenuBaseSelectionsFactory _menuBaseSelectionsFactory;
        private readonly ProductNameFactory _productNameFactory;
        /// <summary>
        /// Keyed by database.Name rather than by the IDatabase instance, so two database objects
        /// with the same name share one can-size list.
        /// </summary>
        private readonly Dictionary<string, List<ICanSize>> _canSizesPerColorCollection;
        /// <summary>
        /// Also keyed by database.Name; it holds whatever list the first successful load returned.
        /// </summary>
        private readonly IDictionary<string, IList<IColorItem>> _formulaBookColorItems;
        /// <summary>
        /// These IDatabase-keyed caches find entries through IDatabase's own equality and hash
        /// code.
        /// </summary>
        private readonly IDictionary<IDatabase, ICustomMessageHolder> _databasesToCustomMessageHolders;
        private readonly IDictionary<IDatabase, IDelimiters> _databasesToDelimiters;
        private readonly IDictionary<IDatabase, IBaseBarcodeReader> _databasesToBaseBarcodeReader;
        private readonly IDictionary<IDatabase, IList<FormulaBookMenuSelections>> _databasesToMenuSelections;
        private readonly IDictionary<IDatabase, IList<MenuBaseSelections>> _databasesToMenuBaseSelections;
        /// <summary>
        /// Filled by both LoadProductNames and LoadProductLinesForColorCollection, so product lines
        /// and product names come from the same cached object.
        /// </summary>
        private readonly IDictionary<IDatabase, SoldaTix.ProductNames.IProductNames> _databasesToProductNames;
        private readonly INameDatBuilder _nameDatBuilder;
        private readonly RaimaFandeckResources _raimaFandeckResources;
        private readonly IInstalledDatabasesDao _installedDatabasesDao;

        private readonly FormulaDisplayParser _formulaDisplayParser;

        /// <summary>
        /// Builds the default collaborators; productNameGenerator is used only to create the
        /// ProductNameFactory.
        /// </summary>
        public FormulaBookDaoRaima(IRaimaDao raimaDao, IProductNameGenerator productNameGenerator, IInstalledDatabasesDao installedDatabasesDao)
            : this(raimaDao, new BaseBarcodeReaderFactory(), new CustomMessageFactory(), new MenuBaseSelectionsFactory(), new ProductNameFactory(productNameGenerator), new NameDatBuilder(), new RaimaFandeckResources(), installedDatabasesDao)
        {
        }

        /// <summary>
        /// Takes every collaborator so they can be injected; all caches start empty.
        /// </summary>
        public FormulaBookDaoRaima(IRaimaDao raimaDao, IBaseBarcodeReaderFactory baseBarcodeReaderFactory, CustomMessageFactory customMessageFactory, MenuBaseSelectionsFactory menuBaseSelectionsFactory, ProductNameFactory productNameFactory, INameDatBuilder nameDatBuilder, RaimaFandeckResources raimaFandeckResources, IInstalledDatabasesDao installedDatabasesDao)
        {
            _raimaDao = raimaDao;
            _baseBarcodeReaderFactory = baseBarcodeReaderFactory;
            _customMessageFactory = customMessageFactory;
            _menuBaseSelectionsFactory = menuBaseSelectionsFactory;
            _productNameFactory = productNameFactory;
            _canSizesPerColorCollection = new Dictionary<string, List<ICanSize>>();
            _formulaBookColorItems = new Dictionary<string, IList<IColorItem>>();
            _databasesToCustomMessageHolders = new Dictionary<IDatabase, ICustomMessageHolder>();
            _databasesToMenuSelections = new Dictionary<IDatabase, IList<FormulaBookMenuSelections>>();
            _databasesToMenuBaseSelections = new Dictionary<IDatabase, IList<MenuBaseSelections>>();
            _databasesToDelimiters = new Dictionary<IDatabase, IDelimiters>();
            _databasesToBaseBarcodeReader = new Dictionary<IDatabase, IBaseBarcodeReader>();
            _databasesToProductNames = new Dictionary<IDatabase, SoldaTix.ProductNames.IProductNames>();
            _nameDatBuilder = nameDatBuilder;
            _raimaFandeckResources = raimaFandeckResources;
            _installedDatabasesDao = installedDatabasesDao;
            _formulaDisplayParser = new FormulaDisplayParser();
        }

        /// <summary>
        /// Whichever of this method and GetProductNames runs first for a database fills the shared
        /// product-name cache for both.
        /// </summary>
        public IProductNames GetProductLinesForFormulaBook(IDatabase database)
        {
            if (!HasProductLinesFor(database))
            {
                LoadProductLinesForColorCollection(database);
            }

            if (!HasProductLinesFor(database))
            {
                return _productNameFactory.CreateEmptyProductNames();
            }

            return _databasesToProductNames[database];
        }

        public IList<ICanSize> GetCanSizesForFormulaBook(string databasePartNumber)
        {
            // The database is resolved again on every call; only the per-database can-size list is
            // cached.
            return GetCanSizesForFormulaBook(GetDatabaseForPartNumber(databasePartNumber));
        }

        public IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database)
        {
            // A miss loads through IRaimaDao and stores the de-duplicated, sorted list under
            // database.Name.
            if (!HasCanSizesFor(database))
            {
                LoadCanSizesForColorCollection(database);
            }

            if (!HasCanSizesFor(database))
            {
                return new List<ICanSize>();
            }

            return _canSizesPerColorCollection[database.Name];
        }

        /// <summary>
        /// Gives an empty list when productLine is not one of the database's product names.
        /// Otherwise it gives the full can-size list for the database, not a list filtered to that
        /// product.
        /// </summary>
        public IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database, string productLine)
        {
            if (!HasProduct(database, productLine))
            {
                IList<ICanSize> emptyCanSizes = new List<ICanSize>();
                return emptyCanSizes;
            }

            return GetCanSizesForFormulaBook(database);
        }

        public IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database, string productName, IColorCollectionItem colorItem)
        {
            return GetCanSizesForFormulaBook(database, productName);
        }

        /// <summary>
        /// A null or empty productNameSearchFilter searches every product line. Otherwise the
        /// product name is turned into its option selections through the product-name cache, and
        /// only that product is searched.
        /// </summary>
        public IList<FormulaDesignator> GetFormulaDesignatorsForFormulaBook(string databasePartNumber, string nameNumberSearchFilter, string productNameSearchFilter, IFandeckDao fandeckDao, object sender, IList<string> disabledProducts)
        {
            IDatabase database = GetDatabaseForPartNumber(databasePartNumber);

            if (string.IsNullOrEmpty(productNameSearchFilter))
            {
                return GetAllFormulaDesignatorsForAllProducts(database, nameNumberSearchFilter, fandeckDao, disabledProducts);
            }

            return GetAllFormulaDesignatorsForSpecifiedProduct(database, nameNumberSearchFilter, productNameSearchFilter, GetSelectionsForProductName(database, productNameSearchFilter), fandeckDao, disabledProducts);
        }

        private IList<FormulaDesignator> GetAllFormulaDesignatorsForAllProducts(IDatabase database, string nameNumberSearchFilter, IFandeckDao fandeckDao, IList<string> disabledProducts)
        {
            // Passes the cached product lines and the disabled list on, so the Raima query can
            // cover each enabled product.
            return _raimaDao.GetFormulaDesignatorsForAllProductsForFormulaBook(database, nameNumberSearchFilter, GetProductLinesForFormulaBook(database), fandeckDao, disabledProducts);
        }

        private IList<FormulaDesignator> GetAllFormulaDesignatorsForSpecifiedProduct(IDatabase database, string nameNumberSearchFilter, string productName, IList<string> optionSelections, IFandeckDao fandeckDao, IList<string> disabledProducts)
        {
            // A disabled product yields an empty list without querying the database.
            if (disabledProducts.Contains(productName))
            {
                return new List<FormulaDesignator>();
            }

            return _raimaDao.GetFormulaDesignatorsForFormulaBook(database, nameNumberSearchFilter, optionSelections, productName, fandeckDao);
        }

        public IList<FormulaBookMenuSelections> GetMenuSelectionsForDatabase(IDatabase database)
        {
            // Menu selections come from IRaimaDao and are cached per database after the first
            // call.
            if (!HasMenuSelectionListFor(database))
            {
                LoadMenuSelectionListFor(database);
            }

            if (!HasMenuSelectionListFor(database))
            {
                IList<FormulaBookMenuSelections> emptyMenuSelections = new List<FormulaBookMenuSelections>();
                return emptyMenuSelections;
            }

            return _databasesToMenuSelections[database];
        }

        public IList<MenuBaseSelections> GetMenuAndBaseSelectionsForDatabase(IDatabase database, IList<string> disabledProducts)
        {
            // The list comes from parsing formdata.dat. If reading the file throws, the exception
            // propagates, nothing is cached, and the next call tries again.
            if (!HasMenuBaseSelectionListFor(database))
            {
                LoadMenuBaseSelectionListFor(database);
            }

            if (!HasMenuBaseSelectionListFor(database))
            {
                IList<MenuBaseSelections> emptyMenuSelections = new List<MenuBaseSelections>();
                return emptyMenuSelections;
            }

            return _databasesToMenuBaseSelections[database];
        }

        public IList<Formula> GetFormulasForFormulaBookColorAndNumber(IDatabase database, string colorName, string colorNumber, bool autoConvert = true)
        {
            return _raimaDao.GetFormulasForFormulaBookColorAndNumber(database, colorName, colorNumber, autoConvert);
        }

        public Formula GetFormulaFor(string databasePartNumber, string colorName, string colorNumber, string productLine, string canSize)
        {
            IDatabase database = GetDatabaseForPartNumber(databasePartNumber);

            // The product line is turned into its option selections before the Raima lookup,
            // because the query works on selections, not on names.
            return _raimaDao.GetFormulaBookFormulaFor(database, colorName, colorNumber, GetSelectionsForProductName(database, productLine), canSize);
        }

        public IList<IColorItem> GetColorsItemsFormulasForFormulaBook(IDatabase database, out IDictionary<IColorItem, IList<Formula>> formulas, out int totalNumberFormulas)
        {
            return _raimaDao.GetColorsItemsFormulasForFormulaBook(database, out formulas, out totalNumberFormulas);
        }

        public IList<IColorItem> GetSearchCorrectColorsItemsForFormulaBook(IDatabase database)
        {
            throw new ApplicationException("This method is only implemented by the SQLSchemadao");
        }

        /// <summary>
        /// The first call re-resolves the database from database.Part, loads the colours, and
        /// caches them under database.Name. Later calls return that cached list whatever
        /// searchFilter they pass. If the resolve or the load throws, the given database is queried
        /// directly and that result is returned uncached, so the next call retries.
        /// </summary>
        public IList<IColorItem> GetColorsItemsForFormulaBook(IDatabase database, string searchFilter)
        {
            if (!HasColorItemsFor(database.Name))
            {
                try
                {
                    _formulaBookColorItems.Add(database.Name, _raimaDao.GetColorsItemsForFormulaBook(GetDatabaseForPartNumber(database.Part), searchFilter));
                }
                catch (Exception)
                {
                    return _raimaDao.GetColorsItemsForFormulaBook(database, searchFilter);
                }
            }

            if (!HasColorItemsFor(database.Name))
            {
                IList<IColorItem> emptyColorItems = new List<IColorItem>();
                return emptyColorItems;
            }

            return _formulaBookColorItems[database.Name];
        }

        public string GetFormulaMessage(string partNumber, short messageID)
        {
            return GetFormulaMessage(GetDatabaseForPartNumber(partNumber), messageID);
        }

        /// <summary>
        /// Messages are read from database.Path on first use. A null holder is not cached, so each
        /// later call tries again. A missing holder or message id yields "".
        /// </summary>
        public string GetFormulaMessage(IDatabase database, short messageID)
        {
            if (!HasCustomMessageHolder(database))
            {
                LoadCustomMessageHolder(database);
            }

            if (HasCustomMessageHolder(database) && _databasesToCustomMessageHolders[database].HasMessage(messageID))
            {
                return _databasesToCustomMessageHolders[database].GetMessage(messageID);
            }

            return "";
        }

        /// <summary>
        /// A null result from IRaimaDao is not cached and is returned as null, so callers must
        /// handle null. The next call asks IRaimaDao again.
        /// </summary>
        public IDelimiters GetDelimiters(IDatabase database)
        {
            if (!HasDelimiters(database))
            {
                LoadDelimiters(database);
            }

            if (!HasDelimiters(database))
            {
                return null;
            }

            return _databasesToDelimiters[database];
        }

        public IBaseBarcodeReader GetBaseBarcodeReader(IDatabase database, string selectedBarCodeSet)
        {
            // The reader is cached even when it is the null reader, so a BaseBarcodes.xml added
            // later is not picked up by this instance.
            if (!HasBaseBarcodeReader(database))
            {
                LoadBaseBarcodeReader(database);
            }

            if (!HasBaseBarcodeReader(database))
            {
                IBaseBarcodeReader nullBaseBarCodeReader = new NullBaseBarcodeReader();
                return nullBaseBarCodeReader;
            }

            return _databasesToBaseBarcodeReader[database];
        }

        /// <summary>
        /// Maps a list of option selections back to a product name; GetSelectionsForProductName
        /// does the reverse.
        /// </summary>
        public string GetProductNameForSelections(IDatabase database, IList<string> selections)
        {
            return GetProductNames(database).GetProductNameFor(selections);
        }

        private bool HasProduct(IDatabase database, string productName)
        {
            return GetProductNames(database).GetAllProductNames().Contains(productName);
        }

        /// <summary>
        /// LoadProductNames always stores an entry or throws, so the indexer that follows finds the
        /// key.
        /// </summary>
        private IProductNames GetProductNames(IDatabase database)
        {
            if (!HasProductNames(database))
            {
                LoadProductNames(database);
            }

            return _databasesToProductNames[database];
        }

        public IList<string> GetSelectionsForProductName(IDatabase database, string productName)
        {
            return GetProductNames(database).GetSelectionsForProductName(productName);
        }

        // Not required - Not Supported by This Database Type
        public List<SoldaTix.Paint.IBase> GetBasesForDatabase(IDatabase database)
        {
            throw new ApplicationException("This method is not supported by the Raima FormulaBook database");
        }

        // Not required - Not Supported by This Database Type
        public List<SoldaTix.Paint.IBase> GetBasesForDatabase(IDatabase database, string productName)
        {
            throw new ApplicationException("This method is not supported by the Raima FormulaBook database");
        }

        public void UpdateDatabaseInformation(IDatabase database)
        {
            throw new NotImplementedException("Only supported by SQL based Formula Book databases");
        }

        public SoldaTix.IReflectanceSet GetReflectanceSetForColor(IColorCollectionItem colorCollectionItem)
        {
            // Reads the property directly, with no database access.
            return colorCollectionItem.ReflectanceSet;
        }

        public List<Category> GetOptionCategoriesForFormulaBook(IDatabase database, string number)
        {
            throw new NotImplementedException("FormulaBook Lookup is no longer supported in Raima mode");
        }

        public IEnumerable<Option> GetFilteredOptionsForFormulaBookCategory(IDatabase database, List<string> selections, IColorCollectionItem selectedColorItem, IList<string> disabledProductNames)
        {
            throw new NotImplementedException("FormulaBook Lookup is no longer supported in Raima mode");
        }

        public int GetNumberOfOptionsForColor(IDatabase database, string number, string name)
        {
            throw new NotImplementedException("FormulaBook Lookup is no longer supported in Raima mode");
        }

        public List<SoldaTix.IColorant> GetColorantsForDatabase(IDatabase database)
        {
            // Colorants are read through FormulaDisplayParser on each call and are not cached
            // here.
            return _formulaDisplayParser.GetColorantsFromFile(database);
        }

        /// <summary>
        /// The name.dat file is always written to delimiters.NameDatDirectory first. Only when
        /// generateRaimaData is set are the source DBD files created in that same directory and the
        /// colours then added through IRaimaDao.
        /// </summary>
        public void CreateFormulaBook(string name, IMelbezaDatabaseConverterData melbezaDatabaseConverterData, IDelimiters delimiters, IConversionLogger formulaBookLogger, bool generateRaimaData, bool isCrf)
        {
            _nameDatBuilder.BuildNameDatFile(delimiters.NameDatDirectory, name, delimiters.PartNumber, delimiters.Version);

            if (generateRaimaData)
            {
                _raimaFandeckResources.CreateSourceDbdFiles(delimiters.NameDatDirectory);
                _raimaDao.AddRaimaFormulaBookColors(name, melbezaDatabaseConverterData, delimiters, formulaBookLogger, isCrf);
            }
        }

        public string GetProductNameForOptions(IDatabase database, IList<string> options)
        {
            throw new NotImplementedException("FormulaBook Lookup is no longer supported in Raima mode");
        }

        private bool HasProductNames(IDatabase database)
        {
            return _databasesToProductNames.ContainsKey(database);
        }

        private void LoadProductNames(IDatabase database)
        {
            _databasesToProductNames.Add(database, _productNameFactory.LoadProductNames(database));
        }

        #region Loading Methods
        private void LoadBaseBarcodeReader(IDatabase database)
        {
            string barcodeFilePath = Path.Combine(database.Path, BarcodeFileName);

            // Path.Combine joins database.Path with BaseBarcodes.xml. When the file exists it gets
            // an XML-backed reader; otherwise it gets the null reader.
            _databasesToBaseBarcodeReader.Add(database, File.Exists(barcodeFilePath) ? _baseBarcodeReaderFactory.CreateXMLBaseBarCodeReader(barcodeFilePath) : new NullBaseBarcodeReader());
        }

        private bool HasBaseBarcodeReader(IDatabase database)
        {
            return _databasesToBaseBarcodeReader.ContainsKey(database);
        }

        private bool HasDelimiters(IDatabase database)
        {
            return _databasesToDelimiters.ContainsKey(database);
        }

        private void LoadDelimiters(IDatabase database)
        {
            // A null return leaves the cache untouched, so GetDelimiters tries again on its next
            // call.
            IDelimiters delimiters = _raimaDao.GetDelimiters(database);

            if (delimiters != null)
            {
                _databasesToDelimiters.Add(database, delimiters);
            }
        }

        private void LoadCustomMessageHolder(IDatabase database)
        {
            // The holder is created from the database directory; a null result is not stored.
            ICustomMessageHolder customMessageHolder = _customMessageFactory.CreateCustomMessageHolder(database.Path);
            if (customMessageHolder != null)
            {
                _databasesToCustomMessageHolders.Add(database, customMessageHolder);
            }
        }

        private bool HasCustomMessageHolder(IDatabase database)
        {
            return _databasesToCustomMessageHolders.ContainsKey(database);
        }
        #endregion

        #region Main Helper Methods
        private IDatabase GetDatabaseForPartNumber(string databasePartNumber)
        {
            // Each call asks the installed-databases DAO; this class does not cache the result.
            return _installedDatabasesDao.GetFormulaBookDatabaseForPartNumber(databasePartNumber);
        }

        private bool HasProductLinesFor(IDatabase database)
        {
            return _databasesToProductNames.ContainsKey(database);
        }

        private bool HasCanSizesFor(IDatabase database)
        {
            return _canSizesPerColorCollection.ContainsKey(database.Name);
        }

        private bool HasMenuSelectionListFor(IDatabase database)
        {
            return _databasesToMenuSelections.ContainsKey(database);
        }

        private bool HasColorItemsFor(string databaseName)
        {
            return _formulaBookColorItems.ContainsKey(databaseName);
        }
        #endregion

        #region Lazy Loading of the data
        private void LoadProductLinesForColorCollection(IDatabase database)
        {
            _databasesToProductNames.Add(database, _productNameFactory.LoadProductNames(database));
        }

        /// <summary>
        /// Grouping by Name alone keeps whichever entry IRaimaDao returned first for that name,
        /// even if a later one has a different volume. The survivors are sorted by volume, then by
        /// name. For example, Quart 0.946, Gallon 3.785 and Quart 0.946 become Quart, Gallon.
        /// </summary>
        private void LoadCanSizesForColorCollection(IDatabase database)
        {
            // Canister sizes could be set for different products, which could have the same volume.
            // Group by CanLabel and select the first item to remove any repeats of CanSize, elements that have the same name and volume.
            IEnumerable<SoldaTix.CanSizes.ICanSize> canSizes =
                from canSize in _raimaDao.GetCanSizesForFormulaBook(database)
                group canSize by canSize.Name
                into uniqueCanSize
                select uniqueCanSize.First()
                into x
                orderby x.Volume, x.Name
                select x;

            _canSizesPerColorCollection.Add(database.Name, canSizes.ToList());
        }

        private void LoadMenuSelectionListFor(IDatabase database)
        {
            _databasesToMenuSelections.Add(database, _raimaDao.GetMenuSelectionsForDatabase(database));
        }

        private bool HasMenuBaseSelectionListFor(IDatabase database)
        {
            return _databasesToMenuBaseSelections.ContainsKey(database);
        }

        private void LoadMenuBaseSelectionListFor(IDatabase database)
        {
            // The selections are parsed from the formdata.dat binary file, not queried through
            // IRaimaDao.
            _databasesToMenuBaseSelections.Add(database, _menuBaseSelectionsFactory.LoadFormulaBookMenuSelections(database));
        }
        #endregion
    }
}
