/*
 * Lets the user pick a folder with the Windows Forms folder browser, shows the chosen path in a
 * text box and copies it into the view model, and also shows or collapses an overlay grid of
 * dispenser choices. The path flows from the dialog to the text box to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Dalmelor.Housekeeping.Dispenser;

using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using UserControl = System.Windows.Controls.UserControl;
using System.Windows.Forms;

namespace Dalmelor.Housekeeping
{
    public partial class DispenserSetupView : UserControl
    {
        public DispenserSetupView()
        {
            InitializeComponent();
        }

        private void FindPathBtnClick(object sender, EventArgs e)
        {
            var folderDialog = new FolderBrowserDialog();
            // The path is only taken when the dialog returns OK; cancelling leaves the text box
            // and view model unchanged.
            if (folderDialog.ShowDialog() == DialogResult.OK) 
            {
                SelectedDispenserFilePath.Text = folderDialog.SelectedPath;
                // UpdateSelectedPath reads the text box, so the text must be set first.
                UpdateSelectedPath();
            }
        }

        private void VerifyValidPath(object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void ShowDispenserChoices(object sender, RoutedEventArgs e)
        {
            DispenserChoicesBackgroundGrid.Visibility = Visibility.Visible;
        }

        private void HideDispenserChoices(object sender, RoutedEventArgs e)
        {
            // Collapsed also removes the grid from layout, unlike Hidden.
            DispenserChoicesBackgroundGrid.Visibility = Visibility.Collapsed;
        }

        private void UpdateSelectedPath()
        {
            // The as-cast yields null instead of throwing when DataContext is unset or another
            // type.
            var viewModel = DataContext as DispenserSetupViewModel;
            if (viewModel != null)
            {
                // Copied into the view model only when DataContext is a DispenserSetupViewModel.
                viewModel.SelectedDispenserPath = SelectedDispenserFilePath.Text;
            }
        }
    }
}
