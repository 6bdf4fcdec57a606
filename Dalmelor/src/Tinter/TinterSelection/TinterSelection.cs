using System.Windows;

namespace Dalmelor.Tinter.TinterSelection
{
    /// <summary>
    /// Tinter selecton window
    /// </summary>
    public class TinterSelection : ITinterSelection
    {
        /// <summary>
        /// Creates a new instance of <see cref="TinterSelection"/>
        /// </summary>
        /// <param name="parentWindow">parent window of this control</param>
        /// <param name="viewModel">data context for the tinter selection view</param>
        public TinterSelection(Window parentWindow, ITinterSelectionViewModel viewModel)
        {
            _parentWindow = parentWindow;
            _viewModel = viewModel;
        }

        /// <summary>
        /// delegate to create tint select view
        /// need to be exposed to facilitate unit testing 
        /// </summary>
        public CreateViewDelegate CreateView = () => new TinterSelectionView();
        /// <summary>
        /// Shows the selection dialog modally and returns the chosen 1-based tinter number, or -1
        /// when the user cancels or closes the dialog without choosing.
        /// </summary>
        public int SelectTinter()
        {
            ITinterSelectionView dialog = CreateView();
            // Reset before each showing because the view model is shared across calls and a
            // previous cancel would otherwise stick.
            _viewModel.SelectionCancelled = false;
            dialog.DataContext = _viewModel;

            // Hookup up the close event
            NoArgs closeHandler = () =>
                                      {
                                          // A cancel leaves SelectedTinter at -1, giving
                                          // DialogResult false; note that the selection from a
                                          // previous call is never reset.
                                          dialog.DialogResult = _viewModel.SelectedTinter > 0;
                                          dialog.Close();
                                      };
            _viewModel.ViewClose += closeHandler;
            dialog.Owner = _parentWindow;

            bool? result = dialog.ShowDialog();
            
            // unregister the close event handler
            _viewModel.ViewClose -= closeHandler;
            
            // Clearing the owner and data context releases references to the parent window and
            // view model once the dialog is done.
            dialog.Owner = null;
            dialog.DataContext = null;

            if (result.HasValue && result.Value && !_viewModel.SelectionCancelled)
            {
                return _viewModel.SelectedTinter;
            }
            
            return -1;
        }

        // Parent window
        private readonly Window _parentWindow;

        // Tinter selection view model
        private readonly ITinterSelectionViewModel _viewModel;

    }
}
