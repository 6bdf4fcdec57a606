/*
 * Holds three settable path and file name strings, plus a string list whose selection is set and
 * read back as an int index.
 */
using System.Collections.ObjectModel;

namespace Dalmelor.Housekeeping.CustomerFiles
{
	public interface IImportExportModel
	{
		string DefaultPath { get; set; }
		string DefaultExportFileName { get; set; }
		string DefaultImportFileName { get; set; }

		ObservableCollection<string> GetFluidOzList();

		void SetFluidOzSelection(int i);

		int GetFluidOzSelection();
	}
}
