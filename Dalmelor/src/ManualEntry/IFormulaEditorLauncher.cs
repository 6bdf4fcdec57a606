/*
 * Launches a formula editor for an original and a working IFormulaColorItem, optionally with an
 * IDatabase. It exposes FormulaUpdated carrying FormulaColorItemEditedArgs.
 */
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.ManualEntry
{
	public interface IFormulaEditorLauncher
	{
		event GenericEventWithArgumentHandler<FormulaColorItemEditedArgs> FormulaUpdated;
		void LaunchFormulaEditorDialog(IFormulaColorItem originalFormulaColorItem, IFormulaColorItem formulaColorItem);

		void LaunchFormulaEditorDialog(IFormulaColorItem originalFormulaColorItem, IFormulaColorItem formulaColorItem,
			IDatabase database);
	}
}
