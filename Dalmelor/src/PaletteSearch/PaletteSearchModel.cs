/*
 * Drives a palette search that turns a color measurement into matching palette colors and then
 * into formulas. A measurement can come from an instrument, a customer file, a rematch, or a
 * Capsure Lab/ARGB record. It is stored as reflectances, Lab, RGB, LCh, gloss and geometries.
 * PerformPaletteSearch matches that Lab against color collections, filtered first by enabled paint
 * lines and then by geometry. The user then steps through numbered categories: 0 is measure, 1 is
 * search, then formula-book or auto-formulation options. An optional linked paint line step and
 * palette formulation categories follow, each routed to its helper by index arithmetic. ResetModel
 * returns every piece of that shared state to its start values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using Dalmelor.CustomerFiles;
using Dalmelor.FormulaResults;
using Dalmelor.LookupColor;
using Dalmelor.Navigation;
using SoldaTix;
using GalsaRio;
using Dalmelor.MeasureColor;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using ColorLibWrapper.ColorMath16;
using GalsaRio.CustomerFiles;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.Capsure;
using Dalmelor.Properties;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using SoldaTix.CanSizes;
using SoldaTix.Linking;
using SoldaTix.ProductLinks;
using SoldaTix.Utility;
using SoldaTix.Paint;
using SoldaTix.Formulation;
using SoldaTix.MVVM;
using Dalmelor.Formula;
using Dalmelor.Novice;
using SoldaTix.ProductOptions;

namespace Dalmelor.PaletteSearch
{
    /// <summary>
    /// Category indices are shared across several owners: the categories object, whichever lookup
    /// helper the Helper property returns, a linked paint line step and the palette formulation
    /// helper, so every index-taking method first routes the index to one of them.
    /// </summary>
    public class PaletteSearchModel : IPaletteSearchModel, INavigationModeInitializer, ICustomerFileConsumer, IRematchConsumer
    {
        /// <summary>
        /// The four public static factory delegates are read by the constructor, so assigning a
        /// different delegate changes what every later-constructed model builds; the first three
        /// create the categories, databases and palette search objects it keeps.
        /// </summary>
        public static CategoriesDelegate CreateCategories = formulaBookModelHelper => new Categories(formulaBookModelHelper);

        public static OptionsDelegate CreateOptions = formulaBookModelHelper => new Options(formulaBookModelHelper);

        public static DatabasesDelegate CreateDatabases = (colorCollectionFactory, linker) => new Databases(colorCollectionFactory, linker);

        public static PaletteSearchDelegate CreatePaletteSearch = (daoFactory, linker, colorLib, colorLib16, settingsWrapper, paletteSearchHelper) => 
                                                                            new PaletteSearch(daoFactory, linker, colorLib, colorLib16, settingsWrapper, paletteSearchHelper);

        public event GenericEventHandler Reload;
        public event GenericEventHandler RefreshViewForCustomerFileLoaded;
        public event GenericEventHandler MeasurementCompleted;

        /// <summary>
        /// Replaced wholesale by PerformPaletteSearch and reset to an empty list, not null, by
        /// ResetModel.
        /// </summary>
        public virtual List<IColorCollectionItem> Results { get; set; }
        private readonly ICategories _categories;
        private readonly ColorLib _colorLib;
        private readonly IPaletteSearchHelper _paletteSearchHelper;
        private readonly ILookupColorModelHelper _formulaBookModelHelper;
        private readonly ILookupColorModelHelper _autoFormulationModelHelper;
        private readonly IFormulaResultsModel _formulaResultsModel;
        private readonly IColorMath _colorMath;
        private readonly IDatabases _databases;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly ReflectanceSetFactory _reflectanceSetFactory;
        private readonly IPaletteFormulationHelper _paletteFormulationHelper;
        /// <summary>
        /// Captured once from Strings.CustomColor at construction and used as the name of every
        /// custom-color item this model builds.
        /// </summary>
        private readonly string _customColorString;
        private readonly IPaletteSearch _paletteSearch;
        /// <summary>
        /// Backing field of Measurement; GeneratedFormulas passes it straight to the formulation
        /// helpers, bypassing the property.
        /// </summary>
        private ReflectanceSet _measurementRefls;
        private Color _measurementRGB;
        private LCh _measurementLCh;
        private GlossValue _measuredGloss;
        /// <summary>
        /// Passed to the formulation helpers when linked paint lines are looked up and loaded;
        /// empty after a reset and fixed to 0/45 in Capsure mode.
        /// </summary>
        private IEnumerable<EGeometry> _supportedMeasurementGeometries;
        private EGeometry _measuredNativeGeometry;
        /// <summary>
        /// Non-null exactly while a customer file formula is loaded; CustomerFileFormulaSelected
        /// and the category labels depend on it.
        /// </summary>
        private IFormulaColorItem _customerFileColorItem;
        /// <summary>
        /// The color collection item the option steps work on; it is either a searched item or, in
        /// auto-formulation mode, a placeholder built from the measured color.
        /// </summary>
        private IColorCollectionItem _selectedItem;
        private readonly List<string> _availableLightingConditions;
        private EPaletteSearchIllumiantSelection _illuminantSelection;
        /// <summary>
        /// Null means there is no paint line step; LoadFormulationOptions sets it only when more
        /// than one linked paint line is valid, and that shifts formulation category indices by
        /// one.
        /// </summary>
        private IList<ILinkProductResult> _availableLinkedPaintLines;
        private ILinkProductResult _selectedAvailablePaintLine;
        /// <summary>
        /// Chooses which lookup helper the Helper property returns, so it must be set before any
        /// Helper call that should reach the auto-formulation helper.
        /// </summary>
        private Boolean _isAutoFormulationModeActive;
        
        public bool IsCapsureSearchMode { get; private set; }

        public Action CapsurePaletteSearch { get; set; }

        /// <summary>
        /// Fields read by ResetModel are assigned before it runs at the end, including the formula
        /// results model, both helpers and AllColorCollectionListItem, which ResetModel makes the
        /// selected collection.
        /// </summary>
        public PaletteSearchModel(IDaoFactory daoFactory, ColorCollectionFactory colorCollectionFactory, ILinker linker, ColorLib colorLib, IPaletteSearchHelper paletteSearchHelper, ILookupColorModelHelper formulaBookModelHelper, ILookupColorModelHelper autoFormulationModelHelper, IFormulaResultsModel formulaResultsModel, ISettingsWrapper settingsWrapper, ReflectanceSetFactory reflectanceSetFactory, IPaletteFormulationHelper paletteFormulationHelper)
        {
            _categories = CreateCategories(formulaBookModelHelper);
            _colorLib = colorLib;
            _colorMath = new ColorMath();
            _paletteSearchHelper = paletteSearchHelper;
            _settingsWrapper = settingsWrapper;
            _reflectanceSetFactory = reflectanceSetFactory;
            _paletteFormulationHelper = paletteFormulationHelper;
            _databases = CreateDatabases(colorCollectionFactory, linker);
            _formulaBookModelHelper = formulaBookModelHelper;
            _autoFormulationModelHelper = autoFormulationModelHelper;
            _formulaResultsModel = formulaResultsModel;
            _availableLightingConditions = new List<string> { Strings.Daylight, Strings.Incandescent, Strings.Fluorescent };
            AllColorCollectionListItem = new ColorCollectionListItem { CollectionName = Strings.AllColorCollections };
            // _colorMath is assigned above and passed as the 16-value color math argument, so the
            // palette search and LoadRematch use the same instance.
            _paletteSearch = CreatePaletteSearch(daoFactory, linker, colorLib, _colorMath, settingsWrapper, _paletteSearchHelper);
            _customColorString = Strings.CustomColor;
            ResetModel();
        }

        public ReflectanceSet Measurement
        {
            get
            {
                return _measurementRefls;
            }
            set
            {
                _measurementRefls = value;
                // Mirroring every assignment into the categories object keeps the reflectance set
                // seen by category logic in step with this model, including the null set in
                // Capsure mode and after a reset.
                _categories.Measurement = value;
            }
        }

        /// <summary>
        /// Takes target reflectances from a customer file formula; Lab is computed by the search
        /// helper for the current illuminant selection, and gloss is cleared because this source
        /// carries none.
        /// </summary>
        public void SetMeasurement(IFormulaColorItem formulaColorItem)
        {
            Measurement = formulaColorItem.FormulaFormulationInfo.TargetReflectances;
            _measurementRGB = formulaColorItem.ColorCollectionItem.Color;
            _measurementLCh = formulaColorItem.ColorCollectionItem.LCh;
            MeasurementLab = _paletteSearchHelper.CalculateLab(formulaColorItem, _illuminantSelection);
            _measuredGloss = null;
            _supportedMeasurementGeometries = Measurement.GetSupportedGeometries();
            _measuredNativeGeometry = Measurement.NativeGeometry;
        }

        /// <summary>
        /// Instrument path: Lab and gloss come straight from the measurement, while LCh is derived
        /// from its XYZ under D50 with the 2° observer.
        /// </summary>
        public void SetMeasurement(IMeasurement measurement)
        {
            Measurement = _reflectanceSetFactory.CreateReflectanceSet(measurement);
            MeasurementLab = measurement.Lab;
            _measurementRGB = measurement.Color;
            _measurementLCh = _colorLib.XYZtoCIELCh(measurement.Xyz, EIllumObs.D50_2);
            _measuredGloss = measurement.Gloss;
            _supportedMeasurementGeometries = Measurement.GetSupportedGeometries();
            _measuredNativeGeometry = Measurement.NativeGeometry;
        }

        /// <summary>
        /// Capsure records carry no reflectances, so Measurement is null and Capsure mode lets
        /// PerformPaletteSearch run on Lab alone; geometry is fixed to 0/45.
        /// </summary>
        public void OnCapsureMeasurementSelected(CapsureMeasurement capsureMeasurement)
        {
            IsCapsureSearchMode = true;
            Measurement = null;
            MeasurementLab = new Lab(StringUtils.ToDoubleEnglish(capsureMeasurement.L), StringUtils.ToDoubleEnglish(capsureMeasurement.A), StringUtils.ToDoubleEnglish(capsureMeasurement.B));
            _measurementRGB = ColorTranslator.FromHtml(capsureMeasurement.ARGB);
            _measurementLCh = null;
            _measuredGloss = null;
            _supportedMeasurementGeometries = new List <EGeometry>{EGeometry.Geometry045};
            _measuredNativeGeometry = EGeometry.Geometry045;
            // Category 1 is the search step; the callback then runs the search for the new Lab if
            // a handler is set.
            CurrentCategoryIndex = 1;
            if (CapsurePaletteSearch != null)
            {
                CapsurePaletteSearch();
            }
        }

        public Lab MeasurementLab { get; private set; }

        
        public ColorCollectionListItem SelectedColorCollection { get; set; }

        /// <summary>
        /// True when either a customer file formula is loaded or the formula results model reports
        /// a selection.
        /// </summary>
        public bool FormulaSelected
        {
            get
            {
                return CustomerFileFormulaSelected || _formulaResultsModel.IsFormulaSelected();
            }
        }

        public bool CustomerFileFormulaSelected
        {
            get
            {
                return _customerFileColorItem != null;
            }
        }

        /// <summary>
        /// Delegates straight to the categories object, so writes go through whatever range rules
        /// it applies.
        /// </summary>
        public int CurrentCategoryIndex
        {
            get
            {
                return _categories.Index;
            }
            set
            {
                _categories.Index = value;
            }
        }

        /// <summary>
        /// Outside Capsure mode both the reflectance set and Lab are required; in Capsure mode only
        /// Lab is. If the guard fails, Results keeps its previous contents.
        /// </summary>
        public void PerformPaletteSearch()
        {
            if (IsCapsureSearchMode)
            {
                if (MeasurementLab == null)
                    return;
            }
            else
            {
                if (Measurement == null || MeasurementLab == null)
                {
                    return;
                }
            }

            // The "all collections" entry is a list item created in the constructor; choosing it
            // searches every collection that passes the paint line and geometry filters instead of
            // just one.
            if (SelectedColorCollection == AllColorCollectionListItem)
            {
                Results = _paletteSearch.DoPaletteSearch(GetListOfColorCollections(), _illuminantSelection, MeasurementLab, _measuredNativeGeometry);
            }
            else
            {
                Results = _paletteSearch.DoPaletteSearch(SelectedColorCollection, _illuminantSelection, MeasurementLab, _measuredNativeGeometry);
            }
        }

    
        /// <summary>
        /// Paint line filtering runs first, so geometry checks only look at collections whose part
        /// is enabled.
        /// </summary>
        public List<ColorCollectionListItem> GetListOfColorCollections()
        {
            var colors = _databases.ColorCollectionListItems;
            colors = FilterResultsForEnabledPaintLines(colors);
            return FilterResultsForInstrumentGeometry(colors);
        }

        private List<ColorCollectionListItem> FilterResultsForInstrumentGeometry(IEnumerable<ColorCollectionListItem> unfilteredCollections)
        {
            var filteredList = new List<ColorCollectionListItem>();
            // Without a reflectance set, as in Capsure mode or before any measurement, the
            // geometries come from the currently selected instrument's driver instead.
            var supportedGeometries = Measurement == null ? InstrumentDriverManager.GetSupportedGeometriesForDevice(_settingsWrapper.CurrentlySelectedInstrument).ToList() : Measurement.GetSupportedGeometries().ToList();

            foreach (var collection in unfilteredCollections)
            {
                // A formula book is kept when any of its linked fandecks offers a geometry in the
                // supported list; a fandeck is kept only when the geometry derived from its part
                // number is supported, and every other database type is kept without a check.
                if (collection.Database.Type == EDatabaseType.FormulaBook)
                {
                    if (_databases.GetLinkedFandecksForFormulaBook(collection.Database).Any(linkedFandeck => supportedGeometries.Any(geometry => GetAvailableGeometriesForFandeck(linkedFandeck).Contains(geometry))))
                    {
                        filteredList.Add(collection);
                    }
                }
                else if (collection.Database.Type != EDatabaseType.FormulaFandeck || supportedGeometries.Contains(GetGeometryForCollection(collection)))
                {
                    filteredList.Add(collection);
                }
            }

            return filteredList;
        }

        private List<EGeometry> GetAvailableGeometriesForFandeck(IDatabase database)
        {
            return _paletteSearch.GetAvailableGeometriesForFandeck(database);
        }

        /// <summary>
        /// A part number maps to the sphere geometry only when it has an 'H' after its first
        /// character and before its first dash. For example, "12H-40" gives an 'H' index of 2 and a
        /// dash index of 3, so it is a sphere part. With no dash the dash index is -1, so the part falls
        /// back to Geometry045.
        /// </summary>
        private static EGeometry GetGeometryForCollection(ColorCollectionListItem collection)
        {
            // The search is case-sensitive; for "12-4H" the 'H' index is 4 and the dash index 2,
            // so the part is treated as Geometry045.
            var hIndex = collection.Part.IndexOf('H');
            var dashIndex = collection.Part.IndexOf('-');
            if(hIndex > 0 && hIndex < dashIndex)
            {
                return EGeometry.GeometrySphereIncluded;
            }

            return EGeometry.Geometry045;
        }

        /// <summary>
        /// A collection survives only if its Part exactly equals one of the enabled paint line
        /// strings, so an empty settings list yields no collections at all.
        /// </summary>
        private List<ColorCollectionListItem> FilterResultsForEnabledPaintLines(IEnumerable<ColorCollectionListItem> unfilteredCollections)
        {
            var filteredCollections = new List<ColorCollectionListItem>();
            // Cast<string> throws InvalidCastException if the settings collection holds anything
            // other than strings.
            var enabledPaintLines = _settingsWrapper.EnabledPaintLines.Cast<string>().ToList();
            foreach (var collection in unfilteredCollections)
            {
                if (enabledPaintLines.Any(s => s.Equals(collection.Part)))
                {
                    filteredCollections.Add(collection);
                }
            }

            return filteredCollections;
        }

        public bool FormulaResultsVisible
        {
            set
            { 
                _formulaResultsModel.IsVisible = value; 
            }
        }

        /// <summary>
        /// Entering this navigation mode always starts from a full reset before listeners are told
        /// to reload.
        /// </summary>
        public void InitializeNavigationMode()
        {
            ResetModel();
            GenericEventHandlerHelper.FireEvent(Reload);
        }

        public void OnMeasurementCompleted(IMeasurement measurement)
        {
            // The customer file item is cleared first so CustomerFileFormulaSelected is false for
            // the new measurement.
            ClearCustomerFileFormula();
            SetMeasurement(measurement);
            GenericEventHandlerHelper.FireEvent(MeasurementCompleted);
        }

        public ColorCollectionListItem AllColorCollectionListItem { get; private set; }

        /// <summary>
        /// Only the reflectance set changes here; Lab, RGB, LCh, gloss and geometries keep their
        /// earlier values until OnMeasurementCompleted or another SetMeasurement call replaces
        /// them.
        /// </summary>
        public void OnMeasurementTaken(IMeasurement measurement)
        {
            Measurement = _reflectanceSetFactory.CreateReflectanceSet(measurement);
        }

        public void ResetToLastValidCategoryIndex()
        {
            _categories.ResetToLastValidCategoryIndex();
        }

        public event UpdateSelectedFormulaDelegate SelectedFormulaChanged;

        /// <summary>
        /// Returns every piece of search, option and formulation state to its start values and ends
        /// by firing a no-selection change.
        /// </summary>
        private void ResetModel()
        {
            // Category 0 is the measure step.
            CurrentCategoryIndex = 0;
            SelectedColorCollection = AllColorCollectionListItem;
            IsCapsureSearchMode = false;
            Measurement = null;
            MeasurementLab = null;
            _measuredGloss = null;
            _supportedMeasurementGeometries = new List<EGeometry>();
            _measuredNativeGeometry = EGeometry.None;
            _customerFileColorItem = null;
            _formulaResultsModel.Reset();
            _formulaBookModelHelper.ResetAvailableOptionList();
            _formulaBookModelHelper.ResetModel();
            ResetAutoFormulationItems();
            _paletteFormulationHelper.ResetFormulationHelper();
            ResetLinkedPaintLineSelection();
            // The illuminant selection is reloaded from settings on each reset, discarding any
            // lighting change the user made.
            _illuminantSelection = (EPaletteSearchIllumiantSelection)_settingsWrapper.PaletteSearchIlluminant;
            _selectedItem = null;
            Results = new List<IColorCollectionItem>();
            FireNoSelectionSelectedColorItemChanged();
        }

        /// <summary>
        /// Clearing the flag also switches Helper back to the formula book helper.
        /// </summary>
        private void ResetAutoFormulationItems()
        {
            _isAutoFormulationModeActive = false;
            _autoFormulationModelHelper.ResetAvailableOptionList();
            _autoFormulationModelHelper.ResetModel();
        }

        private void ResetLinkedPaintLineSelection()
        {
            _availableLinkedPaintLines = null;
            _selectedAvailablePaintLine = null;
        }

        /// <summary>
        /// Only formula book and fandeck items can be selected; other database types throw with the
        /// part number and type in the message.
        /// </summary>
        public void SelectFilteredColorCollectionItem(IColorCollectionItem selectedColorCollectionItem, bool keepPaintLineSelections)
        {
            if (selectedColorCollectionItem == null)
            { 
                throw new ArgumentNullException("selectedColorCollectionItem");
            }
            if (selectedColorCollectionItem.ColorCollectionDatabaseType != EDatabaseType.FormulaBook &&
                selectedColorCollectionItem.ColorCollectionDatabaseType != EDatabaseType.FormulaFandeck)
            {
                throw new ApplicationException(
                    string.Format("The database [{0}] is not valid for Color Search because it is of type [{1}]",
                                  selectedColorCollectionItem.ColorCollectionPartNumber,
                                  selectedColorCollectionItem.ColorCollectionDatabaseType));
            }
            // Auto-formulation is switched off before anything else, so every later Helper call in
            // this method reaches the formula book helper.
            ResetAutoFormulationItems();
            _categories.SelectedItem = selectedColorCollectionItem;
            _selectedItem = selectedColorCollectionItem;
            // The helper receives the item along with the database found for its part number.
            Helper.SelectColorCollectionItem(selectedColorCollectionItem,
                                                  _databases.GetDatabaseForPartNumber(
                                                      selectedColorCollectionItem.ColorCollectionPartNumber));
            InitializeSelectionsForSelectedColorCollectionItem(keepPaintLineSelections);
            FireSelectedColorItemChanged(_selectedItem);
        }

        /// <summary>
        /// Restarts option choices for a newly selected item: the customer file formula is dropped
        /// and formula results are reset.
        /// </summary>
        private void InitializeSelectionsForSelectedColorCollectionItem(bool keepPaintLineSelections)
        {
            ClearCustomerFileFormula();
            // Category 1 with an empty choice; when it reaches the helper branch of
            // SetSelectedChoiceInHelper it becomes option 0.
            SetSelectedChoiceInHelper(1, "");
            _formulaResultsModel.Reset();
            // When paint line selections are kept, the linked paint line list and formulation
            // helper are left as they were instead of being rebuilt.
            if (!keepPaintLineSelections)
            {
                LoadFormulationOptions(1);
            }
            FireSelectedOptionsChanged();
         }


        /// <summary>
        /// Records a choice, clears the customer file formula and stale formula results, then
        /// re-evaluates linked paint lines for that option index.
        /// </summary>
        public void SetSelectedChoiceForOption(int selectedOptionIndex, string selectedChoice)
        {
            ClearCustomerFileFormula();
            SetSelectedChoiceInHelper(selectedOptionIndex, selectedChoice);
            _formulaResultsModel.Reset();
            LoadFormulationOptions(selectedOptionIndex);
            FireSelectedOptionsChanged();
        }
        
        /// <summary>
        /// Linked paint lines are rebuilt only for a selected item, outside auto-formulation mode,
        /// with the "always formulate" setting on, and for an option that changes the product name.
        /// </summary>
        private void LoadFormulationOptions(int selectedOptionIndex)
        {
            if (_selectedItem != null && !_isAutoFormulationModeActive && IsAlwaysFormulateEnabled() && DoesSelectedOptionChangeProductName(selectedOptionIndex))
            {
                // Earlier formulation state and paint line choices are cleared before the product
                // selections are checked, so an incomplete selection leaves no formulation
                // available.
                _paletteFormulationHelper.ResetFormulationHelper();
                ResetLinkedPaintLineSelection();
               
                // The lookup needs every product line choice plus a can size; otherwise the reset
                // state stands.
                if (AllProductOptionsAndCanSizeSelected())
                {
                    var database = GetSelectedFormulaBookDatabase();
                    var productLineSelections = GetProductLineSelections();
                    var canSize = GetSelectedCanSize();
                    var linkedPaintLineResults = _paletteFormulationHelper.GetValidLinkedProductResults(database, productLineSelections, _supportedMeasurementGeometries, canSize);
                    // No valid linked paint line leaves formulation unavailable and adds no paint
                    // line step.
                    if (linkedPaintLineResults.Count > 0)
                    {
                        var numberOfLinkedPaintLines = linkedPaintLineResults.Count;
                        // A single match is loaded directly, with no step shown; two or more are
                        // stored, and that adds the paint line category and shifts formulation
                        // indices by one.
                        if (numberOfLinkedPaintLines == 1)
                        {
                            _paletteFormulationHelper.LoadFormulationHelper(linkedPaintLineResults[0], productLineSelections, _measuredGloss, _supportedMeasurementGeometries, canSize);
                        }
                        else
                        {
                            _availableLinkedPaintLines = linkedPaintLineResults;
                        }
                    }
               }
            }
        }

        /// <summary>
        /// Routes a category index to its owner: the paint line step, the formulation helper (after
        /// the paint line adjustment) or the lookup helper (shifted down by one, because category 0
        /// is the measure step).
        /// </summary>
        private void SetSelectedChoiceInHelper(int selectedCategoryIndex, string selectedChoice)
        {
            if (IsSelectLinkedPaintLineIndex(selectedCategoryIndex))
            {
                SelectLinkedPaintDatabase(selectedChoice);
            }
            else if (IsFormulationIndex(selectedCategoryIndex))
            {
                _paletteFormulationHelper.SetSelectedChoiceForOption(selectedCategoryIndex - SelectPaintLineStepAdjustment, selectedChoice);
            }
            else
            {
                Helper.SetSelectedChoiceForOption(selectedCategoryIndex - 1, selectedChoice);
            }
        }
        
        /// <summary>
        /// A part number that matches no stored linked paint line is ignored and leaves the
        /// previous choice in place.
        /// </summary>
        private void SelectLinkedPaintDatabase(string selectedChoice)
        {
            var linkProductResult = GetAvailableLinkedPaintLine(selectedChoice);
            if (linkProductResult != null)
            {
                _selectedAvailablePaintLine = linkProductResult;
                var productLinesSelected = GetProductLineSelections();
                var canSize = GetSelectedCanSize();
                _paletteFormulationHelper.LoadFormulationHelper(_selectedAvailablePaintLine, productLinesSelected, _measuredGloss, _supportedMeasurementGeometries, canSize);
            }
        }

        /// <summary>
        /// Only reached from the paint line step, whose index check requires this list to be
        /// non-null.
        /// </summary>
        private ILinkProductResult GetAvailableLinkedPaintLine(string paintlinePartNumber)
        {
            return _availableLinkedPaintLines.FirstOrDefault(linkedPaintLine => linkedPaintLine.LinkedDatabasePartNumber.Equals(paintlinePartNumber));
        }

        private ICanSize GetSelectedCanSize()
        {
            return Helper.GetSelectedCanSize(_selectedItem);
        }

        private IDatabase GetSelectedFormulaBookDatabase()
        {
            if (_selectedItem == null)
            {
                return null;
            }
            return _databases.GetDatabaseForPartNumber(_selectedItem.ColorCollectionPartNumber);
        }

        /// <summary>
        /// With 3 product line categories, at least 5 helper selections are needed, one more than
        /// the selection at index 4 that the can size check reaches.
        /// </summary>
        private bool AllProductOptionsAndCanSizeSelected()
        {
            return Helper.GetCategorySelections().Count > Helper.GetTotalProductLineCategories() + 1;
        }

        /// <summary>
        /// With 3 product line categories, option indices 1 through 5 count as changing the product
        /// name; index 0 and anything from 6 up do not.
        /// </summary>
        private bool DoesSelectedOptionChangeProductName(int selectedOptionIndex)
        {
            return selectedOptionIndex > 0 && selectedOptionIndex < Helper.GetTotalProductLineCategories() + 3;
        }

        /// <summary>
        /// Builds a formula item from the collection item's own base and can size, paired with the
        /// current reflectance set and the lamp illuminant.
        /// </summary>
        private void FireSelectedColorItemChanged(IColorCollectionItem colorCollectionItem)
        {
            var formulaFormulationInfo = BuildFormulaFormulationInfo(colorCollectionItem, Measurement, EMelbezaIlluminant.Lamp);
            var formulaColorItem = new FormulaColorItem
            {
                CanSize = string.Empty,
                ColorCollectionItem = colorCollectionItem,
                BaseDisplayName = string.Empty,
                BaseIdentifierName = string.Empty,
                FormulaFormulationInfo = formulaFormulationInfo
            };
            if (SelectedFormulaChanged != null)
            {
                SelectedFormulaChanged(formulaColorItem);
            }
        }

        /// <summary>
        /// The formula item is built by the current helper only when there is at least one
        /// subscriber.
        /// </summary>
        private void FireSelectedOptionsChanged()
        {
            if (SelectedFormulaChanged != null)
            {
                var selectedFormula = Helper.CreateFormulaColorItem(_selectedItem);
                SelectedFormulaChanged(selectedFormula);
            }
        }

        /// <summary>
        /// Returns category labels in index order, so the label positions must match the index
        /// routing used by the other category methods.
        /// </summary>
        public ObservableCollection<string> GetAvailableCategories()
        {
            var availableCategories = new SmartObservableCollection<string>();
            // Auto-formulation mode has its own fixed first two labels, followed by that helper's
            // categories.
            if (_isAutoFormulationModeActive)
            {
                availableCategories.Add(Strings.Measure);
                availableCategories.Add(Strings.Color);
                availableCategories.AddRange(_autoFormulationModelHelper.GetAvailableCategories());
            }
            else
            {
                // Label 0 is renamed for Capsure mode; a loaded customer file renames it again, so
                // the customer file label wins when both apply.
                availableCategories.AddRange(_categories.AvailableCategories);
                if (IsCapsureSearchMode)
                {
                    availableCategories[0] = Strings.RetrieveColors;
                }
                if (CustomerFileFormulaSelected)
                {
                    availableCategories[0] = Strings.ColorMatch;
                    // Label 1 becomes the rematch label only when a second label exists.
                    if (availableCategories.Count > 1)
                    {
                        availableCategories[1] = Strings.Rematch;
                    }
                }

                // The paint line label comes before the formulation labels, matching the index
                // order used by IsSelectLinkedPaintLineIndex and IsFormulationIndex.
                if (IsLinkedPaintLineSelectionAvailable())
                {
                    availableCategories.Add(Strings.PaintLine);
                }
                if (_paletteFormulationHelper.IsFormulationAvailable())
                {
                    availableCategories.AddRange(_paletteFormulationHelper.GetAdditionalAvailableCategories());
                }
            }
            return availableCategories;
        }

        /// <summary>
        /// True only when more than one valid linked paint line was found by
        /// LoadFormulationOptions.
        /// </summary>
        private bool IsLinkedPaintLineSelectionAvailable()
        {
            return _availableLinkedPaintLines != null;
        }

        /// <summary>
        /// Moves to the next category, or marks the formula as selected when no owner has one.
        /// </summary>
        public void IncrementCurrentCategoryIndex()
        {
            if (HasNextOption())
            {
                _categories.Increment();
                // Auto-advance checks and option reloads run only once a color item is selected.
                if (_selectedItem != null)
                {
                    // Each auto-advance check uses the index after the previous increment, so both
                    // base and illuminant steps can be skipped in one call.
                    if (_paletteFormulationHelper.AutoIncrementForAutoBaseSelection(CurrentCategoryIndex - SelectPaintLineStepAdjustment))
                    {
                        _categories.Increment();
                    }
                    if (_paletteFormulationHelper.AutoIncrementForAutoIlluminantSelection(CurrentCategoryIndex - SelectPaintLineStepAdjustment))
                    {
                        _categories.Increment();
                    }
                    ReloadAvailableOptionList();
                }
            }
            else
            {
                // With no next category, the index moves to the formula-selected position instead.
                SetFormulaSelected();
            }
        }
        private void SetFormulaSelected()
        {
            if (_isAutoFormulationModeActive)
            {
                // In auto-formulation mode the formula position is one past the helper's
                // selections; with 3 selections the index becomes 4.
                CurrentCategoryIndex = _autoFormulationModelHelper.GetCategorySelections().Count + 1;
            }
            else
            {
                _categories.SetFormulaSelected();
            }
        }

        /// <summary>
        /// A next step exists if the current options owner has one, a paint line still needs
        /// choosing, or the formulation helper has one at the adjusted index.
        /// </summary>
        private bool HasNextOption()
        {
            return DoesOptionsHelperHaveNext() || NeedToSelectLinkedPaintLine() || _paletteFormulationHelper.HasNextCategory(CurrentCategoryIndex - SelectPaintLineStepAdjustment);
        }

        private bool DoesOptionsHelperHaveNext()
        {
            if (_isAutoFormulationModeActive)
            {
                return _autoFormulationModelHelper.HasNextCategory(CurrentCategoryIndex);
            }
            return _categories.HasNext();
        }

        /// <summary>
        /// True while a paint line step is offered but nothing has been chosen in it yet.
        /// </summary>
        private bool NeedToSelectLinkedPaintLine()
        {
            return _availableLinkedPaintLines != null && _selectedAvailablePaintLine == null;
        }

        private void ReloadAvailableOptionList()
        {
            Helper.ReloadAvailableOptionList();
            _paletteFormulationHelper.ReloadAvailableOptionList();
        }

        /// <summary>
        /// Collects helper selections 1 through the product line count; the selection list must be
        /// longer than that count or indexing throws.
        /// </summary>
        private IList<string> GetProductLineSelections()
        {
            var selections = new List<string>();
            var selectedOptions = Helper.GetCategorySelections();
            for (var index = 1; index < Helper.GetTotalProductLineCategories() + 1; index++)
            {
                selections.Add(selectedOptions[index]);
            }
            return selections;
        }

        /// <summary>
        /// With formulation available, results combine the first formula book formula with
        /// generated custom-color formulas; otherwise each helper formula is rebuilt around the
        /// current reflectance set.
        /// </summary>
        public void UpdatedGeneratedFormulaItems()
        {
            if (_paletteFormulationHelper.IsFormulationAvailable())
            {
                _formulaResultsModel.OnMixedFormulaResultsUpdated(GetPaletteSearchFormulaBookFormulaWithDeltaE(), _paletteFormulationHelper.GetGeneratedFormulas(GetFormulationColorCollectionItem()));
            }
            else
            {
                // Each rebuilt formula keeps its own illuminant, or the lamp illuminant when it
                // has no formulation info.
                var generatedFormulas = Helper.GetGeneratedFormulas(_selectedItem);
                foreach (var formulaColorItem in generatedFormulas)
                {
                    formulaColorItem.FormulaFormulationInfo = BuildFormulaFormulationInfo(formulaColorItem.FormulaFormulationInfo, Measurement, GetIlluminant(formulaColorItem));
                }
                _formulaResultsModel.OnFormulaResultsUpdated(generatedFormulas);
            }
        }

        private EMelbezaIlluminant GetIlluminant(IFormulaColorItem formulaColorItem)
        {
            if(formulaColorItem.FormulaFormulationInfo != null)
            {
                return formulaColorItem.FormulaFormulationInfo.Illuminant;
            }
            return EMelbezaIlluminant.Lamp;
        }

        /// <summary>
        /// The collection item's can size string is used as both can size names, and its volume is
        /// narrowed to float.
        /// </summary>
        private static IFormulaFormulationInfo BuildFormulaFormulationInfo(IColorCollectionItem colorCollectionItem, ReflectanceSet measurement, EMelbezaIlluminant illuminant)
        {
            var canSize = new CanSize(colorCollectionItem.CanSize, colorCollectionItem.CanSize, (float) colorCollectionItem.CanVolume, 0);
            var formulaBase = new Base(colorCollectionItem.Base, colorCollectionItem.Base, 0);
            return new FormulaFormulationInfo("", formulaBase, illuminant, canSize, measurement);
        }

        /// <summary>
        /// Copies colorant file, base and can size into a new info with the given reflectance set
        /// and illuminant; a null info yields empty base and can size values instead.
        /// </summary>
        private static IFormulaFormulationInfo BuildFormulaFormulationInfo(IFormulaFormulationInfo formulaFormulationInfo, ReflectanceSet measurement, EMelbezaIlluminant illuminant)
        {
            if(formulaFormulationInfo != null)
            {
                return new FormulaFormulationInfo(formulaFormulationInfo.ColorantFile, formulaFormulationInfo.Base, illuminant, formulaFormulationInfo.CanSize, measurement);
            }
            return new FormulaFormulationInfo("", new Base("", "", 0), illuminant, new CanSize("", "", 0, 0), measurement);
        }

        /// <summary>
        /// Takes the first generated formula, so the helper must return at least one, and writes
        /// the selected item's DE onto that same object.
        /// </summary>
        private IFormulaColorItem GetPaletteSearchFormulaBookFormulaWithDeltaE()
        {
            var generatedFormulas = Helper.GetGeneratedFormulas(_selectedItem);
            var formulaBookFormula = generatedFormulas[0];
            formulaBookFormula.DeltaE = _selectedItem.DE;
            return formulaBookFormula;
        }

        /// <summary>
        /// A customer file without reflectances never counts as search mode, even at category 1.
        /// </summary>
        public bool IsSearchColorModeActive()
        {
            if (CustomerFileFormulaSelected && !CustomerFileDataHasReflectances())
            {
                return false;
            }

            return CurrentCategoryIndex == 1;
        }

        public bool IsMeasureColorModeActive()
        {
            return CurrentCategoryIndex == 0;
        }

        /// <summary>
        /// Returns an empty string for an index no owner accepts; title lookup uses the same
        /// routing as SetSelectedChoiceInHelper.
        /// </summary>
        public string GetTitleForCategory(int selectedCategoryIndex)
        {
            if (IsSelectLinkedPaintLineIndex(selectedCategoryIndex))
            {
                return Strings.SelectPaintLineTitle;
            }
            if (IsFormulationIndex(selectedCategoryIndex))
            {
                return _paletteFormulationHelper.GetTitleForCategory(selectedCategoryIndex - SelectPaintLineStepAdjustment);
            }
            if (!Helper.IsInvalidCategoryIndex(selectedCategoryIndex - 1))
            {
                return Helper.GetTitleForSelectedCategory(selectedCategoryIndex - 1);
            }
            return string.Empty;
        }

        /// <summary>
        /// Same routing and empty-string fallback as GetTitleForCategory.
        /// </summary>
        public string GetInstructionsForCategory(int selectedCategoryIndex)
        {
            if (IsSelectLinkedPaintLineIndex(selectedCategoryIndex))
            {
                return Strings.SelectPaintLineInstructions;
            }
            if (IsFormulationIndex(selectedCategoryIndex))
            {
                return _paletteFormulationHelper.GetInstructionsForCategory(selectedCategoryIndex - SelectPaintLineStepAdjustment);
            }
            if (!Helper.IsInvalidCategoryIndex(selectedCategoryIndex - 1))
            {
                return Helper.GetInstructionsForCategory(selectedCategoryIndex - 1);
            }
            return string.Empty;
        }

        /// <summary>
        /// The paint line step lists the linked database part numbers; these are the values that
        /// SelectLinkedPaintDatabase matches.
        /// </summary>
        public ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex)
        {
            if (IsSelectLinkedPaintLineIndex(selectedCategoryIndex))
            {
                var linkedOptions = new ObservableCollection<string>();
                foreach (var linkedPaintLine in _availableLinkedPaintLines)
                {
                    linkedOptions.Add(linkedPaintLine.LinkedDatabasePartNumber);
                }
                return linkedOptions;
            }
            if (IsFormulationIndex(selectedCategoryIndex))
            {
                return _paletteFormulationHelper.GetChoicesForCategory(selectedCategoryIndex - SelectPaintLineStepAdjustment);
            }
            // Unlike the title and instruction lookups, there is no invalid-index check before the
            // helper is called.
            return Helper.GetChoicesForCategory(selectedCategoryIndex - 1);
        }

        /// <summary>
        /// 1 while a paint line step exists, otherwise 0, so the formulation helper sees the same
        /// index for its first category either way.
        /// </summary>
        private int SelectPaintLineStepAdjustment
        {
            get
            {
                return _availableLinkedPaintLines != null ? 1 : 0;
            }
        }

        /// <summary>
        /// Returns null for the paint line step until a paint line has been chosen.
        /// </summary>
        public string GetSelectedChoiceForOption(int selectedOptionIndex)
        {
            if (IsSelectLinkedPaintLineIndex(selectedOptionIndex))
            {
                if (_selectedAvailablePaintLine != null)
                {
                    return _selectedAvailablePaintLine.LinkedDatabasePartNumber;
                }
                return null;
            }
            if (IsFormulationIndex(selectedOptionIndex))
            {
                return _paletteFormulationHelper.GetSelectedChoiceForOption(selectedOptionIndex - SelectPaintLineStepAdjustment);
            }
            return Helper.GetSelectedChoiceForOption(selectedOptionIndex - 1);
        }

        /// <summary>
        /// An empty can size, or no selected item, leaves the helper's can size unchanged.
        /// </summary>
        public void OnCanSizeChanged(string canSize)
        {
            if (!String.IsNullOrEmpty(canSize) && _selectedItem != null)
            {
                Helper.SetCanSize(canSize);
            }
        }

        /// <summary>
        /// Increments past each category the helper already has a selection for, and through any
        /// formulation categories, then reports whether a formula can now be made.
        /// </summary>
        public bool AdvanceToFinalCategoryIfPossible()
        {
            while ((Helper.GetCategorySelections().Count > _categories.AdjustedIndex && _categories.HasNext())
                 || _paletteFormulationHelper.HasNextCategory(CurrentCategoryIndex - SelectPaintLineStepAdjustment))
            {
                IncrementCurrentCategoryIndex();
            }

            // On success the index moves to the formula-selected position; otherwise listeners get
            // the current options.
            if (HasEnoughForFormula())
            {
                SetFormulaSelected();
                return true;
            }

            FireSelectedOptionsChanged();
            return false;
        }

        /// <summary>
        /// Auto-formulation mode decides first; otherwise an available formulation needs all its
        /// categories filled, and only then does the lookup helper decide.
        /// </summary>
        private bool HasEnoughForFormula()
        {
            if (_isAutoFormulationModeActive)
            {
                return _autoFormulationModelHelper.HasEnoughForFormula();
            }
            if (_paletteFormulationHelper.IsFormulationAvailable())
            {
                return !_paletteFormulationHelper.HasNextCategory(CurrentCategoryIndex - SelectPaintLineStepAdjustment);
            }
            return Helper.HasEnoughForFormula();
        }

        /// <summary>
        /// Auto-formulation uses only the measured reflectances; otherwise formula book formulas
        /// are always generated and palette formulation is added when available.
        /// </summary>
        public void GeneratedFormulas()
        {
            if (_isAutoFormulationModeActive)
            {
                _autoFormulationModelHelper.GenerateFormulas(_measurementRefls, _selectedItem);
            }
            else
            {
                // GetSelectedColorCollection reads _selectedItem's part number, so a color item
                // must be selected first.
                Helper.GenerateFormulas(GetSelectedColorCollection(), _selectedItem);
                if (_paletteFormulationHelper.IsFormulationAvailable())
                {
                    _paletteFormulationHelper.GenerateFormulas(_measurementRefls, GetFormulationColorCollectionItem());
                }
            }
        }


        private IDatabase GetSelectedColorCollection()
        {
            return _databases.GetDatabaseForPartNumber(_selectedItem.ColorCollectionPartNumber);
        }

        /// <summary>
        /// Last only when the helper is at its last category, no paint line choice is pending, and
        /// the formulation helper agrees.
        /// </summary>
        public bool IsCategoryLastOption()
        {
            return Helper.IsLastCategory(_categories.AdjustedIndex) && !NeedToSelectLinkedPaintLine() &&
                   _paletteFormulationHelper.IsLastCategory(CurrentCategoryIndex - SelectPaintLineStepAdjustment);
        }

        public void ClearSelections()
        {
            ResetModel();
            FireNoSelectionSelectedColorItemChanged();
        }

        private void FireNoSelectionSelectedColorItemChanged()
        {
            var formulaColorItem = new FormulaColorItem
            {
                CanSize = string.Empty,
                ColorCollectionItem = new ColorCollectionItem(),
                BaseDisplayName = string.Empty,
                BaseIdentifierName = string.Empty,
                PigmentQuantityList = null
            };
            if (SelectedFormulaChanged != null)
            {
                SelectedFormulaChanged(formulaColorItem);
            }
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, formulaColorItem);
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by a caller are seen by this model
        /// too.
        /// </summary>
        public IList<string> GetListofAvailableLightingConditions()
        {
            return _availableLightingConditions;
        }

        public bool IsChangeLightingAvailable()
        {
            return _settingsWrapper.PaletteSearchShowLightingSelection;
        }

        /// <summary>
        /// Stores the index as the illuminant selection; later Lab calculations read it, but Lab
        /// already computed is not recalculated.
        /// </summary>
        public int SelectedLightingConditionIndex
        {
            get
            {
                return (int)_illuminantSelection;
            }
            set
            {
                _illuminantSelection = (EPaletteSearchIllumiantSelection)value;
            }
        }


        private void ClearCustomerFileFormula()
        {
            _customerFileColorItem = null;
        }

        /// <summary>
        /// The file item is stored after the reset so the reflectance check reads it.
        /// </summary>
        public void LoadCustomerFile(IFormulaColorItem customerFileFormulaColorItem)
        {
            ResetModel();
            _customerFileColorItem = customerFileFormulaColorItem;
            // With reflectances the model jumps to category 2, past the search step; without them
            // it stays at search.
            if (CustomerFileDataHasReflectances())
            {
                SetMeasurement(customerFileFormulaColorItem);
                CurrentCategoryIndex = 2;
            }
            else
            {
                CurrentCategoryIndex = 1;
            }
            GenericEventHandlerHelper.FireEvent(RefreshViewForCustomerFileLoaded);
        }

        /// <summary>
        /// Rematch reuses given reflectances, skipping the instrument; the swatch color supplies
        /// RGB directly.
        /// </summary>
        public void LoadRematch(ReflectanceSet reflsToRematch, Color colorSwatch, IFormulaColorItem selectedFormulaColorItem)
        {
            ResetModel();
            Measurement = reflsToRematch;
            _measurementRGB = colorSwatch;
            var nativeReflectances = reflsToRematch.GetNativeReflectances();
            // A 16-value native set uses the 16-point D50 math; any other length goes through
            // ColorLib with D50 and the 2° observer.
            var xyz = nativeReflectances.Length == 16 ? _colorMath.CalculateXYZfromRefls16(nativeReflectances, EColorMath16Illuminant.D50) : _colorLib.ReflToXYZ(nativeReflectances, EIllumObs.D50_2);
            _measurementLCh = _colorLib.XYZtoCIELCh(xyz, EIllumObs.D50_2);
            MeasurementLab = _paletteSearchHelper.CalculateLab(reflsToRematch, _illuminantSelection);
            _measuredGloss = null;
            _supportedMeasurementGeometries = Measurement.GetSupportedGeometries();
            _measuredNativeGeometry = Measurement.NativeGeometry;
            
            // Category 1 puts the rematch on the search step.
            CurrentCategoryIndex = 1;
            GenericEventHandlerHelper.FireEvent(RefreshViewForCustomerFileLoaded);
        }

        private bool CustomerFileDataHasReflectances()
        {
            return CustomerFilesHelper.HasMeasurementData(_customerFileColorItem);
        }

        /// <summary>
        /// Example: with can size index 4, formulation starts at category 6, or at 7 with a paint
        /// line step, and either way reaches the formulation helper as 6.
        /// </summary>
        private bool IsFormulationIndex(int categoryIndex)
        {
            if(!_paletteFormulationHelper.IsFormulationAvailable())
            {
                return false;
            }

            var formulaBookTotalCategories = Helper.GetCanSizeIndex();
            if (IsLinkedPaintLineSelectionAvailable()) 
            {
                formulaBookTotalCategories++;
            }

            return categoryIndex - 1 > formulaBookTotalCategories;
        }

        /// <summary>
        /// With can size index 4 the paint line step is category 6, one past the helper's last
        /// category at 5.
        /// </summary>
        private bool IsSelectLinkedPaintLineIndex(int categoryIndex)
        {
            if (!IsLinkedPaintLineSelectionAvailable()) 
            {
                return false;
            }

            var selectLinkedPaintLineIndex = Helper.GetCanSizeIndex() + 2;
            return categoryIndex == selectLinkedPaintLineIndex;
        }

        /// <summary>
        /// Starts from a clone of the selected item, so _selectedItem must be non-null, then
        /// overrides it with the measured color and the chosen paint line and product.
        /// </summary>
        private IColorCollectionItem GetFormulationColorCollectionItem()
        {
            var colorCollectionItem = (IColorCollectionItem)_selectedItem.Clone();
            colorCollectionItem.Name = _customColorString;
            colorCollectionItem.Number = "";
            colorCollectionItem.Color = _measurementRGB;
            colorCollectionItem.LCh = _measurementLCh;
            colorCollectionItem.HexColor = GetHexCode(colorCollectionItem.Color);
            colorCollectionItem.ColorCollectionDatabaseType = EDatabaseType.Standard;
            colorCollectionItem.ColorSwatchVisible = Visibility.Visible;

            colorCollectionItem.PaintDatabase = _paletteFormulationHelper.GetSelectedPaintLine().Name;
            colorCollectionItem.PaintDatabasePartNumber = _paletteFormulationHelper.GetSelectedPaintLine().Part;
            colorCollectionItem.Product = _paletteFormulationHelper.GetSelectedProduct();
            return colorCollectionItem;
        }

        /// <summary>
        /// An empty color falls back to the HTML form of white, so a measurement with no RGB still
        /// gets a hex value.
        /// </summary>
        private static string GetHexCode(Color color)
        {
            return color == Color.Empty ? ColorTranslator.ToHtml(Color.White) : ColorTranslator.ToHtml(color);
        }

        public bool IsAlwaysFormulateEnabled()
        {
            return _settingsWrapper.FormulaSearchOption == EFormulaSearchOptions.SearchAlwaysFormulate;
        }

        /// <summary>
        /// True only for the setting that formulates when the search fails.
        /// </summary>
        public bool IsFormulateOnSearchFailsAvailable()
        {
            return _settingsWrapper.FormulaSearchOption == EFormulaSearchOptions.SearchUsingFormulaWhenFails;
        }

        /// <summary>
        /// The flag is set before the Helper call so the measurement flag and geometries reach the
        /// auto-formulation helper.
        /// </summary>
        public void EnableFormulationMode()
        {            
            _isAutoFormulationModeActive = true;
            Helper.SetCustomMatchMeasurementTaken(true, _measuredGloss, _supportedMeasurementGeometries);
            // A placeholder item built from the measurement, with no collection, base or can size,
            // becomes the item later formula generation works on.
            _selectedItem = new ColorCollectionItem
            {
                Name = _customColorString,
                Number = "",
                Color = _measurementRGB,
                LCh = _measurementLCh,
                ColorCollection = "",
                Product = "",
                HexColor = GetHexCode(_measurementRGB),
                PaintDatabase = "",
                PaintDatabasePartNumber = "",
                ColorCollectionDatabaseType = EDatabaseType.Standard,
                Base = "",
                CanSize = "",
                CanVolume = 0,
                ColorSwatchVisible = Visibility.Visible
            };
        }

        /// <summary>
        /// The only switch between the two lookup helpers, so every Helper call follows the current
        /// value of the auto-formulation flag.
        /// </summary>
        private ILookupColorModelHelper Helper
        {
            get
            {
                return _isAutoFormulationModeActive ? _autoFormulationModelHelper : _formulaBookModelHelper;
            }
        }

    }
}
