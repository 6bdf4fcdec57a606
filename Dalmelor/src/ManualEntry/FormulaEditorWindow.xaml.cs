/*
 * Code-behind for the editor window. It sizes the window to its owner, the main window, minus 4 on
 * each side. It can bind the editor control to a view model and lets a left-button press drag the
 * window.
 */
using System.Windows.Input;
using SoldaTix.MVVM;

namespace Dalmelor.ManualEntry
{
    public partial class FormulaEditorWindow : IFormulaEditorWindow
    {
        private void CommonInit()
        {
            InitializeComponent();
            // Owner has to be set first because the size is read from it.
            Owner = MainWindow.Instance;

            Width = Owner.ActualWidth - 4;
            Height = Owner.ActualHeight - 4;
        }

        public FormulaEditorWindow()
        {
            CommonInit();
        }

        public FormulaEditorWindow(FormulaEditorControlViewModel formulaEditorControlViewModel)
        {
            CommonInit();

            FormulaEditorControl.DataContext = formulaEditorControlViewModel;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
