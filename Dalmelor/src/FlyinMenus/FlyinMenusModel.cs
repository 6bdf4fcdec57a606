using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows;
using log4net;
using DragDropListBox;
using InstrumentDrivers;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles;
using EvreRo;
using EvreRo.Printer;
using EvreRo.Tinters;
using Dalmelor.Navigation;
using Dalmelor.Properties;
using Dalmelor.Tinter;
using Dalmelor.Tinter.TinterSelection;
using Ionic.Zip;

namespace Dalmelor.FlyinMenus
{
    #pragma warning disable 618
    public class FlyinMenusModel : IFlyinMenusModel
    {
        private readonly InstrumentDriverManager _instrumentDriverManager;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly INavigationModel _navigationModel;
        private readonly TinterUtility _tinterUtility;
        private readonly ITinterSelection _tinterSelection;
        private readonly IFileUtils _fileUtils;
        private readonly PaintLineFactory _paintLineFactory;
        private readonly ITinter _tinter;
        private readonly Printer _printer;
        private readonly Dictionary<string, string> _supportedLanguages;
        private readonly IMRConfigLanguages _mrConfigLanguages;
        private static readonly ILog Log = LogManager.GetLogger(typeof(FlyinMenusModel));

        public event Action SettingsPropertyChanged;
        public event Action Reload;
        public event Action ShutdownAvailableChanged;

        public FlyinMenusModel(InstrumentDriverManager instrumentDriverManager,
                                ISettingsWrapper settingsWrapper,
                                INavigationModel navigationModel,
                                TinterUtility tinterUtility,
                                ITinterSelection tinterSelection,
                                IFileUtils fileUtils,
                                PaintLineFactory paintLineFactory,
                                ITinter tinter,
                                Printer printer,
                                IMRConfigLanguages mrConfigLanguages)
        {
            _instrumentDriverManager = instrumentDriverManager;
            _settingsWrapper = settingsWrapper;
            _navigationModel = navigationModel;
            _tinterUtility = tinterUtility;
            _tinterSelection = tinterSelection;
            _fileUtils = fileUtils;
            _paintLineFactory = paintLineFactory;
            _tinter = tinter;
            _printer = printer;
            _mrConfigLanguages = mrConfigLanguages;
            _supportedLanguages = new Dictionary<string, string>();

            _settingsWrapper.PropertyChanged +=
                (sender, args) => OnSettingsPropertyChanged(args);

            // Any navigation mode change fires Reload so the menus can refresh.
            _navigationModel.CurrentModeChanged +=
                arg => ActionHelper.FireAction(Reload);
        }

        public bool AreDatabasesAvailable()
        {
            return _paintLineFactory.GetSortedPaintLines().Count > 0;
        }

        public bool PrinterEnabled
        {
            get { return !string.IsNullOrEmpty(_settingsWrapper.Printer); }
        }

        public bool ShutdownAvailable
        {
            get { return _settingsWrapper.KioskMode; }
        }

        public ENavigationMode CurrentMode
        {
            get { return _navigationModel.CurrentMode; }
        }

        public bool IsGoToExpertModeVisible
        {
            get { return _navigationModel.CurrentMode != ENavigationMode.Expert; }
        }

        public void TestPrinter()
        {
            string application = Assembly
                                .GetExecutingAssembly()
                                .GetName()
                                .Version
                                .ToString();

            _printer
                .PrintTestLabel(_settingsWrapper,
                                application,
                                _settingsWrapper.Printer,
                                Dalmelor.Properties.Strings.PrinterTestPage);
        }

        public bool StartDispenserSoftware()
        {
            int selection;
            switch (_tinterUtility.GetNumberOfEnabledTinters())
            {
                case 0:
                    return false;
                case 1:
                    selection = _tinterUtility.GetIndexOfFirstEnabledTinter();
                    break;
                default:
                    // The selection dialog returns a one-based choice, so subtracting one gives
                    // the tinter index; a result below zero, such as from a zero return, ends the
                    // method with false.
                    selection = _tinterSelection.SelectTinter() - 1;
                    break;
            }

            if (selection < 0)
            {
                return false;
            }

            var tinterSoftwareInfo = _tinterUtility.GetTinterSoftwareInfo(_settingsWrapper.GetDispenserProtocolAt(selection));

            if (tinterSoftwareInfo != null)
            {
                // An already running dispenser program is brought to the front instead of starting
                // a second copy.
                var procs = Process.GetProcessesByName(tinterSoftwareInfo.SoftwareProcessName);

                if (procs.Length == 0)
                {
                    // A missing executable is logged and raised as an exception with a localized
                    // message, so callers must handle it.
                    if (!_fileUtils.FileExist(tinterSoftwareInfo.TinterExecutablePath))
                    {
                        Log.Error("Could not Start Dispenser Software because CPS Driver not installed");
                        throw new Exception(Dalmelor.Properties.Strings.CPSDriverNotInstalled);
                    }

                    Process.Start(tinterSoftwareInfo.TinterExecutablePath);
                }
                else
                {
                    DragDropListBox.Utilities.BringToForeground(procs[0].MainWindowHandle);
                }

                return true;
            }

            // Without software info for the protocol, the tinter itself is asked to raise the
            // dispenser software for the chosen brand and protocol.
            _tinter.BringDispenserSoftwareToTop(_settingsWrapper.GetDispenserBrandAt(selection), _settingsWrapper.GetDispenserProtocolAt(selection));

            return true;
        }

        public void ShutdownWindows()
        {
            // Get the Operating System class  
            var opSysClass = new ManagementClass("Win32_OperatingSystem");
            
            // The class is bound before privileges are enabled and parameters are read;
            // Win32Shutdown needs the shutdown privilege to succeed.
            opSysClass.Get();

            // Need to have this set to true.  
            opSysClass.Scope.Options.EnablePrivileges = true;

            // Obtain in-parameters for the method  
            ManagementBaseObject inParams = opSysClass.GetMethodParameters("Win32Shutdown");
            // Add the input parameters.  
            inParams["Flags"] = "1"; //Shutdown         
            inParams["Reserved"] = "0";

            // Execute the method on each instance.  
            foreach (ManagementObject item in opSysClass.GetInstances())
            {
                item.InvokeMethod("Win32Shutdown", inParams, null);
            }
        }

        public bool IsInstrumentSelected()
        {
            return _settingsWrapper.CurrentlySelectedInstrument != InstrumentType.None;
        }

        /// <summary>
        /// A connection is recreated only when none exists and an instrument is selected; with None
        /// nothing happens.
        /// </summary>
        public void VerifyConnectionCreated()
        {
            if (!_instrumentDriverManager.IsConnectionCreated())
            {
                InstrumentType cCurVal = _settingsWrapper.CurrentlySelectedInstrument;
                if (cCurVal != InstrumentType.None)
                {
                    _instrumentDriverManager.RecreateInstrumentConnection(cCurVal);
                }
            }
        }

        /// <summary>
        /// The connection test is the exception from enabling spot calibration; the finally block
        /// always disables it again, even when the enable throws.
        /// </summary>
        public void VerifyCanConnect()
        {
            //This will blow up if we can't connect, hence output is not needed
            try
            {
                _instrumentDriverManager.EnableSpotCalibrationNoPerform();
            }
            finally
            {
                _instrumentDriverManager.DisableSpotCalibration();
            }
        }

        public bool IsCalibrationRequired()
        {
            return _instrumentDriverManager.IsCalibrationRequired();
        }

        public bool IsInstrumentDiagosticsAvailable()
        {
            return _settingsWrapper.CurrentlySelectedInstrument == InstrumentType.CF57 ||
                            _settingsWrapper.CurrentlySelectedInstrument == InstrumentType.CFS57 ||
                            _settingsWrapper.CurrentlySelectedInstrument == InstrumentType.VS205;
        }

        public void SetCurrentMode(ENavigationMode mode)
        {
            _navigationModel.SetCurrentMode(mode);
        }

        public void WrapUpLogs()
        {
            // Missing folders contribute no files, so the archive may hold only some of the three
            // folders, or none.
            List<String> filesToZip = GetFileList(WombatConfig.GetInstallDirectory() + @"\persist");
            filesToZip.AddRange(GetFileList(WombatConfig.GetInstallDirectory() + @"\components"));
            filesToZip.AddRange(GetFileList(WombatConfig.GetInstallDirectory() + @"\log"));

            string outputFilename = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\" + WombatConstants.LogFileArchiveName;
            using (ZipFile zip = new ZipFile())
            {
                foreach (var file in filesToZip)
                {
                    // Files go to the archive root, so equal file names from different folders
                    // would collide.
                    zip.AddFile(file, "");
                }

                // The archive is written to the desktop under a fixed name each time.
                zip.Save(outputFilename);
            }
        }

        private static List<string> GetFileList(string directoryToZip)
        {
            if (!Directory.Exists(directoryToZip))
            {
                return new List<string>();
            }

            return Directory.GetFiles(directoryToZip, "*.*")
                            .ToList();
        }

        public bool IsBypassPassword()
        {
#if DEBUG
            return Environment.GetCommandLineArgs().Any(item => item.Equals("/nopass"));
#else
            return false;
#endif
        }

        /// <summary>
        /// Each call rebuilds the language map; GetSelectedLanguage and SetLanguage read that map,
        /// so this must run before them.
        /// </summary>
        public IEnumerable<string> GetSupportedLanguages()
        {
            var applicationFolderName = Path.GetDirectoryName(Application.ResourceAssembly.Location);
            _supportedLanguages.Clear();
            if (applicationFolderName != null)
            {
                foreach (var folderName in Directory.GetDirectories(applicationFolderName))
                {
                    try
                    {
                        // A folder counts only if its name is a known culture name and it holds
                        // satellite resource DLLs, or its name ends in "en".
                        if (IsKnownCulture(Path.GetFileNameWithoutExtension(folderName)))
                        {
                            var dirInfo = new DirectoryInfo(folderName);
                            if (HasResources(dirInfo))
                            {
                                var culture = CultureInfo.GetCultureInfo(dirInfo.Name);
                                _supportedLanguages.Add(culture.Name, culture.NativeName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var error = String.Format("Unexpected exception while getting supported languages: {0}", ex.Message);
                        Log.Warn(error, ex);
                        Console.WriteLine(error);
                    }
                }
            }
            return _supportedLanguages.Values.ToList();
        }

        private static bool IsKnownCulture(string folderName)
        {
            // If the folder name is not the name of a known culture, do not bother testing the resources
            return CultureInfo.GetCultures(CultureTypes.AllCultures)
                .Any(culture => culture.Name.Equals(folderName));
        }

        private static bool HasResources(DirectoryInfo dirInfo)
        {
            return dirInfo.Name.EndsWith("en") || dirInfo.GetFiles().Any(fileInfo => fileInfo.Name.EndsWith(".resources.dll"));
        }

        public string GetSelectedLanguage()
        {
            // The map key is the culture name and the value its native name; the current culture
            // is matched by key.
            foreach (var pair in _supportedLanguages.Where(supportedLanguage => supportedLanguage.Key.Equals(Settings.Default.CURRENT_CULTURE)))
            {
                return pair.Value;
            }

            if (_supportedLanguages.Any())
            {
                return _supportedLanguages.First().Value;
            }

            // With no languages found, the raw culture name is returned instead of a native name.
            return Settings.Default.CURRENT_CULTURE;
        }

        /// <summary>
        /// Returns false when the choice equals the current culture; otherwise saves the setting,
        /// updates the MR configuration and returns true, which presumably calls for a restart.
        /// </summary>
        public bool SetLanguage(string selectedLanguage)
        {
            string oldCulture = Settings.Default.CURRENT_CULTURE;
            string newCulture = GetCultureForDisplayName(selectedLanguage);
            if (oldCulture.Equals(newCulture))
            {
                return false;
            }
            Settings.Default.CURRENT_CULTURE = newCulture;
            Settings.Default.Save();

            _mrConfigLanguages.UpdateMRConfigLanguage(newCulture);
            return true;
        }

        private string GetCultureForDisplayName(string displayName)
        {
            // The display name is mapped back by native name; an unknown name throws
            // ApplicationException.
            foreach (var pair in _supportedLanguages.Where(supportedLanguage => supportedLanguage.Value.Equals(displayName)))
            {
                return pair.Key;
            }

            var error = "The culture " + displayName + " is not a known culture";
            Log.Warn(error);
            throw new ApplicationException(error);
        }

        public bool IsLanguageSelectionEnabled()
        {
            return _settingsWrapper.LanguageSelection;
        }

        public void RelaunchApplication()
        {
            // The new process starts before shutdown, so two instances can briefly run at the same
            // time.
            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
            Application.Current.Shutdown();
        }

        public bool IsDispenserMaintenanceAvailable()
        {
            // Only the tinter at index 0 is checked for maintenance support.
            return _tinterUtility.IsDispenserMaintenanceAvailable(0);
        }

        public bool IsStartDispenserSoftwareAvailable()
        {
            return _tinterUtility.AreTintersAvailable() && _tinterUtility.IsStartDispenserSoftwareAvailable();
        }

        /// <summary>
        /// Only a change of KioskMode raises ShutdownAvailableChanged, since ShutdownAvailable
        /// reads that setting.
        /// </summary>
        private void OnSettingsPropertyChanged(PropertyChangedEventArgs args)
        {
            if (args.PropertyName.Equals("KioskMode"))
            {
                ActionHelper.FireAction(ShutdownAvailableChanged);
            }
        }
    }
    #pragma warning restore 618
}
