/*
 * Checks that HelpLauncher.LaunchHelp opens the right page for each navigation mode from the Help
 * subfolder of a culture folder. The program's folder is a temporary folder made for each test
 * instance. A RealProxy over IFileUtils answers GetExecutingDirectory with that folder and passes
 * every other call to a real FileUtils. A process factory records each started file name in
 * _started instead of starting anything. xUnit creates a new instance for every test, so each test
 * gets its own folder and list, and Dispose restores the thread culture and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using Dalmelor.Help;
using Dalmelor.Navigation;
using SoldaTix;
using SoldaTix.Utility;
using Xunit;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The Help button (HelpLauncher.LaunchHelp(mode)) opens the page of the current screen from the
    /// Help folder of the culture's folder beside the program; a program folder of its own stands in
    /// for the one beside the test host, and the browser start is recorded instead of run.
    /// </summary>
    public class HelpTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps the tests' folders apart. The folder itself is only
        /// created when a test adds a page.
        /// </summary>
        private readonly string _programFolder = Path.Combine(Path.GetTempPath(), "dalmelor-help-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured at construction, before any test changes the culture, so Dispose can put it
        /// back.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly List<string> _started = new List<string>();
        private readonly HelpLauncher _launcher;

        public HelpTests()
        {
            // GetTransparentProxy returns an object that implements IFileUtils and routes every
            // call to ProgramFolderFileUtils.Invoke.
            _launcher = new ProgramFolderHelpLauncher(new RecordingProcessFactory(_started), (IFileUtils)new ProgramFolderFileUtils(_programFolder).GetTransparentProxy());
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
            // A test that added no page leaves no folder, so the folder is checked before it is
            // deleted.
            if (Directory.Exists(_programFolder))
            {
                Directory.Delete(_programFolder, true);
            }
        }

        private string AddHelpPage(string cultureFolder, string page)
        {
            // AddHelpPage("fr", "index.html") gives programFolder\fr\Help\index.html. The full
            // path is returned so tests can compare it with what the launcher started.
            var path = Path.Combine(_programFolder, cultureFolder, "Help", page);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<html></html>");
            return path;
        }

        [Theory]
        [InlineData(ENavigationMode.HomeMenu, "index.html")]
        [InlineData(ENavigationMode.LookupColor, "ColorLookup_landing.html")]
        [InlineData(ENavigationMode.MeasureColor, "ColorMatch_landing.html")]
        [InlineData(ENavigationMode.PaletteSearch, "ColorMatch_landing.html")]
        [InlineData(ENavigationMode.ManualEntry, "ManualEntry_landing.html")]
        [InlineData(ENavigationMode.FormulaCorrection, "Correction_landing.html")]
        [InlineData(ENavigationMode.ColorHarmony, "ColorHarmony_landing.html")]
        [InlineData(ENavigationMode.CustomerFiles, "CustomerFiles_landing.html")]
        [InlineData(ENavigationMode.Expert, "ExpertMode_landing.html")]
        [InlineData(ENavigationMode.Housekeeping, "Configuration_Settings.html")]
        public void HelpOpensThePageOfTheCurrentScreenInTheCulturesFolder(ENavigationMode mode, string page)
        {
            // The test expects the fr-FR culture to resolve to the "fr" folder.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            var expected = AddHelpPage("fr", page);

            _launcher.LaunchHelp(mode);

            // Exactly one start is expected, with the page's full path as the file name.
            Assert.Equal(new[] { expected }, _started);
        }

        [Theory]
        [InlineData("zh-TW", "zh-CN")]
        [InlineData("de-DE", "en")]
        public void ChineseUsesTheSimplifiedFolderAndACultureWithoutAFolderUsesEnglish(string culture, string folder)
        {
            // Only the expected folder is created, so de-DE has no de folder to find, and zh-TW
            // must choose zh-CN over its own name.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            var expected = AddHelpPage(folder, "index.html");

            _launcher.LaunchHelp(ENavigationMode.HomeMenu);

            Assert.Equal(new[] { expected }, _started);
        }

        [Fact]
        public void AMissingPageIsReportedAndNothingStarts()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            AddHelpPage("fr", "index.html");

            // Only index.html exists, so the Expert page is missing. The exception must come
            // before any process is started.
            Assert.Throws<FileNotFoundException>(() => _launcher.LaunchHelp(ENavigationMode.Expert));
            Assert.Empty(_started);
        }

        private class ProgramFolderHelpLauncher : HelpLauncher
        {
            /// <summary>
            /// The subclass adds nothing; it builds HelpLauncher from the two given dependencies
            /// and null as the third.
            /// </summary>
            public ProgramFolderHelpLauncher(IProcessFactory processFactory, IFileUtils fileUtils) : base(processFactory, fileUtils, null)
            {
            }
        }

        /// <summary>
        /// The program's FileUtils, with the given folder as the program's folder.
        /// </summary>
        private class ProgramFolderFileUtils : RealProxy
        {
            private readonly FileUtils _fileUtils = new FileUtils();
            private readonly string _programFolder;

            public ProgramFolderFileUtils(string programFolder) : base(typeof(IFileUtils))
            {
                _programFolder = programFolder;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                // Only GetExecutingDirectory is answered with the test folder. Every other method
                // is invoked on the real FileUtils with the call's in arguments.
                var result = call.MethodName == nameof(IFileUtils.GetExecutingDirectory)
                    ? _programFolder
                    : call.MethodBase.Invoke(_fileUtils, call.InArgs);
                // The return message carries the result only, with no out arguments.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private class RecordingProcessFactory : ProcessFactory, IProcessFactory
        {
            private readonly List<string> _started;

            public RecordingProcessFactory(List<string> started)
            {
                _started = started;
            }

            /// <summary>
            /// Implemented explicitly, so a caller going through IFactory&lt;IProcess&gt; gets a
            /// RecordingProcess that shares the test's list.
            /// </summary>
            IProcess IFactory<IProcess>.Create()
            {
                return new RecordingProcess(_started);
            }
        }

        private class RecordingProcess : IProcess
        {
            private readonly List<string> _started;

            public RecordingProcess(List<string> started)
            {
                _started = started;
            }

            public bool EnableRaisingEvents { set { } }
            public ProcessStartInfo StartInfo { get; set; }
            public int ExitCode => 0;
            public IntPtr MainWindowHandle => IntPtr.Zero;
            public IntPtr Handle => IntPtr.Zero;
            public event GenericEventHandler Exited { add { } remove { } }
            /// <summary>
            /// Start only records StartInfo.FileName. StartAndWait does the same and returns at
            /// once, and ExitCode is always 0.
            /// </summary>
            public void Start() => _started.Add(StartInfo.FileName);
            public void StartAndWait() => Start();
            public void Refresh() { }
        }
    }
}
