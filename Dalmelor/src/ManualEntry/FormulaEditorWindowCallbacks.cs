/*
 * Builds an IFormulaEditorWindow from its window view model and control view model.
 */
namespace Dalmelor.ManualEntry
{
	public delegate IFormulaEditorWindow CreateFormulaEditorWindowDelegate(IFormulaEditorWindowViewModel windowViewModel, FormulaEditorControlViewModel formulaEditorControlViewModel);
}
