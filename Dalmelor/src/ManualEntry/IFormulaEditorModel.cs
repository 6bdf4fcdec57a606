/*
 * Holds an editable formula: an original and an editor IFormulaColorItem, an IsEdited flag, the
 * IDatabase, a selected IColorantSet and a read-only AvailablePigments list. ApplyFormulaChanges
 * takes AllPigmentValuesViewModel rows, alongside RestoreFormulaToOriginal and
 * HasFormulaBeenModified. The SelectedDatabaseChanged and FormulaChanged events carry no
 * arguments.
 */
using System.Collections.Generic;
using Dalmelor.Housekeeping.Dispenser;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.ManualEntry
{
	public interface IFormulaEditorModel
	{
		IDatabase Database { get; set; }

		List<DisplayPigment> AvailablePigments { get; }

		bool IsEdited { get; set; }

		IFormulaColorItem EditorFormulaColorItem { get; set; }

		IFormulaColorItem OriginalFormulaColorItem { get; set; }

		int GetPigmentIndex(string pigmentName);

		void ApplyFormulaChanges(IEnumerable<AllPigmentValuesViewModel> allPigmentValues);

		event GenericEventHandler SelectedDatabaseChanged;

		IDelimiters GetDelimiters();

		void RestoreFormulaToOriginal();

		bool HasFormulaBeenModified();

		event GenericEventHandler FormulaChanged;

		void OnReloadFormula(IFormulaColorItem arg);
		IColorantSet SelectedColorantSet { get; set; }
	}
}
