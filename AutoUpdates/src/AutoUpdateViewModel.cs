/*
 * Backs the update window by filling a bindable list of available database updates from the
 * injected updater and offering commands to start, cancel and close an update. Starting an update
 * first checks that the internet can be reached and kills any running process with a fixed name.
 * It then raises StatusBoxOpened and opens the modal status box, and raises StatusBoxClosed once
 * that box returns. The status box gets the same cancellation source, so CancelCommand here and
 * the box's own Cancel button stop the same run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using AutoUpdates.Properties;
using VALNEVIKDatabasePackager;
using NLog;
using SoldaTix;
using SoldaTix.MVVM;

namespace AutoUpdates
{
    public class AutoUpdateViewModel : ViewModelBase
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        private readonly IAutoUpdateModel _autoUpdateModel;
        private readonly IAutoUpdater _autoUpdater;

        private ICommand _beginUpdateCommand;
        private ICommand _closeCommand;
        private bool _isCancelEnabled = true;
        private Visibility _patchMessageVisibility = Visibility.Collapsed;
        private ICommand _cancelCommand;
        /// <summary>
        /// Replaced with a new source each time an update starts, because a cancelled source stays
        /// cancelled and would stop the next run at once.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        public event EventHandler<EventArgs> StatusBoxOpened;
        public event EventHandler<EventArgs> StatusBoxClosed;

        private int _percentCompleted;
        private bool _showProgressBar;

        private readonly IMessageShower _messageShower;
        private readonly CultureInfo _cultureInfo;
        /// <summary>
        /// Static, so it is shared by every instance and stays true once set.
        /// TerminateColorDesignerPlus sets it when it kills a process, and its value is handed to
        /// the status box.
        /// </summary>
        private static bool _restartValnevik;
        private string _statusUpdateText;

        /// <summary>
        /// isStandAlone decides whether closing ends the whole process or only closes this window.
        /// The list is filled only when the updater has a master list; otherwise TotalUpdates stays
        /// null.
        /// </summary>
        public AutoUpdateViewModel(IAutoUpdateModel autoUpdateModel, IAutoUpdater autoUpdater, IMessageShower messageShower, bool isStandAlone, CultureInfo cultureInfo)
        {
            _cultureInfo = cultureInfo;
            _autoUpdateModel = autoUpdateModel;
            _autoUpdater = autoUpdater;
            _messageShower = messageShower;
            IsStandAlone = isStandAlone;

            AvailableUpdatesList = new SmartObservableCollection<AutoUpdateDBEntry>();
            if (!_autoUpdater.IsMasterListNull)
            {
                AvailableUpdatesList.AddRange(_autoUpdater.AvailableUpdates);
                TotalUpdates = _autoUpdater.TotalUpdates.ToString();
            }

            _cancellationTokenSource = new CancellationTokenSource();
        }
        public string StatusUpdateText
        {
            get
            {
                return _statusUpdateText;
            }
            set
            {
                _statusUpdateText = value;
                OnPropertyChanged("StatusUpdateText");
            }
        }

        public bool IsStatusTextVisible => !string.IsNullOrEmpty(StatusUpdateText);

        public int PercentageCompleted
        {
            get
            {
                return _percentCompleted;
            }
            set
            {
                _percentCompleted = value;
                OnPropertyChanged("PercentageCompleted");
            }
        }

        public bool ShowProgressBar
        {
            get
            {
                return _showProgressBar;
            }
            set
            {
                _showProgressBar = value;
                OnPropertyChanged("ShowProgressBar");
            }
        }

        /// <summary>
        /// Gives the updater the current ForceUpdate value before its list is read again. Unlike
        /// the constructor, this sets TotalUpdates even when the master list is null. Its change is
        /// raised by hand because the property has no notifying setter.
        /// </summary>
        public void UpdateAvailbleUpdatesList()
        {
            _autoUpdater.ForceUpdate = ForceUpdate;
            AvailableUpdatesList.Clear();
            if (!_autoUpdater.IsMasterListNull)
            {
                AvailableUpdatesList.AddRange(_autoUpdater.AvailableUpdates);
            }
            TotalUpdates = _autoUpdater.TotalUpdates.ToString();
            OnPropertyChanged("TotalUpdates");
        }
        public bool IsStandAlone { get; }

        public SmartObservableCollection<AutoUpdateDBEntry> AvailableUpdatesList { get; }

        public bool IsCancelEnabled
        {
            get { return _isCancelEnabled; }
            set
            {
                _isCancelEnabled = value;
                OnPropertyChanged("IsCancelEnabled");
            }
        }

        public ICommand BeginUpdate
        {
            get { return _beginUpdateCommand ?? (_beginUpdateCommand = new RelayCommand(param => OnBeginUpdateCommand())); }
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(param => OnCloseCommand())); }
        }

        private void OnCloseCommand()
        {
       
            // In stand-alone mode the process ends with exit code 0, so the return after it is
            // never reached.
            if (IsStandAlone)
            {
                Environment.Exit(0);
                return;
            }

            // Otherwise only windows whose ToString text equals the full type name of
            // AutoUpdateView are closed, and any other windows of the application stay open.
            foreach (Window windowToClose in Application.Current.Windows)
            {
                if (windowToClose.ToString().Equals("AutoUpdates.AutoUpdateView" ))
                {
                    windowToClose.Close();
                }
            }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(param => OnCancelUpdateCommand())); }
        }

        private void OnCancelUpdateCommand()
        {
            // Signals the source that the status box's tasks check. The progress display is reset
            // right away, without waiting for those tasks to stop.
            _cancellationTokenSource.Cancel();
            ShowProgressBar = false;
            PercentageCompleted = 0;
        }

        public string TotalUpdates { get; set; }

        public bool ForceUpdate { get; set; }

        public string PatchUpdateMessageText { get; set; }

        public Visibility PatchMessageVisibility
        {
            get { return _patchMessageVisibility; }
            set
            {
                _patchMessageVisibility = value;
                OnPropertyChanged("PatchMessageVisibility");
            }
        }


        private void OnBeginUpdateCommand()
        {
            if (!IsInternetReachable())
            {
                _messageShower.ShowError(Strings.NoInternet);
                return;
            }

            TerminateColorDesignerPlus();

            // Hide/Show buttons.
            StatusBoxOpened?.Invoke(this, EventArgs.Empty);

            _cancellationTokenSource = new CancellationTokenSource();
            // ShowDialog is modal, so this method blocks here until the status box closes. The
            // count passed is the current size of the list.
            StatusMessageBox.ShowDialog(new StatusMessageBoxViewModel(),
                _autoUpdater,
                _autoUpdateModel,
                _cancellationTokenSource, AvailableUpdatesList.Count,
                _restartValnevik,
                _cultureInfo);

            StatusBoxClosed?.Invoke(this, EventArgs.Empty);
        }

        private static void TerminateColorDesignerPlus()
        {
            // Kills every process with that name and waits for each one to exit before going on.
            // The flag is set only if at least one such process was found.
            foreach (var process in Process.GetProcessesByName("ColorDesignerPLUS"))
            {
                process.Kill();
                process.WaitForExit();

                _restartValnevik = true;
            }

            GC.Collect();
        }

        /// <summary>
        /// Any exception, of any type, while opening a stream to google.com counts as no
        /// connection. A true result means only that a response stream could be opened.
        /// </summary>
        private bool IsInternetReachable()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (client.OpenRead("https://www.google.com/"))
                        return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
