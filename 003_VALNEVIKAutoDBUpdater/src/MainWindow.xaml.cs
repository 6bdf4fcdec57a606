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
        private AutoUpdater _autoUpdater;
        private int _seconds;
        private DispatcherTimer _dispatcherTimer;
        private AutoUpdateViewModel _autoUpdateViewModel;
        private bool _timerEnabled;
        private readonly DaoFactory _daoFactory;
        private ISettingsWrapper _settingsWrapper;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private bool _valnevikRequiresRestart;

        public MainWindow()
        {
            _messageBoxShower = new MessageBoxShower(this);
            _cancellationTokenSource = new CancellationTokenSource();

            var settingsWrapper = new SettingsWrapper();
            var colorLib = new ColorLib();
            var colorMath16 = new ColorMath();
            var eFormulaBookSchema = EFormulaBookSchema.MelbeZaAndIntelliMatch;

            _daoFactory = new DaoFactory(
                new FandeckColorFactory(colorLib, colorMath16, EColorMath16Illuminant.E_NONE),
                settingsWrapper,
                EApplicationType.VALNEVIKPlus,
                eFormulaBookSchema,
                new Cancelable(),
                settingsWrapper.SelectedBarCodeSetForDatabase
            );
            SettingsHelper.SqlMaxRows = Dalmelor.Properties.Settings.Default.SqlMaxRows;
            SettingsHelper.SqlConnectionTimeout = Dalmelor.Properties.Settings.Default.SqlConnectionTimeout;

            var aesSecurity = new SimpleAES();
            SettingsHelper.ConnectionCredentials = aesSecurity.DecryptString(Dalmelor.Properties.Settings.Default.ConnectionCredentials);            

            _settingsWrapper = settingsWrapper;

            InitializeComponent();
        }

        private void StartUpdate()
        {
            try
            {
                //Checking if VALNEVIK is open, we must close it to avoid problems on audit tables update.
                var runningValnevik = Process.GetProcessesByName("ColorDesignerPLUS")[0];
                runningValnevik?.Kill();
                // Waits for exit so the update never starts while the process still holds the
                // databases.
                runningValnevik?.WaitForExit();                
                _valnevikRequiresRestart = true;
            }
            catch (IndexOutOfRangeException)
            {
                _valnevikRequiresRestart = false;
            }
            if (!_autoUpdater.IsUpdateAvailable())
            {
                _messageBoxShower.ShowMessage(Strings.NoUpdatesAvailable);
            }

            // Blocks until the status dialog closes, so the restart and Close come only after the
            // update work.
            StatusMessageBox.ShowDialog(new StatusMessageBoxViewModel(), _autoUpdater, new AutoUpdateModel(), _cancellationTokenSource, _autoUpdater.AvailableUpdates.Count, _valnevikRequiresRestart, App.FedInCulture);
            if (_valnevikRequiresRestart)
            {
                Process.Start(WombatConstants.ValnevikExePath);
            }
            Close();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Each tick takes one second off; e.g. 301 shows 300 down to 0, and the tick after 0
            // starts the update.
            if (_seconds > 0)
            {
                _seconds--;
                var text = string.Format(Strings.AutoUpdateCountdownTimer, _seconds);
                _autoUpdateViewModel.StatusUpdateText = text;
            }
            else
            {
                // Stops first so no further tick fires while the modal update runs.
                _dispatcherTimer.Stop();
                StartUpdate();
            }
        }

        private void RunUpdater(Window window)
        {
            Log.Info("Attempting to run auto updates");
            try
            {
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

            // When nothing is pending the application exits here, so later code can assume an
            // update exists.
            if (!_autoUpdater.IsUpdateAvailable())
            {
                Log.Info("No update is available for the system.");
                // The timer was created and perhaps started before this call, so it is stopped
                // before exiting.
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
            if (_timerEnabled)
            {
                // Restarts the countdown only in /timerstart mode and keeps the remaining seconds.
                _dispatcherTimer.Start();
            }
        }

        private void AutoUpdateViewModelOnStatusBoxOpened(object sender, EventArgs eventArgs)
        {
            // Pauses the countdown so the automatic start cannot fire while a status box is open.
            _dispatcherTimer.Stop();
        }

        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Brings the window to the front a second after loading; BeginInvoke is needed because
            // the continuation runs off the UI thread.
            Task.Delay(new TimeSpan(0, 0, 1)).ContinueWith(task =>
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Activate();
                }));
            });

            //Check that web service is not down
            if (!CanWebServiceBeReached())
            {
                _messageBoxShower.ShowError(Strings.NoInternetMessage, Strings.NoInternet);
                Environment.Exit(0);
            }

            var aspNet = new AspNetRegIisService.AspNetRegIisService();
            // The key is exported to a file, read into the service locator, then deleted, so the
            // file exists only between these steps.
            aspNet.ExportRsaPpkContainer(WombatConstants.CDPRSAPPKContainerName, WombatConstants.CDPRSAPPKFile);

            if (File.Exists(WombatConstants.CDPRSAPPKFile))
            {
                Log.Info("Key file was created successfully. Reading file.");
                var rsaPpkFromFile = File.ReadAllText(WombatConstants.CDPRSAPPKFile);
                Log.Info($"Key file read. As a security feature the key will not be output. Is key empty? {string.IsNullOrWhiteSpace(rsaPpkFromFile)}");
                ServiceLocator.Instance.RsaPpk = rsaPpkFromFile;
                File.Delete(WombatConstants.CDPRSAPPKFile);
                Log.Info("Deleting key file after usage.");
            }
            else
            {
                Log.Info("Key file could not be created.");
            }

            Log.Info("Initializing AutoUpdater");
            _autoUpdater = new AutoUpdater(_daoFactory.CreateInstalledDatabasesDao(),
                                            _settingsWrapper.AutoUpdateWebService,
                                            ServiceLocator.Instance.RsaPpk,
                                            _settingsWrapper.AutoUpdateKeyWebService,
                                            true)
            {
                ForceUpdate = Environment.GetCommandLineArgs().Any(item => item.Equals("/repair")),
                IncludeVALNEVIKUpdates = App.IncludeVALNEVIKUpdates
            };
            if (Environment.GetCommandLineArgs().Any(item => item.Equals("/timerstart")))
            {
                _timerEnabled = true;
            }
            try
            {
                Log.Info("Determining database changes");
                // Any failure while comparing databases is shown and ends the application, since
                // the view model needs its result.
                _autoUpdater.DetermineDatabaseChanges();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error occurred on DetermineDatabaseChanges()");
                _messageBoxShower.ShowMessage(ex.Message);
                Environment.Exit(0);
            }

            Log.Info("Initializing AutoUpdateViewModel");
            _autoUpdateViewModel = new AutoUpdateViewModel(new AutoUpdateModel(), _autoUpdater, _messageBoxShower, true, App.FedInCulture);
            _autoUpdateViewModel.StatusBoxOpened += AutoUpdateViewModelOnStatusBoxOpened;
            _autoUpdateViewModel.StatusBoxClosed += AutoUpdateViewModelOnStatusBoxClosed;

            _settingsWrapper = new SettingsWrapper();

            // The countdown length comes from the application's user settings; the default is 301
            // seconds.
            _seconds = Convert.ToInt32(GetUpdateTimer());

            var text = string.Format(Strings.AutoUpdateCountdownTimer, _seconds);
            if (_timerEnabled)
            {
                _autoUpdateViewModel.StatusUpdateText = text;
            }

            // Always created, even without /timerstart, because RunUpdater and the status box
            // handlers call Stop on it.
            _dispatcherTimer = new DispatcherTimer();
            _dispatcherTimer.Tick += dispatcherTimer_Tick;
            _dispatcherTimer.Interval = new TimeSpan(0, 0, 1);

            if (_timerEnabled)
            {
                _dispatcherTimer.Start();
            }
            // Called last so the view model and timer exist before RunUpdater reads them.
            RunUpdater(this);
        }

        private int GetUpdateTimer()
        {
            // delay by 5 minutes
            var timer = 301;

            var appDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The trailing separator lets Replace strip the parent path and leave the bare folder
            // name for the prefix test.
            appDataDirectory = Path.Combine(appDataDirectory, @"AlraLio,_Inc") + @"\";

            // Throws DirectoryNotFoundException when this folder does not exist.
            var directories = Directory.GetDirectories(appDataDirectory).ToList();

            var valnevikDirectory = directories.FirstOrDefault(d=>d.Replace(appDataDirectory, string.Empty).StartsWith("ColorDesignerPLUS.exe", StringComparison.OrdinalIgnoreCase));
            if(!string.IsNullOrWhiteSpace(valnevikDirectory))
            {
                var valnevikVersion = FileVersionInfo.GetVersionInfo(WombatConstants.ValnevikExePath).FileVersion;
                var userConfigFilePath = Path.Combine(valnevikDirectory, valnevikVersion, "user.config");
                if (File.Exists(userConfigFilePath))
                {
                    var lines = File.ReadAllLines(userConfigFilePath).ToList();
                    var line = lines.FirstOrDefault(l => l.Trim().Contains("AutoUpdateDelayTimer"));
                    // The setting's value is assumed to sit on the line after its name, as in
                    // "<value>120</value>"; if no line matches, the index is -1 and line 0 is read
                    // instead.
                    var lineIndex = lines.IndexOf(line);
                    var nextLine = lines[lineIndex + 1];
                    // A failed parse sets timer to 0, so an unreadable value starts the update at
                    // the first tick.
                    int.TryParse(nextLine.Replace("<value>", string.Empty).Replace("</value>", string.Empty).Trim(), out timer);
                }
                else
                {
                    return timer;
                }
            }

            return timer;
        }

        private bool CanWebServiceBeReached()
        {
            try
            {
                var webRequest = WebRequest.CreateHttp(_settingsWrapper.AutoUpdateWebService);
                // Waits up to 15 seconds, so an unreachable service delays startup by at most that
                // much per request.
                webRequest.Timeout = 15 * 1000;
                var webResponse = webRequest.GetResponse();
                return true;
            }
            catch(WebException webEx)
            {
                // A protocol error such as 404 or 500 still means the server replied, so the
                // service counts as reachable; only transport failures return false.
                if (webEx.Status == WebExceptionStatus.Pending || webEx.Status == WebExceptionStatus.Success || webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
