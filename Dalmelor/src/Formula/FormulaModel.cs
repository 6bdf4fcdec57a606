/*
 * Holds the formula the user selected and a working copy scaled to the can size being shown. From
 * these two it derives the can-size choices, pigment amounts, cost, base barcode and delimiter
 * titles that a view reads. OnSelectedFormulaChanged stores the selected item, clones it into the
 * displayed item, rebuilds the available can-size list from the paint line or from customer files,
 * and then rescales. Every rescale starts from the selected item's pigments and can volume and
 * writes the result into the displayed item. Setting DisplayedCanSize then refreshes the base
 * barcode and base display name and fires CanSizeChanged. SelectedColorChanged fires last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Dalmelor.Dispensers;
using Dalmelor.Properties;
using Dalmelor.Tinter;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.MVVM;
using SoldaTix.Paint;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;
using GalsaRio.MelbeZa;

namespace Dalmelor.Formula

{
    public class FormulaModel : IFormulaModel, ISelectedFormula, IAvailableCanSizes, IDispenseModelHelper
    {

        /// <summary>
        /// Factor used by GetCanVolumeByName when a can name has to be parsed into a volume rather
        /// than found in a list. It is also the non-whole-volume value of _mlConvFactor.
        /// </summary>
        private const double MlPerOz = 0.03381;
        private static readonly ILog Log = LogManager.GetLogger(typeof (FormulaModel));
        /// <summary>
        /// Standard can sizes for the current formula, rebuilt by OnSelectedFormulaChanged. Volumes
        /// are looked up here by exact name before _customCanSizes is tried, so this list must be
        /// filled before any scaling runs.
        /// </summary>
        private readonly IList<ICanSize> _availableCanSizes;
        /// <summary>
        /// User-added sizes, kept sorted by ascending volume. The list is cleared when a formula's
        /// can size cannot be carried over.
        /// </summary>
        private readonly List<ICanSize> _customCanSizes = new List<ICanSize>();
        private readonly PaintLineFactory _paintLineFactory;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly ICustomerFilesDao _customerFilesDao;
        private readonly IGalsaRio _galsaRio;
        private string _displayedCanSize;
        private IFormulaColorItem _displayedFormulaColorItem;
        /// <summary>
        /// Switches between 1 and MlPerOz after each successful volume lookup. It is read only when
        /// a later name has to be parsed.
        /// </summary>
        private double _mlConvFactor = MlPerOz;
        private ECustomCanSizeUnit _customCanSizeUnit;
        /// <summary>
        /// Public static hook that produces the barcode reader for a paint line. Replacing it
        /// changes barcode lookup for every instance; by default it asks the given GalsaRio object
        /// for the reader.
        /// </summary>
        public static GetBasebarcodeReaderHandler GetBaseBarcodeReader = (galsaRio, database) => galsaRio.GetBaseBarcodeReader(database);
        private readonly FormulaCostCalc _formulaCostCalc;

        public FormulaModel(IDaoFactory daoFactory, PaintLineFactory paintLineFactory,
                            ISettingsWrapper settingsWrapper, ICustomerFilesDao customerFilesDao,
                            FormulaCostCalc formulaCostCalc)
        {
            // Placeholder selection with empty strings and a null pigment list, so the delimiter
            // and title getters work before any real formula arrives. HasPigments and
            // IsFinalFormula report false for it, and its empty part number makes
            // DisplayedFormulaHasPaintLine false.
            SelectedFormulaColorItem = new FormulaColorItem()
                                           {
                                               CanSize = string.Empty,
                                               BaseDisplayName = string.Empty,
                                               BaseIdentifierName = string.Empty,
                                               Option1Title = string.Empty,
                                               Option2Title = string.Empty,
                                               Option3Title = string.Empty,
                                               Option1Value = string.Empty,
                                               Option2Value = string.Empty,
                                               Option3Value = string.Empty,
                                               PigmentQuantityList = null,
                                               BaseBarcode = string.Empty,
                                               ColorCollectionItem = new ColorCollectionItem()
                                                                         {
                                                                             Name = string.Empty,
                                                                             Number = string.Empty,
                                                                             ColorCollection = string.Empty,
                                                                             PaintDatabase = string.Empty,
                                                                             PaintDatabasePartNumber = string.Empty,
                                                                             Product = string.Empty,
                                                                             HexColor = string.Empty
                                                                         }
                                           };
            _customerFilesDao = customerFilesDao;

            _availableCanSizes = new List<ICanSize>();
            // The displayed item is always a clone, so scaling it never alters the selected item's
            // original quantities.
            DisplayedFormulaColorItem = SelectedFormulaColorItem.Clone() as IFormulaColorItem;
            _settingsWrapper = settingsWrapper;

            // The view mode is read once here. The handler below keeps it in step with later
            // changes to the FormulaViewFormat setting and notifies listeners.
            IsColumnViewMode = _settingsWrapper.FormulaViewFormat == EFormulaViewFormat.Columns;
            _settingsWrapper.PropertyChanged += (sender, args) =>
                                                    {
                                                        if (args.PropertyName.Equals("FormulaViewFormat"))
                                                        {
                                                            IsColumnViewMode = _settingsWrapper.FormulaViewFormat ==
                                                                               EFormulaViewFormat.Columns;
                                                           if (FormulaViewFormatChanged != null) FormulaViewFormatChanged();
                                                        }
                                                    };
            _galsaRio = daoFactory.CreateGalsaRio(true);
            _paintLineFactory = paintLineFactory;
            _formulaCostCalc = formulaCostCalc;
            // Only reads the stored unit. Writing back happens only through the CustomCanSizeUnit
            // setter.
            InitializeCustomCanSizeUnit();
        }

        private bool HasCanSize
        {
            // A can size counts as known only when its volume is positive. An item whose name is
            // set but whose volume is 0 has none.
            get { return DisplayedFormulaColorItem != null && DisplayedFormulaColorItem.CanVolume > 0; }
        }

        #region IFormulaModel Members
        public event FormulaViewFormatChangedDelegate FormulaViewFormatChanged;

        public event GenericEventHandler SelectedColorChanged;
        public event GenericEventWithArgumentHandler<double> CostCanSizeChanged;

        public bool IsFormulaAllowedToChangeCanSize
        {
            get
            {
                // True only when the selected item has a non-null UnavailableCanSizes and its can
                // size name matches an available size exactly (case-sensitive). A null list gives
                // false here, although IsCanSizeAllowedForSelectedFormula treats null as allowing
                // every size.
                return SelectedFormulaColorItem.UnavailableCanSizes != null &&
                       _availableCanSizes.Any(
                           availableCanSize => availableCanSize.Name.Equals(SelectedFormulaColorItem.CanSize));
            }
        }

        public IFormulaColorItem DisplayedFormulaColorItem
        {
            get { return _displayedFormulaColorItem; }
            set { _displayedFormulaColorItem = value; }
        }

        public IFormulaColorItem SelectedFormulaColorItem { get; private set; }

        public string MajorTitle
        {
            get
            {
                // Titles starting with "none" are shown as empty. A missing item or missing
                // delimiters also give an empty string.
                if (!DelimitersAvailable()) return "";
                return DisplayedFormulaColorItem.Delimiters.MajorTitle.StringIfStartsWith("none", "");
            }
        }

      public bool IsTintingEnabled()
      {
          // Tinting follows IsFinalFormula: the displayed item needs a pigment list and a positive
          // can volume.
          return IsFinalFormula;
      }

        public string ShotSize
        {
            get
            {
                if (!DelimitersAvailable()) return "";
                float minorUnit = DisplayedFormulaColorItem.Delimiters.MinorUnit;
                // A minor unit below 1 gives no shot size. For example, MajorTitle "A" with
                // MinorUnit 4 gives "A 1/4".
                if (minorUnit < 1) return "";

                return DisplayedFormulaColorItem.Delimiters.MajorTitle + " 1/" + minorUnit;
            }
        }

        public string FormulaCost
        {
            get
            {
                // Cost is computed with Strings.Quart as the reference unit and then expressed per
                // can using unitsPerCan. The displayed item's PigmentQuantityList must be
                // non-null, because ToList is called on it.
                IDatabase paintLine = GetDisplayedPaintLine();
                double unitsPerCan = _formulaCostCalc.GetUnitsPerCan(DisplayedFormulaColorItem.CanVolume,
                                                                     _settingsWrapper.SelectedPriceBandUnit,
                                                                     Strings.Quart);
                double totalCost = _formulaCostCalc.Calculate(paintLine,
                                                              DisplayedFormulaColorItem.PigmentQuantityList.ToList(),
                                                              Strings.Quart,1);
                string retVal = _formulaCostCalc.GetCostString(paintLine, totalCost, unitsPerCan, Strings.Cost, Strings.PriceBand);
                // This getter has a side effect: it stores an unlabelled copy of the cost string
                // on the displayed item, while the labelled version is returned.
                DisplayedFormulaColorItem.FormulaCost = _formulaCostCalc.GetCostString(paintLine, totalCost, unitsPerCan, "", "");
                return retVal;
            }
        }

        public bool MajorDefined
        {
            get
            {
                if (!DelimitersAvailable()) return false;
                return DisplayedFormulaColorItem.Delimiters.IsMajorDefined;
            }
        }

        public bool MinorDefined
        {
            get
            {
                if (!DelimitersAvailable()) return false;
                return DisplayedFormulaColorItem.Delimiters.IsMinorDefined;
            }
        }

        public bool SubMinorDefined
        {
            get
            {
                if (!DelimitersAvailable()) return false;
                return DisplayedFormulaColorItem.Delimiters.IsSubMinorDefined;
            }
        }

        public bool SubSubMinorDefined
        {
            get
            {
                if (!DelimitersAvailable()) return false;
                return DisplayedFormulaColorItem.Delimiters.IsSubSubMinorDefined;
            }
        }

        public bool HasPigments
        {
            get
            {
                // Both a null item and a null pigment list count as no pigments; only a non-empty
                // list gives true.
                if (DisplayedFormulaColorItem == null) return false;
                if (DisplayedFormulaColorItem.PigmentQuantityList == null) return false;
                return DisplayedFormulaColorItem.PigmentQuantityList.Count > 0;
            }
        }

        public string MinorTitle
        {
            get
            {
                if (!DelimitersAvailable()) return "";

                return DisplayedFormulaColorItem.Delimiters.MinorTitle.StringIfStartsWith("none", "");
            }
        }

        public string SubMinorTitle
        {
            get
            {
                if (!DelimitersAvailable()) return "";

                return DisplayedFormulaColorItem.Delimiters.SubMinorTitle.StringIfStartsWith("none", "");
            }
        }

        public string SubSubMinorTitle
        {
            get
            {
                if (!DelimitersAvailable()) return "";

                return DisplayedFormulaColorItem.Delimiters.SubSubMinorTitle.StringIfStartsWith("none", "");
            }
        }

        public void CleanUp()
        {
            // IDDDispenser is a shared instance; shutdown runs only if one exists. Any error code
            // and message it reports are logged at info level rather than thrown.
            if (IDDDispenser.Instance != null)
            {
                Action<int, string> abortAction = (errorNumber, message) => Log.InfoFormat("IDD Shutdown code: {0} message: {1}", errorNumber, message);
                IDDDispenser.Instance.Shutdown(abortAction);
            }

        }

        public void VerifyAutoFormulaCode()
        {
            // A code is generated only when the setting is on and the displayed item has none yet,
            // so repeated calls do not add the formula twice. Delimiters must be non-null because
            // their part number and version are passed along.
            if (_settingsWrapper.AutoGenFormulaCodes && string.IsNullOrEmpty(DisplayedFormulaColorItem.FormulaCode))
            {
                DisplayedFormulaColorItem.FormulaCode = _customerFilesDao.AddFormula(DisplayedFormulaColorItem, this, Guid.Empty, true,
                        DisplayedFormulaColorItem.Delimiters.PartNumber, DisplayedFormulaColorItem.Delimiters.Version).FORMULACODE;
            }
        }

        public bool FormulaHasBarcode
        {
            get
            {
                // Reading BaseBarcode here triggers the full lookup, including the write-back to
                // the displayed item.
                return !string.IsNullOrEmpty(BaseBarcode);
            }
        }

        public string BaseBarcode
        {
            get
            {
                // Formulas from customer files get their barcode from customer files by formula ID
                // and can volume. Others need a paint line found by part number. Either way the
                // result is written back onto the displayed item. With no paint line the getter
                // returns an empty string and leaves the stored barcode untouched.
                if (DisplayedFormulaColorItem.CustomerFileFormulaID != Guid.Empty)
                {
                    DisplayedFormulaColorItem.BaseBarcode = GetBaseBarcodeForCustomerFileFormula();
                    return DisplayedFormulaColorItem.BaseBarcode;
                }
                else
                {
                    IDatabase paintLine = GetDisplayedPaintLine();
                    if (paintLine != null)
                    {
                        IList<string> productSelections = GetDisplayedProductSelections();
                        DisplayedFormulaColorItem.BaseBarcode =
                            GetBaseBarcodeReader(_galsaRio, paintLine).GetBarcodeFor(productSelections,
                                                                                          DisplayedFormulaColorItem.
                                                                                              BaseIdentifierName,
                                                                                          GetSelectedCanSizeIndex(), false);
                        return DisplayedFormulaColorItem.BaseBarcode;
                    }
                    return string.Empty;
                }

            }
        }

        private string GetBaseBarcodeForCustomerFileFormula()
        {
            // The barcode depends on the displayed can volume, so it changes after rescaling.
            return _customerFilesDao.GetBarcodeForFormula(DisplayedFormulaColorItem.CustomerFileFormulaID, DisplayedFormulaColorItem.CanVolume);
        }

        public bool IsPrinterAvailable()
        {
            return !string.IsNullOrEmpty(_settingsWrapper.Printer);
        }

        public bool IsColumnViewMode { get; set; }

        private EUnitOfMeasurement GetCanSizeUnitForFormulaColorItem()
        {

            return 0;
        }

        public ECustomCanSizeUnit CustomCanSizeUnit
        {
            get
            {
                return _customCanSizeUnit;
            }

            set
            {
                // Every assignment is persisted to the settings immediately.
                _customCanSizeUnit = value;
                UpdateCustomCanSizeUnitSetting();
            }
        }

        private void UpdateCustomCanSizeUnitSetting()
        {
            _settingsWrapper.CustomCanSizeUnit = CustomCanSizeUnit;
        }

        private void InitializeCustomCanSizeUnit()
        {
            _customCanSizeUnit = _settingsWrapper.CustomCanSizeUnit;
        }

        public string DisplayedCanSize
        {
            get { return _displayedCanSize; }
            set
            {
                // Keeps the field and the displayed item's CanSize name in step.
                // UpdateDisplayedCanSize sets only the field, without any of the work below.
                _displayedCanSize = value;
                DisplayedFormulaColorItem.CanSize = value;
                // A new barcode is read only when the displayed item has a paint-line part number
                // and is not from customer files. GetDisplayedPaintLine then looks up that part number.
                if (DisplayedFormulaHasPaintLine() && SelectedFormulaColorItem.CustomerFileFormulaID == Guid.Empty)
                {
                    IList<string> productSelections = GetDisplayedProductSelections();
                    // The barcode read for the new size is stored on the selected item, not the
                    // displayed one. It uses the displayed option values and the index from
                    // GetSelectedCanSizeIndex.
                    SelectedFormulaColorItem.BaseBarcode =
                        GetBaseBarcodeReader(_galsaRio, GetDisplayedPaintLine())
                            .GetBarcodeFor(productSelections, DisplayedFormulaColorItem.BaseIdentifierName, GetSelectedCanSizeIndex(), false);
                }
                // Base display names are refreshed only for items with at least one pigment.
                if (HasFormula(DisplayedFormulaColorItem))
                {
                    UpdateBaseDisplayNameForCanSize(DisplayedFormulaColorItem);
                }

                // Fired after the barcode and base name updates, so listeners see the refreshed
                // item.
                GenericEventWithArgumentHandlerHelper.FireEvent(CanSizeChanged, _displayedCanSize);
            }
        }

        private bool IsLinkedProductName(IDatabase paintLine, string productName)
        {
            return _galsaRio.HasProductLine(paintLine, productName);
        }

        private static bool HasColorantFile(IFormulaColorItem displayedFormulaColorItem)
        {
            return displayedFormulaColorItem.FormulaFormulationInfo != null &&
                   !displayedFormulaColorItem.FormulaFormulationInfo.ColorantFile.IsEmpty();

        }

        /// <summary>
        /// Runs only for tint-type paint lines, for can names present in _availableCanSizes, and
        /// for records whose product is non-empty. In any other case the base display name is left
        /// as it was.
        /// </summary>
        private void UpdateBaseDisplayNameForCanSize(IFormulaColorItem displayedFormulaColorItem)
        {
            IDatabase paintLine = GetDisplayedPaintLine();
            ICanSize displayedCanSizeFromName = GetCanSizeForName(displayedFormulaColorItem.CanSize);
            if (paintLine != null && displayedCanSizeFromName != null && paintLine.Type == EDatabaseType.Tint &&
                !IsManualEntryRecord(displayedFormulaColorItem))
            {
                IList<IBase> basesForCanSize;
                string selectedProductLine = displayedFormulaColorItem.ColorCollectionItem.Product;
                // The list of bases comes from the first matching source: a product line linked to
                // the paint line, then a "703" part database with a colorant file, then the
                // color-matching lookup by non-empty option values and can size.
                if (IsLinkedProductName(paintLine, selectedProductLine))
                {
                    basesForCanSize = _galsaRio.GetBasesForDatabaseAndProductLine(paintLine, selectedProductLine);
                    Console.WriteLine(basesForCanSize.Count);
                }
                else if (paintLine.IsDatabaseTypeOfPart("703") && HasColorantFile(displayedFormulaColorItem))
                {

                    basesForCanSize = _galsaRio.GetBasesForColorantFile(paintLine,
                                                                         displayedFormulaColorItem.
                                                                             FormulaFormulationInfo.ColorantFile);
                  
                }
                else
                {
                    basesForCanSize = _galsaRio.GetBasesForColorMatchingDatabase(paintLine,
                                                                                  GetSelections(
                                                                                      displayedFormulaColorItem),
                                                                                  displayedCanSizeFromName);
                }
                // Bases are matched by name ignoring case. If no base matches, BaseDisplayName
                // keeps its earlier value.
                IBase matchingBase =
                    basesForCanSize.FirstOrDefault(
                        @base =>
                        @base.Name.EqualsIgnoreCase(displayedFormulaColorItem.BaseIdentifierName));
                if (matchingBase != null)
                {
                    DisplayedFormulaColorItem.BaseDisplayName = matchingBase.DisplayName;
                }
            }
        }

        private static bool IsManualEntryRecord(IFormulaColorItem displayedFormulaColorItem)
        {
            // A record with an empty product is treated as manually entered and skips the base
            // lookup.
            return displayedFormulaColorItem.ColorCollectionItem.Product.IsEmpty();
        }

        private static IList<string> GetSelections(IFormulaColorItem displayedFormulaColorItem)
        {
            // Only non-empty options are kept, so positions shift. For example, options "", "A",
            // "", "B" give ["A", "B"], unlike the fixed four-entry lists built by the other
            // selection helpers.
            var list = new List<string>();
            if (!displayedFormulaColorItem.Option1Value.IsEmpty())
            {
                list.Add(displayedFormulaColorItem.Option1Value);
            }
            if (!displayedFormulaColorItem.Option2Value.IsEmpty())
            {
                list.Add(displayedFormulaColorItem.Option2Value);
            }
            if (!displayedFormulaColorItem.Option3Value.IsEmpty())
            {
                list.Add(displayedFormulaColorItem.Option3Value);
            }
            if (!displayedFormulaColorItem.Option4Value.IsEmpty())
            {
                list.Add(displayedFormulaColorItem.Option4Value);
            }

            return list;
        }


        public string CustomCanSizeString
        {
            get { return Strings.Custom + "..."; }
        }

        public event GenericEventWithArgumentHandler<IFormulaColorItem> ReloadFormulaValuesInView;

        public bool IsFinalFormula
        {
            // Requires a pigment list (which may be empty) and a positive can volume. HasFormula,
            // by contrast, also requires at least one pigment.
            get { return DisplayedFormulaColorItem != null && DisplayedFormulaColorItem.PigmentQuantityList != null && HasCanSize; }
        }

        public bool HasBaseName
        {
            get { return !String.IsNullOrEmpty(DisplayedFormulaColorItem.BaseDisplayName); }
        }

        public bool IsCustomerFilesEnabled
        {
            get { return _settingsWrapper.CustomerFiles; }
        }
        #endregion

        #region IMyColorModel members

        public IFormulaColorItem FormulaColorItem
        {
            get { return DisplayedFormulaColorItem; }
        }

        public List<SoldaTix.ProductOptions.Category> GetCategories(string id)
        {
            // The id argument is not used for the lookup; the paint line always comes from the
            // displayed item. The result is null when there is no paint line, when it is a
            // color-formulation database, or when no DAO is returned.
            IDatabase paintLine = GetDisplayedPaintLine();
            if (paintLine != null)
            {
                IPaintDatabaseDao paintDatabaseDao = _galsaRio.PaintDatabaseDaoForDatabase(paintLine);
                if (paintLine.Type != EDatabaseType.ColorFormulation && paintDatabaseDao != null)
                    return paintDatabaseDao.GetOptionCategoriesForDatabase(paintLine);
            }
            return null;
        }

        public IList<ICanSize> AvailableCanSizes
        {
            get { return _availableCanSizes; }
        }

        public SmartObservableCollection<string> GetAvailableCanSizes(bool getCustStr)
        {
            // Standard sizes come first and are included only if the selected formula can scale to
            // them. Custom sizes follow in volume order; a custom size is skipped if it fails to
            // scale or if its name already appears, ignoring case. The "Custom..." entry is added
            // last, and only when the setting allows it and the caller asks for it.
            var canSizes = new SmartObservableCollection<string>();
            if (_availableCanSizes == null)
            {
                return canSizes;
            }

            foreach (ICanSize canSize in _availableCanSizes.Where(canSize => DoesFormulaScaleToCanSize(canSize.Name)))
            {

                canSizes.Add(canSize.Name);
            }
            if (_customCanSizes != null)
            {
                foreach (ICanSize customCanSize in _customCanSizes.Where(DoesFormulaScaleForCustomCanSize))
                {

                    string canSizeName = customCanSize.Name;
                    if (!canSizes.Any(canInList => canInList.EqualsIgnoreCase(canSizeName)))
                    {
                        canSizes.Add(canSizeName);
                    }

                }
            }
            if (_settingsWrapper.AllowCustomCanSizes && getCustStr)
                canSizes.Add(CustomCanSizeString);
            return canSizes;
        }

        public bool AddCustomCanSize(CustomCanSizeVolume canSizeVolume)
        {
            // The displayed name and the list name are both the volume's ToString text. The number
            // is set to -1.
            double canVol = canSizeVolume.GetVolumeForCustomCanSizeUnit(GetCanSizeUnitForFormulaColorItem());
            var ccs = new CanSize(canSizeVolume.ToString(), canSizeVolume.ToString(), (float)canVol, -1);
            // Returns false without storing anything if the formula cannot scale to this volume.
            // Returns true both when the size is added and when an equal one is already present.
            if (!DoesFormulaScaleForCustomCanSize(ccs)) return false;
            if (!_customCanSizes.Contains(ccs))
            {
                _customCanSizes.Add(ccs);
                // Sorting after each insert keeps the list in ascending volume order, which
                // GetAvailableCanSizes relies on for its display order.
                _customCanSizes.Sort(CompareCustomCanSizes);
            }
            return true;
        }

        public void ResetCanSizeList()
        {
            _customCanSizes.Clear();
        }

        public void ResetCanSize()
        {
            // Scales back to the default size, then runs the full selection-change path on the
            // displayed item. That makes the displayed item the new selection and clones it again.
            _displayedFormulaColorItem.CanSize = _displayedFormulaColorItem.DefaultCanSize;
            ScaleFormulaValuesForCansize(_displayedFormulaColorItem.DefaultCanSize);

            OnSelectedFormulaChanged(_displayedFormulaColorItem);
        }

        /// <summary>
        /// Get displayed colors from scaled SelectedColor
        /// </summary>
        public void ScaleFormulaValuesForCansize(string value)
        {
            // A null displayed item or null size name does nothing: no events fire and the
            // displayed size is unchanged.
            if (_displayedFormulaColorItem == null || value == null)
            {
                return;
            }

            // Scaling is skipped when either volume is unknown. Even then, the view reload event
            // fires and the setter below still applies the name.
            ScaleFormulaValuesForCansize(value, _displayedFormulaColorItem);
            GenericEventWithArgumentHandlerHelper.FireEvent(ReloadFormulaValuesInView, DisplayedFormulaColorItem);
            DisplayedCanSize = value;
        }

        private void ScaleFormulaValuesForCansize(string canSizeString, IFormulaColorItem scaleMe)
        {
            // Each rescale starts from the selected item's can volume and pigments, not from the
            // displayed values. This keeps rounding from accumulating across repeated size
            // changes.
            double orginalCan = GetCanVolumeByName(SelectedFormulaColorItem.CanSize);
            double newCan = GetCanVolumeByName(canSizeString);
            // A volume below .0001 means the name was not found in either list and could not be
            // parsed, so nothing is scaled.
            if (orginalCan < .0001 || newCan < .0001)
                return;
            if (scaleMe.PigmentQuantityList == null || SelectedFormulaColorItem.PigmentQuantityList == null)
            {
                return;
            }

            bool tooSmall;

            List<IPigmentQuantity> scaledQuants = SoldaTix.ScalingUtility.ScalePigmentCollection(SelectedFormulaColorItem.PigmentQuantityList,
                                                orginalCan, newCan, _settingsWrapper.FormulaRounding, out tooSmall);
            // The volume, scaled pigments and name are written together, so the target item stays
            // consistent.
            scaleMe.CanVolume = (float)newCan;
            scaleMe.PigmentQuantityList = scaledQuants;
            scaleMe.CanSize = canSizeString;
            // Reports the volume ratio. For example, going from a 128-volume can to a 32-volume
            // can fires 0.25.
            GenericEventWithArgumentHandlerHelper.FireEvent(CostCanSizeChanged, newCan / orginalCan);
        }


        public bool IsCorrection
        {
            get { return SelectedFormulaColorItem.GeneratedFormulaType == EGeneratedFormulaType.Correction; }
        }

        public bool DoesFormulaScaleToCanSize(string canSize)
        {
            double ogCanVolume = GetCanVolumeByName(SelectedFormulaColorItem.CanSize);
            double newCanVolume = GetCanVolumeByName(canSize);

            // Sizes whose volumes match within .0001 always count as scalable, even if the pigment
            // list is null. Otherwise ScalingUtility decides using the rounding setting.
            if (Math.Abs(ogCanVolume - newCanVolume) < .0001)
                return true;

            return SoldaTix.ScalingUtility.WillCanSizeScale(SelectedFormulaColorItem.PigmentQuantityList, (float)ogCanVolume,
                                                (float)newCanVolume, _settingsWrapper.FormulaRounding);
        }

        public bool DoesFormulaScaleForCustomCanSize(CustomCanSizeVolume customCanSize)
        {
            double ogCanVolume = GetCanVolumeByName(SelectedFormulaColorItem.CanSize);
            // The custom volume is converted using the unit returned by
            // GetCanSizeUnitForFormulaColorItem before being compared with the selected can.
            double newCanVolume = customCanSize.GetVolumeForCustomCanSizeUnit(GetCanSizeUnitForFormulaColorItem());
            if (Math.Abs(ogCanVolume - newCanVolume) < .0001)
                return true;

            return SoldaTix.ScalingUtility.WillCanSizeScale(SelectedFormulaColorItem.PigmentQuantityList, (float)ogCanVolume,
                                                (float)newCanVolume, _settingsWrapper.FormulaRounding);
        }

        public bool DoesFormulaScaleForCustomCanSize(ICanSize customCanSize)
        {
            double ogCanVolume = GetCanVolumeByName(SelectedFormulaColorItem.CanSize);
            // This overload reads the volume stored on the can size directly, with no unit
            // conversion.
            double newCanVolume = customCanSize.Volume;
            if (Math.Abs(ogCanVolume - newCanVolume) < .0001)
                return true;

            return SoldaTix.ScalingUtility.WillCanSizeScale(SelectedFormulaColorItem.PigmentQuantityList, (float)ogCanVolume,
                                                (float)newCanVolume, _settingsWrapper.FormulaRounding);
        }

        public event GenericEventWithArgumentHandler<string> CanSizeChanged;

        private bool DelimitersAvailable()
        {
            // Guard shared by every delimiter-based getter, so none of them throws before a
            // formula with delimiters is shown.
            if (DisplayedFormulaColorItem == null) return false;
            if (DisplayedFormulaColorItem.Delimiters == null) return false;
            return true;
        }

        public IFormulaColorItem SelectedFormulaForCurrentCanSize
        {
            get
            {
                // Works on a clone, so neither the selected nor the displayed item changes.
                // CostCanSizeChanged still fires if scaling happens.
                IFormulaColorItem clone = SelectedFormulaColorItem.Clone() as IFormulaColorItem;
                ScaleFormulaValuesForCansize(DisplayedCanSize, clone);
                return clone;
            }
        }

        public void OnSelectedFormulaCustomerFileInfoChanged(Guid customerId, Guid formulaId)
        {
            // Both items are updated so that barcode, can-size and cost lookups see the same
            // customer file IDs regardless of which item they read.
            SelectedFormulaColorItem.CustomerFileCustomerID = customerId;
            SelectedFormulaColorItem.CustomerFileFormulaID = formulaId;

            DisplayedFormulaColorItem.CustomerFileCustomerID = customerId;
            DisplayedFormulaColorItem.CustomerFileFormulaID = formulaId;
        }


        public void OnSelectedFormulaChanged(IFormulaColorItem formulaColorItem)
        {
            if (formulaColorItem == null)
                return;

            // The caller's instance becomes the selection, and the displayed item is always a
            // fresh clone of it. Any edits made to the previous displayed item, such as
            // FormulaCode, are dropped.
            SelectedFormulaColorItem = formulaColorItem;
            _displayedFormulaColorItem = SelectedFormulaColorItem.Clone() as IFormulaColorItem;


            if (String.IsNullOrEmpty(formulaColorItem.CanSize))
            {
                _availableCanSizes.Clear();
                _displayedCanSize = "";
            }
            else //adding available can sizes...
            {
                if (_paintLineFactory != null && formulaColorItem.ColorCollectionItem != null)
                {

                    IDatabase paintLineForColorCollectionRecord = GetDisplayedPaintLine();

                    // Here's the overall scheme.  For each source system (MR60X8, color collections, customer files) there is
                    // a way to identify the product selections and determine the available can sizes.  We have to determine
                    // which one to use, depending on where we actually found the formula.
                    //
                    // If found in customer files, we can only identify the formula using the customer files IDs (we don't store
                    // color collection product selections on a formula recorded through customer files).  So check the customer
                    // files IDs first, and if they exist, get the can sizes for that formula.
                    //
                    // If it's not in customer files, the paint line will be nonnull, and we can get can sizes using the
                    // "standard" product selections as always.
                    //
                    // If it's not in customer files but the paint line is null, we still need a way.
                    IEnumerable<ICanSize> melbeZaCanSizes = null;

                    if (paintLineForColorCollectionRecord != null)
                    {
                        // The list is cleared before fetching, so sizes from the previous formula
                        // do not remain when this paint line returns none.
                        _availableCanSizes.Clear();
                        if (formulaColorItem.CustomerFileFormulaID == Guid.Empty)
                        {
                            // Uses the option values with nulls kept, giving exactly four entries
                            // in order.
                            melbeZaCanSizes = _galsaRio.GetCanSizesFor(paintLineForColorCollectionRecord,
                                                                   GetFormulaColorItemProductSelections(formulaColorItem));
                        }
                        else
                        {
                            melbeZaCanSizes =
                                _customerFilesDao.GetCansizesForFormula(formulaColorItem.CustomerFileFormulaID);
                        }
                    }
                    else if (formulaColorItem.CustomerFileFormulaID != Guid.Empty)
                    {
                        melbeZaCanSizes = _customerFilesDao.GetCansizesForFormula(formulaColorItem.CustomerFileFormulaID);
                        //get cansizes from customer files
                    }
                    // Sizes listed as unavailable for the selected formula are filtered out here.
                    // A null UnavailableCanSizes filters nothing out.
                    if (melbeZaCanSizes != null)
                    {
                        _availableCanSizes.Clear();
                        foreach (
                            ICanSize canSize in
                                melbeZaCanSizes.Where(
                                    canSize =>
                                    IsCanSizeAllowedForSelectedFormula(canSize.Name)))
                        {

                            _availableCanSizes.Add(canSize);
                        }
                    }


                    // The formula's own can size is added whenever it is missing and has a
                    // positive volume, so its original volume can be found for scaling.
                    if (!_availableCanSizes.Any(
                        canSize =>
                        canSize.Name.EqualsIgnoreCase(formulaColorItem.CanSize)) &&
                        (formulaColorItem.CanVolume > 0))
                        //if the base can size is not in available can sizes, add it.
                    {
                        // Number 0 is used for sizes added by this fallback.
                        _availableCanSizes.Add(new CanSize(formulaColorItem.CanSize, formulaColorItem.CanSize,
                                                           formulaColorItem.CanVolume, 0));
                    }
                }


                //This should never happen ****but just in case, Need at least one can can size to display.
                if (_availableCanSizes.Count == 0)
                {
                    // Fallback entry so the list is never empty. The volume may be 0, which makes
                    // later volume lookups for this name fall back to parsing.
                    _availableCanSizes.Add(new CanSize(formulaColorItem.CanSize, formulaColorItem.CanSize,
                                                       formulaColorItem.CanVolume, 0));
                }
                // DisplayedCanSize still holds the size shown for the previous formula. If the new
                // formula has pigments, that size is carried over, so the user's chosen size
                // survives a formula change.
                if (HasFormula(_displayedFormulaColorItem) && !string.IsNullOrEmpty(DisplayedCanSize))
                {
                    if (formulaColorItem.CustomerFileFormulaID == Guid.Empty)
                      ScaleFormulaValuesForCansize(DisplayedCanSize);
                    else
                    {
                        //we Can't be sure that the colorant file info for the available cansizes for the formnula from customer files 
                        //Can accomodate the selected cansize, revert to the default.
                        _customCanSizes.Clear();
                        // Scales to the default size if one exists, otherwise to the formula's own
                        // can size.
                        ScaleFormulaValuesForCansize(!string.IsNullOrEmpty(DisplayedFormulaColorItem.DefaultCanSize)
                                                       ? DisplayedFormulaColorItem.DefaultCanSize
                                                       : DisplayedFormulaColorItem.CanSize);
                    }
                }
                else
                {
                    //we can't store a custom can size in the database.
                    _customCanSizes.Clear();
                    ScaleFormulaValuesForCansize(!string.IsNullOrEmpty(DisplayedFormulaColorItem.DefaultCanSize)
                                                     ? DisplayedFormulaColorItem.DefaultCanSize
                                                     : DisplayedFormulaColorItem.CanSize);
                }
            }
            // Fired on every non-null selection, including one with no can size, where the list is
            // cleared and nothing is scaled.
            GenericEventHandlerHelper.FireEvent(SelectedColorChanged);
        }

        private static bool HasFormula(IFormulaColorItem colorItem)
        {
            // Needs at least one pigment; an empty list counts as no formula.
            return colorItem != null && colorItem.PigmentQuantityList != null &&
                   colorItem.PigmentQuantityList.Count > 0;
        }

        private static IList<string> GetFormulaColorItemProductSelections(
            IFormulaColorItem formulaColorItem)
        {
            // Null option values are kept as they are. GetDisplayedProductSelections replaces them
            // with empty strings instead.
            return new List<string>
                       {
                           formulaColorItem.Option1Value,
                           formulaColorItem.Option2Value,
                           formulaColorItem.Option3Value,
                           formulaColorItem.Option4Value
                       };
        }

        private IDatabase GetDisplayedPaintLine(string id = null)
        {
            // The default ID is the displayed item's part number, so that item and its
            // ColorCollectionItem must be non-null. The result is null when no factory was
            // supplied.
            if (id == null)
                id = DisplayedFormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber;
            if (_paintLineFactory != null)
            {
                return _paintLineFactory.FindDatabaseForID(id);
            }
                
            return null;
        }

        public void UpdateDisplayedCanSize(string canSize)
        {
            _displayedCanSize = canSize;
        }

        private int GetSelectedCanSizeIndex()
        {
            // Returns the matching size's Number from the paint line's unsorted list, compared by
            // exact name. Returns -1 for an empty name or no match, and logs the miss.
            if (string.IsNullOrEmpty(DisplayedFormulaColorItem.CanSize)) return -1;
            ICanSize melbeZaCanSize =
                _galsaRio.GetUnsortedCanSizesFor(GetDisplayedPaintLine()).FirstOrDefault(
                    canSize => DisplayedFormulaColorItem.CanSize.Equals(canSize.Name));
            if (melbeZaCanSize != null)
            {
                return melbeZaCanSize.Number;
            }
            Log.InfoFormat("Couldn't find can size info for '{0}'", DisplayedFormulaColorItem.CanSize);
            return -1;
        }

        private bool DisplayedFormulaHasPaintLine()
        {
            // True only when a non-empty part number exists. DisplayedCanSize checks this before
            // looking up a paint line for barcodes.
            return DisplayedFormulaColorItem != null && DisplayedFormulaColorItem.ColorCollectionItem != null &&
                   !string.IsNullOrEmpty(DisplayedFormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber);
        }

        private IList<string> GetDisplayedProductSelections()
        {
            return
                new List<string>
                    {
                        DisplayedFormulaColorItem.Option1Value ?? "",
                        DisplayedFormulaColorItem.Option2Value ?? "",
                        DisplayedFormulaColorItem.Option3Value ?? "",
                        DisplayedFormulaColorItem.Option4Value ?? ""
                    };
        }

        private static int CompareCustomCanSizes(ICanSize can1, ICanSize can2)
        {
            // Orders by ascending volume. For example, sizes of 2.5 and 5 sort with 2.5 first;
            // equal volumes compare as 0.
            if (can1.Volume > can2.Volume) return 1;
            if (can1.Volume < can2.Volume) return -1;
            return 0;
        }

        private ICanSize GetCanSizeForName(string canName)
        {
            if (string.IsNullOrEmpty(canName)) return null;

            // Exact, case-sensitive name match against the standard list only; custom sizes are
            // not searched.
            return _availableCanSizes.Where(canSize => canSize.Name.Equals(canName)).FirstOrDefault();
        }

        private double GetCanVolumeByName(string canName)
        {
            if (string.IsNullOrEmpty(canName)) return 0;
            // The standard list is tried first and the custom list second. A name in neither
            // yields 0 from FirstOrDefault.
            IEnumerable<float> matchingCans = _availableCanSizes.Where(canSize => canSize.Name.Equals(canName)).Select(
                canSize => canSize.Volume);
            if (!matchingCans.Any())
                matchingCans = _customCanSizes.Where(canSize => canSize.Name.Equals(canName)).Select(
                canSize => canSize.Volume);

            float canVol = matchingCans.FirstOrDefault();
            // With no stored volume, a name containing a space is parsed from its first word. For
            // example, with MajorUnit at least 1, "2 X" gives 2 × 128 = 256. With MajorUnit below
            // 1 and the factor at MlPerOz, "0.5 X" gives 0.5 × 1000 × 0.03381 = 16.905. This path
            // returns before the factor is updated.
            if (canVol < .0001 && DelimitersAvailable() && canName.IndexOf(' ') != -1)
            {
                float canVolBasedOnOunces = StringUtils.ToFloat(canName.Substring(0, canName.IndexOf(' ')));
                return DisplayedFormulaColorItem.Delimiters.MajorUnit < 1
                           ? (float)(canVolBasedOnOunces * 1000 * _mlConvFactor)
                           : (canVolBasedOnOunces * 128);
            }

            // A whole-number volume sets the factor to 1, anything else to MlPerOz. A 0 result
            // here also counts as whole, so it sets the factor to 1.
            _mlConvFactor = Math.Abs(canVol - Math.Round(canVol)) < .001 ? 1 : MlPerOz;

            return canVol;
        }

        private bool IsCanSizeAllowedForSelectedFormula(string cansize)
        {
            // A null list allows every size. Otherwise names must differ exactly (case-sensitive)
            // from every listed size.
            return
                SelectedFormulaColorItem.UnavailableCanSizes == null ||
                SelectedFormulaColorItem.UnavailableCanSizes.All(
                    unavailableCanSize => !unavailableCanSize.Name.Equals(cansize));
        }

        public string PaintLinePartNumber
        {
            get { return _displayedFormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber; }
        }

        public string PartNumber
        {
            // Throws if the displayed item has no delimiters, since no null check is made here.
            get { return _displayedFormulaColorItem.Delimiters.PartNumber; }
        }

        public string Version
        {
            get { return _displayedFormulaColorItem.Delimiters.Version; }
        }

        public string ColorCollectionPartNumber
        {
            get { return _displayedFormulaColorItem.ColorCollectionItem.ColorCollectionPartNumber; }
        }

        public string FormulaCode
        {
            get { return _displayedFormulaColorItem.FormulaCode; }
            // Writes only to the displayed clone, so the next OnSelectedFormulaChanged replaces it
            // with the selected item's code.
            set
            {
                _displayedFormulaColorItem.FormulaCode = value;                
            }
        }

        #endregion
    }
}
