/*
 * Holds whether formula results are visible, with a setter and a change event.
 */
using SoldaTix.Utility;

namespace Dalmelor.FormulaResults
{
    public interface IFormulaResultsVisiblityHolder
    {
        bool AreFormulaResultsVisible();
        void SetFormulaResultsVisible(bool isVisible);

        event GenericEventHandler VisibilityChanged;
    }
}
