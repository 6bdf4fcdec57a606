/*
 * Extends IFormulaEditorModel with an IFormulaColorItem update method and a parameterless view
 * update.
 */
using SoldaTix;

namespace Dalmelor.ManualEntry
{
    public interface IFormulaEditorModelManualEntry : IFormulaEditorModel
    {
        void UpdateNonPigmentChanges(IFormulaColorItem formulaColorItem);

        void UpdateFormulaViewWithCurrentFormula();

    }
}
