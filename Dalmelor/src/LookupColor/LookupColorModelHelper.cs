using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Utility;
using Dalmelor.MeasureColor;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Linking;
using SoldaTix.Paint;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;
using EvreRo.Formulation;
using MelbezaIlluminant = EvreRo.Formulation.MelbezaIlluminant;
using log4net;
using RaimaNet.Dao;
using Dalmelor.ManualEntry;

namespace Dalmelor.LookupColor
{
    public class LookupColorModelHelper : ILookupColorModelHelper, IManualEntryOptionsHelper
    {
        private readonly IDaoFactory _daoFactory;
        private readonly PaintLineFactory _paintLineFactory;
        private readonly Linker _linker;
        private readonly IFormulaBookDao _formulaBookDao;
        private readonly ReflectanceSetFactory _reflectanceSetFactory;
        private readonly Formulation.FormulatorFactory _formulatorFactory;
        private readonly IlluminantSelectionFactory _illuminantSelectionFactory;
        private readonly BaseSelectionFactory _baseSelectionFactory;

        private readonly PaintLineInstructionsResource _instructionsResource;
        private readonly ISettingsWrapper _settings;
        private readonly IFormulateOptionsModelConstants _constants;
        private readonly List<EGeometry> _supportMeasurementGeometries;
        private readonly List<IFormulaColorItem> _generatedFormulas;
        private readonly ObservableCollection<string> _availableCategories;
        private readonly List<ICanSize> _availableCanSizes;
        private readonly List<string> _selectedOptions;
        private readonly string _autoSheenString;
        private readonly string _autoBaseString;
        private readonly string _autoIlluminantString;
        private readonly Dictionary<string, IDatabase> _displayNameToPaintDatabases;
        private readonly Dictionary<string, IBase> _displayNameToBases;
        private readonly Dictionary<string, EMelbezaIlluminant> _displayNameToIlluminants;
        private IColorCollectionItem _selectedColorItem;
        private IDatabase _selectedColorCollection;
        private ReflectanceSet _customReflectanceSet;
        private IPaintLineDao _paintLineDao;
        private IPaintDatabaseDao803 _paintDatabaseDao803;
        private IPaintDatabaseDao _paintDatabaseDao703;
        private IGalsaRio _galsaRio;
        private GlossValue _glossMeasurement;
        private bool _mistintMeasurementTaken;
        private bool _measurementTaken;
        private bool _targetMeasurementTaken;
        private static readonly ILog Log = LogManager.GetLogger(typeof(LookupColorModelHelper));


        // Cached Strings
        private static string _paintLineString = Strings.PaintLine;
        private static string _canSizeString = Strings.CanSize;
        private static string _baseString = Strings.Base;
        private static string _lightString = Strings.Light;
        private static string _option1String = Strings.Option1;
        private static string _option2String = Strings.Option2;
        private static string _option3String = Strings.Option3;
        private static string _option4String = Strings.Option4;

        protected IPaintDatabaseDao PaintDatabaseDao703
        {
            get { return _paintDatabaseDao703 ?? (_paintDatabaseDao703 = _daoFactory.CreatePaintDatabaseDao()); }
        }

        protected IPaintDatabaseDao PaintDatabaseDao803
        {
            get { return _paintDatabaseDao803 ?? (_paintDatabaseDao803 = _daoFactory.CreatePaintDatabaseDao803()); }
        }

        protected IPaintLineDao PaintLineDao
        {
            get { return _paintLineDao ?? (_paintLineDao = _daoFactory.CreatePaintLineDao()); }
        }

        protected EGeometry ColorItemGeometry
        {
            get
            {
                if (_selectedColorItem == null || _selectedColorItem.ReflectanceSet == null)
                {
                    return EGeometry.None;
                }
                return _selectedColorItem.ReflectanceSet.NativeGeometry;
            }
        }

        private bool IsPaintLineCategoryNeeded
        {
            get
            {
                return IsEFBCrossLinked || IsDisabledPaintLine(_selectedColorCollection) || !ColorCollectionHasFormulas(_selectedColorCollection);
            }
        }

        private bool IsPaintLineCategoryNeededFor(IDatabase colorCollectionDatabase)
        {
            return IsEFBCrossLinked || IsDisabledPaintLine(colorCollectionDatabase) || !ColorCollectionHasFormulas(colorCollectionDatabase);
        }

        private int NumberCanBaseLightCategories
        {
            get
            {
                if (!IsFormulationPath)
                {
                    return _constants.NumberCanBaseLightCategories - 2;
                }
                return _constants.NumberCanBaseLightCategories;
            }
        }

        private bool IsFormulationPath
        {
            get { return IsPaintLineCategoryNeeded && !DoSelectedDatabasesSupportLookup(GetSelectedPaintDatabase(), _selectedColorCollection); }
        }

        private int ExpectedCanSizeIndex
        {
            get { return _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories(); }
        }

        public LookupColorModelHelper(IDaoFactory daoFactory, PaintLineFactory paintLineFactory, Linker linker, ReflectanceSetFactory reflectanceSetFactory,
            Formulation.FormulatorFactory formulatorFactory, ISettingsWrapper settings, IFormulateOptionsModelConstants constants,
            BaseSelectionFactory baseSelectionFactory, IlluminantSelectionFactory illuminantSelectionFactory,
            string autoSheenString, string autoBaseString, string autoIlluminantString)
        {
            _daoFactory = daoFactory;
            _galsaRio = daoFactory.CreateGalsaRio(true);
            _formulaBookDao = daoFactory.CreateFormulaBookDao();
            _paintLineFactory = paintLineFactory;
            _linker = linker;
            _reflectanceSetFactory = reflectanceSetFactory;
            _formulatorFactory = formulatorFactory;
            _settings = settings;
            _constants = constants;
            _autoSheenString = autoSheenString;
            _autoBaseString = autoBaseString;
            _autoIlluminantString = autoIlluminantString;
            _instructionsResource = new PaintLineInstructionsResource();
            _baseSelectionFactory = baseSelectionFactory;
            _illuminantSelectionFactory = illuminantSelectionFactory;
            _selectedOptions = new List<string>();
            _availableCategories = new ObservableCollection<string>();
            _availableCanSizes = new List<ICanSize>();
            _generatedFormulas = new List<IFormulaColorItem>();
            _supportMeasurementGeometries = new List<EGeometry>();
            _displayNameToPaintDatabases = new Dictionary<string, IDatabase>();
            _displayNameToBases = new Dictionary<string, IBase>();
            _displayNameToIlluminants = new Dictionary<string, EMelbezaIlluminant>();
            _measurementTaken = false;
            _mistintMeasurementTaken = false;
            _targetMeasurementTaken = false;
            _glossMeasurement = null;
            ResetAvailableOptionList();
            InitIlluminantList();
        }

        public LookupColorModelHelper(IDaoFactory daoFactory, PaintLineFactory paintLineFactory, Linker linker, Formulation.FormulatorFactory formulatorFactory, ISettingsWrapper settings,
            IFormulateOptionsModelConstants constants) :
                this(daoFactory, paintLineFactory, linker, new ReflectanceSetFactory(), formulatorFactory, settings, constants,
            new BaseSelectionFactory(), new IlluminantSelectionFactory(),
                        Strings.AutoSheenSelect, Strings.AutoBaseSelect, Strings.AutoIlluminantSelect)
        {
        }

        public void ResetAvailableOptionList()
        {
            _availableCategories.Clear();
        }

        public void ResetModel()
        {
            _selectedColorCollection = null;
            _selectedColorItem = null;
            _customReflectanceSet = null;
            _selectedOptions.Clear();
            _availableCategories.Clear();
            _generatedFormulas.Clear();
            _displayNameToPaintDatabases.Clear();
            _displayNameToBases.Clear();
            _supportMeasurementGeometries.Clear();
            _availableCanSizes.Clear();
            _measurementTaken = false;
            _mistintMeasurementTaken = false;
            _targetMeasurementTaken = false;
            _glossMeasurement = null;

            // Ensure that our Resource strings match the localized resource
            _paintLineString = Strings.PaintLine;
            _canSizeString = Strings.CanSize;
            _baseString = Strings.Base;
            _lightString = Strings.Light;
            _option1String = Strings.Option1;
            _option2String = Strings.Option2;
            _option3String = Strings.Option3;
            _option4String = Strings.Option4;
        }

        public void SelectColorCollectionItem(IColorCollectionItem colorItem, IDatabase colorCollectionDatabase)
        {
            ClearInvalidPaintlineSelections(colorCollectionDatabase);

            _selectedColorItem = colorItem;
            _selectedColorCollection = colorCollectionDatabase;
            _supportMeasurementGeometries.Clear();

            if (colorItem.ReflectanceSet != null)
            {
                UpdateSupportMeasurementGeometries(colorItem.ReflectanceSet);
            }

            _customReflectanceSet = null;
        }

        private void ClearInvalidPaintlineSelections(IDatabase colorCollectionDatabase)
        {
            if ((_selectedColorItem != null) && (_selectedColorCollection != null))
            {
                if ((IsPaintLineCategoryNeeded && !IsPaintLineCategoryNeededFor(colorCollectionDatabase)) ||
                    (!IsPaintLineCategoryNeeded && IsPaintLineCategoryNeededFor(colorCollectionDatabase)) || IsADifferentDatabase(colorCollectionDatabase))
                {
                    ResetModel();
                }
            }
        }

        private bool IsADifferentDatabase(IDatabase newColorCollection)
        {
            if (newColorCollection.Part != _selectedColorCollection.Part)
            {
                return true;
            }
            return false;
        }

        private bool IsADifferentEFB(IDatabase colorCollectionDatabase)
        {
            if (colorCollectionDatabase.Type != EDatabaseType.FormulaBook)
            {
                return false;
            }

            return colorCollectionDatabase.Part != _selectedColorCollection.Part;
        }

        private bool IsADifferentPaintLine(IDatabase newColorCollection)
        {
            if (newColorCollection.Type != EDatabaseType.PaintLine)
            {
                return false;
            }

            if (_selectedColorCollection.Type != EDatabaseType.PaintLine)
            {
                return false;
            }

            return newColorCollection.Part != _selectedColorCollection.Part;
        }

        public void SelectCustomColorCollectionItem(ReflectanceSet reflectanceSet)
        {
            _selectedColorItem = null;
            _customReflectanceSet = reflectanceSet;
            _supportMeasurementGeometries.Clear();

            if (reflectanceSet != null)
            {
                UpdateSupportMeasurementGeometries(reflectanceSet);
            }
            if (_availableCategories.Count < _constants.SelectFirstPaintOptionStepIndex)
            {
                AddPaintLineCategory();
            }
        }

        private void UpdateSupportMeasurementGeometries(IReflectanceSet reflectanceSet)
        {
            if (reflectanceSet.IsGeometrySupported(EGeometry.Geometry045))
            {
                _supportMeasurementGeometries.Add(EGeometry.Geometry045);
            }
            if (reflectanceSet.IsGeometrySupported(EGeometry.GeometrySphereIncluded))
            {
                _supportMeasurementGeometries.Add(EGeometry.GeometrySphereIncluded);
            }
            if (reflectanceSet.IsGeometrySupported(EGeometry.GeometrySphereColorgen))
            {
                _supportMeasurementGeometries.Add(EGeometry.GeometrySphereColorgen);
            }
        }

        public void SetCustomMatchMeasurementTaken(bool isMeasurementTaken, GlossValue gloss, IEnumerable<EGeometry> measurementGeometry)
        {
            _measurementTaken = true;
            _glossMeasurement = gloss;
            _supportMeasurementGeometries.Clear();
            _supportMeasurementGeometries.AddRange(measurementGeometry);

            if (_selectedOptions.Count == 0)
            {
                _selectedOptions.Add("Custom Match");
            }
            
            BuildPaintLineList();
            RemoveInvalidOptionChoicesFromOptionChoiceList(_constants.PaintDatabaseStepIndex);
        }

        public void SetMistintMeasurementTaken(bool isMistintMeasurementTaken, GlossValue gloss)
        {
            _mistintMeasurementTaken = true;

            if (_selectedOptions.Count == 0)
            {
                _selectedOptions.Add("Mistint");
            }
        }

        public void SetTargetMeasurementTaken(bool isTargetMeasurementTaken, GlossValue gloss, IEnumerable<EGeometry> measurementGeometry)
        {
            _targetMeasurementTaken = true;
            _glossMeasurement = gloss;
            _supportMeasurementGeometries.Clear();
            _supportMeasurementGeometries.AddRange(measurementGeometry);

            if (_selectedOptions.Count == 1)
            {
                _selectedOptions.Add("Target");
            }
            BuildPaintLineList();
            RemoveInvalidOptionChoicesFromOptionChoiceList(_constants.PaintDatabaseStepIndex);
        }

        public ObservableCollection<string> GetAvailableCategories()
        {
            return _availableCategories;
        }

        public void ReloadAvailableOptionList()
        {
            ResetAvailableOptionList();

            if (IsColorCollectionItemSelected())
            {
                if (IsPaintLineCategoryNeeded)
                {
                    AddPaintLineCategory();
                }

                if (IsPaintLineSelected())
                {
                    List<Category> categoriesForSelectedPaintLine = GetCategoriesForSelectedPaintLine();

                    for (int offset = 0; offset < _selectedOptions.Count - _constants.PaintDatabaseStepIndex; offset++)
                    {
                        if (offset < categoriesForSelectedPaintLine.Count)
                        {
                            _availableCategories.Add(categoriesForSelectedPaintLine[offset].Name);
                        }
                        else if (offset < GetTotalProductLineCategories() + NumberCanBaseLightCategories)
                        {
                            _availableCategories.Add(GetFormulationCategoryName(offset - categoriesForSelectedPaintLine.Count));
                        }
                    }
                }
            }
        }

        public List<string> GetCategorySelections()
        {
            return _selectedOptions;
        }

        public bool HasEnoughForFormula()
        {
            return IsPaintLineSelected() && (GetTotalAvailableCategories() == _selectedOptions.Count);
        }

        public bool IsInvalidCategoryIndex(int categoryIndex)
        {
            return (categoryIndex == _constants.LastSelectColorStepIndex) ||
                   ((categoryIndex - _constants.LastSelectColorStepIndex) > 
                    (_availableCategories.Count + _constants.NumberPrePaintLineCategories));
        }

        public bool HasNextCategory(int categoryIndex)
        {
            if (categoryIndex <= _constants.LastSelectColorStepIndex)
            {
                return true;
            }

            if (categoryIndex == _constants.PaintDatabaseStepIndex)
            {
                return IsColorCollectionItemSelected();
            }

            if (categoryIndex < _availableCategories.Count)
            {
                return true;
            }

            return categoryIndex < GetTotalAvailableCategories();
        }

        public string GetInstructionsForCategory(int selectedCategoryIndex)
        {
            if (selectedCategoryIndex <= _constants.LastSelectColorStepIndex)
            {
                return "";
            }

            if (selectedCategoryIndex == _constants.PaintDatabaseStepIndex)
            {
                return Strings.SelectPaintLineInstructions;
            }

            if (IsPaintCategorySelectionStep(selectedCategoryIndex))
            {
                var categoryName = GetPaintLineCategory(selectedCategoryIndex).Name;
                return _instructionsResource.GetCategoryInstructions(categoryName);
            }

            if (IsCanSizeCategory(selectedCategoryIndex))
            {
                return Strings.SelectCanSizeInstructions;
            }

            if (IsBaseSelectionStep(selectedCategoryIndex))
            {
                return _constants.AutoBaseSelectAvailable
                    ? Strings.SelectBaseInstructions
                    : Strings.SelectBaseInstructionsNoAutoSelect;
            }

            if (IsIlluminantSelectionStep(selectedCategoryIndex))
            {
                return Strings.SelectLightInstructions;
            }

            return "";
        }

        public string GetTitleForSelectedCategory(int selectedCategoryIndex)
        {
            if (selectedCategoryIndex <= _constants.LastSelectColorStepIndex)
            {
                return "";
            }

            if (selectedCategoryIndex == _constants.PaintDatabaseStepIndex)
            {
                return Strings.SelectPaintLineTitle;
            }

            if (IsPaintCategorySelectionStep(selectedCategoryIndex))
            {
                var categoryName = GetPaintLineCategory(selectedCategoryIndex).Name;
                return _instructionsResource.GetCategoryTitle(categoryName);
            }

            if (IsCanSizeCategory(selectedCategoryIndex))
            {
                return Strings.SelectCanSize;
            }

            if (IsBaseSelectionStep(selectedCategoryIndex))
            {
                return Strings.SelectBaseTitle;
            }

            if (IsIlluminantSelectionStep(selectedCategoryIndex))
            {
                return Strings.SelectLightTitle;
            }

            return "";
        }

        public ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex)
        {
            var choices = new ObservableCollection<string>();

            if (selectedCategoryIndex <= _constants.LastSelectColorStepIndex)
            {
                return choices; //there are no choices available for the front step
            }

            if (selectedCategoryIndex == _constants.PaintDatabaseStepIndex)
            {
                return BuildPaintLineList();
            }

            if (IsPaintCategorySelectionStep(selectedCategoryIndex))
            {
                var filteredOptions = GetFilteredOptionsForCategory(selectedCategoryIndex);
                if (IsSheenStep(selectedCategoryIndex) && IsAutoSheenSelectAvailable(GetPaintLineSelections(selectedCategoryIndex)))
                {
                    choices.Add(_autoSheenString);
                }
                foreach (var option in filteredOptions)
                {
                    choices.Add(option.Name);
                }
            }
            else
            {
                if (IsCanSizeCategory(selectedCategoryIndex))
                {
                    _availableCanSizes.Clear();
                    _availableCanSizes.InsertRange(0, GetCanSizesForCurrentSelections(selectedCategoryIndex));

                    foreach (CanSize canSize in _availableCanSizes)
                    {
                        choices.Add(canSize.Name);
                    }
                }

                if (IsBaseSelectionStep(selectedCategoryIndex))
                {
                    var displayedBases= GetDisplayedListOfBasesAvailableForCurrentSelections(selectedCategoryIndex);
                    foreach (var displayedBase in displayedBases)
                    {
                        choices.Add(displayedBase);
                    }
                }

                if (IsIlluminantSelectionStep(selectedCategoryIndex))
                {
                    IEnumerable<string> illuminants = GetListOfIlluminants();

                    choices.Add(_autoIlluminantString);
                    foreach (string illuminant in illuminants)
                    {
                        choices.Add(illuminant);
                    }
                }
            }

            return choices;
        }

        public string GetSelectedChoiceForOption(int selectedOptionIndex)
        {
            if ((selectedOptionIndex >= 0) && (selectedOptionIndex < _selectedOptions.Count))
            {
                return _selectedOptions[selectedOptionIndex];
            }
            return null;
        }

        public void SetSelectedChoiceForOption(int selectedOptionIndex, string selectedChoice)
        {
            if (selectedOptionIndex < _selectedOptions.Count)
            {
                _selectedOptions[selectedOptionIndex] = selectedChoice;
                RemoveInvalidOptionSelectionsFromSelectedOptionsList(selectedOptionIndex);
            }
            else
            {
                _selectedOptions.Add(selectedChoice);
            }

            ReloadAvailableOptionList();
        }

        public void ClearSelectedChoiceForOption(int selectedOptionIndex)
        {
            _selectedOptions.RemoveRange(selectedOptionIndex, _selectedOptions.Count - selectedOptionIndex);
            ReloadAvailableOptionList();
        }

        public FormulaColorItem CreateFormulaColorItem(IColorCollectionItem colorCollectionItem)
        {
            if (IsPaintLineSelected())
            {
                colorCollectionItem.PaintDatabase = _selectedOptions[_constants.PaintDatabaseStepIndex];
                colorCollectionItem.PaintDatabasePartNumber = GetPaintLinePartNumber(colorCollectionItem.PaintDatabase);
            }
            colorCollectionItem.Product = GetProductLineSelection();

            return new FormulaColorItem()
            {
                ColorCollectionItem = colorCollectionItem,
                Option1Title = GetOption1Title(),
                Option2Title = GetOption2Title(),
                Option3Title = GetOption3Title(),
                Option4Title = GetOption4Title(),
                Option1Value = GetOption1SelectedChoice(),
                Option2Value = GetOption2SelectedChoice(),
                Option3Value = GetOption3SelectedChoice(),
                Option4Value = GetOption4SelectedChoice(),
                BaseDisplayName = GetSelectedPaintBaseDisplayName(),
                BaseIdentifierName = GetSelectedPaintBaseIdentifierName(),
                CanSize = GetSelectedCanSizeName(),
                PigmentQuantityList = null
            };
        }

        public bool IsLastCategory(int categoryIndex)
        {
            if (categoryIndex <= _constants.LastSelectColorStepIndex ||
                categoryIndex == _constants.PaintDatabaseStepIndex)
            {
                return false;
            }
            return (categoryIndex >= GetTotalAvailableCategories());
        }

        public void GenerateFormulas(IDatabase selectedColorCollection, IColorCollectionItem selectedItem)
        {
            _generatedFormulas.Clear();

            var selectedPaintDatabase = GetSelectedPaintDatabase();
            if (DoSelectedDatabasesSupportLookup(selectedPaintDatabase, selectedColorCollection))
            {
                switch (selectedPaintDatabase.Type)
                {
                    case EDatabaseType.FormulaBook:
                        DoFormulaBookLookup(selectedColorCollection, selectedItem);
                        break;
                    case EDatabaseType.PaintLine:
                        DoPaintLineLookup(selectedColorCollection, selectedItem);
                        break;
                    default:
                        throw new InvalidOperationException(String.Format("Selected database ({0}) does not support lookup within same database", selectedPaintDatabase));
                }
                return;
            }

            try
            {
                string productLineSelection = GetSelectedProductLine();
                ICanSize canSize = GetSelectedCanSize();
                BaseSelection baseSelection = GetBaseSelection(GetSelectedPaintBaseDisplayName());
                IlluminantSelection illuminantSelection = GetIlluminantSelection(GetSelectedIlluminantName());
                List<string> selections = GetProductOptionSelections();
                string colorantFile = GetColorantFile(selectedPaintDatabase, selections);
                ReflectanceSet reflectanceSet = (ReflectanceSet)selectedItem.ReflectanceSet;

                SoldaTix.Formulation.IFormulator formulator = _formulatorFactory.GetFormulatorForDatabase(selectedPaintDatabase);
                List<FormulationResult> formulationResults = formulator.Formulate(selectedPaintDatabase, reflectanceSet, 
                    selections, productLineSelection, colorantFile, canSize, baseSelection, illuminantSelection, GetAvailableBases(
                    selectedPaintDatabase, selections, canSize));
                _generatedFormulas.Clear();
                foreach (FormulationResult formulationResult in formulationResults)
                {
                    FormulaCanResult formulaCanResult = formulationResult.GetDefaultCanResult();
                    _generatedFormulas.Add(CreateFormulaColorItemWithFormula(selectedItem, formulationResult,
                        formulator.GetDelimitersForPaintDatabase(selectedPaintDatabase), canSize.Name, GetGeneratedFormulaType(),
                        new FormulaFormulationInfo(colorantFile, formulaCanResult.FormulaBase, formulationResult.PrimaryIlluminant, formulaCanResult.CanSize, reflectanceSet)));
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception inside of GenerateFormulas(...)", e);
                throw;
            }
        }

        public void GenerateFormulas(ReflectanceSet reflectanceSet, IColorCollectionItem selectedItem)
        {
            IDatabase selectedPaintDatabase = GetSelectedPaintDatabase();
            string productLineSelection = GetSelectedProductLine();
            ICanSize canSize = GetSelectedCanSize();
            BaseSelection baseSelection = GetBaseSelection(GetSelectedPaintBaseDisplayName());
            IlluminantSelection illuminantSelection = GetIlluminantSelection(GetSelectedIlluminantName());
            List<string> selections = GetProductOptionSelections();
            string colorantFile = GetColorantFile(selectedPaintDatabase, selections);

            SoldaTix.Formulation.IFormulator formulator = _formulatorFactory.GetFormulatorForDatabase(selectedPaintDatabase);

            List<FormulationResult> formulationResults = formulator.Formulate(selectedPaintDatabase, reflectanceSet,
                selections, productLineSelection, colorantFile, canSize, baseSelection, illuminantSelection, GetAvailableBases(
                selectedPaintDatabase, selections, canSize));
            _generatedFormulas.Clear();
            foreach (var formulationResult in formulationResults)
            {
                _generatedFormulas.Add(CreateFormulaColorItemWithFormula(selectedItem, formulationResult,
                    formulator.GetDelimitersForPaintDatabase(selectedPaintDatabase), canSize.Name, GetGeneratedFormulaType(),
                    new FormulaFormulationInfo(colorantFile, formulationResult.GetDefaultCanResult().FormulaBase, formulationResult.PrimaryIlluminant, formulationResult.GetDefaultCanResult().CanSize, reflectanceSet)));
            }
        }

        public bool IsBaseSelectionStep(int categoryIndex)
        {
            return categoryIndex == _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories() + 1;
        }

        public bool IsIlluminantSelectionStep(int categoryIndex)
        {
            return categoryIndex == _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories() + 2;
        }

        public void GenerateCorrectionFormulas(IMeasurement mistintMeasurement, IMeasurement targetMeasurement, IColorCollectionItem targetMeasurementItem)
        {
            IDatabase selectedPaintDatabase = GetSelectedPaintDatabase();
            string productLineSelection = GetSelectedProductLine();
            ICanSize canSize = GetSelectedCanSize();
            BaseSelection baseSelection = GetBaseSelection(GetSelectedPaintBaseDisplayName());
            IlluminantSelection illuminantSelection = GetIlluminantSelection(GetSelectedIlluminantName());
            List<string> selections = GetProductOptionSelections();
            string colorantFile = GetColorantFile(selectedPaintDatabase, selections);
            ReflectanceSet targetReflectanceSet = GetReflectanceSetForMeasurement(targetMeasurement);

            SoldaTix.Formulation.IFormulator formulator = _formulatorFactory.GetFormulatorForDatabase(selectedPaintDatabase);

            List<FormulationResult> formulationResults = formulator.Correct(selectedPaintDatabase,
                GetReflectanceSetForMeasurement(mistintMeasurement), targetReflectanceSet,
                selections, productLineSelection, colorantFile, canSize, baseSelection, illuminantSelection);
            _generatedFormulas.Clear();
            foreach (FormulationResult formulationResult in formulationResults)
            {
                _generatedFormulas.Add(CreateFormulaColorItemWithFormula(targetMeasurementItem, formulationResult,
                    formulator.GetDelimitersForPaintDatabase(selectedPaintDatabase), canSize.Name, GetGeneratedFormulaType(),
                    new FormulaFormulationInfo(colorantFile, formulationResult.GetDefaultCanResult().FormulaBase, formulationResult.PrimaryIlluminant, formulationResult.GetDefaultCanResult().CanSize, targetReflectanceSet)));
            }
        }

        public IList<IColorItem> GetOrphanedFandeckColorsFromLinkedFormulaBook(IDatabase database)
        {
            IList<IColorItem> orphanedFandeckColors = new List<IColorItem>();

            if (database.Type != EDatabaseType.FormulaBook)
            {
                return orphanedFandeckColors;
            }

            IList<IDatabase> installedFandecks = _daoFactory.CreateInstalledDatabasesDao().GetFandeckDatabases();
            List<IDatabase> linkedFandecks = _linker.GetFandecksLinkedToFormulaBook(installedFandecks, database);

            IFandeckDao fandeckDao = _daoFactory.CreateFandeckDao();
            foreach (IDatabase fandeckDatabase in linkedFandecks)
            {
                IList<IColorItem> fandeckColorItems = fandeckDao.GetColorItemsForFandeckBook(fandeckDatabase, fandeckDatabase.Name);
                foreach (IColorItem item in fandeckColorItems)
                {
                    if (!_linker.IsColorLinkedInLinkedColorCollection(database, item, linkedFandecks))
                    {
                        orphanedFandeckColors.Add(item);
                    }
                }
            }

            return orphanedFandeckColors;
        }

        public List<IFormulaColorItem> GetGeneratedFormulas(IColorCollectionItem colorCollectionItem)
        {
            return _generatedFormulas;
        }

        public void SetCanSize(string cansize)
        {
            if (string.IsNullOrEmpty(cansize) || !IsPaintLineSelected())
            {
                return;
            }

            if (HasCanSize(cansize))
            {
                _selectedOptions[ExpectedCanSizeIndex] = cansize;
            }
        }

        public ICanSize GetSelectedCanSize()
        {
            return GetCanSizeForName(GetSelectedCanSizeName());
        }

        public ICanSize GetSelectedCanSize(IColorCollectionItem colorCollectionItem)
        {
            if (colorCollectionItem == null)
            {
                return null;
            }

            if (colorCollectionItem.ColorCollectionDatabaseType != EDatabaseType.PaintLine &&
                colorCollectionItem.ColorCollectionDatabaseType != EDatabaseType.FormulaBook)
            {
                return null;
            }

            int expectedCanSizeIndex = ExpectedCanSizeIndex;
            IList<ICanSize> availableCanSizes = _formulaBookDao.GetCanSizesForFormulaBook(colorCollectionItem.PaintDatabasePartNumber);

            if (expectedCanSizeIndex > 0 && _selectedOptions.Count > expectedCanSizeIndex)
            {
                string selectedCanSize = _selectedOptions[expectedCanSizeIndex];
                return availableCanSizes.Where(canSize => canSize.Name.Equals(selectedCanSize)).FirstOrDefault();
            }

            return null;
        }

        public int GetTotalProductLineCategories()
        {
            if (_selectedOptions.Count > _constants.PaintDatabaseStepIndex)
            {
                IDatabase selectedPaintDatabase = GetSelectedPaintDatabase();
                if (selectedPaintDatabase.Type == EDatabaseType.FormulaBook)
                {
                    return _formulaBookDao.GetNumberOfOptionsForColor(selectedPaintDatabase, 
                        _selectedColorItem.Number, _selectedColorItem.Name);
                }
                return GetCategoriesForSelectedPaintLine().Count;
            }

            return 0;
        }

        public int GetCanSizeIndex()
        {
            if (IsPaintLineSelected())
            {
                return ExpectedCanSizeIndex;
            }

            return -1;
        }

        public IDatabase GetSelectedPaintDatabase()
        {
            return GetDatabaseForDisplayName(_selectedOptions[_constants.PaintDatabaseStepIndex]);
        }

        public string GetPaintLineSelectionForDatabase(IDatabase paintDatabase)
        {
            foreach (var displayNameToPaintDatabase in _displayNameToPaintDatabases.Where(displayNameToPaintDatabase => 
                displayNameToPaintDatabase.Value.Part == paintDatabase.Part))
            {
                return displayNameToPaintDatabase.Key;
            }
            throw new ApplicationException(String.Format("Could not find available Paint Line Option for PaintDatabase {0}", paintDatabase.Part));
        }

        public bool IsEFBCrossLinked { get; set; }

        public void PopulateEmptySelectionsForAllMissingOptions()
        {
            for (int index = _selectedOptions.Count; index < GetTotalAvailableCategories(); ++index)
            {
                _selectedOptions.Add("");

                if (IsCanSizeCategory(index))
                {
                    _selectedOptions[index] = GetAvailableCanSizeNames()[0];
                }
            }
            ReloadAvailableOptionList();
        }

        public IList<string> GetAvailableCanSizeNames()
        {
            var canSizeNames = new List<string>();
            foreach (var canSize in GetAvailableCanSizesForSelections().Where(canSize => !canSizeNames.Contains(canSize.Name)))
            {
                canSizeNames.Add(canSize.Name);
            }

            return canSizeNames;
        }

        public ICanSize GetCanSizeForName(string canSizeName)
        {
            return GetAvailableCanSizesForSelections().FirstOrDefault(canSize => canSize.Name.ToLower().Equals(canSizeName.ToLower()));
        }

        public IFormulaColorItem CreateFormulaColorItemForManualEntry(IDatabase selectedPaintLine, bool isEditFormulaAvailable)
        {
            IDelimiters delimiters = GetPaintLineDelimiters(selectedPaintLine);
            string option1 = GetSelectedProductOptionChoice(0);
            string option2 = GetSelectedProductOptionChoice(1);
            string option3 = GetSelectedProductOptionChoice(2);
            string option4 = GetSelectedProductOptionChoice(3);
            string lastOption = "";
            string selectedCanSize = "";
            float selectedCanVolume = 0f;
            string selectedBase = "";
            bool isCustomBase = false;

            if (IsPaintLineSelected())
            {
                ICanSize canSize = GetSelectedCanSize();
                if (canSize != null)
                {
                    selectedCanSize = canSize.Name;
                    selectedCanVolume = canSize.Volume;
                }

                if (isEditFormulaAvailable)
                {
                    lastOption = GetLastOption(option1, option2, option3, option4);
                }

                selectedBase = GetSelectedBase();
                isCustomBase = !IsBaseAvailable(selectedBase);
            }

            return new FormulaColorItem
            {
                CanSize = selectedCanSize,
                CanVolume = selectedCanVolume,
                Delimiters = delimiters,
                ColorCollectionItem = CreateManualEntryColorCollectionItem(selectedPaintLine, lastOption, selectedBase, selectedCanSize, selectedCanVolume),
                BaseDisplayName = selectedBase,
                BaseIdentifierName = selectedBase,
                IsCustomBase = isCustomBase,
                PigmentQuantityList = new ObservableCollection<IPigmentQuantity>(),
                Option1Title = GetOption1Title(),
                Option2Title = GetOption2Title(),
                Option3Title = GetOption3Title(),
                Option4Title = GetOption4Title(),
                Option1Value = option1,
                Option2Value = option2,
                Option3Value = option3,
                Option4Value = option4
            };
        }

        public string Option1Title
        {
            get { return GetOption1Title(); }
        }

        public string Option2Title
        {
            get { return GetOption2Title(); }
        }

        public string Option3Title
        {
            get { return GetOption3Title(); }
        }

        public string Option4Title
        {
            get { return GetOption4Title(); }
        }

        public bool IsCanSizeCategory(int categoryIndex)
        {
            return (categoryIndex == _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories());
        }

        public void SetChoiceForProductOption(int productIndex, string customOption)
        {
            int expectedOptionIndex = productIndex + _constants.NumberPrePaintLineCategories;
            if (expectedOptionIndex < _selectedOptions.Count)
            {
                _selectedOptions[expectedOptionIndex] = customOption;
            }
        }

        public void SetBaseChoice(string baseChoice)
        {
            int basePositionIndex = _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories() + 1;
            if (basePositionIndex < _selectedOptions.Count)
            {
                _selectedOptions[basePositionIndex] = baseChoice;
            }
        }

        public void SetCanSizeChoice(string canSize)
        {
            int canSizePositonIndex = _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories();
            if (canSizePositonIndex < _selectedOptions.Count && GetAvailableCanSizeNames().Contains(canSize))
            {
                _selectedOptions[canSizePositonIndex] = canSize;
            }
        }

        public string GetSelectedProductOptionChoice(int productOptionIndex)
        {
            int expectedOptionIndex = productOptionIndex + _constants.NumberPrePaintLineCategories;
            if (expectedOptionIndex < _selectedOptions.Count && productOptionIndex < GetTotalProductLineCategories())
            {
                return _selectedOptions[expectedOptionIndex];
            }
            return "";
        }

        public string GetSelectedBase()
        {
            int basePositionIndex = _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories() + 1;
            if (_selectedOptions.Count <= basePositionIndex)
            {
                return "";
            }
            return (_selectedOptions[basePositionIndex]);
        }

        public string GetSelectedCanSizeName()
        {
            int canSizePositonIndex = _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories();
            if (_selectedOptions.Count <= canSizePositonIndex)
            {
                return "";
            }
            return (_selectedOptions[canSizePositonIndex]);
        }

        private void AddPaintLineCategory()
        {
            _availableCategories.Add(_paintLineString);
        }

        private IDatabase GetDatabaseForDisplayName(string displayName)
        {
            BuildPaintLineListIfNecessary();
            if(_displayNameToPaintDatabases.ContainsKey(displayName))
            {
                return _displayNameToPaintDatabases[displayName];
            }
            else if(displayName.Contains('(') && displayName.Contains(')'))
            {
                string containedDisplayName = displayName.Substring(0, displayName.LastIndexOf('(') - 1);
                return _displayNameToPaintDatabases[containedDisplayName];
            }

            return _displayNameToPaintDatabases.ElementAt(0).Value;

        }

        private string GetPaintLinePartNumber(string paintLineDisplayName)
        {
            BuildPaintLineListIfNecessary();
            if (_displayNameToPaintDatabases.ContainsKey(paintLineDisplayName))
            {
                return _displayNameToPaintDatabases[paintLineDisplayName].Part;
            }
            return "";
        }

        private void BuildPaintLineListIfNecessary()
        {
            if (_displayNameToPaintDatabases.Count == 0)
            {
                BuildPaintLineList();
            }
        }

        private ObservableCollection<string> BuildPaintLineList()
        {
            if (IsEFBCrossLinked)
            {
                return BuildPaintLineListForCrossLinkedDB();
            }
            if (IsPaintLineCategoryNeeded)
            {
                return BuildPaintLineListForFormulation();
            }
            return BuildPaintLineListForFormulaLookup();
        }

        private ObservableCollection<string> BuildPaintLineListForFormulation()
        {
            var paintLines = new ObservableCollection<string>();
            _displayNameToPaintDatabases.Clear();
            
            IEnumerable<IDatabase> sortedPaintLines = _paintLineFactory.GetSortedPaintLines()
                .Where(database => database.Type == EDatabaseType.Fandeck ||
                                   IsPaintLineThatSupportsFormulation(database));

            List<IDatabase> validPaintLines = new List<IDatabase>();
            foreach (var database in sortedPaintLines)
            {
                if (!IsMeasurementTaken() || IsDatabaseGeometrySupported(database))
                {
                    validPaintLines.Add(database);
                }
            }

            switch (ColorItemGeometry)
            {
                case EGeometry.Geometry045:
                    validPaintLines = FilterNonZero45PaintLines(validPaintLines);
                    break;
                case EGeometry.GeometrySphereIncluded:
                    validPaintLines = FilterNonAlralioSpherePaintLines(validPaintLines);
                    break;
                case EGeometry.GeometrySphereColorgen:
                    validPaintLines = FilterNonColorgenSpherePaintLines(validPaintLines);
                    break;
            }

            foreach (var paintLine in validPaintLines)
            {
                var uniqueDisplayName = ColorCollectionFactory.GetUniqueDisplayName(paintLine, validPaintLines);
                _displayNameToPaintDatabases.Add(uniqueDisplayName, paintLine);
                paintLines.Add(uniqueDisplayName);
            }
            return paintLines;
        }

        private ObservableCollection<string> BuildPaintLineListForFormulaLookup()
        {
            var paintLines = new ObservableCollection<string>();
            _displayNameToPaintDatabases.Clear();

            string displayName = _selectedColorItem.PaintDatabase;
            string partNum = _selectedColorItem.PaintDatabasePartNumber;

            var lookupDatabase = _paintLineFactory.GetAllPaintLinesUnfilteredUnSorted().FirstOrDefault(paintLine => paintLine.Part == partNum && paintLine.Name == displayName);

            _displayNameToPaintDatabases.Add(displayName, lookupDatabase);
            paintLines.Add(displayName);

            return paintLines;
        }

        private ObservableCollection<string> BuildPaintLineListForCrossLinkedDB()
        {
            var allPaintLines = _paintLineFactory.GetSortedPaintLines().Where(database => database.Type == EDatabaseType.Fandeck
                || IsPaintLineThatSupportsFormulation(database)).ToList();

            if (_selectedColorCollection.Type == EDatabaseType.PaintLine)
            {
                allPaintLines = _selectedColorCollection.IsAlraLioSphereDatabase
                    ? FilterNonAlralioSpherePaintLines(allPaintLines)
                    : FilterNonZero45PaintLines(allPaintLines);
            }

            var paintLines = new ObservableCollection<string>();
            _displayNameToPaintDatabases.Clear();

            List<string> linkedParts = _linker.GetLinkedPaintDatabasePartNumbersForFormulaBook(_selectedColorCollection.Path);

            List<IDatabase> orphanedPaintLines = allPaintLines.Where(database => !linkedParts.Any(linkedPart => linkedPart.Equals(database.Part))).ToList();
            if(!orphanedPaintLines.Contains(_selectedColorCollection))
            {
                orphanedPaintLines.Add(_selectedColorCollection);
            }

            foreach (var paintLine in _paintLineFactory.SortPaintLines(orphanedPaintLines))
            {
                var uniqueDisplayName = ColorCollectionFactory.GetUniqueDisplayName(paintLine, orphanedPaintLines);
                _displayNameToPaintDatabases.Add(uniqueDisplayName, paintLine);
                paintLines.Add(uniqueDisplayName);
            }

            return paintLines;
        }

        public static List<IDatabase> FilterNonColorgenSpherePaintLines(IEnumerable<IDatabase> sortedValidPaintLines)
        {
            return sortedValidPaintLines.Where(database => database.IsColorgenSphereDatabase).ToList();
        }

        public static List<IDatabase> FilterNonAlralioSpherePaintLines(IEnumerable<IDatabase> sortedValidPaintLines)
        {
            return sortedValidPaintLines.Where(database => database.IsAlraLioSphereDatabase).ToList();
        }

        public static List<IDatabase> FilterNonZero45PaintLines(IEnumerable<IDatabase> sortedValidPaintLines)
        {
            return sortedValidPaintLines.Where(database => database.IsAlraLio045Database).ToList();
        }

        private bool IsDatabaseGeometrySupported(IDatabase database)
        {
            if (_supportMeasurementGeometries.Contains(EGeometry.None)) return true;
            if (_supportMeasurementGeometries.Contains(EGeometry.Geometry045) && database.IsAlraLio045Database) return true;
            if (_supportMeasurementGeometries.Contains(EGeometry.GeometrySphereIncluded) && database.IsAlraLioSphereDatabase) return true;
            return _supportMeasurementGeometries.Contains(EGeometry.GeometrySphereColorgen) && database.IsColorgenSphereDatabase;
        }

        private void RemoveInvalidOptionSelectionsFromSelectedOptionsList(int updatedIndex)
        {
            if (updatedIndex <= _constants.LastSelectColorStepIndex)
            {
                return;
            }

            int categoryIndex = updatedIndex == _constants.PaintDatabaseStepIndex
                ? _constants.SelectFirstPaintOptionStepIndex
                : updatedIndex;

            for (; categoryIndex < _selectedOptions.Count; categoryIndex++)
            {
                if (RemovePaintOptionSelection(categoryIndex))
                {
                    return;
                }

                if (RemoveCanBaseLightOptionSelection(categoryIndex))
                {
                    return;
                }
            }
        }

        private bool RemovePaintOptionSelection(int categoryIndex)
        {
            if (IsPaintCategorySelectionStep(categoryIndex))
            {
                var paintLineSelections = GetPaintLineSelections(categoryIndex);

                var filteredOptions = GetFilteredOptionsForCategory(categoryIndex);
                string categorySelection = _selectedOptions[categoryIndex].ToLower();

                if (IsAutoSheenSelect(categoryIndex))
                {
                    if (IsAutoSheenSelectAvailable(paintLineSelections))
                    {
                        categorySelection = GetAutoSheenSelectSelection(paintLineSelections).ToLower();
                    }
                    else
                    {
                        _selectedOptions.RemoveRange(categoryIndex, _selectedOptions.Count - categoryIndex);
                        return true;
                    }
                }

                if (PaintOptionSelectionNotAvailable(filteredOptions, categorySelection))
                {
                    _selectedOptions.RemoveRange(categoryIndex, _selectedOptions.Count - categoryIndex);
                    return true;
                }
            }
            return false;
        }

        private static bool PaintOptionSelectionNotAvailable(IEnumerable<Option> filteredOptions, string categorySelectionLower)
        {
            return !filteredOptions.Any(filteredOption => filteredOption.Name.ToLower().Equals(categorySelectionLower));
        }

        private bool IsAutoSheenSelectAvailable(List<string> paintLineSelections)
        {
            return !_constants.ManualEntry
                   && _settings.AutoSheenEnable
                   && IsMeasurementTaken()
                   && _settings.CurrentlySelectedInstrument.SupportsAutoSheen()
                   && IsGlossDataAvailableFor(GetSelectedPaintDatabase(), paintLineSelections);
        }

        private bool IsGlossDataAvailableFor(IDatabase database, List<string> paintLineSelections)
        {
            if (database == null || database.Type == EDatabaseType.FormulaBook)
            {
                return false;
            }
            return GetPaintDatabaseDao().IsGlossDataAvailableFor(database, paintLineSelections);
        }

        private List<string> GetPaintLineSelections(int endIndex)
        {
            var paintLineSelections = new List<string>();
            for (int productLineSelectionIndex = _constants.SelectFirstPaintOptionStepIndex;
                productLineSelectionIndex < endIndex; productLineSelectionIndex++)
            {
                paintLineSelections.Add(IsAutoSheenSelect(productLineSelectionIndex)
                                            ? GetAutoSheenSelectSelection(paintLineSelections)
                                            : _selectedOptions[productLineSelectionIndex]);
            }
            return paintLineSelections;
        }

        private string GetAutoSheenSelectSelection(List<string> paintLineSelections)
        {
            return GetPaintDatabaseDao().GetSheenSelectionFor(GetSelectedPaintDatabase(),
                                                              paintLineSelections, GetMeasuredGlossValue());
        }

        private double GetMeasuredGlossValue()
        {
            if (_glossMeasurement != null)
            {
                return _glossMeasurement.Value;
            }
            return 0.0;
        }

        private IPaintDatabaseDao GetPaintDatabaseDao()
        {
            var selectedDatabase = GetSelectedPaintDatabase();

            if (selectedDatabase.IsDatabaseTypeOfPart("803"))
            {
                return PaintDatabaseDao803;
            }

            if (selectedDatabase.IsDatabaseTypeOfPart("903"))
            {
                return PaintLineDao;
            }

            if (selectedDatabase.IsDatabaseTypeOfPart("703"))
            {
                return PaintDatabaseDao703;
            }

            throw new InvalidDataException("Selected paint database is not a paint database");
        }

        private bool IsAutoSheenSelect(int categoryIndex)
        {
            if (categoryIndex >= _selectedOptions.Count)
            {
                return false;
            }
            return _autoSheenString.Equals(_selectedOptions[categoryIndex]);
        }

        private bool RemoveCanBaseLightOptionSelection(int categoryIndex)
        {
            if (IsCanSizeCategory(categoryIndex))
            {
                var currentCanSizes = GetCanSizesForCurrentSelections(categoryIndex);

                if (SelectedCanSizeNotAvailable(currentCanSizes, _selectedOptions[categoryIndex].ToLower()))
                {
                    _selectedOptions.RemoveRange(categoryIndex, _selectedOptions.Count - categoryIndex);
                    return true;
                }
            }

            if (IsBaseSelectionStep(categoryIndex))
            {
                var displayedBases = GetDisplayedListOfBasesAvailableForCurrentSelections(categoryIndex);

                if (SelectedBaseNotAvailable(displayedBases, _selectedOptions[categoryIndex].ToLower()))
                {
                    _selectedOptions.RemoveRange(categoryIndex, _selectedOptions.Count - categoryIndex);
                    return true;
                }
            }

            if (IsIlluminantSelectionStep(categoryIndex))
            {
                IEnumerable<String> illuminants = GetListOfIlluminants();

                if (SelectedIlluminantNotAvailable(illuminants, _selectedOptions[categoryIndex].ToLower()))
                {
                    _selectedOptions.RemoveRange(categoryIndex, _selectedOptions.Count - categoryIndex);
                    return true;
                }
            }
            return false;
        }

        private IEnumerable<string> GetListOfIlluminants()
        {
            return _displayNameToIlluminants.Select(b => b.Key).ToList();
        }

        private IEnumerable<string> GetDisplayedListOfBasesAvailableForCurrentSelections(int baseCategoryIndex)
        {
            List<string> displayedBases = new List<string>();
            List<IBase> availableBases = GetAvailableBasesForCurrentSelections(baseCategoryIndex).ToList();
            _displayNameToBases.Clear();
            if (_constants.AutoBaseSelectAvailable)
            {
                displayedBases.Add(_autoBaseString);
            }
            foreach (IBase availableBase in availableBases)
            {
                string displayName = availableBase.DisplayName;
                if (IsBaseDisplayNameDuplicatedInList(displayName, availableBases))
                {
                    displayName = string.Format(Strings.BaseFormatting, displayName, availableBase.Name);
                }
                try
                {
                    _displayNameToBases.Add(displayName, availableBase);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    //continue on, duplicate key entry
                }
                displayedBases.Add(displayName);
            }
            return displayedBases;
        }

        private static bool IsBaseDisplayNameDuplicatedInList(string displayName, IEnumerable<IBase> availableBases)
        {
            return availableBases.Count(item => item.DisplayName.Equals(displayName)) > 1;
        }

        private IEnumerable<IBase> GetAvailableBasesForCurrentSelections(int baseIndex)
        {
            var paintLineSelections = GetPaintLineSelections(baseIndex - 1);
            return GetPaintDatabaseDao().GetBasesFor(GetSelectedPaintDatabase(), paintLineSelections,
                        GetSelectedCanSize());
        }

        private IEnumerable<ICanSize> GetCanSizesForCurrentSelections(int canSelectionIndex)
        {
            var paintLineSelections = GetPaintLineSelections(canSelectionIndex);
            return GetCanSizesForCurrentSelections(GetSelectedPaintDatabase(), paintLineSelections);
        }

        private IEnumerable<ICanSize> GetCanSizesForCurrentSelections(IDatabase database, IList<string> selections)
        {
            if (database.Type == EDatabaseType.FormulaBook)
            {
                string productName = _formulaBookDao.GetProductNameForSelections(database, selections);
                return _formulaBookDao.GetCanSizesForFormulaBook(database, productName,
                                                                 _selectedColorItem);
            }
            return GetPaintDatabaseDao().GetCanSizesFor(database, selections);
        }

        private static bool SelectedCanSizeNotAvailable(IEnumerable<ICanSize> canSizes, string selectedCanSizeNameLower)
        {
            return !canSizes.Any(canSize => canSize.Name.ToLower().Equals(selectedCanSizeNameLower));
        }

        private bool SelectedBaseNotAvailable(IEnumerable<string> displayedBases, string selectedBaseLower)
        {
            if (selectedBaseLower.Equals(_autoBaseString.ToLower()))
            {
                return false;
            }
            return displayedBases.All(displayedBaseChoice => !displayedBaseChoice.ToLower().Equals(selectedBaseLower));
        }

        private bool SelectedIlluminantNotAvailable(IEnumerable<string> illuminants, string selectIlluminantLower)
        {
            if (selectIlluminantLower.Equals(_autoIlluminantString.ToLower()))
            {
                return false;
            }
            return illuminants.All(illuminant => !illuminant.ToLower().Equals(selectIlluminantLower));
        }

        private bool IsPaintCategorySelectionStep(int categoryIndex)
        {
            return categoryIndex > _constants.PaintDatabaseStepIndex &&
                   categoryIndex < GetTotalAvailableCategories() - NumberCanBaseLightCategories;
        }

        private int GetTotalAvailableCategories()
        {
            if (IsPaintLineSelected())
            {
                return (_constants.SelectFirstPaintOptionStepIndex)
                       + GetTotalProductLineCategories()
                       + NumberCanBaseLightCategories;
            }
            if (IsColorCollectionItemSelected())
            {
                return _constants.NumberPrePaintLineCategories;
            }
            if (_mistintMeasurementTaken)
            {
                return 2;
            }

            return 1;
        }

        private bool IsColorCollectionItemSelected()
        {
            return _constants.ManualEntry || IsMeasurementTaken() || _selectedColorItem != null;
        }

        private bool IsMeasurementTaken()
        {
            return _measurementTaken || (_mistintMeasurementTaken && _targetMeasurementTaken) || _customReflectanceSet != null;
        }

        private bool IsPaintLineSelected()
        {
            return _selectedOptions.Count >= _constants.SelectFirstPaintOptionStepIndex;
        }

        private void InitIlluminantList()
        {
            IList<EMelbezaIlluminant> availableIlluminants = _galsaRio.GetAvailableIlluminants();
            _displayNameToIlluminants.Clear();
            foreach (EMelbezaIlluminant availableIlluminant in availableIlluminants)
            {
                _displayNameToIlluminants.Add(MelbezaIlluminant.ToString(availableIlluminant), availableIlluminant);
            }
        }

        private List<Category> GetCategoriesForSelectedPaintLine()
        {
            IDatabase selectedPaintLine = GetSelectedPaintDatabase();
            if (selectedPaintLine.Type == EDatabaseType.FormulaBook)
            {
                return _formulaBookDao.GetOptionCategoriesForFormulaBook(selectedPaintLine, _selectedColorItem.Number);
            }
            return GetPaintDatabaseDao().GetOptionCategoriesForDatabase(selectedPaintLine);
        }

        private static string GetFormulationCategoryName(int index)
        {
            switch(index)
            {
                case 0: return _canSizeString;               
                case 1: return _baseString;
                case 2: return _lightString;
                default:
                    throw new ApplicationException(index + " is not a valid formulation category option");
            }
        }

        public static bool ColorCollectionHasFormulas(IDatabase selectedColorCollection)
        {
            if (selectedColorCollection == null)
            {
                return false;
            }

            switch (selectedColorCollection.Type)
            {
                case EDatabaseType.FormulaBook:
                case EDatabaseType.PaintLine:
                    return true;
                case EDatabaseType.Fandeck:
                case EDatabaseType.ColorGenFandeck:
                case EDatabaseType.CustomMatches:
                case EDatabaseType.ManualEntry:
                case EDatabaseType.Nearest5:
                case EDatabaseType.FloatingLib:
                case EDatabaseType.PccItems:
                    return false;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private bool IsDisabledPaintLine(IDatabase selectedColorCollection)
        {
            if (selectedColorCollection == null)
            {
                return false;
            }

            if (selectedColorCollection.Type != EDatabaseType.PaintLine)
            {
                return false;
            }

            return !_settings.EnabledPaintLines.Cast<string>().Any(paintLine => selectedColorCollection.Part.Equals(paintLine));
        }

        private string GetOption1Title()
        {
            if (IsPaintLineSelected() && GetCategoriesForSelectedPaintLine().Count > 0)
            {
                return GetCategoriesForSelectedPaintLine()[0].Name;
            }
            return _option1String;
        }

        private string GetOption1SelectedChoice()
        {
            if (IsOption1Selected())
            {
                if (IsAutoSheenSelect(_constants.NumberPrePaintLineCategories))
                {
                    return GetAutoSheenSelectSelection(new List<string>());
                }
                return _selectedOptions[_constants.NumberPrePaintLineCategories];
            }
            return "";
        }

        private string GetOption2SelectedChoice()
        {
            if (IsOption2Selected())
            {
                if (IsAutoSheenSelect(_constants.NumberPrePaintLineCategories + 1))
                {
                    return GetAutoSheenSelectSelection(new List<string>
                            {
                                _selectedOptions[_constants.NumberPrePaintLineCategories]
                            });
                }
                return _selectedOptions[_constants.NumberPrePaintLineCategories + 1];
            }
            return "";
        }

        private string GetOption3SelectedChoice()
        {
            if (IsOption3Selected())
            {
                if (IsAutoSheenSelect(_constants.NumberPrePaintLineCategories + 2))
                {
                    return GetAutoSheenSelectSelection(new List<string>
                            {
                                _selectedOptions[_constants.NumberPrePaintLineCategories],
                                _selectedOptions[_constants.NumberPrePaintLineCategories + 1]
                            });
                }
                return _selectedOptions[_constants.NumberPrePaintLineCategories + 2];
            }
            return "";
        }

        private string GetOption4SelectedChoice()
        {
            if (IsOption4Selected())
            {
                if (IsAutoSheenSelect(_constants.NumberPrePaintLineCategories + 3))
                {
                    return GetAutoSheenSelectSelection(new List<string>
                            {
                                _selectedOptions[_constants.NumberPrePaintLineCategories],
                                _selectedOptions[_constants.NumberPrePaintLineCategories + 1],
                                _selectedOptions[_constants.NumberPrePaintLineCategories + 2]
                            });
                }
                return _selectedOptions[_constants.NumberPrePaintLineCategories + 3];
            }
            return "";
        }

        private string GetOption2Title()
        {
            if (IsPaintLineSelected() && GetCategoriesForSelectedPaintLine().Count > 1)
            {
                return GetCategoriesForSelectedPaintLine()[1].Name;
            }
            return _option2String;
        }

        private string GetOption3Title()
        {
            if (IsPaintLineSelected() && GetCategoriesForSelectedPaintLine().Count > 2)
            {
                return GetCategoriesForSelectedPaintLine()[2].Name;
            }
            return _option3String;
        }

        private string GetOption4Title()
        {
            if (IsPaintLineSelected() && GetCategoriesForSelectedPaintLine().Count > 3)
            {
                return GetCategoriesForSelectedPaintLine()[3].Name;
            }
            return _option4String;
        }

        private bool IsOption1Selected()
        {
            return (IsPaintLineSelected() && _selectedOptions.Count > _constants.NumberPrePaintLineCategories);
        }

        private bool IsOption2Selected()
        {
            return (IsPaintLineSelected() && GetTotalProductLineCategories() > 1 && _selectedOptions.Count > _constants.NumberPrePaintLineCategories + 1);
        }

        private bool IsOption3Selected()
        {
            return (IsPaintLineSelected() && GetTotalProductLineCategories() > 2 && _selectedOptions.Count > _constants.NumberPrePaintLineCategories + 2);
        }

        private bool IsOption4Selected()
        {
            return (IsPaintLineSelected() && GetTotalProductLineCategories() > 3 && _selectedOptions.Count > _constants.NumberPrePaintLineCategories + 3);
        }

        private string GetProductLineSelection()
        {
            if (IsPaintLineSelected())
            {
                int productLineCategoryIndex = GetProductLinePaintLineCategoryIndex();
                if ((productLineCategoryIndex > -1)
                    && _selectedOptions.Count > (_constants.NumberPrePaintLineCategories + productLineCategoryIndex))
                {
                    return _selectedOptions[(_constants.NumberPrePaintLineCategories + productLineCategoryIndex)];
                }
            }

            return "";
        }

        private int GetProductLinePaintLineCategoryIndex()
        {
            var productCategories = GetCategoriesForSelectedPaintLine();
            for(int productCategoryIndex=0; productCategoryIndex < productCategories.Count; productCategoryIndex++)
            {
                if(productCategories[productCategoryIndex].Type == ECategoryType.ProductLine)
                {
                    return productCategoryIndex;
                }
            }
            return -1;
        }

        private string GetSelectedPaintBaseDisplayName()
        {
            int basePositionIndex = _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories() + 1;
            if (_selectedOptions.Count <= basePositionIndex)
            {
                return "";
            }
            return (_selectedOptions[basePositionIndex]);
        }

        private string GetSelectedPaintBaseIdentifierName()
        {
            int basePositionIndex = _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories() + 1;
            string basePositionSelection = _selectedOptions.Count > basePositionIndex ? _selectedOptions[basePositionIndex] : "";
            if (string.IsNullOrEmpty(basePositionSelection))
            {
                return "";
            }
            if (basePositionSelection.Equals(_autoBaseString))
            {
                return basePositionSelection;
            }
            if (_displayNameToBases.Any() && _displayNameToBases.ContainsKey(basePositionSelection))
            {
                return _displayNameToBases[basePositionSelection].Name;
            }
            return "";
        }

        private Category GetPaintLineCategory(int categoryIndex)
        {
            var categoriesForSelectedPaintLine = GetCategoriesForSelectedPaintLine();
            return categoriesForSelectedPaintLine[categoryIndex - (_constants.SelectFirstPaintOptionStepIndex)];
        }

        private bool IsSheenStep(int selectedCategoryIndex)
        {
            if(GetAvailableCategories().Count + 1 < selectedCategoryIndex)
            {
                return false;
            }
            return GetAvailableCategories()[selectedCategoryIndex - _constants.PaintDatabaseStepIndex - (IsPaintLineCategoryNeeded ? 0 : 1)].ToLower().Equals("sheen");
        }

        private IEnumerable<Option> GetFilteredOptionsForCategory(int categoryIndex)
        {
            var filteredOptions = new List<Option>();
            var selectedDatabase = GetSelectedPaintDatabase();

            if (selectedDatabase.Type == EDatabaseType.FormulaBook ||
                selectedDatabase.Type == EDatabaseType.PaintLine && !IsFormulationPath)
            {
                filteredOptions.AddRange(
                    _formulaBookDao.GetFilteredOptionsForFormulaBookCategory(GetSelectedPaintDatabase(),
                                                                             GetPaintLineSelections(categoryIndex),
                                                                             _selectedColorItem, new List<string>()));
            }
            else
            {
                filteredOptions.AddRange(
                    GetPaintDatabaseDao().GetFilteredOptionsForCategory(GetSelectedPaintDatabase(),
                                                                             GetPaintLineSelections(categoryIndex), new List<string>()));
            }
            return filteredOptions;
        }

        private bool IsPaintLineThatSupportsFormulation(IDatabase database)
        {
            return database.Type == EDatabaseType.PaintLine && PaintLineDao.SupportsFormulation(database);
        }

        private bool HasCanSize(string canSize)
        {
            return _availableCanSizes.Any(availableCanSize => availableCanSize.Name.Equals(canSize));
        }

        private void DoPaintLineLookup(IDatabase selectedColorCollection, IColorCollectionItem selectedItem)
        {
            DoLookup(selectedColorCollection, selectedItem, PaintLineDao);
        }

        private void DoFormulaBookLookup(IDatabase selectedColorCollection, IColorCollectionItem selectedItem)
        {
            DoLookup(selectedColorCollection, selectedItem, _formulaBookDao);
        }

        private void DoLookup(IDatabase selectedColorCollection, IColorCollectionItem selectedItem, IFormulaBookDao daoObject)
        {
            string productName = daoObject.GetProductNameForSelections(selectedColorCollection, GetPaintLineSelections(ExpectedCanSizeIndex));
            string canSizeName = GetSelectedCanSizeName();
            var selectedFormula = daoObject.GetFormulaFor(selectedColorCollection.Part, selectedItem.Name, selectedItem.Number, productName, canSizeName);
            FormulaFormulationInfo formulationInfo = BuildFormulaFormulationInfo(selectedItem, daoObject);
            FormulaColorItem foundFormulaColorItem = BuildFormulaColorItem(selectedItem, daoObject, selectedFormula, formulationInfo);

            IEnumerable<ICanSize> allCanSizes = daoObject.GetCanSizesForFormulaBook(selectedColorCollection.Part);
            foreach (var canSize in allCanSizes)
            {
                if (!FormulaBookCanSizeValidator.IsCanSizeAllowed(canSize.Number, selectedFormula.MisFlags))
                {
                    foundFormulaColorItem.UnavailableCanSizes.Add(canSize);
                }
            }

            _generatedFormulas.Add(foundFormulaColorItem);
        }

        private static FormulaFormulationInfo BuildFormulaFormulationInfo(IColorCollectionItem colorCollectionItem, IFormulaBookDao formulaBookDao)
        {
            ReflectanceSet reflectanceSet = (ReflectanceSet) formulaBookDao.GetReflectanceSetForColor(colorCollectionItem);
            var canSize = new CanSize(colorCollectionItem.CanSize, colorCollectionItem.CanSize, (float)colorCollectionItem.CanVolume,0 );
            var base_ = new SoldaTix.Paint.Base("", "", 0);
            return new FormulaFormulationInfo("", base_, EMelbezaIlluminant.EMelbezaIlluminant_Daylight, canSize, reflectanceSet);
        }

        private FormulaColorItem BuildFormulaColorItem(IColorCollectionItem colorCollectionItem, IFormulaBookDao formulaBookDao, 
            RaimaNet.Dao.Formula selectedFormula, FormulaFormulationInfo formulaFormulationInfo)
        {
            var pql = new ObservableCollection<IPigmentQuantity>();
            foreach (var pigmentQuantity in selectedFormula.PigmentQuantities)
            {
                pql.Add(pigmentQuantity);
            }

            return new FormulaColorItem
            {
                CanSize = selectedFormula.CanSize.Name,
                CanVolume = selectedFormula.CanSize.Volume,
                Delimiters = selectedFormula.Delimiters,
                ColorCollectionItem = colorCollectionItem,
                BaseDisplayName = selectedFormula.BaseName,
                BaseIdentifierName = selectedFormula.BaseName,
                PopupMessage = formulaBookDao.GetFormulaMessage(colorCollectionItem.ColorCollectionPartNumber, selectedFormula.MessageID),
                FormulaFormulationInfo = formulaFormulationInfo,
                PigmentQuantityList = pql,
                Option1Title = GetOption1Title(),
                Option2Title = GetOption2Title(),
                Option3Title = GetOption3Title(),
                Option1Value = GetOption1SelectedChoice(),
                Option2Value = GetOption2SelectedChoice(),
                Option3Value = GetOption3SelectedChoice()
            };
        }

        private static bool DoSelectedDatabasesSupportLookup(IDatabase selectedPaintDatabase, IDatabase selectedColorCollection)
        {
            if (selectedPaintDatabase == null || selectedColorCollection == null)
            {
                return false;
            }
            return selectedColorCollection.Part == selectedPaintDatabase.Part;
        }

        private IEnumerable<ICanSize> GetAvailableCanSizesForSelections()
        {
            int canSizeCategoryIndex = _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories();
            if (_selectedOptions.Count >= canSizeCategoryIndex)
            {
                var selections = GetPaintLineSelections(canSizeCategoryIndex);
                return GetPaintDatabaseDao().GetCanSizesFor(GetSelectedPaintDatabase(), selections);
            }
            return GetPaintDatabaseDao().GetCanSizesFor(GetSelectedPaintDatabase());
        }

        private string GetSelectedProductLine()
        {
            int categorySelectionIndex = GetCategorySelectionIndexForProductLine();
            if (categorySelectionIndex > -1)
            {
                return _selectedOptions[categorySelectionIndex + _constants.NumberPrePaintLineCategories];
            }

            return string.Empty;
        }

        private int GetCategorySelectionIndexForProductLine()
        {
            var categories = GetCategoriesForSelectedPaintLine();

            for (var index = 0; index < categories.Count; index++)
            {
                if (categories[index].Type == ECategoryType.ProductLine)
                {
                    return index;
                }
            }

            return categories.Count - 1;
        }

        private BaseSelection GetBaseSelection(string selectedBase)
        {
            if (!selectedBase.Equals(_autoBaseString))
            {
                return _baseSelectionFactory.CreateBaseSelection(_displayNameToBases[selectedBase]);
            }
            return _baseSelectionFactory.CreateAutoBaseSelection();
        }

        private IlluminantSelection GetIlluminantSelection(string selectedIlluminant)
        {
            if (!selectedIlluminant.Equals(_autoIlluminantString))
            {
                return _illuminantSelectionFactory.CreateIlluminantSelection(_displayNameToIlluminants[selectedIlluminant]);
            }
            return _illuminantSelectionFactory.CreateAutoIlluminantSelection();
        }

        private string GetSelectedIlluminantName()
        {
            var selectedDatabase803 = GetSelectedPaintDatabase() as IDatabase803;
            int expectedIlluminantIndex = _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories() + 2;
            string selectedIlluminant = _selectedOptions.Count > expectedIlluminantIndex ? _selectedOptions[expectedIlluminantIndex] : "";
            Log.Info(string.Format("Selected Illuminant is [{0}]", selectedIlluminant ) );
            Log.Info(string.Format("Expected Auto Illuminant string is [{0}]", _autoIlluminantString));

            // if US (English) Auto Illuminant Select
            var sameAsAutoIlluminantString = StringUtils.EqualsIgnoreCase(selectedIlluminant, "Auto Illuminant Select");

            //auto illuminant for locales other than en-US
            if (!sameAsAutoIlluminantString)
            {
                //auto illuminant string for selected locale
                sameAsAutoIlluminantString = StringUtils.EqualsIgnoreCase(selectedIlluminant, _autoIlluminantString);
            }

            if (!sameAsAutoIlluminantString)
            {
                return selectedIlluminant;
            }

            if (selectedDatabase803 == null)
            {
                return selectedIlluminant;
            }

            Log.Info("Getting auto illuminant Illuminant for 803 database");
            var autoIlluminant803 = _paintDatabaseDao803.GetAutoIlluminantFor(selectedDatabase803, GetSelectedProductLine());
            Log.Info("Auto selected Illuminant for 803 database for selected product line is " + autoIlluminant803);
            var selectedIlluminantName = GetLocalized803IlluminantName(autoIlluminant803);
            Log.Info("Localized Illuminant for 803 database for selected product line is " + selectedIlluminantName);
            return selectedIlluminantName;
        }

        private string GetLocalized803IlluminantName(string autoIlluminant803)
        {
            switch (autoIlluminant803.ToLower())
            {
                case "daylight":
                    return SelectedIlluminantNameFor803(EMelbezaIlluminant.EMelbezaIlluminant_Daylight);
                case "fluorescent":
                    return SelectedIlluminantNameFor803(EMelbezaIlluminant.EMelbezaIlluminant_Fluorescent);
                case "incandescent":
                    return SelectedIlluminantNameFor803(EMelbezaIlluminant.EMelbezaIlluminant_Incandescent);
                default:
                    Log.Warn(string.Format("The Illuminant [{0}] is an unknown illuminant, returning 'Daylight'", autoIlluminant803));
                    return MelbezaIlluminant.ToString(EMelbezaIlluminant.EMelbezaIlluminant_Daylight);
            }
        }

        private string SelectedIlluminantNameFor803(EMelbezaIlluminant illuminant)
        {
            string illuminantName;

            foreach (var displayNameToIlluminant in
                _displayNameToIlluminants.Where(displayNameToIlluminant => displayNameToIlluminant.Value == illuminant))
            {
                return displayNameToIlluminant.Key;
            }

            illuminantName = string.Format("The Illuminant [{0}] was not a valid choice", illuminant);

            Log.Error(illuminantName);
            throw new ApplicationException(illuminantName);
        }

        private List<string> GetProductOptionSelections()
        {
            var productLineCategoryIndex = _constants.NumberPrePaintLineCategories + GetTotalProductLineCategories();
            return GetPaintLineSelections(productLineCategoryIndex);
        }

        private string GetColorantFile(IDatabase paintDatabase, List<string> selections)
        {
            return _galsaRio.GetColorantFileFor(paintDatabase, selections);
        }

        private IList<IBase> GetAvailableBases(IDatabase database, IList<string> selections, ICanSize canSize)
        {
            return GetPaintDatabaseDao().GetBasesFor(database, selections, canSize);
        }

        private FormulaColorItem CreateFormulaColorItemWithFormula(IColorCollectionItem item, 
            FormulationResult formulationResult, IDelimiters delimiters, string canSizeName, 
            EGeneratedFormulaType generatedFormulaType, IFormulaFormulationInfo formulaFormulationInfo)
        {
            var pql = new ObservableCollection<IPigmentQuantity>();
            FormulaCanResult defaultFormulaCanResult = formulationResult.GetDefaultCanResult();
            foreach (var pigmentQuantity in defaultFormulaCanResult.PigmentQuantityList)
            {
                pql.Add(pigmentQuantity);
            }

            return CreateFormulaColorItem(canSizeName, GetBaseDisplayNameForFormulationResult(defaultFormulaCanResult.FormulaBase.DisplayName, defaultFormulaCanResult.FormulaBase.Name),
                defaultFormulaCanResult.FormulaBase.Name, delimiters, item, pql, 
                formulationResult.MatchRating, generatedFormulaType, formulationResult.PopupMessage, formulaFormulationInfo);
        }

        private string GetBaseDisplayNameForFormulationResult(string resultDisplayName, string baseName)
        {
            if (resultDisplayName.Equals(""))
            {
                foreach (var displayNameToBase in _displayNameToBases.Where(displayNameToBase => displayNameToBase.Value.Name.Equals(baseName)))
                {
                    return displayNameToBase.Value.DisplayName;
                }
            }
            return resultDisplayName;
        }

        private FormulaColorItem CreateFormulaColorItem(string selectedCanSize, string formulaBaseDisplayName, string baseIdentifierName,
            IDelimiters delimiters, IColorCollectionItem colorCollectionItem,
            ObservableCollection<IPigmentQuantity> pql, double deltaE, EGeneratedFormulaType generatedFormulaType, string popupMessage, IFormulaFormulationInfo formulaFormulationInfo)
        {

            return new FormulaColorItem
            {
                CanSize = selectedCanSize,
                CanVolume = GetCanSizeForName(selectedCanSize).Volume,
                Delimiters = delimiters,
                DeltaE = deltaE,
                GeneratedFormulaType = generatedFormulaType,
                PopupMessage = popupMessage,
                ColorCollectionItem = colorCollectionItem,
                FormulaFormulationInfo = formulaFormulationInfo,
                BaseDisplayName = formulaBaseDisplayName,
                BaseIdentifierName = baseIdentifierName,
                PigmentQuantityList = pql,
                Option1Title = GetOption1Title(),
                Option2Title = GetOption2Title(),
                Option3Title = GetOption3Title(),
                Option4Title = GetOption4Title(),
                Option1Value = GetOption1SelectedChoice(),
                Option2Value = GetOption2SelectedChoice(),
                Option3Value = GetOption3SelectedChoice(),
                Option4Value = GetOption4SelectedChoice()
            };
        }

        private EGeneratedFormulaType GetGeneratedFormulaType()
        {
            if (!IsCorrection())
            {
                return EGeneratedFormulaType.Formulation;
            }
            else
            {
                return EGeneratedFormulaType.Correction;
            }
        }

        private bool IsCorrection()
        {
            return _mistintMeasurementTaken && _targetMeasurementTaken;
        }

        private void RemoveInvalidOptionChoicesFromOptionChoiceList(int updatedIndex)
        {
            if (updatedIndex <= _constants.LastSelectColorStepIndex)
            {
                return;
            }

            int categoryIndex = updatedIndex == _constants.PaintDatabaseStepIndex
                ? _constants.SelectFirstPaintOptionStepIndex
                : updatedIndex;

            for (; categoryIndex < _selectedOptions.Count; categoryIndex++)
            {
                if (RemovePaintOptionSelection(categoryIndex))
                {
                    return;
                }
                if (RemoveCanBaseLightOptionSelection(categoryIndex))
                {
                    return;
                }
            }
        }

        private ReflectanceSet GetReflectanceSetForMeasurement(IMeasurement measurement)
        {
            return _reflectanceSetFactory.CreateReflectanceSet(measurement);
        }

        private IDelimiters GetPaintLineDelimiters(IDatabase selectedPaintLine)
        {
            if (selectedPaintLine.Type == EDatabaseType.FormulaBook)
            {
                return _formulaBookDao.GetDelimiters(selectedPaintLine);
            }
            return GetPaintDatabaseDao().GetDelimiters(selectedPaintLine);
        }

        private static string GetLastOption(string option1, string option2, string option3, string option4)
        {
            if (!string.IsNullOrEmpty(option4))
            {
                return option4;
            }
            else if (!string.IsNullOrEmpty(option3))
            {
                return option3;
            }
            else if (!string.IsNullOrEmpty(option2))
            {
                return option2;
            }
            else if (!string.IsNullOrEmpty(option1))
            {
                return option1;
            }
            else
            {
                return "";
            }
        }

        private bool IsBaseAvailable(string selectedBase)
        {
            return _displayNameToBases.Values.Any(@base => @base.Name.Equals(selectedBase) || @base.DisplayName.Equals(selectedBase));
        }

        private static ColorCollectionItem CreateManualEntryColorCollectionItem(IDatabase selectedPaintLine, string product, string customBase,
            string selectedCanSize, double selectedCanVolume)
        {
            return new ColorCollectionItem
            {
                Name = Strings.ManualEntry,
                Number = "",
                Color = System.Drawing.Color.Empty,
                LCh = null,
                ColorCollection = "",
                ColorCollectionPartNumber = "",
                Product = product,
                HexColor = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.White),
                PaintDatabase = selectedPaintLine.Name,
                PaintDatabasePartNumber = selectedPaintLine.Part,
                Base = customBase,
                ColorCollectionDatabaseType = EDatabaseType.FormulaBook,
                CanSize = selectedCanSize,
                CanVolume = selectedCanVolume,
                ColorSwatchVisible = Visibility.Hidden,
            };
        }

#if TESTBUILD // TESTBUILD BEGIN
        protected LookupColorModelHelper()
        {
        }

        private bool IsInitializedAsExpected()
        {
            if (_availableCategories.Any())
                return false;
            if (_measurementTaken)
                return false;
            if (_mistintMeasurementTaken)
                return false;
            if (_targetMeasurementTaken)
                return false;
            if (_glossMeasurement != null)
                return false;
            if (_selectedColorItem != null)
                return false;
            if (_selectedColorCollection != null)
                return false;
            if (_customReflectanceSet != null)
                return false;
            return _displayNameToIlluminants.Count == 3;
        }

        private bool VerifySelectColorCollectionItemTest(IColorCollectionItem colorItem,
            IDatabase database)
        {
            if (_supportMeasurementGeometries.Count <= 1 &&
                _supportMeasurementGeometries.Contains(EGeometry.GeometrySphereIncluded))
                return _selectedColorItem == colorItem && _selectedColorCollection == database;
            return false;
        }

        private bool VerifySelectColorCollectionItemTestIsFormulaBook(IColorCollectionItem colorItem,
            IDatabase database)
        {
            if (_supportMeasurementGeometries.Count == 0)
                return _selectedColorItem == colorItem && _selectedColorCollection == database;
            return false;
        }
#endif // TESTBUILD END
    }
}
