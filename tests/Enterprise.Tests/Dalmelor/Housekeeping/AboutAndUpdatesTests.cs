/*
 * Tests the About and installed options view models against the fixture's databases and activation
 * state, and checks that the update configuration view model writes to UpdateSettings.xml. That
 * file lives in a machine-wide folder outside the test run. The constructor therefore records
 * whether the folder existed and what the file held, and Dispose restores exactly that state and
 * sets navigation back to HomeMenu. The tests share DalmelorFixture through the collection, and
 * xUnit runs the tests of one collection one at a time.
 */
using System;
using System.IO;
using Dalmelor.Housekeeping.About;
using Dalmelor.Housekeeping.About.InstalledOptions;
using Dalmelor.Housekeeping.Configuration;
using Dalmelor.Navigation;
using SoldaTix.NetworkUpdates;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The About tab (installed databases, and the installed options the licence stand-in allows)
    /// and the update configuration tab (NetworkUpdatesModel's UpdateSettings.xml in the
    /// ColorDesigner persist folder, which the test puts back afterwards).
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class AboutAndUpdatesTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        private readonly RecordingMessageShower _shower = new RecordingMessageShower();
        /// <summary>
        /// Built from CommonApplicationData, so the path is machine-wide and outlives the test
        /// process.
        /// </summary>
        private readonly string _updateSettings = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "AlraLio", "ColorDesigner", "Persist", "UpdateSettings.xml");
        private readonly byte[] _savedUpdateSettings;
        /// <summary>
        /// Lets Dispose tell a folder the test created apart from one that was already there.
        /// </summary>
        private readonly bool _persistFolderExisted;

        public AboutAndUpdatesTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            _persistFolderExisted = Directory.Exists(Path.GetDirectoryName(_updateSettings));
            if (File.Exists(_updateSettings))
            {
                _savedUpdateSettings = File.ReadAllBytes(_updateSettings);
            }
        }

        public void Dispose()
        {
            // Resets the shared NavigationModel without running mode initialization, because one
            // test switches to Housekeeping.
            _fixture.Wombat.NavigationModel.SetCurrentModeDontRunInitializationCode(ENavigationMode.HomeMenu);
            // There are three cases. If the file existed, its bytes are written back. If only the
            // folder existed, the file is deleted. If the test created the folder, the whole
            // folder is deleted.
            if (_savedUpdateSettings != null)
            {
                File.WriteAllBytes(_updateSettings, _savedUpdateSettings);
            }
            else if (_persistFolderExisted)
            {
                File.Delete(_updateSettings);
            }
            else if (Directory.Exists(Path.GetDirectoryName(_updateSettings)))
            {
                Directory.Delete(Path.GetDirectoryName(_updateSettings), true);
            }
        }

        [Fact]
        public void AboutListsTheInstalledDatabasesAndTheOptionsTheLicenceStandInAllows()
        {
            var about = new AboutWombatViewModel(new AboutWombatModel(_fixture.Wombat.InstalledDatabasesDao));
            var options = new InstalledOptionsViewModel(new InstalledOptionsModel(_fixture.Wombat.ActivationStatus, _fixture.Wombat.NavigationModel,
                _fixture.Wombat.ActivationChangedNotifier, _fixture.Wombat.RaimaDao, _fixture.Wombat.SettingsWrapper), _shower);

            Assert.Contains($"{_fixture.FormulaBook.Part} - {_fixture.FormulaBook.Version} - {DalmelorFixture.FormulaBookName}", about.InstalledFormulaBooks);
            Assert.Contains($"{_fixture.Fandeck.Part} - 1.0 - {DalmelorFixture.FandeckName}", about.InstalledFandecks);
            Assert.Equal(typeof(AboutWombatModel).Assembly.GetName().Version.ToString(), about.WombatSWVersion.Trim());
            Assert.Equal(Strings.MatchPackageInstalled, options.InstalledPackageLevel);
            Assert.False(options.CompetitiveInstrumentsEnabled);
            Assert.False(options.UpdateLicenseVisible);

            // UpdateLicenseVisible is false on the home screen and turns true only after switching
            // to Housekeeping, while IsWombatLicensed stays false.
            _fixture.Wombat.NavigationModel.SetCurrentMode(ENavigationMode.Housekeeping);

            Assert.True(options.UpdateLicenseVisible);
            Assert.False(_fixture.Wombat.ActivationStatus.IsWombatLicensed());
        }

        [Fact]
        public void TheUpdateServerIsStoredWithItsCredentialsEncrypted()
        {
            // The folder must exist before the view model saves into it; Dispose removes it again
            // if it is new.
            Directory.CreateDirectory(Path.GetDirectoryName(_updateSettings));
            var tab = new UpdatesConfigurationViewModel(NetworkUpdatesModel.Load(), _shower, _fixture.Wombat.FileUtils);

            // Each property set is expected to save at once. The test reloads from the file
            // without running any save command.
            tab.UpdateTypeIndex = (int)NetworkUpdatesModel.NetworkUpdateType.Ftp;
            tab.UpdatesFTPServer = "127.0.0.1";
            tab.UpdatesFTPPort = 2121;
            tab.UpdatesFTPUserID = "store7";
            tab.UpdatesFTPPassword = "s3cret";
            tab.UpdatesFTPDownloadPath = "/updates/in";

            Assert.True(tab.FtpGridVisible);
            Assert.False(tab.FileShareGridVisible);
            var saved = NetworkUpdatesModel.Load();
            Assert.Equal((NetworkUpdatesModel.NetworkUpdateType.Ftp, "127.0.0.1", 2121, "/updates/in"),
                (saved.UpdatesType, saved.UpdatesFTPServer, saved.UpdatesFTPPort, saved.UpdatesFTPDownloadPath));
            // The credentials come back through the Decrypted properties, while the file's raw
            // text must not contain the password as typed.
            Assert.Equal(("store7", "s3cret"), (saved.DecryptedUserName, saved.DecryptedPassword));
            Assert.DoesNotContain("s3cret", File.ReadAllText(_updateSettings));

            // Changing the type switches which grid is visible, and this is also saved at once.
            tab.UpdateTypeIndex = (int)NetworkUpdatesModel.NetworkUpdateType.FileShare;
            Assert.True(tab.FileShareGridVisible);
            Assert.Equal(NetworkUpdatesModel.NetworkUpdateType.FileShare, NetworkUpdatesModel.Load().UpdatesType);
        }
    }
}
