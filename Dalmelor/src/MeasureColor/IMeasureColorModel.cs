/*
 * Follows the measured color steps: int-indexed categories each have a title, instructions, string
 * choices and a selected choice. CurrentCategoryIndex is moved by the increment, advance and reset
 * methods, and further members generate formulas and update their display. The Reload, RefreshView
 * and MeasurementCompleted events carry no arguments, and FormulaResultsVisible is write-only.
 */
using System.Collections.Generic;
using Activation;
using SoldaTix.Utility;

namespace Dalmelor.MeasureColor
{
	public interface IMeasureColorModel
	{
		event GenericEventHandler Reload;

		event GenericEventHandler RefreshView;

		event GenericEventHandler MeasurementCompleted;

		bool HasMeasurementData();

		void ClearSelections();

		int CurrentCategoryIndex { get; set; }

		IList<string> GetAvailableCategories();

		string GetTitleForCategory(int categoryIndex);

		string GetInstructionsForCategory(int categoryIndex);

		List<string> GetChoicesForCategory(int categoryIndex);

		string GetSelectedChoiceForCategory(int categoryIndex);

		void SetSelectedChoiceForCategory(int categoryIndex, string selectedOption);

		void IncrementCurrentCategoryIndex();

		bool IsLastCategory();

		bool AdvanceToFinalCategoryIfPossible();

		void ResetToLastValidCategoryIndex();

		bool FormulaSelected { get; }

		bool FormulaResultsVisible { set; }

		void GeneratedFormulas();

		bool CustomerFileFormulaSelected { get; }

		void UpdatedGeneratedFormulaItemDisplay();

		void ResetGeneratedFormulaInformation();
	}
}
