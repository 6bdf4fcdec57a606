/*
 * Lets other screens open customer files for a saved formula, toggle visibility, and observe
 * closing and formula changes.
 */
using Dalmelor.Navigation;
using SoldaTix.Utility;

namespace Dalmelor.CustomerFiles
{
    public interface IInternalView
    {
        void LaunchCustomerFilesForSavedFormula(EViewModelHelperSource source);
        event GenericEventHandler Closed;
        bool CustomerFilesVisible { get; set; }
        event GenericEventHandler CustomerFilesSelectedFormulaChanged;
    }
}
