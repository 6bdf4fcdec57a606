/*
 * Offers fluid ounce choices for import and stores the chosen index.
 */
using System.Collections.ObjectModel;

namespace Dalmelor.Housekeeping
{
    internal interface IImportMessageBoxModel
    {
        ObservableCollection<string> GetFluidOzList();

        void SetFluidOzSelection(int i);

        int GetFluidOzSelection();
    }
}
