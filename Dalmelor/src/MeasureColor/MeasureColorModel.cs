/*
 * Drives the step-by-step category choices for matching a measured color and publishes the
 * selected formula item to listeners. State comes from one of three sources: a live measurement, a
 * customer file or a rematch reflectance set. Each source first calls ResetModel and then fills
 * the reflectance set, the measurement item and CurrentCategoryIndex. Category titles, choices and
 * step rules are delegated to the lookup helper. CurrentCategoryIndex walks the categories;
 * setting it to the count of category selections marks a formula as chosen.
 */
using System.Collections.Generic;
using System.Drawing;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using ColorLibWrapper.ColorSpace;
using Dalmelor.CustomerFiles;
using Dalmelor.Formula;
using Dalmelor.FormulaResults;
using Dalmelor.LookupColor;
using Dalmelor.Navigation;
using Dalmelor.Novice;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.MeasureColor
{
    public class MeasureColorModel : IMeasureColorModel, INavigationModeInitializer, ICustomerFileConsumer, IRematchConsumer
    {
        private readonly ColorLib _colorLib;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IFormulaResultsModel _formulaResultsModel;
        private readonly ReflectanceSetFactory _reflectanceSetFactory;
        private readonly IColorMath _colorMath;

        /// <summary>
        /// HasMeasurementData needs both this field and _colorCollectionMeasurementItem to be
        /// non-null.
        /// </summary>
        private ReflectanceSet _measuredReflectanceSet;
        private IColorCollectionItem _colorCollectionMeasurementItem;
        /// <summary>
        /// When non-null, a customer file is loaded. This changes the first category name and
        /// renames the second category to Rematch.
        /// </summary>
        private IFormulaColorItem _customerFileColorItem;
        private readonly string _customColorString;

        /// <summary>
        /// Holds the index from before the latest step forward, so ResetToLastValidCategoryIndex
        /// can undo exactly one step.
        /// </summary>
        private int _lastValidCategoryIndex;

        private ILookupColorModelHelper Helper { get; set; }

        public event GenericEventHandler Reload;
        public event GenericEventHandler RefreshView;
        public event GenericEventHandler MeasurementCompleted;
        public event UpdateSelectedFormulaDelegate SelectedFormulaChanged;

        /// <summary>
        /// ResetModel runs last because it uses the helper and the formula results model assigned
        /// above.
        /// </summary>
        public MeasureColorModel(ILookupColorModelHelper helper, ColorLib colorLib, ISettingsWrapper settingsWrapper, IFormulaResultsModel formulaResultsModel, ReflectanceSetFactory reflectanceSetFactory, IColorMath colorMath)
        {
            Helper = helper;
            _colorLib = colorLib;
            _settingsWrapper = settingsWrapper;
            _formulaResultsModel = formulaResultsModel;
            _reflectanceSetFactory = reflectanceSetFactory;
            _colorMath = colorMath;
            _customColorString = Strings.CustomColor;
            ResetModel();
        }

        public MeasureColorModel(ILookupColorModelHelper helper, ColorLib colorLib, ISettingsWrapper settingsWrapper, IFormulaResultsModel formulaResultsModel) : this(helper, colorLib, settingsWrapper, formulaResultsModel, new ReflectanceSetFactory(), new ColorMath())
        {}

        public void InitializeNavigationMode()
        {
            ResetModel();
            FireNoSelectionSelectedColorItemChanged();
            GenericEventHandlerHelper.FireEvent(Reload);
        }

        public bool HasMeasurementData()
        {
            return _measuredReflectanceSet != null && _colorCollectionMeasurementItem != null;
        }

        /// <summary>
        /// The customer file link is cleared first, so FirstCategoryName reverts to the measure
        /// title. The reflectance set must exist before the helper call, which reads its supported
        /// geometries. Listeners then get the updated formula item before MeasurementCompleted
        /// fires.
        /// </summary>
        public void OnMeasurementCompleted(InstrumentDrivers.Measurement.IMeasurement measurement)
        {
            ClearCustomerFileFormula();
            _measuredReflectanceSet = _reflectanceSetFactory.CreateReflectanceSet(measurement);
            Color color = measurement.Color;
            LCh lch = CalculateLCh(measurement.Xyz);
            CreateColorCollectionMeasurementItem(color, _customColorString, lch);
            Helper.SetCustomMatchMeasurementTaken(true, measurement.Gloss, _measuredReflectanceSet.GetSupportedGeometries());
            FireSelectedOptionsChanged();
            if (MeasurementCompleted != null)
            {
                MeasurementCompleted();
            }
        }

        private void ClearCustomerFileFormula()
        {
            _customerFileColorItem = null;
        }

        public void ResetGeneratedFormulaInformation()
        {
            _formulaResultsModel.Reset();
        }

        /// <summary>
        /// An empty or null can size is ignored, so the helper keeps its current value.
        /// </summary>
        public void OnCanSizeChanged(string canSize)
        {
            if (!string.IsNullOrEmpty(canSize))
            {
                Helper.SetCanSize(canSize);
            }
        }

        /// <summary>
        /// Builds a one-off item typed MeasuredColor and only publishes it. Unlike
        /// OnMeasurementCompleted, it stores nothing and leaves the category state as it is.
        /// </summary>
        public void OnMeasurementTaken(InstrumentDrivers.Measurement.IMeasurement measurement)
        {
            Color raw = measurement.Color;
            ColorCollectionItem colorCollectionItem = new ColorCollectionItem
                {
                    Name = _customColorString,
                    Number = "",
                    Color = raw,
                    LCh = CalculateLCh(measurement.Xyz),
                    ColorCollection = "",
                    Product = "",
                    HexColor = GetHexCode(raw),
                    PaintDatabase = "",
                    PaintDatabasePartNumber = "",
                    ColorCollectionDatabaseType = EDatabaseType.MeasuredColor,
                    Base = "",
                    CanSize = "",
                    CanVolume = 0.0,
                    ColorSwatchVisible = System.Windows.Visibility.Visible
                };
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, Helper.CreateFormulaColorItem(colorCollectionItem));
        }

        private void CreateColorCollectionMeasurementItem(Color color, string name, LCh lCh)
        {
            _colorCollectionMeasurementItem = new ColorCollectionItem
            {
                Name = name,
                Number = "",
                Color = color,
                LCh = lCh,
                ColorCollection = "",
                Product = "",
                HexColor = GetHexCode(color),
                PaintDatabase = "",
                PaintDatabasePartNumber = "",
                ColorCollectionDatabaseType = EDatabaseType.TestColors,
                Base = "",
                CanSize = "",
                CanVolume = 0.0,
                ColorSwatchVisible = System.Windows.Visibility.Visible
            };
        }

        public void ClearSelections()
        {
            ResetModel();
            FireNoSelectionSelectedColorItemChanged();
        }

        public int CurrentCategoryIndex { get; set; }

        /// <summary>
        /// Without measurement data only the first category is offered. With data, the helper's
        /// categories follow it. For example, if the helper returns Base and Illuminant while a
        /// customer file is loaded, the result is ColorMatch, Rematch, Illuminant.
        /// </summary>
        public IList<string> GetAvailableCategories()
        {
            if (!HasMeasurementData())
            {
                return new List<string> {FirstCategoryName};
            }

            var availableListOfCategories = new List<string> { FirstCategoryName };
            availableListOfCategories.AddRange(Helper.GetAvailableCategories());

            if (availableListOfCategories.Count > 1 && CustomerFileFormulaSelected)
            {
                availableListOfCategories[1] = Strings.Rematch;
            }
            return availableListOfCategories;
        }

        private string FirstCategoryName
        {
            get
            {
                if (CustomerFileFormulaSelected)
                {
                    return Strings.ColorMatch;
                }
                return Strings.Measure;
            }
        }

        /// <summary>
        /// An index the helper rejects yields an empty title rather than reaching the helper.
        /// </summary>
        public string GetTitleForCategory(int categoryIndex)
        {
            if (!Helper.IsInvalidCategoryIndex(categoryIndex))
            {
                return Helper.GetTitleForSelectedCategory(categoryIndex);
            }
            return string.Empty;
        }

        public string GetInstructionsForCategory(int categoryIndex)
        {
            if (!Helper.IsInvalidCategoryIndex(categoryIndex))
            {
                return Helper.GetInstructionsForCategory(categoryIndex);
            }
            return string.Empty;

        }

        /// <summary>
        /// Copies the helper's choices into a new list, so callers can change the result without
        /// touching the helper's data.
        /// </summary>
        public List<string> GetChoicesForCategory(int categoryIndex)
        {
            var availableChoiceList = new List<string>();
            availableChoiceList.AddRange(Helper.GetChoicesForCategory(categoryIndex));
            return availableChoiceList;
        }

        public string GetSelectedChoiceForCategory(int categoryIndex)
        {
            return Helper.GetSelectedChoiceForOption(categoryIndex);
        }

        /// <summary>
        /// Picking any choice unlinks a loaded customer file and drops generated formula results,
        /// because they no longer match the options.
        /// </summary>
        public void SetSelectedChoiceForCategory(int categoryIndex, string selectedOption)
        {
            ClearCustomerFileFormula();
            Helper.SetSelectedChoiceForOption(categoryIndex, selectedOption);
            _formulaResultsModel.Reset();
            FireSelectedOptionsChanged();
        }

        /// <summary>
        /// Before any measurement, HasNextOption is true, so the index just advances. With data,
        /// the index advances once, and then may skip an automatic base step and an automatic
        /// illuminant step in that order. For example, 1 goes to 2; if step 2 is a base step with
        /// auto base on, the choice is set and the index moves to 3; if step 3 is an illuminant
        /// step with auto illuminant on, it moves to 4. With no next category, the index jumps to
        /// the selection count instead.
        /// </summary>
        public void IncrementCurrentCategoryIndex()
        {
            if (HasNextOption())
            {
                _lastValidCategoryIndex = CurrentCategoryIndex;

                CurrentCategoryIndex++;

                if (HasMeasurementData())
                {
                    if (AutoIncrementForAutoBaseSelection())
                    {
                        CurrentCategoryIndex++;
                    }
                    if (AutoIncrementForAutoIlluminantSelection())
                    {
                        CurrentCategoryIndex++;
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
        /// Only one level of undo exists, since each increment overwrites the saved index.
        /// </summary>
        public void ResetToLastValidCategoryIndex()
        {
            CurrentCategoryIndex = _lastValidCategoryIndex;
        }

        private bool AutoIncrementForAutoIlluminantSelection()
        {
            if (_settingsWrapper.UseAutoIlluminantSelection && Helper.IsIlluminantSelectionStep(CurrentCategoryIndex))
            {
                Helper.SetSelectedChoiceForOption(CurrentCategoryIndex, Strings.AutoIlluminantSelect);
                return true;
            }
            return false;
        }

        private bool AutoIncrementForAutoBaseSelection()
        {
            if (_settingsWrapper.UseAutoBaseSelection && Helper.IsBaseSelectionStep(CurrentCategoryIndex))
            {
                Helper.SetSelectedChoiceForOption(CurrentCategoryIndex, Strings.AutoBaseSelect);
                return true;
            }
            return false;
        }

        public bool IsLastCategory()
        {
            return Helper.IsLastCategory(CurrentCategoryIndex);
        }

        /// <summary>
        /// Steps forward until the index reaches the number of category selections or no step is
        /// left; SetFormulaSelected ends the loop by setting the index equal to that count. Returns
        /// true when the helper has enough choices for a formula, and otherwise publishes the
        /// current options and returns false.
        /// </summary>
        public bool AdvanceToFinalCategoryIfPossible()
        {
            while ((Helper.GetCategorySelections().Count > CurrentCategoryIndex) && HasNextOption())
            {
                IncrementCurrentCategoryIndex();
            }

            if (Helper.HasEnoughForFormula())
            {
                SetFormulaSelected();
                return true;
            }
            FireSelectedOptionsChanged();
            return false;
        }

        /// <summary>
        /// True for a loaded customer file formula or for a formula chosen among the generated
        /// results.
        /// </summary>
        public bool FormulaSelected
        {
            get { return CustomerFileFormulaSelected || _formulaResultsModel.IsFormulaSelected(); }
        }

        public bool CustomerFileFormulaSelected
        {
            get { return _customerFileColorItem != null; }
        }

        public void UpdatedGeneratedFormulaItemDisplay()
        {
            _formulaResultsModel.OnFormulaResultsUpdated(Helper.GetGeneratedFormulas(_colorCollectionMeasurementItem));
        }

        /// <summary>
        /// Uses the stored reflectance set and measurement item, which are both null until a
        /// measurement, customer file or rematch fills them.
        /// </summary>
        public void GeneratedFormulas()
        {
            Helper.GenerateFormulas(_measuredReflectanceSet, _colorCollectionMeasurementItem);
        }

        /// <summary>
        /// Write-only; it forwards visibility to the formula results model.
        /// </summary>
        public bool FormulaResultsVisible
        {
            set { _formulaResultsModel.IsVisible = value; }
        }

        /// <summary>
        /// Clears the helper's option list and state, the generated results, the step index and all
        /// three source fields. Every load path calls this before setting its own state.
        /// </summary>
        private void ResetModel()
        {
            Helper.ResetAvailableOptionList();
            Helper.ResetModel();
            _formulaResultsModel.Reset();
            CurrentCategoryIndex = 0;
            _measuredReflectanceSet = null;
            _colorCollectionMeasurementItem = null;
            _customerFileColorItem = null;
        }

        /// <summary>
        /// Publishes an empty item with a blank color and a null pigment list, so listeners show no
        /// selection.
        /// </summary>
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
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, formulaColorItem);
        }

        /// <summary>
        /// Publishes a formula item built from the stored measurement item, which is null when no
        /// source is loaded.
        /// </summary>
        private void FireSelectedOptionsChanged()
        {
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, Helper.CreateFormulaColorItem(_colorCollectionMeasurementItem));
        }

        /// <summary>
        /// Without measurement data this is always true, which lets the wizard advance before
        /// anything is measured.
        /// </summary>
        private bool HasNextOption()
        {
            return ! HasMeasurementData() || Helper .HasNextCategory(CurrentCategoryIndex);
        }

        private void SetFormulaSelected()
        {
            CurrentCategoryIndex = Helper.GetCategorySelections().Count;  // this effectively stops here because we don't want to go the next category
        }

        /// <summary>
        /// Uses illuminant D65 with the 2° observer, the same setting LoadRematch uses.
        /// </summary>
        private LCh CalculateLCh(XYZ xyz)
        {
            return _colorLib.XYZtoCIELCh(xyz, EIllumObs.D65_2);
        }

        /// <summary>
        /// An empty color falls back to the HTML text of white, so the item never gets an empty hex
        /// value.
        /// </summary>
        private static string GetHexCode(Color color)
        {
            if (color != Color.Empty)
            {
                return ColorTranslator.ToHtml(color);
            }
            return ColorTranslator.ToHtml(Color.White);
        }

        /// <summary>
        /// With measurement data in the file, the stored target reflectances and color item are
        /// restored and the wizard jumps to index 2. Otherwise it jumps to index 1. The customer
        /// file is stored after ResetModel, which would otherwise clear it. Only RefreshView fires
        /// here.
        /// </summary>
        public void LoadCustomerFile(IFormulaColorItem customerFileFormulaColorItem)
        {
            ResetModel();

            _customerFileColorItem = customerFileFormulaColorItem;

            if (CustomerFilesHelper.HasMeasurementData(customerFileFormulaColorItem))
            {
                _measuredReflectanceSet = customerFileFormulaColorItem.FormulaFormulationInfo.TargetReflectances;
                _colorCollectionMeasurementItem = customerFileFormulaColorItem.ColorCollectionItem;
                Helper.SetCustomMatchMeasurementTaken(true, null, _measuredReflectanceSet.GetSupportedGeometries());
                Helper.ReloadAvailableOptionList();
                CurrentCategoryIndex = 2;
            }
            else
            {
                CurrentCategoryIndex = 1;
            }
            GenericEventHandlerHelper.FireEvent(RefreshView);
        }

        /// <summary>
        /// After the reset, the customer file link stays null, so the first category is titled
        /// Measure. The item is named Rematch and takes the given swatch color. Gloss is passed as
        /// null because no live measurement exists.
        /// </summary>
        public void LoadRematch(ReflectanceSet reflsToRematch, Color colorSwatch, IFormulaColorItem selectedFormulaColorItem)    // SelectedFormulaColorItem not used here currently
        {
            ResetModel();

            _measuredReflectanceSet = reflsToRematch;
            var nativeReflectances = reflsToRematch.GetNativeReflectances();
            // A 16-point reflectance array is interpolated to 31 points first; both go through
            // ColorLib under D65/2° so the LCh matches what a live measurement would show.
            var tempColorXYZ = _colorLib.ReflToXYZ(nativeReflectances.Length == 16 ? ReflectanceConversion.Interpolate16To32(nativeReflectances) : nativeReflectances, EIllumObs.D65_2);
            LCh rematchLCh = _colorLib.XYZtoCIELCh(tempColorXYZ, EIllumObs.D65_2);
            CreateColorCollectionMeasurementItem(colorSwatch, Strings.Rematch, rematchLCh);
            Helper.SetCustomMatchMeasurementTaken(true, null, _measuredReflectanceSet.GetSupportedGeometries());
            Helper.ReloadAvailableOptionList();
            // Starts at the second category, with options already reloaded for the rematch
            // reflectances.
            CurrentCategoryIndex = 1;
            GenericEventHandlerHelper.FireEvent(RefreshView);
            FireSelectedOptionsChanged();
        }
    }
}
