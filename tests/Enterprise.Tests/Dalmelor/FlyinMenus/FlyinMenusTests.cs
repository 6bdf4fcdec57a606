/*
 * Exercises the fly-in menu's commands and the dialogs they open, using the shared fixture's
 * program objects but recording messages and the busy indicator instead of showing them. FlyinMenu
 * assembles the view model from a fresh FlyinMenusModel and the same launchers the program uses.
 * Tests change the selected instrument, the culture and the navigation mode; after each test
 * Dispose returns navigation to HomeMenu and disposes the settings snapshot. A second class runs
 * the CF57 diagnostics dialog against a simulated instrument in a collection of its own, set up
 * through environment variables it sets and clears.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using Dalmelor;
using Dalmelor.Dispensers;
using Dalmelor.Expert.Measurement;
using Dalmelor.FlyinMenus;
using Dalmelor.Housekeeping;
using Dalmelor.Housekeeping.About;
using Dalmelor.Housekeeping.About.InstalledOptions;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Housekeeping.Instruments.Diagnostics;
using Dalmelor.Housekeeping.Instruments.MeasureXYZLab;
using Dalmelor.Navigation;
using EvreRo;
using EvreRo.Printer;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using Ionic.Zip;
using SoldaTix;
using SoldaTix.MessageBox;
using SoldaTix.Utility;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The fly-in menu (FlyinMenusViewModel over FlyinMenusModel, built as InitializeFlyinMenusMVVM
    /// builds them) and the dialogs it opens, whose view models are driven the way their launchers
    /// drive them: measure XYZ/Lab on the Virtual instrument. Calibration and about are the
    /// housekeeping ones (InstrumentSetupTests, AboutAndUpdatesTests).
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class FlyinMenusTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        /// <summary>
        /// Created with the test instance, before any test changes the selected instrument or the
        /// culture, and disposed in Dispose.
        /// </summary>
        private readonly SettingsSnapshot _settings = new SettingsSnapshot();
        private readonly RecordingMessageShower _shower = new RecordingMessageShower();
        private readonly RecordingBusyIndicator _busy = new RecordingBusyIndicator();

        public FlyinMenusTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            // The program's own assembly, as WPF sets it for the running program.
            System.Windows.Application.ResourceAssembly = typeof(FlyinMenusModel).Assembly;
        }

        public void Dispose()
        {
            // The navigation model is shared through the fixture, and one test leaves it in
            // LookupColor, so it is put back to HomeMenu without running that mode's
            // initialization code.
            _fixture.Wombat.NavigationModel.SetCurrentModeDontRunInitializationCode(ENavigationMode.HomeMenu);
            _settings.Dispose();
        }

        /// <summary>
        /// Uses the given driver manager, or the program's manager when none is passed, together
        /// with the fixture's other program objects.
        /// </summary>
        private FlyinMenusModel MenuModel(InstrumentDriverManager driverManager = null)
        {
            var wombat = _fixture.Wombat;
            return new FlyinMenusModel(driverManager ?? wombat.DriverManager, wombat.SettingsWrapper, wombat.NavigationModel, wombat.TinterUtility, wombat.TinterSelection,
                new FileUtils(), wombat.PaintLineFactory, wombat.Tinter, new Printer(wombat.CustomerFilesDao), new MRConfigLanguages());
        }

        /// <summary>
        /// Builds a new view model on every call, so a test can run a command twice on fresh menus
        /// that share the same recorders.
        /// </summary>
        private FlyinMenusViewModel FlyinMenu()
        {
            var wombat = _fixture.Wombat;
            var settings = wombat.SettingsWrapper;
            var model = MenuModel();
            var installedOptions = new InstalledOptionsModel(wombat.ActivationStatus, wombat.NavigationModel, wombat.ActivationChangedNotifier, wombat.RaimaDao, settings);
            return new FlyinMenusViewModel(model, wombat.CalibrationLauncher, new LoginLauncher(settings, _shower),
                new AboutDialogShower(new AboutWombatModel(wombat.InstalledDatabasesDao), installedOptions, _shower, settings),
                new MeasureXYZViewLauncher(wombat.DriverManager, wombat.MessageBoxShower),
                new InstrumentDiagnosticsLauncher(wombat.DriverManager, _shower, settings),
                new DispenserMaintenanceLauncher(new DispenserMaintenanceModel(wombat.CanisterSettings, settings, new DispenserFactory(wombat.CanisterSettings, wombat.Tinter, _shower)),
                    settings, _shower, wombat.TinterSelection, wombat.TinterUtility),
                _busy, new ExpertMeasurementConnectionContainer(), _shower);
        }

        [Fact]
        public void WrapUpLogsZipsThePersistComponentsAndLogFoldersOntoTheDesktop()
        {
            // Gives each of the three folders a known text file, so the archive has entries whose
            // names the test can predict.
            foreach (var folder in new[] { "persist", "components", "log" })
            {
                Directory.CreateDirectory(Path.Combine(_fixture.InstallFolder, folder));
                File.WriteAllText(Path.Combine(_fixture.InstallFolder, folder, folder + ".txt"), folder);
            }
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // Remembers whether the desktop folder and an earlier archive existed, so that the
            // finally block can put the machine back as it was.
            var createdDesktop = !Directory.Exists(desktop);
            Directory.CreateDirectory(desktop);
            var archive = Path.Combine(desktop, WombatConstants.LogFileArchiveName);
            var savedArchive = File.Exists(archive) ? File.ReadAllBytes(archive) : null;
            try
            {
                FlyinMenu().WrapUpLogsCommand.Execute(null);

                Assert.Equal(new[] { "Message: " + Strings.WrapLogFilesCompleted }, _shower.Shown);
                Assert.False(_busy.IsVisible);
                // The entries must be exactly the files found in the three folders, matched by
                // name, including any files that were already there.
                using (var zip = ZipFile.Read(archive))
                {
                    var logFiles = new[] { "persist", "components", "log" }.SelectMany(folder => Directory.GetFiles(Path.Combine(_fixture.InstallFolder, folder)));
                    Assert.Equal(logFiles.Select(Path.GetFileName).OrderBy(name => name), zip.EntryFileNames.OrderBy(name => name));
                    Assert.Contains("components.txt", zip.EntryFileNames);
                }

                File.Delete(archive);
                // A folder with the archive's name makes the archive impossible to write. The
                // error text is ErrorWritingLogArchive formatted with details, so only its start
                // is compared, and the busy indicator must still end up hidden.
                Directory.CreateDirectory(archive);
                FlyinMenu().WrapUpLogsCommand.Execute(null);

                Assert.StartsWith("Error: " + string.Format(Strings.ErrorWritingLogArchive, ""), _shower.Shown.Last());
                Assert.False(_busy.IsVisible);
            }
            finally
            {
                if (Directory.Exists(archive))
                {
                    Directory.Delete(archive);
                }
                if (savedArchive != null)
                {
                    File.WriteAllBytes(archive, savedArchive);
                }
                if (createdDesktop)
                {
                    Directory.Delete(desktop, true);
                }
            }
        }

        [Fact]
        public void TheInstrumentEntriesFollowTheSelectedInstrument()
        {
            var menu = FlyinMenu();
            // Reopening the menu recomputes the entries. With the fixture's instrument,
            // Calibration and Measure XYZ are shown but Diagnostics is not; with no instrument
            // selected, none of them is shown.
            menu.OnVisibilityChanged(true);
            Assert.True(menu.CalibrationVisible && menu.MeasureXYZVisible);
            Assert.False(menu.InstrumentDiagnosticsVisible);

            _fixture.Wombat.SettingsWrapper.CurrentlySelectedInstrument = InstrumentType.None;
            menu.OnVisibilityChanged(true);

            Assert.False(menu.CalibrationVisible || menu.MeasureXYZVisible || menu.InstrumentDiagnosticsVisible);
        }

        [Theory]
        [InlineData("CalibrateCommand", "YouMustSelectAnInstrumentToCalibrate")]
        [InlineData("MeasureXYZLABCommand", "YouMustSelectAnInstrumentToMeasureXYZ")]
        [InlineData("InstrumentDiagnosticsCommand", "YouMustSelectAnInstrumentToRunDiagnostics")]
        public void WithNoInstrumentSelectedTheInstrumentDialogsAreRefused(string command, string message)
        {
            // Each case reaches its command by property name through reflection with no instrument
            // selected, and looks up the expected error text by its resource name.
            _fixture.Wombat.SettingsWrapper.CurrentlySelectedInstrument = InstrumentType.None;
            var menu = FlyinMenu();

            ((System.Windows.Input.ICommand)typeof(FlyinMenusViewModel).GetProperty(command).GetValue(menu)).Execute(null);

            Assert.Equal(new[] { "Error: " + Strings.ResourceManager.GetString(message) }, _shower.Shown);
        }

        [Fact]
        public void OutsideTheHomeAndExpertScreensCalibrateAndHousekeepingDoNothing()
        {
            // With no instrument selected, Calibrate would show an error if it ran, so an empty
            // recording proves that neither command acted in LookupColor.
            _fixture.Wombat.SettingsWrapper.CurrentlySelectedInstrument = InstrumentType.None;
            _fixture.Wombat.NavigationModel.SetCurrentModeDontRunInitializationCode(ENavigationMode.LookupColor);
            var menu = FlyinMenu();

            menu.CalibrateCommand.Execute(null);
            menu.HousekeepingCommand.Execute(null);

            Assert.Empty(_shower.Shown);
            Assert.Equal(ENavigationMode.LookupColor, _fixture.Wombat.NavigationModel.CurrentMode);
        }

        [Fact]
        public void MeasureXyzLabShowsTheVirtualReadingAgainstTheCalibrationPlaque()
        {
            // A driver manager like the program's, of this test's own: a manager lets one listener
            // at a time hear its measurements, and the screens of other tests may still listen to
            // the program's.
            var driverManager = new InstrumentDriverManager(_fixture.Wombat.CalibrationWaitTimer, _fixture.Wombat.SettingsWrapper);
            // What the menu's Measure XYZ/Lab does before it opens the dialog.
            var menu = MenuModel(driverManager);
            // These two calls stand in for the checks the menu makes before opening the dialog:
            // the connection must exist and calibration must not be required.
            menu.VerifyConnectionCreated();
            Assert.False(menu.IsCalibrationRequired());
            var model = new MeasureXYZLabModel(driverManager, new ColorLib());
            IMeasurement measured = null;
            model.MeasurementComplete += measurement => measured = measurement;
            var dialog = new MeasureXYZLabViewModel(model, _shower, new MeasureXYZWorker(model), _busy);

            dialog.InitializeViewModel();
            dialog.MeasureCommand.Execute(null);
            // Measure runs in the background behind the busy indicator, so the test waits until
            // the indicator is hidden before reading the results.
            _busy.WaitHidden();

            Assert.NotNull(measured);
            Assert.Equal(measured.Lab.L.ToString("##.##"), dialog.MeasureL);
            Assert.Equal(measured.Xyz.Y.ToString("##.##"), dialog.MeasureY);
            Assert.Equal("94.71", dialog.ReferenceL);
            var plaque = driverManager.GetCalibrationPlaqueXYZLAB().LAB;
            // The shown ΔE is the DE2000 difference between the calibration plaque's Lab and the
            // measured Lab, formatted like the other values.
            Assert.Equal(new ColorLib().CalculateDE(plaque, measured.Lab, EDeltaEType.DE2000, 0, 0).ToString("##.##"), dialog.DE);
            Assert.True(dialog.DeValueVisible);
            Assert.Empty(_shower.Shown);

            var closed = false;
            dialog.ViewClose += () => closed = true;
            // Close raises ViewClose and leaves the Measure button disabled.
            dialog.CloseCommand.Execute(null);
            Assert.True(closed);
            Assert.False(dialog.MeasureButtonEnabled);
        }

        [Fact]
        public void ChoosingAnotherLanguageSavesItAndOffersARestart()
        {
            var german = CultureInfo.GetCultureInfo("de").NativeName;
            // No declines the restart, so only the prompt is recorded. Choosing German saves the
            // culture code "de"; choosing the same language again asks nothing.
            _shower.Answer = MessageBoxResult.No;
            var menu = FlyinMenu();
            Assert.Contains(german, menu.SupportedLanguages);

            menu.SelectedLanguage = german;

            Assert.Equal("de", _fixture.Wombat.SettingsWrapper.CurrentCulture);
            Assert.Equal(german, menu.SelectedLanguage);
            Assert.Equal(new[] { "Question: " + string.Format(Strings.LanguageChangeRestartPrompt, german) }, _shower.Shown);

            menu.SelectedLanguage = german;
            Assert.Single(_shower.Shown);
        }
    }

    /// <summary>
    /// Instrument diagnostics (what InstrumentDiagnosticsLauncher opens) for the CF57, the one kind
    /// the menu offers it for, on the simulated instrument of stubs/Instruments, which runs no
    /// self-test of its own: the dialog reports the instrument's answer and closes. The driver saves
    /// the program's settings, so it runs on its own, after the parallel tests (and so after the
    /// other tests of the simulated instrument).
    /// </summary>
    [Collection(global::Enterprise.Tests.MachineStateCollection.Name)]
    public class InstrumentDiagnosticsTests : IDisposable
    {
        /// <summary>
        /// A new temp folder for each instance, deleted again in Dispose.
        /// </summary>
        private readonly string _device = Path.Combine(Path.GetTempPath(), "dalmelor-cf57-" + Guid.NewGuid().ToString("N"));

        public InstrumentDiagnosticsTests()
        {
            Directory.CreateDirectory(_device);
            // The variables give the simulated instrument this folder and the CF57 model; Dispose
            // clears both, so later tests see neither.
            Environment.SetEnvironmentVariable("XDS4_INSTRUMENT_DIR", _device);
            Environment.SetEnvironmentVariable("XDS4_MODEL", "CF57");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDS4_INSTRUMENT_DIR", null);
            Environment.SetEnvironmentVariable("XDS4_MODEL", null);
            Directory.Delete(_device, true);
        }

        [Fact]
        public void TheCf57DiagnosticsReportWhatTheInstrumentAnsweredAndClose()
        {
            // A driver manager of the test's own, with fresh settings, connected to a CF57 before
            // the dialog is built.
            var manager = new InstrumentDriverManager(new global::Dalmelor.Housekeeping.Instruments.CalibrationWaitTimer(), new SettingsWrapper());
            manager.GetSpotDeviceAutoConnection(InstrumentType.CF57);
            var shower = new RecordingMessageShower();
            var dialog = new InstrumentDiagnosticsViewModel(manager, new System.ComponentModel.BackgroundWorker(), shower, InstrumentType.CF57);
            // Refresh runs on the BackgroundWorker, so the close arrives from another thread; the
            // test waits on an event for up to 30 seconds.
            var closed = new ManualResetEventSlim();
            dialog.ViewClose += closed.Set;
            Assert.True(dialog.IsCfs57GridVisible);

            dialog.RefreshCommand.Execute(null);

            Assert.True(closed.Wait(TimeSpan.FromSeconds(30)));
            // The recorded error joins FailedCreateConnect and the instrument's reply with "|",
            // and EepromPassed stays null because no result came back.
            Assert.Equal(new[] { "Error: " + Strings.FailedCreateConnect + "|Not supported by the simulated instrument: ExecuteBinary" }, shower.Shown);
            Assert.False(dialog.IsBusy);
            Assert.Null(dialog.EepromPassed);
        }
    }
}
