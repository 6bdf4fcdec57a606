/*
 * Routes queries about installed databases (product lines, can sizes, bases, colorants,
 * delimiters, color items and formula designators) to one data-access object, chosen by the
 * database's Type. Paint databases are further routed by part number through
 * PaintDatabaseDaoForDatabase. A formula book with linked databases has each linked part number
 * resolved to an installed paint database, and the results from every resolved database are
 * concatenated. Formula designator searches walk the enabled product lines, filter them by
 * product-line name, can volume and base, and build designators from what survives. A
 * BackgroundWorker is checked between product lines so a cancelled search returns partial results.
 * Many entry points log failures and rethrow them wrapped in ApplicationException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using log4net;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Linking;
using SoldaTix.Paint;
using SoldaTix.Utility;
using GalsaRio.Properties;

namespace GalsaRio
{
    /// <summary>
    /// Holds no mutable state of its own beyond the injected DAOs and barcode selections, so every
    /// query result comes straight from those collaborators.
    /// </summary>
    public class GalsaRio : IGalsaRio
    {
        /// <summary>
        /// Part number compared through IsDatabaseTypeOfPart; only the colorant-file base lookups
        /// require a paint database to match it.
        /// </summary>
        private const string ColorMatch703PartNumber = "703";
        /// <summary>
        /// Part number that makes PaintDatabaseDaoForDatabase return the 803 paint database DAO
        /// instead of the default one.
        /// </summary>
        private const string ColorMatch803PartNumber = "803";
        /// <summary>
        /// Part number that makes PaintDatabaseDaoForDatabase return the 903 paint database DAO; it
        /// is checked only after the 803 check fails.
        /// </summary>
        private const string ColorMatch903PartNumber = "903";

        private static readonly ILog Log = LogManager.GetLogger(typeof(GalsaRio));
        /// <summary>
        /// Public static and assignable, so any code can replace this FileUtils factory
        /// process-wide, for example with a substitute in tests.
        /// </summary>
        public static GetFileUtilsDelegate GetFileUtils = () => new FileUtils();
        /// <summary>
        /// Replaceable factory that builds a FormulaBookToFandeckRGB from a linker, formula book,
        /// color items and the Raima and fandeck DAOs; replacing it affects every instance of this
        /// class.
        /// </summary>
        public static CreateFormulaBookToFandeckRGBDelegate CreateFormulaBookToFandeckRGB =
            (linker, formulaBook, colorItems, raimaDao, fandeckDao) =>
                new FormulaBookToFandeckRGB(linker, formulaBook, colorItems, raimaDao, fandeckDao);

        private readonly IFandeckDao _fandeckDao;
        private readonly IFormulaBookDao _formulaBookDao;
        private readonly IPaintDatabaseDao _paintDatabaseDao;
        /// <summary>
        /// Alternate paint database DAO used only for databases that match the 803 part number.
        /// </summary>
        private readonly IPaintDatabaseDao _paintDatabase803;
        /// <summary>
        /// Alternate paint database DAO used only for databases that match the 903 part number.
        /// </summary>
        private readonly IPaintDatabaseDao _paintDatabase903;
        private readonly IPaintLineDao _paintLineDao;
        private readonly ILinker _linker;
        private readonly IInstalledDatabasesDao _installedDatabasesDao;
        /// <summary>
        /// Each entry holds a database part and a barcode separated by a newline; this may be null,
        /// which GetSelectedBarCodeForDatabase treats as having no selections.
        /// </summary>
        private readonly StringCollection _selectedBarCodes;
        /// <summary>
        /// Used only when merging formula book and fandeck colors, where it creates a fresh
        /// installed-databases DAO and fandeck DAO for each call.
        /// </summary>
        private readonly IDaoFactory _daoFactory;

        /// <summary>
        /// Fixed set of three illuminants, returned as the same list instance by
        /// GetAvailableIlluminants.
        /// </summary>
        private readonly List<EMelbezaIlluminant> _availableIlluminants = new List<EMelbezaIlluminant>
                                                                            {
                                                                                EMelbezaIlluminant.D65,
                                                                                EMelbezaIlluminant.A,
                                                                                EMelbezaIlluminant.DWithUVLamp
                                                                            };

        /// <summary>
        /// Stores every collaborator as given, with no null checks; a null DAO surfaces only when a
        /// query routes to it.
        /// </summary>
        public GalsaRio(IFandeckDao fandeckDao, IFormulaBookDao formulaBookDao, IPaintDatabaseDao paintDatabaseDao,
            IPaintDatabaseDao paintDatabase803, IPaintDatabaseDao paintDatabase903, ILinker linker, IInstalledDatabasesDao installedDatabasesDao,
            IPaintLineDao paintLineDao, StringCollection selectedBarCodes, IDaoFactory daoFactory)
        {
            _fandeckDao = fandeckDao;
            _formulaBookDao = formulaBookDao;
            _paintDatabaseDao = paintDatabaseDao;
            _paintDatabase803 = paintDatabase803;
            _paintDatabase903 = paintDatabase903;
            _linker = linker;
            _installedDatabasesDao = installedDatabasesDao;
            _paintLineDao = paintLineDao;
            _selectedBarCodes = selectedBarCodes;
            _daoFactory = daoFactory;
        }

        /// <summary>
        /// Returns the enabled product names for the database, leaving out every name found in
        /// disabledProducts.
        /// </summary>
        public IList<string> GetListofProductsFor(IDatabase database, IList<string> disabledProducts)
        {
            try
            {
                // Each database type keeps its product lines in a different DAO; paint databases
                // pick their DAO by part number.
                switch (database.Type)
                {
                    case EDatabaseType.FormulaBook:
                        return _formulaBookDao.GetProductLinesForFormulaBook(database).GetAllEnabledProductNames(disabledProducts);
                    case EDatabaseType.PaintDatabase:
                        return PaintDatabaseDaoForDatabase(database).GetProductLinesFor(database).GetAllEnabledProductNames(disabledProducts);
                    case EDatabaseType.PaintLine:
                        return _paintLineDao.GetProductLinesForFormulaBook(database).GetAllEnabledProductNames(disabledProducts);
                    default:
                        // This exception is thrown inside the try, so the catch below also wraps
                        // it, and callers see an ApplicationException whose inner exception is
                        // this one.
                        throw new ApplicationException("IDatabase type " + database.Type + " does not support product lines");
                }
            }
            catch (Exception e)
            {
                // The format puts the part in {0} and the underlying message in {1}, even though
                // the message text names the error first.
                throw LogAndCreateApplicationException(string.Format("There was an Error [{1}] retrieving list of Products for Database Part[{0}]", database.Part, e.Message), e);
            }
        }

        /// <summary>
        /// Same routing as the overload above, but returns every product name without filtering out
        /// disabled products.
        /// </summary>
        public IList<string> GetListofProductsFor(IDatabase database)
        {
            try
            {
                switch (database.Type)
                {
                    case EDatabaseType.FormulaBook:
                        return _formulaBookDao.GetProductLinesForFormulaBook(database).GetAllProductNames();
                    case EDatabaseType.PaintDatabase:
                        return PaintDatabaseDaoForDatabase(database).GetProductLinesFor(database).GetAllProductNames();
                    case EDatabaseType.PaintLine:
                        return _paintLineDao.GetProductLinesForFormulaBook(database).GetAllProductNames();
                    default:
                        throw new ApplicationException("IDatabase type " + database.Type + " does not support product lines");
                }
            }
            catch (Exception e)
            {
                throw LogAndCreateApplicationException(string.Format("There was an Error [{1}] retrieving list of Products for Database Part[{0}]", database.Part, e.Message), e);
            }
        }

        /// <summary>
        /// Checks 803 before 903 and falls back to the default paint DAO, so a database matching
        /// neither part number still gets a DAO rather than an error.
        /// </summary>
        public IPaintDatabaseDao PaintDatabaseDaoForDatabase(IDatabase database)
        {
            if (database.IsDatabaseTypeOfPart(ColorMatch803PartNumber))
            {
                return _paintDatabase803;
            }
            if (database.IsDatabaseTypeOfPart(ColorMatch903PartNumber))
            {
                return _paintDatabase903;
            }
            return _paintDatabaseDao;
        }

        /// <summary>
        /// Finds the barcode selected for this database's part. An entry such as "ABC\n123" for a
        /// database whose Part is "ABC" yields "123". The first matching entry wins, and an empty
        /// string comes back when nothing matches.
        /// </summary>
        private string GetSelectedBarCodeForDatabase(IDatabase database)
        {
            if (_selectedBarCodes != null)
            {
                foreach (string barcodeString in _selectedBarCodes)
                {
                    // Null or empty entries are skipped. A non-empty entry must contain a newline
                    // after the part, because the value is read from index 1.
                    if (!string.IsNullOrEmpty(barcodeString))
                    {
                        string[] databasePartnumberAndBarcode = barcodeString.Split('\n');
                        // The part comparison is an exact, case-sensitive string comparison. Any
                        // text after a second newline is ignored.
                        if (databasePartnumberAndBarcode[0].Equals(database.Part))
                        {
                            return databasePartnumberAndBarcode[1];
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// The selected barcode is looked up first so every DAO receives the same barcode string,
        /// or an empty string when none was selected.
        /// </summary>
        public IBaseBarcodeReader GetBaseBarcodeReader(IDatabase database)
        {
            var selectedBarCode = GetSelectedBarCodeForDatabase(database);
            switch (database.Type)
            {
                case EDatabaseType.FormulaBook:
                    return _formulaBookDao.GetBaseBarcodeReader(database, selectedBarCode);
                case EDatabaseType.PaintLine:
                    return _paintLineDao.GetBaseBarcodeReader(database, selectedBarCode);
                case EDatabaseType.PaintDatabase:
                    return PaintDatabaseDaoForDatabase(database).GetBaseBarcodeReader(database, selectedBarCode);
                default:
                    throw new ApplicationException("IDatabase type " + database.Type + " does not support base bar codes");
            }
        }

        /// <summary>
        /// Maps a list of selections to a product name by type-specific routing. Unlike the
        /// product-list methods, failures here propagate without logging or wrapping.
        /// </summary>
        public string GetProductNameForSelections(IDatabase database, IList<string> selections)
        {
            switch (database.Type)
            {
                case EDatabaseType.FormulaBook:
                    return _formulaBookDao.GetProductNameForSelections(database, selections);
                case EDatabaseType.PaintLine:
                    return _paintLineDao.GetProductNameForSelections(database, selections);
                case EDatabaseType.PaintDatabase:
                    return PaintDatabaseDaoForDatabase(database).GetProductNameForSelections(database, selections);
                default:
                    throw new ApplicationException("IDatabase type " + database.Type + " does not support Product Names");
            }
        }

        /// <summary>
        /// Inverse of GetProductNameForSelections, mapping a product name back to its selections
        /// through the same routing.
        /// </summary>
        public IList<string> GetSelectionsForProductName(IDatabase database, string productName)
        {
            switch (database.Type)
            {
                case EDatabaseType.FormulaBook:
                    return _formulaBookDao.GetSelectionsForProductName(database, productName);
                case EDatabaseType.PaintLine:
                    return _paintLineDao.GetSelectionsForProductName(database, productName);
                case EDatabaseType.PaintDatabase:
                    return PaintDatabaseDaoForDatabase(database).GetSelectionsForProductName(database, productName);
                default:
                    throw new ApplicationException("IDatabase type " + database.Type + " does not support Product Names");
            }
        }

        /// <summary>
        /// Formula books and paint lines return their DAO's can sizes directly. Paint databases use
        /// GetCanSizesFor, which differs from GetUnsortedCanSizesFor below only for that type.
        /// </summary>
        public IList<ICanSize> GetCanSizesFor(IDatabase database)
        {
            try
            {
                switch (database.Type)
                {
                    case EDatabaseType.FormulaBook:
                        return _formulaBookDao.GetCanSizesForFormulaBook(database);
                    case EDatabaseType.PaintLine:
                        return _paintLineDao.GetCanSizesForFormulaBook(database);
                    case EDatabaseType.PaintDatabase:
                        return PaintDatabaseDaoForDatabase(database).GetCanSizesFor(database);
                    default:
                        throw new ApplicationException("IDatabase type " + database.Type + " does not support can sizes");
                }
            }
            catch (Exception e)
            {
                throw LogAndCreateApplicationException(string.Format("Error [{1}] while retrieving CanSizes for Database Part [{0}]", database.Part, e.Message), e);
            }
        }

        /// <summary>
        /// Only the paint database branch differs from GetCanSizesFor by calling the unsorted
        /// query; this variant also has no logging wrapper.
        /// </summary>
        public IList<ICanSize> GetUnsortedCanSizesFor(IDatabase database)
        {
            switch (database.Type)
            {
                case EDatabaseType.FormulaBook:
                    return _formulaBookDao.GetCanSizesForFormulaBook(database);
                case EDatabaseType.PaintLine:
                    return _paintLineDao.GetCanSizesForFormulaBook(database);
                case EDatabaseType.PaintDatabase:
                    return PaintDatabaseDaoForDatabase(database).GetUnsortedCanSizesFor(database);
                default:
                    throw new ApplicationException("IDatabase type " + database.Type + " does not support can sizes");
            }
        }

        /// <summary>
        /// For formula books, an empty result triggers a fallback to the can sizes of linked paint
        /// databases.
        /// </summary>
        public IList<ICanSize> GetCanSizesFor(IDatabase database, string productName)
        {
            switch (database.Type)
            {
                case EDatabaseType.FormulaBook:
                    return GetCanSizesForFormulaBook(database, productName);
                case EDatabaseType.PaintLine:
                    return _paintLineDao.GetCanSizesForFormulaBook(database, productName);
                case EDatabaseType.PaintDatabase:
                    return PaintDatabaseDaoForDatabase(database).GetCanSizesFor(database, productName);
                default:
                    throw new ApplicationException("IDatabase type " + database.Type + " does not support can sizes");
            }
        }

        /// <summary>
        /// The fallback runs only when the formula book itself has zero can sizes for the product,
        /// so local sizes always take precedence over linked ones.
        /// </summary>
        private IList<ICanSize> GetCanSizesForFormulaBook(IDatabase database, string productName)
        {
            IList<ICanSize> canSizesForFormulaBook = _formulaBookDao.GetCanSizesForFormulaBook(database, productName);
            if (canSizesForFormulaBook.Count == 0)
            {
                return GetCanSizesForLinkedProduct(database, productName);
            }
            return canSizesForFormulaBook;
        }

        /// <summary>
        /// Recurses into GetCanSizesFor on each linked paint database using the unchanged product
        /// name, with no linker translation. Sizes are appended in link order and are not
        /// de-duplicated.
        /// </summary>
        private IList<ICanSize> GetCanSizesForLinkedProduct(IDatabase database, string productName)
        {
            List<ICanSize> canSizes = new List<ICanSize>();
            // The type guard precedes the link check, so a non-formula-book database throws even
            // when it has no links.
            if (database.Type != EDatabaseType.FormulaBook)
            {
                throw new ApplicationException("Only Formula Book databases should use this method");
            }
            if (!database.HasLinkedDatabases)
            {
                return canSizes;
            }
            // Linked part numbers that are not installed resolve to null and are skipped.
            foreach (IDatabase linkedPaintDatabase in database.LinkedDatabasePartNumbers.Select(FindPaintDatabaseForID))
            {
                if (linkedPaintDatabase != null)
                {
                    canSizes.AddRange(GetCanSizesFor(linkedPaintDatabase, productName));
                }
            }

            return canSizes;
        }

        /// <summary>
        /// Resolves a linked part number to an installed paint database, or returns null so callers
        /// can drop parts that are not installed.
        /// </summary>
        private IDatabase FindPaintDatabaseForID(string partNumber)
        {
            if (_installedDatabasesDao.HasPaintDatabaseForPartNumber(partNumber))
            {
                return _installedDatabasesDao.GetPaintDatabaseForPartNumber(partNumber);
            }
            return null;
        }

        /// <summary>
        /// A null database yields an empty list. Formula books and paint lines ignore the
        /// selections and return all their can sizes; only paint databases filter by them.
        /// </summary>
        public IList<ICanSize> GetCanSizesFor(IDatabase database, IList<string> selections)
        {
            if (database == null)
            {
                return new List<ICanSize>();
            }
            switch (database.Type)
            {
                case EDatabaseType.FormulaBook:
                    return _formulaBookDao.GetCanSizesForFormulaBook(database);
                case EDatabaseType.PaintLine:
                    return _paintLineDao.GetCanSizesForFormulaBook(database);
                case EDatabaseType.PaintDatabase:
                    return PaintDatabaseDaoForDatabase(database).GetCanSizesFor(database, selections);
                default:
                    throw new ApplicationException("IDatabase type " + database.Type + " does not support can sizes");
            }
        }

        /// <summary>
        /// Returns the shared list itself, so changes made by a caller are visible to later callers
        /// on this instance.
        /// </summary>
        public IList<EMelbezaIlluminant> GetAvailableIlluminants()
        {
            return _availableIlluminants;
        }

        /// <summary>
        /// Branch order matters. A formula book with links must be caught by the linked check
        /// before the plain formula book check, otherwise its own bases would be returned instead
        /// of those of its linked paint databases. Unsupported types yield an empty list.
        /// </summary>
        public List<IBase> GetBasesForDatabase(IDatabase database)
        {
            if (database == null)
            {
                return new List<IBase>();
            }

            try
            {
                if (database.Type == EDatabaseType.PaintDatabase)
                {
                    return PaintDatabaseDaoForDatabase(database).GetBasesForDatabase(database);
                }
                if (database.Type == EDatabaseType.FormulaBook && database.HasLinkedDatabases)
                {
                    return GetBasesForLinkedDatabases(database.LinkedDatabasePartNumbers);
                }
                if (database.Type == EDatabaseType.FormulaBook)
                {
                    return _formulaBookDao.GetBasesForDatabase(database);
                }
                if (database.Type == EDatabaseType.PaintLine)
                {
                    return _paintLineDao.GetBasesForDatabase(database);
                }
                return new List<IBase>();
            }
            catch (Exception e)
            {
                throw LogAndCreateApplicationException(string.Format("Error [{1}] while retrieving Bases for Database Part [{0}]", database.Part, e.Message), e);
            }
        }


        /// <summary>
        /// Same as GetBasesForDatabase except that links are never followed, so a linked formula
        /// book returns its own bases.
        /// </summary>
        public List<IBase> GetBasesForDatabaseUnlinked(IDatabase database)
        {
            if (database == null)
            {
                return new List<IBase>();
            }

            try
            {
                if (database.Type == EDatabaseType.PaintDatabase)
                {
                    return PaintDatabaseDaoForDatabase(database).GetBasesForDatabase(database);
                }
                if (database.Type == EDatabaseType.FormulaBook)
                {
                    return _formulaBookDao.GetBasesForDatabase(database);
                }
                if (database.Type == EDatabaseType.PaintLine)
                {
                    return _paintLineDao.GetBasesForDatabase(database);
                }
                return new List<IBase>();
            }
            catch (Exception e)
            {
                throw LogAndCreateApplicationException(string.Format("Error [{1}] while retrieving Bases for Database Part [{0}]", database.Part, e.Message), e);
            }
        }

        /// <summary>
        /// Collects bases from each installed linked paint database by re-entering
        /// GetBasesForDatabase. Those are paint databases, so the recursion stops after one level.
        /// Bases shared by two databases appear twice.
        /// </summary>
        private List<IBase> GetBasesForLinkedDatabases(IEnumerable<string> linkedPartNumbers)
        {
            var linkedPaintDatabases = linkedPartNumbers.Select(FindPaintDatabaseForID).Where(linkedPaintDatabase => linkedPaintDatabase != null);
            var basesForDatabaseAndCanSize = new List<IBase>();
            foreach (var paintDatabase in linkedPaintDatabases)
            {
                basesForDatabaseAndCanSize.AddRange(GetBasesForDatabase(paintDatabase));
            }
            return basesForDatabaseAndCanSize;
        }

        /// <summary>
        /// Only the paint database and linked formula book paths use canSize; an unlinked formula
        /// book and a paint line return all their bases regardless of size. Errors are not wrapped
        /// here.
        /// </summary>
        public List<IBase> GetBasesForDatabaseAndCanSize(IDatabase database, ICanSize canSize)
        {
            if (database.Type == EDatabaseType.PaintDatabase)
            {
                return PaintDatabaseDaoForDatabase(database).GetBasesForDatabaseAndCanSize(database, canSize);
            }
            if (database.Type == EDatabaseType.FormulaBook && database.HasLinkedDatabases)
            {
                return GetBasesForLinkedDatabases(database.LinkedDatabasePartNumbers, canSize);
            }
            if (database.Type == EDatabaseType.FormulaBook)
            {
                return _formulaBookDao.GetBasesForDatabase(database);
            }
            if (database.Type == EDatabaseType.PaintLine)
            {
                return _paintLineDao.GetBasesForDatabase(database);
            }
            return new List<IBase>();
        }

        /// <summary>
        /// Link-free variant: a formula book with links returns its own bases, without regard to
        /// canSize.
        /// </summary>
        public List<IBase> GetBasesForDatabaseAndCanSizeUnlinked(IDatabase database, ICanSize canSize)
        {
            if (database.Type == EDatabaseType.PaintDatabase)
            {
                return PaintDatabaseDaoForDatabase(database).GetBasesForDatabaseAndCanSize(database, canSize);
            }
            if (database.Type == EDatabaseType.FormulaBook)
            {
                return _formulaBookDao.GetBasesForDatabase(database);
            }
            if (database.Type == EDatabaseType.PaintLine)
            {
                return _paintLineDao.GetBasesForDatabase(database);
            }
            return new List<IBase>();
        }

        /// <summary>
        /// Each resolved paint database re-enters GetBasesForDatabaseAndCanSize, which goes
        /// straight to its paint DAO because the type is PaintDatabase.
        /// </summary>
        private List<IBase> GetBasesForLinkedDatabases(IEnumerable<string> linkedPartNumbers, ICanSize canSize)
        {
            var linkedPaintDatabases = linkedPartNumbers.Select(FindPaintDatabaseForID).Where(linkedPaintDatabase => linkedPaintDatabase != null);
            var basesForDatabaseAndCanSize = new List<IBase>();
            foreach (var paintDatabase in linkedPaintDatabases)
            {
                basesForDatabaseAndCanSize.AddRange(GetBasesForDatabaseAndCanSize(paintDatabase, canSize));
            }
            return basesForDatabaseAndCanSize;
        }

        /// <summary>
        /// Linked formula books translate the product name per linked database, through the private
        /// overload below, before asking each one for bases.
        /// </summary>
        public List<IBase> GetBasesForDatabaseAndProductLine(IDatabase database, string productName)
        {
            if (database.Type == EDatabaseType.PaintDatabase)
            {
                return PaintDatabaseDaoForDatabase(database).GetBasesForDatabaseAndProductLine(database, productName);
            }
            if (database.Type == EDatabaseType.FormulaBook && database.HasLinkedDatabases)
            {
                return GetBasesForDatabaseAndProductLine(database, database.LinkedDatabasePartNumbers, productName);
            }
            if (database.Type == EDatabaseType.FormulaBook)
            {
                return _formulaBookDao.GetBasesForDatabase(database, productName);
            }
            if (database.Type == EDatabaseType.PaintLine)
            {
                return _paintLineDao.GetBasesForDatabase(database, productName);
            }
            return new List<IBase>();
        }

        /// <summary>
        /// For each installed linked database, asks the linker for that database's name of the
        /// product line and uses the original name when the linker returns an empty one. For
        /// example, "Interior" may become the paint database's own line name, or stay "Interior"
        /// when there is no link.
        /// </summary>
        private List<IBase> GetBasesForDatabaseAndProductLine(IDatabase sourceEFBDatabase, IEnumerable<string> linkedPartNumbers, string productName)
        {
            var linkedPaintDatabases = linkedPartNumbers.Select(FindPaintDatabaseForID);
            var basesForDatabaseAndCanSize = new List<IBase>();
            foreach (var paintDatabase in linkedPaintDatabases)
            {
                if (paintDatabase != null)
                {
                    string linkedProductLineName = _linker.GetLinkedProductLineName(sourceEFBDatabase, paintDatabase, productName);
                    if (!StringUtils.IsEmpty(linkedProductLineName))
                    {
                        basesForDatabaseAndCanSize.AddRange(GetBasesForDatabaseAndProductLine(paintDatabase, linkedProductLineName));
                    }
                    else
                    {
                        basesForDatabaseAndCanSize.AddRange(GetBasesForDatabaseAndProductLine(paintDatabase, productName));
                    }
                }
            }
            return basesForDatabaseAndCanSize;
        }

        /// <summary>
        /// Filters by both product line and can size for paint databases. Formula books without
        /// links and paint lines filter by product line only.
        /// </summary>
        public List<IBase> GetBasesForDatabase(IDatabase database, string productLine, ICanSize canSize)
        {
            if (database.Type == EDatabaseType.PaintDatabase)
            {
                return PaintDatabaseDaoForDatabase(database).GetBasesFor(database, productLine, canSize);
            }
            if (database.Type == EDatabaseType.FormulaBook && database.HasLinkedDatabases)
            {
                return GetBasesForDatabase(database, database.LinkedDatabasePartNumbers, productLine, canSize);
            }
            if (database.Type == EDatabaseType.FormulaBook)
            {
                return _formulaBookDao.GetBasesForDatabase(database, productLine);
            }
            if (database.Type == EDatabaseType.PaintLine)
            {
                return _paintLineDao.GetBasesForDatabase(database, productLine);
            }
            return new List<IBase>();
        }

        /// <summary>
        /// Selection-based base lookup exists only on the paint database DAOs; any other type
        /// throws NotSupportedException rather than returning an empty list.
        /// </summary>
        public List<IBase> GetBasesForColorMatchingDatabase(IDatabase database, IList<string> selections, ICanSize canSize)
        {
            if (database.Type == EDatabaseType.PaintDatabase)
            {
                return PaintDatabaseDaoForDatabase(database).GetBasesFor(database, selections, canSize);
            }
            throw new NotSupportedException("the function GetBasesForDatabase(IDatabase database, IList<string> selections, ICanSize canSize) is only supported by ColorMatching DBs");
        }

        /// <summary>
        /// Uses the product line name as given, with no linker translation and no following of
        /// links.
        /// </summary>
        public List<IBase> GetBasesForDatabaseAndUnlinkedProductLine(IDatabase database, string unlinkedProductLine)
        {
            if (database.Type == EDatabaseType.PaintDatabase)
            {
                return PaintDatabaseDaoForDatabase(database).GetBasesForDatabaseAndProductLine(database, unlinkedProductLine);
            }
            if (database.Type == EDatabaseType.FormulaBook)
            {
                return _formulaBookDao.GetBasesForDatabase(database, unlinkedProductLine);
            }
            if (database.Type == EDatabaseType.PaintLine)
            {
                return _paintLineDao.GetBasesForDatabase(database, unlinkedProductLine);
            }
            return new List<IBase>();
        }

        /// <summary>
        /// Like GetBasesForDatabase with a product line and can size, but never follows links;
        /// canSize is used only for paint databases.
        /// </summary>
        public List<IBase> GetBasesForDatabaseUnlinked(IDatabase database, string unlinkedProductLine, ICanSize canSize)
        {
            if (database.Type == EDatabaseType.PaintDatabase)
            {
                return PaintDatabaseDaoForDatabase(database).GetBasesFor(database, unlinkedProductLine, canSize);
            }
            if (database.Type == EDatabaseType.FormulaBook)
            {
                return _formulaBookDao.GetBasesForDatabase(database, unlinkedProductLine);
            }
            if (database.Type == EDatabaseType.PaintLine)
            {
                return _paintLineDao.GetBasesForDatabase(database, unlinkedProductLine);
            }
            return new List<IBase>();
        }

        /// <summary>
        /// Mirror of the product-line overload above that also passes canSize. Each linked database
        /// is queried under its linked product-line name, or under the original name when the
        /// linker returns none.
        /// </summary>
        private List<IBase> GetBasesForDatabase(IDatabase sourceEFBDatabase, IEnumerable<string> linkedPartNumbers, string productName, ICanSize canSize)
        {
            var linkedPaintDatabases = linkedPartNumbers.Select(FindPaintDatabaseForID);
            var basesForDatabase = new List<IBase>();
            foreach (var paintDatabase in linkedPaintDatabases)
            {
                if (paintDatabase != null)
                {
                    var linkedProductLineName = _linker.GetLinkedProductLineName(sourceEFBDatabase, paintDatabase, productName);
                    if (!StringUtils.IsEmpty(linkedProductLineName))
                    {
                        basesForDatabase.AddRange(GetBasesForDatabase(paintDatabase, linkedProductLineName, canSize));
                    }
                    else
                    {
                        basesForDatabase.AddRange(GetBasesForDatabase(paintDatabase, productName, canSize));
                    }
                }
            }
            return basesForDatabase;
        }

        /// <summary>
        /// A formula book yields its own colors plus every color from its linked fandecks that the
        /// linker does not report as linked in those fandecks. A fandeck or paint line yields one
        /// named collection, or all of its collections when colorCollection is empty.
        /// </summary>
        public IList<IColorItem> GetColorsItemsForColorCollection(IDatabase colorCollectionDatabase, string searchFilter, string colorCollection = null)
        {
            if (colorCollectionDatabase.Type == EDatabaseType.FormulaBook)
            {
                // Fandeck colors are added to this list with Add, so the list returned by the
                // formula book DAO is the one that gets extended and returned.
                IList<IColorItem> defaultColors = _formulaBookDao.GetColorsItemsForFormulaBook(colorCollectionDatabase, searchFilter);

                // A fresh installed-databases DAO and fandeck DAO come from the factory on every
                // call, rather than the injected _fandeckDao.
                List<IDatabase> fandecks = _linker.GetFandecksLinkedToFormulaBook(_daoFactory.CreateInstalledDatabasesDao().GetFandeckDatabases(), colorCollectionDatabase);
                IFandeckDao fandeckDao = _daoFactory.CreateFandeckDao();

                foreach (IDatabase fandeck in fandecks)
                {
                    // The fandeck's Name is used as the collection name for the query, and no
                    // sender is passed, so this lookup cannot be cancelled.
                    var fandeckColors = fandeckDao.GetColorItemsForFandeckBook(fandeck, searchFilter, fandeck.Name, null);
                    foreach (IColorItem fandeckColor in fandeckColors)
                    {
                        // Skips fandeck colors the linker reports as linked in the linked color
                        // collection, leaving only those not already linked.
                        if (!_linker.IsColorLinkedInLinkedColorCollection(colorCollectionDatabase, fandeckColor, fandecks))
                        {
                            defaultColors.Add(fandeckColor);
                        }
                    }
                }

                return defaultColors;
            }
            if (colorCollectionDatabase.Type == EDatabaseType.FandeckBook)
            {
                // With no collection named, colors from every collection of the fandeck are
                // concatenated in the order the DAO lists the collections.
                if (StringUtils.IsEmpty(colorCollection))
                {
                    var fandeckColors = new List<IColorItem>();
                    foreach (var fandecksCollectionName in _fandeckDao.GetColorCollectionsForFandeck(colorCollectionDatabase))
                    {
                        fandeckColors.AddRange(_fandeckDao.GetColorItemsForFandeckBook(colorCollectionDatabase, searchFilter, fandecksCollectionName, null));
                    }
                    return fandeckColors;
                }
                else
                {
                    return _fandeckDao.GetColorItemsForFandeckBook(colorCollectionDatabase, searchFilter, colorCollection, null);
                }
            }
            if (colorCollectionDatabase.Type == EDatabaseType.PaintLine)
            {
                // Mirrors the fandeck branch. Every color collection of the paint line is
                // concatenated when no collection is named.
                if (StringUtils.IsEmpty(colorCollection))
                {
                    var allColorCollectionColors = new List<IColorItem>();
                    foreach (var colorCollectionName in _paintLineDao.GetColorCollectionsForPaintLine(colorCollectionDatabase))
                    {
                        allColorCollectionColors.AddRange(_paintLineDao.GetColorItemsForColorCollection(colorCollectionDatabase, colorCollectionName));
                    }
                    return allColorCollectionColors;
                }
                else
                {
                    return _paintLineDao.GetColorItemsForColorCollection(colorCollectionDatabase, colorCollection);
                }
            }

            throw new ApplicationException("IDatabase type " + colorCollectionDatabase.Type + " cannot be used for searching color items");
        }

        /// <summary>
        /// Hands the lookup entirely to the paint line DAO, passing the collection database's Part,
        /// the injected fandeck DAO and the caller's sender.
        /// </summary>
        public IList<FormulaDesignator> LookupFormulaDesignatorsForPaintLine(IDatabase colorCollectionDatabase, string colorCollectionName,
            IDatabase paintDatabase, string colorCollectionSearchFilter, string productLineSearchFilter, ICanSize canSizeSearchFilter, IBase baseSearchFilter, object sender, IList<string> disabledProducts)
        {
            return _paintLineDao.GetFormulaDesignatorsForPaintLine(colorCollectionDatabase.Part, colorCollectionName, colorCollectionSearchFilter, productLineSearchFilter, _fandeckDao, sender, disabledProducts);
        }

        /// <summary>
        /// Passes the paint line DAO where an IFandeckDao is expected, so the paint line's colors
        /// go through the same product, can size and base filtering as a fandeck.
        /// </summary>
        public IList<FormulaDesignator> LookupFormulaDesignatorsForPaintLineAsFandeck(IDatabase colorCollectionDatabase,
            string colorCollectionName,
            IDatabase paintDatabase,
            string colorCollectionSearchFilter, string productLineSearchFilter,
            ICanSize canSizeSearchFilter,
            IBase baseSearchFilter, object sender, IList<string> disabledProducts)
        {
            return GetFormulaDesignatorsForFandeck(colorCollectionDatabase, colorCollectionSearchFilter, productLineSearchFilter, canSizeSearchFilter, paintDatabase, baseSearchFilter, _paintLineDao, colorCollectionName, sender, disabledProducts);
        }

        public bool PaintLineSupportsFormulation(IDatabase paintLine)
        {
            return _paintLineDao.SupportsFormulation(paintLine);
        }

        /// <summary>
        /// For every fandeck the linker ties to this formula book, and for each color collection of
        /// that fandeck, runs the fandeck search and concatenates the designators.
        /// </summary>
        public IEnumerable<FormulaDesignator> LookupFormulaDesignatorsForFormulaBookAsFandeck(IDatabase database, IDatabase paintDatabase,
            string searchFilter, string productLineSearchFilter, ICanSize canSizeSearchFilter, IBase baseSearchFilter, object sender, IList<IDatabase> allFandecks, IList<string> disabledProducts)
        {

            List<IDatabase> fandecks = _linker.GetFandecksLinkedToFormulaBook(allFandecks, database);
            var formulaDesignators = new List<FormulaDesignator>();

            foreach (var fandeckBook in fandecks)
            {
                foreach (var fandecksCollectionName in GetColorCollectionsForFandeck(fandeckBook))
                {
                    formulaDesignators.AddRange(GetFormulaDesignatorsForFandeck(fandeckBook, searchFilter, productLineSearchFilter, canSizeSearchFilter, paintDatabase, baseSearchFilter, _fandeckDao, fandecksCollectionName, sender, disabledProducts));
                }
            }
            return formulaDesignators;
        }

        /// <summary>
        /// Formula books delegate the whole search to their DAO. Fandecks use the local product,
        /// can size and base filtering, and other types throw.
        /// </summary>
        public IList<FormulaDesignator> LookupFormulaDesignatorsFor(IDatabase colorCollectionDatabase, IDatabase paintDatabase,
            string colorCollectionSearchFilter, string productLineSearchFilter, ICanSize canSizeSearchFilter,
            IBase baseSearchFilter, string collectionName, object sender, IList<string> disabledProducts)
        {
            switch (colorCollectionDatabase.Type)
            {
                case EDatabaseType.FormulaBook:
                    return _formulaBookDao.GetFormulaDesignatorsForFormulaBook(colorCollectionDatabase.Part, colorCollectionSearchFilter, productLineSearchFilter, _fandeckDao, sender, disabledProducts);
                case EDatabaseType.FandeckBook:
                    return GetFormulaDesignatorsForFandeck(colorCollectionDatabase, colorCollectionSearchFilter, productLineSearchFilter, canSizeSearchFilter, paintDatabase, baseSearchFilter, _fandeckDao, collectionName, sender, disabledProducts);
                default:
                    throw new ApplicationException("IDatabase type " + colorCollectionDatabase.Type + " cannot be used as a ColorCollection for Expert searches");
            }
        }


        /// <summary>
        /// Builds one designator per matching product line and can size of a paint database, all
        /// carrying the caller's custom color. The filter must not be null because it is
        /// lowercased; an empty filter matches every product line.
        /// </summary>
        public IList<FormulaDesignator> GetCustomColorFormulaDesignatorsFor(string colorName, string colorNumber, Color colorColor, IDatabase paintDatabase,
            string productLineSearchFilter, ICanSize canSizeSearchFilter, IBase baseSearchFilter, IDatabase linkedFormulaBookDatabase, BackgroundWorker worker, IList<string> disabledProducts)
        {
            if (paintDatabase.Type != EDatabaseType.PaintDatabase)
            {
                throw new ApplicationException(Strings.OnlyPaintDatabasesMeasuredColorSearches);
            }
            var formulaDesignators = new List<FormulaDesignator>();
            productLineSearchFilter = productLineSearchFilter.ToLower();
            foreach (var product in PaintDatabaseDaoForDatabase(paintDatabase).GetProductLinesFor(paintDatabase).GetAllEnabledProductNames(disabledProducts))
            {
                // Cancellation is checked once per product line, so an in-progress can size loop
                // finishes first, and the designators built so far are returned.
                if (worker.CancellationPending)
                {
                    return formulaDesignators;
                }
                if (!DoesProductLineMatch(product, productLineSearchFilter)) continue;

                foreach (ICanSize canSize in PaintDatabaseDaoForDatabase(paintDatabase).GetCanSizesFor(paintDatabase, product))
                {
                    if (!DoesCanSizeMatch(canSize, canSizeSearchFilter)) continue;
                    // Product lines and can sizes with no base equal to baseSearchFilter are
                    // skipped; a null filter accepts all of them.
                    if (!IsValidForBase(baseSearchFilter, paintDatabase, product, canSize))
                    {
                        continue;
                    }
                    // Shows the formula book's name for the product line when the linker maps one,
                    // so results read in the formula book's terms.
                    var displayedProductLine = GetDisplayedProductLine(linkedFormulaBookDatabase, paintDatabase, product);
                    formulaDesignators.Add(CreateCustomColorPaintDatabaseFormulaDesignators(colorName, colorNumber, colorColor, product, canSize, paintDatabase, displayedProductLine));
                }
            }

            return formulaDesignators;
        }

        /// <summary>
        /// Returns the linked formula book product line name for a paint database line, or the
        /// paint database line itself when the linker returns an empty name.
        /// </summary>
        private string GetDisplayedProductLine(IDatabase formulaBookDatabase, IDatabase paintDatabase, string paintDatabaseProductLine)
        {
            var matchingFormulaBookProductLine = _linker.GetFormulaBookProductLineNameForPaintDatabaseProductLine(formulaBookDatabase, paintDatabase, paintDatabaseProductLine);
            if (!StringUtils.IsEmpty(matchingFormulaBookProductLine))
            {
                return matchingFormulaBookProductLine;
            }
            return paintDatabaseProductLine;
        }

        /// <summary>
        /// Same search as the overload above, without a formula book, so the displayed product line
        /// is always the paint database's own line. Paint lines also pass the type check here.
        /// </summary>
        public IList<FormulaDesignator> GetCustomColorFormulaDesignatorsFor(string colorName, string colorNumber, Color colorColor, IDatabase paintDatabase,
    string productLineSearchFilter, ICanSize canSizeSearchFilter, IBase baseSearchFilter, BackgroundWorker worker, IList<string> disabledProducts)
        {
            EDatabaseType paintDatabaseType = paintDatabase.Type;
            if (paintDatabaseType != EDatabaseType.PaintDatabase && paintDatabaseType != EDatabaseType.PaintLine)
            {
                throw new ApplicationException(Strings.OnlyPaintDatabasesMeasuredColorSearches);
            }
            var formulaDesignators = new List<FormulaDesignator>();
            productLineSearchFilter = productLineSearchFilter.ToLower();
            foreach (var product in PaintDatabaseDaoForDatabase(paintDatabase).GetProductLinesFor(paintDatabase).GetAllEnabledProductNames(disabledProducts))
            {
                if (worker.CancellationPending)
                {
                    return formulaDesignators;
                }
                var displayedProductLine = product;
                if (DoesProductLineMatch(product, productLineSearchFilter))
                {
                    foreach (var canSize in PaintDatabaseDaoForDatabase(paintDatabase).GetCanSizesFor(paintDatabase, product))
                    {
                        if (DoesCanSizeMatch(canSize, canSizeSearchFilter))
                        {
                            if (IsValidForBase(baseSearchFilter, paintDatabase, product, canSize))
                            {
                                formulaDesignators.Add(CreateCustomColorPaintDatabaseFormulaDesignators(colorName, colorNumber, colorColor, product, canSize, paintDatabase, displayedProductLine));
                            }
                        }
                    }
                }
            }

            return formulaDesignators;
        }


        /// <summary>
        /// The paint database serves as both the color collection and the paint database of the
        /// designator. Its type is fixed to PaintDatabase and its name is used as the collection
        /// name.
        /// </summary>
        private FormulaDesignator CreateCustomColorPaintDatabaseFormulaDesignators(string colorName, string colorNumber, Color colorColor, string productLine, ICanSize canSize, IDatabase paintDatabase, string displayedProductLine)
        {
            // The available bases are looked up for every designator, using the paint database's
            // product line and can size.
            return new FormulaDesignator(colorName, colorNumber, colorColor, paintDatabase, productLine, canSize, EDatabaseType.PaintDatabase, paintDatabase, displayedProductLine,
                GetAvailableBases(paintDatabase, productLine, canSize), paintDatabase.Name);
        }

        /// <summary>
        /// Paint databases and paint lines both go through PaintDatabaseDaoForDatabase; any other
        /// type throws without logging.
        /// </summary>
        public string GetColorantFileFor(IDatabase database, string productName)
        {
            if (database.Type == EDatabaseType.PaintDatabase || database.Type == EDatabaseType.PaintLine)
            {
                return PaintDatabaseDaoForDatabase(database).GetColorantFileFor(database, productName);
            }
            throw new ApplicationException("Cannot retrieve Color File for database type " + database.Type);
        }

        /// <summary>
        /// Requires a paint database that matches the 703 part number. Any other paint database or
        /// type throws, and the message names only the type.
        /// </summary>
        public IList<IBase> GetBasesForColorantFile(IDatabase database, string colorantFile)
        {
            if (database.Type == EDatabaseType.PaintDatabase &&
                database.IsDatabaseTypeOfPart(ColorMatch703PartNumber))
            {
                return PaintDatabaseDaoForDatabase(database).GetBasesForColorantFile(database, colorantFile);
            }
            throw new ApplicationException("Cannot retrieve Bases from Colorant file for database type " + database.Type);
        }

        /// <summary>
        /// Same 703-only rule as GetBasesForColorantFile, with the bases further limited to the
        /// given can size.
        /// </summary>
        public IList<IBase> GetBasesForColorantFileAndCanSize(IDatabase database, string colorantFile, ICanSize canSize)
        {
            if (database.Type == EDatabaseType.PaintDatabase &&
                database.IsDatabaseTypeOfPart(ColorMatch703PartNumber))
            {
                return PaintDatabaseDaoForDatabase(database).GetBasesForColorantFileAndCanSize(database, colorantFile, canSize);
            }
            throw new ApplicationException("Cannot retrieve Bases from Colorant file for database type " + database.Type);
        }

        /// <summary>
        /// Selection-based variant. Unlike the product-name overload, it logs the error before
        /// throwing for unsupported types.
        /// </summary>
        public string GetColorantFileFor(IDatabase database, List<string> selections)
        {
            if (database.Type == EDatabaseType.PaintDatabase || database.Type == EDatabaseType.PaintLine)
            {
                return PaintDatabaseDaoForDatabase(database).GetColorantFileFor(database, selections);
            }
            var error = "Cannot retrieve Color File for database type " + database.Type;
            Log.Error(error);
            throw new ApplicationException(error);
        }

        /// <summary>
        /// Routed by type like the other lookups; the unsupported-type exception is caught and
        /// wrapped by the handler below.
        /// </summary>
        public List<IColorant> GetColorantsForDatabase(IDatabase database)
        {
            try
            {
                switch (database.Type)
                {
                    case EDatabaseType.FormulaBook:
                        return _formulaBookDao.GetColorantsForDatabase(database);
                    case EDatabaseType.PaintDatabase:
                        return PaintDatabaseDaoForDatabase(database).GetColorantsForDatabase(database);
                    case EDatabaseType.PaintLine:
                        return _paintLineDao.GetColorantsForDatabase(database);
                    default:
                        throw new ApplicationException("IDatabase type " + database.Type + " does not support Colorants");
                }
            }
            catch (Exception e)
            {
                throw LogAndCreateApplicationException(string.Format("There was an Error [{1}] retrieving list of Products for Database Part[{0}]", database.Part, e.Message), e);
            }
        }

        /// <summary>
        /// Returns rather than throws, so callers write "throw LogAndCreate...". The original
        /// exception is kept as the inner exception and also logged.
        /// </summary>
        private Exception LogAndCreateApplicationException(string errorMsg, Exception originalException)
        {
            Log.Error(errorMsg, originalException);
            return new ApplicationException(errorMsg, originalException);
        }

        /// <summary>
        /// Wraps the property read so a failure inside the database's ColorantSetName surfaces as a
        /// logged ApplicationException that names the part.
        /// </summary>
        public string GetColorantSetNameForDatabase(IDatabase database)
        {
            try
            {
                return database.ColorantSetName;
            }
            catch (Exception e)
            {
                throw LogAndCreateApplicationException(string.Format("Error [{1}] while Colorant information for Database Part [{0}]",
                                                                     database.Part, e.Message), e);
            }
        }

        /// <summary>
        /// Checks against all product names, disabled ones included, because GetAllProductNames
        /// takes no disabled list. Errors are not wrapped here.
        /// </summary>
        public bool HasProductLine(IDatabase database, string productName)
        {
            switch (database.Type)
            {
                case EDatabaseType.FormulaBook:
                    return _formulaBookDao.GetProductLinesForFormulaBook(database).GetAllProductNames().Contains(productName);
                case EDatabaseType.PaintLine:
                    return _paintLineDao.GetProductLinesForFormulaBook(database).GetAllProductNames().Contains(productName);
                case EDatabaseType.PaintDatabase:
                    return PaintDatabaseDaoForDatabase(database).GetProductLinesFor(database).GetAllProductNames().Contains(productName);
                default:
                    throw new ApplicationException("IDatabase type " + database.Type + " does not support product lines");
            }
        }

        /// <summary>
        /// Each database type supplies its own delimiters; failures, including unsupported types,
        /// are logged and wrapped.
        /// </summary>
        public IDelimiters GetDelimiters(IDatabase database)
        {
            try
            {
                switch (database.Type)
                {
                    case EDatabaseType.FormulaBook:
                        return _formulaBookDao.GetDelimiters(database);
                    case EDatabaseType.PaintDatabase:
                        return PaintDatabaseDaoForDatabase(database).GetDelimiters(database);
                    case EDatabaseType.PaintLine:
                        return _paintLineDao.GetDelimiters(database);
                    default:
                        throw new ApplicationException("IDatabase type " + database.Type + " does not support delimiters");
                }
            }
            catch (Exception e)
            {
                throw LogAndCreateApplicationException(string.Format("Error [{1}] while getting Delimiters for Database Part [{0}]", database.Part, e.Message), e);
            }
        }

        /// <summary>
        /// Paint lines only: the database is passed straight to the paint line DAO whatever its
        /// Type.
        /// </summary>
        public IList<string> GetColorCollectionListForPaintLine(IDatabase database)
        {
            try
            {
                return _paintLineDao.GetColorCollectionsForPaintLine(database);
            }
            catch (Exception e)
            {
                throw LogAndCreateApplicationException(string.Format("Error [{1}] while retrieving Color Collection list for Database Part [{0}]",
                                                                     database.Part, e.Message), e);
            }
        }

        public IList<string> GetColorCollectionsForFandeck(IDatabase database)
        {
            try
            {
                // ToList runs inside the try, so failures that happen while the collection names
                // are enumerated are also logged and wrapped.
                return _fandeckDao.GetColorCollectionsForFandeck(database).ToList();
            }
            catch (Exception e)
            {
                throw LogAndCreateApplicationException(string.Format("Error [{1}] while retrieving Color Collection list for Database Part [{0}]",
                                                                     database.Part, e.Message), e);
            }
        }

        /// <summary>
        /// The fandeck items matching the color filter are read once and reused for every surviving
        /// product line and can size. With 3 items and 2 matching lines of 2 sizes each, 3 × 4 = 12
        /// designators are returned.
        /// </summary>
        private IList<FormulaDesignator> GetFormulaDesignatorsForFandeck(IDatabase colorCollectionDatabase, string colorCollectionSearchFilter, string productLineSearchFilter, ICanSize canSizeSearchFilter, IDatabase paintDatabase, IBase baseSearchFilter, IFandeckDao fandeckDao, string collectionName, object sender, IList<string> disabledProducts)
        {
            var formulaDesignators = new List<FormulaDesignator>();
            var matchingFandeckItems = fandeckDao.GetColorItemsForFandeckBook(colorCollectionDatabase, colorCollectionSearchFilter, collectionName, sender);
            // A sender that is not a BackgroundWorker is replaced by a new worker that is never
            // cancelled, so the search runs to completion.
            var worker = sender as BackgroundWorker ?? new BackgroundWorker();
            if (worker.CancellationPending)
            {
                return formulaDesignators;
            }
            // Lowercased here so DoesProductLineMatch can compare against a lowercased product
            // line; the filter must not be null.
            productLineSearchFilter = productLineSearchFilter.ToLower();
            foreach (var product in PaintDatabaseDaoForDatabase(paintDatabase).GetProductLinesFor(paintDatabase).GetAllEnabledProductNames(disabledProducts))
            {
                if (worker.CancellationPending)
                {
                    return formulaDesignators;
                }
                if (!DoesProductLineMatch(product, productLineSearchFilter)) continue;
                foreach (var canSize in PaintDatabaseDaoForDatabase(paintDatabase).GetCanSizesFor(paintDatabase, product))
                {
                    if (!DoesCanSizeMatch(canSize, canSizeSearchFilter)) continue;
                    if (!IsValidForBase(baseSearchFilter, paintDatabase, product, canSize)) continue;
                    // The product line is passed as the displayed line too, so fandeck results
                    // never show a formula book name.
                    formulaDesignators.AddRange(CreatePaintDatabaseFormulaDesignators(matchingFandeckItems, colorCollectionDatabase, product, canSize, paintDatabase, product, collectionName));
                }
            }

            return formulaDesignators;
        }

        /// <summary>
        /// A null filter accepts everything. Otherwise at least one base of the product line and
        /// can size must be Equal to the filter.
        /// </summary>
        private bool IsValidForBase(IBase baseSearchFilter, IDatabase database, string productLine, ICanSize canSize)
        {
            if (baseSearchFilter == null)
            {
                return true;
            }
            return PaintDatabaseDaoForDatabase(database).GetBasesFor(database, productLine, canSize).Any(baseItem => baseItem.Equals(baseSearchFilter));
        }

        /// <summary>
        /// Bases are fetched once and shared by every designator in the batch. ToList builds the
        /// designators immediately instead of on later enumeration.
        /// </summary>
        private IEnumerable<FormulaDesignator> CreatePaintDatabaseFormulaDesignators(IEnumerable<IColorItem> matchingFandeckItems, IDatabase colorCollection, string productLine, ICanSize canSize, IDatabase paintDatabase, string displayedProductLine, string collectionName)
        {
            var availableBases = GetAvailableBases(paintDatabase, productLine, canSize);
            return matchingFandeckItems.Select(fandeckItem => new FormulaDesignator(fandeckItem.Name, fandeckItem.Number, fandeckItem.Color, colorCollection, productLine, canSize, colorCollection.Type, paintDatabase, displayedProductLine, availableBases, collectionName)).ToList();
        }

        /// <summary>
        /// Goes through the public GetBasesForDatabase, so a paint database filters by both product
        /// line and can size.
        /// </summary>
        private IList<IBase> GetAvailableBases(IDatabase paintDatabase, string productLine, ICanSize canSize)
        {
            return GetBasesForDatabase(paintDatabase, productLine, canSize);
        }

        /// <summary>
        /// An empty or null filter matches every line. Otherwise the comparison ignores case on the
        /// product line side only: callers lowercase the filter, so "Interior" becomes "interior"
        /// and then matches "INTERIOR".
        /// </summary>
        private static bool DoesProductLineMatch(string productLine, string productLineSearchFilter)
        {
            return (string.IsNullOrEmpty(productLineSearchFilter) || productLine.ToLower().Equals(productLineSearchFilter));
        }

        /// <summary>
        /// Only Volume is compared, so two can sizes that differ in other properties but share a
        /// volume still match; a null filter matches all.
        /// </summary>
        private static bool DoesCanSizeMatch(ICanSize canSize, ICanSize canSizeSearchFilter)
        {
            if (canSizeSearchFilter != null)
            {
                return canSize.Volume.Equals(canSizeSearchFilter.Volume);
            }
            return true;
        }

    }
}
