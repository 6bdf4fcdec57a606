/*
 * Runs a color correction workflow in two measurement steps: step 0 takes a mistint measurement
 * and step 1 a target measurement. Later steps are option categories that the helper supplies.
 * CurrentCategoryIndex is the shared cursor. Measurement callbacks store into whichever slot it
 * points at, and the increment and advance methods move it forward, sometimes skipping an
 * illuminant step. When it reaches the helper's selection count, a formula counts as chosen.
 * GenerateFormulas passes both measurements and the stored color item to the helper, and
 * UpdatedGeneratedFormulaItemDisplay sends the helper's results to the formula results model.
 * ResetModel clears all state; loading a customer file resets and jumps to the target step.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using Dalmelor.CustomerFiles;
using Dalmelor.Formula;
using Dalmelor.FormulaResults;
using Dalmelor.LookupColor;
using Dalmelor.Measurement;
using Dalmelor.Navigation;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.Correction
{
    public class CorrectionModel : INavigationModeInitializer, ICorrectionModel, IMeasurementModeDeterminer, ICustomerFileConsumer
    {
        private ILookupColorModelHelper Helper { get; set; }

        private readonly ColorLib _colorLib;
        private readonly IFormulaResultsModel _formulaResultsModel;
        private readonly ISettingsWrapper _settingsWrapper;

        /// <summary>
        /// Non-null means a customer file formula is loaded. A new completed measurement or an
        /// option choice clears it.
        /// </summary>
        private IFormulaColorItem _customerFileColorItem;

        /// <summary>
        /// Indices 0 and 1 are the measurement steps; higher indices belong to the helper's option
        /// categories.
        /// </summary>
        private const int MeasureMistintStep = 0;
        private const int MeasureTargetStep = 1;

        private readonly string _correctionString;

        public event GenericEventHandler Reload;
        public event GenericEventHandler RefreshView;
        public event GenericEventHandler MeasurementCompleted;
        public event UpdateSelectedFormulaDelegate SelectedFormulaChanged;

        /// <summary>
        /// Stored according to CurrentCategoryIndex when a measurement is taken or completed;
        /// cleared only by ResetModel.
        /// </summary>
        private IMeasurement _mistintMeasurement, _targetMeasurement;
        /// <summary>
        /// Set only in OnMeasurementCompleted; it is the third requirement of HasAllMeasurementData
        /// and the item passed to formula generation.
        /// </summary>
        private IColorCollectionItem _colorCollectionMeasurementItem;
        /// <summary>
        /// Index from before the last advance, restored by ResetToLastValidCategoryIndex.
        /// </summary>
        private int _lastValidCategoryIndex;

        public CorrectionModel(ILookupColorModelHelper helper, ColorLib colorLib, ISettingsWrapper settingsWrapper,
            IFormulaResultsModel formulaResultsModel)
        {
            Helper = helper;
            _colorLib = colorLib;
            _settingsWrapper = settingsWrapper;
            _formulaResultsModel = formulaResultsModel;
            _correctionString = Strings.Correction;
            // ResetModel uses Helper and _formulaResultsModel, so it must run after both are
            // assigned.
            ResetModel();
        }

        public void InitializeNavigationMode()
        {
            ResetModel();
            // Publishes an empty formula item so listeners drop the previous selection before the
            // reload.
            FireNoSelectionSelectedColorItemChanged();
            GenericEventHandlerHelper.FireEvent(Reload);
        }

        public void OnMeasurementCompleted(IMeasurement measurement)
        {
            // A fresh measurement replaces any loaded customer file formula.
            ClearCustomerFileFormula();
            // Index 0 stores the mistint; any other index, including later option categories,
            // stores the target.
            if (CurrentCategoryIndex == MeasureMistintStep)
            {
                _mistintMeasurement = measurement;
                Helper.SetMistintMeasurementTaken(true, measurement.Gloss);
            }
            else
            {
                _targetMeasurement = measurement;
                Helper.SetTargetMeasurementTaken(true, measurement.Gloss, InstrumentDriverManager.GetSupportedGeometriesForDevice(measurement.InstrumentType));
            }

            var color = measurement.Color;
            var lch = CalculateLCh(measurement.Xyz);
            // Unlike the preview in OnMeasurementTaken, this item is kept in the field and uses
            // EDatabaseType.None.
            _colorCollectionMeasurementItem = new ColorCollectionItem
            {
                Name = _correctionString,
                Number = string.Empty,
                Color = color,
                LCh = lch,
                ColorCollection = string.Empty,
                Product = string.Empty,
                HexColor = GetHexCode(color),
                PaintDatabase = string.Empty,
                ColorCollectionDatabaseType = EDatabaseType.None,
                Base = string.Empty,
                CanSize = string.Empty,
                CanVolume = 0.0,
                ColorSwatchVisible = Visibility.Visible
            };
            // Builds and publishes the formula item from the item just stored.
            FireSelectedOptionsChanged();
            if (MeasurementCompleted != null)
                MeasurementCompleted();
        }

        public void OnCanSizeChanged(string cansize)
        {
            // A null or empty size is ignored, so the helper keeps its current can size.
            if (!String.IsNullOrEmpty(cansize))
            {
                Helper.SetCanSize(cansize);
            }
        }

        /// <summary>
        /// Preview path: it stores the measurement but does not set helper flags, clear the
        /// customer file or replace _colorCollectionMeasurementItem.
        /// </summary>
        public void OnMeasurementTaken(IMeasurement measurement)
        {
            if (CurrentCategoryIndex == MeasureMistintStep)
                _mistintMeasurement = measurement;
            else
                _targetMeasurement = measurement;
            var color = measurement.Color;
            var lch = CalculateLCh(measurement.Xyz);
            var colorCollectionMeasurementItem = new ColorCollectionItem
            {
                Name = _correctionString,
                Number = string.Empty,
                Color = color,
                LCh = lch,
                ColorCollection = string.Empty,
                Product = string.Empty,
                HexColor = GetHexCode(color),
                PaintDatabase = string.Empty,
                ColorCollectionDatabaseType = EDatabaseType.Generic,
                Base = string.Empty,
                CanSize = string.Empty,
                CanVolume = 0.0,
                ColorSwatchVisible = Visibility.Visible
            };

            // The preview item is only published through SelectedFormulaChanged, never stored.
            var measurementItem = Helper.CreateFormulaColorItem(colorCollectionMeasurementItem);
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, measurementItem);
        }

        public int CurrentCategoryIndex { get; set; }

        public bool FormulaResultsVisible
        {
            set
            {
                _formulaResultsModel.IsVisible = value;
            }
        }

        /// <summary>
        /// Example: with all data present at index 1, the index becomes 2. If auto illuminant
        /// selection is on and step 2 is the illuminant step, the choice is filled in, the index
        /// becomes 3, and the helper reloads its options. With no next option, the index jumps past
        /// the last category.
        /// </summary>
        public void IncrementCurrentCategoryIndex()
        {
            if (HasNextOption())
            {
                // Saved before any increment, so a reset undoes both the normal step and an
                // automatic skip.
                _lastValidCategoryIndex = CurrentCategoryIndex;
                CurrentCategoryIndex++;

                // Until every measurement exists, the index only moves between measurement steps
                // and options are not reloaded.
                if (HasAllMeasurementData())
                {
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

        public bool AdvanceToFinalCategoryIfPossible()
        {
            // The loop stops at the first step that lacks measurement data, at the end of the
            // helper's selections, or where the helper reports no next category. Each iteration
            // may move one or two steps.
            while (Helper.GetCategorySelections().Count > CurrentCategoryIndex && HasMeasurementDataForCurrentStep() && Helper.HasNextCategory(CurrentCategoryIndex))
            {
                IncrementCurrentCategoryIndex();
            }

            // Even if the loop stopped early, enough selections mark the formula as selected and
            // return true.
            if (Helper.HasEnoughForFormula())
            {
                SetFormulaSelected();
                return true;
            }

            // Otherwise it republishes the current selection and returns false.
            FireSelectedOptionsChanged();
            return false;
        }

        public void ResetToLastValidCategoryIndex()
        {
            CurrentCategoryIndex = _lastValidCategoryIndex;
        }

        public void ClearSelections()
        {
            ResetModel();
            FireNoSelectionSelectedColorItemChanged();
        }

        public List<string> GetChoicesForCategory(int categoryIndex)
        {
            // Returns a new list, so callers can change it without touching the helper's data.
            var retval = new List<string>();
            retval.AddRange(Helper.GetChoicesForCategory(categoryIndex));
            return retval;
        }

        public string GetSelectedChoiceForCategory(int categoryIndex)
        {
            return Helper.GetSelectedChoiceForOption(categoryIndex);
        }

        public void SetSelectedChoiceForCategory(int categoryIndex, string selectedOption)
        {
            // Picking an option drops the customer file formula and any previously generated
            // results.
            ClearCustomerFileFormula();
            Helper.SetSelectedChoiceForOption(categoryIndex, selectedOption);
            _formulaResultsModel.Reset();
            FireSelectedOptionsChanged();
        }

        public void GenerateFormulas()
        {
            // Uses whatever measurements and item are stored; HasAllMeasurementData reports
            // whether all three are set.
            Helper.GenerateCorrectionFormulas(_mistintMeasurement, _targetMeasurement, _colorCollectionMeasurementItem);
        }

        public IList<string> GetAvailableCategories()
        {
            List<string> retval;

            // Example: nothing measured gives [Mistint]. A mistint alone, or both measurements
            // without a completed item, gives [Mistint, Target]. A target without a mistint still
            // gives [Mistint].
            if (!HasAllMeasurementData())
            {
                retval = _mistintMeasurement != null ? 
                    new List<string>{ Strings.Mistint, Strings.Target } :
                    new List<string>{ Strings.Mistint };
            }
            else
            {
                retval = new List<string> { Strings.Mistint, Strings.Target };
                retval.AddRange(Helper.GetAvailableCategories());
            }

            // With a customer file loaded, the first label shows the correction string instead of
            // the mistint label.
            if (CustomerFileFormulaSelected)
                retval[MeasureMistintStep] = _correctionString;

            return retval;
        }

        public string GetTitleForCategory(int categoryIndex)
        {
            // An invalid index yields an empty string without asking the helper for a title.
            return Helper.IsInvalidCategoryIndex(categoryIndex) ?
                string.Empty :
                Helper.GetTitleForSelectedCategory(categoryIndex);
        }

        public string GetInstructionsForCategory(int categoryIndex)
        {
            return Helper.IsInvalidCategoryIndex(categoryIndex) ?
                string.Empty :
                Helper.GetInstructionsForCategory(categoryIndex);
        }

        public bool IsLastCategory()
        {
            return Helper.IsLastCategory(CurrentCategoryIndex);
        }

        public void ResetGeneratedFormulaInformation()
        {
            _formulaResultsModel.Reset();
        }

        public bool HasAllMeasurementData()
        {
            return _mistintMeasurement != null && _targetMeasurement != null && _colorCollectionMeasurementItem != null;
        }

        public bool FormulaSelected
        {
            get
            {
                // A loaded customer file counts as a selected formula regardless of the results
                // model.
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

        public void UpdatedGeneratedFormulaItemDisplay()
        {
            var generatedFormulas = Helper.GetGeneratedFormulas(_colorCollectionMeasurementItem);
            _formulaResultsModel.OnFormulaResultsUpdated(generatedFormulas);
        }

        private void ResetModel()
        {
            Helper.ResetAvailableOptionList();
            Helper.ResetModel();
            _formulaResultsModel.Reset();
            // Back to the mistint step.
            CurrentCategoryIndex = 0;
            _mistintMeasurement = null;
            _targetMeasurement = null;
            _colorCollectionMeasurementItem = null;
            _customerFileColorItem = null;
        }

        private void FireSelectedOptionsChanged()
        {
            var measurementItem = Helper.CreateFormulaColorItem(_colorCollectionMeasurementItem);
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, measurementItem);
        }

        private void FireNoSelectionSelectedColorItemChanged()
        {
            // A blank item with a new ColorCollectionItem and a null pigment list tells listeners
            // nothing is selected.
            var emptyColorItem = new FormulaColorItem
            {
                CanSize = string.Empty,
                ColorCollectionItem = new ColorCollectionItem(),
                BaseDisplayName = string.Empty,
                BaseIdentifierName = string.Empty,
                PigmentQuantityList = null
            };
            UpdateSelectedFormulaDelegateHelper.FireEvent(SelectedFormulaChanged, emptyColorItem);
        }

        private bool HasNextOption()
        {
            // Before all data exists, another measurement step always remains; after that the
            // helper decides.
            return !HasAllMeasurementData() || Helper.HasNextCategory(CurrentCategoryIndex);
        }

        private bool AutoIncrementForAutoIlluminantSelection()
        {
            if (_settingsWrapper.UseAutoIlluminantSelection && Helper.IsIlluminantSelectionStep(CurrentCategoryIndex))
            {
                // Stores the auto-select choice so the skipped illuminant step still has an
                // answer.
                Helper.SetSelectedChoiceForOption(CurrentCategoryIndex, Strings.AutoIlluminantSelect);
                return true;
            }
            return false;
        }

        private void SetFormulaSelected()
        {
            // An index equal to the selection count lies past the last category, which this model
            // treats as the formula-selected state.
            CurrentCategoryIndex = Helper.GetCategorySelections().Count;
        }

        private LCh CalculateLCh(XYZ xyz)
        {
            // LCh is computed for the D65 illuminant with the 10 degree observer.
            return _colorLib.XYZtoCIELCh(xyz, EIllumObs.D65_10);
        }

        private static string GetHexCode(Color color)
        {
            // Color.Empty is replaced by white before the HTML conversion.
            return ColorTranslator.ToHtml(color != Color.Empty ? color : Color.White);
        }

        public EMeasurementMode CurrentMeasurementMode
        {
            get
            {
                // Only indices 0 and 1 expect a measurement; every later index gives None.
                switch (CurrentCategoryIndex)
                {
                    case 0:
                        return EMeasurementMode.Mistint;
                    case 1:
                        return EMeasurementMode.Target;
                    default:
                        return EMeasurementMode.None;
                }
            }
        }

        private bool HasMeasurementDataForCurrentStep()
        {
            switch (CurrentCategoryIndex)
            {
                case 0:
                    return _mistintMeasurement != null;
                case 1:
                    return _targetMeasurement != null;
            }

            // Option steps never block AdvanceToFinalCategoryIfPossible.
            return true;
        }

        private void ClearCustomerFileFormula()
        {
            _customerFileColorItem = null;
        }

        public void LoadCustomerFile(IFormulaColorItem customerFileFormulaColorItem)
        {
            // Resets first, so earlier measurements are gone. The index then moves to the target
            // step, so the next measurement is stored as the target.
            ResetModel();
            _customerFileColorItem = customerFileFormulaColorItem;
            CurrentCategoryIndex = MeasureTargetStep;
            GenericEventHandlerHelper.FireEvent(RefreshView);
        }
    }
}
