/*
 * Keeps the formula results shown to the user and tracks which one is selected. Each incoming
 * formula that passes the DeltaE filter is held three ways: an untouched original clone, a working
 * clone that edits change, and a display item with a cost string, tied together by dictionaries. A
 * separate optional set holds one formula book formula from mixed results. Selecting a display
 * item looks up its working clone and raises SelectedFormulaChanged. Correction feeds a mistint
 * measurement and the selected item's stored formulation info to the formulator and replaces the
 * main list with Correction items. Can size changes set a scale factor that every later cost
 * string uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using Dalmelor.Formula;
using Formulation;
using Dalmelor.MeasureColor;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;
using GalsaRio.CustomerFiles;

namespace Dalmelor.FormulaResults
{   
    /// <summary>
    /// State persists across calls, so the lists, dictionaries and selection must be kept in step
    /// by the update methods below.
    /// </summary>
    public class FormulaResultsModel : IFormulaResultsModel, IFormulaResultsUpdated
    {
        private readonly BaseSelectionFactory _baseSelectionFactory;
        /// <summary>
        /// Display items in the same order as the working clones that passed the filter; this is
        /// what the result list shows.
        /// </summary>
        private readonly List<IGeneratedFormulaItem> _displayableFormulas;
        /// <summary>
        /// Maps each display item back to the working clone it was built from;
        /// SelectGeneratedFormulaItem and SelectedGeneratedFormulaItem depend on it.
        /// </summary>
        private readonly Dictionary<IGeneratedFormulaItem, IFormulaColorItem> _displayableFormulasToFormulaColorItems;
        private readonly List<IFormulaColorItem> _formulaColorItems;
        /// <summary>
        /// Working clone to original clone, so the formula as first received stays available after
        /// the working clone is edited.
        /// </summary>
        private readonly Dictionary<IFormulaColorItem, IFormulaColorItem> _formulaColorItemsToOriginalFormulas;
        private readonly FormulatorFactory _formulatorFactory;
        private readonly IlluminantSelectionFactory _illuminantSelectionFactory;
        private readonly InstrumentDriverManager _instrumentDriverManager;
        /// <summary>
        /// Original clones; nothing in this class edits them.
        /// </summary>
        private readonly List<IFormulaColorItem> _originalFormulaColorItems;
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly ReflectanceSetFactory _reflectanceSetFactory;
        private readonly ISettingsWrapper _settingsWrapper;
        /// <summary>
        /// The optional collections mirror the main ones but hold at most one item, because
        /// UpdateOptionalFormulaColorItems clears them before adding exactly one.
        /// </summary>
        private readonly List<IFormulaColorItem> _optionalFormulaColorItems;
        private readonly List<IFormulaColorItem> _originalOptionalFormulaColorItems;
        private readonly List<IGeneratedFormulaItem> _displayableOptionalFormulas;
        private readonly Dictionary<IFormulaColorItem, IFormulaColorItem> _optionalFormulaColorItemsToOriginalFormulas;
        private readonly Dictionary<IGeneratedFormulaItem, IFormulaColorItem> _displayableOptionalFormulasToFormulaColorItems;
        private readonly IFormulaCostCalc _formulaCostCalc;
        public event UpdateSelectedFormulaDelegate SelectedFormulaChanged;
        /// <summary>
        /// Multiplies CanVolume before GetUnitsPerCan and is also passed to GetCostString; 1.0
        /// means the unscaled can. OnFormulaResultsUpdated sets it back to 1.0.
        /// </summary>
        private double _costScaleFactor = 1.0;

        /// <summary>
        /// Stores the dependencies without checks and creates empty collections, so every list
        /// starts empty and nothing is selected.
        /// </summary>
        public FormulaResultsModel(FormulatorFactory formulator, ISettingsWrapper settingsWrapper, IPaintLineFactory paintLineFactory, ReflectanceSetFactory reflectanceSetFactory,
            BaseSelectionFactory baseSelectionFactory, IlluminantSelectionFactory illuminantSelectionFactory, InstrumentDriverManager instrumentDriverManager, IFormulaCostCalc formulaCostCalc)
        {
            _formulatorFactory = formulator;
            _settingsWrapper = settingsWrapper;
            _paintLineFactory = paintLineFactory;
            _reflectanceSetFactory = reflectanceSetFactory;
            _baseSelectionFactory = baseSelectionFactory;
            _illuminantSelectionFactory = illuminantSelectionFactory;
            _instrumentDriverManager = instrumentDriverManager;

            _formulaColorItems = new List<IFormulaColorItem>();
            _originalFormulaColorItems = new List<IFormulaColorItem>();

            _displayableFormulas = new List<IGeneratedFormulaItem>();
            _displayableFormulasToFormulaColorItems = new Dictionary<IGeneratedFormulaItem, IFormulaColorItem>();

            _formulaColorItemsToOriginalFormulas = new Dictionary<IFormulaColorItem, IFormulaColorItem>();

            SelectedFormulaColorItem = null;

            _optionalFormulaColorItems = new List<IFormulaColorItem>();
            _originalOptionalFormulaColorItems = new List<IFormulaColorItem>();
            _displayableOptionalFormulas = new List<IGeneratedFormulaItem>();
            _optionalFormulaColorItemsToOriginalFormulas = new Dictionary<IFormulaColorItem, IFormulaColorItem>();
            _displayableOptionalFormulasToFormulaColorItems = new Dictionary<IGeneratedFormulaItem, IFormulaColorItem>();

            _formulaCostCalc = formulaCostCalc;
        }

        /// <summary>
        /// Creates default reflectance, base and illuminant factories and passes them on with the
        /// given dependencies.
        /// </summary>
        public FormulaResultsModel(FormulatorFactory formulator, ISettingsWrapper settingsWrapper, IPaintLineFactory paintLineFactory, InstrumentDriverManager
            instrumentDriverManager, FormulaCostCalc formulaCostCalc) :
            this(formulator, settingsWrapper, paintLineFactory, new ReflectanceSetFactory(), new BaseSelectionFactory(), new IlluminantSelectionFactory(), instrumentDriverManager, formulaCostCalc)
        {
        }

        /// <summary>
        /// Chains to no other constructor, so every collection and dependency field stays null and
        /// only _costScaleFactor gets its initial 1.0.
        /// </summary>
        protected FormulaResultsModel()
        {
        }

        public event GenericEventHandler FormulaResultsUpdated;
        public event GenericEventWithBoolHandler FormulaResultsVisibilityChanged;

        public void OnFormulaResultsUpdated(List<IFormulaColorItem> availableFormulas)
        {
            // A fresh result set always starts with unscaled costs.
            _costScaleFactor = 1.0;
            // Drops any formula book formula left from an earlier mixed result, so
            // IsOptionalFormulaAvailable turns false.
            ClearOptionalItems();
            UpdateFormulaColorItems(availableFormulas);
            // Listeners get a blank formula before the list update event, which clears what they
            // showed. SelectedFormulaColorItem itself is left unchanged.
            FireClearPreviousResult();
            GenericEventHandlerHelper.FireEvent(FormulaResultsUpdated);
        }

        /// <summary>
        /// Unlike OnFormulaResultsUpdated, this keeps the current cost scale factor, and the book
        /// formula goes into the optional set rather than the main list.
        /// </summary>
        public void OnMixedFormulaResultsUpdated(IFormulaColorItem formulaBookFormula, List<IFormulaColorItem> availableFormulas)
        {
            UpdateOptionalFormulaColorItems(formulaBookFormula);
            UpdateFormulaColorItems(availableFormulas);
            FireClearPreviousResult();
            GenericEventHandlerHelper.FireEvent(FormulaResultsUpdated);
        }

        /// <summary>
        /// Copies the edits from modifiedColorItem into the selected working clone in place, so the
        /// display mapping and the original mapping still find it. There must be a selection.
        /// modifiedColorItem should be a separate object, because the selected pigment list is
        /// cleared before its pigments are copied.
        /// </summary>
        public void UpdateSelectedFormulaColorItem(IFormulaColorItem modifiedColorItem)
        {
            SelectedFormulaColorItem.PigmentQuantityList.Clear();
            foreach (IPigmentQuantity pq in modifiedColorItem.PigmentQuantityList)
            {
                // Each pigment quantity is cloned so later changes to modifiedColorItem do not
                // reach the stored item.
                SelectedFormulaColorItem.PigmentQuantityList.Add((IPigmentQuantity)pq.Clone());
            }

            SelectedFormulaColorItem.CanSize = modifiedColorItem.CanSize;
            SelectedFormulaColorItem.GeneratedFormulaType = modifiedColorItem.GeneratedFormulaType;
            SelectedFormulaColorItem.DeltaE = modifiedColorItem.DeltaE;
            SelectedFormulaColorItem.PopupMessage = modifiedColorItem.PopupMessage;

            // Rebuilds the display items so the list shows the new DeltaE, pigments and cost. If
            // the new DeltaE is at or above the cutoff and the item is not a lookup, it drops out
            // of the list but stays selected.
            UpdateGeneratedFormulaItemList();

            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, SelectedFormulaColorItem);
        }

        /// <summary>
        /// Needs a selected formula that carries formulation info. The formulator gets the mistint
        /// reflectances together with everything stored when the formula was first made.
        /// </summary>
        public void CorrectSelectedFormula(IMeasurement mistintMeasurement)
        {
            if (SelectedFormulaColorItem == null)
                throw new NullReferenceException("SelectedFormulaColorItem");
            // Custom and book formulas are rejected here. IsCorrectableFormulaType separately
            // limits the allowed types to Formulation and Correction.
            if (SelectedFormulaColorItem.GeneratedFormulaType == EGeneratedFormulaType.CustomFormula ||
                SelectedFormulaColorItem.GeneratedFormulaType == EGeneratedFormulaType.Lookup)
                throw new ApplicationException(Strings.YouCantCorrectFormulaBookFormula);
            // The formulation info supplies the target reflectances, colorant file, can size, base
            // and illuminant that are read below.
            if (SelectedFormulaColorItem.FormulaFormulationInfo == null)
                throw new ApplicationException(Strings.YouNeedFormulationInformationToCorrect);

            // The paint database comes from the color's part number, and the formulator is chosen
            // for that database.
            IDatabase paintDatabase = _paintLineFactory.FindDatabaseForID(SelectedFormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber);
            IFormulator formulator = _formulatorFactory.GetFormulatorForDatabase(paintDatabase);

            ReflectanceSet mistintReflectanceSet = _reflectanceSetFactory.CreateReflectanceSet(mistintMeasurement);

            // The target from the first formulation is kept, so correction aims at the original
            // color rather than at the mistint.
            ReflectanceSet oldTargetReflectanceSet = SelectedFormulaColorItem.FormulaFormulationInfo.TargetReflectances;

            string productLine = SelectedFormulaColorItem.ColorCollectionItem.Product;
            string colorantDataFileToUse = SelectedFormulaColorItem.FormulaFormulationInfo.ColorantFile;
            ICanSize selectedCanSize = SelectedFormulaColorItem.FormulaFormulationInfo.CanSize;

            BaseSelection baseToUse = _baseSelectionFactory.CreateBaseSelection(SelectedFormulaColorItem.FormulaFormulationInfo.Base);
            IlluminantSelection illuminantToUse = _illuminantSelectionFactory.CreateIlluminantSelection(SelectedFormulaColorItem.FormulaFormulationInfo.Illuminant);

            // The current pigment quantities and product option selections are passed along with
            // both reflectance sets.
            List<FormulationResult> correctedFormulaResults = formulator.CorrectFromFormula(SelectedFormulaColorItem.ColorCollectionItem.Name, paintDatabase, mistintReflectanceSet, oldTargetReflectanceSet, GetProductSelections(SelectedFormulaColorItem), productLine,
                colorantDataFileToUse, selectedCanSize, baseToUse, illuminantToUse, SelectedFormulaColorItem.PigmentQuantityList);

            var newFormulaColorItemList = new List<IFormulaColorItem>();
            // Each result becomes a Correction item built from the selected item. It gets the same
            // oldTargetReflectanceSet, so correcting a correction again still aims at the first
            // target.
            foreach (FormulationResult formulationResult in correctedFormulaResults)
            {
                newFormulaColorItemList.Add(CreateFormulaColorItemWithFormula(SelectedFormulaColorItem, formulationResult,
                    formulator.GetDelimitersForPaintDatabase(paintDatabase), colorantDataFileToUse, oldTargetReflectanceSet));
            }

            // Replaces the main list with the corrected items and raises no event. The optional
            // set and the selection are left as they were.
            UpdateFormulaColorItems(newFormulaColorItemList);
        }

        /// <summary>
        /// Collects option values in order and stops at the first empty one. For example, Option1
        /// "Gloss", Option2 empty and Option3 "Base A" give just ["Gloss"]; an empty Option1 gives
        /// an empty list.
        /// </summary>
        private static IList<string> GetProductSelections(IFormulaColorItem formulaColorItem)
        {
            var productSelections = new List<string>();

            if (!StringUtils.IsEmpty(formulaColorItem.Option1Value))
            {
                productSelections.Add(formulaColorItem.Option1Value);
                if (!StringUtils.IsEmpty(formulaColorItem.Option2Value))
                {
                    productSelections.Add(formulaColorItem.Option2Value);
                    if (!StringUtils.IsEmpty(formulaColorItem.Option3Value))
                    {
                        productSelections.Add(formulaColorItem.Option3Value);
                        if (!StringUtils.IsEmpty(formulaColorItem.Option4Value))
                        {
                            productSelections.Add(formulaColorItem.Option4Value);
                        }
                    }
                }
            }

            return productSelections;
        }

        public void VerifyConnectionCreated()
        {
            // A connection is rebuilt only when none exists and an instrument other than
            // None is selected. With None this does nothing.
            if (!_instrumentDriverManager.IsConnectionCreated())
            {
                InstrumentType instrumentType = _settingsWrapper.CurrentlySelectedInstrument;
                if (instrumentType != InstrumentType.None)
                {
                    _instrumentDriverManager.RecreateInstrumentConnection(instrumentType);
                }
            }
        }

        public bool IsCalibrationRequired()
        {
            return _instrumentDriverManager.IsCalibrationRequired();
        }

        /// <summary>
        /// True only after a mixed result has supplied a formula book formula that has not been
        /// cleared since.
        /// </summary>
        public bool IsOptionalFormulaAvailable()
        {
            return _optionalFormulaColorItems.Count > 0;
        }

        /// <summary>
        /// Returns the internal list itself, so the caller sees later rebuilds and any change it
        /// makes alters this model.
        /// </summary>
        public IList<IGeneratedFormulaItem> GetOptionalFormulas()
        {
            return _displayableOptionalFormulas;
        }

        /// <summary>
        /// The key must be a display item from the current optional list; the dictionary indexer
        /// throws KeyNotFoundException for one from an earlier update.
        /// </summary>
        public void SelectOptionalFormulaItem(IGeneratedFormulaItem selectedFormulaItem)
        {
            SelectedFormulaColorItem = _displayableOptionalFormulasToFormulaColorItems[selectedFormulaItem];
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, SelectedFormulaColorItem);
        }

        /// <summary>
        /// Clears the selection and both result sets and raises the update event. It sends no blank
        /// formula and keeps the cost scale factor.
        /// </summary>
        public void Reset()
        {
            SelectedFormulaColorItem = null;
            _displayableFormulasToFormulaColorItems.Clear();
            _formulaColorItemsToOriginalFormulas.Clear();
            _formulaColorItems.Clear();
            _displayableFormulas.Clear();
            _originalFormulaColorItems.Clear();
            ClearOptionalItems();

            GenericEventHandlerHelper.FireEvent(FormulaResultsUpdated);
        }

        public IFormulaColorItem SelectedFormulaColorItem { get; private set; }

        /// <summary>
        /// Searches the map for the display item whose working clone is the selection. Returns null
        /// when nothing is selected, when the selection is the optional item, or when the selected
        /// item dropped out in a rebuild.
        /// </summary>
        public IGeneratedFormulaItem SelectedGeneratedFormulaItem
        {
            get
            {
                return (from displayableFormulasToFormulaColorItem in _displayableFormulasToFormulaColorItems
                        where displayableFormulasToFormulaColorItem.Value == SelectedFormulaColorItem
                        select displayableFormulasToFormulaColorItem.Key).FirstOrDefault();
            }
        }

        /// <summary>
        /// Null when nothing is selected or the selection belongs to the optional set, which uses
        /// its own map below.
        /// </summary>
        public IFormulaColorItem SelectedFormulaColorItemOriginalFormula
        {
            get
            {
                if (SelectedFormulaColorItem == null || !_formulaColorItemsToOriginalFormulas.ContainsKey(SelectedFormulaColorItem))
                {
                    return null;
                }
                return _formulaColorItemsToOriginalFormulas[SelectedFormulaColorItem];
            }
        }

        /// <summary>
        /// Counterpart for the optional set: null unless the selected item is the optional working
        /// clone.
        /// </summary>
        public IFormulaColorItem OptionalSelectedFormulaColorItemOriginalFormula
        {
            get
            {
                if (SelectedFormulaColorItem == null || !_optionalFormulaColorItemsToOriginalFormulas.ContainsKey(SelectedFormulaColorItem))
                {
                    return null;
                }
                return _optionalFormulaColorItemsToOriginalFormulas[SelectedFormulaColorItem];
            }
        }

        /// <summary>
        /// Any selection counts, book and custom formulas included.
        /// </summary>
        public bool IsEditFormulaAllowed
        {
            get { return _settingsWrapper.AllowEditFormulas && IsFormulaSelected(); }
        }

        /// <summary>
        /// Narrower than IsCorrectFormulaVisible in one way: only Formulation and Correction pass.
        /// With only an optional book formula available, the command can be visible but not
        /// allowed. This check does not repeat the database and geometry tests.
        /// </summary>
        public bool IsCorrectFormulaAllowed
        {
            get
            {
                return IsInstrumentSelected() &&
                       IsCorrectableFormulaType() &&
                       _settingsWrapper.AllowCorrectFormulas;
            }
        }

        public bool IsCorrectFormulaVisible
        {
            get
            {
                return IsInstrumentSelected() &&
                       _settingsWrapper.AllowCorrectFormulas &&
                       IsFormulaPaintDatabaseValidForInstrument() &&
                       IsSelectedFormulaGeometryValidForInstrument() &&
                       (IsCorrectableFormulaType() || IsOptionalFormulaAvailable());
            }
        }

        /// <summary>
        /// Passes only for an Interior or Exterior database whose geometry is one the currently
        /// selected instrument supports. A missing part number, or no factory to resolve it, gives
        /// false.
        /// </summary>
        private bool IsFormulaPaintDatabaseValidForInstrument()
        {
            if (SelectedFormulaColorItem == null || SelectedFormulaColorItem.ColorCollectionItem == null || StringUtils.IsEmpty(SelectedFormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber))
                return false;

            IDatabase paintDatabase = GetDisplayedPaintLine(SelectedFormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber);

            if (paintDatabase == null)
                return false;

            if (paintDatabase.Type != EDatabaseType.Interior && paintDatabase.Type != EDatabaseType.Exterior)
                return false; //Mixed and other custom files should not be calibrated and corrected here.

            // Compares the database geometry against each geometry the device supports; one match
            // is enough.
            return InstrumentDriverManager.GetSupportedGeometriesForDevice(_settingsWrapper.CurrentlySelectedInstrument).Any(geometry => paintDatabase.Geometry == geometry);
        }

        /// <summary>
        /// Passes when the stored target reflectances support at least one of the instrument's
        /// geometries.
        /// </summary>
        private bool IsSelectedFormulaGeometryValidForInstrument()
        {
            if (SelectedFormulaColorItem == null || SelectedFormulaColorItem.FormulaFormulationInfo == null)
                return false;

            return InstrumentDriverManager.GetSupportedGeometriesForDevice(_settingsWrapper.CurrentlySelectedInstrument).Any(geometry => SelectedFormulaColorItem.FormulaFormulationInfo.TargetReflectances.IsGeometrySupported(geometry));
        }

        /// <summary>
        /// Write only: nothing is stored, and the value is only passed on to visibility listeners.
        /// </summary>
        public bool IsVisible { set
        {
            GenericEventWithBoolHandlerHelper.FireEvent(FormulaResultsVisibilityChanged, value);
        }}
        /// <summary>
        /// Needs the color harmony setting and LCh values on the selected color.
        /// </summary>
        public bool IsHarmonizeFormulaAllowed
        {
            get
            {
                return _settingsWrapper.ColorHarmony && IsHarmonizableFormula();
            }
        }

        public bool IsHarmonyColorAvailable
        {
            // True when a default color harmony source part number is set.
            get { return !string.IsNullOrEmpty(_settingsWrapper.DefaultColorHarmonySourcePartNumber); }
        }

        public bool IsFormulaSelected()
        {
            return SelectedFormulaColorItem != null;
        }

        /// <summary>
        /// With moreItems the full list is returned. Otherwise it depends on settings:
        /// MenuShowMoreFormulas off gives only the list FirstItemAsList builds from the first item.
        /// On together with MenuShowMoreFormulasAutomatically, it gives the full list. On without
        /// the automatic setting, it again gives the first item only.
        /// </summary>
        public IList<IGeneratedFormulaItem> GetGeneratedFormulas(bool moreItems)
        {
            if (moreItems)
            {
                return _displayableFormulas;
            }

            if (_settingsWrapper.MenuShowMoreFormulas == false)
            {
                return _displayableFormulas.FirstItemAsList();
            }

            if (_settingsWrapper.MenuShowMoreFormulasAutomatically)
            {
                return _displayableFormulas;
            }

            return _displayableFormulas.FirstItemAsList();
        }

        /// <summary>
        /// Counts display items after filtering, so this can be lower than the number of formulas
        /// passed in.
        /// </summary>
        public int GetNumberGeneratedFormulas()
        {
            return _displayableFormulas.Count();
        }

        /// <summary>
        /// An optional formula decides the title first, whatever is selected. Otherwise a selected
        /// Correction gets the corrected title, any other selection gets the plain title, and no
        /// selection gets an empty string.
        /// </summary>
        public string GetFormulaResultsTitle()
        {
            if (GetOptionalFormulas().Count > 0)
            {
                return Strings.SelectFormula;
            }

            if (SelectedFormulaColorItem != null)
            {
                if (SelectedFormulaColorItem.GeneratedFormulaType == EGeneratedFormulaType.Correction)
                {
                    return Strings.SelectCorrectedFormula;
                }
                return Strings.SelectFormula;
            }
            else
            {
                return "";
            }
        }

        public string GetFormulaResultsInstructions()
        {
            if (SelectedFormulaColorItem != null)
            {
                // Only Lookup gets the book text; Correction, CustomFormula and every other type
                // get the formulation instructions.
                switch (SelectedFormulaColorItem.GeneratedFormulaType)
                {
                    case EGeneratedFormulaType.Lookup:
                        return Strings.FormulaBookFormulaResults;
                    default:
                        return Strings.FormulationFormulaResultsInstructions;
                }
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// The item must come from the current main display list; a display item from before the
        /// last rebuild is not a key and throws KeyNotFoundException.
        /// </summary>
        public void SelectGeneratedFormulaItem(IGeneratedFormulaItem selectedFormulaItem)
        {
            SelectedFormulaColorItem = _displayableFormulasToFormulaColorItems[selectedFormulaItem];
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, SelectedFormulaColorItem);
        }

        /// <summary>
        /// The blank item has empty names, a new empty color collection item and a null pigment
        /// list, so SelectedFormulaChanged listeners must accept a null PigmentQuantityList. The
        /// stored selection does not change.
        /// </summary>
        private void FireClearPreviousResult()
        {
            var formula = new FormulaColorItem
            {
                CanSize = string.Empty,
                ColorCollectionItem = new ColorCollectionItem(),
                BaseDisplayName = string.Empty,
                BaseIdentifierName = string.Empty,
                PigmentQuantityList = null
            };

            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, formula);
        }

        /// <summary>
        /// All five optional collections are cleared together so they never disagree.
        /// </summary>
        private void ClearOptionalItems()
        {
            _optionalFormulaColorItems.Clear();
            _originalOptionalFormulaColorItems.Clear();
            _displayableOptionalFormulas.Clear();
            _displayableOptionalFormulasToFormulaColorItems.Clear();
            _optionalFormulaColorItemsToOriginalFormulas.Clear();
        }

        /// <summary>
        /// No DeltaE filter applies here, so the book formula is always shown.
        /// </summary>
        private void UpdateOptionalFormulaColorItems(ICloneable optionalFormula)
        {
            ClearOptionalItems();

            // Two clones are taken: the first is kept as the original and the second, cloned from
            // it, is the working item. Edits go to the working item only.
            var clonedOriginalFormulaColorItem = (IFormulaColorItem) optionalFormula.Clone();
            var clonedFormulaColorItem = (IFormulaColorItem)clonedOriginalFormulaColorItem.Clone();

            _optionalFormulaColorItems.Add(clonedFormulaColorItem);
            _originalOptionalFormulaColorItems.Add(clonedOriginalFormulaColorItem);
            _optionalFormulaColorItemsToOriginalFormulas.Add(clonedFormulaColorItem,
                clonedOriginalFormulaColorItem);

            IDatabase paintLine = GetDisplayedPaintLine(clonedFormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber);
            IList<IPigmentQuantity> pigmentQuantityList = clonedFormulaColorItem.PigmentQuantityList;

            // The scaled volume is what gets priced. For example, CanVolume 1 with a factor of 4
            // passes 4 to GetUnitsPerCan.
            var cost = _formulaCostCalc.GetUnitsPerCan((float)(clonedFormulaColorItem.CanVolume * _costScaleFactor), _settingsWrapper.SelectedPriceBandUnit, Strings.Quart);

            var costStr = _formulaCostCalc.GetCostString(paintLine, pigmentQuantityList.ToList(), cost, Strings.Quart, Strings.Cost, Strings.PriceBand, _costScaleFactor);


            // true marks the display item as coming from the palette search, unlike the main list
            // items.
            IGeneratedFormulaItem generatedFormulaItem = CreateGeneratedFormula(clonedFormulaColorItem, true, costStr);
            _displayableOptionalFormulas.Add(generatedFormulaItem);

            _displayableOptionalFormulasToFormulaColorItems.Add(generatedFormulaItem, clonedFormulaColorItem);
        }

        /// <summary>
        /// Clears all main collections first, so an empty input leaves an empty list. The filter
        /// keeps a Lookup at any DeltaE and other types only below the cutoff. A Formulation with
        /// DeltaE equal to the cutoff is dropped.
        /// </summary>
        private void UpdateFormulaColorItems(IEnumerable<IFormulaColorItem> availableFormulas)
        {
            _formulaColorItems.Clear();
            _originalFormulaColorItems.Clear();
            _displayableFormulas.Clear();
            _displayableFormulasToFormulaColorItems.Clear();
            _formulaColorItemsToOriginalFormulas.Clear();

            foreach (IFormulaColorItem availableFormula in availableFormulas.Where(
                f => f.DeltaE < DalmelorConstants.FormulationDECuttoff ||
                     f.GeneratedFormulaType == EGeneratedFormulaType.Lookup))
            {
                // Same two-clone scheme as for the optional item: the original stays as received
                // and the working clone takes edits.
                var clonedOriginalFormulaColorItem = (IFormulaColorItem)availableFormula.Clone();
                var clonedFormulaColorItem = (IFormulaColorItem)clonedOriginalFormulaColorItem.Clone();

                _formulaColorItems.Add(clonedFormulaColorItem);
                _originalFormulaColorItems.Add(clonedOriginalFormulaColorItem);

                _formulaColorItemsToOriginalFormulas.Add(clonedFormulaColorItem, clonedOriginalFormulaColorItem);

                IDatabase paintLine = GetDisplayedPaintLine(clonedFormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber);
                IList<IPigmentQuantity> pigmentQuantityList = clonedFormulaColorItem.PigmentQuantityList;

                // Uses the current scale factor. After OnFormulaResultsUpdated it is 1.0; after a
                // mixed update or a correction it keeps the last can size factor.
                var cost = _formulaCostCalc.GetUnitsPerCan((float)(clonedFormulaColorItem.CanVolume * _costScaleFactor), _settingsWrapper.SelectedPriceBandUnit, Strings.Quart);

                var costStr = _formulaCostCalc.GetCostString(paintLine, pigmentQuantityList.ToList(), cost, Strings.Quart, Strings.Cost, Strings.PriceBand, _costScaleFactor);

                IGeneratedFormulaItem generatedFormulaItem = CreateGeneratedFormula(clonedFormulaColorItem, false, costStr);
                _displayableFormulas.Add(generatedFormulaItem);

                _displayableFormulasToFormulaColorItems.Add(generatedFormulaItem, clonedFormulaColorItem);
            }
        }

        /// <summary>
        /// Uses the default can result of the formulation. Its pigment quantity objects are added
        /// to a new collection as they are, without cloning, and the match rating becomes the
        /// item's DeltaE.
        /// </summary>
        private static FormulaColorItem CreateFormulaColorItemWithFormula(IFormulaColorItem originalFormulaColorItem, FormulationResult formulationResult, IDelimiters delimiters,
            string colorantFile, ReflectanceSet targetReflectanceSet)
        {
            var pql = new ObservableCollection<IPigmentQuantity>();
            foreach (IPigmentQuantity pq in formulationResult.GetDefaultCanResult().PigmentQuantityList)
            {
                pql.Add(pq);
            }
            return CreateFormulaColorItem(originalFormulaColorItem, delimiters, pql, formulationResult.MatchRating,
                                          formulationResult.PopupMessage,
                                          CreateFormulationInfo(formulationResult.GetDefaultCanResult(), colorantFile,
                                                                formulationResult.PrimaryIlluminant,
                                                                targetReflectanceSet));
        }

        /// <summary>
        /// Base and can size come from the can result and the illuminant from the primary
        /// illuminant. The target reflectances are the ones passed in, not anything from the
        /// mistint.
        /// </summary>
        private static FormulaFormulationInfo CreateFormulationInfo(FormulaCanResult formulaCanResult, string colorantFile,
             EMelbezaIlluminant illum, ReflectanceSet targetReflectance)
        {
            return new FormulaFormulationInfo(colorantFile, formulaCanResult.FormulaBase, illum, formulaCanResult.CanSize, targetReflectance);
        }

        /// <summary>
        /// Every item built here is typed Correction. Can size, base and formulation info come from
        /// the new result. Barcode, color collection and options come from the original, so
        /// GetProductSelections gives the same values on a later correction.
        /// </summary>
        private static FormulaColorItem CreateFormulaColorItem(IFormulaColorItem originalFormulaColorItem, IDelimiters delimiters,
            ObservableCollection<IPigmentQuantity> pql, double deltaE, string popupMessage, FormulaFormulationInfo formulationInfo)
        {
            return new FormulaColorItem
            {
                CanSize = formulationInfo.CanSize.Name,
                CanVolume = formulationInfo.CanSize.Volume,
                Delimiters = delimiters,
                DeltaE = deltaE,
                GeneratedFormulaType = EGeneratedFormulaType.Correction,
                PopupMessage = popupMessage,

                //Use the original color item's settings for everything but the formula
                ColorCollectionItem = (IColorCollectionItem)originalFormulaColorItem.ColorCollectionItem.Clone(),

                FormulaFormulationInfo = formulationInfo,

                BaseDisplayName = formulationInfo.Base.DisplayName,
                BaseIdentifierName = formulationInfo.Base.Name,
                BaseBarcode = originalFormulaColorItem.BaseBarcode,
                PigmentQuantityList = pql,
                Option1Title = originalFormulaColorItem.Option1Title,
                Option2Title = originalFormulaColorItem.Option2Title,
                Option3Title = originalFormulaColorItem.Option3Title,
                Option4Title = originalFormulaColorItem.Option4Title,
                Option1Value = originalFormulaColorItem.Option1Value,
                Option2Value = originalFormulaColorItem.Option2Value,
                Option3Value = originalFormulaColorItem.Option3Value,
                Option4Value = originalFormulaColorItem.Option4Value
            };
        }

        /// <summary>
        /// Rebuilds only the display objects over the existing working items, so edits already made
        /// to those items survive. Book formulas are always kept; for the others only DeltaE below
        /// the cutoff is tested, so an edit that raises DeltaE to the cutoff or above removes the
        /// item from the list. New display objects replace the old ones.
        /// </summary>
        private void UpdateGeneratedFormulaItemList()
        {
            _displayableFormulasToFormulaColorItems.Clear();
            _displayableFormulas.Clear();

            // Goes over all working clones rather than the old display list. An item dropped by an
            // earlier edit shows again once its DeltaE is back under the cutoff.
            foreach (IFormulaColorItem availableFormula in _formulaColorItems)
            {
                if (availableFormula.DeltaE < DalmelorConstants.FormulationDECuttoff ||
                    availableFormula.GeneratedFormulaType == EGeneratedFormulaType.Lookup)
                {
                    IDatabase paintLine = GetDisplayedPaintLine(availableFormula.ColorCollectionItem.PaintDatabasePartNumber);
                    IList<IPigmentQuantity> pigmentQuantityList = availableFormula.PigmentQuantityList;

                    // Uses the stored scale factor, so rebuilt costs match those set by the last
                    // OnCanSizeChange.
                    var cost = _formulaCostCalc.GetUnitsPerCan((float)(availableFormula.CanVolume * _costScaleFactor), _settingsWrapper.SelectedPriceBandUnit, Strings.Quart);

                    var costStr = _formulaCostCalc.GetCostString(paintLine, pigmentQuantityList.ToList(), cost, Strings.Quart, Strings.Cost, Strings.PriceBand, _costScaleFactor);

                    IGeneratedFormulaItem generatedFormulaItem = CreateGeneratedFormula(availableFormula, false, costStr);
                    _displayableFormulas.Add(generatedFormulaItem);

                    // The working clone is reused, not cloned again, so edits already applied and
                    // the original mapping stay valid.
                    _displayableFormulasToFormulaColorItems.Add(generatedFormulaItem, availableFormula);
                }
            }
        }

        private bool IsCorrectableFormulaType()
        {
            if (SelectedFormulaColorItem == null)
                return false;
            EGeneratedFormulaType formulaType = SelectedFormulaColorItem.GeneratedFormulaType;
            // Only Formulation and Correction qualify; Lookup, CustomFormula and any other type
            // give false.
            return formulaType == EGeneratedFormulaType.Formulation || formulaType == EGeneratedFormulaType.Correction;
        }

        private bool IsHarmonizableFormula()
        {
            // Harmony needs LCh values on the selected color; a missing selection or collection
            // item also gives false.
            return SelectedFormulaColorItem != null && SelectedFormulaColorItem.ColorCollectionItem != null
                   && SelectedFormulaColorItem.ColorCollectionItem.LCh != null;
        }

        private bool IsInstrumentSelected()
        {
            // InstrumentType.None means no instrument; every other value counts as selected.
            return _settingsWrapper.CurrentlySelectedInstrument != InstrumentType.None;
        }

        /// <summary>
        /// Returns null when there is no paint line factory. Callers then pass a null database to
        /// the cost calculation.
        /// </summary>
        private IDatabase GetDisplayedPaintLine(string paintLinePartNumber)
        {
            if (_paintLineFactory != null)
            {
                return _paintLineFactory.FindDatabaseForID(paintLinePartNumber);
            }

            return null;
        }

        /// <summary>
        /// isPaletteSearch is true only for the optional book formula.
        /// </summary>
        private static IGeneratedFormulaItem CreateGeneratedFormula(IFormulaColorItem availableFormula, bool isPaletteSearch, string costStr)
        {
            return new GeneratedFormulaItem(availableFormula.DeltaE, GetPigmentList(availableFormula),
                                            availableFormula.PopupMessage, availableFormula.GeneratedFormulaType, isPaletteSearch, costStr);
        }

        private static List<IPigment> GetPigmentList(IFormulaColorItem availableFormula)
        {
            // Makes a new list of the same pigment quantity objects. Each must also be an
            // IPigment, or the cast fails with InvalidCastException when ToList runs.
            return availableFormula.PigmentQuantityList.Cast<IPigment>().ToList();
        }

        /// <summary>
        /// Recomputes cost strings in place on the existing display items. No items are rebuilt and
        /// no event is raised, so lists and selection keep their identity.
        /// </summary>
        public void OnCanSizeChange(double costScaleFactor)
        {
            // Exact equality skips the work when the factor is unchanged.
            if (_costScaleFactor == costScaleFactor)
                return;

            // Stored first so later rebuilds, and the GetCostString calls below, use the new
            // factor.
            _costScaleFactor = costScaleFactor;

            // Main list: for example, a factor of 2 with CanVolume 1 prices 2 units, and the new
            // string is written into the display item's FormulaCost.
            foreach (var displayableFormulasToFormulaColorItem in _displayableFormulasToFormulaColorItems)
            {
                IFormulaColorItem availableFormula = displayableFormulasToFormulaColorItem.Value;
                IDatabase paintLine = GetDisplayedPaintLine(availableFormula.ColorCollectionItem.PaintDatabasePartNumber);
                IList<IPigmentQuantity> pigmentQuantityList = availableFormula.PigmentQuantityList;

                var costInUnitsPerCan = _formulaCostCalc.GetUnitsPerCan((float)(availableFormula.CanVolume * costScaleFactor), _settingsWrapper.SelectedPriceBandUnit, Strings.Quart);

                var costStr = _formulaCostCalc.GetCostString(paintLine, pigmentQuantityList.ToList(), costInUnitsPerCan, Strings.Quart, Strings.Cost, Strings.PriceBand, _costScaleFactor);

                displayableFormulasToFormulaColorItem.Key.FormulaCost = costStr;
            }

            // The optional book formula is repriced the same way, so both lists show costs for the
            // same can size.
            foreach (var displayableFormulasToFormulaColorItem in _displayableOptionalFormulasToFormulaColorItems)
            {
                IFormulaColorItem availableFormula = displayableFormulasToFormulaColorItem.Value;
                IDatabase paintLine = GetDisplayedPaintLine(availableFormula.ColorCollectionItem.PaintDatabasePartNumber);
                IList<IPigmentQuantity> pigmentQuantityList = availableFormula.PigmentQuantityList;

                var costInUnitsPerCan = _formulaCostCalc.GetUnitsPerCan((float)(availableFormula.CanVolume * costScaleFactor), _settingsWrapper.SelectedPriceBandUnit, Strings.Quart);

                var costStr = _formulaCostCalc.GetCostString(paintLine, pigmentQuantityList.ToList(), costInUnitsPerCan, Strings.Quart, Strings.Cost, Strings.PriceBand, _costScaleFactor);
                displayableFormulasToFormulaColorItem.Key.FormulaCost = costStr;
            }
        }
    }
}
