/*
 * Hosts the diagnostics window. On load it builds the language list from satellite resource
 * folders and creates a DiagsMain around one InstrumentManager instance, which the runner and
 * putter also receive. It then fills the grid with two built-in rows followed by the device's
 * tests. The thread culture is set from the saved language index before the controls are created,
 * so changing language saves the index and restarts the application instead of applying it in
 * place. Running tests queues the column-1 values of the selected rows and hands them to a step
 * dialog; closing that dialog writes a completion message.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using diagnostics.Properties;
using InstrumentDrivers.VS3100;
using Corporate.Diagnostics;
using NLog;

namespace diagnostics
{
    public partial class DiagsFrm : Form
    {
        /// <summary>
        /// Culture folder names in combo-box order. An index into this array is what Settings
        /// stores as LastLanguageIndex, so the order must match the index constants below and
        /// LanguageIndexToLanguageCode.
        /// </summary>
        private static readonly string[] LanguageCodes = new[]
        {
            "en", //English
            "fr", //French
            "de", //German
            "it", //Italian
            "es", //Spanish
            "pt", //Portuguese
            "ru", //Russian
            "zh-CN", //Chinese Simplified PRC
            "zh-TW", //Chinese Traditional Taiwan
            "ko" //Korean
        };

        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        private DiagsMain _diagsMain;
        /// <summary>
        /// Rebuilt on every Run click from the selected rows and handed to the step dialog.
        /// </summary>
        private Queue<string> _testsToRun;
        /// <summary>
        /// Kept so the FormClosed handler can detach itself from the dialog that raised it.
        /// </summary>
        private StepInstructionsDlg _stepDlg;
        /// <summary>
        /// Maps a culture name such as "fr" to that culture's native display name.
        /// GetSupportedLanguages fills it, and only cultures with a qualifying folder next to the
        /// executable appear.
        /// </summary>
        private readonly Dictionary<string, string> _supportedLanguages;
        private const int EnglishLang = 0; // ALWAYS specify the correct index for each language here
        private const int FrenchLang = 1;
        private const int GermanLang = 2;
        private const int ItalianLang = 3;
        private const int SpanishLang = 4;
        private const int PortugueseLang = 5;
        private const int RussianLang = 6;
        private const int ChineseSimplifiedLang = 7;
        private const int ChineseTraditionalLang = 8;
        private const int KoreanLang = 9;
        /// <summary>
        /// Set at the end of DiagsFrm_Load. Until then, language selection changes are ignored,
        /// because Load itself sets SelectedIndex and would otherwise trigger a save and restart.
        /// </summary>
        private bool _appLoaded;

        #region Constructor
        public DiagsFrm()
        {
            _supportedLanguages = new Dictionary<string, string>();
            // The culture must be set before InitializeComponent, because ApplyResources reads the
            // localized text and layout for whatever UI culture is current at that moment.
            InitializeCulture();
            InitializeComponent();
        }
        #endregion

        #region Initialization
        private void DiagsFrm_Load(object sender, EventArgs e)
        {
            GetSupportedLanguages();
            // Replaces the designer's items with native names in LanguageCodes order, so a combo
            // index equals a LanguageCodes index. A code whose folder was not found makes the
            // dictionary lookup throw KeyNotFoundException.
            languagesComboBox.Items.Clear();
            foreach (var cultureString in LanguageCodes)
            {
                languagesComboBox.Items.Add(_supportedLanguages[cultureString]);
            }

            // The same InstrumentManager instance goes to the runner, the putter and DiagsMain, so
            // all of them work through one driver object.
            var instrumentManager = new InstrumentManager(new VS3100XDS4Driver());
            var testRunner = new TestRunner(instrumentManager);
            var testPutter = new TestPutter(instrumentManager);
            var testResultSender =
                new TestResultSender(new diagToolSoapClient("diagToolSoap", Settings.Default.SendTestsURL));
            _diagsMain = new DiagsMain(instrumentManager, testRunner, testPutter, testResultSender);
            // Setting SelectedIndex raises SelectedIndexChanged. The language handler returns
            // early because _appLoaded is still false, and the instrument handler re-saves the
            // same index.
            languagesComboBox.SelectedIndex = Settings.Default.LastLanguageIndex;
            instrumentsComboBox.SelectedIndex = Settings.Default.LastInstrumentIndex;
            // The code is set before the first reload so that test descriptions come back in the
            // chosen language.
            var langCode = LanguageIndexToLanguageCode(languagesComboBox.SelectedIndex);
            _diagsMain.SetLanguage(langCode);
            // A connection failure is reported but does not abort loading; the grid may be left
            // empty or partly filled.
            try
            {
                ReloadTestList();
            }
            catch (InstrumentException ex)
            {
                MessageBox.Show(Strings.ConnectionError + ": " + ex.Message);
                _logger.Error(ex);
            }
            _appLoaded = true;
        }

        private void InitializeCulture()
        {
            _logger.Info("Initializing Culture");
            // The parent culture is only logged. The culture actually applied comes from the saved
            // index, e.g. LastLanguageIndex 2 gives "de".
            var name = Thread.CurrentThread.CurrentCulture.Parent.Name;
            _logger.Info("Native Culture is: " + name);
            var strangerCulture = new CultureInfo(LanguageCodes[Settings.Default.LastLanguageIndex]);
            _logger.Info("Setting Culture to:  " + strangerCulture.Name);
            // Both the formatting culture and the UI culture, which selects the satellite
            // resources, are switched for this thread.
            Thread.CurrentThread.CurrentCulture = strangerCulture;
            Thread.CurrentThread.CurrentUICulture = strangerCulture;
        }

        /// <summary>
        /// Finds suported language resource DLLs in the local bin directory.
        /// </summary>
        /// <returns>Enumeration of suppoted language names (english)</returns>
        public IEnumerable<string> GetSupportedLanguages()
        {
            // Scans each subfolder of the executable's folder. A folder counts when its name is a
            // known culture and it holds resources, e.g. a "fr" folder with a .resources.dll adds
            // "fr" mapped to its native name.
            var binDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Cleared first so that repeated calls don't hit Add's duplicate-key exception.
            _supportedLanguages.Clear();
            if (binDir != null)
            {
                var cultures = Directory.GetDirectories(binDir);

                foreach (var cultureDir in cultures)
                {
                    // A failure on one folder is logged as a warning and that folder is skipped;
                    // the scan continues.
                    try
                    {
                        // Directory must be a valid culture name dir
                        if (IsKnownCulture(Path.GetFileNameWithoutExtension(cultureDir)))
                        {
                            // Directory must have resource DLLs in it
                            var dirInfo = new DirectoryInfo(cultureDir);
                            if (HasResources(dirInfo))
                            {
                                var name = CultureInfo.GetCultureInfo(dirInfo.Name);
                                _supportedLanguages.Add(name.Name, name.NativeName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        var msg = string.Format("Unexpected exception while getting supported languages: {0}", ex.Message);
                        _logger.Warn(ex, msg);
                    }
                }
            }

            // DiagsFrm_Load ignores this return value and reads the dictionary directly.
            return _supportedLanguages.Values.ToList();  // return a list of the native names
        }

        /// <summary>
        /// Tests to see if a .NET culture by this name exists, i.e. is a known .NET culture
        /// </summary>
        /// <param name="folderName"></param>
        /// <returns></returns>
        private static bool IsKnownCulture(string folderName)
        {
            // Uses case-sensitive ordinal equality, so a folder named "FR" would not match the
            // culture "fr".
            var cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
            return cultures.Any(culture => culture.Name.Equals(folderName));
        }

        /// <summary>
        /// Tests to see if the diretory has the supported language resource files (dlls)
        /// </summary>
        /// <param name="dirInfo"></param>
        /// <returns></returns>
        private static bool HasResources(DirectoryInfo dirInfo)
        {
            // This is a suffix match, so any folder name ending in "en" passes without its files
            // being checked.
            if (dirInfo.Name.EndsWith("en"))
            {
                // The resource for the main Diagnostics.exe are in the "en" culture so if this
                // folder is the "en" one we are good to return true.
                return true;
            }
            // Every other folder needs at least one file whose name ends in ".resources.dll".
            return dirInfo.GetFiles().Any(fileInfo => fileInfo.Name.EndsWith(".resources.dll"));
        }

        private void ReloadTestList()
        {
            // Descriptions and versions are looked up for this same list, so the three lists line
            // up by index i below.
            var tests = _diagsMain.GetTests();
            var descriptions = _diagsMain.GetTestDescriptions(tests);
            var versions = _diagsMain.GetTestVersions(tests);
            testsDataGrid.Rows.Clear();
            // The two fixed rows come first. Column 1 holds the ETestType value, whose ToString
            // ("Analytics" or "SelfTest") is what DiagsMain.RunTest and LoadTest compare against.
            testsDataGrid.Rows.Add(new object[] { "analytics", ETestType.Analytics, Strings.QueryInstrumentInformation, _diagsMain.GetAnalyticsVersion() });
            testsDataGrid.Rows.Add(new object[] { "selftest", ETestType.SelfTest, Strings.NoninteractiveSelfTest, _diagsMain.GetSelfTestVersion() });
            for (var i = 0; i < tests.Count; i++)
            {
                // Device tests get the type "diagnostics" and their name in column 1, so
                // RunButton_Click can read every row the same way.
                testsDataGrid.Rows.Add(new object[] { "diagnostics", tests[i], descriptions[i], versions[i] });
            }
        }
        #endregion

        #region UI button clicks

        private void AddTestsFromFileButton_Click(object sender, EventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                InitialDirectory = Settings.Default.LastOpenedFolder,
                Filter = "dast files (*.dast)|*.dast"
            };
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // The folder is saved before the upload, so it is remembered even if putting the
                // test on the device throws.
                Settings.Default.LastOpenedFolder = Path.GetDirectoryName(ofd.FileName);
                Settings.Default.Save();
                _diagsMain.AddTestsFromFile(ofd.FileName);
            }
            // The list is reloaded whether or not a file was chosen. Only an InstrumentException
            // from the reload is caught here, not one from AddTestsFromFile.
            try
            {
                ReloadTestList();
            }
            catch (InstrumentException ex)
            {
                MessageBox.Show(Strings.ConnectionError + ": " + ex.Message);
                _logger.Error(ex);
            }
        }

        private void SelectAllButton_Click(object sender, EventArgs e)
        {
            for (var i = 0; i < testsDataGrid.Rows.Count; i++)
            {
                testsDataGrid.Rows[i].Selected = true;
            }
        }

        private void ClearAllButton_Click(object sender, EventArgs e)
        {
            for (var i = 0; i < testsDataGrid.Rows.Count; i++)
            {
                testsDataGrid.Rows[i].Selected = false;
            }
        }

        private void RunButton_Click(object sender, EventArgs e)
        {
            // Reading IsConnected attempts a connection on every call; any failure shows the
            // warning and runs nothing.
            if (!_diagsMain.IsConnected)
            {
                MessageBox.Show(Strings.NoDeviceConnection, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var selectedRows = testsDataGrid.SelectedRows;
            _testsToRun = new Queue<string>();

            foreach (DataGridViewRow selectedRow in selectedRows)
            {
                // Column 1 holds the test name or ETestType value. For example, the self-test
                // row's cell becomes "SelfTest" after ToString and Trim.
                _testsToRun.Enqueue(selectedRow.Cells[1].Value.ToString().Trim());
            }

            // With no rows selected nothing is queued and no dialog is created.
            if (_testsToRun.Any())
            {
                _stepDlg = new StepInstructionsDlg { DiagsMain = _diagsMain };
                // The close handler is attached before the run starts, so the completion message
                // is written however the dialog ends.
                _stepDlg.FormClosed += _stepDlg_FormClosed;
                _stepDlg.RunTheseTests(_testsToRun);
            }
        }

        private void _stepDlg_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The count comes from the grid's current selection, not from the queue. Exactly one
            // selected row picks the singular format string; any other count picks the plural one.
            if (testsDataGrid.SelectedRows.Count == 1)
            {
                testResultTextBox.Text = string.Format(Strings.TestCompleted, testsDataGrid.SelectedRows.Count);
            }
            else
            {
                testResultTextBox.Text = string.Format(Strings.TestsCompleted, testsDataGrid.SelectedRows.Count);
            }
            // Detaching stops the finished dialog's event from keeping a reference to this form.
            _stepDlg.FormClosed -= _stepDlg_FormClosed;
        }

        #endregion

        private void instrumentsComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The choice is only persisted; DiagsFrm_Load always builds the same VS3100XDS4Driver
            // regardless of this index.
            Settings.Default.LastInstrumentIndex = instrumentsComboBox.SelectedIndex;
            Settings.Default.Save();
        }

        private void languagesComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!_appLoaded)
                return;
            var langCode = LanguageIndexToLanguageCode(languagesComboBox.SelectedIndex);
            _diagsMain.SetLanguage(langCode);
            // The new language is saved and the app restarted, because the culture is applied only
            // in the constructor, before any controls exist.
            Settings.Default.LastLanguageIndex = languagesComboBox.SelectedIndex;
            Settings.Default.Save();
            Application.Restart();
        }

        /// <summary>
        /// Maps a combo index to the code DiagsMain uses for descriptions and steps. For Chinese
        /// these codes differ from the folder names in LanguageCodes, e.g. index 7 gives "zh_Hans"
        /// here but "zh-CN" as a folder. Any other index, including -1 for no selection, throws.
        /// </summary>
        private string LanguageIndexToLanguageCode(int langIndex)
        {
            switch (langIndex)
            {
                case EnglishLang:
                    return "en";
                case FrenchLang:
                    return "fr";
                case GermanLang:
                    return "de";
                case ItalianLang:
                    return "it";
                case SpanishLang:
                    return "es";
                case PortugueseLang:
                    return "pt";
                case RussianLang:
                    return "ru";
                case ChineseSimplifiedLang:
                    return "zh_Hans";
                case ChineseTraditionalLang:
                    return "zh_Hant";
                case KoreanLang:
                    return "ko";
                default:
                    throw new ApplicationException("Invalid language");
            }
        }

        private void checkForNewTestsButton_Click(object sender, EventArgs e)
        {
            try
            {
                // CheckForNewTests catches and logs its own exceptions, so the list is reloaded
                // even when the download fails.
                _diagsMain.CheckForNewTests();
                // Uses the same InstrumentException handling as elsewhere, so a connection
                // error here is reported and logged.
                ReloadTestList();
            }
            catch (InstrumentException ex)
            {
                MessageBox.Show(Strings.ConnectionError + ": " + ex.Message);
                _logger.Error(ex);
            }
        }
    }
}
