/*
 * Lets the user view and edit network update settings and run the external updater. Every bound
 * property reads and writes the injected model directly; the FTP user ID and password are
 * encrypted on the way in and decrypted on the way out. The commands are built on first access and
 * then reused. Starting an update blocks until the updater exits, refreshes the log button state,
 * and then offers to restart the application. The grid visibility flags depend on the update type,
 * and only UpdateTypeIndex raises change notifications for them.
 */
using System;
using System.Diagnostics;
using log4net;
using System.Windows;
using System.Windows.Input;
using SoldaTix;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;
using SoldaTix.NetworkUpdates;
using SoldaTix.Utility;
using Dalmelor.Properties;

namespace Dalmelor.Housekeeping.Configuration
{
    class UpdatesConfigurationViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the settings that every bound property reads and writes, so this view model keeps
        /// no copy of its own.
        /// </summary>
        private readonly INetworkUpdatesModel _model;
        private ICommand _findLocationCommand;
        private ICommand _startCommand;
        private readonly IMessageShower _messageShower;
        private ICommand _viewUpdateLogCommand;
        private readonly IFileUtils _fileUtils;
        /// <summary>
        /// One logger shared by all instances; it is used only when the updater fails to start.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(UpdatesConfigurationViewModel));

        public UpdatesConfigurationViewModel(INetworkUpdatesModel model, IMessageShower messageShower, IFileUtils fileUtils)
        {
            _model = model;
            _messageShower = messageShower;
            _fileUtils = fileUtils;
        }

        public ICommand FindLocationCommand
        {
            // Created on first read and cached, so each binding gets the same command; the command
            // parameter is ignored.
            get { return _findLocationCommand ?? (_findLocationCommand = new RelayCommand(param => OnFindLocation())); }
        }

        public ICommand StartCommand
        {
            get { return _startCommand ?? (_startCommand = new RelayCommand(param => OnStartCommand())); }
        }

        public ICommand ViewUpdateLogCommand
        {
            get { return _viewUpdateLogCommand ?? (_viewUpdateLogCommand = new RelayCommand(param => OnViewUpdateLog())); }
        }


        private void OnViewUpdateLog()
        {
            try
            {
                 // Opens the log with the file's associated program; failures are shown to the
                 // user instead of being thrown.
                 Process.Start(NetworkUpdatesLogFileNamePath);
            }
            catch (Exception ex)
            {
                _messageShower.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Both opening the log and the enabled check use this path, so they always refer to the
        /// same file in the persist directory.
        /// </summary>
        private string NetworkUpdatesLogFileNamePath
        {
            get { return _fileUtils.PathCombine(_fileUtils.ColorDesignerPeristDirectory, "Networkupdates.xml"); }
        }

        public bool ViewUpdateLogEnabled
        {
            // Checked on every read; the view is refreshed only after an update run finishes.
            get { return _fileUtils.FileExist(NetworkUpdatesLogFileNamePath); }
        }

        void OnStartCommand()
        {
            // The updater executable is expected in the application's own folder under
            // Utility.AppPath.
            var installynk = System.IO.Path.Combine(Utility.AppPath, @"NetworkUpdates.exe"); 
            try
            {
                // WaitForExit blocks the UI thread until the updater closes.
                Process.Start(installynk).WaitForExit();
                // If Process.Start throws, this line is skipped, and the log button state is not
                // refreshed for that run.
                OnPropertyChanged("ViewUpdateLogEnabled");
            }
            catch (Exception ex)
            {
                // The message is concatenated into the format string, so braces in it can make
                // ErrorFormat fail.
                Log.ErrorFormat("Exception while trying to start network updates " + ex.Message, ex);
                _messageShower.ShowError(ex.Message);
            }

            // The restart prompt appears even when starting the updater failed.
            if (_messageShower.ShowYesNoMessage(Strings.NetworkUpdatesCompleteRestart) != SoldaTix.MessageBox.MessageBoxResult.Yes) return;
            
            // Launches a new copy of this executable before shutting down, so the app restarts.
            Process.Start(Application.ResourceAssembly.Location);
            // Process.Start returns at once, so the new copy is already starting when this
            // instance begins shutting down.
            Application.Current.Shutdown();
        }

        void OnFindLocation()
        {
            var folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
            // Cancelling the dialog leaves the current path as it is. Choosing OK goes through the
            // NetworkSavePath setter, so the model is updated and the binding is notified.
            if (folderBrowserDialog1.ShowDialog() ==  (System.Windows.Forms.DialogResult.OK))
            {
                NetworkSavePath = folderBrowserDialog1.SelectedPath;
            }
        }

        public string UpdatesFTPDownloadPath
        {
            // Pass-through property: the getter reads the model, and the setter writes the model
            // and then raises the change. The name in quotes must match the property name or the
            // view will not refresh.
            get{ return _model.UpdatesFTPDownloadPath;}
            set
            {
                _model.UpdatesFTPDownloadPath = value;
                OnPropertyChanged("UpdatesFTPDownloadPath");
            }
        }

        public string UpdatesFTPUploadPath
        {
            get { return _model.UpdatesFTPUploadPath; }
            set
            {
                _model.UpdatesFTPUploadPath = value;
                OnPropertyChanged("UpdatesFTPUploadPath");
            }
        }

        public string UpdatesFTPUserID
        {
            // The stored values are encrypted; the bound property always exposes the decrypted
            // text.
            get { return _model.SimpleAES.DecryptString(_model.UpdatesFTPUserID); }
            set
            {
                // Each set encrypts the new text before storing it in the model. The value is
                // never cached here, so each read decrypts again.
                _model.UpdatesFTPUserID = _model.SimpleAES.EncryptToString(value);
                OnPropertyChanged("UpdatesFTPUserID");
            }
        }

        public string UpdatesFTPPassword
        {
            get { return _model.SimpleAES.DecryptString(_model.UpdatesFTPPassword); }
            set
            {
                // Handled the same way as the user ID: encrypted in the model and decrypted on
                // each read.
                _model.UpdatesFTPPassword = _model.SimpleAES.EncryptToString(value);
                OnPropertyChanged("UpdatesFTPPassword");
            }
        }

        public bool UpdatesFtpRemoveUpdateFromServer
        {
            get { return _model.UpdatesFtpRemoveUpdateFromServer; }
            set
            {
                _model.UpdatesFtpRemoveUpdateFromServer = value;
                OnPropertyChanged("UpdatesFtpRemoveUpdateFromServer");
            }
        }
        
        public NetworkUpdatesModel.NetworkUpdateType UpdatesType
        {
            get { return _model.UpdatesType; }
            set
            {
                _model.UpdatesType = value;
                OnPropertyChanged("UpdatesType");
            }
        }

        public string UpdatesFTPServer
        {
            get { return _model.UpdatesFTPServer; }
            set
            {
                _model.UpdatesFTPServer = value;
                OnPropertyChanged("UpdatesFTPServer");
            }
        }

        /// <summary>
        /// The value is stored as the binding delivers it; no range check on the port is made here.
        /// </summary>
        public int UpdatesFTPPort
        {
            get { return _model.UpdatesFTPPort; }
            set
            {
                _model.UpdatesFTPPort = value;
                OnPropertyChanged("UpdatesFTPPort");
            }
        }
        
        /// <summary>
        /// Written both by the view and by OnFindLocation after a folder is chosen.
        /// </summary>
        public string NetworkSavePath
        {
            get { return _model.NetworkSavePath; }
            set
            {
                _model.NetworkSavePath = value;
                OnPropertyChanged("NetworkSavePath");
            }
        }

        public bool FtpGridVisible
        {
            // At most one of this flag and FileShareGridVisible is true for any update type.
            get { return _model.UpdatesType == NetworkUpdatesModel.NetworkUpdateType.Ftp; }
        }

        public bool FileShareGridVisible
        {
            get { return _model.UpdatesType == NetworkUpdatesModel.NetworkUpdateType.FileShare; }
        }

        /// <summary>
        /// The combo box index is cast straight to the enum, so the item order must match the enum
        /// values.
        /// </summary>
        public int UpdateTypeIndex
        {
            // The enum's underlying number is the index, so a type with value 1 selects the second
            // combo box item.
            get { return (int)_model.UpdatesType; }
            set
            {
                // No range check is made, so an index with no matching enum member is stored as an
                // unnamed value, and then both grid flags read false.
                _model.UpdatesType = (NetworkUpdatesModel.NetworkUpdateType)value;
                // Both grid visibility properties are raised here because they depend on the
                // update type.
                OnPropertyChanged("UpdateTypeIndex");
                OnPropertyChanged("FtpGridVisible");
                OnPropertyChanged("FileShareGridVisible");
            }
        }
    }
}
