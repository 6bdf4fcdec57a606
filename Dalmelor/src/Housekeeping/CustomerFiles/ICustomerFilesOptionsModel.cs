/*
 * Lists server names as an observable string collection and stores and returns one selected server
 * string.
 */
using System.Collections.ObjectModel;

namespace Dalmelor.Housekeeping.CustomerFiles
{
	public interface ICustomerFilesOptionsModel
	{
		ObservableCollection<string> GetAvailableSQLServers();

		void SetServerSelected(string input);

		string GetSelectedServer();
	}
}
