/*
 * Backs a manual formula entry screen with four cascading selections: paint line, product, can
 * size and base. Each selection is either a specific item or an all-items sentinel string, and for
 * base an empty string. The selection lists are built lazily from GalsaRio data into display lists
 * and name-to-object maps, and are cleared whenever an upstream selection changes, so setting a
 * selection refreshes every list below it in order. A product or base name missing from its built
 * list is kept as a custom value. FormulaColorItem puts the current selections, edited colorant
 * quantities, cost and base barcode into a new item on every read, and the barcode and auto
 * formula code paths draw on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;
using GalsaRio.MelbeZa;
using Dalmelor.Tinter;
using EvreRo.Printer;
using Strings = Dalmelor.Properties.Strings;

namespace Dalmelor.Expert.ManualEntry
{
    /// <summary>
    /// Implements IAvailableCanSizes itself and hands itself out through the explicit
    /// IManualEntryExpertModel.AvailableCanSizes property. It also passes itself to the customer
    /// files DAO when it auto-generates a formula code.
    /// </summary>
    public class ManualEntryExpertModel : IManualEntryExpertModel, IAvailableCanSizes, IDispenseModelHelper
    {
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly IGalsaRio _galsaRio;
        private readonly IExpertEditColorantsModel _editColorantsModel;
        private readonly IFormulaCostCalc _formulaCostCalc;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly ICustomerFilesDao _customerFilesDao;
        private readonly TinterUtility _tinterUtility;

        /// <summary>
        /// Each display list and the map beside it are filled together by a Build method and
        /// emptied together by a Clear method. An empty display list means the list is not built
        /// yet. The maps are keyed by display name.
        /// </summary>
        private readonly List<string> _paintLineDisplayList;
        private readonly Dictionary<string, IDatabase> _displayNameToPaintLineDatabases;
        private readonly List<string> _productList;
        private readonly List<string> _canSizeDisplayList;
        private readonly Dictionary<string, ICanSize> _displayNameToCanSizes;
        private readonly List<string> _baseDisplayList;
        private readonly Dictionary<string, IBase> _displayNameToBases;
        /// <summary>
        /// These backing fields hold a display name from the matching list, the all-items sentinel
        /// from Strings, or a custom name for products. Writing the fields directly skips the
        /// refresh cascade in the property setters.
        /// </summary>
        private string _selectedPaintLineItem;
        private string _selectedProductItem;
        private string _selectedCanSizeItem;
        private string _storedFormulaCode;

        /// <summary>
        /// The field is public, static and reassignable, so every instance shares whichever reader
        /// factory is installed here. The default asks GalsaRio for the reader of the given
        /// database.
        /// </summary>
        public static GetBasebarcodeReaderHandler GetBaseBarcodeReader = (galsaRio, database) => galsaRio.GetBaseBarcodeReader(database);


        public ManualEntryExpertModel(IPaintLineFactory paintLineFactory, IGalsaRio galsaRio, IExpertEditColorantsModel editColorantsModel, IFormulaCostCalc formulaCostCalc, ISettingsWrapper settingsWrapper, ICustomerFilesDao customerFilesDao, TinterUtility tinterUtility)
        {
            _paintLineFactory = paintLineFactory;
            _galsaRio = galsaRio;
            _editColorantsModel = editColorantsModel;
            _formulaCostCalc = formulaCostCalc;
            _settingsWrapper = settingsWrapper;
            _customerFilesDao = customerFilesDao;
            _tinterUtility = tinterUtility;

            _paintLineDisplayList = new List<string>();
            _displayNameToPaintLineDatabases = new Dictionary<string, IDatabase>();
            _productList = new List<string>();
            _canSizeDisplayList = new List<string>();
            _displayNameToCanSizes = new Dictionary<string, ICanSize>();
            _baseDisplayList = new List<string>();
            _displayNameToBases = new Dictionary<string, IBase>();

            // Sets the sentinels through the backing fields, so construction builds no list.
            ResetAllSelections();
        }

        public string SelectedPaintLineItem
        {
            get { return _selectedPaintLineItem; }
            // A paint line change invalidates every dependent list, so the refresh order matters:
            // products are revalidated first, then can sizes are built with the possibly reset
            // product, then bases are built with both. Example: switching to a line that lacks the
            // listed product resets the product to AllProducts before the can sizes are rebuilt.
            set
            {
                _selectedPaintLineItem = value;
                RefreshProducts();
                RefreshCanSizes();
                RefreshBases();
            }
        }

        public string SelectedProductItem
        {
            get { return _selectedProductItem; }
            // Leaves the paint line alone and revalidates can sizes, then bases, in that order.
            set
            {
                _selectedProductItem = value;
                RefreshCanSizes();
                RefreshBases();
            }
        }

        public string SelectedCanSizeItem
        {
            get { return _selectedCanSizeItem; }
            // Only the base list depends on the can size.
            set
            {
                _selectedCanSizeItem = value;
                RefreshBases();
            }
        }

        public IList<ICanSize> AvailableCanSizes
        {
            // Returns a new list of the can size objects now in the map. It is empty until
            // BuildCanSizeList has run and after any clear.
            get { return _displayNameToCanSizes.Values.ToList(); }
        }

        /// <summary>
        /// Holds a base display name, a custom base name, or an empty string for no base. Setting
        /// it has no refresh side effects.
        /// </summary>
        public string SelectedBaseItem { get; set; }

        public event GenericEventHandler SelectedColorChanged;
        
        public IFormulaColorItem FormulaColorItem
        {
            get
            {
                // Menu selections are the option values GalsaRio gives for the chosen paint line
                // and product. They stay empty for all paint lines and for an all or custom
                // product.
                IList<string> menuSelections = GetMenuSelections();

                // Option 1 falls back to the selected product name when there are no menu
                // selections and a product is chosen, which covers custom products; otherwise it
                // is the first selection or empty. Example: selections Interior and Satin give
                // Option1Value Interior, Option2Value Satin, and empty Option3 and Option4 values
                // and titles.
                string productName;
                if (menuSelections.Count == 0 && !IsAllProducts())
                {
                    productName = GetSelectedProduct();
                }
                else
                {
                    productName = menuSelections.Count > 0 ? menuSelections[0] : "";
                }
                string option2Value = menuSelections.Count > 1 ? menuSelections[1] : "";
                string option3Value = menuSelections.Count > 2 ? menuSelections[2] : "";
                string option4Value = menuSelections.Count > 3 ? menuSelections[3] : "";

                // A custom base uses its raw text for both names. A listed base supplies
                // DisplayName for display and Name as the identifier that is passed to the barcode
                // reader.
                string baseName = IsCustomBase(SelectedBaseItem) ? SelectedBaseItem : GetSelectedBase().DisplayName;
                string baseIdentifierName = IsCustomBase(SelectedBaseItem) ? SelectedBaseItem : GetSelectedBase().Name;
                // When all can sizes are chosen, the item carries an empty can size name and a
                // volume of 0.
                float canSizeVolume = 0;
                string canSizeName = "";

                if (!IsAllCanSizes())
                {
                    ICanSize canSize = GetSelectedCanSize();
                    canSizeName = canSize.Name;
                    canSizeVolume = canSize.Volume;
                }

                // A barcode needs a specific paint line, a listed product and a specific can size;
                // otherwise it is empty.
                string baseBarcode = HasBaseBarcode() ? CreateBaseBarcode(baseIdentifierName, GetSelectedPaintLine(), menuSelections) : "";

                // Each read builds a fresh item and recomputes the cost, barcode and menu
                // selections, so an item a caller already holds does not follow later selection
                // changes.
                return new FormulaColorItem
                    {
                        GeneratedFormulaType = EGeneratedFormulaType.ManualEntry,
                        ColorCollectionItem = CreateColorCollectionItem(baseName, canSizeName, canSizeVolume, menuSelections),
                        FormulaFormulationInfo = null,
                        Delimiters = _editColorantsModel.Delimiters,
                        PigmentQuantityList = _editColorantsModel.PigmentQuantityList,
                        DeltaE = 0,
                        PopupMessage = null,
                        CanSize = canSizeName,
                        BaseDisplayName = baseName,
                        BaseIdentifierName = baseIdentifierName,
                        CustomerFileCustomerID = Guid.Empty,
                        CustomerFileFormulaID = Guid.Empty,
                        UnavailableCanSizes = new List<ICanSize>(),
                        FormulaCode = _storedFormulaCode,
                        FormulaCost = CalculateFormulaCost(_editColorantsModel.PigmentQuantityList.ToList()),
                        BaseBarcode = baseBarcode,
                        PaintProduct = GetSelectedPaintLineName(),
                        Option1Title = string.IsNullOrEmpty(productName) ? "" : Strings.Option1,
                        Option2Title = string.IsNullOrEmpty(option2Value) ? "" : Strings.Option2,
                        Option3Title = string.IsNullOrEmpty(option3Value) ? "" : Strings.Option3,
                        Option4Title = string.IsNullOrEmpty(option4Value) ? "" : Strings.Option4,
                        Option1Value = productName,
                        Option2Value = option2Value,
                        Option3Value = option3Value,
                        Option4Value = option4Value,
                        IsCustomBase = IsCustomBase(SelectedBaseItem),
                        CanVolume = canSizeVolume,
                    };
            }
        }

        IAvailableCanSizes IManualEntryExpertModel.AvailableCanSizes
        {
            get { return this; }
        }

        public bool FormulaHasBarcode
        {
            // Goes through BaseBarcode, which rebuilds the formula item and queries the barcode
            // reader on every call.
            get { return !string.IsNullOrEmpty(BaseBarcode); }
        }

        private bool HasBaseBarcode()
        {
            // A custom product counts as no product here, so a custom product never gets a
            // barcode.
            return !IsAllPaintLines() && !IsAllProductsOrCustomProduct() && !IsAllCanSizes();
        }

        private string CreateBaseBarcode(string baseIdentifier, IDatabase paintline, IList<string> menuSelections)
        {
            // The can size index is the position of the selected size in the paint line's full can
            // size list.
            return GetBaseBarcodeReader(_galsaRio, paintline).GetBarcodeFor(menuSelections, baseIdentifier, GetSelectedCanSizeIndex(paintline, SelectedCanSizeItem), false);
        }

        public string BaseBarcode
        {
            get
            {
                if (FormulaColorItem.CustomerFileFormulaID != Guid.Empty)
                {
                    return GetBaseBarcodeForCustomerFileFormula();
                }

                if (!HasBaseBarcode())
                {
                    return "";
                }

                FormulaColorItem.BaseBarcode = CreateBaseBarcode(FormulaColorItem.BaseIdentifierName, GetSelectedPaintLine(), GetMenuSelections());

                return FormulaColorItem.BaseBarcode;
            }
        }

        public bool IsTintingEnabled()
        {
            return AreTintersAvailable();
        }

        public void VerifyAutoFormulaCode()
        {
            AutoGeneratedFormulaCode();
        }

        /// <summary>
        /// Returns null when no paint line factory was supplied; otherwise it uses the factory's
        /// lookup by ID.
        /// </summary>
        private IDatabase GetDisplayedPaintLine(string id)
        {
            return _paintLineFactory != null ? _paintLineFactory.FindDatabaseForID(id) : null;
        }
        /// <summary>
        /// Option categories come only from a non-custom database that has a paint database DAO.
        /// Every other case returns null, not an empty list.
        /// </summary>
        public List<Category> GetCategories(string id)
        {
            IDatabase database = GetDisplayedPaintLine(id);

            var paintDatabaseDao = _galsaRio.PaintDatabaseDaoForDatabase(database);

            if (database != null && database.Type != EDatabaseType.Custom && paintDatabaseDao != null)
            {
                return paintDatabaseDao.GetOptionCategoriesForDatabase(database);
            }

            return null;
        }

        /// <summary>
        /// Clears every cached list and map so each one is rebuilt on its next request. It then
        /// writes the sentinels directly, bypassing the setter cascade. The paint line map stays
        /// empty until GetAvailablePaintLines runs, and GetSelectedPaintLine depends on that map.
        /// </summary>
        public void ResetAllSelections()
        {
            ClearPaintLineList();
            ClearProductList();
            ClearCanSizeList();
            ClearBaseList();

            _selectedPaintLineItem = Strings.AllPaintLines;
            _selectedProductItem = Strings.AllProducts;
            _selectedCanSizeItem = Strings.AllCanSizes;
            SelectedBaseItem = "";
            _storedFormulaCode = "";
        }
        
        /// <summary>
        /// Lazy build: an empty list means not built. Each Build adds its sentinel where it has
        /// one, so the paint line, product and can size lists are built once until they are
        /// cleared.
        /// </summary>
        public IEnumerable<string> GetAvailablePaintLines()
        {
            if (_paintLineDisplayList.Count == 0)
            {
                BuildPaintLineList();
            }
            return _paintLineDisplayList;
        }

        public IEnumerable<string> GetAvailableProducts()
        {
            if (_productList.Count == 0)
            {
                BuildProductList();
            }
            return _productList;
        }

        public IEnumerable<string> GetAvailableCanSizes()
        {
            if (_canSizeDisplayList.Count == 0)
            {
                BuildCanSizeList();
            }
            return _canSizeDisplayList;
        }

        /// <summary>
        /// The base list has no sentinel, so an empty result is rebuilt on every call.
        /// </summary>
        public IEnumerable<string> GetAvailableBases()
        {
            if (_baseDisplayList.Count == 0)
            {
                BuildBaseList();
            }
            return _baseDisplayList;
        }

        /// <summary>
        /// Display names become map keys, so GetUniqueDisplayName must give distinct names, because
        /// Dictionary.Add throws ArgumentException on a duplicate. The AllPaintLines sentinel goes
        /// first and has no map entry.
        /// </summary>
        private void BuildPaintLineList()
        {
            ClearPaintLineList();

            List<IDatabase> databaseList = _paintLineFactory.GetSortedPaintLines();

            _paintLineDisplayList.Add(Strings.AllPaintLines);

            foreach (IDatabase database in databaseList)
            {
                string databaseDisplayName = ColorCollectionFactory.GetUniqueDisplayName(database, databaseList);
                _paintLineDisplayList.Add(databaseDisplayName);
                _displayNameToPaintLineDatabases.Add(databaseDisplayName, database);
            }
        }

        /// <summary>
        /// For all paint lines, the products of every database in the paint line map are merged, so
        /// that map must be built first. Sorting happens before AllProducts is inserted at index 0,
        /// which keeps the sentinel first.
        /// </summary>
        private void BuildProductList()
        {
            ClearProductList();
            
            if (IsAllPaintLines())
            {
                foreach (IDatabase database in _displayNameToPaintLineDatabases.Values)
                {
                  _productList.AddUniqueRange(_galsaRio.GetListofProductsFor(database));
                }
            }
            else
            {
                _productList.AddUniqueRange(_galsaRio.GetListofProductsFor(GetSelectedPaintLine()));
            }
            
            _productList.Sort();
            _productList.Insert(0, Strings.AllProducts);
        }

        /// <summary>
        /// Can sizes are filtered by product only when a listed product is chosen; a custom or
        /// all-products choice takes every can size of the database. Names are map keys, so two
        /// returned can sizes sharing a Name would make Add throw.
        /// </summary>
        private void BuildCanSizeList()
        {
            ClearCanSizeList();

            _canSizeDisplayList.Add(Strings.AllCanSizes);

            // Across all paint lines, the sizes of every mapped database are pooled first and then
            // reduced in one call to GetAllDistinctOrderedCanSizes.
            if (IsAllPaintLines())
            {
                List<ICanSize> canSizeList = new List<ICanSize>();

                foreach (IDatabase database in _displayNameToPaintLineDatabases.Values)
                {
                    canSizeList.AddRange(IsAllProductsOrCustomProduct()
                                             ? _galsaRio.GetCanSizesFor(database)
                                             : _galsaRio.GetCanSizesFor(database, GetSelectedProduct()));
                }

                foreach (ICanSize canSize in CanSize.GetAllDistinctOrderedCanSizes(canSizeList))
                {
                    _canSizeDisplayList.Add(canSize.Name);
                    _displayNameToCanSizes.Add(canSize.Name, canSize);
                }
            }
            else
            {
                foreach (ICanSize canSize in IsAllProductsOrCustomProduct() ? 
                    CanSize.GetAllDistinctOrderedCanSizes(_galsaRio.GetCanSizesFor(GetSelectedPaintLine())) :
                    CanSize.GetAllDistinctOrderedCanSizes(_galsaRio.GetCanSizesFor(GetSelectedPaintLine(), GetSelectedProduct())))
                {
                    _canSizeDisplayList.Add(canSize.Name);
                    _displayNameToCanSizes.Add(canSize.Name, canSize);
                }
            }
        }

        /// <summary>
        /// Bases follow the can size pattern, keyed by DisplayName, with the filters chosen in
        /// GetBasesForDatabase. No sentinel is added, because an empty string stands for no base.
        /// </summary>
        private void BuildBaseList()
        {
            ClearBaseList();

            if (IsAllPaintLines())
            {
                List<IBase> baseList = new List<IBase>();

                foreach (IDatabase database in _displayNameToPaintLineDatabases.Values)
                {
                    baseList.AddRange(GetBasesForDatabase(database));
                }

                foreach (IBase aBase in Base.GetAllDistinctOrderedBases(baseList))
                {
                    _baseDisplayList.Add(aBase.DisplayName);
                    _displayNameToBases.Add(aBase.DisplayName, aBase);
                }
            }
            else
            {
                foreach (IBase aBase in Base.GetAllDistinctOrderedBases(GetBasesForDatabase(GetSelectedPaintLine())))
                {
                    _baseDisplayList.Add(aBase.DisplayName);
                    _displayNameToBases.Add(aBase.DisplayName, aBase);
                }
            }
        }

        /// <summary>
        /// Picks one of four queries by whether a listed product and a specific can size are
        /// chosen: neither, can size only, product only, or both. A custom product counts as no
        /// product. The can size filter is never null in the two branches that pass it.
        /// </summary>
        private IEnumerable<IBase> GetBasesForDatabase(IDatabase db)
        {
            if (IsAllProductsOrCustomProduct() && IsAllCanSizes())
            {
                return _galsaRio.GetBasesForDatabaseUnlinked(db);
            }

            if (IsAllProductsOrCustomProduct() && !IsAllCanSizes())
            {
                return _galsaRio.GetBasesForDatabaseAndCanSizeUnlinked(db, GetCanSizeSearchFilter());
            }

            if (!IsAllProductsOrCustomProduct() && IsAllCanSizes())
            {
                return _galsaRio.GetBasesForDatabaseAndUnlinkedProductLine(db, GetSelectedProduct());
            }
            return _galsaRio.GetBasesForDatabaseUnlinked(db, GetSelectedProduct(), GetCanSizeSearchFilter());
        }

        private ICanSize GetCanSizeSearchFilter()
        {
            return IsAllCanSizes() ? null : GetSelectedCanSize();
        }

        /// <summary>
        /// The custom check runs against the product list as it is cached before this refresh,
        /// building it if empty, and only then is the list cleared. So a name that was not listed
        /// is kept as a custom product. A listed product is kept only if the list rebuilt for the
        /// new paint line contains it; otherwise the selection falls back to AllProducts.
        /// </summary>
        private void RefreshProducts()
        {
            if (IsAllProducts())
            {
                ClearProductList();
                return;
            }

            string currentProduct = GetSelectedProduct();

            if (IsCustomProduct(currentProduct))
            {
                _selectedProductItem = currentProduct;
                ClearProductList();
                return;
            }

            ClearProductList();
            _selectedProductItem = GetAvailableProducts().Contains(currentProduct)
                                       ? currentProduct
                                       : Strings.AllProducts;
        }

        /// <summary>
        /// A specific can size survives only if the list rebuilt for the current paint line and
        /// product still holds its name; otherwise the selection returns to AllCanSizes. Example: a
        /// size offered only by the previous paint line is dropped.
        /// </summary>
        private void RefreshCanSizes()
        {
            if (IsAllCanSizes())
            {
                ClearCanSizeList();
                return;
            }

            ClearCanSizeList();
            _selectedCanSizeItem = GetAvailableCanSizes().Contains(_selectedCanSizeItem)
                                       ? _selectedCanSizeItem
                                       : Strings.AllCanSizes;
        }

        /// <summary>
        /// Mirrors RefreshProducts: an empty base stays empty, and a base missing from the cached
        /// list is kept as custom. A listed base is kept only if the rebuilt list still has it;
        /// otherwise it becomes empty.
        /// </summary>
        private void RefreshBases()
        {
            string currentBase = SelectedBaseItem;

            if (currentBase.IsEmpty())
            {
                ClearBaseList();
                SelectedBaseItem = "";
                return;
            }

            if (IsCustomBase(currentBase))
            {
                ClearBaseList();
                SelectedBaseItem = currentBase;
                return;
            }

            ClearBaseList();
            SelectedBaseItem = GetAvailableBases().Contains(currentBase)
                                       ? currentBase
                                       : "";
        }

        public bool IsAllPaintLines()
        {
            return SelectedPaintLineItem.Equals(Strings.AllPaintLines);
        }

        private bool IsAllProducts()
        {
            return SelectedProductItem.Equals(Strings.AllProducts);
        }

        /// <summary>
        /// A custom product is grouped with all products, so only listed products filter GalsaRio
        /// queries.
        /// </summary>
        private bool IsAllProductsOrCustomProduct()
        {
            return IsAllProducts() || IsCustomProduct(_selectedProductItem);
        }

        public bool IsAllCanSizes()
        {
            return SelectedCanSizeItem.Equals(Strings.AllCanSizes);
        }

        public bool IsBaseEmpty()
        {
            return string.IsNullOrEmpty(SelectedBaseItem);
        }

        /// <summary>
        /// Custom means missing from the available product list, which this builds if it is empty.
        /// AllProducts is always in that list, so the sentinel never counts as custom.
        /// </summary>
        private bool IsCustomProduct(string currentProduct)
        {
            return !GetAvailableProducts().Contains(currentProduct);
        }

        /// <summary>
        /// The base list has no sentinel, so an empty name counts as custom unless some base has an
        /// empty display name. That is why an empty selection yields empty names in
        /// FormulaColorItem instead of a failed map lookup.
        /// </summary>
        private bool IsCustomBase(string currentBase)
        {
            return !GetAvailableBases().Contains(currentBase);
        }

        /// <summary>
        /// Throws KeyNotFoundException when the paint line map has been cleared by
        /// ResetAllSelections and not yet rebuilt through GetAvailablePaintLines.
        /// </summary>
        public IDatabase GetSelectedPaintLine()
        {
            return IsAllPaintLines()
                ? null
                : _displayNameToPaintLineDatabases[SelectedPaintLineItem];
        }

        /// <summary>
        /// Runs at most once per reset, because the stored code is no longer empty after the DAO
        /// assigns one. It needs the setting turned on and a specific paint line, product and can
        /// size, but not a base.
        /// </summary>
        public void AutoGeneratedFormulaCode()
        {
            if (_settingsWrapper.AutoGenFormulaCodes 
                && string.IsNullOrEmpty(_storedFormulaCode)
                && !IsAllPaintLines() && !IsAllProducts() && !IsAllCanSizes())
            {
                _storedFormulaCode = _customerFilesDao.AddFormula(
                            FormulaColorItem, this, Guid.Empty, true, FormulaColorItem.Delimiters.PartNumber,
                            FormulaColorItem.Delimiters.Version).FORMULACODE;
            }
        }

        public bool IsCustomerFilesEnabled()
        {
            return _settingsWrapper.CustomerFiles;
        }

        public bool IsPrinterAvailable()
        {
            // The settings wrapper must also implement IPrinterSettings, or the cast throws
            // InvalidCastException. A null or empty printer name means no printer.
            var printerSettings = (IPrinterSettings)_settingsWrapper;
            return !string.IsNullOrEmpty(printerSettings.Printer);
        }

        public bool AreTintersAvailable()
        {
            return _tinterUtility.AreTintersAvailable();
        }

        /// <summary>
        /// Saving needs every selection to be specific; custom products and custom bases pass this
        /// check.
        /// </summary>
        public bool AreSelectionsValidForSave()
        {
            return !IsAllPaintLines() && !IsAllProducts() && !IsAllCanSizes() && !IsBaseEmpty();
        }

        public bool IsColorantSetSelectionValidForDatabase()
        {
            // The short-circuit keeps a null paint line from reaching the colorant model.
            return !IsAllPaintLines() && _editColorantsModel.IsSelectedColorantSetForDatabase(GetSelectedPaintLine());
        }
        
        /// <summary>
        /// Returns the listed or custom product name. It throws ApplicationException for the
        /// sentinel, so callers check IsAllProducts first.
        /// </summary>
        private string GetSelectedProduct()
        {
            if (IsAllProducts())
            {
                throw new ApplicationException("Cannot get selected Product because all Products are selected");
            }

            return SelectedProductItem;
        }

        /// <summary>
        /// Throws ApplicationException for the sentinel, and KeyNotFoundException if the can size
        /// map was cleared and not rebuilt.
        /// </summary>
        private ICanSize GetSelectedCanSize()
        {
            if (IsAllCanSizes())
            {
                throw new ApplicationException("Cannot get selected CanSize because all CanSizes are selected");
            }

            return _displayNameToCanSizes[SelectedCanSizeItem];
        }

        /// <summary>
        /// Throws KeyNotFoundException for an empty or custom base, so callers check IsCustomBase
        /// first.
        /// </summary>
        private IBase GetSelectedBase()
        {
            return _displayNameToBases[SelectedBaseItem];
        }

        private void ClearPaintLineList()
        {
            _paintLineDisplayList.Clear();
            _displayNameToPaintLineDatabases.Clear();
        }

        private void ClearProductList()
        {
            _productList.Clear();
        }

        private void ClearCanSizeList()
        {
            _canSizeDisplayList.Clear();
            _displayNameToCanSizes.Clear();
        }

        private void ClearBaseList()
        {
            _baseDisplayList.Clear();
            _displayNameToBases.Clear();
        }

        private string GetSelectedPaintLineName()
        {
            return IsAllPaintLines() ? "" : GetSelectedPaintLine().Name;
        }

        /// <summary>
        /// GalsaRio supplies option values only for a listed product on a specific paint line;
        /// every other case returns a new empty list.
        /// </summary>
        private IList<string> GetMenuSelections()
        {
            if (IsAllPaintLines() || IsAllProductsOrCustomProduct())
            {
                return new List<string>();
            }

            return _galsaRio.GetSelectionsForProductName(GetSelectedPaintLine(), GetSelectedProduct());
        }

        /// <summary>
        /// Cost needs a paint line, so it is empty for all paint lines. Otherwise the calculator
        /// gets the selected line, the pigment list and the fixed Strings.Quart and 1 arguments,
        /// and its result is turned into text.
        /// </summary>
        private string CalculateFormulaCost(List<IPigmentQuantity> pigmentQuantityList)
        {
            if (IsAllPaintLines())
            {
                return "";
            }
            return _formulaCostCalc.Calculate(GetSelectedPaintLine(), pigmentQuantityList, Strings.Quart, 1).ToString();
        }

        private string GetBaseBarcodeForCustomerFileFormula()
        {
            return _customerFilesDao.GetBarcodeForFormula(FormulaColorItem.CustomerFileFormulaID,
                                                          FormulaColorItem.CanVolume);
        }

        /// <summary>
        /// Finds the first entry whose Name matches in the paint line's full can size list, not the
        /// product-filtered one. It returns -1 for an empty name or no match. Example: sizes A, B
        /// and C with B selected give 1.
        /// </summary>
        private int GetSelectedCanSizeIndex(IDatabase database, string selectedCanSize)
        {
            if (string.IsNullOrEmpty(selectedCanSize))
            {
                return -1;
            }

            var canSizes = _galsaRio.GetCanSizesFor(database);
            foreach (var canSize in canSizes.Where(canSize => selectedCanSize.Equals(canSize.Name)))
            {
                return canSizes.IndexOf(canSize);
            }

            return -1;
        }

        /// <summary>
        /// The product here is the last menu selection, or the product name itself when there are
        /// no selections, and it is empty for all products.
        /// </summary>
        private IColorCollectionItem CreateColorCollectionItem(string baseName, string canSizeName, double canSizeVolume, IList<string> menuSelections)
        {
            string productName = "";
            if (!IsAllProducts())
            {
                productName = menuSelections.Count == 0 ? GetSelectedProduct() : menuSelections[menuSelections.Count - 1];
            }

            string paintlineName = IsAllPaintLines() ? "" : GetSelectedPaintLine().Name;
            string paintlinePartnumber = IsAllPaintLines() ? "" : GetSelectedPaintLine().Name;

            // Describes a Custom-typed collection item with a white hex color, no LCh and a hidden
            // swatch, carrying the manual entry name and the current selection names.
            return new ColorCollectionItem
                {
                    Name = Strings.ManualEntry,
                    Number = "",
                    Color = System.Drawing.Color.Empty,
                    LCh = null,
                    ColorCollection = "",
                    ColorCollectionPartNumber = "",
                    Product = productName,
                    HexColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.White),
                    PaintDatabase = paintlineName,
                    PaintDatabasePartNumber = paintlinePartnumber,
                    Base = baseName,
                    ColorCollectionDatabaseType = EDatabaseType.Custom,
                    CanSize = canSizeName,
                    CanVolume = canSizeVolume,
                    ColorSwatchVisible = System.Windows.Visibility.Hidden
                };
        }
    }
}
