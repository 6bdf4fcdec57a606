/*
 * Reads paint formula data from a formula book kept in a SQL Server database and turns it into can
 * sizes, product-line option menus, bases, colors, colorant quantities, messages, delimiters and
 * Formula objects. A database is passed in directly or resolved from a part number or name through
 * the installed-databases DAO. Formula lookups chain several steps: find the color or formula book
 * ID, load its allowed can sizes and colorant rows, then scale the colorants with ScalingUtility
 * from the formula's native can to each requested can. Per-database dictionaries hold can sizes,
 * formula book IDs, barcode readers and message holders between calls. Most reading loops end
 * early when the shared cancel flag is set, and linked fandeck colors are found through a Linker
 * and the fandeck DAO.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.CanSizes;
using SoldaTix.Fandeck;
using SoldaTix.Linking;
using SoldaTix.Paint;
using SoldaTix.ProductNames;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using EvreRo.BaseBarcode;
using EvreRo.Dao;
using EvreRo.Formulation;

namespace GalsaRio.MelbeZa
{
    /// <summary>
    /// One instance holds per-database lookups in dictionaries keyed by IDatabase, so entries match
    /// by the equality that the IDatabase implementation provides. Queries open a new connection
    /// for each call, except where a method receives an open connection from its caller.
    /// </summary>
    public class FormulaBookDao : IFormulaBookDao, IDaoCommon
    {

        private static readonly ILog Log = LogManager.GetLogger(typeof(FormulaBookDao));
        /// <summary>
        /// Joined to database.Path in LoadBaseBarcodeReader; whether that file exists decides which
        /// kind of barcode reader the database gets.
        /// </summary>
        private const String BarcodeFileName = "BaseBarcodes.xml";
        /// <summary>
        /// Cache of can sizes keyed only by the CANSIZES Guid, with no database in the key, and
        /// filled by GetCanSizeForId once a lookup finds exactly one row.
        /// </summary>
        private readonly IDictionary<Guid, ICanSize> _canSizes = new Dictionary<Guid, ICanSize>();

        private readonly IBaseBarcodeReaderFactory _baseBarcodeReaderFactory;
        private readonly CustomMessageFactory _customMessageFactory;

        /// <summary>
        /// Formula book IDs found by name and part in GetFormulaBookIDForDatabase; only IDs that
        /// were found are stored, so a missing book is queried again on every call.
        /// </summary>
        private readonly IDictionary<IDatabase, Guid> _databaseIds = new Dictionary<IDatabase, Guid>();
        /// <summary>
        /// One barcode reader per database, added by LoadBaseBarcodeReader. A database whose
        /// barcode file is missing also gets an entry, a NullBaseBarcodeReader.
        /// </summary>
        private readonly Dictionary<IDatabase, IBaseBarcodeReader> _databasesToBaseBarcodeReader;

        /// <summary>
        /// GetDelimiters(IDatabase) returns the entry stored here for a database before it queries
        /// the DELIMITERS table.
        /// </summary>
        private readonly IDictionary<IDatabase, IDelimiters> _delimiters = new Dictionary<IDatabase, IDelimiters>();
        /// <summary>
        /// Message holders built from each database's folder by LoadCustomMessageHolder. A database
        /// is absent when the factory gave back null.
        /// </summary>
        private readonly IDictionary<IDatabase, ICustomMessageHolder> _databasesToCustomMessageHolders;
        private readonly EApplicationType _applicationType;
        private readonly IFandeckDao _fandeckDao;
        private readonly IList<IDatabase> _fandeckDatabaseList;
        private readonly IFormulaRoundingSettings _formulaRoundingSettings;
        private readonly ICancelable _cancelable;
        private readonly IInstalledDatabasesDao _installedDatabaseDao;
        /// <summary>
        /// Full can size list per database from GetCanSizesForFormulaBook(IDatabase); once an entry
        /// exists, later calls return that same list instance without querying.
        /// </summary>
        private readonly Dictionary<IDatabase, IList<ICanSize>> _formulaBookCanSizes = new Dictionary<IDatabase, IList<ICanSize>>();
        /// <summary>
        /// Finds which fandeck databases link to a formula book and maps formula book color names
        /// and numbers to fandeck ones.
        /// </summary>
        private readonly Linker _linker = new Linker();
        private readonly FormulaDisplayParser _formulaDisplayParser;

        /// <summary>
        /// Only stores its dependencies and creates the helper factories and empty caches; nothing
        /// touches a database until a method runs. The cancelable's ThreadCancelled flag is read
        /// inside the reading loops.
        /// </summary>
        public FormulaBookDao(EApplicationType applicationType, IFandeckDao fandeckDao, IList<IDatabase> fandeckDatabaseList, IFormulaRoundingSettings formulaRoundingSettings, ICancelable cancelable, IInstalledDatabasesDao installedDatabaseDao)
        {
            _applicationType = applicationType;
            _fandeckDao = fandeckDao;
            _fandeckDatabaseList = fandeckDatabaseList;
            _formulaRoundingSettings = formulaRoundingSettings;
            _databasesToBaseBarcodeReader = new Dictionary<IDatabase, IBaseBarcodeReader>();
            _customMessageFactory = new CustomMessageFactory();
            _baseBarcodeReaderFactory = new BaseBarcodeReaderFactory();
            _databasesToCustomMessageHolders = new Dictionary<IDatabase, ICustomMessageHolder>();
            _cancelable = cancelable;
            _installedDatabaseDao = installedDatabaseDao;
            _formulaDisplayParser = new FormulaDisplayParser();
        }

        /// <summary>
        /// Returns a new ProductNamesSQL for the database on every call; nothing is cached here.
        /// </summary>
        public IProductNames GetProductLinesForFormulaBook(IDatabase database)
        {
            return new ProductNamesSQL(database, _applicationType);
        }

        /// <summary>
        /// Resolves the part number through the installed-databases DAO, then uses the cached
        /// per-database overload.
        /// </summary>
        public IList<ICanSize> GetCanSizesForFormulaBook(String databasePartNumber)
        {
            return GetCanSizesForFormulaBook(GetDatabaseForPartNumber(databasePartNumber));
        }

        /// <summary>
        /// The first call for a database queries CANSIZES by its formula book ID and caches the
        /// list; later calls return the cached list. For example, a second call for the same
        /// database returns the same list instance and runs no query.
        /// </summary>
        public IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database)
        {
            if (_formulaBookCanSizes.ContainsKey(database))
            {
                return _formulaBookCanSizes[database];
            }

            var results = new List<ICanSize>();
            using (var adapter = new FormulaBookDataSetTableAdapters.CANSIZESTableAdapter())
            {
                // The table adapter's default connection string is replaced before querying, so it
                // reads the database passed in.
                adapter.Connection.ConnectionString = database.GetSqlServerConnectionString(_applicationType);
                // When no formula book matches, GetFormulaBookIDForDatabase returns Guid.Empty;
                // the query then presumably finds no rows and an empty list gets cached.
                var dataTable = adapter.GetDataByFormulaBookID(GetFormulaBookIDForDatabase(database));
                results.AddRange(dataTable.Rows.Cast<FormulaBookDataSet.CANSIZESRow>().Select(row =>
                    (ICanSize) new CanSize(row.CanName, row.ShortName, (float) row.CanVolume, row.CanIndex)));
            }
            _formulaBookCanSizes[database] = results;
            return results;
        }

        /// <summary>
        /// Returns each formula's native can size for the product, ordered by CanIndex, with no
        /// de-duplication. A can that is native to three formulas of the product shows up three
        /// times. Null arguments throw ArgumentNullException before any connection is opened.
        /// </summary>
        public IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database, String productName)
        {
            if(database == null) throw new ArgumentNullException("database");
            if(productName == null) throw new ArgumentNullException("productName");

            var results = new List<ICanSize>();
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var cmd = new SqlCommand(
                    "SELECT        CANSIZES.CanSizeId, CANSIZES.CanName, CANSIZES.CanVolume, CANSIZES.CanIndex, CANSIZES.FormulaBookId, CANSIZES.IsDefault, CANSIZES.ShortName " +
                    "FROM            FORMULAS INNER JOIN PRODUCTLINES ON FORMULAS.ProductLineId = PRODUCTLINES.ProductLineId INNER JOIN CANSIZES ON FORMULAS.NativeCanSizeId = CANSIZES.CanSizeId " +
                    "WHERE        (PRODUCTLINES.ProductName = @prodName) order by CanIndex ", connection))
                {

                    cmd.Parameters.AddWithValue("@prodName", productName);
                    using (var rdr = cmd.ExecuteReader())
                    {
                        // When the cancel flag is set, reading stops and the partial list read up
                        // to that point is returned without any error.
                        while (rdr.Read() && !_cancelable.ThreadCancelled)
                        {
                            var canName = rdr.GetString(1);
                            // A null ShortName becomes an empty string. The column ordinals follow
                            // the SELECT list, where ShortName is the seventh column.
                            var canShortName = rdr.IsDBNull(6) ? "" : rdr.GetString(6);
                            var canVolume = (float) rdr.GetDouble(2);
                            var canIndex = rdr.GetInt32(3);
                            results.Add(new CanSize(canName, canShortName, canVolume, canIndex));
                        }
                    }

                }
            }
            return results;
        }

        /// <summary>
        /// Removes the repeats that the product-level overload produces. Contains uses the CanSize
        /// equality, and the first occurrence keeps its CanIndex position. For example, native cans
        /// read in the order A, A, B come back as A, B.
        /// </summary>
        public IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database, string productName, IColorCollectionItem colorItem)
        {
            List<ICanSize> results = new List<ICanSize>();
            foreach (var can in GetCanSizesForFormulaBook(database, productName).Where(can => !results.Contains(can)))
            {
                results.Add(can);
            }
            return results;
        }

        /// <summary>
        /// Resolves the part number and passes the remaining filters on to the IDatabase overload.
        /// </summary>
        public IList<FormulaDesignator> GetFormulaDesignatorsForFormulaBook(String databasePartNumber,
            String nameNumberSearchFilter, String productNameSearchFilter, IFandeckDao fandeckDao, Object sender, IList<String> disabledProducts)
        {
            return GetFormulaDesignatorsForFormulaBook(GetDatabaseForPartNumber(databasePartNumber), nameNumberSearchFilter, productNameSearchFilter, fandeckDao, disabledProducts);
        }

        /// <summary>
        /// Returns each distinct Option1/Option2/Option3 combination used by a formula in this
        /// formula book, ordered by the three columns. Any of the three may be null.
        /// </summary>
        public IList<FormulaBookMenuSelections> GetMenuSelectionsForDatabase(IDatabase database)
        {
            var selections = new List<FormulaBookMenuSelections>();

            // The formula book ID is looked up by database name through the installed-databases
            // list, not taken from the database object passed in.
            var databaseID = GetDatabaseIdForFormulaBook(database.Name);

            // The connection string also comes from the installed database that has this name, so
            // both name-based lookups need a formula book installed under database.Name.
            using (var connection = new SqlConnection(GetConnectionStringForDatabaseName(database.Name)))
            {
                connection.Open();

                using (var cmd = new SqlCommand(
                    "SELECT DISTINCT PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3 " +
                    "FROM            PRODUCTLINES INNER JOIN FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId " +
                    "WHERE        (FORMULAS.FormulaBookId = @fbid) ORDER BY PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3 ", connection))
                {

                    cmd.Parameters.AddWithValue("@fbid", databaseID);
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read() && !_cancelable.ThreadCancelled)
                        {
                            string option1 = null, option2 = null, option3 = null;

                            // Each option column may be NULL; it stays null in the selection
                            // instead of being read, because GetString throws on a NULL value.
                            if (!rdr.IsDBNull(0))
                            {
                                option1 = rdr.GetString(0);
                            }
                            if (!rdr.IsDBNull(1))
                            {
                                option2 = rdr.GetString(1);
                            }
                            if(!rdr.IsDBNull(2))
                            {
                                option3 = rdr.GetString(2);
                            }

                            selections.Add(new FormulaBookMenuSelections(option1, option2, option3));
                        }
                    }
                }
            }
            return selections;
        }

        /// <summary>
        /// Unlike GetMenuSelectionsForDatabase, the query has no formula book filter, and it adds
        /// BaseName to the DISTINCT set. The same option triple therefore repeats once for each
        /// base that uses it.
        /// </summary>
        public IList<MenuBaseSelections> GetMenuAndBaseSelectionsForDatabase(IDatabase database, IList<string> disabledProducts)
        {
            var selections = new List<MenuBaseSelections>();


            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();

                using (var cmd = new SqlCommand(
                    "SELECT DISTINCT PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3, PRODUCTLINES.BaseName " +
                    "FROM            PRODUCTLINES INNER JOIN FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId " +
                    "ORDER BY PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3 ", connection))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read() && !_cancelable.ThreadCancelled)
                        {
                            string option1 = null, option2 = null, option3 = null, baseName = null;
                            
                            if (!rdr.IsDBNull(0))
                            {
                                option1 = rdr.GetString(0);
                            }
                            if (!rdr.IsDBNull(1))
                            {
                                option2 = rdr.GetString(1);
                            }
                            if (!rdr.IsDBNull(2))
                            {
                                option3 = rdr.GetString(2);
                            }
                            if (!rdr.IsDBNull(3))
                            {
                                baseName = rdr.GetString(3);
                            }

                            // The base name is used as both of the Base's names, and every base
                            // gets index 0 here, unlike GetBasesForDatabase, which numbers them in
                            // order.
                            var @base = new Base(baseName, baseName, 0);
                            selections.Add(new MenuBaseSelections(option1, option2, option3, @base));
                        }
                    }
                }
            }

            return selections;
        }

        /// <summary>
        /// Runs on the caller's open connection and returns the ColorId of a row that matches both
        /// the name and the number exactly.
        /// </summary>
        private static Guid GetColorIdForNameNumber(SqlConnection sqlConnection, String colorName, String colorNumber)
        {
            using (var cmd = new SqlCommand("Select ColorId from Colors where ColorName = @colorName and ColorNumber = @colorNumber",
                sqlConnection))
            {
                cmd.Parameters.AddWithValue("colorName", colorName);
                cmd.Parameters.AddWithValue("colorNumber", colorNumber);
                // ExecuteScalar gives null when no color matches, and unboxing null to Guid
                // throws, so the color must exist.
                return (Guid) cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Builds one Formula for every allowed can size of every formula of the color, in
        /// product-line index order. Each is scaled from its native can volume with the configured
        /// rounding. Can sizes that cannot be scaled are skipped; the method throws only when that
        /// left no formulas at all.
        /// </summary>
        public IList<Formula> GetFormulasForFormulaBookColorAndNumber(IDatabase database, String colorName, String colorNumber, bool autoConvert)
        {
            var formulas = new List<Formula>();

            // The allowed can sizes for all of the color's formulas are read up front on a
            // connection of their own, grouped by FormulaId.
            IDictionary<Guid, IList<ICanSize>> availableCanSizesForEachFormula = GetAvailableCanSizesFor(database, colorName, colorNumber);

            // Holds the last scaling failure seen, so one can that won't scale doesn't hide the
            // formulas that did scale.
            FormulaBookCannotScaleException aCouldNotScaleAnyException = null;

            using (var connection =database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();

                using (var cmd =
                    new SqlCommand(
                        "SELECT        PRODUCTLINES.ProductName, FORMULAS.FormulaId, PRODUCTLINES.BaseName, FORMULAS.NativeCanSizeId, PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3, " +
                        "COLORS.ColorName, COLORS.ColorNumber, FORMULAS.FormulaBookId, FORMULAS.MessageId " +
                        "FROM            PRODUCTLINES INNER JOIN  FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId " +
                        "INNER JOIN   COLORS ON FORMULAS.ColorId = COLORS.ColorId WHERE (COLORS.ColorID = @colorID) order by ProductLineIndex", connection))
                {
                    // The color ID and the colorant quantities are both fetched on this shared
                    // connection before the main reader opens. A SqlConnection without multiple
                    // active result sets cannot run another command while a reader is open.
                    var colorId = GetColorIdForNameNumber(connection, colorName, colorNumber);

                    cmd.Parameters.AddWithValue("@colorId", colorId);

                    var delimiters = GetDelimiters(database);

                
                    // One query returns the colorants of every formula of the color, grouped by
                    // FormulaId, so the loop below does not need a query for each formula.
                    IDictionary<Guid, IList<IPigmentQuantity>> pigmentQuantitiesForColorId = GetPigmentQuanitiesForColorId(database, delimiters, colorId, connection);

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read() && !_cancelable.ThreadCancelled)
                        {
                            var formulaId = rdr.GetGuid(1);

                            IList<IPigmentQuantity> pigmentQuanitiesForFormulaId = new List<IPigmentQuantity>();

                            // A formula with no colorant rows keeps the empty list and is still
                            // scaled and returned with no pigments.
                            if (pigmentQuantitiesForColorId.Count > 0 && pigmentQuantitiesForColorId.ContainsKey(formulaId))
                            {
                                pigmentQuanitiesForFormulaId = pigmentQuantitiesForColorId[formulaId];
                            }

                            // The native can size is cached by its Guid in _canSizes, so repeated
                            // formulas that share a native can only hit the database once.
                            var nativeCanSize = GetCanSizeForId(database, rdr.GetGuid(3));

                            var option1 = rdr.IsDBNull(4) ? null : rdr.GetString(4);
                            String option2 = null;
                            String option3 = null;

                            if (!rdr.IsDBNull(5))
                            {
                                option2 = rdr.GetString(5);
                            }

                            if (!rdr.IsDBNull(6))
                            {
                                option3 = rdr.GetString(6);
                            }

                            var baseName = rdr.GetString(2);
                            var productName = rdr.GetString(0);
                            // Column 10 is FORMULAS.MessageId; it is parsed from text into a
                            // short, and null or unparsable values become 0.
                            var messageId = GetMessageId(rdr, 10);

                            // The indexer requires that every formula found here has at least one
                            // ALLOWEDCANSIZES row for this color name and number, because a
                            // missing key throws KeyNotFoundException.
                            var availableCanSizes = availableCanSizesForEachFormula[formulaId];

                            // The mask covers all allowed sizes of the formula, including any that
                            // later fail to scale, and each Formula built for this formula carries
                            // the same mask.
                            var availableCanSizeBitMask = CreateCanSizeBitMaskFromValidCanSizes(availableCanSizesForEachFormula[formulaId]);

                            // The pigment list is copied into a new ObservableCollection for every
                            // can size, so each scaling call starts from the native amounts.
                            foreach (var scaledCanSize in availableCanSizes)
                            {
                                bool couldScale;
                                IList<IPigmentQuantity> pigmentQuantities = new List<IPigmentQuantity>(ScalingUtility.ScalePigmentCollection(new ObservableCollection<IPigmentQuantity>(pigmentQuanitiesForFormulaId), nativeCanSize.Volume,
                                    scaledCanSize.Volume, _formulaRoundingSettings.FormulaRounding, out couldScale));

                                // A failed scale records the native and target can pair and moves
                                // on to the next allowed size instead of adding a Formula.
                                if (!couldScale)
                                {
                                    aCouldNotScaleAnyException = new FormulaBookCannotScaleException(nativeCanSize, scaledCanSize);
                                    continue;
                                }
                          
                                // The empty float array and the three options are handed to every
                                // Formula built in this method alike.
                                var formula = new Formula(productName, new float[0], availableCanSizeBitMask, pigmentQuantities, scaledCanSize, baseName,
                                    delimiters, messageId, option1, option2, option3);
                                
                                formulas.Add(formula);
                            }
                        }
                    }
                }
            }

            // The saved exception is thrown only when nothing was produced. If some can sizes
            // scaled, the formulas from those are returned and the failures drop out.
            if (formulas.Count == 0 && aCouldNotScaleAnyException != null)
            {
                throw aCouldNotScaleAnyException;
            }

            return formulas;
        }

        /// <summary>
        /// Sets bit Number of each can size. For Numbers 0, 2 and 3 the result is 1 | 4 | 8 = 13.
        /// The int is cast to short, so only the low 16 bits are kept, and a Number of 15 sets the
        /// sign bit.
        /// </summary>
        private static short CreateCanSizeBitMaskFromValidCanSizes(IEnumerable<ICanSize> canSizes)
        {
            return (short)canSizes.Aggregate(0, (current, canSize) => current | (1 << canSize.Number));
        }

        /// <summary>
        /// MessageId is read as a string and parsed. For example "12" gives 12, while NULL, "abc"
        /// or "40000", which exceeds Int16.MaxValue, all give 0.
        /// </summary>
        private static Int16 GetMessageId(SqlDataReader rdr, int colMessageId)
        {

            Int16 messageId = 0;
            if (!rdr.IsDBNull(colMessageId) && !Int16.TryParse(rdr.GetString(colMessageId), out messageId))
            {
                messageId = 0;
            }

            return messageId;
        }

        /// <summary>
        /// Always throws ApplicationException; this class has no implementation of the call.
        /// </summary>
        public IList<IColorItem> GetColorsItemsFormulasForFormulaBook(IDatabase database, out IDictionary<IColorItem, IList<Formula>> formulas, out int totalNumberFormulas)
        {
            throw new ApplicationException("This method is only implemented by the Raima Formula book dao");
        }

        public Formula GetFormulaFor(String databasePartNumber, String colorName, String colorNumber, String productLine, String canSize)
        {
            return GetFormulaFor(GetDatabaseForPartNumber(databasePartNumber), colorName, colorNumber, productLine, canSize);
        }

        /// <summary>
        /// Always throws ApplicationException; callers must use another implementation for this
        /// lookup.
        /// </summary>
        public IList<IColorItem> GetSearchCorrectColorsItemsForFormulaBook(IDatabase database)
        {
            throw new ApplicationException("This method is only implemented by the SQLSchemadao");
        }

        /// <summary>
        /// Lists every color in the COLORS table ordered by name and number, and attaches the RGB
        /// and LCh of a linked fandeck color when one is found. Any exception during reading is
        /// logged, and the colors read up to that point are returned.
        /// </summary>
        public IList<IColorItem> GetColorsItemsForFormulaBook(IDatabase database, String searchFilter)
        {
            var results = new List<IColorItem>();
            // The linked fandecks are worked out once before the loop and reused for every color
            // row.
            var linkedFandeckList = _linker.GetFandecksLinkedToFormulaBook(_fandeckDatabaseList, database);

            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();

                using (var cmd = new SqlCommand("select COLORS.ColorName, COLORS.ColorNumber, COLORS.ColorId from COLORS "
                                                +
                                                "ORDER BY COLORS.ColorName, COLORS.ColorNumber", connection)
                    )
                {
                    try
                    {
                        using (var rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read() && !_cancelable.ThreadCancelled)
                            {
                                var name = rdr.GetString(0);
                                var number = rdr.GetString(1);

                                var fandeckColorItem = GetLinkedFandeckColor(database, name, number, linkedFandeckList);

                                // Without a linked fandeck color, Color.Empty and a null LCh are
                                // used, and the item is still added.
                                Color color = fandeckColorItem != null ? fandeckColorItem.RGBColor : Color.Empty;
                                var lch = fandeckColorItem != null ? fandeckColorItem.LCh : null;
                                bool useForLookup = true;

                                // Every item is built with UseForLookup set to true and tagged
                                // with this database's name and part as a FormulaBook entry.
                                IColorItem cItem = new ColorItem(name, number, database.Name, database.Part, EDatabaseType.FormulaBook) 
                                { Color = color, LCh = lch, UseForLookup = useForLookup };
                                results.Add(cItem);
                            }
                        }
                    }
                    catch (Exception aException)
                    {
                        Log.Error("GetColorsItemsForFormulaBook: ", aException);
                    }
                }
                connection.Close();
            }
            return results;
        }

        public string GetFormulaMessage(string partNumber, short messageID)
        {
            return GetFormulaMessage(GetDatabaseForPartNumber(partNumber), messageID);
        }

        /// <summary>
        /// The message holder is loaded on first use. When the factory returns nothing, the load is
        /// tried again on every later call, and "" is returned both then and when the holder has no
        /// message with that ID.
        /// </summary>
        public string GetFormulaMessage(IDatabase database, short messageID)
        {
            if (!HasCustomMessageHolder(database))
            {
                LoadCustomMessageHolder(database);
            }

            if (HasCustomMessageHolder(database) && this._databasesToCustomMessageHolders[database].HasMessage(messageID))
            {
                return this._databasesToCustomMessageHolders[database].GetMessage(messageID);
            }
            return "";
        }

        /// <summary>
        /// The reader is loaded on first use and cached. LoadBaseBarcodeReader stores a
        /// NullBaseBarcodeReader when the file is missing, so later calls return that cached null
        /// reader.
        /// </summary>
        public IBaseBarcodeReader GetBaseBarcodeReader(IDatabase database, String selectedBarCodeSet)
        {
            if (!HasBaseBarcodeReader(database))
            {
                LoadBaseBarcodeReader(database);
            }

            if (!HasBaseBarcodeReader(database))
            {
                IBaseBarcodeReader reader = new NullBaseBarcodeReader();
                return reader;
            }

            return _databasesToBaseBarcodeReader[database];
        }

        /// <summary>
        /// Builds a query that narrows PRODUCTLINES of this formula book by up to three option
        /// values taken in order. Selections past the third are ignored. Returns the product name
        /// from the first row, or null when no row matches.
        /// </summary>
        public String GetProductNameForSelections(IDatabase database, IList<String> selections)
        {
            var sqlCommand = new StringBuilder();

            sqlCommand.Append("SELECT DISTINCT PRODUCTLINES.ProductName, PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3 ");
            sqlCommand.Append("FROM            PRODUCTLINES INNER JOIN ");
            sqlCommand.Append(" FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId ");
            sqlCommand.Append("WHERE (FORMULAS.FormulaBookId = @fbid) ");


            // Each clause is added only when the list is long enough. For example, two selections
            // give Option1 = @option1 AND Option2 = @option2, and Option3 is left unconstrained.
            if (selections.Count > 0)
            {
                sqlCommand.Append("AND (PRODUCTLINES.Option1 = @option1) ");
            }
            if (selections.Count > 1)
            {
                sqlCommand.Append("AND (PRODUCTLINES.Option2 = @option2) ");
            }
            if (selections.Count > 2)
            {
                sqlCommand.Append("AND (PRODUCTLINES.Option3 = @option3) ");
            }

            using (var sqlConnection = database.CreateNewSqlConnection(_applicationType))
            {
                sqlConnection.Open();
                using (var cmd = new SqlCommand(sqlCommand.ToString(), sqlConnection))
                {
                    // The parameters are added under the same count tests as the clauses above, so
                    // every placeholder in the SQL has a value.
                    cmd.Parameters.AddWithValue("@fbid", GetDatabaseIdForFormulaBook(database.Name));
                    if (selections.Count > 0)
                    {
                        cmd.Parameters.AddWithValue("@option1", selections[0]);
                    }
                    if (selections.Count > 1)
                    {
                        cmd.Parameters.AddWithValue("@option2", selections[1]);
                    }
                    if (selections.Count > 2)
                    {
                        cmd.Parameters.AddWithValue("@option3", selections[2]);
                    }

                    using (var rdr = cmd.ExecuteReader())
                    {
                        // The query has no ORDER BY, so when several product names match, which
                        // one comes first depends on the server.
                        if (!rdr.HasRows)
                        {
                            return null;
                        }
                        rdr.Read();
                        return rdr.GetString(0);
                    }
                }
            }
        }

        public string GetProductNameForOptions(IDatabase database, IList<string> options) => GetProductNameForSelections(database, options);

        /// <summary>
        /// Returns the non-null Option1..Option3 values, in column order, of the first row that
        /// matches the product in this formula book. Null options are skipped, so a product with
        /// only Option1 and Option3 gives a two-item list.
        /// </summary>
        public IList<String> GetSelectionsForProductName(IDatabase database, string productName)
        {
            var selections = new List<String>();

            var databaseID = GetDatabaseIdForFormulaBook(database.Name);
      
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var command = new SqlCommand(
                        "SELECT DISTINCT PRODUCTLINES.ProductName, PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3 " +
                        "FROM            PRODUCTLINES INNER JOIN " +
                        " FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId " +
                        "WHERE        (FORMULAS.FormulaBookId = @fbid) And (PRODUCTLINES.ProductName = @productName)",
                        connection))
                {
                    command.Parameters.AddWithValue("@fbid", databaseID);
                    command.Parameters.AddWithValue("@productName", productName);
                    using (var rdr = command.ExecuteReader())
                    {
                        // The return value of Read is not checked, so the product must exist in
                        // this formula book; with no row the IsDBNull calls below throw.
                        rdr.Read();
                        if (!rdr.IsDBNull(1))
                        {
                            selections.Add(rdr.GetString(1));
                        }
                        if (!rdr.IsDBNull(2))
                        {
                            selections.Add(rdr.GetString(2));
                        }
                        if (!rdr.IsDBNull(3))
                        {
                            selections.Add(rdr.GetString(3));
                        }
                    }
                }
            }
            return selections;
        }

        /// <summary>
        /// Builds the four delimiter units from the first DELIMITERS row, together with the
        /// database's path, part and version. The table must have at least one row, because Rows[0]
        /// throws on an empty table.
        /// </summary>
        public IDelimiters GetDelimiters(IDatabase database)
        {
            if(_delimiters.ContainsKey(database))
            {
                return _delimiters[database];
            } 
            using (var adapter = new FormulaBookDataSetTableAdapters.DELIMITERSTableAdapter())
            {
                adapter.Connection.ConnectionString = database.GetSqlServerConnectionString(_applicationType);
                var delimiters = (FormulaBookDataSet.DELIMITERSRow) adapter.GetData().Rows[0];
                // The unit amounts are converted to float; prefix, suffix and title are passed as
                // stored.
                var major = new DelimiterUnit(delimiters.MajorTitle, (float) delimiters.MajorUnit, delimiters.MajorPrefix,
                    delimiters.MajorSuffix);
                var minor = new DelimiterUnit(delimiters.MinorTitle, (float) delimiters.MinorUnit, delimiters.MinorPrefix,
                    delimiters.MinorSuffix);
                var subMinor = new DelimiterUnit(delimiters.SubMinorTitle, (float) delimiters.SubMinorUnit,
                    delimiters.SubMinorPrefix, delimiters.SubMinorSuffix);
                var subSubMinor = new DelimiterUnit(delimiters.SubSubMinorTitle, (float) delimiters.SubSubMinorUnit,
                    delimiters.SubSubMinorPrefix, delimiters.SubSubMinorSuffix);

                return new Delimiters(major, minor, subMinor, subSubMinor, database.Path, delimiters.TerminationString, database.Part, database.Version);
            }
        }

        /// <summary>
        /// Returns each distinct base name in alphabetical order, numbered from 0 in that order.
        /// When the cancel flag is set, the bases read so far are returned.
        /// </summary>
        public List<IBase> GetBasesForDatabase(IDatabase database)
        {
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                var bases = new List<IBase>();
                var count = 0;
                using (var cmd = new SqlCommand("SELECT distinct BaseName FROM PRODUCTLINES ORDER BY PRODUCTLINES.BaseName", connection))
                {
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read() && !_cancelable.ThreadCancelled)
                        {
                            // Each base uses its name twice and a running index, so bases A, B and
                            // C get 0, 1 and 2.
                            bases.Add(new Base(rdr.GetString(0), rdr.GetString(0), count++));
                        }
                    }
                }
                return bases.ToList();
            }
        }

        /// <summary>
        /// Same as the overload above but limited to one product name, and the numbering restarts
        /// at 0 for each call.
        /// </summary>
        public List<IBase> GetBasesForDatabase(IDatabase database, string productName)
        {
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                var bases = new List<IBase>();
                var count = 0;
                using (var cmd = new SqlCommand("SELECT distinct BaseName FROM PRODUCTLINES where ProductName = @productName ORDER BY PRODUCTLINES.BaseName", connection))
                {
                    cmd.Parameters.AddWithValue("@productName", productName);
                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read() && !_cancelable.ThreadCancelled)
                        {
                            bases.Add(new Base(rdr.GetString(0), rdr.GetString(0), count++));
                        }
                    }
                }
                return bases.ToList();
            }
        }

        /// <summary>
        /// Writes the database object's name, part and version into FORMULABOOK inside a local
        /// transaction that is committed after the update.
        /// </summary>
        public void UpdateDatabaseInformation(IDatabase database)
        {
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var cmd = connection.CreateCommand())
                {
                    // The command is enlisted in the transaction because SqlClient refuses to run
                    // a command on a connection that has a pending local transaction unless the
                    // command carries it.
                    var trans = connection.BeginTransaction();
                    cmd.Transaction = trans;
                    cmd.CommandText =
                        "UPDATE FORMULABOOK set FormulaBookName=@FormulaBookName,FormulaBookPart=@FormulaBookPart,FormulaBookVersion=@FormulaBookVersion ";
                    cmd.Parameters.Clear();
                    cmd.Parameters.AddWithValue("@FormulaBookName", database.Name);
                    cmd.Parameters.AddWithValue("@FormulaBookPart", database.Part);
                    cmd.Parameters.AddWithValue("@FormulaBookVersion", database.Version);
                    // The connection was opened a few lines above; this only reopens it if it is
                    // found closed again, and it logs a warning when that happens.
                    if (cmd.Connection.State == ConnectionState.Closed)
                    {
                        Log.Warn("Connection was closed. Trying to open.");
                        cmd.Connection.Open();
                    }
                    cmd.ExecuteNonQuery();
                    trans.Commit();
                }
                connection.CloseIgnoreException();
            }
        }

        public IReflectanceSet GetReflectanceSetForColor(IColorCollectionItem colorCollectionItem)
        {
            return colorCollectionItem.ReflectanceSet;
        }

        /// <summary>
        /// Collects the distinct trimmed values of each option column across all of PRODUCTLINES
        /// and makes one Category for each column that has at least one value. Empty columns
        /// produce no category, so the list can hold zero to three entries.
        /// </summary>
        public List<Category> GetOptionCategoriesForFormulaBook(IDatabase database, string number)
        {
            var tmpResult = new List<Category>();
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                var query = "select Option1, Option2, Option3 from PRODUCTLINES";
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    var option1Valueset = new List<string>(); ;
                    var option2Valueset = new List<string>();
                    var option3Valueset = new List<string>();

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        int option1Ordinal = dataReader.GetOrdinal("Option1");
                        int option2Ordinal = dataReader.GetOrdinal("Option2");
                        int option3Ordinal = dataReader.GetOrdinal("Option3");
                        // This loop does not check the cancel flag, so the whole table is always
                        // read.
                        while (dataReader.Read())
                        {
                            string option1Name = dataReader.IsDBNull(option1Ordinal)
                                ? null
                                : dataReader.GetString(option1Ordinal).Trim();
                            string option2Name = dataReader.IsDBNull(option2Ordinal)
                                ? null
                                : dataReader.GetString(option2Ordinal).Trim();
                            string option3Name = dataReader.IsDBNull(option3Ordinal)
                                ? null
                                : dataReader.GetString(option3Ordinal).Trim();

                            // IsEmpty is called on a possibly null string. The SoldaTix
                            // extension is expected to treat null as empty, as this code relies on
                            // it doing.
                            if (!option1Name.IsEmpty() && !option1Valueset.Contains(option1Name))
                            {
                                // A List with Contains is used instead of a set, so the values
                                // keep the order in which they were first seen in the rows.
                                option1Valueset.Add(option1Name);
                            }

                            if (!option2Name.IsEmpty() && !option2Valueset.Contains(option2Name))
                            {
                                option2Valueset.Add(option2Name);
                            }

                            if (!option3Name.IsEmpty() && !option3Valueset.Contains(option3Name))
                            {
                                option3Valueset.Add(option3Name);
                            }
                        }
                    }

                    // Each option value becomes an Option whose two strings are both the value
                    // itself.
                    if (option1Valueset.Any())
                    {
                        tmpResult.Add(
                            new Category(
                                "Option 1",
                                ECategoryType.Option1,
                                new List<Option>(option1Valueset.Select(
                                    option => new Option(option, option)).ToList())));
                    }

                    if (option2Valueset.Any())
                    {
                        tmpResult.Add(
                            new Category(
                                "Option 2",
                                ECategoryType.Option2,
                                new List<Option>(option2Valueset.Select(option => new Option(option, option)).ToList())));
                    }

                    if (option3Valueset.Any())
                    {
                        tmpResult.Add(
                            new Category(
                                "Option 3",
                                ECategoryType.Option3,
                                new List<Option>(option3Valueset.Select(option => new Option(option, option)).ToList())));
                    }
                }
            }

            return tmpResult;
        }

        /// <summary>
        /// Reads the product lines of the chosen color that match the selections made so far.
        /// Values from disabled products are dropped, and the distinct values are returned for the
        /// next option column to choose from.
        /// </summary>
        public IEnumerable<Option> GetFilteredOptionsForFormulaBookCategory(IDatabase database, List<string> selections, IColorCollectionItem selectedColorItem, 
            IList<string> disabledProductNames)
        {
            var tmpResult = new List<Category>();
            IEnumerable<Option> nextOptions = new List<Option>();
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                // The query and its parameters come from two helpers that use the same count
                // thresholds, so the placeholders and the values line up.
                var query = BuildFilteredOptionsQueryForSelections(selections);
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    AddParametersToCommandForSelections(command, selections, selectedColorItem);

                    var option1Valueset = new List<string>();
                    var option2Valueset = new List<string>();
                    var option3Valueset = new List<string>();

                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        int option1Ordinal = dataReader.GetOrdinal("Option1");
                        int option2Ordinal = dataReader.GetOrdinal("Option2");
                        int option3Ordinal = dataReader.GetOrdinal("Option3");
                        var productNameOrdinal = dataReader.GetOrdinal("ProductName");
                        while (dataReader.Read())
                        {
                            var option1Name = dataReader.IsDBNull(option1Ordinal)
                                ? null
                                : dataReader.GetString(option1Ordinal).Trim();
                            var option2Name = dataReader.IsDBNull(option2Ordinal)
                                ? null
                                : dataReader.GetString(option2Ordinal).Trim();
                            var option3Name = dataReader.IsDBNull(option3Ordinal)
                                ? null
                                : dataReader.GetString(option3Ordinal).Trim();
                            var productName = dataReader.IsDBNull(productNameOrdinal)
                                ? null
                                : dataReader.GetString(productNameOrdinal).Trim();

                            // Rows with a null or empty product name are kept, because no product
                            // name exists to match against the disabled list.
                            if (string.IsNullOrEmpty(productName) || !disabledProductNames.Contains(productName))
                            {
                                if (!option1Name.IsEmpty() && !option1Valueset.Contains(option1Name))
                                {
                                    option1Valueset.Add(option1Name);
                                }

                                if (!option2Name.IsEmpty() && !option2Valueset.Contains(option2Name))
                                {
                                    option2Valueset.Add(option2Name);
                                }

                                if (!option3Name.IsEmpty() && !option3Valueset.Contains(option3Name))
                                {
                                    option3Valueset.Add(option3Name);
                                }
                            }
                        }
                    }

                    // The next level is selected by the number of selections made. For example,
                    // one selection returns the Option2 values, and three or more return the empty
                    // list set above.
                    var optionValuesets = new[] { option1Valueset, option2Valueset, option3Valueset };
                    if (selections.Count < optionValuesets.Length)
                    {
                        nextOptions = optionValuesets[selections.Count].Select(option => new Option(option, option)).ToList();
                    }

                    if (option1Valueset.Any())
                    {
                        tmpResult.Add(
                            new Category(
                                "Option 1",
                                ECategoryType.Option1,
                                new List<Option>(option1Valueset.Select(
                                    option => new Option(option, option)).ToList())));
                    }

                    if (option2Valueset.Any())
                    {
                        tmpResult.Add(
                            new Category(
                                "Option 2",
                                ECategoryType.Option2,
                                new List<Option>(option2Valueset.Select(option => new Option(option, option)).ToList())));
                    }

                    if (option3Valueset.Any())
                    {
                        tmpResult.Add(
                            new Category(
                                "Option 3",
                                ECategoryType.Option3,
                                new List<Option>(option3Valueset.Select(option => new Option(option, option)).ToList())));
                    }
                }
            }

            // The next level is taken by option column position, so empty columns do not shift it.
            return nextOptions;
        }

        /// <summary>
        /// Counts how many of Option1..Option3 are non-empty on one product line of a formula whose
        /// color has the given number. Returns 0 when no formula has that color number.
        /// </summary>
        public int GetNumberOfOptionsForColor(IDatabase database, string number, string name)
        {
            int numOptions = 0;
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                // top(1) has no ORDER BY, so when the color's product lines differ in how many
                // options they use, the line counted is whichever the server returns first.
                var query = "select top(1) Option1, Option2, Option3, Option4, ProductName from COLORS INNER JOIN FORMULAS ON COLORS.ColorId = FORMULAS.ColorId INNER JOIN PRODUCTLINES ON FORMULAS.ProductLineId = PRODUCTLINES.ProductLineId WHERE (COLORS.ColorNumber = @colorNumber)";
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    // A null number is sent as an empty string, because SqlClient does not send a
                    // parameter whose value is null.
                    command.Parameters.AddWithValue("@colorNumber", (object) number ?? string.Empty);
                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        int option1Ordinal = dataReader.GetOrdinal("Option1");
                        int option2Ordinal = dataReader.GetOrdinal("Option2");
                        int option3Ordinal = dataReader.GetOrdinal("Option3");
                        if (dataReader.Read())
                        {
                            string option1Name = dataReader.IsDBNull(option1Ordinal)
                                ? null
                                : dataReader.GetString(option1Ordinal).Trim();
                            string option2Name = dataReader.IsDBNull(option2Ordinal)
                                ? null
                                : dataReader.GetString(option2Ordinal).Trim();
                            string option3Name = dataReader.IsDBNull(option3Ordinal)
                                ? null
                                : dataReader.GetString(option3Ordinal).Trim();

                            if (!option1Name.IsEmpty())
                            {
                                ++numOptions;
                            }

                            if (!option2Name.IsEmpty())
                            {
                                ++numOptions;
                            }

                            if (!option3Name.IsEmpty())
                            {
                                ++numOptions;
                            }
                        }
                    }
                }
            }

            return numOptions;
        }

        /// <summary>
        /// Always binds the color name and number, then one more value for each selection. The
        /// fourth selection binds the product name instead of an option.
        /// </summary>
        private static void AddParametersToCommandForSelections(SqlCommand command, IList<string> selections, IColorCollectionItem selectedColorItem)
        {
            command.Parameters.AddWithValue("@ColorName", selectedColorItem.Name);
            command.Parameters.AddWithValue("@ColorNumber", selectedColorItem.Number);

            // The thresholds here must stay the same as in BuildFilteredOptionsQueryForSelections;
            // a parameter missing from the SQL is not an error, but a placeholder with no
            // parameter fails at execution.
            if (selections.Count >= 1)
            {
                command.Parameters.AddWithValue("@Option1", selections[0]);
            }

            if (selections.Count >= 2)
            {
                command.Parameters.AddWithValue("@Option2", selections[1]);
            }

            if (selections.Count >= 3)
            {
                command.Parameters.AddWithValue("@Option3", selections[2]);
            }

            if (selections.Count >= 4)
            {
                command.Parameters.AddWithValue("@ProductName", selections[3]);
            }
        }

        /// <summary>
        /// Builds the option query for one color. The first three selections constrain
        /// Option1..Option3 in order and the fourth constrains ProductName; e.g. two selections add
        /// the Option1 and Option2 clauses.
        /// </summary>
        private static string BuildFilteredOptionsQueryForSelections(ICollection selections)
        {
            var query =
                "select PRODUCTLINES.Option1, PRODUCTLINES.Option2, PRODUCTLINES.Option3, PRODUCTLINES.ProductName " + 
                "from PRODUCTLINES " + 
                "inner join FORMULAS on PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId " + 
                "inner join COLORS on FORMULAS.ColorId = COLORS.ColorId " + 
                "where COLORS.ColorName = @ColorName and COLORS.ColorNumber = @ColorNumber ";

            if (selections.Count >= 1)
            {
                query += "and PRODUCTLINES.Option1 = @Option1 ";
            }

            if (selections.Count >= 2)
            {
                query += "and PRODUCTLINES.Option2 = @Option2 ";
            }

            if (selections.Count >= 3)
            {
                query += "and PRODUCTLINES.Option3 = @Option3 ";
            }

            if (selections.Count >= 4)
            {
                query += "and PRODUCTLINES.ProductName = @ProductName ";
            }

            return query;
        }

        /// <summary>
        /// Colorants come from the formula display parser, which reads them from a file for this
        /// database instead of from SQL.
        /// </summary>
        public List<IColorant> GetColorantsForDatabase(IDatabase database)
        {
            return _formulaDisplayParser.GetColorantsFromFile(database);
        }

        /// <summary>
        /// Resolves an installed formula book by name and uses its SQL Server connection string for
        /// the application type.
        /// </summary>
        private string GetConnectionStringForDatabaseName(string databaseName)
        {
            return GetDatabaseForDatabaseName(databaseName).GetSqlServerConnectionString(_applicationType);
        }

        /// <summary>
        /// First throws InvalidOperationException when no installed formula book has this exact
        /// name.
        /// </summary>
        private IDatabase GetDatabaseForDatabaseName(string databaseName)
        {
            var formulaBookDatabase =
                _installedDatabaseDao.GetFormulaBookDatabases().First(db => db.Name.Equals(databaseName));
            if (formulaBookDatabase == null)
            {
                throw new ApplicationException(string.Format("The Formula Book database [{0}] is not installed.",
                    databaseName));
            }
            return formulaBookDatabase;
        }

        /// <summary>
        /// Lists color and product designators for a formula book, filtered by a LIKE search on
        /// color name or number and by exact product name. Each row is joined to ALLOWEDCANSIZES,
        /// so a color and product pair appears once for each allowed can size. Disabled products
        /// are skipped.
        /// </summary>
        public IList<FormulaDesignator> GetFormulaDesignatorsForFormulaBook(IDatabase database, String nameNumberSearchFilter, String productNameSearchFilter,
            IFandeckDao fandeckDao, IList<string> disabledProducts)
        {
            var formulaDesignatorList = new List<FormulaDesignator>();
            
            // Guid.Empty means the name matched no FORMULABOOK row; an empty list is returned
            // without running the search.
            var databaseId = GetDatabaseIdForFormulaBook(database.Name);
            if (databaseId == Guid.Empty)
            {
                return formulaDesignatorList;
            }

            // Both flags are true when their filter has text, because StringUtils.IsEmpty is
            // negated here.
            var productNameFilterEmpty = !SoldaTix.Utility.StringUtils.IsEmpty(productNameSearchFilter);
            var nameNumberFilterEmpty = !SoldaTix.Utility.StringUtils.IsEmpty(nameNumberSearchFilter);

            var query = new StringBuilder();

            query.Append("SELECT        COLORS.ColorName, COLORS.ColorNumber, PRODUCTLINES.ProductName, ALLOWEDCANSIZES.CanSizeId ");
            query.Append("FROM            COLORS INNER JOIN ");
            query.Append("FORMULAS ON COLORS.ColorId = FORMULAS.ColorId INNER JOIN ");
            query.Append("FORMULABOOK ON FORMULAS.FormulaBookId = FORMULABOOK.FormulaBookId INNER JOIN ");
            query.Append("CANSIZES ON FORMULABOOK.FormulaBookId = CANSIZES.FormulaBookId AND FORMULAS.NativeCanSizeId = CANSIZES.CanSizeId INNER JOIN ");
            query.Append("PRODUCTLINES ON FORMULAS.ProductLineId = PRODUCTLINES.ProductLineId ");
            query.Append("INNER JOIN ALLOWEDCANSIZES ON FORMULAS.FormulaId = ALLOWEDCANSIZES.FormulaId ");


            // The branches pick a WHERE clause from the two flags. With both filters empty nothing
            // is appended, so rows from every formula book in the database are read.
            if (!productNameFilterEmpty)
            {
                if (nameNumberFilterEmpty)
                {
                    query.Append("WHERE   ( (FORMULABOOK.FormulaBookId = @fbid) AND (COLORS.ColorName LIKE @nameSearchFilter)) OR ");
                    query.Append(" ((FORMULABOOK.FormulaBookId = @fbid) AND (COLORS.ColorNumber LIKE @nameSearchFilter) ) ");
                }
            }
            else
            {
                if (nameNumberFilterEmpty)
                {
                    query.Append("WHERE        ((FORMULABOOK.FormulaBookId = @fbid) AND (COLORS.ColorName LIKE @nameSearchFilter) And ");
                    query.Append("(PRODUCTLINES.ProductName = @productName) ) ");
                    query.Append("OR ( (FORMULABOOK.FormulaBookId = @fbid) AND (COLORS.ColorNumber LIKE @nameSearchFilter) AND ");
                    query.Append(" (PRODUCTLINES.ProductName = @productName)) ");
                }
                else
                {
                    query.Append("WHERE        ((FORMULABOOK.FormulaBookId = @fbid) And ");
                    query.Append("(PRODUCTLINES.ProductName = @productName) ) ");
                    query.Append("OR ( (FORMULABOOK.FormulaBookId = @fbid) AND ");
                    query.Append(" (PRODUCTLINES.ProductName = @productName)) ");
                }
            }

            // The built SQL is reused as is; which parameters it needs depends on the same two
            // flags tested again below.
            var query2 = query.ToString();

            var linkedFandeckList = _linker.GetFandecksLinkedToFormulaBook(_fandeckDatabaseList, database);

            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var command = new SqlCommand(query2, connection))
                {
                    command.Parameters.AddWithValue("@fbid", databaseId);
                    if (nameNumberFilterEmpty)
                    {
                        // The filter is wrapped in %, so "12" matches any color name or number
                        // that contains 12.
                        command.Parameters.AddWithValue("@nameSearchFilter", string.Format("%{0}%", nameNumberSearchFilter));
                    }
                    if (productNameFilterEmpty)
                    {
                        command.Parameters.AddWithValue("productName", productNameSearchFilter);
                    }
                    using (var dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Unlike the other loops, cancellation here throws CancelException
                            // instead of returning a partial list.
                            if (_cancelable.ThreadCancelled)
                            {
                                throw new CancelException("Cancelled");
                            }
                            var name = dataReader.GetString(0);
                            var number = dataReader.GetString(1);
                            var productName = dataReader.GetString(2);
                            // Column 3 is ALLOWEDCANSIZES.CanSizeId, so the can size on each
                            // designator is one of the allowed sizes.
                            var nativeCanSizeId = dataReader.GetGuid(3);

                            // The fandeck color is looked up before the disabled check, so that
                            // lookup also runs for rows that are then skipped.
                            var formulaBookColor = GetFormulaBookColor(database, name, number, linkedFandeckList);

                            if(!disabledProducts.Contains(productName))
                            {
                                var formulaDesignator =
                                    new FormulaDesignator(name, number, formulaBookColor, database,
                                        productName, GetCanSizeForId(database, nativeCanSizeId),
                                        EDatabaseType.FormulaBook, database, productName, new List<IBase>(), database.Name);
                                formulaDesignatorList.Add(formulaDesignator);
                            }
                        }
                    }
                }
            }
            return formulaDesignatorList;
        }

        /// <summary>
        /// Reads the can sizes allowed for one formula, in no set order;
        /// CreateCanSizeBitMaskFromValidCanSizes uses the result only as a set of bits.
        /// </summary>
        private IEnumerable<ICanSize> GetAvailableCanSizesFor(IDatabase database, Guid formulaId)
        {
            List<ICanSize> canSizes = new List<ICanSize>();
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var command = new SqlCommand(
                    "SELECT        CANSIZES.CanName, CANSIZES.CanVolume, CANSIZES.CanIndex, CANSIZES.ShortName " +
                    "FROM            ALLOWEDCANSIZES INNER JOIN CANSIZES ON ALLOWEDCANSIZES.CanSizeId = CANSIZES.CanSizeId " +
                    "WHERE        (ALLOWEDCANSIZES.FormulaId = @formulaId)", connection))
                {
                    command.Parameters.AddWithValue("@formulaId", formulaId);
                    using (var rdr = command.ExecuteReader())
                    {
                        while (rdr.Read() && !_cancelable.ThreadCancelled)
                        {
                            var shortName = rdr.IsDBNull(3) ? "" : rdr.GetString(3);
                            canSizes.Add(new CanSize(rdr.GetString(0), shortName, (float)rdr.GetDouble(1), rdr.GetInt32(2)));
                        }
                    }
                }
            }

            return canSizes;
        }

        /// <summary>
        /// Groups the allowed can sizes of every formula of the color by FormulaId. A formula with
        /// no allowed sizes has no key at all.
        /// </summary>
        private IDictionary<Guid,IList<ICanSize>> GetAvailableCanSizesFor(IDatabase database, String colorName, String colorNumber)
        {
            var sizes = new Dictionary<Guid,IList<ICanSize>>();
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var command = new SqlCommand(
                    "SELECT        ALLOWEDCANSIZES.FormulaId, CANSIZES.CanName, CANSIZES.CanVolume, CANSIZES.CanIndex, CANSIZES.ShortName,  " +
                    "COLORS.ColorName, COLORS.ColorNumber " +
                    "FROM            ALLOWEDCANSIZES INNER JOIN " +
                    "FORMULAS ON ALLOWEDCANSIZES.FormulaId = FORMULAS.FormulaId INNER JOIN " +
                    "COLORS ON FORMULAS.ColorId = COLORS.ColorId INNER JOIN " +
                    "CANSIZES ON ALLOWEDCANSIZES.CanSizeId = CANSIZES.CanSizeId " +
                    "WHERE        (COLORS.ColorName = @colorName) AND (COLORS.ColorNumber = @colorNumber) ", connection))
                {
                    command.Parameters.AddWithValue("@colorName", colorName);
                    command.Parameters.AddWithValue("@colorNumber", colorNumber);
                    using (var rdr = command.ExecuteReader())
                    {
                        while (rdr.Read() && !_cancelable.ThreadCancelled)
                        {
                            // A null ShortName becomes an empty string.
                            var shortName = rdr.IsDBNull(4) ? "" : rdr.GetString(4);
                            var formulaID = rdr.GetGuid(0);
                            IList<ICanSize> canSizes;
                            // The list for a formula is created when its first row arrives and
                            // reused for its later rows.
                            if (!sizes.ContainsKey(formulaID))
                            {
                                canSizes = new List<ICanSize>();
                                sizes[formulaID] = canSizes;
                            }
                            else
                            {
                                canSizes = sizes[formulaID];
                            }
                            canSizes.Add(new CanSize(rdr.GetString(1), shortName, (float)rdr.GetDouble(2), rdr.GetInt32(3)));
                        }
                    }
                }
            }
            return sizes;
        }
        /// <summary>
        /// Looks up the message of the formula that matches color name, number, formula book and
        /// product line.
        /// </summary>
        private short GetMessageIdFor(IDatabase database, String colorName, String colorNumber, String productLine)
        {
            var fbID = GetFormulaBookIDForDatabaseName(database.Name);
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var cmd = new SqlCommand("SELECT        FORMULAS.MessageId " +
                                                "FROM            PRODUCTLINES INNER JOIN " +
                                                "FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId INNER JOIN " +
                                                "COLORS ON FORMULAS.ColorId = COLORS.ColorId " +
                                                "WHERE        (COLORS.ColorName = @colorName) AND " +
                                                "(COLORS.ColorNumber = @colorNumber) AND (FORMULAS.FormulaBookId = @fbid) AND " +
                                                " (PRODUCTLINES.ProductName = @prodLine) ", connection))
                {
                    cmd.Parameters.AddWithValue("@colorName", colorName);
                    cmd.Parameters.AddWithValue("@colorNumber", colorNumber);
                    cmd.Parameters.AddWithValue("@fbid", fbID);
                    cmd.Parameters.AddWithValue("@prodLine", productLine);
                    using (var rdr = cmd.ExecuteReader())
                    {
                        // With no matching row the message ID is 0, the same value GetMessageId
                        // gives for NULL or unparsable text.
                        return rdr.Read() ? GetMessageId(rdr, 0) : (short)0;
                    }
                }
            }
        }

        /// <summary>
        /// Returns one formula for a color, product line and can name. When the requested can
        /// differs from the formula's native can, the colorants are scaled to it and
        /// FormulaBookCannotScaleException is thrown if they can't be. When nothing matches, an
        /// empty formula for the requested can is returned.
        /// </summary>
        public Formula GetFormulaFor(IDatabase database, String colorName, String colorNumber, String productLine, String canSize)
        {
            var databaseId = GetFormulaBookIDForDatabaseName(database.Name);
            // The can ID is found by name across all of CANSIZES and must exist, since that lookup
            // unboxes the scalar.
            var nativeCanSizeId = GetCanSizeIDForFormulaBookAndName(database, canSize);
            var delimiters = GetDelimiters(database);
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                // The left join on COLORANTQUANTITIES keeps formulas with no colorant rows. It
                // repeats a formula once per colorant row, and only the first row is read.
                using (var cmd = new SqlCommand(
                        "SELECT        PRODUCTLINES.ProductName, FORMULAS.FormulaId, PRODUCTLINES.BaseName, FORMULAS.NativeCanSizeId, " +
                        "FORMULAS.FormulaBookId, PRODUCTLINES.Option1, PRODUCTLINES.Option2, " +
                        "PRODUCTLINES.Option3, FORMULAS.MessageId " +
                        "FROM            PRODUCTLINES INNER JOIN " +
                        "FORMULAS ON PRODUCTLINES.ProductLineId = FORMULAS.ProductLineId LEFT OUTER JOIN " +
                        "COLORANTQUANTITIES ON FORMULAS.FormulaId = COLORANTQUANTITIES.FormulaId INNER JOIN " +
                        "COLORS ON FORMULAS.ColorId = COLORS.ColorId " +
                        "WHERE        (COLORS.ColorName = @colorName) AND " +
                        "(COLORS.ColorNumber = @colorNumber) AND (FORMULAS.FormulaBookId = @fbid) AND " +
                        " (PRODUCTLINES.ProductName = @prodLine) ", connection))
                {
                    cmd.Parameters.AddWithValue("@colorName", colorName);
                    cmd.Parameters.AddWithValue("@colorNumber", colorNumber);
                    cmd.Parameters.AddWithValue("@fbid", databaseId);
                    cmd.Parameters.AddWithValue("@prodLine", productLine);
                    using (var rdr = cmd.ExecuteReader())
                    {
                        // With no row, a formula with no pigments, mask 0 and an empty base name
                        // is built for the requested can, still carrying the message ID looked up
                        // on its own.
                        if (!rdr.Read())
                        {
                            return new Formula(productLine, new float[0], 0, new List<IPigmentQuantity>(),
                                GetCanSizeForId(database, nativeCanSizeId), "", delimiters,
                                GetMessageIdFor(database, colorName, colorNumber, productLine), new List<string>());
                        }

                        // Column 1 is FORMULAS.FormulaId, so this holds the formula's ID and is
                        // used to load both the colorants and the allowed can sizes.
                        var colId = rdr.GetGuid(1);
                        var nativeCanSizeIdForFormula = rdr.GetGuid(3);
                        var productName = rdr.GetString(0);
                        var baseName = rdr.GetString(2);
                        var option1 = rdr.IsDBNull(5) ? null : rdr.GetString(5);
                        var option2 = rdr.IsDBNull(6) ? null : rdr.GetString(6);
                        var option3 = rdr.IsDBNull(7) ? null : rdr.GetString(7);
                        var messageId = GetMessageId(rdr, 8);
                        IList<IPigmentQuantity> pigmentQuanitiesForFormula = GetPigmentQuanitiesForFormula(database, colId, delimiters);
                        var canSizeIdForFormula = GetCanSizeForId(database, nativeCanSizeIdForFormula);

                        // The mask holds every allowed can size of the formula, whichever can is
                        // returned.
                        var availableCanSizeBitMask =
                           CreateCanSizeBitMaskFromValidCanSizes(GetAvailableCanSizesFor(database, colId));

                        // Guids are compared by value. If the requested can is the native one, the
                        // stored amounts are returned unscaled.
                        if (nativeCanSizeId != nativeCanSizeIdForFormula)
                        {
                            return GetScaledFormula(database, delimiters, nativeCanSizeId, pigmentQuanitiesForFormula,
                                canSizeIdForFormula, productName, baseName, messageId, option1, option2, option3,
                                availableCanSizeBitMask);
                        }

                        return GetNativeFormula(delimiters, pigmentQuanitiesForFormula,
                            canSizeIdForFormula, productName, baseName, messageId, option1, option2, option3, availableCanSizeBitMask);
                    }
                }
            }
        }

        /// <summary>
        /// Wraps the stored amounts and the native can into a Formula without scaling.
        /// </summary>
        private static Formula GetNativeFormula(IDelimiters delimiters, IList<IPigmentQuantity> pigmentQuanitiesForFormula,
                                                ICanSize nativeCanSize,
                                                String productName, String baseName, Int16 messageId, String option1, String option2, String option3, 
                                                short availableCanBitmask)
        {
            return new Formula(productName, new float[0], availableCanBitmask, pigmentQuanitiesForFormula, nativeCanSize, baseName,
                delimiters, messageId, option1, option2, option3);
        }

        /// <summary>
        /// canSizeId is the requested can; nativeCanSize is the formula's own can, which the
        /// amounts are scaled from.
        /// </summary>
        private Formula GetScaledFormula(IDatabase database, IDelimiters delimiters, Guid canSizeId, IList<IPigmentQuantity> pigmentQuanitiesForFormula,
                                         ICanSize nativeCanSize,
                                         String productName, String baseName, Int16 messageId, String option1, String option2, String option3,
                                        short availableCanBitmask)
        {
            var selectedCanSize = GetCanSizeForId(database, canSizeId);
            var scaledPigmentQuantities = GetScaledPigments(pigmentQuanitiesForFormula, nativeCanSize, selectedCanSize);
            return new Formula(productName, new float[0], availableCanBitmask, scaledPigmentQuantities, selectedCanSize, baseName,
                delimiters, messageId, option1, option2, option3);
        }

        /// <summary>
        /// Checks WillCanSizeScale first and then scales, and throws
        /// FormulaBookCannotScaleException if either step reports failure. On success the result is
        /// copied into a new List.
        /// </summary>
        private IList<IPigmentQuantity> GetScaledPigments(IList<IPigmentQuantity> nativePigmentQuantities, ICanSize nativeCanSize, ICanSize selectedCanSize)
        {
            if (!ScalingUtility.WillCanSizeScale(nativePigmentQuantities, nativeCanSize.Volume, selectedCanSize.Volume, _formulaRoundingSettings.FormulaRounding))
            {
                throw new FormulaBookCannotScaleException(nativeCanSize, selectedCanSize);
            }
            
            bool couldScale;
            var pigmentQuantities = ScalingUtility.ScalePigmentCollection(nativePigmentQuantities, nativeCanSize.Volume, selectedCanSize.Volume, _formulaRoundingSettings.FormulaRounding, out couldScale);
            if (!couldScale)
            {
                throw new FormulaBookCannotScaleException(nativeCanSize, selectedCanSize);
            }

            return new List<IPigmentQuantity>(pigmentQuantities);
        }

        /// <summary>
        /// Returns the allowed can size IDs of one formula as a read-only wrapper; when the cancel
        /// flag is set, the IDs read so far are returned.
        /// </summary>
        public IList<Guid> GetAvailableCanSizesForFormula(Guid formulaID, IDatabase database)
        {
            List<Guid> CansSizeList = new List<Guid>();
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var command = new SqlCommand("Select CanSizeId from ALLOWEDCANSIZES where FormulaId = @formulaId",
                    connection))
                {
                    command.Parameters.AddWithValue("@formulaId", formulaID);
                    using (var rdr = command.ExecuteReader())
                    {
                        while (rdr.Read() && !_cancelable.ThreadCancelled)
                        {
                            CansSizeList.Add(rdr.GetGuid(0));
                        }
                    }
                }
            }
            return CansSizeList.AsReadOnly();
        }

        /// <summary>
        /// Matches by can name only, not by formula book. ExecuteScalar returns the first row's ID,
        /// and the cast throws when no can has the name.
        /// </summary>
        public Guid GetCanSizeIDForFormulaBookAndName(IDatabase database, String canSizeName)
        {
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var cmd = new SqlCommand("Select CanSizeId from CanSizes where CanName = @canName",
                    connection))
                {
                    cmd.Parameters.AddWithValue("@canName", canSizeName);
                    return (Guid) cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// A null holder from the factory is not stored, so HasCustomMessageHolder stays false for
        /// the database.
        /// </summary>
        private void LoadCustomMessageHolder(IDatabase database)
        {
            var aCustomMessageHolder = this._customMessageFactory.CreateCustomMessageHolder(database.Path);
            if (aCustomMessageHolder != null)
            {
                this._databasesToCustomMessageHolders.Add(database, aCustomMessageHolder);
            }
        }

        private bool HasCustomMessageHolder(IDatabase database)
        {
            return this._databasesToCustomMessageHolders.ContainsKey(database);
        }

        private bool HasBaseBarcodeReader(IDatabase database)
        {
            return _databasesToBaseBarcodeReader.ContainsKey(database);
        }

        /// <summary>
        /// Stores either an XML-backed reader or a NullBaseBarcodeReader. Add throws if the
        /// database already has a reader, so callers check HasBaseBarcodeReader first.
        /// </summary>
        private void LoadBaseBarcodeReader(IDatabase database)
        {
            var barcodeFilePath = Path.Combine(database.Path, BarcodeFileName);
            IBaseBarcodeReader reader;
            if (!File.Exists(barcodeFilePath))
            {
                reader = new NullBaseBarcodeReader();
            }
            else
            {
                reader = _baseBarcodeReaderFactory.CreateXMLBaseBarCodeReader(barcodeFilePath);
            }

            _databasesToBaseBarcodeReader.Add(database, reader);
        }

        /// <summary>
        /// Finds the formula book ID by name through a table adapter on the installed database with
        /// that name. Returns Guid.Empty when no row matches and throws SqlNullValueException if
        /// the first row isn't a FORMULABOOKRow.
        /// </summary>
        private Guid GetDatabaseIdForFormulaBook(String name)
        {
            using (var adapater = new FormulaBookDataSetTableAdapters.FORMULABOOKTableAdapter())
            {
                adapater.Connection.ConnectionString = GetConnectionStringForDatabaseName(name);
                var dataTable = adapater.GetDataByFormulaBookName(name);
                if (dataTable.Rows.Count == 0)
                {
                    return Guid.Empty;
                }
                var row = dataTable.Rows[0] as FormulaBookDataSet.FORMULABOOKRow;
                if (row == null)
                {
                    throw new SqlNullValueException("Could not get FormulaBook Row Guid");
                }
                return row.FormulaBookId;
            }
        }

        /// <summary>
        /// Returns the can size found for a formula, or null unless exactly one row comes back; the
        /// result is not added to any cache.
        /// </summary>
        public ICanSize GetCanSizeForFormula(IDatabase database, Guid formulaId)
        {
            using (var adapter = new FormulaBookDataSetTableAdapters.CANSIZESTableAdapter())
            {
                adapter.Connection.ConnectionString =database.GetSqlServerConnectionString(_applicationType);
                var dataTable = adapter.GetDataByFormulaId(formulaId);
                if (dataTable.Rows.Count != 1)
                {
                    return null;
                }
                var row = dataTable[0];
                return new CanSize(row.CanName, row.ShortName, (float) row.CanVolume, row.CanIndex);
            }
        }

        /// <summary>
        /// Answers from _canSizes when the Guid was seen before, otherwise queries it. Only a
        /// result with exactly one row is cached; a missing can returns null and is queried again
        /// next time.
        /// </summary>
        public ICanSize GetCanSizeForId(IDatabase database, Guid canSizeKey)
        {
            if (_canSizes.ContainsKey(canSizeKey))
            {
                return _canSizes[canSizeKey];
            }
            using (var adapter = new FormulaBookDataSetTableAdapters.CANSIZESTableAdapter())
            {
                adapter.Connection.ConnectionString = database.GetSqlServerConnectionString(_applicationType);
                var dataTable = adapter.GetDataById(canSizeKey);
                if (dataTable.Rows.Count != 1)
                {
                    return null;
                }
                var row = dataTable[0];

                ICanSize canSize = new CanSize(row.CanName, row.ShortName, (float) row.CanVolume, row.CanIndex);
                _canSizes[canSizeKey] = canSize;
                return canSize;
            }
        }

        /// <summary>
        /// Reads the colorants of every formula of one color on the caller's open connection and
        /// groups them by FormulaId. Rows come ordered by colorant name, so each formula's list is
        /// in name order.
        /// </summary>
        public IDictionary<Guid, IList<IPigmentQuantity>> GetPigmentQuanitiesForColorId(IDatabase database, IDelimiters delimiters, Guid colorID, SqlConnection connection)
        {
            var quantities = new Dictionary<Guid, IList<IPigmentQuantity>>();
            const string sqlStatement =
                "SELECT        COLORANTQUANTITIES.ColorantName, COLORANTQUANTITIES.MajorAmount, COLORANTQUANTITIES.MinorAmount, COLORANTQUANTITIES.SubMinorAmount, COLORANTQUANTITIES.SubSubMinorAmount, " +
                "COLORANTQUANTITIES.R, COLORANTQUANTITIES.G, COLORANTQUANTITIES.B,  COLORANTQUANTITIES.FormulaId  " +
                "FROM            COLORANTQUANTITIES INNER JOIN " +
                "FORMULAS ON COLORANTQUANTITIES.FormulaId = FORMULAS.FormulaId INNER JOIN " +
                "FORMULABOOK ON FORMULAS.FormulaBookId = FORMULABOOK.FormulaBookId INNER JOIN " +
                "COLORS ON FORMULAS.ColorId = COLORS.ColorId " +
                "WHERE        (COLORS.ColorId = @colorID) ORDER BY COLORANTQUANTITIES.ColorantName ";
            using (var cmd = new SqlCommand(sqlStatement, connection))
            {
                cmd.Parameters.AddWithValue("colorId", colorID);
                using (var rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read() && !_cancelable.ThreadCancelled)
                    {
                        var red = rdr.GetInt32(5);
                        var green = rdr.GetInt32(6);
                        var blue = rdr.GetInt32(7);
                        var formulaId = rdr.GetGuid(8);

                        var colorumColor = Color.Empty;
                        bool isColorSquareVisible = false;

                        // A negative RGB component marks a colorant with no color: it keeps
                        // Color.Empty and its swatch is hidden. For example, R=-1, G=0, B=0 gives
                        // no swatch.
                        if (red >= 0 && green >= 0 && blue >= 0)
                        {
                            colorumColor = Color.FromArgb(red, green, blue);
                            isColorSquareVisible = true;
                        }

                        var quantity = new PigmentQuantity
                        {
                            PigmentName = rdr.GetString(0),
                            MajorAmount = rdr.GetInt32(1),
                            MinorAmount = rdr.GetInt32(2),
                            SubMinorAmount = rdr.GetInt32(3),
                            SubSubMinorAmount = rdr.GetInt32(4),
                            RGB = colorumColor,
                            ARGB = ColorTranslator.ToHtml(colorumColor),
                            Delimiters = delimiters,
                            IsColorSquareVisible = isColorSquareVisible
                        };

                        IList<IPigmentQuantity> pigmentQuantityForFormula;
                        // The list for a formula is created on its first colorant row and then
                        // reused for the rest.
                        if (quantities.ContainsKey(formulaId))
                        {
                            pigmentQuantityForFormula = quantities[formulaId];
                        }
                        else
                        {
                            pigmentQuantityForFormula = new List<IPigmentQuantity>();
                            quantities[formulaId] = pigmentQuantityForFormula;
                        }

                        pigmentQuantityForFormula.Add(quantity);
                    }
                }
            }
            return quantities;
        }

        /// <summary>
        /// Reads one formula's colorants on its own connection, ordered by colorant name; a
        /// negative RGB component gives Color.Empty and a hidden swatch, as in the color-wide
        /// version.
        /// </summary>
        public IList<IPigmentQuantity> GetPigmentQuanitiesForFormula(IDatabase database, Guid formulaID, IDelimiters delimiters)
        {
            var quantities = new List<IPigmentQuantity>();
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (
                    var cmd =
                        new SqlCommand(
                            "SELECT        COLORANTQUANTITIES.ColorantName, COLORANTQUANTITIES.MajorAmount, COLORANTQUANTITIES.MinorAmount, COLORANTQUANTITIES.SubMinorAmount, " +
                            " COLORANTQUANTITIES.SubSubMinorAmount, COLORANTQUANTITIES.R,COLORANTQUANTITIES.G,COLORANTQUANTITIES.B, FORMULABOOK.FormulaBookId " +
                            "FROM            COLORANTQUANTITIES INNER JOIN " +
                            "FORMULAS ON COLORANTQUANTITIES.FormulaId = FORMULAS.FormulaId INNER JOIN " +
                            "FORMULABOOK ON FORMULAS.FormulaBookId = FORMULABOOK.FormulaBookId " +
                            " WHERE        (COLORANTQUANTITIES.FormulaId = @formulaID) order by COLORANTQUANTITIES.ColorantName", connection))
                {
                    cmd.Parameters.AddWithValue("@formulaID", formulaID);

                    using (var rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read() && !_cancelable.ThreadCancelled)
                        {
                            var red = rdr.GetInt32(5);
                            var green = rdr.GetInt32(6);
                            var blue = rdr.GetInt32(7);

                            var rgb = Color.Empty;
                            bool isColorSquare = false;

                            if (red >= 0 && green >= 0 && blue >= 0)
                            {
                                rgb = Color.FromArgb(red, green, blue);
                                isColorSquare = true;
                            }

                            var quantity = new PigmentQuantity
                            {
                                PigmentName = rdr.GetString(0),
                                MajorAmount = rdr.GetInt32(1),
                                MinorAmount = rdr.GetInt32(2),
                                SubMinorAmount = rdr.GetInt32(3),
                                SubSubMinorAmount = rdr.GetInt32(4),
                                RGB = rgb,
                                ARGB = ColorTranslator.ToHtml(rgb),
                                Delimiters = delimiters,
                                IsColorSquareVisible = isColorSquare
                            };

                            quantities.Add(quantity);
                        }
                    }
                }
            }
            return quantities;
        }

        /// <summary>
        /// Resolves the installed database by name, which throws when none has that name, then uses
        /// the per-database overload.
        /// </summary>
        public IDelimiters GetDelimiters(string databaseName)
        {
            var database = GetDatabaseForDatabaseName(databaseName);
            return GetDelimiters(database);
        }

        /// <summary>
        /// Matches on both name and part and caches a found ID per database. For example, a second
        /// call for the same database returns the cached Guid with no query, while a missing book
        /// returns Guid.Empty each time.
        /// </summary>
        public Guid GetFormulaBookIDForDatabase(IDatabase database)
        {
            if (_databaseIds.ContainsKey(database))
            {
                return _databaseIds[database];
            }
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var cmd = new SqlCommand("Select FormulaBookId from FormulaBook where FormulaBookName = @name and FormulaBookPart = @part", connection))
                {
                    cmd.Parameters.AddWithValue("@name", database.Name);
                    cmd.Parameters.AddWithValue("@part", database.Part);
                    var result = cmd.ExecuteScalar();
                    // ExecuteScalar returns null when no row matches, and that case skips the
                    // cache.
                    if (result != null)
                    {
                        _databaseIds[database] = (Guid) result;
                    }
                    else
                    {
                        return Guid.Empty;
                    }
                    return (Guid) result;
                }
            }
        }

        /// <summary>
        /// Matches by name only, opens no cache, and the cast throws when no FORMULABOOK row has
        /// the name.
        /// </summary>
        public Guid GetFormulaBookIDForDatabaseName(String name)
        {
            using (var connection = new SqlConnection(GetConnectionStringForDatabaseName(name)))
            {
                connection.Open();
                using (var cmd = new SqlCommand("Select FormulaBookId from FormulaBook where FormulaBookName = @name ", connection))
                {
                    cmd.Parameters.AddWithValue("@name", name);
                    return (Guid)cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Returns the distinct product names of this formula book in alphabetical order as a
        /// read-only list, or the names read so far when the cancel flag is set.
        /// </summary>
        public IList<string> GetListofProductsFor(IDatabase database)
        {
            var tmpResult = new List<string>();
            using (var connection = database.CreateNewSqlConnection(_applicationType))
            {
                connection.Open();
                using (var cmd =
                    new SqlCommand(
                        "SELECT DISTINCT PRODUCTLINES.ProductName " +
                        "FROM            FORMULABOOK INNER JOIN " +
                        "FORMULAS ON FORMULABOOK.FormulaBookId = FORMULAS.FormulaBookId INNER JOIN " +
                        "PRODUCTLINES ON FORMULAS.ProductLineId = PRODUCTLINES.ProductLineId " +
                        "WHERE        (FORMULABOOK.FormulaBookId = @fbid) ORDER BY PRODUCTLINES.ProductName", connection))
                {
                    cmd.Parameters.AddWithValue("@fbid", GetFormulaBookIDForDatabase(database));

                    SqlDataReader rdr = cmd.ExecuteReader();
                    while (rdr.Read() && !_cancelable.ThreadCancelled)
                    {
                        tmpResult.Add(rdr.GetString(0));
                    }
                }
            }
            return tmpResult.AsReadOnly();
        }

        /// <summary>
        /// Tries each linked fandeck in turn and returns the RGB of the first linked color that the
        /// fandeck DAO finds. A link whose color is not found moves on to the next fandeck, and no
        /// match gives Color.Empty.
        /// </summary>
        private Color GetFormulaBookColor(IDatabase formulaBookDatabase, string name, string number, IEnumerable<IDatabase> linkedFandecks)
        {
            if (linkedFandecks == null || !linkedFandecks.Any())
            {
                return Color.Empty;
            }

            string linkName;
            string linkNumber;
            foreach (var fandeckDatabase in linkedFandecks)
            {
                _linker.GetFandeckLinkToNumberForFormulaBookNumber(fandeckDatabase, formulaBookDatabase, name, number,
                    out linkName, out linkNumber);

                if (!SoldaTix.Utility.StringUtils.IsEmpty(linkName))
                {
                    var fandeckColorItem =  _fandeckDao.GetColorItem(fandeckDatabase, linkNumber, linkName);
                    if (fandeckColorItem != null)
                    {
                        return fandeckColorItem.RGBColor;
                    }
                }
            }
            return Color.Empty;
        }

        /// <summary>
        /// Returns the fandeck color for the first fandeck that has a link, even when the DAO finds
        /// no such color there; in that case it returns null without trying the other fandecks.
        /// </summary>
        private FandeckColor GetLinkedFandeckColor(IDatabase formulaBookDatabase, string name, string number, IEnumerable<IDatabase> linkedFandecks)
        {
            if (linkedFandecks == null || !linkedFandecks.Any())
            {
                return null;
            }

            string linkName;
            string linkNumber;
            foreach (var fandeckDatabase in linkedFandecks)
            {
                _linker.GetFandeckLinkToNumberForFormulaBookNumber(fandeckDatabase, formulaBookDatabase, name, number,
                    out linkName, out linkNumber);

                if (!SoldaTix.Utility.StringUtils.IsEmpty(linkName))
                {
                    return _fandeckDao.GetColorItem(fandeckDatabase, linkNumber, linkName);
                }
            }
            return null;
        }

        /// <summary>
        /// Delegates to the installed-databases DAO; what it returns for an unknown part number is
        /// decided there.
        /// </summary>
        private IDatabase GetDatabaseForPartNumber(string databasePartNumber)
        {
            return _installedDatabaseDao.GetFormulaBookDatabaseForPartNumber(databasePartNumber);
        }
    }
}
