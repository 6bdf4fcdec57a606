/*
 * Declares folder, open-file and save-file dialog calls that each return a string. Open and save
 * take a title, default extension and filter, with overloads adding a default directory; the
 * folder call's directory defaults to empty.
 */
namespace SoldaTix
{
	public interface IFileBrowserShower
	{
		string PopupFolderDialog(string defaultDirectory = "");

		string PopupOpenFileDialog(string title, string defaultExtension, string filter, string defaultDirectory);

		string PopupOpenFileDialog(string title, string defaultExtension, string filter);

		string PopupSaveFileDialog(string title, string defaultExtension, string filter);

		string PopupSaveFileDialog(string title, string defaultExtension, string filter, string defaultDirectory);
	}
}
