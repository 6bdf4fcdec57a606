/*
 * Holds the formulas generated for a color and the selection among them, including an optional set
 * and the original formula behind the selection. OnFormulaResultsUpdated and
 * OnMixedFormulaResultsUpdated feed new results in, while FormulaResultsUpdated and
 * FormulaResultsVisibilityChanged notify the view. Flags say whether editing, correcting or
 * harmonizing the selection is allowed, and CorrectSelectedFormula takes a mistint measurement.
 */
using System.Collections.Generic;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;
using Dalmelor.Capsure;
using Dalmelor.Formula;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Measurement;
using Dalmelor.Tinter;
using SoldaTix;
using SoldaTix.Paint;
using SoldaTix.Utility;
using GalsaRio;

namespace Dalmelor.FormulaResults
{
    public interface IFormulaResultsModel : IFormulaResultsUpdated
    {
        event GenericEventHandler FormulaResultsUpdated;
        event GenericEventWithBoolHandler FormulaResultsVisibilityChanged;

        void Reset();
        /// <summary>
        /// The mixed variant also receives the formula-book formula alongside the alternatives.
        /// </summary>
        void OnMixedFormulaResultsUpdated(
            IFormulaColorItem formulaBookFormula, 
            List<IFormulaColorItem> availableFormulas);
        IList<IGeneratedFormulaItem> GetGeneratedFormulas(
            bool moreItems);

        int GetNumberGeneratedFormulas();

        string GetFormulaResultsTitle();
        string GetFormulaResultsInstructions();

        void SelectGeneratedFormulaItem(IGeneratedFormulaItem selectedFormulaItem);

        IFormulaColorItem SelectedFormulaColorItem { get; }
        IGeneratedFormulaItem SelectedGeneratedFormulaItem { get; }

        IFormulaColorItem SelectedFormulaColorItemOriginalFormula { get; }

        IFormulaColorItem OptionalSelectedFormulaColorItemOriginalFormula { get; }

        bool IsEditFormulaAllowed { get; }
        bool IsCorrectFormulaAllowed { get; }
        bool IsCorrectFormulaVisible { get; }
        /// <summary>
        /// A write-only visibility input; the model exposes no getter for it.
        /// </summary>
        bool IsVisible { set; }
        bool IsHarmonizeFormulaAllowed { get; }

	    bool IsFormulaSelected();

	    void UpdateSelectedFormulaColorItem(IFormulaColorItem modifiedColorItem);

        void CorrectSelectedFormula(IMeasurement mistintMeasurement);
        void VerifyConnectionCreated();

        bool IsCalibrationRequired();

        bool IsOptionalFormulaAvailable();

        IList<IGeneratedFormulaItem> GetOptionalFormulas();

        void SelectOptionalFormulaItem(IGeneratedFormulaItem selectedFormulaItem);

        bool IsHarmonyColorAvailable { get; }
    }

    /// <summary>
    /// A narrow contract for delivering new results, which the full model extends.
    /// </summary>
    public interface IFormulaResultsUpdated
    {
        void OnFormulaResultsUpdated(List<IFormulaColorItem> availableFormulas);
    }
}
