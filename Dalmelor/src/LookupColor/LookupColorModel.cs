/*
 * Runs a stepwise colour lookup: the user searches colour collections, selects a colour, then
 * walks numbered category steps (CurrentCategoryIndex, with 0 as the colour search) until a
 * formula can be generated. Most per-step logic is delegated to the lookup helper, while this
 * class keeps the selected item, the current step and an optional customer-file formula, and
 * raises SelectedFormulaChanged, Reload and RefreshView for the view. GetListOfColorCollections
 * fills both the displayed collection list and the part-number-to-database map, and search,
 * selection and formula generation read both. Which collections are offered depends on the enabled
 * paint lines in settings and on which paint databases support formulation.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using Dalmelor.Capsure;
using Dalmelor.CustomerFiles;
using Dalmelor.Formula;
using Dalmelor.FormulaResults;
using Dalmelor.Navigation;
using Dalmelor.Novice;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;
using StringUtils = SoldaTix.Utility.StringUtils;

namespace Dalmelor.LookupColor
{
    public class LookupColorModel : INavigationModeInitializer, ILookupColorModel, ICustomerFileConsumer
    {
        /// <summary>
        /// Holds the category-step logic; the Helper property hands back this same instance for
        /// every supported database type.
        /// </summary>
        private readonly ILookupColorModelHelper _lookupColorModelHelper;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IFormulaResultsModel _formulaResultsModel;
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly ColorCollectionFactory _colorCollectionFactory;
        private readonly IGalsaRio _galsaRio;

        /// <summary>
        /// Null when nothing is selected; Helper reads its database type, so most step operations
        /// need a selection first.
        /// </summary>
        private IColorCollectionItem _selectedItem;
        /// <summary>
        /// Set only by LoadCustomerFile; any choice made through SetSelectedChoiceForOption, and
        /// any new selection, clears it.
        /// </summary>
        private IFormulaColorItem _customerFileColorItem;

        private readonly ObservableCollection<IColorCollectionItem> _filteredColorItems;
        /// <summary>
        /// Filled from all collections, unfiltered, by GetListOfColorCollections; when several
        /// collections share a part number, the first one wins.
        /// </summary>
        private readonly Dictionary<string, IDatabase> _partNumberToColorCollectionDatabases;
        /// <summary>
        /// This same instance is returned to callers, so clearing and refilling it updates bound
        /// views in place.
        /// </summary>
        private readonly ObservableCollection<ColorCollectionListItem> _colorCollectionList;

        #region Events
        public event UpdateSelectedFormulaDelegate SelectedFormulaChanged;
        public event GenericEventHandler Reload;
        public event GenericEventHandler RefreshView;
        /// <summary>
        /// The index in effect before the last increment, restored by
        /// ResetToLastValidCategoryIndex.
        /// </summary>
        private int _lastValidCategoryIndex;
        /// <summary>
        /// Snapshot of the settings flag, taken only in InitializeNavigationMode and not re-read
        /// afterwards.
        /// </summary>
        private bool _isCrossPaintLinesLookup;

        #endregion

        public LookupColorModel(IDaoFactory daoFactory, ColorCollectionFactory colorCollectionFactory,
            ILookupColorModelHelper lookupColorModelHelper, ISettingsWrapper settingsWrapper,
            IFormulaResultsModel formulaResultsModel, IPaintLineFactory paintLineFactory)
        {
            _colorCollectionFactory = colorCollectionFactory;
            _lookupColorModelHelper = lookupColorModelHelper;
            _settingsWrapper = settingsWrapper;
            _formulaResultsModel = formulaResultsModel;
            _paintLineFactory = paintLineFactory;
            _galsaRio = daoFactory.CreateGalsaRio(true);

            _filteredColorItems = new ObservableCollection<IColorCollectionItem>();
            // A stand-alone entry meaning "every collection"; GetColorsForCurrentColorCollection
            // detects it with Equals.
            AllColorCollectionListItem = new ColorCollectionListItem {CollectionName = Strings.AllColorCollections};

            _partNumberToColorCollectionDatabases = new Dictionary<string, IDatabase>();
            _colorCollectionList = new ObservableCollection<ColorCollectionListItem>();

            // Runs last because ResetModel clears _filteredColorItems and assigns
            // AllColorCollectionListItem, so both must already exist.
            ResetModel();
        }

        /// <summary>
        /// Returns to step 0 with all collections chosen and nothing selected, and resets the
        /// helper's options and the formula results.
        /// </summary>
        private void ResetModel()
        {
            _filteredColorItems.Clear();
            _lookupColorModelHelper.ResetAvailableOptionList();
            _lookupColorModelHelper.ResetModel();
            _formulaResultsModel.Reset();
            CurrentCategoryIndex = 0;
            SelectedColorCollection = AllColorCollectionListItem;
            _selectedItem = null;
            _customerFileColorItem = null;
        }

        private void ClearCustomerFileFormula()
        {
            _customerFileColorItem = null;
        }

        #region ILookupColorModel members
        public void InitializeNavigationMode()
        {
            ResetModel();
            FireNoSelectionSelectedColorItemChanged();
            GenericEventHandlerHelper.FireEvent(Reload);
            // This is read after Reload fires, so Reload handlers still see the previous value of
            // the flag.
            _isCrossPaintLinesLookup = _settingsWrapper.IsCrossPaintLinesLookup;
        }

        public ColorCollectionListItem AllColorCollectionListItem { get; private set; }

        public ColorCollectionListItem SelectedColorCollection { get; set; }

        /// <summary>
        /// Matches case-insensitive substrings against name, number or barcode; the barcode is
        /// tested only when it is non-empty. Example: filter "RED" matches a name "Barn Red" or a
        /// number "red-12". Each match is copied into a new item with can size, volume and product
        /// blanked.
        /// </summary>
        public void SearchColorCollectionItems(string searchFilter)
        {
            _filteredColorItems.Clear();
            var colorItems = GetColorsForCurrentColorCollection();
            var lowerCaseSearchFilter = searchFilter.ToLower();

            var filteredColorItems = colorItems.Where(c => c.Name.ToLower().Contains(lowerCaseSearchFilter) ||
                                                            c.Number.ToLower().Contains(lowerCaseSearchFilter) ||
                                                            (!StringUtils.IsEmpty(c.BarCode) &&
                                                            c.BarCode.ToLower().Contains(lowerCaseSearchFilter)));

            foreach (var c in filteredColorItems)
            {
                _filteredColorItems.Add(new ColorCollectionItem
                                            {
                                                Name = c.Name,
                                                Number = c.Number,
                                                Color = c.Color,
                                                LCh = c.LCh,
                                                HexColor = c.Color == Color.Empty ? ColorTranslator.ToHtml(Color.White) : ColorTranslator.ToHtml(c.Color),
                                                ColorSwatchVisible = ColorCollectionItem.GetColorSwatchVisibility(c.Color),
                                                ColorCollection = c.ColorCollection,
                                                ColorCollectionPartNumber = c.ColorCollectionPartNumber,
                                                ColorCollectionDatabaseType = c.ColorCollectionDatabaseType,
                                                PaintDatabase = GetPaintDatabaseForColorCollectionItem(c),
                                                PaintDatabasePartNumber = GetPaintDatabasePartNumberForColorCollectionItem(c),
                                                CanSize = string.Empty,
                                                CanVolume = 0,
                                                Product = string.Empty,
                                                ReflectanceSet = c.Reflectances

                                            });
            }
        }

        /// <summary>
        /// A colour-collection item uses its own collection name, a paint-line item uses the name
        /// of the database mapped from its part number, and any other type gets an empty string.
        /// For a paint-line item, an unmapped part number makes the dictionary indexer throw.
        /// </summary>
        private string GetPaintDatabaseForColorCollectionItem(IColorItem colorItem)
        {
            if (colorItem.ColorCollectionDatabaseType == EDatabaseType.ColorCollection)
            {
                return colorItem.ColorCollection;
            }
            if (colorItem.ColorCollectionDatabaseType == EDatabaseType.PaintLine)
            {
                var paintDatabase = GetColorCollectionDatabaseForPartNumber(colorItem.ColorCollectionPartNumber);
                return paintDatabase.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Only colour-collection and paint-line items keep their part number; custom and other
        /// types get an empty string.
        /// </summary>
        private static string GetPaintDatabasePartNumberForColorCollectionItem(IColorItem colorItem)
        {
            if (colorItem.ColorCollectionDatabaseType == EDatabaseType.ColorCollection ||
                colorItem.ColorCollectionDatabaseType == EDatabaseType.PaintLine)
            {
                return colorItem.ColorCollectionPartNumber;
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces the contents of the existing collection rather than the collection itself, so
        /// views bound to FilteredColorCollectionItems keep working.
        /// </summary>
        public void UpdateFilteredColorCollectionItems(List<IColorCollectionItem> collectionItems)
        {
            _filteredColorItems.Clear();
            foreach(IColorCollectionItem item in collectionItems)
            {
                _filteredColorItems.Add(item);
            }
        }

        public ObservableCollection<IColorCollectionItem> FilteredColorCollectionItems
        {
            get { return _filteredColorItems; }
        }

        public void OnCanSizeChanged(string canSize)
        {
            // Skips the helper when nothing is selected, because Helper needs _selectedItem.
            if (!string.IsNullOrEmpty(canSize) && _selectedItem != null)
            {
                Helper.SetCanSize(canSize);
            }
        }

        /// <summary>
        /// True only when cross-paint-line lookup was enabled at the last InitializeNavigationMode,
        /// an item is selected, and that item has reflectance data.
        /// </summary>
        public bool IsEFBCrossLinked
        {
            get { return _isCrossPaintLinesLookup && _selectedItem != null && _selectedItem.ReflectanceSet != null; }
        }

        /// <summary>
        /// Stores the item, hands it and its mapped database to the helper, clears step 0, and then
        /// may preselect step 1. Example: a colour-collection item that is not cross-linked gets
        /// step 1 set to its PaintDatabase, and CurrentCategoryIndex becomes 1.
        /// </summary>
        public void SelectFilteredColorCollectionItem(IColorCollectionItem colorCollectionItem)
        {
            ClearCustomerFileFormula();
            _selectedItem = colorCollectionItem;

            Helper.IsEFBCrossLinked = IsEFBCrossLinked;
            Helper.SelectColorCollectionItem(colorCollectionItem, GetColorCollectionDatabaseForPartNumber(colorCollectionItem.ColorCollectionPartNumber));

            // SetSelectedChoiceForOption also resets formula results and raises
            // SelectedFormulaChanged, so one selection can raise that event several times before
            // the final one below.
            SetSelectedChoiceForOption(0, string.Empty);
            if (colorCollectionItem.ColorCollectionDatabaseType == EDatabaseType.ColorCollection &&
                !IsEFBCrossLinked)
            {
                SetSelectedChoiceForOption(1, colorCollectionItem.PaintDatabase);
                CurrentCategoryIndex = 1;
            }
            // A paint-line item is preselected only if its part number is in the enabled paint
            // lines; otherwise CurrentCategoryIndex is left as it was.
            if (colorCollectionItem.ColorCollectionDatabaseType == EDatabaseType.PaintLine &&
                IsPaintLineEnabledForSelection &&
                !IsEFBCrossLinked)
            {
                SetSelectedChoiceForOption(1, colorCollectionItem.PaintDatabase);
                CurrentCategoryIndex = 1;
            }
            FireSelectedColorItemChanged(_selectedItem);
        }

        private ILookupColorModelHelper Helper
        {
            get
            {
                // Reading _selectedItem here means any caller of Helper needs a selected item.
                switch (_selectedItem.ColorCollectionDatabaseType)
                {
                    case EDatabaseType.ColorCollection:
                    case EDatabaseType.Custom:
                    case EDatabaseType.PaintLine:
                        return _lookupColorModelHelper;
                    // Any database type other than the three above throws, so only those three can
                    // reach the helper.
                    default:
                        throw new Exception(
                            "LookupColorModel:Helper - Something is very wrong. Please call Alex for assistance");
                }
            }
        }

        /// <summary>
        /// Does the same as InitializeNavigationMode without firing Reload or re-reading the
        /// cross-paint-line setting.
        /// </summary>
        public void ClearSelections()
        {
            ResetModel();
            FireNoSelectionSelectedColorItemChanged();
        }

        public bool FormulaSelected
        {
            // A loaded customer file counts as a selected formula even when the results model has
            // no selection.
            get { return CustomerFileFormulaSelected || _formulaResultsModel.IsFormulaSelected(); }
        }

        public bool CustomerFileFormulaSelected
        {
            get { return _customerFileColorItem != null; }
        }

        public bool FormulaResultsVisible
        {
            set { _formulaResultsModel.IsVisible = value; }
        }

        /// <summary>
        /// The database passed here can be null when the selected item's part number is null or not
        /// in the map.
        /// </summary>
        public void GeneratedFormulas()
        {
            Helper.GenerateFormulas(GetSelectedColorCollection(), _selectedItem);
        }

        public bool IsCategoryLastOption()
        {
            return Helper.IsLastCategory(CurrentCategoryIndex);
        }

        public bool IsSearchColorModeActive()
        {
            // Step 0 is the colour search, so index 0 means search mode.
            return CurrentCategoryIndex == 0;
        }

        public ObservableCollection<ColorCollectionListItem> GetListOfColorCollections()
        {
            // Clears the list in place so the instance already returned to callers stays current.
            _colorCollectionList.Clear();

            var sortedColorCollections = _colorCollectionFactory.GetSortedColorCollections();
            var colorListForSelections = FilterColorCollectionsBasedOnAvailablePaintDatabases(sortedColorCollections).ToList();
            
            _partNumberToColorCollectionDatabases.Clear();

            foreach (var collection in colorListForSelections)
            {
                _colorCollectionList.Add(collection);
            }
            // The map covers every collection, including ones filtered out of the displayed list,
            // so items from hidden collections still resolve.
            foreach (var collection in _colorCollectionFactory.GetAllColorCollectionsUnfilteredUnSorted())
            {
                if (!_partNumberToColorCollectionDatabases.ContainsKey(collection.Part))
                {
                    _partNumberToColorCollectionDatabases.Add(collection.Part, collection.Database);
                }
            }
            return _colorCollectionList;
        }

        /// <summary>
        /// Matches a Capsure measurement against the filtered, supported collections by
        /// case-insensitive fandeck name or linked fandeck GUID. With no match it selects the
        /// all-collections item and returns false. With one match it selects that collection. With
        /// two or more matches it falls back to the all-collections item but still returns true.
        /// </summary>
        public bool SetSelectedColorCollectionListItemForCapsureMeasurementValue(CapsureMeasurement capsureMeasurement)
        {
            var sortedColorCollections = _colorCollectionFactory.GetSortedColorCollections();
            var colorListForSelections = FilterColorCollectionsBasedOnAvailablePaintDatabases(sortedColorCollections);

            var numberOfFandeckMatches = 0;

            foreach (var collection in colorListForSelections.Where(collection => SupportsCapsure(collection)))
            {
                if (StringUtils.EqualsIgnoreCase(capsureMeasurement.FandeckName, collection.CollectionName) ||
                    collection.Database.LinkedCapsureFandecks.Contains(capsureMeasurement.FandeckGuid))
                {
                    numberOfFandeckMatches++;
                    SelectedColorCollection = collection;
                }
            }
            if (numberOfFandeckMatches == 0)
            {
                SelectedColorCollection = AllColorCollectionListItem;
                return false;
            }
            if (numberOfFandeckMatches > 1)
            {
                SelectedColorCollection = AllColorCollectionListItem;
            }

            return true;
        }

        /// <summary>
        /// Accepts the same three database types that Helper accepts.
        /// </summary>
        private static bool SupportsCapsure(ColorCollectionListItem collection)
        {
            switch (collection.Database.Type)
            {
                case EDatabaseType.ColorCollection:
                case EDatabaseType.Custom:
                case EDatabaseType.PaintLine:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// When some paint database supports formulation, all non-paint-line collections are kept.
        /// Otherwise only colour collections and enabled paint lines are kept, so custom and other
        /// types drop out.
        /// </summary>
        private IEnumerable<ColorCollectionListItem> FilterColorCollectionsBasedOnAvailablePaintDatabases(IEnumerable<ColorCollectionListItem> sortedColorCollections)
        {
            if (AreAnyPaintDatabasesAvailable())
                return FilterColorCollectionsForPaintLineGeometry(sortedColorCollections);
            
            return sortedColorCollections.Where(collection => collection.Database.Type == EDatabaseType.ColorCollection ||
                                                              IsEnabledPaintLine(collection));
        }

        private IEnumerable<ColorCollectionListItem> FilterColorCollectionsForPaintLineGeometry(IEnumerable<ColorCollectionListItem> sortedColorCollections)
        {
            // The Where is deferred, so the formulation check reruns each time Any enumerates it
            // for a paint-line collection.
            var availablePaintLinesForFormulation = _paintLineFactory.GetSortedPaintLines().Where(paintLine => IsSupportedForFormulation(paintLine));

            // A paint-line collection is kept if it is enabled or if some formulatable paint line
            // shares its geometry.
            return sortedColorCollections.Where(colorCollection => colorCollection.Database.Type != EDatabaseType.PaintLine ||
                                                                    IsEnabledPaintLine(colorCollection) ||
                                                                    availablePaintLinesForFormulation.Any(paintLine => colorCollection.Database.Geometry == paintLine.Geometry));
        }

        private bool IsSupportedForFormulation(IDatabase paintLine)
        {
            // && binds tighter than ||, so Paint databases always qualify, while PaintLine
            // databases qualify only when the service reports formulation support.
            return paintLine.Type == EDatabaseType.Paint ||
                   paintLine.Type == EDatabaseType.PaintLine && _galsaRio.PaintLineSupportsFormulation(paintLine);
        }

        private bool IsEnabledPaintLine(ColorCollectionListItem collection)
        {
            IEnumerable<string> paintlines = _settingsWrapper.EnabledPaintLines.Cast<string>();
            // The part number must equal an enabled entry exactly, using case-sensitive string
            // Equals.
            return collection.Database.Type == EDatabaseType.PaintLine && paintlines.Any(paintLine => collection.Part.Equals(paintLine));
        }

        private bool AreAnyPaintDatabasesAvailable()
        {
            return _paintLineFactory.GetSortedPaintLines().Any(paintLine => IsSupportedForFormulation(paintLine));
        }
        
        /// <summary>
        /// With no selection only the first category is offered. Otherwise the helper's categories
        /// follow it, and when a customer file is loaded, entry 1 is replaced by the Rematch
        /// string.
        /// </summary>
        public ObservableCollection<string> GetAvailableCategories()
        {
            if (_selectedItem == null)
            {
                return new ObservableCollection<string> { FirstCategoryName };
            }

            var categories = new SmartObservableCollection<string> { FirstCategoryName };
            categories.AddRange(Helper.GetAvailableCategories());
            if (categories.Count > 1 && CustomerFileFormulaSelected)
            {
                categories[1] = Strings.Rematch;
            }
            return categories;
        }

        private string FirstCategoryName
        {
            get { return CustomerFileFormulaSelected ? Strings.ColorLookup : Strings.Color; }
        }

        public int CurrentCategoryIndex { get; set; }

        /// <summary>
        /// Saves the current index, then moves forward one step. With a selection, it may skip an
        /// auto base step and then an auto illuminant step, each filled with its auto choice,
        /// before reloading the helper's options. Example: from 1, if step 2 is the base step and
        /// auto base is on, the index becomes 3; if step 3 is the illuminant step and auto
        /// illuminant is on, it becomes 4. With no next step, it jumps to the formula state
        /// instead.
        /// </summary>
        public void IncrementCurrentCategoryIndex()
        {
            if (HasNextOption())
            {
                _lastValidCategoryIndex = CurrentCategoryIndex;
                ++CurrentCategoryIndex;

                if(_selectedItem != null)
                {
                    // Order matters: the base check looks at the freshly advanced index, and the
                    // illuminant check looks at whatever index follows it.
                    if(AutoIncrementForAutoBaseSelection())
                    {
                        ++CurrentCategoryIndex;
                    }

                    if(AutoIncrementForAutoIlluminantSelection())
                    {
                        ++CurrentCategoryIndex;
                    }

                    Helper.ReloadAvailableOptionList();
                }
            }
            else
            {
                SetFormulaSelected();
            }
        }

        /// <summary>
        /// Only one step of history is kept, so calling this twice does not go back further.
        /// </summary>
        public void ResetToLastValidCategoryIndex()
        {
            CurrentCategoryIndex = _lastValidCategoryIndex;
        }

        private bool AutoIncrementForAutoBaseSelection()
        {
            if (_settingsWrapper.UseAutoBaseSelection &&
                Helper.IsBaseSelectionStep(CurrentCategoryIndex))
            {
                Helper.SetSelectedChoiceForOption(CurrentCategoryIndex, Strings.AutoBaseSelect);
                return true;
            }
            return false;
        }

        private bool AutoIncrementForAutoIlluminantSelection()
        {
            if (_settingsWrapper.UseAutoIlluminantSelection &&
                Helper.IsIlluminantSelectionStep(CurrentCategoryIndex))
            {
                Helper.SetSelectedChoiceForOption(CurrentCategoryIndex, Strings.AutoIlluminantSelect);
                return true;
            }
            return false;
        }

        private void SetFormulaSelected()
        {
            // The formula state is an index equal to the number of category selections, one past
            // the last selection.
            CurrentCategoryIndex = Helper.GetCategorySelections().Count;
        }

        /// <summary>
        /// While the helper already holds selections beyond the current index, it keeps advancing;
        /// each pass raises the index, so the loop ends. If the helper then has enough for a
        /// formula, it enters the formula state and returns true; otherwise it notifies listeners
        /// and returns false.
        /// </summary>
        public bool AdvanceToFinalCategoryIfPossible()
        {
            while (Helper.GetCategorySelections().Count > CurrentCategoryIndex && HasNextOption())
            {
                IncrementCurrentCategoryIndex();
            }

            if(Helper.HasEnoughForFormula())
            {
                SetFormulaSelected();
                return true;
            }

            FireSelectedOptionsChanged();
            return false;
        }

        public string GetInstructionsForCategory(int selectedCategoryIndex)
        {
            // An invalid index returns an empty string instead of going to the helper, and the
            // title lookup below does the same.
            if (!Helper.IsInvalidCategoryIndex(selectedCategoryIndex))
            {
                return Helper.GetInstructionsForCategory(selectedCategoryIndex);
            }
            return string.Empty;
        }

        public string GetTitleForCategory(int selectedCategoryIndex)
        {
            if (!Helper.IsInvalidCategoryIndex(selectedCategoryIndex))
            {
                return Helper.GetTitleForSelectedCategory(selectedCategoryIndex);
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike the instruction and title lookups, this passes the index to the helper without
        /// checking it.
        /// </summary>
        public ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex)
        {
            return Helper.GetChoicesForCategory(selectedCategoryIndex);
        }

        public string GetSelectedChoiceForOption(int selectedOptionIndex)
        {
            return Helper.GetSelectedChoiceForOption(selectedOptionIndex);
        }

        /// <summary>
        /// Any choice made here drops a loaded customer-file formula and clears generated results
        /// before listeners are told.
        /// </summary>
        public void SetSelectedChoiceForOption(int selectedOptionIndex, string selectedChoice)
        {
            ClearCustomerFileFormula();

            Helper.SetSelectedChoiceForOption(selectedOptionIndex, selectedChoice);
            _formulaResultsModel.Reset();
            FireSelectedOptionsChanged();
        }

        private bool HasNextOption()
        {
            // With nothing selected this always reports a next step, so an increment then just
            // moves the index without touching the helper.
            return _selectedItem == null || Helper.HasNextCategory(CurrentCategoryIndex);
        }

        /// <summary>
        /// For the all-collections item, it joins the colours of every displayed collection that
        /// has a database; otherwise it reads only the chosen collection.
        /// </summary>
        private IEnumerable<IColorItem> GetColorsForCurrentColorCollection()
        {
            if (SelectedColorCollection.Equals(AllColorCollectionListItem))
            {
                var colorList = new List<IColorItem>();

                foreach (var collection in _colorCollectionList.Where(collection => collection.Database != null))
                {
                    colorList.AddRange(_galsaRio.GetColorsItemsForColorCollection(
                        collection.Database, collection.CollectionName));
                }

                return colorList;
            }
            return _galsaRio.GetColorsItemsForColorCollection(SelectedColorCollection.Database, SelectedColorCollection.CollectionName);
        }

        private void FireNoSelectionSelectedColorItemChanged()
        {
            // An empty ColorCollectionItem stands for "no selection" to listeners of
            // SelectedFormulaChanged.
            var noSelectionItem = new FormulaColorItem
            {
                CanSize = string.Empty,
                ColorCollectionItem = new ColorCollectionItem(),
                BaseDisplayName = string.Empty,
                BaseIdentifierName = string.Empty,
                PigmentQuantityList = null
            };

            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, noSelectionItem);
        }

        private void FireSelectedColorItemChanged(IColorCollectionItem colorCollectionItem)
        {
            var formulaColorItem = new FormulaColorItem
            {
                CanSize = string.Empty,
                ColorCollectionItem = colorCollectionItem,
                BaseDisplayName = string.Empty,
                BaseIdentifierName = string.Empty, 
                PigmentQuantityList = null
            };

            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, formulaColorItem);
        }

        private void FireSelectedOptionsChanged()
        {
            // Goes through Helper, so this needs a selected item.
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, Helper.CreateFormulaColorItem(_selectedItem));
        }

        /// <summary>
        /// With no selection it returns the chosen collection's database; otherwise it returns the
        /// mapped database, or null when the part number is null or unmapped.
        /// </summary>
        private IDatabase GetSelectedColorCollection()
        {
            if (_selectedItem == null)
            {
                return SelectedColorCollection.Database;
            }

            if (_selectedItem.ColorCollectionPartNumber != null &&_partNumberToColorCollectionDatabases.ContainsKey(_selectedItem.ColorCollectionPartNumber))
            {
                return _partNumberToColorCollectionDatabases[_selectedItem.ColorCollectionPartNumber];
            }
            return null;
        }

        private IDatabase GetColorCollectionDatabaseForPartNumber(string partNumber)
        {
            // The dictionary indexer throws for an unknown part number, and also for a null one.
            return _partNumberToColorCollectionDatabases[partNumber];
        }

        public void UpdatedGeneratedFormulaItems()
        {
            _formulaResultsModel.OnFormulaResultsUpdated(Helper.GetGeneratedFormulas(_selectedItem));
        }

        public void ResetGeneratedFormulaInformation()
        {
            _formulaResultsModel.Reset();
            FireSelectedOptionsChanged();
        }

        /// <summary>
        /// Resets the model and keeps the file's item. With measurement data, the target
        /// reflectances become a custom item, that item becomes the selection, step 0 is cleared,
        /// options reload and the index moves to 2. Without measurement data, nothing is selected
        /// and the index moves to 1. RefreshView fires in both cases.
        /// </summary>
        public void LoadCustomerFile(IFormulaColorItem customerFileFormulaColorItem)
        {
            ResetModel();
            _customerFileColorItem = customerFileFormulaColorItem;
            if (CustomerFilesHelper.HasMeasurementData(customerFileFormulaColorItem))
            {
                _lookupColorModelHelper.SelectCustomColorCollectionItem(customerFileFormulaColorItem.FormulaFormulationInfo.TargetReflectances);
                _selectedItem = customerFileFormulaColorItem.ColorCollectionItem;
                // Forcing the Custom type changes the file's own item and makes it acceptable to
                // Helper.
                _selectedItem.ColorCollectionDatabaseType = EDatabaseType.Custom;
                // Calls the helper directly rather than SetSelectedChoiceForOption, so
                // _customerFileColorItem is not cleared.
                Helper.SetSelectedChoiceForOption(0, string.Empty);
                Helper.ReloadAvailableOptionList();
                CurrentCategoryIndex = 2;
            }
            else
            {
                CurrentCategoryIndex = 1;
            }
            GenericEventHandlerHelper.FireEvent(RefreshView);
        }

        #endregion

        public CapsureMeasurement CapsureMeasurementValue { get; set; }

        public void OnCapsureMeasurementSelected(CapsureMeasurement capsureMeasurement)
        {
            // Stored before Reload fires so that Reload handlers can read the new measurement.
            CapsureMeasurementValue = capsureMeasurement;
            GenericEventHandlerHelper.FireEvent(Reload);
        }

        public bool IsFormBook
        {
            get
            {
                return _selectedItem != null && _selectedItem.ColorCollectionDatabaseType == EDatabaseType.ColorCollection;
            }
        }

        public bool IsPaintLine
        {
            get
            {
                return _selectedItem != null && _selectedItem.ColorCollectionDatabaseType == EDatabaseType.PaintLine;
            }
        }

        public bool IsPaintLineEnabledForSelection
        {
            get
            {
                // Compares the selected part number exactly against each enabled paint line; it
                // expects an item with a part number to be selected.
                return _settingsWrapper.EnabledPaintLines.Cast<string>().Any(paintLine => _selectedItem.ColorCollectionPartNumber.Equals(paintLine));
            }
        }

        public void ResetLastSelectedItem()
        {
        }

        public void AdjustCategoryIndexByPaintLineOffset(int paintLineVisibleOffset)
        {
            // Adds the offset as given, so a negative offset moves the index back.
            CurrentCategoryIndex += paintLineVisibleOffset;
        }
    }
}
