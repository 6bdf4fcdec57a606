/*
 * Reads and writes formula books, fandecks and paint-line data stored in one SQL layout with
 * integer keys, so one object serves all three roles. Nearly every read goes through the private
 * Query helper, which opens a fresh connection per call, binds name/value parameter pairs and maps
 * each row with a reader delegate; writes use Insert, which returns the new identity so child rows
 * can point at their parent. Colors come from LoadColors, which joins reflectance rows into
 * fandeck colors. Formula, fandeck and designator lookups build on that. Calls that do not depend
 * on the layout go to a FormulaBookDao that is handed this object back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.CanSizes;
using SoldaTix.DatabaseUtils;
using SoldaTix.Fandeck;
using SoldaTix.Paint;
using SoldaTix.ProductNames;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using EvreRo.Dao;
using EvreRo.Formulation;

namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// Reads and writes the second SQL layout (int keys, no FORMULABOOK table; one database per
    /// formula book, fandeck or paint line), so one instance serves as formula book, fandeck and
    /// paint database DAO. Lookups that do not depend on the layout go to a FormulaBookDao.
    /// </summary>
    public class SQLSchema2Dao : IPaintLineDao
    {
        /// <summary>
        /// Base file name for the fandeck database; CreateFandeck joins it to the output folder and
        /// passes the result to the create scripts as the physical name.
        /// </summary>
        private const string FandeckDatabaseFileName = "fandeck";

        /// <summary>
        /// The geometries a fandeck color keeps reflectances for, stored in REFLECTANCES.Geometry.
        /// </summary>
        private static readonly EGeometry[] StoredGeometries = { EGeometry.Geometry045, EGeometry.GeometrySphereIncluded, EGeometry.GeometrySphereColorgen };

        private readonly EApplicationType _applicationType;
        private readonly IInstalledDatabasesDao _installedDatabasesDao;
        private readonly ProductNamesSqlFactory _productNamesSqlFactory;
        private readonly IFormulaRoundingSettings _formulaRoundingSettings;
        private readonly IFandeckColorFactory _fandeckColorFactory;
        /// <summary>
        /// Created in the constructor with this object as its DAO, so the calls delegated to it
        /// (color items, messages, option categories, barcode readers) can come back into this
        /// class.
        /// </summary>
        private readonly FormulaBookDao _formulaBookDao;

        public SQLSchema2Dao(EApplicationType applicationType, IInstalledDatabasesDao installedDatabasesDao, ProductNamesSqlFactory productNamesSqlFactory,
            IFormulaRoundingSettings formulaRoundingSettings, IList<IDatabase> fandeckDatabases, IFandeckColorFactory fandeckColorFactory)
        {
            // The application type picks the connection string in every query and in the create
            // and detach calls, so it is kept for the object's lifetime.
            _applicationType = applicationType;
            _installedDatabasesDao = installedDatabasesDao;
            _productNamesSqlFactory = productNamesSqlFactory;
            _formulaRoundingSettings = formulaRoundingSettings;
            _fandeckColorFactory = fandeckColorFactory;
            // A new Cancelable is made here, so nothing outside this constructor holds it to
            // cancel work done through the delegate.
            _formulaBookDao = new FormulaBookDao(applicationType, this, fandeckDatabases, formulaRoundingSettings, new Cancelable(), installedDatabasesDao);
        }

        #region Formula book

        public IProductNames GetProductLinesForFormulaBook(IDatabase database)
        {
            // Every product-name lookup (product for selections, selections for product,
            // paint-line product lines) goes through this call, so they all share the same factory
            // result.
            return _productNamesSqlFactory.CreateProductNamesSchema2(database, _applicationType);
        }

        public IList<ICanSize> GetCanSizesForFormulaBook(string databasePartNumber)
        {
            // Resolves the part number among the installed formula books first and then the paint
            // lines; an unknown part number throws from First.
            return GetCanSizesForFormulaBook(GetDatabaseForPartNumber(databasePartNumber));
        }

        public IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database)
        {
            // Sorted by CanIndex, unlike GetUnsortedCanSizesFor, which reads the same columns in
            // the order the server returns them.
            return Query(database, "SELECT CanName, ShortName, CanVolume, CanIndex FROM CANSIZES ORDER BY CanIndex", ReadCanSize);
        }

        /// <summary>
        /// The can sizes the product's formulas allow, each once, in CanIndex order.
        /// </summary>
        public IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database, string productName)
        {
            // DISTINCT is needed because the same can size is allowed by many of the product's
            // formulas; without it each size would repeat once per formula.
            return Query(database, "SELECT DISTINCT CANSIZES.CanName, CANSIZES.ShortName, CANSIZES.CanVolume, CANSIZES.CanIndex" + FromFormulasSql +
                                   " INNER JOIN ALLOWEDCANSIZES ON ALLOWEDCANSIZES.FormulaId = FORMULAS.FormulaId INNER JOIN CANSIZES ON ALLOWEDCANSIZES.CanSizeId = CANSIZES.CanSizeId" +
                                   " WHERE PRODUCTLINES.ProductName = @ProductName ORDER BY CANSIZES.CanIndex", ReadCanSize, "@ProductName", productName);
        }

        /// <summary>
        /// The can sizes the product's formula for this color allows.
        /// </summary>
        public IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database, string productName, IColorCollectionItem colorItem)
        {
            // The color is matched on both name and number, so two colors sharing a name but not a
            // number give separate results.
            return Query(database, "SELECT DISTINCT CANSIZES.CanName, CANSIZES.ShortName, CANSIZES.CanVolume, CANSIZES.CanIndex" + FromFormulasSql +
                                   " INNER JOIN ALLOWEDCANSIZES ON ALLOWEDCANSIZES.FormulaId = FORMULAS.FormulaId INNER JOIN CANSIZES ON ALLOWEDCANSIZES.CanSizeId = CANSIZES.CanSizeId" +
                                   " WHERE PRODUCTLINES.ProductName = @ProductName AND COLORS.ColorName = @ColorName AND COLORS.ColorNumber = @ColorNumber ORDER BY CANSIZES.CanIndex",
                ReadCanSize, "@ProductName", productName, "@ColorName", colorItem.Name, "@ColorNumber", colorItem.Number);
        }

        public IList<FormulaDesignator> GetFormulaDesignatorsForFormulaBook(string databaseName, string nameNumberSearchFilter, string productNameSearchFilter,
            IFandeckDao fandeckDao, object sender, IList<string> disabledProducts)
        {
            // The fandeck DAO and sender are not used; a null collection name means every color of
            // the book is considered, and the designators then carry the database name as their
            // collection.
            return GetFormulaDesignators(GetDatabaseForPartNumber(databaseName), null, nameNumberSearchFilter, productNameSearchFilter, disabledProducts);
        }

        public IList<FormulaBookMenuSelections> GetMenuSelectionsForDatabase(IDatabase database)
        {
            // Only product lines that have at least one formula are offered, because of the inner
            // join to FORMULAS.
            return Query(database, "SELECT DISTINCT PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3 FROM PRODUCTLINES" +
                                   " INNER JOIN FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId ORDER BY PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3",
                r => new FormulaBookMenuSelections(Text(r, 0), Text(r, 1), Text(r, 2)));
        }

        public IList<MenuBaseSelections> GetMenuAndBaseSelectionsForDatabase(IDatabase database, IList<string> disabledProducts)
        {
            // ProductName is selected so that disabled products can be filtered out in memory
            // afterwards; rows that differ only by product therefore stay separate after DISTINCT.
            // A null base display name falls back to the base name, and every base is numbered 0.
            return Query(database, "SELECT DISTINCT PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3, BASES.BaseName, BASES.DisplayName, PRODUCTLINES.ProductName FROM PRODUCTLINES" +
                                   " INNER JOIN BASES ON PRODUCTLINES.BaseId = BASES.BaseId INNER JOIN FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId" +
                                   " ORDER BY PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3",
                    r => new { Product = Text(r, 5), Selection = new MenuBaseSelections(Text(r, 0), Text(r, 1), Text(r, 2), new Base(Text(r, 3), Text(r, 4) ?? Text(r, 3), 0)) })
                .Where(s => disabledProducts == null || !disabledProducts.Contains(s.Product)).Select(s => s.Selection).ToList();
        }

        /// <summary>
        /// One formula per allowed can size of each of the color's formulas, its colorant amounts
        /// scaled from the native can size. Sizes that cannot be scaled are left out; when none can,
        /// the last scaling failure is thrown.
        /// </summary>
        public IList<Formula> GetFormulasForFormulaBookColorAndNumber(IDatabase database, string colorName, string colorNumber, bool autoConvert = true)
        {
            // Delimiters are read once and shared by every pigment quantity and formula built
            // below, instead of once per formula.
            var delimiters = GetDelimiters(database);
            // MessageId is read as text and parsed, so a null or non-numeric value gives 0; for
            // example "12" gives 12 and "x" gives 0. The native can size is read from columns 7 to
            // 10, the CANSIZES row joined on NativeCanSizeId.
            var rows = Query(database, "SELECT FORMULAS.FormulaId, PRODUCTLINES.ProductName, BASES.BaseName, PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3, FORMULAS.MessageId," +
                                       " CANSIZES.CanName, CANSIZES.ShortName, CANSIZES.CanVolume, CANSIZES.CanIndex" + FromFormulasSql +
                                       " INNER JOIN BASES ON PRODUCTLINES.BaseId = BASES.BaseId INNER JOIN CANSIZES ON FORMULAS.NativeCanSizeId = CANSIZES.CanSizeId" +
                                       " WHERE COLORS.ColorName = @ColorName AND COLORS.ColorNumber = @ColorNumber ORDER BY FORMULAS.ProductLineIndex",
                r => new
                {
                    FormulaId = r.GetInt32(0), Product = Text(r, 1), BaseName = Text(r, 2), Option1 = Text(r, 3), Option2 = Text(r, 4), Option3 = Text(r, 5),
                    MessageId = short.TryParse(Text(r, 6), out var messageId) ? messageId : (short)0, NativeCanSize = ReadCanSize(r, 7)
                }, "@ColorName", colorName, "@ColorNumber", colorNumber);

            var formulas = new List<Formula>();
            // Holds only the most recent scaling failure; it is thrown only when no formula at all
            // could be produced.
            FormulaBookCannotScaleException couldNotScale = null;
            foreach (var row in rows)
            {
                // Each formula row opens its own connections for its colorant amounts and its
                // allowed can sizes, because Query connects per call.
                var pigmentQuantities = GetPigmentQuantitiesForFormula(database, row.FormulaId, delimiters);
                var allowedCanSizes = Query(database, "SELECT CANSIZES.CanName, CANSIZES.ShortName, CANSIZES.CanVolume, CANSIZES.CanIndex FROM ALLOWEDCANSIZES" +
                                                      " INNER JOIN CANSIZES ON ALLOWEDCANSIZES.CanSizeId = CANSIZES.CanSizeId WHERE ALLOWEDCANSIZES.FormulaId = @FormulaId ORDER BY CANSIZES.CanIndex",
                    ReadCanSize, "@FormulaId", row.FormulaId);
                // Sets one bit per allowed can size at the position given by its Number; for
                // example numbers 0 and 3 give 1 | 8 = 9. The result is cast to short, so only the
                // low 16 bits are kept, and the same mask is stored on every formula of this row.
                var canSizeBitMask = (short)allowedCanSizes.Aggregate(0, (mask, canSize) => mask | (1 << canSize.Number));
                foreach (var canSize in allowedCanSizes)
                {
                    // Each can size is scaled from the same native quantities in a new collection,
                    // so one size's result never feeds the next; couldScale tells whether this
                    // size can be used.
                    var scaled = ScalingUtility.ScalePigmentCollection(new System.Collections.ObjectModel.ObservableCollection<IPigmentQuantity>(pigmentQuantities),
                        row.NativeCanSize.Volume, canSize.Volume, _formulaRoundingSettings.FormulaRounding, out var couldScale);
                    if (!couldScale)
                    {
                        // A failed size is skipped rather than stopping the loop, so the other
                        // sizes of this and later formulas are still returned.
                        couldNotScale = new FormulaBookCannotScaleException(row.NativeCanSize, canSize);
                        continue;
                    }
                    // One formula per product and can size; the empty float array and the options
                    // are passed as they are, and the can size given is the target size, not the
                    // native one.
                    formulas.Add(new Formula(row.Product, new float[0], canSizeBitMask, new List<IPigmentQuantity>(scaled), canSize, row.BaseName, delimiters,
                        row.MessageId, row.Option1, row.Option2, row.Option3));
                }
            }
            // When some sizes scaled and others did not, the failures are dropped silently; an
            // empty list is returned without throwing when the color has no formulas at all.
            if (formulas.Count == 0 && couldNotScale != null)
            {
                throw couldNotScale;
            }
            return formulas;
        }

        public IList<IColorItem> GetColorsItemsFormulasForFormulaBook(IDatabase database, out IDictionary<IColorItem, IList<Formula>> formulas, out int totalNumberFormulas)
        {
            // Always throws; callers that need the full color-to-formula map must use another
            // formula book DAO.
            throw new ApplicationException("This method is only implemented by the Raima Formula book dao");
        }

        /// <summary>
        /// The product's formula for the color at the named can size, or null when there is none.
        /// </summary>
        public Formula GetFormulaFor(string databasePartNumber, string colorName, string colorNumber, string productLine, string canSize)
        {
            // Loads and scales every formula of the color across all products, then keeps the
            // first whose product line and can size name match, or null.
            return GetFormulasForFormulaBookColorAndNumber(GetDatabaseForPartNumber(databasePartNumber), colorName, colorNumber)
                .FirstOrDefault(formula => formula.ProductLine == productLine && formula.CanSize.Name == canSize);
        }

        public IList<IColorItem> GetColorsItemsForFormulaBook(IDatabase database, string searchFilter)
        {
            return _formulaBookDao.GetColorsItemsForFormulaBook(database, searchFilter);
        }

        public IList<IColorItem> GetSearchCorrectColorsItemsForFormulaBook(IDatabase database)
        {
            // A null collection and the search-and-correct flag return only colors marked for
            // search and correct, from the whole database.
            return GetColorItems(database, null, true);
        }

        public string GetFormulaMessage(string databasePartNumber, short messageID)
        {
            return GetFormulaMessage(GetDatabaseForPartNumber(databasePartNumber), messageID);
        }

        public string GetFormulaMessage(IDatabase database, short messageID)
        {
            return _formulaBookDao.GetFormulaMessage(database, messageID);
        }

        public List<IBase> GetBasesForDatabase(IDatabase database, string productName)
        {
            // Bases are filtered through the product lines that use them; a product with no lines
            // gives an empty list.
            return GetBases(database, " INNER JOIN PRODUCTLINES ON PRODUCTLINES.BaseId = BASES.BaseId WHERE PRODUCTLINES.ProductName = @ProductName", "@ProductName", productName);
        }

        public void UpdateDatabaseInformation(IDatabase database)
        {
            // The UPDATE has no WHERE clause, so every row of MELBEZADATABASE is set to the
            // database's current name, part and version.
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            using (var command = CreateCommand(connection, "UPDATE MELBEZADATABASE SET DatabaseName = @DatabaseName, DatabasePartNumber = @DatabasePartNumber, DatabaseVersion = @DatabaseVersion",
                       new object[] { "@DatabaseName", database.Name, "@DatabasePartNumber", database.Part, "@DatabaseVersion", database.Version }))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public IReflectanceSet GetReflectanceSetForColor(IColorCollectionItem colorCollectionItem)
        {
            // No query is made; the set is whatever the item already carries.
            return colorCollectionItem.ReflectanceSet;
        }

        public List<Category> GetOptionCategoriesForFormulaBook(IDatabase database, string number)
        {
            return _formulaBookDao.GetOptionCategoriesForFormulaBook(database, number);
        }

        public IEnumerable<Option> GetFilteredOptionsForFormulaBookCategory(IDatabase database, List<string> selections, IColorCollectionItem selectedColorItem, IList<string> disabledProductNames)
        {
            return _formulaBookDao.GetFilteredOptionsForFormulaBookCategory(database, selections, selectedColorItem, disabledProductNames);
        }

        public int GetNumberOfOptionsForColor(IDatabase database, string number, string name)
        {
            return _formulaBookDao.GetNumberOfOptionsForColor(database, number, name);
        }

        public string GetProductNameForOptions(IDatabase database, IList<string> options)
        {
            return GetProductNameForSelections(database, options);
        }

        #endregion

        #region Common

        public IDelimiters GetDelimiters(IDatabase database)
        {
            // Four delimiter units are read from groups of four columns starting at 0, 4, 8 and
            // 12, and the termination string from column 16. First throws when DELIMITERS is
            // empty, so a database without that row cannot load formulas.
            return Query(database, "SELECT MajorTitle, MajorUnit, MajorPrefix, MajorSuffix, MinorTitle, MinorUnit, MinorPrefix, MinorSuffix, SubMinorTitle, SubMinorUnit, SubMinorPrefix, SubMinorSuffix," +
                                   " SubSubMinorTitle, SubSubMinorUnit, SubSubMinorPrefix, SubSubMinorSuffix, TerminationString FROM DELIMITERS",
                r => new Delimiters(ReadDelimiterUnit(r, 0), ReadDelimiterUnit(r, 4), ReadDelimiterUnit(r, 8), ReadDelimiterUnit(r, 12), database.Path, Text(r, 16), database.Part, database.Version)).First();
        }

        public IBaseBarcodeReader GetBaseBarcodeReader(IDatabase database, string selectedBarCodeSet)
        {
            return _formulaBookDao.GetBaseBarcodeReader(database, selectedBarCodeSet);
        }

        public string GetProductNameForSelections(IDatabase database, IList<string> selections)
        {
            return GetProductLinesForFormulaBook(database).GetProductNameFor(selections);
        }

        public IList<string> GetSelectionsForProductName(IDatabase database, string productName)
        {
            return GetProductLinesForFormulaBook(database).GetSelectionsForProductName(productName);
        }

        public List<IBase> GetBasesForDatabase(IDatabase database)
        {
            // An empty join and filter gives every base in the database, numbered in name order.
            return GetBases(database, "");
        }

        public List<IColorant> GetColorantsForDatabase(IDatabase database)
        {
            return Query(database, "SELECT ColorantName, R, G, B FROM COLORANTS ORDER BY ColorantName", r =>
            {
                // A colorant with a missing or negative channel gets Color.Empty, and its HTML
                // color string is made from that.
                var color = ReadColor(r, 1);
                return (IColorant)new Colorant(r.GetString(0), color, ColorTranslator.ToHtml(color));
            });
        }

        #endregion

        #region Fandeck

        public IList<IColorItem> GetColorItemsForFandeckBook(IDatabase database, string colorCollection)
        {
            // Returns only colors marked for lookup, in the named collection or, when it is null,
            // in the whole database.
            return GetColorItems(database, colorCollection, false);
        }

        /// <summary>
        /// Colors whose name or number holds the filter, ignoring case; an empty filter gives all.
        /// </summary>
        public IList<IColorItem> GetColorItemsForFandeckBook(IDatabase database, string searchFilter, string colorCollection, object sender = null)
        {
            // A null filter becomes an empty string, and every string contains the empty string,
            // so no filter returns all lookup colors.
            var filter = (searchFilter ?? "").ToLower();
            return GetColorItems(database, colorCollection, false).Where(c => c.Name.ToLower().Contains(filter) || c.Number.ToLower().Contains(filter)).ToList();
        }

        public FandeckColor GetColorItem(IDatabase database, string name, string number)
        {
            // When no color matches, FirstOrDefault gives null.
            return LoadColors(database, " WHERE COLORS.ColorName = @ColorName AND COLORS.ColorNumber = @ColorNumber", "@ColorName", name, "@ColorNumber", number)
                .Select(c => c.FandeckColor).FirstOrDefault();
        }

        /// <summary>
        /// Creates the folder with its name.dat and an empty second layout database
        /// (fandeck.mdf) that holds the fandeck's name, part and version.
        /// </summary>
        public void CreateFandeck(string fandeckOutputFolder, string fandeckName, string fandeckPartNumber, string fandeckVersion)
        {
            // The folder is made first because both the name.dat file and the database file are
            // written into it.
            Directory.CreateDirectory(fandeckOutputFolder);
            new NameDatBuilder().BuildNameDatFile(fandeckOutputFolder, fandeckName, fandeckPartNumber, fandeckVersion);
            var writerFactory = new MelbezaDatabaseWriterFactory();
            // The SQL database name is derived from the part number; AddFandeckColors and
            // DetatchSQLDatabase derive it the same way from name.dat, so the three must agree on
            // the part number.
            var databaseName = DatabaseUtility.GetDatabaseNameFromPartNumber(fandeckPartNumber);
            var physicalName = Path.Combine(fandeckOutputFolder, FandeckDatabaseFileName);
            // This connection uses the server-level connection string, since the database does not
            // exist yet.
            using (var connection = new SqlConnection(SqlConnectionProvider.GetConnectionString(_applicationType)))
            {
                connection.Open();
                // The database-creating script runs before the layout script, because the second
                // one builds its tables in the database the first one makes; each is formatted
                // with the database name and the physical file path.
                foreach (var script in new[] { writerFactory.GetCreateMelbezaSqlDatabaseScript(), writerFactory.GetCreateSqlDatabaseVersion2Script() })
                {
                    using (var command = new SqlCommand(string.Format(script, databaseName, physicalName), connection))
                    {
                        command.ExecuteNonQuery();
                    }
                }
            }
            // The database record is written through a connection to the new database only after
            // both scripts have run.
            writerFactory.CreateVersion2DatabaseWriter(SqlConnectionProvider.GetConnectionStringForDatabase(_applicationType, databaseName))
                .AddDatabase(new Database(fandeckName, fandeckOutputFolder, fandeckPartNumber, fandeckVersion, EDatabaseType.Fandeck, null));
        }

        /// <summary>
        /// Adds each color to the fandeck in the folder, in its color collection (the fandeck's name
        /// when it has none), with its reflectances of every stored geometry.
        /// </summary>
        public void AddFandeckColors(string fandeckPath, IList<FandeckColor> fandeckColors, IProgressReporter progressReporter, GenericEventWithIntHandler onSaveProgressPercentChanged = null,
            GenericEventWithStringHandler onBusyTextChanged = null)
        {
            var nameDat = new NameDat(fandeckPath);
            // Maps collection names to their new ids so each collection is inserted once per call,
            // however many colors share it.
            var collectionIds = new Dictionary<string, int>();
            // One connection stays open for all inserts; the part number comes from the folder's
            // name.dat, as in CreateFandeck.
            using (var connection = new SqlConnection(SqlConnectionProvider.GetConnectionStringForDatabase(_applicationType, DatabaseUtility.GetDatabaseNameFromPartNumber(nameDat.PartNumber))))
            {
                connection.Open();
                for (var i = 0; i < fandeckColors.Count; i++)
                {
                    var color = fandeckColors[i];
                    // A color with no collection goes into a collection named after the fandeck.
                    var collection = color.ColorCollection ?? nameDat.Name;
                    if (!collectionIds.ContainsKey(collection))
                    {
                        // Collections are always inserted fresh in each call, so calling twice
                        // with the same collection name adds a second COLORCOLLECTIONS row.
                        collectionIds[collection] = Insert(connection, "INSERT INTO COLORCOLLECTIONS (CollectionName) VALUES (@CollectionName)", "@CollectionName", collection);
                    }
                    var colorId = Insert(connection, "INSERT INTO COLORS (ColorName, ColorNumber, CollectionId, BarCode) VALUES (@ColorName, @ColorNumber, @CollectionId, @BarCode)",
                        "@ColorName", color.Name, "@ColorNumber", color.Number, "@CollectionId", collectionIds[collection], "@BarCode", color.BarCode);
                    // Only the stored geometries for which the color has reflectances get a
                    // REFLECTANCES row; a color with none gets only its COLORS row.
                    foreach (var geometry in StoredGeometries.Where(g => color.GetReflectanceSet().HasReflectances(g)))
                    {
                        var reflectanceId = Insert(connection, "INSERT INTO REFLECTANCES (ColorId, Geometry, Instrument) VALUES (@ColorId, @Geometry, @Instrument)",
                            "@ColorId", colorId, "@Geometry", (short)geometry, "@Instrument", color.InstrumentName);
                        var values = color.GetReflectances(geometry);
                        // More than 16 values are taken as a 10 nm grid and 16 or fewer as a 20 nm
                        // grid, both starting at 400 nm; for example 31 values give 400 to 700 in
                        // steps of 10, and 16 values give 400 to 700 in steps of 20.
                        var step = values.Length > 16 ? 10 : 20;
                        for (var v = 0; v < values.Length; v++)
                        {
                            Insert(connection, "INSERT INTO REFLECTANCEVALUES (ReflectanceId, Wavelength, Value) VALUES (@ReflectanceId, @Wavelength, @Value)",
                                "@ReflectanceId", reflectanceId, "@Wavelength", 400 + v * step, "@Value", (double)values[v]);
                        }
                    }
                    progressReporter?.IncrementProgress();
                    // Integer percentage of colors saved; with 3 colors it reports 33, 66 and 100.
                    onSaveProgressPercentChanged?.Invoke((i + 1) * 100 / fandeckColors.Count);
                }
            }
        }

        public IEnumerable<FandeckColor> GetFandeckColorsForFandeck(IDatabase database, string colorCollection = null, GenericEventWithIntHandler onSaveProgressPercentChanged = null,
            GenericEventWithStringHandler onBusyTextChanged = null, string analyzingDatabaseStatus = null, string preparingToConvertStatus = null, string readingRecordStatus = null)
        {
            // With a null collection no WHERE clause is added, and the unused parameter is sent as
            // DBNull; the progress and status arguments are not used.
            return LoadColors(database, colorCollection == null ? "" : " WHERE COLORCOLLECTIONS.CollectionName = @CollectionName", "@CollectionName", colorCollection)
                .Select(c => c.FandeckColor).ToList();
        }

        public FandeckColor GetFandeckColor(string name, string number, int index, EGeometry geometry, float[] refls045, float[] reflsSphereIncluded, float[] reflsSphereColorgen)
        {
            return _fandeckColorFactory.CreateFandeckColor(name, number, index, geometry, refls045, reflsSphereIncluded, reflsSphereColorgen);
        }

        public void DetatchSQLDatabase(string fandeckPath)
        {
            // The database is detached before its log files are deleted, since attached files
            // could not be removed.
            DatabaseUtility.DetachDatabase(DatabaseUtility.GetDatabaseNameFromPartNumber(new NameDat(fandeckPath).PartNumber), SqlConnectionProvider.GetConnectionString(_applicationType));
            DatabaseUtility.DeleteAllLdfFiles(fandeckPath);
        }

        public List<EGeometry> GetAvailableGeometriesForFandeck(IDatabase database)
        {
            // Geometry is stored as a short, as written by AddFandeckColors, and read back into
            // the enum.
            return Query(database, "SELECT DISTINCT Geometry FROM REFLECTANCES ORDER BY Geometry", r => (EGeometry)r.GetInt16(0));
        }

        public IEnumerable<string> GetColorCollectionsForFandeck(IDatabase colorCollectionDatabase)
        {
            return Query(colorCollectionDatabase, "SELECT CollectionName FROM COLORCOLLECTIONS ORDER BY CollectionName", r => r.GetString(0));
        }

        #endregion

        #region Paint database

        public IProductNames GetProductLinesFor(IDatabase database)
        {
            // Paint lines and formula books share the same product-line reading in this layout.
            return GetProductLinesForFormulaBook(database);
        }

        public List<IBase> GetBasesForDatabaseAndCanSize(IDatabase database, ICanSize canSize)
        {
            // Only bases used by a product line that has a formula allowing the named can size are
            // returned.
            return GetBases(database, BasesWithCanSizeSql, "@CanName", canSize.Name);
        }

        public List<IBase> GetBasesForDatabaseAndProductLine(IDatabase database, string productName)
        {
            return GetBasesForDatabase(database, productName);
        }

        public List<IBase> GetBasesFor(IDatabase database, string productName, ICanSize canSize)
        {
            // Appends the product filter with AND to the can-size WHERE clause already held in
            // BasesWithCanSizeSql.
            return GetBases(database, BasesWithCanSizeSql + " AND PRODUCTLINES.ProductName = @ProductName", "@CanName", canSize.Name, "@ProductName", productName);
        }

        public List<IBase> GetBasesFor(IDatabase database, IList<string> selections, ICanSize canSize)
        {
            // The selections are first turned into one product name; the bases then follow the
            // string path above.
            return GetBasesFor(database, GetProductNameForSelections(database, selections), canSize);
        }

        public List<IBase> GetBasesForColorantFile(IDatabase database, string colorantFile)
        {
            // The colorant file is matched against BASES.CalsetName.
            return GetBases(database, " WHERE BASES.CalsetName = @CalsetName", "@CalsetName", colorantFile);
        }

        public IList<IBase> GetBasesForColorantFileAndCanSize(IDatabase database, string colorantFile, ICanSize canSize)
        {
            return GetBases(database, BasesWithCanSizeSql + " AND BASES.CalsetName = @CalsetName", "@CanName", canSize.Name, "@CalsetName", colorantFile);
        }

        public List<Category> GetOptionCategoriesForDatabase(IDatabase database)
        {
            // A null number asks the delegate for the option categories of the whole database
            // rather than of one color.
            return GetOptionCategoriesForFormulaBook(database, null);
        }

        /// <summary>
        /// The values of the next option (after those selected) of the product lines that match the
        /// selections, leaving out disabled products.
        /// </summary>
        public List<Option> GetFilteredOptionsForCategory(IDatabase database, List<string> selections, IList<string> disabledProductNames)
        {
            // Each line's non-empty options are kept in order, so a null Option2 moves Option3 up.
            // A line matches when its options start with the selections and it has at least one
            // more; for example selections Interior and options Interior, Flat yield Flat, while
            // an Interior line with no further option yields nothing.
            return Query(database, "SELECT Option1, Option2, Option3, Option4, ProductName FROM PRODUCTLINES",
                    r => new { Options = Enumerable.Range(0, 4).Select(i => Text(r, i)).Where(o => !string.IsNullOrEmpty(o)).ToList(), Product = Text(r, 4) })
                .Where(p => (disabledProductNames == null || !disabledProductNames.Contains(p.Product)) && p.Options.Count > selections.Count && p.Options.Take(selections.Count).SequenceEqual(selections))
                .Select(p => p.Options[selections.Count]).Distinct().Select(o => new Option(o, o)).ToList();
        }

        public List<ICanSize> GetCanSizesFor(IDatabase database)
        {
            // Copied into a List because the paint-line interface asks for List rather than IList.
            return GetCanSizesForFormulaBook(database).ToList();
        }

        public List<ICanSize> GetCanSizesFor(IDatabase database, string productLine)
        {
            return GetCanSizesForFormulaBook(database, productLine).ToList();
        }

        public List<ICanSize> GetCanSizesFor(IDatabase database, IList<string> selections)
        {
            return GetCanSizesFor(database, GetProductNameForSelections(database, selections));
        }

        public List<ICanSize> GetUnsortedCanSizesFor(IDatabase database)
        {
            // No ORDER BY, so the order is whatever the server returns.
            return Query(database, "SELECT CanName, ShortName, CanVolume, CanIndex FROM CANSIZES", ReadCanSize);
        }

        /// <summary>
        /// The calibration set (colorant file) of the product's bases, or an empty string.
        /// </summary>
        public string GetColorantFileFor(IDatabase database, string productName)
        {
            // When several calibration sets exist for the product, the first row returned is used,
            // with no ORDER BY to fix which.
            return Query(database, "SELECT DISTINCT BASES.CalsetName FROM BASES INNER JOIN PRODUCTLINES ON PRODUCTLINES.BaseId = BASES.BaseId" +
                                   " WHERE PRODUCTLINES.ProductName = @ProductName AND BASES.CalsetName IS NOT NULL", r => r.GetString(0), "@ProductName", productName).FirstOrDefault() ?? "";
        }

        public string GetColorantFileFor(IDatabase database, List<string> selections)
        {
            return GetColorantFileFor(database, GetProductNameForSelections(database, selections));
        }

        /// <summary>
        /// This layout holds no gloss data.
        /// </summary>
        public bool IsGlossDataAvailableFor(IDatabase database, List<string> selections)
        {
            return false;
        }

        public string GetSheenSelectionFor(IDatabase database, List<string> selections, double measuredGloss)
        {
            // Always empty, in line with this layout having no gloss data.
            return "";
        }

        #endregion

        #region Paint line

        public IList<string> GetColorCollectionsForPaintLine(IDatabase database)
        {
            // Paint lines keep their color collections in the same table as fandecks, in name
            // order.
            return GetColorCollectionsForFandeck(database).ToList();
        }

        public IList<IColorItem> GetColorItemsForColorCollection(IDatabase database, string colorCollection)
        {
            return GetColorItems(database, colorCollection, false);
        }

        public IList<IColorItem> GetSearchCorrectColorItemsForColorCollection(IDatabase database, string colorCollection, bool _isSearchAndCorrect)
        {
            // The flag chooses between colors marked for search and correct and colors marked for
            // lookup.
            return GetColorItems(database, colorCollection, _isSearchAndCorrect);
        }

        public IList<FormulaDesignator> GetFormulaDesignatorsForPaintLine(string databasePartNumber, string collectionName, string nameNumberSearchFilter, string productNameSearchFilter,
            IFandeckDao fandeckDao, object sender, IList<string> disabledProducts)
        {
            // The paint line database is resolved by its part number through the installed
            // databases DAO, and the collection narrows the designators to that collection's
            // colors.
            return GetFormulaDesignators(_installedDatabasesDao.GetPaintLineDatabasesForPartNumber(databasePartNumber), collectionName, nameNumberSearchFilter, productNameSearchFilter, disabledProducts);
        }

        public bool SupportsFormulation(IDatabase database)
        {
            // COUNT always returns one row, so First cannot fail; any stored formulation file
            // counts as support.
            return Query(database, "SELECT COUNT(*) FROM FORMULATIONINFOFILES", r => r.GetInt32(0)).First() > 0;
        }

        /// <summary>
        /// Writes the stored colorant (IFS) file into the destination folder under its own name.
        /// </summary>
        public void ExtractIFSFile(IDatabase paintDatabase, string ifsFile, string destination)
        {
            // First throws when no file has that name; the contents are read as a string and
            // written as text, overwriting any file of that name.
            var contents = Query(paintDatabase, "SELECT FileContents FROM FORMULATIONINFOFILES WHERE Filename = @Filename", r => r.GetString(0), "@Filename", ifsFile).First();
            Directory.CreateDirectory(destination);
            File.WriteAllText(Path.Combine(destination, ifsFile), contents);
        }

        public Color GetRGBForColorant(IDatabase database, string name)
        {
            // With no matching colorant FirstOrDefault gives the default Color, which equals
            // Color.Empty.
            return Query(database, "SELECT R, G, B FROM COLORANTS WHERE ColorantName = @ColorantName", r => ReadColor(r, 0), "@ColorantName", name).FirstOrDefault();
        }

        public string GetSpectroModelForCalset(IDatabase database)
        {
            // The first non-empty spectro model among the stored files, or an empty string when
            // there is none.
            return Query(database, "SELECT SpectroModel FROM FORMULATIONINFOFILES", r => Text(r, 0)).FirstOrDefault(model => !string.IsNullOrEmpty(model)) ?? "";
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Shared FROM clause that links each formula to its product line and its color; the
        /// callers append further joins and their WHERE clause.
        /// </summary>
        private const string FromFormulasSql = " FROM FORMULAS INNER JOIN PRODUCTLINES ON FORMULAS.ProductLineId = PRODUCTLINES.ProductLineId INNER JOIN COLORS ON FORMULAS.ColorId = COLORS.ColorId";

        /// <summary>
        /// Ends with the can-size WHERE clause, so callers add extra conditions starting with AND.
        /// </summary>
        private const string BasesWithCanSizeSql = " INNER JOIN PRODUCTLINES ON PRODUCTLINES.BaseId = BASES.BaseId INNER JOIN FORMULAS ON FORMULAS.ProductLineId = PRODUCTLINES.ProductLineId" +
                                                   " INNER JOIN ALLOWEDCANSIZES ON ALLOWEDCANSIZES.FormulaId = FORMULAS.FormulaId INNER JOIN CANSIZES ON ALLOWEDCANSIZES.CanSizeId = CANSIZES.CanSizeId" +
                                                   " WHERE CANSIZES.CanName = @CanName";

        /// <summary>
        /// The installed formula book or paint line with the part number.
        /// </summary>
        private IDatabase GetDatabaseForPartNumber(string databasePartNumber)
        {
            // Formula books are searched before paint lines, so a part number present in both
            // resolves to the formula book; no match throws.
            return _installedDatabasesDao.GetFormulaBookDatabases().Concat(_installedDatabasesDao.GetPaintLineDatabases()).First(database => database.Part == databasePartNumber);
        }

        /// <summary>
        /// Bases in name order, numbered from 0; the join and filter follow FROM BASES.
        /// </summary>
        private List<IBase> GetBases(IDatabase database, string joinAndFilter, params object[] parameters)
        {
            // The counter is captured by the row reader, so bases are numbered 0, 1, 2 in the
            // order the rows arrive.
            var index = 0;
            // A null display name falls back to the base name.
            return Query(database, "SELECT DISTINCT BASES.BaseName, BASES.DisplayName FROM BASES" + joinAndFilter + " ORDER BY BASES.BaseName",
                r => (IBase)new Base(r.GetString(0), Text(r, 1) ?? r.GetString(0), index++), parameters);
        }

        /// <summary>
        /// The colorant amounts of one formula, in colorant name order, with each colorant's color
        /// (none for a negative channel).
        /// </summary>
        private IList<IPigmentQuantity> GetPigmentQuantitiesForFormula(IDatabase database, int formulaId, IDelimiters delimiters)
        {
            return Query(database, "SELECT COLORANTS.ColorantName, COLORANTQUANTITIES.MajorAmount, COLORANTQUANTITIES.MinorAmount, COLORANTQUANTITIES.SubMinorAmount," +
                                   " COLORANTQUANTITIES.SubSubMinorAmount, COLORANTS.R, COLORANTS.G, COLORANTS.B FROM COLORANTQUANTITIES" +
                                   " INNER JOIN COLORANTS ON COLORANTQUANTITIES.ColorantId = COLORANTS.ColorantId WHERE COLORANTQUANTITIES.FormulaId = @FormulaId ORDER BY COLORANTS.ColorantName",
                r =>
                {
                    // The colorant's color decides whether its color square is shown: Color.Empty
                    // hides it.
                    var color = ReadColor(r, 5);
                    return (IPigmentQuantity)new PigmentQuantity
                    {
                        // All four amount columns are read with GetInt32, so each must be
                        // non-null.
                        PigmentName = r.GetString(0), MajorAmount = r.GetInt32(1), MinorAmount = r.GetInt32(2), SubMinorAmount = r.GetInt32(3), SubSubMinorAmount = r.GetInt32(4),
                        RGB = color, ARGB = ColorTranslator.ToHtml(color), Delimiters = delimiters, IsColorSquareVisible = !color.IsEmpty
                    };
                }, "@FormulaId", formulaId);
        }

        /// <summary>
        /// Formula designators of the book's (or the collection's) colors, one per allowed can size
        /// of each formula; filters that are empty match all.
        /// </summary>
        private IList<FormulaDesignator> GetFormulaDesignators(IDatabase database, string collectionName, string nameNumberSearchFilter, string productNameSearchFilter, IList<string> disabledProducts)
        {
            // Colors are loaded first, keyed by ColorId, because the designator query below does
            // not filter by collection; rows whose color is not in this map are dropped, and the
            // map supplies each designator's RGB.
            var colors = LoadColors(database, collectionName == null ? "" : " WHERE COLORCOLLECTIONS.CollectionName = @CollectionName", "@CollectionName", collectionName)
                .ToDictionary(c => c.ColorId, c => c.FandeckColor.RGBColor);
            // The name/number filter is wrapped for LIKE; for example 12 becomes %12%. An empty
            // filter becomes null, which the WHERE clause treats as match all.
            var filter = StringUtils.IsEmpty(nameNumberSearchFilter) ? null : $"%{nameNumberSearchFilter}%";
            var product = StringUtils.IsEmpty(productNameSearchFilter) ? null : productNameSearchFilter;
            // Rows come out one per color, product line and allowed can size, ordered by color,
            // then product line index, then can index.
            return Query(database, "SELECT COLORS.ColorId, COLORS.ColorName, COLORS.ColorNumber, PRODUCTLINES.ProductName, CANSIZES.CanName, CANSIZES.ShortName, CANSIZES.CanVolume, CANSIZES.CanIndex" +
                                   FromFormulasSql + " INNER JOIN ALLOWEDCANSIZES ON ALLOWEDCANSIZES.FormulaId = FORMULAS.FormulaId INNER JOIN CANSIZES ON ALLOWEDCANSIZES.CanSizeId = CANSIZES.CanSizeId" +
                                   " WHERE (@Filter IS NULL OR COLORS.ColorName LIKE @Filter OR COLORS.ColorNumber LIKE @Filter) AND (@ProductName IS NULL OR PRODUCTLINES.ProductName = @ProductName)" +
                                   " ORDER BY COLORS.ColorName, COLORS.ColorNumber, FORMULAS.ProductLineIndex, CANSIZES.CanIndex",
                    r => new { ColorId = r.GetInt32(0), Name = r.GetString(1), Number = r.GetString(2), Product = Text(r, 3), CanSize = ReadCanSize(r, 4) },
                    "@Filter", filter, "@ProductName", product)
                .Where(f => colors.ContainsKey(f.ColorId) && (disabledProducts == null || !disabledProducts.Contains(f.Product)))
                .Select(f => new FormulaDesignator(f.Name, f.Number, colors[f.ColorId], database, f.Product, f.CanSize, database.Type, database, f.Product, new List<IBase>(), collectionName ?? database.Name))
                .ToList();
        }

        /// <summary>
        /// Color items of the database (or of one collection): every color for lookup, or only
        /// those marked for search and correct.
        /// </summary>
        private IList<IColorItem> GetColorItems(IDatabase database, string colorCollection, bool searchAndCorrect)
        {
            // Colors without reflectances get a null reflectance set, and the item's collection is
            // the database name when no collection is given.
            return LoadColors(database, colorCollection == null ? "" : " WHERE COLORCOLLECTIONS.CollectionName = @CollectionName", "@CollectionName", colorCollection)
                .Where(c => searchAndCorrect ? c.UseForSearchAndCorrect : c.UseForLookup)
                .Select(c => (IColorItem)new ColorItem(c.FandeckColor.Name, c.FandeckColor.Number, c.FandeckColor.RGBColor, c.FandeckColor.LCh, colorCollection ?? database.Name,
                    database.Part, c.FandeckColor.BarCode, database.Type, c.HasReflectances ? c.FandeckColor.GetReflectanceSet() : null, c.UseForLookup))
                .ToList();
        }

        /// <summary>
        /// One row of COLORS together with its built fandeck color, so callers can join on ColorId
        /// and filter on the lookup flags without another query.
        /// </summary>
        private class StoredColor
        {
            public int ColorId;
            public FandeckColor FandeckColor;
            public bool HasReflectances;
            public bool UseForLookup;
            public bool UseForSearchAndCorrect;
        }

        /// <summary>
        /// The database's colors in name and number order, each as a fandeck color made from its
        /// stored reflectances (its native geometry is the first one stored).
        /// </summary>
        private List<StoredColor> LoadColors(IDatabase database, string filter, params object[] parameters)
        {
            // All reflectance values of the database are read in one query, whatever the color
            // filter, then grouped by color and geometry; ordering by ReflectanceId and Wavelength
            // keeps each array in wavelength order.
            var reflectances = Query(database, "SELECT REFLECTANCES.ColorId, REFLECTANCES.Geometry, REFLECTANCEVALUES.Value FROM REFLECTANCES" +
                                               " INNER JOIN REFLECTANCEVALUES ON REFLECTANCEVALUES.ReflectanceId = REFLECTANCES.ReflectanceId ORDER BY REFLECTANCES.ReflectanceId, REFLECTANCEVALUES.Wavelength",
                    r => new { ColorId = r.GetInt32(0), Geometry = (EGeometry)r.GetInt16(1), Value = (float)r.GetDouble(2) })
                .GroupBy(v => v.ColorId).ToDictionary(c => c.Key, c => c.GroupBy(v => v.Geometry).ToDictionary(g => g.Key, g => g.Select(v => v.Value).ToArray()));
            // The index counts every color row read, so with a filter the numbers run over the
            // filtered colors only.
            var index = 0;
            // The LEFT OUTER JOIN keeps colors without a collection, and the filter text is
            // appended after it, so it must start with WHERE or be empty.
            return Query(database, "SELECT COLORS.ColorId, COLORS.ColorName, COLORS.ColorNumber, COLORS.BarCode, COLORS.UseForLookup, COLORS.UseForSearchAndCorrect FROM COLORS" +
                                   " LEFT OUTER JOIN COLORCOLLECTIONS ON COLORS.CollectionId = COLORCOLLECTIONS.CollectionId" + filter + " ORDER BY COLORS.ColorName, COLORS.ColorNumber",
                r =>
                {
                    var colorId = r.GetInt32(0);
                    // A color with no reflectance rows leaves geometries null and is built
                    // directly with no geometry and Color.Empty.
                    reflectances.TryGetValue(colorId, out var geometries);
                    // Returns null for a geometry the color has no values for, so the factory gets
                    // only the arrays that exist.
                    float[] Refls(EGeometry geometry) => geometries != null && geometries.TryGetValue(geometry, out var values) ? values : null;
                    // The native geometry is the first key of the color's geometry map, so it
                    // follows the first reflectance row read for that color.
                    var fandeckColor = geometries == null
                        ? new FandeckColor(r.GetString(1), r.GetString(2), index, EGeometry.None, null, null, null, null, null, Color.Empty)
                        : _fandeckColorFactory.CreateFandeckColor(r.GetString(1), r.GetString(2), index, geometries.Keys.First(),
                            Refls(EGeometry.Geometry045), Refls(EGeometry.GeometrySphereIncluded), Refls(EGeometry.GeometrySphereColorgen));
                    fandeckColor.BarCode = Text(r, 3);
                    index++;
                    return new StoredColor
                    {
                        ColorId = colorId, FandeckColor = fandeckColor, HasReflectances = geometries != null,
                        UseForLookup = r.IsDBNull(4) || r.GetBoolean(4), UseForSearchAndCorrect = r.IsDBNull(5) || r.GetBoolean(5)
                    };
                }, parameters);
        }

        /// <summary>
        /// Used where the can size columns start at column 0.
        /// </summary>
        private static ICanSize ReadCanSize(SqlDataReader reader) => ReadCanSize(reader, 0);

        private static ICanSize ReadCanSize(SqlDataReader reader, int first)
        {
            // Columns in order are name, short name (null gives an empty string), volume read as a
            // double and narrowed to float, and index.
            return new CanSize(reader.GetString(first), Text(reader, first + 1) ?? "", (float)reader.GetDouble(first + 2), reader.GetInt32(first + 3));
        }

        private static DelimiterUnit ReadDelimiterUnit(SqlDataReader reader, int first)
        {
            // A null unit gives 0; Convert.ToSingle accepts any numeric column type for the unit.
            return new DelimiterUnit(Text(reader, first), reader.IsDBNull(first + 1) ? 0 : Convert.ToSingle(reader.GetValue(first + 1)), Text(reader, first + 2), Text(reader, first + 3));
        }

        /// <summary>
        /// The color of R, G, B columns; Color.Empty when one is missing or negative.
        /// </summary>
        private static Color ReadColor(SqlDataReader reader, int first)
        {
            // A null channel is read as -1, so the check below treats it like a negative value;
            // for example null, 10, 20 gives Color.Empty.
            var channels = Enumerable.Range(first, 3).Select(i => reader.IsDBNull(i) ? -1 : reader.GetInt32(i)).ToArray();
            return channels.Any(c => c < 0) ? Color.Empty : Color.FromArgb(channels[0], channels[1], channels[2]);
        }

        /// <summary>
        /// Returns null for a database NULL instead of throwing, which lets callers use ?? for
        /// fallbacks.
        /// </summary>
        private static string Text(SqlDataReader reader, int column) => reader.IsDBNull(column) ? null : reader.GetString(column);

        /// <summary>
        /// Runs a query on the database and reads each row; parameters come as name, value pairs and
        /// a null value is sent as DBNull.
        /// </summary>
        private List<T> Query<T>(IDatabase database, string sql, Func<SqlDataReader, T> read, params object[] parameters)
        {
            // Results are fully read into a list before the connection closes, so callers can run
            // further queries while iterating them.
            var result = new List<T>();
            // Each call opens and closes its own connection, so nested or repeated calls never
            // share one.
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            using (var command = CreateCommand(connection, sql, parameters))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(read(reader));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Inserts a row and returns its identity.
        /// </summary>
        private static int Insert(SqlConnection connection, string sql, params object[] parameters)
        {
            // SCOPE_IDENTITY is read in the same batch, which returns the identity made by this
            // insert rather than by another session.
            using (var command = CreateCommand(connection, sql + "; SELECT CAST(SCOPE_IDENTITY() AS INT)", parameters))
            {
                var identity = command.ExecuteScalar();
                // A missing identity gives 0, which would then be stored as the parent id of any
                // child rows.
                return identity is DBNull || identity == null ? 0 : (int)identity;
            }
        }

        /// <summary>
        /// The caller owns and disposes the returned command. Parameters must come as name, value
        /// pairs; an odd count makes parameters[i + 1] throw.
        /// </summary>
        private static SqlCommand CreateCommand(SqlConnection connection, string sql, object[] parameters)
        {
            var command = new SqlCommand(sql, connection);
            for (var i = 0; i < parameters.Length; i += 2)
            {
                // Null values are sent as DBNull, so SQL comparisons like @Filter IS NULL see a
                // real NULL.
                command.Parameters.AddWithValue((string)parameters[i], parameters[i + 1] ?? DBNull.Value);
            }
            return command;
        }

        #endregion
    }
}
