/*
 * View model for picking one of four tinters. Each of the four slots has its own visibility flag,
 * dispenser name and command, and a separate cancel command covers all of them. The outcome is
 * read from SelectedTinter or from SelectionCancelled, which can also be set. ViewClose is an
 * event of the parameterless NoArgs type.
 */
using System.Windows.Input;

namespace Dalmelor.Tinter.TinterSelection
{
    public interface ITinterSelectionViewModel
    {
        bool Tinter1Visible { get; }

        bool Tinter2Visible { get; }

        bool Tinter3Visible { get; }

        bool Tinter4Visible { get; }

        string DispenserName1 { get; }

        string DispenserName2 { get; }

        string DispenserName3 { get; }

        string DispenserName4 { get; }

        ICommand CancelCommand { get; }

        ICommand Tinter1Command { get; }

        ICommand Tinter2Command { get; }

        ICommand Tinter3Command { get; }

        ICommand Tinter4Command { get; }

        int SelectedTinter { get; }

        bool SelectionCancelled { get; set; }
        
        event NoArgs ViewClose;
    }
}
