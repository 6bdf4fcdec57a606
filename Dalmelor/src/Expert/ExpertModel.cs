/*
 * Drives an expert colour search and formula screen: it holds the filter choices, the current
 * measurement or correction pair, and the lists offered for colour collections, paint lines,
 * products, can sizes, bases and illuminants. The GetList and Build methods fill display-name
 * dictionaries that the Selected* strings later index, so a list must be built before its
 * selection is used. Search turns designators from the designator builder into items of an
 * observable collection. GenerateFormulasFor then looks up or formulates formulas for one item,
 * and LoadGeneratedFormulas hands them to the results model. Whether measurement, correction or
 * neither is set decides the branch most steps take.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using RaimaNet.Dao;
using Dalmelor.Capsure;
using Dalmelor.Formula;
using Dalmelor.FormulaResults;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.MeasureColor;
using Dalmelor.Navigation;
using Dalmelor.PaletteSearch;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Fandeck;
using SoldaTix.Formulation;
using SoldaTix.Linking;
using SoldaTix.MVVM;
using SoldaTix.Paint;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;
using EvreRo.Formulation;
using Formulation;
using Strings = Dalmelor.Properties.Strings;

namespace Dalmelor.Expert
{
    public class ExpertModel : INavigationModeInitializer, IExpertModel, IExpertModeExternalLoaders
    {
        /// <summary>
        /// Fired in this class only from ResetSelections, after the selections and caches have been
        /// reset.
        /// </summary>
        public event GenericEventHandler ReloadViewModel;

        /// <summary>
        /// The one collection instance exposed through FilteredColorCollectionItems. Search clears
        /// and refills it instead of replacing it, so anything bound to it keeps seeing the current
        /// results.
        /// </summary>
        private readonly ObservableCollection<IColorCollectionItem> _bindingFilteredColorCollection;
        private readonly IDaoFactory _daoFactory;
        private readonly IGalsaRio _galsaRio;
        private readonly ColorCollectionFactory _colorCollectionFactory;
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly FormulatorFactory _formulatorFactory;
        private readonly BaseSelectionFactory _baseSelectionFactory;
        private readonly IlluminantSelectionFactory _illuminantSelectionFactory;
        private readonly IFormulaResultsModel _formulaResultsModel;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IColorMath _colorMath;
        private readonly ColorLib _colorLib;
        private readonly ReflectanceSetFactory _reflectanceSetFactory;
        private readonly IPaletteSearch _paletteSearch;
        private readonly ILinker _linker;
        private readonly IFormulaDesignatorBuilder _formulaDesignatorBuilder;
        private readonly IPaintLineGeometryFilter _paintLineGeometryFilter;
        private readonly IFormulaBookDao _formulaBookDao;
        private readonly IFandeckDao _fandeckDao;
        private readonly IPaintLineDao _paintLineDao;
        /// <summary>
        /// Filled by GetListOfAvailableCanSizes and read by SetSelectedCanSize, so it reflects the
        /// last can size list that was built.
        /// </summary>
        private readonly List<ICanSize> _allDistinctOrderedCanSizes;
        /// <summary>
        /// Returned as-is by GetListOfColorCollections, so callers hold this live list. It is also
        /// the list that the external-source and Capsure selection methods search.
        /// </summary>
        private readonly List<ColorCollectionListItem> _colorCollections;
        /// <summary>
        /// Maps each paint line display name to its database. Its keys become
        /// _paintLineDisplayList, and GetSelectedPaintLine indexes it with SelectedPaintLine, so
        /// while AllPaintLines is false that name must be one of its keys or the indexer throws.
        /// </summary>
        private readonly Dictionary<string, IDatabase> _displayNameToPaintLineDatabases;
        /// <summary>
        /// Filled by GetListOfAvailableBases. GetSelectedBase indexes it with SelectedBase whenever
        /// AutoBaseSelect is false.
        /// </summary>
        private readonly Dictionary<string, IBase> _displayNameToBases;
        /// <summary>
        /// Filled by GetListOfIlluminants. Manual illuminant selection and the 803 auto-illuminant
        /// mapping both resolve names through it.
        /// </summary>
        private readonly Dictionary<string, EMelbezaIlluminant> _displayNameToIlluminants;
        /// <summary>
        /// Cached display list that GetListOfPaintLines returns. While it is empty the next call
        /// rebuilds it.
        /// </summary>
        private readonly List<string> _paintLineDisplayList;
        /// <summary>
        /// Filled alongside _colorCollections by BuildColorCollectionList. Part-number lookups, the
        /// Capsure count and AvailableColorCollections (when all collections are chosen) read it.
        /// </summary>
        private readonly List<ColorCollectionListItem> _allFilteredColorCollections;
        /// <summary>
        /// Paint lines that passed the current filter, passed to the designator builder as
        /// AvailablePaintLines. It can hold databases whose display names were skipped as
        /// duplicates in _displayNameToPaintLineDatabases.
        /// </summary>
        private readonly List<IDatabase> _allFilteredPaintLines;
        /// <summary>
        /// Generated (formulated or corrected) results. _lookupFormulaResult holds the single
        /// formula-book lookup result, and LoadGeneratedFormulas decides how the two are published.
        /// </summary>
        private readonly List<IFormulaColorItem> _formulationResults;
        private IFormulaColorItem _lookupFormulaResult;
        private ColorCollectionListItem _selectedColorCollection;
        private string _selectedPaintLine;
        /// <summary>
        /// Plain measurement state. HasMeasurementInformation is true when either the reflectance
        /// set or the Lab is set, so a Lab-only measurement leaves the reflectance set null.
        /// </summary>
        private ReflectanceSet _measurementReflectanceSet;
        private Lab _measurementLab;
        /// <summary>
        /// Correction state. HasCorrectionInformation needs all four of these fields non-null.
        /// </summary>
        private ReflectanceSet _correctionMistintReflectanceSet;
        private Lab _correctionMistintLab;
        private ReflectanceSet _correctionTargetReflectanceSet;
        private Lab _correctionTargetLab;

        /// <summary>
        /// _daoFactory is assigned first because the DAOs below come from it. ResetSelections runs
        /// last because it clears the collections created here and pushes the emptied results to
        /// _formulaResultsModel.
        /// </summary>
        public ExpertModel(IDaoFactory daoFactory, ColorCollectionFactory colorCollectionFactory, 
            IPaintLineFactory paintLineFactory, FormulatorFactory formulatorFactory,  BaseSelectionFactory baseSelectionFactory,
           IlluminantSelectionFactory illuminantSelectionFactory, IFormulaResultsModel formulaResultsModel,
           ISettingsWrapper settingsWrapper, IColorMath colorMath, ColorLib colorLib, ReflectanceSetFactory
            reflectanceSetFactory, IPaletteSearch paletteSearch, ILinker linker, IFormulaDesignatorBuilder
            formulaDesignatorBuilder, IPaintLineGeometryFilter paintLineGeometryFilter)
        {
            _daoFactory = daoFactory;
            // The same flag is passed to CreateGalsaRio here and in the convenience constructor,
            // so both DAOs are created the same way.
            _galsaRio = _daoFactory.CreateGalsaRio(true);
            _colorCollectionFactory = colorCollectionFactory;
            _paintLineFactory = paintLineFactory;
            _formulatorFactory = formulatorFactory;
            _baseSelectionFactory = baseSelectionFactory;
            _illuminantSelectionFactory = illuminantSelectionFactory;
            _formulaResultsModel = formulaResultsModel;
            _settingsWrapper = settingsWrapper;
            _colorMath = colorMath;
            _colorLib = colorLib;
            _reflectanceSetFactory = reflectanceSetFactory;
            _paletteSearch = paletteSearch;
            _linker = linker;
            _formulaDesignatorBuilder = formulaDesignatorBuilder;
            _paintLineGeometryFilter = paintLineGeometryFilter;

            _formulaBookDao = _daoFactory.CreateFormulaBookDao();
            _fandeckDao = _daoFactory.CreateFandeckDao();
            _paintLineDao = _daoFactory.CreatePaintLineDao();

            // Sentinel entry meaning "every collection". ResetSelections and
            // SetColorCollectionsToAll select it; it sets only a name.
            AllColorCollectionsItem = new ColorCollectionListItem
            {
                CollectionName = Strings.AllColorCollections
            };
            _bindingFilteredColorCollection = new ObservableCollection<IColorCollectionItem>();
            _allDistinctOrderedCanSizes = new List<ICanSize>();
            _colorCollections = new List<ColorCollectionListItem>();
            _displayNameToPaintLineDatabases = new Dictionary<string, IDatabase>();
            _displayNameToBases = new Dictionary<string, IBase>();
            _displayNameToIlluminants = new Dictionary<string, EMelbezaIlluminant>();
            _paintLineDisplayList = new List<string>();
            _allFilteredColorCollections = new List<ColorCollectionListItem>();
            _allFilteredPaintLines = new List<IDatabase>();
            _formulationResults = new List<IFormulaColorItem>();
            _lookupFormulaResult = null;
            // The installed fandeck databases are read once here. Later linking and lookup calls
            // use this snapshot rather than querying again.
            _fandeckDatabaseList = _daoFactory.CreateInstalledDatabasesDao().GetFandeckDatabases();

            ResetSelections();
        }

        /// <summary>
        /// Supplies default instances for the color math, reflectance, base and illuminant helpers.
        /// The designator builder gets a GalsaRio DAO and a geometry filter from their own factory
        /// calls, apart from the ones stored in this model's fields.
        /// </summary>
        public ExpertModel(IDaoFactory daoFactory, ColorCollectionFactory colorCollectionFactory, IPaintLineFactory paintLineFactory,
            FormulatorFactory formulatorFactory, IFormulaResultsModel formulaResultsModel, ISettingsWrapper settingsWrapper, IPaletteSearch paletteSearch, ILinker linker) : 
                this(daoFactory, colorCollectionFactory, paintLineFactory, formulatorFactory, new BaseSelectionFactory(), new IlluminantSelectionFactory(),
                formulaResultsModel, settingsWrapper, new ColorMath(), new ColorLib(), new ReflectanceSetFactory(), paletteSearch, linker,
                new FormulaDesignatorBuilder(settingsWrapper, paletteSearch, daoFactory.CreateGalsaRio(true), paintLineFactory, linker, new PaintLineGeometryFilter(daoFactory.CreatePaintLineDao())),
                    new PaintLineGeometryFilter(daoFactory.CreatePaintLineDao()))
        {
        }

        public event Action MeasurementTaken;
        public event UpdateSelectedFormulaDelegate SelectedFormulaChanged;

        /// <summary>
        /// Only the correction state is cleared first, so a new measurement replaces any correction
        /// pair. MeasurementTaken fires after all three values are stored, so handlers read the new
        /// measurement.
        /// </summary>
        public void OnMeasurementCompleted(IMeasurement measurement)
        {
            ClearCorrectionMeasurementInformation();
            _measurementReflectanceSet = _reflectanceSetFactory.CreateReflectanceSet(measurement);
            _measurementLab = measurement.Lab;
            MeasuredColor = measurement.Color;

            ActionHelper.FireAction(MeasurementTaken);
        }

        /// <summary>
        /// The reflectance set is stored before the Lab is derived from it. SelectedFormulaChanged
        /// fires last with the caller's formula item, after MeasurementTaken.
        /// </summary>
        public void OnRematchMeasurement(ReflectanceSet reflectanceSet, Color colorSwatch, IFormulaColorItem selectedFormulaColorItem)
        {
            ClearMeasurementInformation();
            _measurementReflectanceSet = reflectanceSet;
            // Lab is recomputed from the 16-point native geometry reflectances, interpolated to 31
            // points, under the palette search illuminant and observer the settings choose, the
            // pair the palette search reads its colours under. These calls must follow the field
            // assignment above, because they read that field.
            var illumObs = new PaletteSearchHelper(_colorMath, _colorLib, _settingsWrapper).GetPaletteSearchIllumObserver(GetIlluminantForPaletteSearch());
            var xyzValues = _colorLib.ReflToXYZ(ReflectanceConversion.Interpolate16To32(_measurementReflectanceSet.GetReflectances16(_measurementReflectanceSet.NativeGeometry)), illumObs);
            _measurementLab = _colorLib.XYZtoCIELab(xyzValues, illumObs);
            MeasuredColor = colorSwatch;

            ActionHelper.FireAction(MeasurementTaken);
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, selectedFormulaColorItem);
        }

        /// <summary>
        /// A measurement given as Lab alone has no reflectances. Later steps that need reflectances
        /// therefore skip geometry filtering: the colour collection filter returns its input
        /// unchanged and the paint line list uses the search-only branch. The swatch colour comes
        /// from Lab → XYZ → RGB under D50/10°.
        /// </summary>
        public void OnMeasurementCompleted(Lab lab)
        {
            ClearCorrectionMeasurementInformation();
            _measurementReflectanceSet = null;
            _measurementLab = lab;
            MeasuredColor = _colorLib.XYZtoRGB(_colorLib.LabToXYZ(lab, EIllumObs.D50_10));

            ActionHelper.FireAction(MeasurementTaken);
        }

        /// <summary>
        /// True for every search option except FormulaOnly.
        /// </summary>
        public bool IsSearchColorMatchEnabled()
        {
            return !(_settingsWrapper.FormulaSearchOption == EFormulaSearchOptions.FormulaOnly);
        }

        /// <summary>
        /// ClearMeasurementInformation wipes both the single measurement and any earlier correction
        /// before the new pair is stored. No event is fired here, and HasCorrectionInformation
        /// becomes true only if both measurements give a non-null Lab and reflectance set.
        /// </summary>
        public void SetCorrectionMeasurement(IMeasurement mistintMeasurement, Color mistintColor, 
            IMeasurement targetMeasurement, Color targetColor)
        {
            ClearMeasurementInformation();
            _correctionMistintReflectanceSet = _reflectanceSetFactory.CreateReflectanceSet(mistintMeasurement);
            _correctionMistintLab = mistintMeasurement.Lab;
            CorrectionMistintColor = mistintColor;
            _correctionTargetReflectanceSet = _reflectanceSetFactory.CreateReflectanceSet(targetMeasurement);
            _correctionTargetLab = targetMeasurement.Lab;
            CorrectionTargetColor = targetColor;
        }

        public bool IsSelectCanSizeVisible()
        {
            return HasSearchResults();
        }

        /// <summary>
        /// Base choice only applies when at least one current result comes from a Fandeck or
        /// EFandeck collection.
        /// </summary>
        public bool IsSelectBaseVisible()
        {
            return HasSearchResults() && FilteredColorCollectionItems.Any(item => item.ColorCollectionDatabaseType == EDatabaseType.Fandeck ||
                                                                                  item.ColorCollectionDatabaseType == EDatabaseType.EFandeck);
        }

        /// <summary>
        /// Uses the same test as IsSelectBaseVisible, so the base and illuminant selectors show or
        /// hide together.
        /// </summary>
        public bool IsSelectIlluminantVisible()
        {
            return HasSearchResults() && FilteredColorCollectionItems.Any(item => item.ColorCollectionDatabaseType == EDatabaseType.Fandeck ||
                                                                                  item.ColorCollectionDatabaseType == EDatabaseType.EFandeck);
        }

        public ColorCollectionListItem AllColorCollectionsItem { get; set; }

        private bool HasSearchResults()
        {
            return FilteredColorCollectionItems != null && FilteredColorCollectionItems.Count > 0;
        }

        /// <summary>
        /// Order matters: AllPaintLines is set true before SelectedPaintLine, so the setter's
        /// OnSelectedPaintLineChanged returns at once instead of indexing an emptied dictionary.
        /// The caches are then cleared so the next GetList calls rebuild them. Because
        /// ClearFormulaResults has just run, LoadGeneratedFormulas publishes an empty list.
        /// _productsForPart is not cleared here and survives resets.
        /// </summary>
        public void ResetSelections()
        {
            ClearSearchResults();
            AllColorCollections = true;
            AllPaintLines = true;
            AllProductLines = true;
            AllCanSizes = true;
            AutoBaseSelect = true;
            AutoIlluminantSelect = true;
            SelectedColorCollection = AllColorCollectionsItem;
            SelectedPaintLine = Strings.AllPaintLines;
            SelectedProduct = Strings.AllProducts;
            SelectedCanSize = Strings.AllCanSizes;
            SelectedBase = string.Empty;
            SelectedIlluminant = string.Empty;
            _colorCollections.Clear();
            _displayNameToPaintLineDatabases.Clear();
            _allFilteredColorCollections.Clear();
            _allFilteredPaintLines.Clear();
            _displayNameToBases.Clear();
            _displayNameToIlluminants.Clear();
            _paintLineDisplayList.Clear();
            ClearFormulaResults();
            ClearMeasurementInformation();
            GenericEventHandlerHelper.FireEvent(ReloadViewModel);
            LoadGeneratedFormulas();
            FireNoFormulaSelected();
        }

        public void ClearSearchResults()
        {
            _bindingFilteredColorCollection.Clear();
        }

        public string SelectedCanSize { get; set; }

        public bool AllCanSizes { get; set; }

        public bool AutoBaseSelect { get; set; }

        public string SelectedBase { get; set; }

        public bool AutoIlluminantSelect { get; set; }

        public string SelectedIlluminant { get; set; }

        /// <summary>
        /// Unlike SelectedPaintLine, setting this has no side effect; the branches that read it
        /// still depend on AllColorCollections.
        /// </summary>
        public ColorCollectionListItem SelectedColorCollection
        {
            get { return _selectedColorCollection; }
            set { _selectedColorCollection = value; }
        }

        public bool AllColorCollections { get; set; }

        /// <summary>
        /// Every assignment runs OnSelectedPaintLineChanged, which may change
        /// SelectedColorCollection and AllColorCollections as a side effect.
        /// </summary>
        public string SelectedPaintLine
        {
            get { return _selectedPaintLine; }
            set
            {
                _selectedPaintLine = value;
                OnSelectedPaintLineChanged();
            }
        }

        /// <summary>
        /// Color.Empty whenever no measurement is held; ClearMeasurementInformation resets it.
        /// </summary>
        public Color MeasuredColor { get; private set; }

        public Color CorrectionMistintColor { get; private set; }

        public Color CorrectionTargetColor { get; private set; }

        public bool IsMeasurementInformationAvailable()
        {
            return HasMeasurementInformation || HasCorrectionInformation;
        }

        public bool AllPaintLines { get; set; }

        public string SelectedProduct { get; set; }

        public bool AllProductLines { get; set; }

        /// <summary>
        /// Results are stored in the model and not published. LoadGeneratedFormulas must be called
        /// afterwards to hand them to the results model. Database types not listed here produce
        /// nothing.
        /// </summary>
        public void GenerateFormulasFor(IColorCollectionItem colorCollectionItem)
        {
            switch (colorCollectionItem.ColorCollectionDatabaseType)
            {
                case EDatabaseType.FormulaBook:
                    {
                        GenerateFormulasForFormulaBookItem(colorCollectionItem, _formulaBookDao);
                        break;
                    }
                case EDatabaseType.Fandeck:
                case EDatabaseType.EFandeck:
                    {
                        GenerateFormulasForFandeckItem(colorCollectionItem);
                        break;
                    }
                case EDatabaseType.PaintLine:
                    {
                        GenerateFormulasForPaintLineItem(colorCollectionItem);
                        break;
                    }
            }
        }

        /// <summary>
        /// A paint line item takes the formula-book path through the paint line DAO when its part
        /// number passes IsPaintLinePartNumber. Otherwise it is formulated like a fandeck item.
        /// </summary>
        private void GenerateFormulasForPaintLineItem(IColorCollectionItem colorCollectionItem)
        {
            if (IsPaintLinePartNumber(colorCollectionItem.PaintDatabasePartNumber))
            {
                GenerateFormulasForFormulaBookItem(colorCollectionItem, _paintLineDao);
            }
            else
            {
                GenerateFormulasForFandeckItem(colorCollectionItem);
            }
        }

        private bool IsPaintLinePartNumber(string paintDatabasePartNumber)
        {
            // Only the text before the first '-' is tested; a part with no dash is tested whole.
            // For example "A903-12" gives "A903", which contains the digits, while "12-903" gives
            // "12" and fails.
            return paintDatabasePartNumber.Split('-').First().Contains("903");
        }

        private void GenerateFormulasForFandeckItem(IColorCollectionItem item)
        {
            // Takes the first database in sorted order whose part matches and that is either an
            // EFandeck or a paint line the DAO reports as able to formulate.
            var paintDatabase =
                _paintLineFactory.GetSortedPaintLines()
                    .FirstOrDefault(
                        db =>
                            db.Part.Equals(item.PaintDatabasePartNumber) &&
                            (db.Type == EDatabaseType.EFandeck || IsPaintLineSupportsFormulation(db)));
            if (paintDatabase == null)
            {
                throw new ApplicationException(
                    "Could not find valid paint database for part number :" + item.PaintDatabasePartNumber);
            }

            // The can size, base, colorant file and product selections are resolved before
            // formulating, and each reads the current selection state.
            var canSize = GetSelectedCanSize(paintDatabase, item);
            var selectedBase = GetSelectedBase(paintDatabase, item.Product, canSize);
            var colorantFile = GetColorantFile(paintDatabase, item.Product);
            var productSelections = _galsaRio.GetSelectionsForProductName(paintDatabase, item.Product);
            // In correction mode the target is the correction target reflectances. Otherwise it is
            // the measured reflectances, or the item's stored reflectances when nothing was
            // measured.
            var reflectanceTarget = HasCorrectionInformation ? GetCorrectionReflectanceTarget() : GetFormulationReflectanceTarget(item);

            EGeometry targetGeometry;
            // The AlraLio check comes first, so a database flagged for both sphere types uses
            // GeometrySphereIncluded. Databases with neither flag use 0/45.
            if (paintDatabase.IsAlraLioSphereDatabase)
            {
                targetGeometry = EGeometry.GeometrySphereIncluded;
            }
            else if (paintDatabase.IsColorgenSphereDatabase)
            {
                targetGeometry = EGeometry.GeometrySphereColorgen;
            }
            else
            {
                targetGeometry = EGeometry.Geometry045;
            }

            // LCh is filled only once per item, computed from the target reflectances.
            // Sixteen-point data is interpolated to 31 points first; both go through ColorLib under
            // D50/10° and are then expressed as LCh under D50/10°.
            if (item.LCh == null)
            {
                double[] reflectances = reflectanceTarget.GetReflectances(targetGeometry);
                var xyz = _colorLib.ReflToXYZ(reflectances.Length == 16 ? ReflectanceConversion.Interpolate16To32(reflectances) : reflectances, EIllumObs.D50_10);
                item.LCh = _colorLib.XYZtoCIELCh(xyz, EIllumObs.D50_10);
            }

            // The correction flag is read twice, so the result type always matches the path that
            // produced the results.
            var formulationResults = HasCorrectionInformation ?
                Correct(item, paintDatabase, productSelections, colorantFile, canSize, selectedBase, reflectanceTarget) :
                Formulate(item, paintDatabase, productSelections, colorantFile, canSize, selectedBase, reflectanceTarget);
            var generatedFormulaType = HasCorrectionInformation ?
                EGeneratedFormulaType.Correction :
                EGeneratedFormulaType.Formulation;

            // Previous results, including any lookup result, are cleared only after formulation
            // returns. If Formulate or Correct throws, the earlier results stay in place.
            ClearFormulaResults();
            // The formulator is resolved once, outside the loop, and supplies the delimiters for
            // every item built from this database.
            var formulator = _formulatorFactory.GetFormulatorForDatabase(paintDatabase);
            foreach (var formulationResult in formulationResults)
            {
                var formulaCanResult = formulationResult.GetDefaultCanResult();
                _formulationResults.Add(
                    CreateFormulaColorItem(item, formulationResult, formulator.GetDelimitersForPaintDatabase(paintDatabase), 
                        new FormulaFormulationInfo(colorantFile, formulaCanResult.FormulaBase, formulationResult.PrimaryIlluminant, formulaCanResult.CanSize, reflectanceTarget), 
                            generatedFormulaType));
            }
        }

        private bool IsPaintLineSupportsFormulation(IDatabase db)
        {
            return db.Type == EDatabaseType.PaintLine && _paintLineDao.SupportsFormulation(db);
        }

        /// <summary>
        /// With a Lab-only measurement HasMeasurementInformation is true while
        /// _measurementReflectanceSet is null, so this returns null in that case.
        /// </summary>
        private ReflectanceSet GetFormulationReflectanceTarget(IColorCollectionItem item)
        {
            if (!HasMeasurementInformation)
            {
                return GetReflectanceSet(item);
            }
            return _measurementReflectanceSet;
        }

        private ReflectanceSet GetCorrectionReflectanceTarget()
        {
            return _correctionTargetReflectanceSet;
        }

        /// <summary>
        /// Starts from the stored mistint reflectances and aims at the given target. The illuminant
        /// comes from the manual or auto illuminant choice.
        /// </summary>
        private List<FormulationResult> Correct(IColorCollectionItem item, IDatabase paintDatabase,
            IList<string> productSelections, string colorantFile, ICanSize canSize, BaseSelection selectedBase, IReflectanceSet targetReflectanceSet)
        {
            var formulator = _formulatorFactory.GetFormulatorForDatabase(paintDatabase);

            var formulationResults = formulator.Correct(paintDatabase, _correctionMistintReflectanceSet, targetReflectanceSet,
                productSelections, item.Product, colorantFile, canSize, selectedBase, GetSelectedIlluminant(productSelections, paintDatabase));

            return formulationResults;
        }

        private List<FormulationResult> Formulate(IColorCollectionItem item, IDatabase paintDatabase,
                    IList<string> productSelections, string colorantFile, ICanSize canSize, BaseSelection selectedBase, IReflectanceSet targetReflectanceSet)
        {
            // Unlike Correct, this passes the item's AvailableBases to the formulator.
            return _formulatorFactory.GetFormulatorForDatabase(paintDatabase).Formulate(paintDatabase, targetReflectanceSet,
                productSelections, item.Product, colorantFile, canSize, selectedBase, GetSelectedIlluminant(productSelections, paintDatabase), item.AvailableBases);
        }

        private ICanSize GetSelectedCanSize(IDatabase database, IColorCollectionItem item)
        {
            // Precedence: the item's own can size name wins. Next, when AllCanSizes is set, the
            // first can size of the database is used. Otherwise SelectedCanSize is matched. Both
            // name matches compare lower-cased text, so "gallon" matches "GALLON". A missing
            // match, or an empty list under AllCanSizes, gives null.
            if (string.IsNullOrEmpty(item.CanSize))
            {
                if (AllCanSizes)
                {
                    var canSizes = _galsaRio.GetCanSizesFor(database);
                    if (canSizes.Count > 0)
                    {
                        return canSizes[0];
                    }
                }
                else
                {
                    var availableCanSizes = _galsaRio.GetCanSizesFor(database);
                    return availableCanSizes.FirstOrDefault(canSize => canSize.Name.ToLower().Equals(SelectedCanSize.ToLower()));
                }
            }
            else
            {
                var availableCanSizes = _galsaRio.GetCanSizesFor(database);
                return availableCanSizes.FirstOrDefault(canSize => canSize.Name.ToLower().Equals(item.CanSize.ToLower()));
            }

            return null;
        }

        private string GetColorantFile(IDatabase paintDatabase, string product)
        {
            return _galsaRio.GetColorantFileFor(paintDatabase, product);
        }

        private BaseSelection GetSelectedBase(IDatabase paintLine, string productLine, ICanSize canSize)
        {
            // Auto selection skips the lookup. Otherwise SelectedBase must be a key built by
            // GetListOfAvailableBases, or the indexer throws.
            if (AutoBaseSelect)
            {
                return _baseSelectionFactory.CreateAutoBaseSelection();
            }

            var selectedBase = _displayNameToBases[SelectedBase];
            var availableBases = _galsaRio.GetBasesForDatabase(paintLine, productLine, canSize);
            // The base is matched by display name against the bases the database offers for this
            // product and can size. If none matches, null is passed on to CreateBaseSelection.
            var matchingBase = availableBases.FirstOrDefault(availableBase => availableBase.DisplayName.Equals(selectedBase.DisplayName));

            return _baseSelectionFactory.CreateBaseSelection(matchingBase);
        }

        private IlluminantSelection GetSelectedIlluminant(IList<string> productSelections, IDatabase paintDatabase)
        {
            // Manual choice requires SelectedIlluminant to be a key filled by
            // GetListOfIlluminants.
            if (!AutoIlluminantSelect)
            {
                return _illuminantSelectionFactory.CreateIlluminantSelection(_displayNameToIlluminants[SelectedIlluminant]);
            }

            return GetAutoIlluminantSelection(productSelections, paintDatabase);
        }

        private IlluminantSelection GetAutoIlluminantSelection(IList<string> selections, IDatabase paintDatabase)
        {
            // Only 803-type databases with at least one product selection consult the database for
            // an illuminant. Every other case gets a plain auto selection.
            if (paintDatabase is IDatabase803 && selections.Count > 0)
            {
                var paintDatabaseDao = _daoFactory.CreatePaintDatabaseDao803();
                var productLineSelection = paintDatabaseDao.GetProductLineSelectionFromSelections(paintDatabase, selections);
                var illuminantDisplayName = paintDatabaseDao.GetAutoIlluminantFor(paintDatabase, productLineSelection);
                // The name the database returns is mapped through the current illuminant list. A
                // name missing from that list falls back to daylight.
                if (_displayNameToIlluminants.ContainsKey(illuminantDisplayName))
                {
                    return _illuminantSelectionFactory.CreateIlluminantSelection(_displayNameToIlluminants[illuminantDisplayName]);
                }
                return _illuminantSelectionFactory.CreateIlluminantSelection(EMelbezaIlluminant.MELBEZA_ILLUM_DAYLIGHT);
            }

            return _illuminantSelectionFactory.CreateAutoIlluminantSelection();
        }

        /// <summary>
        /// Each item takes its can size, base, volume and pigments from the result's default can
        /// result. The DeltaE shown is the formulator's match rating.
        /// </summary>
        private FormulaColorItem CreateFormulaColorItem(IColorCollectionItem item, FormulationResult formulationResult, 
            IDelimiters delimiters, IFormulaFormulationInfo formulaFormulationInfo, EGeneratedFormulaType generatedFormulaType)
        {
            var pigmentQuantityList = new ObservableCollection<IPigmentQuantity>();
            var formulaCanResult = formulationResult.GetDefaultCanResult();
            foreach (var pigmentQuantity in formulaCanResult.PigmentQuantityList)
            {
                pigmentQuantityList.Add(pigmentQuantity);
            }

            // The first four product selections fill the option values, and the rest are left
            // empty. With two selections, for example, Option1 and Option2 are set and Option3 and
            // Option4 are "".
            var options = GetSelectionsForProductName(item.Product, item.PaintDatabasePartNumber);
            return new FormulaColorItem
            {
                ColorCollectionItem = item,
                FormulaFormulationInfo = formulaFormulationInfo,
                Delimiters = delimiters,
                PigmentQuantityList = pigmentQuantityList,
                CanSize = formulaCanResult.CanSize.Name,
                BaseDisplayName = formulaCanResult.FormulaBase.DisplayName,
                BaseIdentifierName = formulaCanResult.FormulaBase.Name,
                PaintProduct = item.Product,
                Option1Title = string.Empty,
                Option2Title = string.Empty,
                Option3Title = string.Empty,
                Option4Title = string.Empty,
                Option1Value = options.Count > 0 ? options[0] : "",
                Option2Value = options.Count > 1 ? options[1] : "",
                Option3Value = options.Count > 2 ? options[2] : "",
                Option4Value = options.Count > 3 ? options[3] : "",
                DeltaE = formulationResult.MatchRating,
                IsCustomBase = false,
                GeneratedFormulaType = generatedFormulaType,
                CanVolume = (float) formulaCanResult.FormulaVolume,
                PopupMessage = formulationResult.PopupMessage
            };
        }

        /// <summary>
        /// Returns an empty list when no paint line has this part number, so the option values
        /// above become empty strings.
        /// </summary>
        private IList<string> GetSelectionsForProductName(string productName, string paintLinePartNumber)
        {
            var findDatabaseForID = _paintLineFactory.FindDatabaseForID(paintLinePartNumber);
            if (findDatabaseForID != null)
            {
                return _galsaRio.GetSelectionsForProductName(findDatabaseForID, productName);
            }

            IList<string> emptySelection = new List<string>();
            return emptySelection;
        }

        /// <summary>
        /// Paint lines are read through the same fandeck interface as fandecks. Any other type,
        /// EFandeck included, throws.
        /// </summary>
        private IFandeckDao GetFandeckDaoForDatabaseType(EDatabaseType databaseType)
        {
            switch (databaseType)
            {
                case EDatabaseType.Fandeck:
                    return _fandeckDao;

                case EDatabaseType.PaintLine:
                    return _paintLineDao;
  
                default:
                    throw new ApplicationException(string.Format("Database type of [{0}] does not have a fandeck dao", databaseType));
            }
        }

        /// <summary>
        /// The database is resolved from the item's collection part number, and the colour is found
        /// by name and number within it.
        /// </summary>
        private ReflectanceSet GetReflectanceSet(IColorCollectionItem item)
        {
            var colorItem =
                GetFandeckDaoForDatabaseType(item.ColorCollectionDatabaseType).GetColorItem(GetDatabaseForColorCollection(item.ColorCollectionPartNumber), item.Name, item.Number);
            return colorItem.GetReflectanceSet();
        }

        /// <summary>
        /// A lookup result replaces earlier results: _formulationResults is cleared and this
        /// becomes the single lookup result, which LoadGeneratedFormulas later publishes.
        /// </summary>
        private void GenerateFormulasForFormulaBookItem(IColorCollectionItem resultItem, IFormulaBookDao formulaBookDao)
        {
            // grab formula data from the formula book
            var formula = formulaBookDao.GetFormulaFor(resultItem.ColorCollectionPartNumber, resultItem.Name, resultItem.Number, resultItem.Product, resultItem.CanSize);
            if (formula == null)
            {
                throw new ApplicationException("Could not load formula");
            }

            // set up base selection for the same as that used by the formula book
            var baseSelectionItem = BuildFormulaFormulationInfo(resultItem, formulaBookDao);
            var pigmentQuantities = new ObservableCollection<IPigmentQuantity>();
            foreach (var pigmentQuantity in formula.PigmentQuantities)
            {
                pigmentQuantities.Add(pigmentQuantity);
            }

            // attempt to lookup LCh info
            if (resultItem.LCh == null && resultItem.ColorCollectionDatabaseType == EDatabaseType.FormulaBook)
            {
                resultItem.LCh = GetLChValueForFormulaBookResult(resultItem);
            }

            // attempt to lookup LCh info
            if (resultItem.LCh == null && resultItem.ColorCollectionDatabaseType == EDatabaseType.PaintLine)
            {
                resultItem.LCh = GetLChValueForPaintLineResult(resultItem);
            }

            // Lookups report DeltaE 0 and take base, can size volume, options and delimiters from
            // the stored formula rather than from a formulator.
            var formulaColorItem = new FormulaColorItem
            {
                CanSize = resultItem.CanSize,
                CanVolume = formula.CanSize.Volume,
                ColorCollectionItem = resultItem,
                BaseDisplayName = formula.BaseName,
                BaseIdentifierName = formula.BaseName,
                PigmentQuantityList = pigmentQuantities,
                PaintProduct = resultItem.Product,
                Option1Value = formula.Option1,
                Option2Value = formula.Option2,
                Option3Value = formula.Option3,
                Delimiters = formula.Delimiters,
                PopupMessage = formulaBookDao.GetFormulaMessage(resultItem.ColorCollectionPartNumber, formula.MessageID),
                DeltaE = 0,
                IsCustomBase = false,
                FormulaFormulationInfo = baseSelectionItem,
                GeneratedFormulaType = EGeneratedFormulaType.Lookup
            };

            // Runs after the item is built because it adds to that item's UnavailableCanSizes
            // list.
            UpdateAvailableCanSizes(resultItem, formula, formulaColorItem, formulaBookDao);

            _formulationResults.Clear();
            _lookupFormulaResult = formulaColorItem;
        }

        /// <summary>
        /// The DAO's reflectance set is cast to the concrete ReflectanceSet, so another
        /// implementation type would throw InvalidCastException. The can size and base are rebuilt
        /// from the item's own names and volume, with daylight and an empty colorant file.
        /// </summary>
        private static FormulaFormulationInfo BuildFormulaFormulationInfo(IColorCollectionItem colorCollectionItem, IFormulaBookDao formulaBookDao)
        {
            var reflectanceSet16 = (ReflectanceSet)formulaBookDao.GetReflectanceSetForColor(colorCollectionItem);
            var cansize = new CanSize(colorCollectionItem.CanSize, colorCollectionItem.CanSize, (float)colorCollectionItem.CanVolume, 0);
            var paintBase = new Base(colorCollectionItem.Base, colorCollectionItem.Base, 0);
            return new FormulaFormulationInfo(string.Empty, paintBase, EMelbezaIlluminant.MELBEZA_ILLUM_DAYLIGHT, cansize, reflectanceSet16);
        }

        /// <summary>
        /// Resolves the book entry to its number in the first linked fandeck and reads that
        /// colour's LCh. An empty linked number or a missing colour gives null.
        /// </summary>
        private LCh GetLChValueForFormulaBookResult(IColorCollectionItem item)
        {
            var linkedFandeck = FindFirstFandeckLinkedToFormulaBook(item.ColorCollectionPartNumber);
            if (linkedFandeck != null)
            {
                string startNumber;
                string startName;
                _linker.GetFandeckLinkToNumberForFormulaBookNumber(linkedFandeck, GetColorCollectionDatabase(item.ColorCollectionPartNumber), item.Name, item.Number, out startNumber, out startName);
                if (StringUtils.IsEmpty(startNumber))
                {
                    return null;
                }

                var colorItem = _fandeckDao.GetColorItem(linkedFandeck, startName, startNumber);
                if (colorItem != null)
                {
                    return colorItem.LCh;
                }
            }
            return null;
        }

        private LCh GetLChValueForPaintLineResult(IColorCollectionItem item)
        {
            var paintLineDb = GetColorCollectionDatabase(item.ColorCollectionPartNumber);
            // The paint line DAO is read through its fandeck interface.
            var colorItem = _paintLineDao.GetColorItem(paintLineDb, item.Name, item.Number);

            if (colorItem != null)
            {
                return colorItem.LCh;
            }
            return null;
        }

        /// <summary>
        /// Searches the filtered collections by part and returns null when the part is absent.
        /// </summary>
        private IDatabase GetColorCollectionDatabase(string partnumber)
        {
            var selectedColorCollection = _allFilteredColorCollections.FirstOrDefault(database => database.Part == partnumber);
            return selectedColorCollection == null ? null : selectedColorCollection.Database;
        }

        /// <summary>
        /// Walks every fandeck the factory knows in its order and returns the first whose linked
        /// part numbers include the formula book's part.
        /// </summary>
        private IDatabase FindFirstFandeckLinkedToFormulaBook(string formulaBookPartNumber)
        {
            foreach (var fandeck in _colorCollectionFactory.GetAllFandecks())
            {
                if (fandeck.HasLinkedDatabases)
                {
                    if (fandeck.LinkedDatabasePartNumbers.Contains(formulaBookPartNumber))
                    {
                        return fandeck;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Can sizes are checked against the formula's flags. Each size not allowed is added to the
        /// item's UnavailableCanSizes; allowed sizes are left out.
        /// </summary>
        private void UpdateAvailableCanSizes(IColorCollectionItem item, RaimaNet.Dao.Formula selectedFormula, IFormulaColorItem formulaColorItem,
            IFormulaBookDao formulaBookDao)
        {
            var canSizes = formulaBookDao.GetCanSizesForFormulaBook(item.PaintDatabasePartNumber);
            for (int index = 0; index < canSizes.Count; index++)
            {
                if (!FormulaBookCanSizeValidator.IsCanSizeAllowed(canSizes[index].Number, selectedFormula.MisFlags))
                {
                    formulaColorItem.UnavailableCanSizes.Add(canSizes[index]);
                }
            }
        }

        public void ClearFormulaResults()
        {
            _formulationResults.Clear();
            _lookupFormulaResult = null;
        }

        /// <summary>
        /// Built lazily. A build that yields nothing, as in the formulate-only and correction
        /// cases, is attempted again on the next call. The returned list is the live field, not a
        /// copy.
        /// </summary>
        public List<ColorCollectionListItem> GetListOfColorCollections()
        {
            if (_colorCollections.Count == 0)
            {
                BuildColorCollectionList();
            }

            ColorCollectionFactory.GetUniqueDisplayNames(_colorCollections);
            return _colorCollections;
        }

        /// <summary>
        /// Four outcomes. Measurement with FormulaOnly, and correction, leave both lists empty and
        /// force AllColorCollections. Measurement with any other option runs the palette-search
        /// filter. No measurement lists every sorted collection.
        /// </summary>
        private void BuildColorCollectionList()
        {
            _allFilteredColorCollections.Clear();
            _colorCollections.Clear();
            List<ColorCollectionListItem> sortedColorCollections = _colorCollectionFactory.GetSortedColorCollections();

            if (HasMeasurementInformation)
            {
                if (_settingsWrapper.FormulaSearchOption == EFormulaSearchOptions.FormulaOnly)
                {
                    BuildColorCollectionListForFormulateOnlyMeasurement();
                }
                else
                {
                    BuildColorCollectionListForPaletteSearch(sortedColorCollections);
                }
            }
            else if (HasCorrectionInformation)
            {
                BuildColorCollectionListForFormulateOnlyMeasurement();
            }
            else
            {
                foreach (var colorCollection in sortedColorCollections)
                {
                    _allFilteredColorCollections.Add(colorCollection);
                    _colorCollections.Add(colorCollection);
                }
            }
        }

        private void BuildColorCollectionListForPaletteSearch(IEnumerable<ColorCollectionListItem> sortedColorCollections)
        {
                // Keeps formula books that link to a fandeck and paint lines enabled in settings,
                // then drops those whose geometry the measurement cannot serve.
                var linkedFormulaBooks = sortedColorCollections.Where(colorCollection => IsLinkedFormulaBook(colorCollection.Database) 
                    || IsEnabledPaintLine(colorCollection.Database)).ToList();
                linkedFormulaBooks = FilterColorCollectionsForMeasurementGeometry(linkedFormulaBooks);
            
            foreach (var item in linkedFormulaBooks)
            {
                _allFilteredColorCollections.Add(item);
                _colorCollections.Add(item);
            }
        }

        private List<ColorCollectionListItem> FilterColorCollectionsForMeasurementGeometry(List<ColorCollectionListItem> colorCollections)
        {
            var filteredColorCollections = new List<ColorCollectionListItem>();
            // Without reflectances, as with a Lab-only measurement, nothing can be checked, so the
            // input list is returned unchanged.
            if (_measurementReflectanceSet == null)
            {
                return colorCollections;
            }
            var supportedGeometries = _measurementReflectanceSet.GetSupportedGeometries().ToList();
            foreach (var item in colorCollections)
            {
                // A formula book passes when any linked fandeck offers a geometry the measurement
                // supports. Paint lines are checked by their part number, and other types pass
                // unfiltered.
                if (item.Database.Type == EDatabaseType.FormulaBook)
                {
                    var linkedFandecks = _linker.GetFandecksLinkedToFormulaBook(_colorCollectionFactory.GetAllFandecks(), item.Database);
                    if (linkedFandecks.Any(linkedFandeck => supportedGeometries.Any(geometry => _fandeckDao.GetAvailableGeometriesForFandeck(linkedFandeck).Contains(geometry))))
                    {
                        filteredColorCollections.Add(item);
                    }
                }
                else if (IsPaintLine(item.Database) )
                {
                    if (GeometryMatchesMeasurement(item, supportedGeometries)) 
                    {
                        filteredColorCollections.Add(item);
                    }
                }
                else
                {
                    filteredColorCollections.Add(item);
                }
            }
            return filteredColorCollections;
        }

        /// <summary>
        /// An 'H' placed after the first character and before the first '-' marks a sphere paint
        /// line, which needs GeometrySphereIncluded. For example, "7H2-100" has 'H' at 1 and '-' at 3, so it is a
        /// sphere line. "72-H100" and parts with no dash need Geometry045.
        /// </summary>
        private bool GeometryMatchesMeasurement(ColorCollectionListItem collection, IEnumerable<EGeometry> supportedGeometries)
        {
            // When there is no '-', the dash index is -1, so the sphere test fails and 0/45 is
            // required.
            var paintLineGeometryIndicatorIndex = collection.Part.IndexOf('H');
            var formulaCodeIndex = collection.Part.IndexOf('-');
            return paintLineGeometryIndicatorIndex > 0 && paintLineGeometryIndicatorIndex < formulaCodeIndex ?
                supportedGeometries.Contains(EGeometry.GeometrySphereIncluded) : supportedGeometries.Contains(EGeometry.Geometry045);
        }

        private bool IsEnabledPaintLine(IDatabase database)
        {
            // The enabled list is re-read from settings on every call.
            var enabledPaintLines = _settingsWrapper.EnabledPaintLines.Cast<string>().ToList();
            bool isEnabled = enabledPaintLines.Contains(database.Part);
            return database.Type == EDatabaseType.PaintLine && isEnabled;
        }

        private bool IsPaintLine(IDatabase database)
        {
            return database.Type == EDatabaseType.PaintLine;
        }

        private bool IsLinkedFormulaBook(IDatabase selectedColorCollection)
        {
            // The type check short-circuits before DoesDatabaseHaveLinkedFandeck, which throws for
            // anything but a formula book.
            if (selectedColorCollection == null)
            {
                return false;
            }

            return selectedColorCollection.Type == EDatabaseType.FormulaBook && DoesDatabaseHaveLinkedFandeck(selectedColorCollection);
        }

        /// <summary>
        /// Paint lines always fail here. A formula book passes when linked both to a fandeck and to
        /// a paint database. Any other database passes when valid for the current instrument or
        /// measurement and no formula book links to it. A formula book missing either link fails.
        /// </summary>
        private bool IsLinkedFormulaBookOrOrphanedPaintDatabase(IDatabase database)
        {
            if (database.Type == EDatabaseType.PaintLine)
            {
                return false;
            }

            if (database.Type == EDatabaseType.FormulaBook && DoesDatabaseHaveLinkedFandeck(database) && DoesDatabaseHaveLinkedPaintDatabase(database))
            {
                return true;
            }

            if (database.Type != EDatabaseType.FormulaBook && IsDatabaseValidForCurrentMeasurementCondition(database))
            {
                return !DoesPaintDatabaseHaveLinkedFormulaBook(database);
            }

            return false;
        }

        private bool IsDatabaseValidForCurrentMeasurementCondition(IDatabase database)
        {
            // A reflectance measurement is judged by the geometries its data supports. Otherwise
            // validity follows the instruments chosen in settings.
            if (_measurementReflectanceSet != null)
            {
                return
                _paintLineGeometryFilter.IsPaintDatabaseValid(database, _measurementReflectanceSet.GetSupportedGeometries());
            }

            return _paintLineGeometryFilter.IsPaintDatabaseValid(database, _settingsWrapper.CurrentlySelectedInstrument,
                        _settingsWrapper.CurrentlySelectedPortableInstrument);
        }

        private bool DoesDatabaseHaveLinkedPaintDatabase(IDatabase database)
        {
            return database.HasLinkedDatabases;
        }

        /// <summary>
        /// Adds no collections; it only forces "all collections", so the caller's cleared lists
        /// stay empty.
        /// </summary>
        private void BuildColorCollectionListForFormulateOnlyMeasurement()
        {
            AllColorCollections = true;
        }

        /// <summary>
        /// Built lazily like the colour collection list. ReloadValidPaintLines forces a rebuild.
        /// </summary>
        public List<string> GetListOfPaintLines()
        {
            if (_paintLineDisplayList.Count == 0)
            {
                BuildPaintLineList();
            }
            return _paintLineDisplayList;
        }

        public void ReloadValidColorCollections()
        {
            BuildColorCollectionList();
        }

        public void ReloadValidPaintLines()
        {
            BuildPaintLineList();
        }

        /// <summary>
        /// The branches are tried in order: measurement, correction, selected formula book,
        /// selected fandeck, selected paint line, then everything. Each branch fills
        /// _displayNameToPaintLineDatabases, and its keys become the display list afterwards.
        /// </summary>
        private void BuildPaintLineList()
        {
            _paintLineDisplayList.Clear();
            var sortedPaintLines = _paintLineFactory.GetSortedPaintLines();
            if (HasMeasurementInformation)
            {
                BuildPaintLineListForMeasurement(sortedPaintLines);
            }
            else if (HasCorrectionInformation)
            {
                BuildPaintLineListForCorrection(sortedPaintLines);
            }
            else if (IsFormulaBookColorCollectionSelected())
            {
                BuildPaintLineListForSelectedFormulaBook(sortedPaintLines);
            }
            else if (IsFandeckColorCollectionSelected())
            {
                BuildPaintLineListForSelectedFandeckItem(sortedPaintLines);
            }
            else if (IsPaintLineColorCollectionSelected())
            {
                BuildPaintLineListForSelectedPaintLine(sortedPaintLines);
            }
            else
            {
                BuildAllPaintLinesPaintLineList(sortedPaintLines);
            }
            _paintLineDisplayList.AddRange((_displayNameToPaintLineDatabases.Keys.ToList()));
        }

        private void BuildPaintLineListForMeasurement(IEnumerable<IDatabase> sortedPaintLines)
        {
            // A Lab-only measurement has no geometries to filter by, so it gets the search-only
            // list whatever the search option is.
            if (_measurementReflectanceSet == null)
            {
                BuildPaintLineListForMeasurementSearchOnly(sortedPaintLines);
                return;
            }
            switch (_settingsWrapper.FormulaSearchOption)
            {
                case EFormulaSearchOptions.FormulaOnly:
                    BuildPaintLineListForMeasurementFormulateOnly(sortedPaintLines);
                    break;
                case EFormulaSearchOptions.SearchOnly:
                    BuildPaintLineListForMeasurementSearchOnly(sortedPaintLines);
                    break;
                case EFormulaSearchOptions.SearchUsingFormulaWhenFails:
                case EFormulaSearchOptions.SearchAlwaysFormulate:
                    BuildPaintLineListForMeasurementSearchAndFormulate(sortedPaintLines);
                    break;
            }
        }

        private void BuildPaintLineListForCorrection(IEnumerable<IDatabase> sortedPaintLines)
        {
            BuildPaintLineListForMeasurementFormulateOnly(sortedPaintLines);
        }

        /// <summary>
        /// Returns false when all collections are chosen. Otherwise it reads the selected
        /// collection's Database, which must then be set.
        /// </summary>
        private bool IsFandeckColorCollectionSelected()
        {
            if (AllColorCollections)
            {
                return false;
            }
            return SelectedColorCollection.Database.Type == EDatabaseType.Fandeck;
        }

        private bool IsFormulaBookColorCollectionSelected()
        {
            if (AllColorCollections)
            {
                return false;
            }
            return SelectedColorCollection.Database.Type == EDatabaseType.FormulaBook;
        }

        private bool IsPaintLineColorCollectionSelected()
        {
            if (AllColorCollections)
            {
                return false;
            }
            return SelectedColorCollection.Database.Type == EDatabaseType.PaintLine;
        }

        /// <summary>
        /// Cross-lookup needs both the settings switch and a selected formula book that links to a
        /// fandeck.
        /// </summary>
        private bool IsSelectedColorCollectionCrossLinked()
        {
            return _settingsWrapper.IsCrossPaintLinesLookup && IsLinkedFormulaBook(SelectedColorCollection.Database);
        }

        private bool IsValidCrossEFB(IDatabase db)
        {
            // True when the book is cross-linked and the given database is not one of the paint
            // databases the book links to directly.
            return IsSelectedColorCollectionCrossLinked() && !_linker.GetLinkedPaintDatabasePartNumbersForFormulaBook(SelectedColorCollection.Database.Path).Any(linkedPart => linkedPart.Equals(db.Part));
        }

        private void BuildPaintLineListForSelectedPaintLine(IList<IDatabase> sortedPaintLines)
        {
            var selectedCollection = SelectedColorCollection;
            // Matches paint lines by the selected collection's part. If none match, the
            // formulation-capable list is used instead.
            var availablePaintLines = sortedPaintLines.Where(database => database.Part == selectedCollection.Part).ToList();
            availablePaintLines = _paintLineFactory.SortPaintLines(availablePaintLines);
            _allFilteredPaintLines.Clear();
            _displayNameToPaintLineDatabases.Clear();
            foreach (var paintLine in availablePaintLines)
            {
                _allFilteredPaintLines.Add(paintLine);
                AddDatabaseForDisplayName(ColorCollectionFactory.GetUniqueDisplayName(paintLine, sortedPaintLines), paintLine);
            }
            if (_allFilteredPaintLines.Count == 0)
            {
                BuildPaintLineListForSelectedFandeckItem(sortedPaintLines);
            }
        }

        private void BuildPaintLineListForSelectedFormulaBook(IList<IDatabase> sortedPaintLines)
        {
            // Display names are made unique against all paint lines plus the cross-linked ones, so
            // an added cross-linked line gets a name distinct from the book's own lines.
            var displayNames = new List<IDatabase>();
            displayNames.AddRange(sortedPaintLines);

            var selectedCollection = SelectedColorCollection;
            var availablePaintLines = sortedPaintLines.Where(database => database.Part == selectedCollection.Part).ToList();
            // Cross-linking also offers geometry-valid paint lines the book does not link to
            // directly, such as an unrelated EFandeck.
            if (IsSelectedColorCollectionCrossLinked())
            {
                var crossLinkedPaintLines = FilterPaintDatabasesForCurrentMeasurementReflectanceSet(sortedPaintLines);
                displayNames.AddRange(crossLinkedPaintLines);
                var linkedPaintLines = _linker.GetLinkedPaintDatabasePartNumbersForFormulaBook(selectedCollection.Database.Path);
                foreach (var paintline in crossLinkedPaintLines)
                {
                    if (!linkedPaintLines.Any(linkedPart => linkedPart.Equals(paintline.Part)))
                    {
                        availablePaintLines.Add(paintline);
                    }
                }
            }

            var sortedPaintLinesOrder = _paintLineFactory.SortPaintLines(availablePaintLines);
            _allFilteredPaintLines.Clear();
            _displayNameToPaintLineDatabases.Clear();
            foreach (var paintLine in sortedPaintLinesOrder)
            {
                _allFilteredPaintLines.Add(paintLine);
                AddDatabaseForDisplayName(ColorCollectionFactory.GetUniqueDisplayName(paintLine, displayNames), paintLine);
            }
        }

        private void BuildPaintLineListForSelectedFandeckItem(IEnumerable<IDatabase> sortedPaintLines)
        {
            _allFilteredPaintLines.Clear();
            _displayNameToPaintLineDatabases.Clear();
            var formulationAvailablePaintLines = FilterOnlySupportsFormulationDatabases(sortedPaintLines);

            foreach (var paintLine in formulationAvailablePaintLines)
            {
                _allFilteredPaintLines.Add(paintLine);
                AddDatabaseForDisplayName(ColorCollectionFactory.GetUniqueDisplayName(paintLine, formulationAvailablePaintLines), paintLine);
            }
        }

        private void AddDatabaseForDisplayName(string uniqueDisplayName, IDatabase database)
        {
            // On a name clash the first database keeps the name. The later one is still in
            // _allFilteredPaintLines but cannot be chosen by name.
            if (!_displayNameToPaintLineDatabases.ContainsKey(uniqueDisplayName))
            {
                _displayNameToPaintLineDatabases.Add(uniqueDisplayName, database);
            }
        }

        private IEnumerable<IDatabase> FilterOnlySupportsFormulationDatabases(IEnumerable<IDatabase> databases)
        {
            return databases.Where(database => _paintLineGeometryFilter.IsFormulationCapableDatabase(database)).ToList();
        }

        private void BuildPaintLineListForMeasurementFormulateOnly(IEnumerable<IDatabase> sortedPaintLines)
        {
            _allFilteredPaintLines.Clear();
            _displayNameToPaintLineDatabases.Clear();
            // Keeps databases that can formulate, then keeps those the measured geometries
            // support.
            var formulationAvailablePaintLines = FilterOnlySupportsFormulationDatabases(sortedPaintLines);

            var availableFormulationPaintLines =
                FilterPaintDatabasesForCurrentMeasurementReflectanceSet(formulationAvailablePaintLines);

            foreach (var paintLine in availableFormulationPaintLines)
            {
                _allFilteredPaintLines.Add(paintLine);
                AddDatabaseForDisplayName(ColorCollectionFactory.GetUniqueDisplayName(paintLine, availableFormulationPaintLines), paintLine);
            }
        }

        private IEnumerable<IDatabase> FilterPaintDatabasesForCurrentMeasurementReflectanceSet(IEnumerable<IDatabase> sortedPaintLines)
        {
            // Returns its input unchanged when no reflectances are held, so Lab-only and
            // unmeasured cases are not geometry-filtered.
            if (_measurementReflectanceSet == null)
            {
                return sortedPaintLines;
            }
            var availableGeometries = _measurementReflectanceSet.GetSupportedGeometries().ToList();
            return _paintLineGeometryFilter.FilterAvailablePaintDatabases(sortedPaintLines, availableGeometries);
        }

        private void BuildPaintLineListForMeasurementSearchOnly(IEnumerable<IDatabase> sortedPaintLines)
        {
            // A selected formula book or paint line takes precedence over the generic search list.
            if (IsFormulaBookColorCollectionSelected())
            {
                BuildPaintLineListForSelectedFormulaBook(sortedPaintLines.ToList());
                return;
            }

            if (IsPaintLineColorCollectionSelected())
            {
                BuildPaintLineListForSelectedPaintLine(sortedPaintLines.ToList());
                return;
            }

            _allFilteredPaintLines.Clear();
            _displayNameToPaintLineDatabases.Clear();
            var searchAvailablePaintLines = sortedPaintLines.Where(database => 
                IsLinkedFormulaBook(database) || IsPaintLine(database)).ToList();

            foreach (var paintLine in searchAvailablePaintLines)
            {
                _allFilteredPaintLines.Add(paintLine);
                AddDatabaseForDisplayName(ColorCollectionFactory.GetUniqueDisplayName(paintLine, searchAvailablePaintLines), paintLine);
            }
        }

        private void BuildPaintLineListForMeasurementSearchAndFormulate(IEnumerable<IDatabase> sortedPaintLines)
        {
            _allFilteredPaintLines.Clear();
            _displayNameToPaintLineDatabases.Clear();
            // This query is not materialized, so its predicate, with its DAO and linker calls,
            // runs again each time it is enumerated, including once per unique-name call below.
            IEnumerable<IDatabase> validSearchAndFormulatePaintLines = sortedPaintLines.Where(database =>
                IsPaintLineHasFormulas(database) || IsLinkedFormulaBookOrOrphanedPaintDatabase(database));

            IEnumerable<IDatabase> validSearchPaintLines =
                FilterPaintDatabasesForCurrentMeasurementReflectanceSet(
                    validSearchAndFormulatePaintLines);

            foreach (var paintLine in validSearchPaintLines)
            {
                _allFilteredPaintLines.Add(paintLine);
                // Unique names are computed against the set before geometry filtering, so a name
                // does not change when the measurement hides a sibling line.
                AddDatabaseForDisplayName(ColorCollectionFactory.GetUniqueDisplayName(paintLine, validSearchAndFormulatePaintLines), paintLine);
            }
        }

        private bool IsPaintLineHasFormulas(IDatabase database)
        {
            return database.Type == EDatabaseType.PaintLine &&
                   _galsaRio.GetColorCollectionListForPaintLine(database).Count > 0;
        }

        private bool DoesDatabaseHaveLinkedFandeck(IDatabase formulaBook)
        {

            if (formulaBook.Type != EDatabaseType.FormulaBook)
            {
                throw new ApplicationException("Database must be a Formulabook database");
            }
            // Uses the installed fandeck snapshot taken at construction, while
            // FindFirstFandeckLinkedToFormulaBook asks the colour collection factory.
            return _linker.GetFandecksLinkedToFormulaBook(_fandeckDatabaseList, formulaBook).Count > 0;
        }

        private bool DoesPaintDatabaseHaveLinkedFormulaBook(IDatabase paintDatabase)
        {
            // Only EFandeck databases are accepted; any other type throws.
            if (paintDatabase.Type != EDatabaseType.EFandeck)
            {
                throw new ApplicationException("Database must be a Paint database");
            }

            return _linker.GetFormulaBooksLinkedToPaintDatabase(_daoFactory.CreateRaimaDao().FormulaBookDatabaseList,
                paintDatabase).Count > 0;
        }

        private void BuildAllPaintLinesPaintLineList(IList<IDatabase> sortedPaintLines)
        {
            _allFilteredPaintLines.Clear();
            _displayNameToPaintLineDatabases.Clear();
            // Passes InstrumentType.None for the bench instrument, so only the portable instrument
            // from settings narrows this list.
            var availablePaintLines =
                _paintLineGeometryFilter.FilterAvailablePaintLines(sortedPaintLines, InstrumentType.None,
                    _settingsWrapper.CurrentlySelectedPortableInstrument);
            foreach (var paintLine in availablePaintLines)
            {
                _allFilteredPaintLines.Add(paintLine);
                AddDatabaseForDisplayName(ColorCollectionFactory.GetUniqueDisplayName(paintLine, sortedPaintLines), paintLine);
            }
        }

        public void SetSelectedPaintLine(IDatabase paintLine)
        {
            // Finds the name whose database is the given instance. The result is null when the
            // database is not listed, and the SelectedPaintLine setter runs either way.
            SelectedPaintLine = _displayNameToPaintLineDatabases.Where(
                displayNameToPaintLineDatabase => displayNameToPaintLineDatabase.Value == paintLine)
                                                             .Select(displayNameToPaintLineDatabase => displayNameToPaintLineDatabase.Key)
                                                             .FirstOrDefault();
        }

        public SmartObservableCollection<string> GetListOfProductsForCurrentPaintLine()
        {
            var availableProducts = new SmartObservableCollection<string>();
            if (AllPaintLines)
            {
                // With all paint lines chosen, palette-search formulation adds orphan products
                // from linked paint databases; otherwise the cached per-part product lists are
                // used.
                availableProducts.AddRange(IsPaletteSearchFormulateReady() ? GetAllProductsForAllLinkedAndOrphanedPaintLines() : GetAllProductsForAllPaintLines());
            }
            else
            {
                var databaseForCurrentPaintLine = GetSelectedPaintLine();
                // A selected formula book in palette-formulate mode also offers products of its
                // linked paint databases that no formula book covers.
                if (IsPaletteSearchFormulateReady() && databaseForCurrentPaintLine.Type == EDatabaseType.FormulaBook)
                {
                    availableProducts.AddRange(GetAllProductsAndLinkedPaintLineOrphanProducts(databaseForCurrentPaintLine));
                }
                else
                {
                    availableProducts.AddRange(_galsaRio.GetListofProductsFor(databaseForCurrentPaintLine));
                }
            }
            // Sorted here, so the unsorted results of the helpers are ordered before display.
            availableProducts.Sort();
            return availableProducts;
        }

        private bool IsPaletteSearchFormulateReady()
        {
            // SearchUsingFormulaWhenFails counts even without a measurement, while
            // SearchAlwaysFormulate needs one. With no measurement, for example, only the first of
            // the two options returns true.
            return (HasMeasurementInformation && _settingsWrapper.FormulaSearchOption == EFormulaSearchOptions.SearchAlwaysFormulate) ||
                (_settingsWrapper.FormulaSearchOption == EFormulaSearchOptions.SearchUsingFormulaWhenFails);
        }

        private IEnumerable<string> GetAllProductsAndLinkedPaintLineOrphanProducts(IDatabase selectedDatabase)
        {
            if (selectedDatabase.Type != EDatabaseType.FormulaBook)
            {
                throw new ApplicationException("This method should only be called with FormulaBook databases");
            }

            var productLineList = new List<string>();
            productLineList.AddRange(_galsaRio.GetListofProductsFor(selectedDatabase));

            // For each linked part that resolves to a paint database valid for the current
            // measurement, adds the products not linked to this one book.
            foreach (var partNumber in selectedDatabase.LinkedDatabasePartNumbers)
            {
                var paintDatabase = _paintLineFactory.FindDatabaseForID(partNumber);
                if (paintDatabase != null && IsDatabaseValidForCurrentMeasurementCondition(paintDatabase))
                {
                    var productLinesNotLinkedToFormulaBooks =
                        _galsaRio.GetListofProductsFor(paintDatabase)
                                  .Where(product => !IsProductLinked(new List<IDatabase> {selectedDatabase}, paintDatabase, product)).ToList();
                    productLineList.AddRange(productLinesNotLinkedToFormulaBooks);
                }
            }
            return productLineList;
        }

        private IEnumerable<string> GetAllProductsForAllLinkedAndOrphanedPaintLines()
        {
            var productLineList = new List<string>();

            // The orphan check tests against every listed formula book, not just the one being
            // walked, so a product linked to any of them is left out.
            var allAvailableFormulaBookDatabases = _displayNameToPaintLineDatabases.Values.Where(database => database.Type == EDatabaseType.FormulaBook).ToList();
            
            foreach (var database in _displayNameToPaintLineDatabases.Values)
            {
                productLineList.AddRange(_galsaRio.GetListofProductsFor(database));
                if (database.Type == EDatabaseType.FormulaBook)
                {
                    foreach (var partNumber in database.LinkedDatabasePartNumbers)
                    {
                        var paintDatabase = _paintLineFactory.FindDatabaseForID(partNumber);
                        if (paintDatabase != null && IsDatabaseValidForCurrentMeasurementCondition(paintDatabase))
                        {
                            var productLinesNotLinkedToFormulaBooks =
                                _galsaRio.GetListofProductsFor(paintDatabase)
                                          .Where(product => !IsProductLinked(allAvailableFormulaBookDatabases, paintDatabase, product)).ToList();
                            productLineList.AddRange(productLinesNotLinkedToFormulaBooks);
                        }
                    }
                }
            }
            // Duplicates are removed and the list sorted before it is returned.
            var returnedList = new List<string>(productLineList.Distinct());
            returnedList.Sort();
            return returnedList;
        }

        private bool IsProductLinked(IList<IDatabase> formulaBooks, IDatabase paintDatabase,
                string product)
        {
            return _linker.IsPaintDatabaseProductLinked(formulaBooks, paintDatabase, product);
        }

        /// <summary>
        /// Cache of products per database part, created on first use. ResetSelections does not
        /// clear it, so it lasts for the life of the model.
        /// </summary>
        private Dictionary<string, IList<string>> _productsForPart = null;

        /// <summary>
        /// this was changed this to use caching as only products listed specifically in the formulas were allowed to be used.
        /// for example, if a pr47 is displayed in the database, which is fine, but it has no formulas then the product would not be
        /// put into the dropdown list.  Now, all products available in the database are put into the dropdown list.  This solves the
        /// problem if a user was attempting to search with a specific product in mind.
        /// </summary>
        private IEnumerable<string> GetAllProductsForAllPaintLines()
        {
            var productLineList = new List<string>();

            if (_productsForPart == null)
            {
                _productsForPart = new Dictionary<string, IList<string>>();
            }
            foreach (var database in _displayNameToPaintLineDatabases.Values)
            {
                // A cached empty list is reloaded, but LoadProductsForDatabasePart keeps the
                // existing key, so an empty entry is fetched again on every call.
                if (_productsForPart.ContainsKey(database.Part))
                {
                    var productsForPart = _productsForPart[database.Part];
                    if (!productsForPart.Any())
                    {
                        productsForPart = LoadProductsForDatabasePart(database);
                    }
                    productLineList.AddRange(productsForPart);
                    continue;
                }
                var products = LoadProductsForDatabasePart(database);
                productLineList.AddRange(products);
            }
            // Distinct but unsorted; GetListOfProductsForCurrentPaintLine sorts it.
            return new List<string>(productLineList.Distinct());
        }

        private IList<string> LoadProductsForDatabasePart(IDatabase db)
        {
            var products = _galsaRio.GetListofProductsFor(db);
            if (!_productsForPart.ContainsKey(db.Part))
            {
                _productsForPart.Add(db.Part, products);
            }
            return products;
        }

        public IList<string> GetListOfAvailableCanSizes()
        {
            // Gathers every can size of every listed paint line, then keeps, for each search
            // result, the first can size whose name equals the result's name exactly.
            var allCanSizes = new List<ICanSize>();

            foreach (var database in _displayNameToPaintLineDatabases.Values)
            {
                var tempListInsideforeach =
                      _galsaRio.GetCanSizesFor(database);
                allCanSizes.AddRange(tempListInsideforeach);
            }

            List<ICanSize> availableCanSizes = new List<ICanSize>();
            if (FilteredColorCollectionItems != null)
            {
                // Results with no matching can size add nothing. Results "Quart", "Quart" and
                // "Gallon" add two Quart entries and one Gallon before de-duplication.
                availableCanSizes.AddRange(FilteredColorCollectionItems.Select(item => allCanSizes.FindAll(canSize => canSize.Name.Equals(item.CanSize)))
                                                                 .Where(
                                                                     matchingCanSizes =>
                                                                     matchingCanSizes.Any()).Select(matchingCanSizes => matchingCanSizes.First())
                                                                 .ToList());
            }

            _allDistinctOrderedCanSizes.Clear();
            _allDistinctOrderedCanSizes.AddRange(CanSize.GetAllDistinctOrderedCanSizes(availableCanSizes));
            var availableCanSizeNames = _allDistinctOrderedCanSizes.Select(size => size.Name).ToList();
            return availableCanSizeNames;
        }

        public void SetSelectedCanSize(ICanSize canSize)
        {
            // Null when the given name is not in the last built list.
            SelectedCanSize = _allDistinctOrderedCanSizes.Where(can => can.Name == canSize.Name).Select(can => can.Name).FirstOrDefault();
        }

        public List<string> GetListOfAvailableBases()
        {
            // Rebuilt from the current search results on each call, so bases from earlier searches
            // drop out.
            _displayNameToBases.Clear();

            var availableBases = new List<IBase>();
            if (FilteredColorCollectionItems != null)
            {
                foreach (var item in FilteredColorCollectionItems)
                {
                    availableBases.AddRange(item.AvailableBases);
                }
            }
            
            foreach (var paintBase in GetAllDistinctOrderedBases(availableBases))
            {
                if (!_displayNameToBases.ContainsKey(paintBase.DisplayName))
                {
                    _displayNameToBases.Add(paintBase.DisplayName, paintBase);
                }
            }

            var availableBaseNames = _displayNameToBases.Select(basePair => basePair.Key).ToList();
            return availableBaseNames;
        }

        public void SetSelectedBase(IBase selectedBase)
        {
            // Null when no listed base has that display name.
            SelectedBase =
                _displayNameToBases.Where(nameToBases => nameToBases.Value.DisplayName == selectedBase.DisplayName).Select(
                    nameToBases => nameToBases.Key).FirstOrDefault();
        }

        /// <summary>
        /// Display names come from MelbezaIlluminant.ToString. An illuminant whose name repeats
        /// an earlier one is dropped.
        /// </summary>
        public List<string> GetListOfIlluminants()
        {
            var availableIlluminants = _galsaRio.GetAvailableIlluminants();

            // Cleared on each call, so manual and auto illuminant lookups see only the illuminants
            // last listed.
            _displayNameToIlluminants.Clear();

            foreach (var illuminant in availableIlluminants)
            {
                if (!_displayNameToIlluminants.ContainsKey(MelbezaIlluminant.ToString(illuminant)))
                {
                    _displayNameToIlluminants.Add(MelbezaIlluminant.ToString(illuminant), illuminant);
                }
            }

            var availableIlluminantNames = _displayNameToIlluminants.Select(illuminantPair => illuminantPair.Key).ToList();

            return availableIlluminantNames;
        }

        private static IEnumerable<IBase> GetAllDistinctOrderedBases(IEnumerable<IBase> bases)
        {
            // Keeps the first base per display name, then sorts the survivors by display name.
            return bases.GroupBy(x => x.DisplayName).Select(x => x.First()).OrderBy(x => x.DisplayName).ToList();
        }

        private IEnumerable<FormulaDesignator> BuildFormulaDesignators(string searchFilter, object sender)
        {
            // Precedence is measurement, then correction, then a text lookup with the search
            // filter.
            if (HasMeasurementInformation)
            {
                return BuildDesignatorsForMeasurement(sender);
            }

            return HasCorrectionInformation ? BuildDesignatorsForCorrection(sender) : SearchColors(searchFilter, sender);
        }

        public void Search(string searchFilter, object sender)
        {
            // Designators are built before the old results are cleared. When the sender is not a
            // BackgroundWorker, a new worker stands in whose CancellationPending is false, so the
            // loop runs to the end.
            var formulaDesignators = BuildFormulaDesignators(searchFilter, sender);
            ClearSearchResults();
            var worker = sender as BackgroundWorker ?? new BackgroundWorker();
            if (worker.CancellationPending)
            {
                return;
            }

            foreach (var designator in formulaDesignators)
            {
                // Cancellation stops the fill partway, leaving only the items added so far.
                if (worker.CancellationPending)
                {
                    return;
                }

                // An empty designator colour is shown as white with its swatch hidden. The base is
                // left empty, and the available bases are carried along for later base selection.
                var collectionItem = new ColorCollectionItem
                {
                    Color = designator.Color,
                    Name = designator.Name,
                    Number = designator.Number,
                    DE = designator.PaletteSearchDeltaE,
                    DEVisible = designator.IsPaletteSearchDeltaEVisible ? Visibility.Visible : Visibility.Collapsed,
                    FormattedDE = _paletteSearch.CreateFormattedDeltaE(designator.PaletteSearchDeltaE, designator.IsPaletteSearchDeltaEVisible),
                    ColorCollection = designator.ColorCollectionName,
                    ColorCollectionPartNumber = designator.ColorCollection.Part,
                    PaintDatabase = designator.PaintLine.Name,
                    PaintDatabasePartNumber = designator.PaintLine.Part,
                    ColorCollectionDatabaseType = designator.ColorCollectionDatabaseType,
                    Product = designator.ProductLine,
                    DisplayedProduct = designator.DisplayedProductLine,
                    CanSize = designator.CanSize.Name,
                    CanVolume = designator.CanSize.Volume,
                    Base = string.Empty,
                    HexColor = designator.Color == Color.Empty ? ColorTranslator.ToHtml(Color.White) : ColorTranslator.ToHtml(designator.Color),
                    ColorSwatchVisible = designator.Color == Color.Empty ? Visibility.Hidden : Visibility.Visible,
                    AvailableBases = designator.AvailableBases
                };
                _bindingFilteredColorCollection.Add(collectionItem);
            }
        }

        private string GetProductLineSearchFilter()
        {
            // An empty filter means every product line.
            return !AllProductLines ? SelectedProduct : string.Empty;
        }

        public void InitializeNavigationMode()
        {
            ResetSelections();
        }

        public ObservableCollection<IColorCollectionItem> FilteredColorCollectionItems
        {
            get { return _bindingFilteredColorCollection; }
        }

        /// <summary>
        /// Also resets the shared results model, then announces an empty selection.
        /// </summary>
        public void ClearAllFormulas()
        {
            ClearFormulaResults();
            _formulaResultsModel.Reset();
            FireNoFormulaSelected();
        }

        private void FireNoFormulaSelected()
        {
            // Placeholder item with empty strings and null pigments that signals "no formula
            // selected" to listeners.
            var formulaColorItem = new FormulaColorItem
            {
                CanSize = string.Empty,
                ColorCollectionItem = new ColorCollectionItem
                {
                },
                BaseDisplayName = string.Empty,
                BaseIdentifierName = string.Empty,
                PigmentQuantityList = null,
                PaintProduct = string.Empty
            };
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, formulaColorItem);
        }

        private IEnumerable<FormulaDesignator> BuildDesignatorsForMeasurement(object sender)
        {
            // Passes the measured colour, Lab and reflectance set; the reflectance set is null for
            // a Lab-only measurement.
            return _formulaDesignatorBuilder.BuildDesignatorsForMatch(MeasuredColor, _measurementLab,
                _measurementReflectanceSet, BuildSelectedExpertOptions(), sender, _fandeckDatabaseList);
        }

        private IEnumerable<FormulaDesignator> BuildDesignatorsForCorrection(object sender)
        {
            // Uses the correction target colour and the mistint reflectances.
            return _formulaDesignatorBuilder.BuildDesignatorsForCorrection(CorrectionTargetColor,
                BuildSelectedExpertOptions(), _correctionMistintReflectanceSet, sender);
        }

        private IEnumerable<FormulaDesignator> SearchColors(string searchFilter, object sender)
        {
            var selectedExpertOptions = BuildSelectedExpertOptions();
            var formulaDesignators = _formulaDesignatorBuilder.BuildDesignatorsForLookup(searchFilter, 
                selectedExpertOptions, sender, _fandeckDatabaseList).ToList();

            var worker = sender as BackgroundWorker ?? new BackgroundWorker();
            if (worker.CancellationPending)
            {
                return formulaDesignators;
            }
            // Check for Cross Linked EFB's via specific fandecks
            var selectedCollection = SelectedColorCollection;
            // With no paint line chosen and a cross-linked formula book selected, a second lookup
            // runs against the book's first linked fandeck. Its results are appended to the first
            // lookup's.
            if (GetSelectedPaintLine() == null && IsSelectedColorCollectionCrossLinked() && selectedCollection.Database.Type == EDatabaseType.FormulaBook)
            {
                // Only the options object is changed; SelectedColorCollection on the model is
                // untouched.
                selectedExpertOptions.SelectedColorCollection = new ColorCollectionListItem
                {
                    Database = _linker.GetFandecksLinkedToFormulaBook(_fandeckDatabaseList, selectedCollection.Database).FirstOrDefault()
                };
                formulaDesignators.AddRange(_formulaDesignatorBuilder.BuildDesignatorsForLookup(searchFilter,
                    selectedExpertOptions, sender, _fandeckDatabaseList));
            }
            return formulaDesignators;
        }

        private IDatabase GetDatabaseForColorCollection(string partNumber)
        {
            // A part found among the filtered collections uses that collection's database. A
            // collection without one falls back to the linked fandeck or GetSelectedEFBOrFandeck.
            // An unknown part is looked up among the installed fandecks, giving null if none
            // match.
            var selectedCollection = _allFilteredColorCollections.FirstOrDefault(collection => collection.Part == partNumber);
            if (selectedCollection != null)
            {
                var database = selectedCollection.Database;
                if (database == null)
                {
                    if (GetSelectedPaintLine() == null)
                    {
                        return _linker.GetFandecksLinkedToFormulaBook(_fandeckDatabaseList, SelectedColorCollection.Database).FirstOrDefault();
                    }
                    database = GetSelectedEFBOrFandeck().Database;
                }
                return database;
            }
            return _fandeckDatabaseList.FirstOrDefault(database => database.Part == partNumber);
        }

        private IDatabase GetSelectedPaintLine()
        {
            // Null means "all paint lines"; otherwise SelectedPaintLine must be a dictionary key.
            return !AllPaintLines ? _displayNameToPaintLineDatabases[SelectedPaintLine] : null;
        }

        /// <summary>
        /// Keeps the colour collection choice consistent with the chosen paint line. A formula book
        /// chosen as a paint line selects its own collection entry, or all collections if it has
        /// none. An EFandeck resets a selected formula book or paint line collection to all unless
        /// it is a valid cross target.
        /// </summary>
        private void OnSelectedPaintLineChanged()
        {
            if (AllPaintLines)
            {
                return;
            }

            if (GetSelectedPaintLine().Type == EDatabaseType.FormulaBook)
            {
                var selectedFormulaBook = GetMatchingFormulaBookForPaintLine(GetSelectedPaintLine());
                if (selectedFormulaBook != null)
                {
                    _selectedColorCollection = selectedFormulaBook;
                    AllColorCollections = false;
                }
                else
                {
                    SetColorCollectionsToAll();
                }

            }
            else if (GetSelectedPaintLine().Type == EDatabaseType.FormulaBook)
            {
                var selectedPaintLine = GetMatchingFormulaBookForPaintLine(GetSelectedPaintLine());
                if (selectedPaintLine != null)
                {
                    _selectedColorCollection = selectedPaintLine;
                    AllColorCollections = false;
                }
                else
                {
                    SetColorCollectionsToAll();
                }

            }
            else if (GetSelectedPaintLine().Type == EDatabaseType.EFandeck && !AllColorCollections)
            {
                if (SelectedColorCollection.Database.Type == EDatabaseType.FormulaBook || SelectedColorCollection.Database.Type == EDatabaseType.PaintLine)
                {
                    if (!IsValidCrossEFB(GetSelectedPaintLine()))
                    {
                        SetColorCollectionsToAll();
                    }
                }
            }
        }

        private void SetColorCollectionsToAll()
        {
            AllColorCollections = true;
            _selectedColorCollection = AllColorCollectionsItem;
        }

        private ColorCollectionListItem GetMatchingFormulaBookForPaintLine(IDatabase paintLine)
        {
            // Compares databases with Equals against the built colour collection list.
            // Non-formula-book input throws.
            if (paintLine.Type == EDatabaseType.FormulaBook)
            {
                if (_colorCollections.Any(colorCollection => colorCollection.Database.Equals(paintLine)))
                {
                    return _colorCollections.First(colorCollection => colorCollection.Database.Equals(paintLine));
                }

                return null;
            }
            throw new ApplicationException("Color Collections and Paint Lines are the same database only for FormulaBooks");
        }

        public void LoadGeneratedFormulas()
        {
            // Mixed results go out when both kinds are present. A lone lookup result is wrapped in
            // a one-item list. Otherwise the generated list goes out, even when it is empty.
            if (_lookupFormulaResult != null)
            {
                if (_formulationResults.Count > 0)
                {
                    _formulaResultsModel.OnMixedFormulaResultsUpdated(_lookupFormulaResult, _formulationResults);
                }
                else
                {
                    _formulaResultsModel.OnFormulaResultsUpdated(new List<IFormulaColorItem>{_lookupFormulaResult});
                }
            }
            else
            {
                _formulaResultsModel.OnFormulaResultsUpdated(_formulationResults);
            }
         
        }

        public bool IsMeasurementAvailable()
        {
            // Reads the settings flag for colour measurement.
            return _settingsWrapper.MeasureColor;
        }

        /// <summary>
        /// Also clears the correction pair, so after this both HasMeasurementInformation and
        /// HasCorrectionInformation are false.
        /// </summary>
        public void ClearMeasurementInformation()
        {
            _measurementReflectanceSet = null;
            _measurementLab = null;
            MeasuredColor = Color.Empty;
            ClearCorrectionMeasurementInformation();
        }

        public void ClearCorrectionMeasurementInformation()
        {
            _correctionMistintReflectanceSet = null;
            _correctionMistintLab = null;
            CorrectionMistintColor = Color.Empty;
            _correctionTargetReflectanceSet = null;
            _correctionTargetLab = null;
            CorrectionTargetColor = Color.Empty;
        }

        public bool HasColorCollectionFromExternalSource(string colorCollectionName)
        {
            // Compares lower-cased names, so "Deck A" matches "deck a".
            return _colorCollections.Any(colorCollection => colorCollection.UniqueCollectionName.ToLower().Equals(colorCollectionName.ToLower()));
        }

        public void SetSelectedColorCollectionFromExternalSource(string colorCollectionName)
        {
            // Selects the first match and leaves the selection unchanged when nothing matches.
            foreach (var colorCollection in _colorCollections.Where(colorCollection => colorCollection.UniqueCollectionName.ToLower().Equals(colorCollectionName.ToLower())))
            {
                SelectedColorCollection = colorCollection;
                AllColorCollections = false;
                break;
            }
        }

        public void SetSelectedColorCollectionFromCapsureGuid(CapsureMeasurement capsureMeasurement)
        {
            // Matches by collection name ignoring case, or by the measurement's fandeck GUID among
            // the database's linked Capsure fandecks. Only the first match is used.
            foreach (var colorCollection in _colorCollections.Where(colorCollection => 
                SoldaTix.Utility.StringUtils.EqualsIgnoreCase(colorCollection.CollectionName, capsureMeasurement.FandeckName) || 
                colorCollection.Database.LinkedCapsureFandecks.Contains(capsureMeasurement.FandeckGuid)))
            {
                SelectedColorCollection = colorCollection;
                AllColorCollections = false;
                break;
            }
        }

        public int NumberSupportedCapsureColorCollections(CapsureMeasurement capsureMeasurement)
        {
            // Counts over the filtered collections, while the selection method above searches
            // _colorCollections.
            return _allFilteredColorCollections.Count(colorCollection =>
                SoldaTix.Utility.StringUtils.EqualsIgnoreCase(colorCollection.CollectionName, capsureMeasurement.FandeckName) ||
                colorCollection.Database.LinkedCapsureFandecks.Contains(capsureMeasurement.FandeckGuid));
        }

        private bool HasMeasurementInformation
        {
            get { return _measurementReflectanceSet != null || _measurementLab != null; }
        }

        public bool HasCorrectionInformation
        {
            // All four fields must be set; one missing value leaves correction mode off.
            get { return _correctionMistintReflectanceSet != null && _correctionMistintLab != null 
                && _correctionTargetReflectanceSet != null && _correctionTargetLab != null; }
        }

        private EPaletteSearchIllumiantSelection GetIlluminantForPaletteSearch()
        {
            // Auto selection casts the stored settings value directly to the palette-search enum.
            if (AutoIlluminantSelect)
            {
                return (EPaletteSearchIllumiantSelection)_settingsWrapper.PaletteSearchIlluminant;
            }

            EPaletteSearchIllumiantSelection illuminant;
            // Manual choice maps daylight, fluorescent and incandescent. Any other illuminant
            // falls back to the settings value, and SelectedIlluminant must be a key of the
            // illuminant map.
            switch (_displayNameToIlluminants[SelectedIlluminant])
            {
                case EMelbezaIlluminant.MELBEZA_ILLUM_DAYLIGHT:
                    illuminant = EPaletteSearchIllumiantSelection.Daylight;
                    break;
                case EMelbezaIlluminant.MELBEZA_ILLUM_FLUORESCENT:
                    illuminant = EPaletteSearchIllumiantSelection.Florescent;
                    break;
                case EMelbezaIlluminant.MELBEZA_ILLUM_INCANDESCENT:
                    illuminant = EPaletteSearchIllumiantSelection.Incadescent;
                    break;
                default:
                    illuminant = (EPaletteSearchIllumiantSelection)_settingsWrapper.PaletteSearchIlluminant;
                    break;
            }
            return illuminant;
        }

        private IEnumerable<ColorCollectionListItem> GetAvailableColorCollections()
        {
            // A specific choice yields a one-item list; otherwise every filtered collection is
            // offered.
            return !AllColorCollections ? 
               new List<ColorCollectionListItem> { SelectedColorCollection } : _allFilteredColorCollections;
        }

        /// <summary>
        ///     Determines if a valid Fandeck and EFB exists for Lookup... can be a Fandeck SC EFB or EFB + associated Fandeck.
        /// </summary>
        private ColorCollectionListItem GetSelectedEFBOrFandeck()
        {
            var selectedCollection = SelectedColorCollection;
            var selectedPaintLine = GetSelectedPaintLine();
            // An EFandeck paint line chosen with a cross-linked formula book is served by the
            // book's first linked fandeck, wrapped in a new list item. Otherwise the selected
            // collection is returned.
            if (selectedPaintLine != null && IsSelectedColorCollectionCrossLinked() &&
                selectedCollection.Database.Type == EDatabaseType.FormulaBook && selectedPaintLine.Type == EDatabaseType.EFandeck)
            {
                return new ColorCollectionListItem
                {
                    Database = _linker.GetFandecksLinkedToFormulaBook(_fandeckDatabaseList, selectedCollection.Database).FirstOrDefault()
                };
            }
            return selectedCollection;
        }

        private SelectedExpertOptions BuildSelectedExpertOptions()
        {
            // Built fresh on every search from the current selections. Base and can size filters
            // are always null here, and resolving SelectedPaintLine may throw when it is not a
            // listed name.
            return new SelectedExpertOptions
            {
                AllColorCollections = AllColorCollections,
                AllPaintLines = AllPaintLines,
                AvailableColorCollections = GetAvailableColorCollections(),
                AvailablePaintLines = _allFilteredPaintLines,
                BaseSearchFilter = null,
                CanSizeSearchFilter = null,
                PaletteSearchIlluminant = GetIlluminantForPaletteSearch(),
                ProductLineSearchFilter = GetProductLineSearchFilter(),
                IsCrossPaintLinesAllowed = _settingsWrapper.IsCrossPaintLinesLookup,
                GalsaRio = _galsaRio,
                SelectedColorCollection = SelectedColorCollection,
                SelectedPaintLine = GetSelectedPaintLine()
            };
        }

        /// <summary>
        /// Installed fandeck databases read once in the constructor; linking checks and part
        /// fallbacks use this snapshot.
        /// </summary>
        private readonly IList<IDatabase> _fandeckDatabaseList;
    }
}
