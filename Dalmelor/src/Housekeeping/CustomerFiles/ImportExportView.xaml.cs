/*
 * Code-behind that opens WinForms folder and file pickers for the import/export screen. Each
 * picker writes its choice into a text box and then copies that text into the bound
 * ImportExportViewModel, so the view model's setters (including export path validation) run. The
 * file picker's filter follows the view model's selected import file type.
 */
using System.Windows.Forms;
using Dalmelor.Properties;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    public partial class ImportExportView
    {
        public ImportExportView()
        {
            InitializeComponent();
        }

        void FindExportButtonClick(object sender, System.EventArgs e)
        {
            // The view model is taken from DataContext; both export path and import file are read
            // from and written back to it.
            var v = DataContext as ImportExportViewModel;

            var folderBrowserDialog1 = new FolderBrowserDialog
            {
                Description = Strings.CustomerDBExportDescription,
                SelectedPath = v.SelectedExportPath
            };

            if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
            {
                // The text box is filled before UpdateSelectedPath because that method reads the
                // path back from the text box, not from the dialog.
                ExportCustomerFilesPath.Text = folderBrowserDialog1.SelectedPath;
                UpdateSelectedPath(ExportBtn, v);
            }
        }

        /// <summary>
        /// Chooses which view model property to update by comparing the clicked button's Name with
        /// the Export and Import buttons. The export path goes through SelectedExportPath, whose
        /// setter rejects folders that do not exist.
        /// </summary>
        private void UpdateSelectedPath(System.Windows.Controls.Button buttonClicked, ImportExportViewModel viewModel)
        {
            if (viewModel != null && buttonClicked.Name.Equals(ExportBtn.Name))
            {
                viewModel.SelectedExportPath = ExportCustomerFilesPath.Text;
            }
            else if(viewModel != null && buttonClicked.Name.Equals(ImportBtn.Name))
            {
                viewModel.SelectedImportFile = ImportFileName.Text;
            }
        }

        void FindImportPathBtnClick(object sender, System.EventArgs e)
        {
            var v = DataContext as ImportExportViewModel;

            var fileFinder = new OpenFileDialog {RestoreDirectory = true};
            // Only PaintMaker and ColoRx set a filter. Any other type, such as ColorDesigner,
            // leaves the dialog unfiltered, so any file can be picked.
            switch ((EDatabaseImportType)v.SelectedImportCustomerFileType)
            {
                case EDatabaseImportType.PaintMaker :
                    fileFinder.DefaultExt = "mdb";
                    fileFinder.Filter = "mdb Files (*.mdb)|*.mdb";
                    break;
                case EDatabaseImportType.ColoRx :
                    fileFinder.DefaultExt = "out";
                    fileFinder.Filter = "out Files (*.out)|*.out";
                    break;
            }
            
            if (fileFinder.ShowDialog() == DialogResult.OK)
            {
                ImportFileName.Text = fileFinder.FileName;
                UpdateSelectedPath(ImportBtn, v);
            }
        }
    }
}
