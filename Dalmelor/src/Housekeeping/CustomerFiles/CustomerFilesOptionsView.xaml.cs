/*
 * Code-behind for the customer-file options screen; when a combo box's keyboard focus changes, it
 * shows the server connection button only if the view model's server locations list has entries.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    /// <summary>
    /// Interaction logic for CustomerFilesOptionsView.xaml
    /// </summary>
    public partial class CustomerFilesOptionsView : UserControl
    {
        public CustomerFilesOptionsView()
        {
            InitializeComponent();
        }

        private void ComboBoxIsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = DataContext as CustomerFilesOptionsViewModel;
            if (viewModel == null) return;
            viewModel.ServerConnectionBtnVisible = viewModel.ServerLocationsList.Count > 0;
        }
    }
}
