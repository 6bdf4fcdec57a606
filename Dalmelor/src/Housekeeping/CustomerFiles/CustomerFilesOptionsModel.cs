/*
 * Wraps ManageDatabases for choosing a server. It lists the available SQL Servers as an observable
 * collection, and records a chosen server in the database manager, in a local field and in the
 * customer files data access object. GetSelectedServer returns the remembered choice, or the
 * local-host constant when none has been set.
 */
using System.Collections.ObjectModel;
using CustomerFiles;
using SoldaTix;
using GalsaRio.CustomerFiles;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    internal class CustomerFilesOptionsModel : ICustomerFilesOptionsModel
    {
        private readonly ManageDatabases _manageDatabases;
        private string _selectedServer;
        private readonly ICustomerFilesDao _customerFilesDao;

        public CustomerFilesOptionsModel(ManageDatabases manageDatabases, ICustomerFilesDao customerFilesDao)
        {
            _manageDatabases = manageDatabases;
            _customerFilesDao = customerFilesDao;
        }

        public virtual ObservableCollection<string> GetAvailableSQLServers()
        {
            return new ObservableCollection<string>(_manageDatabases.ListAvailableSQLServers());
        }

        public void SetServerSelected(string input)
        {
            _manageDatabases.ServerName = input;
            _selectedServer = input;
            _customerFilesDao.UpdateConnectedServer(input);
        }

        public string GetSelectedServer()
        {
            // Only choices made through this instance count; before any choice, the local-host
            // constant is returned.
            return !string.IsNullOrEmpty(_selectedServer) ? _selectedServer : WombatConstants.LocalHostString;
        }
    }
}
