/*
 * Code-behind for the backup and restore page: it filters typing in the backup interval box and
 * runs the browse dialogs. The restore-file and manual-backup-folder dialogs write the chosen path
 * into a text box. UpdateSelectedPath then copies that text into the BackupRestoreViewModel found
 * in DataContext, whose setters check the path and save it to settings. The auto-backup folder
 * dialog writes both the text box and the view model itself, and returns early when no view model
 * is bound.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    /// <summary>
    /// Interaction logic for BackupRestoreView.xaml.
    /// </summary>
    public partial class BackupRestoreView : UserControl
    {
        public BackupRestoreView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marking the input Handled stops it from reaching the text box, so a keystroke is
        /// accepted only when every character is a digit.
        /// </summary>
        void BackupIntervalTextChanged(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsTextAllowed(e.Text);
        }

        private static bool IsTextAllowed(string text)
        {
            // The pattern matches any run of non-digits, so a match means rejection: "12" has no
            // match and is allowed, "1a" matches on "a" and is blocked, and an empty string is
            // allowed.
            var regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        private void FindRestorePathBtnClick(object sender, System.EventArgs e)
        {
            var viewModel = DataContext as BackupRestoreViewModel;

            using (var dlg = new OpenFileDialog())
            {
                // Only .cdb files are offered, matching the extension that IsValidFilePath checks
                // for later.
                dlg.DefaultExt = "cdb";
                dlg.Filter = "cdb files (*.cdb)|*.cdb";
                // The dialog opens at the stored restore path, or at the default backup folder
                // when no restore path is stored.
                dlg.InitialDirectory = viewModel.SelectedRestorePath;
                // RestoreDirectory puts the process's current directory back once the dialog
                // closes.
                dlg.RestoreDirectory = true;

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    RestoreCFLocationEdit.Text = dlg.FileName;
                    // Passing RestoreCFBtn rather than the sender picks the restore branch in
                    // UpdateSelectedPath.
                    UpdateSelectedPath(RestoreCFBtn,viewModel);
                }
            }
        }

        private void FindManualBackupPathBtnClick(object sender, RoutedEventArgs e)
        {
            using (var folderBrowserDialog = new FolderBrowserDialog())
            {
                var viewModel = DataContext as BackupRestoreViewModel;
                folderBrowserDialog.Description = Properties.Strings.CustomerDBBackupDescription;
                // The dialog starts at the current backup folder, which falls back to the default
                // folder when the setting is empty.
                folderBrowserDialog.SelectedPath = viewModel.SelectedBackupPath;
                folderBrowserDialog.ShowNewFolderButton = true;

                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    BackupCFLocationEdit.Text = folderBrowserDialog.SelectedPath;
                    UpdateSelectedPath(BackupCFBtn,viewModel);
                }
            }
        }

        private void FindAutoBackupPathBtnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as BackupRestoreViewModel;
            // If there is no path selected, then we land on the desktop directory to start with
            if (viewModel == null) return;
            // An empty string goes through the setter, which accepts empty values and stores them,
            // so later reads fall back to the default folder.
            if (viewModel.SelectedAutoBackupPath == null) viewModel.SelectedAutoBackupPath = "";
            using (var folderBrowserDialog = new FolderBrowserDialog
            {
                Description = Properties.Strings.CustomerDBBackupDescription,
                ShowNewFolderButton = true,
                SelectedPath = viewModel.SelectedAutoBackupPath
            })
            {
                if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
                {
                    SelectedAutoBackupPath.Text = folderBrowserDialog.SelectedPath;

                    // The setter checks that the folder exists; if it doesn't, an error is shown
                    // and the setting stays as it was, while the text box keeps the chosen path.
                    viewModel.SelectedAutoBackupPath = SelectedAutoBackupPath.Text;
                }
            }
        }

        /// <summary>
        /// Picks which view model property to update by comparing button names, and uses the
        /// matching text box as the value. Nothing happens when the view model is null or the
        /// button is neither of the two.
        /// </summary>
        private void UpdateSelectedPath(Button buttonClicked, BackupRestoreViewModel viewModel)
        {
            if (viewModel != null)
            {
                if (buttonClicked.Name.Equals(RestoreCFBtn.Name))
                {
                    viewModel.SelectedRestorePath = RestoreCFLocationEdit.Text;
                }
                else if (buttonClicked.Name.Equals(BackupCFBtn.Name))
                {
                    viewModel.SelectedBackupPath = BackupCFLocationEdit.Text;
                }
            }
        }

        private void RestoreCFLocationEdit_TextChanged(object sender, TextChangedEventArgs e)
        {

        }
    }
}
