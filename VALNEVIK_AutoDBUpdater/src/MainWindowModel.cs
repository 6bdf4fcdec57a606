/*
 * Prepares the automatic database update without any window. The constructor sets up data access
 * and the static SQL settings. CreateAutoUpdater exports the machine's RSA key and builds the
 * AutoUpdater with the /repair, /cdpu and /timerstart flags, and CreateAutoUpdateViewModel then
 * wraps it for display and reads the countdown length. CountDown is called once per tick until it
 * returns false. The two Create methods must run in that order, because the view model is given
 * the updater and shows the countdown only when CreateAutoUpdater has already seen /timerstart.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using AutoUpdates;
using AutoUpdates.Properties;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using NLog;
using Dalmelor;
using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.MelbeZa;

namespace VALNEVIK_AutoDBUpdater
{
    /// <summary>
    /// The work of MainWindow that needs no window: the data access and settings it starts with, the
    /// web-service check, the key export, the AutoUpdater with the command-line flags, the view model
    /// and the countdown before the automatic update.
    /// </summary>
    public class MainWindowModel
    {
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private readonly string[] _commandLineArgs;
        private AutoUpdater _autoUpdater;
        /// <summary>
        /// Ticks left in the countdown, set once in CreateAutoUpdateViewModel and lowered by
        /// CountDown.
        /// </summary>
        private int _seconds;
        private AutoUpdateViewModel _autoUpdateViewModel;
        private readonly DaoFactory _daoFactory;
        /// <summary>
        /// Replaced by a fresh SettingsWrapper in CreateAutoUpdateViewModel, so
        /// CanWebServiceBeReached called after that reads its address from the new instance.
        /// </summary>
        private ISettingsWrapper _settingsWrapper;

        public MainWindowModel(string[] commandLineArgs)
        {
            _commandLineArgs = commandLineArgs;

            var settingsWrapper = new SettingsWrapper();
            var colorLib = new ColorLib();
            var colorMath16 = new ColorMath();
            var eFormulaBookSchema = EFormulaBookSchema.Version2;

            // The same settings wrapper feeds the factory and later supplies the web-service
            // addresses to CreateAutoUpdater.
            _daoFactory = new DaoFactory(
                new FandeckColorFactory(colorLib, colorMath16, EColorMath16Illuminant.E_NONE),
                settingsWrapper,
                EApplicationType.VALNEVIKPlus,
                eFormulaBookSchema,
                new Cancelable(),
                settingsWrapper.SelectedBarCodeSetForDatabase
            );
            // These go into SettingsHelper's static properties, so they are shared with any other
            // code that reads SettingsHelper, not tied to this factory.
            SettingsHelper.SqlMaxRows = Dalmelor.Properties.Settings.Default.SqlMaxRows;
            SettingsHelper.SqlConnectionTimeout = Dalmelor.Properties.Settings.Default.SqlConnectionTimeout;

            var aesSecurity = new SimpleAES();
            SettingsHelper.ConnectionCredentials = aesSecurity.DecryptString(Dalmelor.Properties.Settings.Default.ConnectionCredentials);            

            _settingsWrapper = settingsWrapper;
        }

        /// <summary>
        /// Set by /timerstart: the countdown runs and starts the update by itself.
        /// </summary>
        public bool TimerEnabled { get; private set; }

        /// <summary>
        /// Exports the customer's RSA key and builds the AutoUpdater on the web services of the
        /// settings, with the /repair and /cdpu flags.
        /// </summary>
        public AutoUpdater CreateAutoUpdater()
        {
            var aspNet = new AspNetRegIisService.AspNetRegIisService();
            // The container is exported to a file, read into ServiceLocator and the file deleted
            // right after, so the key sits on disk only between these calls. When no file appears,
            // RsaPpk keeps its earlier value, null in a fresh process, and is passed to the
            // AutoUpdater as it is.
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
            // /repair and /timerstart must match exactly, letter case included, while /cdpu
            // arrives already read by CommandLineFlags, which ignores case.
            _autoUpdater = new AutoUpdater(_daoFactory.CreateInstalledDatabasesDao(),
                                            _settingsWrapper.AutoUpdateWebService,
                                            ServiceLocator.Instance.RsaPpk,
                                            _settingsWrapper.AutoUpdateKeyWebService,
                                            true)
            {
                ForceUpdate = _commandLineArgs.Any(item => item.Equals("/repair")),
                IncludeVALNEVIKUpdates = CommandLineFlags.IncludeVALNEVIKUpdates
            };
            if (_commandLineArgs.Any(item => item.Equals("/timerstart")))
            {
                TimerEnabled = true;
            }
            return _autoUpdater;
        }

        /// <summary>
        /// The view model of the update list, with the countdown set from the user settings.
        /// </summary>
        public AutoUpdateViewModel CreateAutoUpdateViewModel(IMessageShower messageBoxShower)
        {
            Log.Info("Initializing AutoUpdateViewModel");
            // Uses _autoUpdater as CreateAutoUpdater left it, and FedInCulture, which is null when
            // no /culture flag was read.
            _autoUpdateViewModel = new AutoUpdateViewModel(new AutoUpdateModel(), _autoUpdater, messageBoxShower, true, CommandLineFlags.FedInCulture);

            _settingsWrapper = new SettingsWrapper();

            // The length is read once here, so a change to user.config does not alter a countdown
            // already running.
            _seconds = Convert.ToInt32(GetUpdateTimer());

            var text = string.Format(Strings.AutoUpdateCountdownTimer, _seconds);
            if (TimerEnabled)
            {
                _autoUpdateViewModel.StatusUpdateText = text;
            }
            return _autoUpdateViewModel;
        }

        /// <summary>
        /// One tick of the countdown.
        /// </summary>
        /// <returns>false when no second is left and the update is to start</returns>
        public bool CountDown()
        {
            // With _seconds at 3, three calls show 2, 1 and 0 and return true, and the fourth
            // returns false, so the update starts on call _seconds + 1; the default of 301 takes
            // 302 calls.
            if (_seconds > 0)
            {
                _seconds--;
                var text = string.Format(Strings.AutoUpdateCountdownTimer, _seconds);
                _autoUpdateViewModel.StatusUpdateText = text;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads AutoUpdateDelayTimer from the main program's .NET user settings under
        /// LocalApplicationData, in the company folder, then the exe's settings folder, then its
        /// file-version folder, and keeps the default when no such settings folder or user.config
        /// exists.
        /// </summary>
        public int GetUpdateTimer()
        {
            // delay by 5 minutes
            var timer = 301;

            var appDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // The trailing separator lets the Replace below strip the whole prefix, leaving only
            // the folder name to test. If the company folder is missing, GetDirectories throws
            // DirectoryNotFoundException, which is not caught here.
            appDataDirectory = Path.Combine(appDataDirectory, @"AlraLio,_Inc") + Path.DirectorySeparatorChar;

            var directories = Directory.GetDirectories(appDataDirectory).ToList();

            // Takes the first folder whose name begins with the exe name, ignoring case.
            var valnevikDirectory = directories.FirstOrDefault(d=>d.Replace(appDataDirectory, string.Empty).StartsWith("ColorDesignerPLUS.exe", StringComparison.OrdinalIgnoreCase));
            if(!string.IsNullOrWhiteSpace(valnevikDirectory))
            {
                var valnevikVersion = FileVersionInfo.GetVersionInfo(WombatConstants.ValnevikExePath).FileVersion;
                // The version folder is named by the exe's current file version, so settings saved
                // under another version are not read.
                var userConfigFilePath = Path.Combine(valnevikDirectory, valnevikVersion, "user.config");
                if (File.Exists(userConfigFilePath))
                {
                    var lines = File.ReadAllLines(userConfigFilePath).ToList();
                    var line = lines.FirstOrDefault(l => l.Trim().Contains("AutoUpdateDelayTimer"));
                    var lineIndex = lines.IndexOf(line);
                    var nextLine = lines[lineIndex + 1];
                    // The value is taken from the line after the setting's name, so
                    // "<value>120</value>" gives 120. If that text does not parse, TryParse sets
                    // timer to 0 and the countdown ends on the first tick.
                    int.TryParse(nextLine.Replace("<value>", string.Empty).Replace("</value>", string.Empty).Trim(), out timer);
                }
                else
                {
                    return timer;
                }
            }

            return timer;
        }

        public bool CanWebServiceBeReached()
        {
            try
            {
                var webRequest = WebRequest.CreateHttp(_settingsWrapper.AutoUpdateWebService);
                // Timeout is in milliseconds, so the request waits at most 15 seconds.
                webRequest.Timeout = 15 * 1000;
                var webResponse = webRequest.GetResponse();
                return true;
            }
            catch(WebException webEx)
            {
                // A ProtocolError means the server answered with an HTTP error status, so it still
                // counts as reachable, while timeouts and name or connection failures give false.
                // Only WebException is caught, so exceptions of other types, such as one from an
                // invalid address, leave this method.
                if (webEx.Status == WebExceptionStatus.Pending || webEx.Status == WebExceptionStatus.Success || webEx.Status == WebExceptionStatus.ProtocolError)
                {
                    return true;
                }
                return false;
            }
        }
    }
}
