/*
 * Code-behind for the setup-options screen that lets the user browse for an executable for one of
 * the three custom app buttons. The chosen file's full path, and a display name derived from it,
 * are written to the view model, whose setters store and save them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Dalmelor.Properties;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Dalmelor.Housekeeping.SetupOptions
{

    public partial class SetupOptionsView : UserControl
    {
        public SetupOptionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One click handler serves all three browse buttons, and the clicked button's Name picks
        /// the slot. With no SetupOptionsViewModel as DataContext it returns before any dialog is
        /// shown.
        /// </summary>
        private void FindCustomAppButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as SetupOptionsViewModel;
            if(vm == null) return;

            // Windows Forms dialog filtered to executables. It starts in Program Files and
            // restores the process's current directory when it closes.
            var fd = new OpenFileDialog
                                 {
                                     DefaultExt = "exe",
                                     Filter = Strings.ExecutableFilesFilter,
                                     RestoreDirectory = true,
                                     InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles)
                                 };
            if (fd.ShowDialog() == DialogResult.OK)
            {
                // A cancelled dialog, a source that is not a Button, or an unmatched button name
                // leaves the view model untouched.
                var button = e.Source as Button;
                if (button == null) return;
                switch (button.Name)
                {
                    case "FindCustomApp1Button":
                        vm.CustomButton1Path = fd.FileName;
                        // The path is set first, because the name is cut from the stored path. The
                        // name is the text between the last backslash and the first dot after it.
                        // Example: for C:\Apps\tool.exe the last backslash is at index 7 and that
                        // dot at index 12, so Substring(8, 12 - 7 - 1 = 4) gives tool; for a file
                        // named my.app.exe it gives my.
                        vm.CustomButton1Name = vm.CustomButton1Path.Substring(vm.CustomButton1Path.LastIndexOf("\\") + 1, vm.CustomButton1Path.IndexOf(".", vm.CustomButton1Path.LastIndexOf("\\") + 1) - vm.CustomButton1Path.LastIndexOf("\\") - 1);
                        break;
                    case "FindCustomApp2Button":
                        vm.CustomButton2Path = fd.FileName;
                        vm.CustomButton2Name = vm.CustomButton2Path.Substring(vm.CustomButton2Path.LastIndexOf("\\") + 1, vm.CustomButton2Path.IndexOf(".", vm.CustomButton2Path.LastIndexOf("\\") + 1) - vm.CustomButton2Path.LastIndexOf("\\") - 1);
                        break;
                    case "FindCustomApp3Button":
                        vm.CustomButton3Path = fd.FileName;
                        vm.CustomButton3Name = vm.CustomButton3Path.Substring(vm.CustomButton3Path.LastIndexOf("\\") + 1, vm.CustomButton3Path.IndexOf(".", vm.CustomButton3Path.LastIndexOf("\\") + 1) - vm.CustomButton3Path.LastIndexOf("\\") - 1);
                        break;
                }
            }
        }
    }
}
