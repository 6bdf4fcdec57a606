/*
 * View model for choosing the SQL Server that holds customer files. A background worker gets the
 * server list from the model and fills ServerLocationsList. Choosing a list index or typing a
 * manual name passes the choice to the model's SetServerSelected. The connect command points the
 * database manager at the model's selected server and tests it. On success it saves the server to
 * settings and shows it in CurrentServer. The busy indicator stays on during a server lookup and
 * during each connection test.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CustomerFiles;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using RelayCommand = SoldaTix.MVVM.RelayCommand;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    internal class CustomerFilesOptionsViewModel : ViewModelBase
    {
        private ObservableCollection<string> _serverLocations;
        private readonly ICustomerFilesOptionsModel _customerFilesOptionsModel;
        private readonly IManageDatabases _manageDatabases;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IMessageShower _msgboxShower;
        private readonly IBusyIndicator _busyIndicator;
        private readonly BackgroundWorker _sqlServerlistBackgroundWorker = new BackgroundWorker();
        private RelayCommand _serverConnectionCommand;
        private RelayCommand _locateServersCommand;
        private int _serverLocationsListIndex;
        private bool _isServerConnectionBtnVisible;
        private string _currentServer;

        private string _manualServerLocation;

        public CustomerFilesOptionsViewModel(ICustomerFilesOptionsModel customerFilesOptionsModel, IManageDatabases manageDatabases,
                                          ISettingsWrapper settingsWrapper, IMessageShower msgboxShower, IBusyIndicator busyIndicator)
        {
            _customerFilesOptionsModel = customerFilesOptionsModel;
            _manageDatabases = manageDatabases;
            _msgboxShower = msgboxShower;
            _settingsWrapper = settingsWrapper;
            _busyIndicator = busyIndicator;
            _serverLocations = new ObservableCollection<string>();
            // If this block throws ArgumentOutOfRangeException, the stored server is cleared, so
            // later reads start from an empty value.
            try
            {
                if (!string.IsNullOrEmpty(_settingsWrapper.ConnectedServer))
                {
                    CurrentServer = _settingsWrapper.ConnectedServer;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                _settingsWrapper.ConnectedServer = "";
            }
            // Runs on the worker thread and hands the model's server collection back as the
            // result.
            _sqlServerlistBackgroundWorker.DoWork += (sender, args) => args.Result = _customerFilesOptionsModel.GetAvailableSQLServers();
            _sqlServerlistBackgroundWorker.RunWorkerCompleted += (sender, args) =>
                                                       { 
                                                            //code here to populate the server list view
                                                            var foundServers = args.Error == null && !args.Cancelled ? args.Result as ObservableCollection<string> : null;
                                                            // The old collection is emptied before it is
                                                            // replaced, so anything still bound to it shows no
                                                            // stale entries.
                                                            ServerLocationsList.Clear();
                                                            ServerLocationsList = foundServers ?? new ObservableCollection<string>();
                                                            // Selecting index 0 also tells the model to select
                                                            // the first server; the setter ignores this when the
                                                            // list is empty.
                                                            ServerLocationsListIndex = 0;
                                                            _busyIndicator.SetBusyIndicatorVisible(false);
                                                        };
        }

        #region Server Locations

        public ObservableCollection<string> ServerLocationsList
        {
            get { return _serverLocations; }
            set { _serverLocations = value;
            // Any assignment shows the connect button, even when the new list is empty.
            ServerConnectionBtnVisible = true;
            OnPropertyChanged("ServerLocationsList");
            }
        }

        public int ServerLocationsListIndex
        {
            get { return _serverLocationsListIndex; }
            set
            {
                // The index is stored and passed to the model only when the list has entries; on
                // an empty list the assignment is dropped.
                if (_serverLocations.Count() > 0)
                {
                    _serverLocationsListIndex = value;
                    _customerFilesOptionsModel.SetServerSelected(_serverLocations.ElementAt(_serverLocationsListIndex));
                    OnPropertyChanged("ServerLocationsListIndex");
                }
            }
        }

        public string ManualServerLocation
        {
            get { return _manualServerLocation; }
            set { _manualServerLocation = value;
            // Backslashes are removed before the name reaches the model, so "HOST\SQLEXPRESS"
            // becomes "HOSTSQLEXPRESS".
            _customerFilesOptionsModel.SetServerSelected(_manualServerLocation.Replace(@"\", ""));
            OnPropertyChanged("ManualServerLocation");
            OnPropertyChanged("ManualServerConnectionBtnEnabled");
            }
        }

        public bool ServerConnectionBtnVisible
        {
            get { return _isServerConnectionBtnVisible; }
            set { _isServerConnectionBtnVisible = value;
            OnPropertyChanged("ServerConnectionBtnVisible");
            }
        }

        public bool ManualServerConnectionBtnEnabled
        {
            get
            {
                // Always true, so the manual connect button is never disabled.
                return true;
             }
        }

        public string CurrentServer
        {
            get
            {
                return _currentServer;
            }
            set {_currentServer = value;
                OnPropertyChanged("CurrentServer");
            }
        }

        public ICommand ServerConnect
        {
            // ServerConnect and ManualServerConnect share one field, so both return the same
            // RelayCommand; the command parameter tells them apart.
            get {  return _serverConnectionCommand ?? (_serverConnectionCommand = new RelayCommand(OnServerConnectionCommand)); }
        }

        public ICommand ManualServerConnect
        {
            get { return _serverConnectionCommand ?? (_serverConnectionCommand = new RelayCommand(OnServerConnectionCommand)); }
        }

        private void OnServerConnectionCommand(object whichConnect)
        {
            _busyIndicator.SetBusyIndicatorVisible(true);
            try 
            {
                // When the command parameter is "Select" and the model has no server, the
                // highlighted list entry is selected first.
                if (string.IsNullOrEmpty(_customerFilesOptionsModel.GetSelectedServer()) && whichConnect.Equals("Select")){
                    _customerFilesOptionsModel.SetServerSelected(_serverLocations.ElementAt(_serverLocationsListIndex));
                }
                _manageDatabases.ServerName = _customerFilesOptionsModel.GetSelectedServer();
                // The settings and CurrentServer are updated only after a connection test
                // succeeds; a failed test leaves the previous server recorded.
                if (_manageDatabases.TestConnection())
                {
                    _settingsWrapper.ConnectedServer = _manageDatabases.ServerName;
                    CurrentServer = _customerFilesOptionsModel.GetSelectedServer();
                    _msgboxShower.ShowMessage(Strings.CustomerDBConnectionSuccessful + " " + _customerFilesOptionsModel.GetSelectedServer());
                }
                   
                else
                {
                    _msgboxShower.ShowMessage(Strings.CustomerDBConnectionError);
                } 
                
            }
            catch (Exception) 
            {
                _msgboxShower.ShowMessage(Strings.CustomerDBConnectionError);
            }
            _busyIndicator.SetBusyIndicatorVisible(false);
        }

        public ICommand LocateServers
        {
            get { return _locateServersCommand ?? (_locateServersCommand = new RelayCommand(param => OnLocateServersCommand())); }
        }

        private void OnLocateServersCommand()
        {
            _busyIndicator.SetBusyIndicatorVisible(true);
            // The busy indicator is hidden by the worker's completion handler once the list is
            // filled.
            _sqlServerlistBackgroundWorker.RunWorkerAsync();
        }

        #endregion

        #region Database Options

        /// <summary>
        /// Reads and writes the same setting as the backup and restore page, so both pages show one
        /// value.
        /// </summary>
        public bool AutoGenFormulaCodes
        {
            get
            {
                return _settingsWrapper.AutoGenFormulaCodes;
            }
            set
            {
                _settingsWrapper.AutoGenFormulaCodes = value;
                OnPropertyChanged("AutoGenFormulaCodes");
            }
        }

        #endregion
    }
}
