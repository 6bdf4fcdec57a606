/*
 * View model for the customer database backup, restore and auto-backup settings. Each path and the
 * interval are read from and written to ISettingsWrapper: empty settings fall back to the model's
 * default folder, and setters reject paths that don't exist by showing an error. A manual backup
 * runs on a BackgroundWorker, with the progress events of an SMO Backup passed through
 * ReportProgress to BackupProgress. A restore first writes a safety backup, then runs on its own
 * thread and sends progress and completion back through the dispatcher captured at construction.
 * If the restore fails, that safety backup is restored. The backup and restore buttons are enabled
 * only when the connected server is local.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using CustomerFiles;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using RelayCommand = SoldaTix.MVVM.RelayCommand;
using Settings = Dalmelor.Properties.Settings;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    public class BackupRestoreViewModel : ViewModelBase
    {
        private readonly IBackupRestoreModel _backupRestoreModel;
        private readonly IManageDatabases _manageDatabases;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IMessageShower _msgboxShower;
        private readonly IBusyIndicator _busyIndicatorViewModel;
        /// <summary>
        /// One worker is reused for every manual backup; its handlers are attached once, in the
        /// constructor.
        /// </summary>
        readonly BackgroundWorker backupWorker = new BackgroundWorker();

        private RelayCommand _restoreDbCommand;
        private RelayCommand _backupDbCommand;
        
        private int _restoreProgress;
        private int _backupProgress;

        private bool _isRestoreProgressVisible;
        private bool _isBackupProgressVisible;

        /// <summary>
        /// Dispatcher.CurrentDispatcher belongs to the thread that builds this object, so restore
        /// callbacks run on that thread.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// A new Backup is created by each manual backup; the same field is also handed to the
        /// safety backup taken before a restore.
        /// </summary>
        private Backup _backupDatabase;
        private readonly string _backupDBErrorString;
        private readonly string _backupDBSuccessString;
        /// <summary>
        /// Filled by the out argument of the safety backup in OnRestoreDb, and read by the
        /// restore's exception callback to roll back.
        /// </summary>
        private string _backedUpDatabasefilePath;

        public BackupRestoreViewModel(IBackupRestoreModel backupRestoreModel, IManageDatabases manageDatabases,
                                          ISettingsWrapper settingsWrapper, IMessageShower msgboxShower, IBusyIndicator busyIndicatorViewModel )
        {
            _backupRestoreModel = backupRestoreModel;
            _manageDatabases = manageDatabases;
            _settingsWrapper = settingsWrapper;
            _msgboxShower = msgboxShower;
            _busyIndicatorViewModel = busyIndicatorViewModel;

            // Sets the initial button state before any settings change arrives.
            UpdateForNavigationButtons(_settingsWrapper);

            _backupDBErrorString = Strings.BackupDBError;
            _backupDBSuccessString = Strings.BackupDBSuccess;
            _dispatcher = Dispatcher.CurrentDispatcher;

            _settingsWrapper.PropertyChanged += (psender, args) =>
                {
                    // A notification with an empty PropertyName is ignored; any named property
                    // change re-evaluates whether the buttons are enabled.
                    if (args.PropertyName.Equals("")) return;
                    UpdateForNavigationButtons(_settingsWrapper);
                };

            // ProgressChanged and RunWorkerCompleted are raised through the synchronization
            // context that was current when RunWorkerAsync was called.
            backupWorker.ProgressChanged += BackupWorkerProgressChanged;
            backupWorker.DoWork += BackupWorkerDoWork;
            backupWorker.RunWorkerCompleted += BackupWorkerRunWorkerCompleted;
        }

        #region Restore

            /// <summary>
            /// Gets/sets the selected restore path
            /// </summary>
            public string SelectedRestorePath
            {
                get
                {
                    var path = _settingsWrapper.RestoreCustomerDbPath;
                    // An empty or null setting makes the getter return the default backup folder
                    // instead.
                    if (string.IsNullOrEmpty(path)) path = _backupRestoreModel.DefaultPath;
                    
                    return path;
                }

                set
                {
                    // Empty or null passes this check and is stored, so the next read returns the
                    // default folder. A rejected value leaves the setting unchanged and raises no
                    // notification.
                    if (!IsValidFilePath(value))
                    {
                        _msgboxShower.ShowError(Strings.InvalidPath);
                        return;
                    }

                    _settingsWrapper.RestoreCustomerDbPath = value;
                    OnPropertyChanged("SelectedRestorePath");  
                }
            }

            /// <summary>
            /// Gets/sets the progress of the database restore
            /// </summary>
            public int RestoreProgress
            {
                get { return _restoreProgress; }
                set
                {
                    _restoreProgress = value;
                    OnPropertyChanged("RestoreProgress");
                }
            }

            public bool RestoreProgressVisible
            {
                get { return _isRestoreProgressVisible; }
                set
                {
                    _isRestoreProgressVisible = value;
                    OnPropertyChanged("RestoreProgressVisible");
                }
            }

            /// <summary>
            /// These automatic properties don't notify on their own; UpdateForNavigationButtons
            /// raises their change notifications after setting them.
            /// </summary>
            public bool BackupCFBtnEnabled { get; set; }
            public bool RestoreCFBtnEnabled { get; set; }

        #endregion

        #region Backup

            /// <summary>
            /// Gets/sets the path to save new database backups to
            /// </summary>
            public string SelectedBackupPath
            {
                get
                {
                    var path = _settingsWrapper.BackupCustomerDbPath;
                    if (string.IsNullOrEmpty(path)) path = _backupRestoreModel.DefaultPath;
                    return path;
                }

                set
                {
                    // The rule is the same as for the restore path, but a folder that exists is
                    // required instead of a .cdb file.
                    if (!IsValidDirectoryPath(value))
                    {
                        _msgboxShower.ShowError(Strings.InvalidPath);
                        return;
                    }

                    _settingsWrapper.BackupCustomerDbPath = value;
                    OnPropertyChanged("SelectedBackupPath");

                }
            }

            /// <summary>
            /// Gets/sets the progress of database backup
            /// </summary>
            public int BackupProgress
            {
                get { return _backupProgress; }
                set
                {
                    _backupProgress = value;
                    OnPropertyChanged("BackupProgress");
                }
            }

            public bool BackupProgressVisible
            {
                get { return _isBackupProgressVisible; }
                set
                {
                    _isBackupProgressVisible = value;
                    OnPropertyChanged("BackupProgressVisible");
                }
            }

        #endregion

        #region Validity Checks
            /// <summary>
            /// Checks to ensure a .cdb exists at the end of the provided path
            /// </summary>
            /// <param name="value"> The file path to test </param>
            /// <returns> </returns>
            public bool IsValidFilePath(string value)
            {
                // Empty is accepted; otherwise the path must be an existing file, not a folder,
                // and must contain ".cdb" anywhere. For example, "D:\b\c.cdb" passes, and so does
                // "D:\b\c.cdb.old".
                return string.IsNullOrEmpty(value) || (File.Exists(value) && !Directory.Exists(value) && value.Contains(".cdb"));
            }

            /// <summary>
            /// Checks to ensure a valid existing path was provided
            /// </summary>
            /// <param name="value"> The directory path to test </param>
            /// <returns> boolean </returns>
            public bool IsValidDirectoryPath(string value)
            {
                // Empty is accepted so that a setting can be cleared back to the default folder.
                return string.IsNullOrEmpty(value) || Directory.Exists(value);
            }

        #endregion

        #region Restore Database

        public ICommand RestoreDbCommand
        {
            // The command is created on first access and the same instance is returned after that.
            get { return _restoreDbCommand ?? (_restoreDbCommand = new RelayCommand(param => OnRestoreDb())); }
        }

        private void OnRestoreDb()
        {
            if (_msgboxShower.ShowYesNoMessage(Strings.RestoreDBConfirmation) != SoldaTix.MessageBox.MessageBoxResult.Yes) return;
            // The resolved path is checked again here. With no stored path this tests DefaultPath,
            // which is a folder, so File.Exists fails and the error is shown.
            if (!IsValidFilePath(SelectedRestorePath))
            {
                _msgboxShower.ShowError(Strings.InvalidPath);
                return;
            }

            RestoreProgressVisible = true;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true);

            //Event handler to update the UI when the percentage progress of the restore is complete
            PercentCompleteEventHandler precentComplete = ((sender, args) =>
                                                            _dispatcher.BeginInvoke(new Action(() =>
                                                                                                RestoreProgress = args.Percent)));
            //Action to perform when the restore is complete
            var restoreCompleteAction = new Action<bool>(success =>
                                                         _dispatcher.Invoke(new Action(() =>
                                                                                       {
                                                                                           RestoreProgress = 100;
                                                                                           _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                                                                                           _manageDatabases.RecreateCustomerFileView();
                                                                                           if (success)
                                                                                           {
                                                                                               _msgboxShower.ShowMessage(Strings.RestoreDBSuccess);
                                                                                           }
                                                                                               else
                                                                                           {
                                                                                               _msgboxShower.ShowError(string.Format(Strings.RestoreDBError, ""));
                                                                                           }
                                                                                           RestoreProgressVisible = false;
                                                                                       })));

            // Runs on the thread that reports the failure. It restores the safety backup
            // synchronously, with no completion or exception callbacks, then shows an error naming
            // the restore path, adding a caption when the exception has a message.
            var exceptionAction = new Action<Exception>(exception =>
                  {
                        //Restore Customer Database and throw an error banner message
                      _manageDatabases.RestoreDatabase(_backedUpDatabasefilePath, precentComplete, null, null);
                      _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                      if (exception.Message != string.Empty)
                      {
                          _dispatcher.Invoke(new Action(() => _msgboxShower.ShowError(string.Format(Strings.CustomerFilesDatabaseRestartError,
                                                                                                    SelectedRestorePath), Strings.RestoreDBError)));
                      }
                      else
                      {
                          _dispatcher.Invoke(new Action(() =>
                                                        _msgboxShower.ShowError(string.Format(Strings.CustomerFilesDatabaseRestartError,
                                                                                              SelectedRestorePath))));
                      }
                      RestoreProgressVisible = false;
                      
                });

            // Writes a backup to the backup folder before the restore starts. The out argument
            // receives that file's path for use in exceptionAction.
            _manageDatabases.BackupDatabase(SelectedBackupPath, _backupDatabase, out _backedUpDatabasefilePath);

            // Create a new thread for the restore operation so that we dont block the UI
            var restoreThread = new Thread(() =>_manageDatabases.RestoreDatabase(SelectedRestorePath, precentComplete, restoreCompleteAction,exceptionAction));
            // A new Thread is a foreground thread by default, so it keeps the process alive until
            // the restore returns.
            restoreThread.Start();
        }


        #endregion

        #region Backup Database\

        public ICommand BackupDbCommand
        {
            // Like RestoreDbCommand, the command is created once on first access.
            get { return _backupDbCommand ?? (_backupDbCommand = new RelayCommand(param => OnBackupDb())); }
        }

                private void OnBackupDb()
                {
                    // Clicks made while a backup is running are ignored; calling RunWorkerAsync on
                    // a busy worker would throw InvalidOperationException.
                    if (backupWorker.IsBusy) return;
                    // A fresh Backup object each run means the two event handlers below are
                    // attached to this run's object only.
                    _backupDatabase = new Backup();
                    BackupProgressVisible = true;
                    // ReportProgress throws InvalidOperationException unless WorkerReportsProgress
                    // is true, so this must be set before the worker starts.
                    backupWorker.WorkerReportsProgress = true;

                    _backupDatabase.PercentComplete += BackupCompletionStatusInPercent;
                    _backupDatabase.Complete += BackupComplete;

                    backupWorker.RunWorkerAsync();
                }

                private void BackupWorkerDoWork(object sender, DoWorkEventArgs e)
                {
                    // Runs on the worker thread; the boolean result decides which message the
                    // completion handler shows.
                    e.Result = _manageDatabases.BackupDatabase(SelectedBackupPath, _backupDatabase);
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(true);
                }


                private void BackupWorkerProgressChanged(object sender, ProgressChangedEventArgs eventArgs)
                {
                    //Set Percentage backed up on UI
                    BackupProgress = eventArgs.ProgressPercentage;
                }

                private void BackupWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    // Error is tested first because reading Result after the worker threw would
                    // rethrow; the || skips that read.
                    if (e.Error != null || e.Result.Equals(false))
                    {
                        _msgboxShower.ShowError(_backupDBErrorString);
                    }
                    else
                    {
                        _msgboxShower.ShowMessage(_backupDBSuccessString);
                    }
                    BackupProgressVisible = false;
                }

                private void BackupCompletionStatusInPercent(object sender, PercentCompleteEventArgs eventArgs)
                {
                    // SMO raises this on the backup thread; ReportProgress sends the percentage on
                    // to BackupWorkerProgressChanged.
                    backupWorker.ReportProgress(eventArgs.Percent);
                }

                private void BackupComplete(object sender, ServerMessageEventArgs eventArgs)
                {
                    // Sets the bar to 100 when the backup reports that it is complete.
                    BackupProgress = 100;
                }


        #endregion

        #region AutoBackup
            /// <summary>
            /// Interval stored as text. An empty setting reads as "7". On write, numbers are
            /// clamped to 1..24 and anything unparsable becomes 7: "30" gives 24, "0" or "-5" gives
            /// 1, and "abc" or "" gives 7.
            /// </summary>
            public string BackupInterval
            {
                get
                {
                    var interval = _settingsWrapper.AutoBackupInterval; 
                    if (string.IsNullOrEmpty(interval)) interval = "7";
                    return interval;
                }

                set
                {
                    int intValue;
                    if (int.TryParse(value, out intValue))
                    {
                        if (intValue > 24) intValue = 24;
                        if (intValue <= 0) intValue = 1;
                    }
                    else
                    {
                        intValue = 7;
                    }

                    _settingsWrapper.AutoBackupInterval = intValue.ToString();
                    OnPropertyChanged("BackupInterval");

                }
            }
            /// <summary>
            /// Same rules as SelectedBackupPath, but the setting used is
            /// AutoBackupCustomerDbPathNew.
            /// </summary>
            public string SelectedAutoBackupPath
            {
                get
                {
                    var path = _settingsWrapper.AutoBackupCustomerDbPathNew;
                    if (string.IsNullOrEmpty(path)) path = _backupRestoreModel.DefaultPath;
                    return path;
                }

                set
                {
                    if (!IsValidDirectoryPath(value))
                    {
                        _msgboxShower.ShowError(Strings.InvalidPath);
                        return;
                    }

                    _settingsWrapper.AutoBackupCustomerDbPathNew = value;
                    // The accepted path, including an empty one, is also passed to the database
                    // manager for auto backups.
                    _manageDatabases.SetAutoBackupPath(value);
                    OnPropertyChanged("SelectedAutoBackupPath");

                }
            }
        #endregion

        #region Database Options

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

        #region Navigation
            /// <summary>
            /// A null ConnectedServer leaves both flags unchanged. A named server is tested with
            /// Utility.IsLocalHost; an empty name instead checks whether the lower-cased default
            /// connection string contains the local-host constant. Restore always gets the same
            /// value as backup.
            /// </summary>
            public void UpdateForNavigationButtons(ISettingsWrapper settingsWrapper)
            {
                if (_settingsWrapper.ConnectedServer == null) return;
                 BackupCFBtnEnabled = !_settingsWrapper.ConnectedServer.Equals(string.Empty) ? Utility.IsLocalHost(_settingsWrapper.ConnectedServer) : Settings.Default.ConnectionString.ToLower().Contains(WombatConstants.LocalHostString);
                 OnPropertyChanged("BackupCFBtnEnabled");
                 RestoreCFBtnEnabled = BackupCFBtnEnabled;
                 OnPropertyChanged("RestoreCFBtnEnabled");
            }


        #endregion
    }
}
