/*
 * Closes the formula editor. If the model reports edits, the close command first asks whether to
 * save, and on Yes applies the changes through the editor control view model. It then raises
 * CloseWindow for the view to close itself.
 */
using System.Windows.Input;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Dalmelor.Properties;

namespace Dalmelor.ManualEntry
{
    class FormulaEditorWindowViewModel : ViewModelBase, IFormulaEditorWindowViewModel
    {
        private ICommand _closeCommand;
        private readonly IMessageShower _messageBoxShower;
        private readonly FormulaEditorControlViewModel _formulaEditorControlViewModel;
        private readonly IFormulaEditorModel _formulaEditorModel;

        public FormulaEditorWindowViewModel(IFormulaEditorModel formulaEditorModel, IMessageShower mbs, FormulaEditorControlViewModel formulaEditorControlViewModel)
        {
            _messageBoxShower = mbs;
            _formulaEditorControlViewModel = formulaEditorControlViewModel;
            _formulaEditorModel = formulaEditorModel;
        }

        public event GenericEventHandler CloseWindow;

        public ICommand CloseCommand
        {
            get
            {
                // The command is created on first access and reused afterwards.
                return _closeCommand ?? (_closeCommand = new RelayCommand(p => OnClose()));
            }
        }

        private void OnClose()
        {
            // On No, or when nothing was edited, the window closes without applying changes. The
            // prompt offers no way to cancel the close.
            if(_formulaEditorModel.IsEdited)
            {
                if (_messageBoxShower.ShowYesNoMessage(Strings.SaveFormulaChanges) ==
                    SoldaTix.MessageBox.MessageBoxResult.Yes)
                    _formulaEditorControlViewModel.OnApplyChanges();
            }

            if (CloseWindow != null)
                CloseWindow();
        }
    }
}
