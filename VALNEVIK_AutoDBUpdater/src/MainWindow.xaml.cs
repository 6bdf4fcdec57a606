/*
 * Runs the database auto-update window. On load it checks that the web service can be reached,
 * builds an AutoUpdater, finds the database changes and binds the view model, exiting the process
 * on any failure or when nothing needs updating. A one-second DispatcherTimer drives the model's
 * countdown and pauses while the status box is open. When the countdown ends, StartUpdate stops
 * any running ColorDesignerPLUS process, shows the status dialog, restarts the program if it had
 * been running, and closes the window.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using AspNetRegIisService;
using AutoUpdates;
using AutoUpdates.Properties;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using NLog;
using Dalmelor;
using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.MessageBox;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.MelbeZa;

namespace VALNEVIK_AutoDBUpdater
{
    public partial class MainWindow
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private readonly IMessageShower _messageBoxShower;
        /// <summary>
        /// Created in MainWindow_OnLoaded; RunUpdater and StartUpdate both use it, so it must be
        /// set before either runs.
        /// </summary>
        private AutoUpdater _autoUpdater;
        private DispatcherTimer _dispatcherTimer;
        private AutoUpdateViewModel _autoUpdateViewModel;
        private readonly MainWindowModel _mainWindowModel;
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// True only when StartUpdate found and killed a running ColorDesignerPLUS process, so that
        /// only a program that was open gets restarted.
        /// </summary>
        private bool _valnevikRequiresRestart;

        public MainWindow()
        {
            _messageBoxShower = new MessageBoxShower(this);
            _cancellationTokenSource = new CancellationTokenSource();

            // The model reads the raw command-line arguments and supplies the countdown, the timer
            // setting and the updater and view model factories.
            _mainWindowModel = new MainWindowModel(Environment.GetCommandLineArgs());

            InitializeComponent();
        }

        private void StartUpdate()
        {
            // GetProcessesByName returns an empty array when nothing matches, so indexing [0]
            // throws IndexOutOfRangeException, which the catch below treats as "not running". Only
            // the first matching process is killed.
            try
            {
                //Checking if VALNEVIK is open, we must close it to avoid problems on audit tables update.
                var runningValnevik = Process.GetProcessesByName("ColorDesignerPLUS")[0];
                runningValnevik?.Kill();
                runningValnevik?.WaitForExit();                
                _valnevikRequiresRestart = true;
            }
            catch (IndexOutOfRangeException)
            {
                _valnevikRequiresRestart = false;
            }
            // The message is only informational; execution still goes on to the status dialog
            // below.
            if (!_autoUpdater.IsUpdateAvailable())
            {
                _messageBoxShower.ShowMessage(Strings.NoUpdatesAvailable);
            }

            // The status dialog gets the update count, the restart flag and the culture parsed
            // from the command line. The program is restarted only after this call returns.
            StatusMessageBox.ShowDialog(new StatusMessageBoxViewModel(), _autoUpdater, new AutoUpdateModel(), _cancellationTokenSource, _autoUpdater.AvailableUpdates.Count, _valnevikRequiresRestart, CommandLineFlags.FedInCulture);
            if (_valnevikRequiresRestart)
            {
                Process.Start(WombatConstants.ValnevikExePath);
            }
            Close();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // CountDown returning false means the countdown has finished. The timer is stopped
            // before StartUpdate so that no further ticks reach it.
            if (!_mainWindowModel.CountDown())
            {
                _dispatcherTimer.Stop();
                StartUpdate();
            }
        }

        private void RunUpdater(Window window)
        {
            Log.Info("Attempting to run auto updates");
            try
            {
                // If assigning the DataContext fails, the error is logged and shown, and the
                // process exits with code 0.
                AutoUpdateViewControl.DataContext = _autoUpdateViewModel;
            }
            catch (AutoDBUpdateWebServiceException wse)
            {
                Log.Error(wse, "A web service error occurred attempting to assign the DataContext view model to the visual.");
                _messageBoxShower.ShowWarning(Strings.DatabaseUpdates, wse.Message);
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "An error occurred attempting to assign the DataContext view model to the visual.");
                _messageBoxShower.ShowError(ex.Message);
                Environment.Exit(0);
            }

            if (!_autoUpdater.IsUpdateAvailable())
            {
                Log.Info("No update is available for the system.");
                // The timer is stopped and nulled before the exit so the countdown cannot trigger
                // StartUpdate.
                _dispatcherTimer.Stop();
                _dispatcherTimer = null;

                _autoUpdateViewModel.StatusUpdateText = Strings.AllUpdatesUpToDate;
                _messageBoxShower.ShowMessage(Strings.DatabaseUpdates, Strings.AllUpdatesUpToDate);
                Environment.Exit(0);
            }
            else
            {
                if (_autoUpdater.HasPatchUpdate)
                {
                    _autoUpdateViewModel.PatchUpdateMessageText = Strings.PatchUpdateMessage;
                    _autoUpdateViewModel.PatchMessageVisibility = Visibility.Visible;
                }
            }
        }        

        private void AutoUpdateViewModelOnStatusBoxClosed(object sender, EventArgs eventArgs)
        {
            // Resumes the countdown after the status box closes, but only when the timer was
            // enabled. The Opened handler below pauses it while the box is open.
            if (_mainWindowModel.TimerEnabled)
            {
                _dispatcherTimer.Start();
            }
        }

        private void AutoUpdateViewModelOnStatusBoxOpened(object sender, EventArgs eventArgs)
        {
            _dispatcherTimer.Stop();
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The continuation runs off the UI thread, so Activate is marshalled back through the
            // Dispatcher one second after load to bring the window to the front.
            Task.Delay(new TimeSpan(0, 0, 1)).ContinueWith(task =>
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Activate();
                }));
            });

            //Check that web service is not down
            if (!_mainWindowModel.CanWebServiceBeReached())
            {
                _messageBoxShower.ShowError(Strings.NoInternetMessage, Strings.NoInternet);
                Environment.Exit(0);
            }

            // DetermineDatabaseChanges must run before the view model is created and before
            // RunUpdater checks IsUpdateAvailable.
            _autoUpdater = _mainWindowModel.CreateAutoUpdater();
            try
            {
                Log.Info("Determining database changes");
                _autoUpdater.DetermineDatabaseChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occurred on DetermineDatabaseChanges()");
                _messageBoxShower.ShowMessage(ex.Message);
                Environment.Exit(0);
            }

            _autoUpdateViewModel = _mainWindowModel.CreateAutoUpdateViewModel(_messageBoxShower);
            _autoUpdateViewModel.StatusBoxOpened += AutoUpdateViewModelOnStatusBoxOpened;
            _autoUpdateViewModel.StatusBoxClosed += AutoUpdateViewModelOnStatusBoxClosed;

            // The timer is created before RunUpdater because RunUpdater stops it when no update
            // exists. Each one-second tick advances the model's countdown.
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += dispatcherTimer_Tick;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);

            if (_mainWindowModel.TimerEnabled)
            {
                _dispatcherTimer.Start();
            }
            RunUpdater(this);
        }
    }
}
