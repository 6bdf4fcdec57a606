/*
 * Supplies default locations and file names for customer database export and import, plus the
 * fixed list of fluid-ounce unit choices. It also stores the selected unit index, which the view
 * model writes and later passes into the PaintMaker conversion.
 */
using System;
using System.Collections.ObjectModel;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    internal class ImportExportModel : IImportExportModel
    {
        private const string ExportFile = "Export.txt";
        private const string ImportFile = "Import.txt";

        private ObservableCollection<string> _fluidOzList;
        private int _flOzIdx;

        public ImportExportModel()
        {
            InitCollections();
        }

        public string DefaultPath
        {
            // Resolves to the user's Personal folder on every read; the setter discards any value,
            // so the default cannot be overridden here.
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
            set { }
        }

        public string DefaultExportFileName
        {
            get { return ExportFile; }
            set { }
        }

        public string DefaultImportFileName
        {
            get { return ImportFile; }
            set { }
        }

        private void InitCollections()
        {
            // Built once in the constructor, so every caller of GetFluidOzList shares the same
            // collection instance.
            _fluidOzList = new ObservableCollection<string>() {"1/32 US Fluid Ounce.", "1/48 US Fluid Ounce"};
        }

        public ObservableCollection<string> GetFluidOzList()
        {
            return _fluidOzList;
        }

        public void SetFluidOzSelection(int flOzIdx)
        {
            // Stores a plain index with no range check; GetFluidOzSelection returns it unchanged.
            _flOzIdx = flOzIdx;
        }

        public int GetFluidOzSelection()
        {
            return _flOzIdx;
        }
    }
}
