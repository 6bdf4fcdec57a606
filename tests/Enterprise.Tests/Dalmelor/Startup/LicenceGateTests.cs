using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Dalmelor;
using Dalmelor.Activation;
using SoldaTix.Utility;
using Xunit;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The licence gate the home screen passes when it loads, with the licence library's
    /// stand-in, which always refuses.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class LicenceGateTests
    {
        private readonly DalmelorFixture _fixture;

        public LicenceGateTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// The home screen as InitializeHomeMenuMVVM builds it, its forced close going to the
        /// shutdown action as there; the licence dialog (a WPF window) is recorded instead of shown,
        /// and CheckActivation runs directly, since the home screen's Loaded handler reaches it
        /// through Dispatcher.Invoke(Action), which Mono's WindowsBase lacks.
        /// </summary>
        [Fact]
        public void UnlicensedProgramWithoutTrialShowsTheLicenceDialogAndCloses()
        {
            var wombat = _fixture.Wombat;
            var homeMenuModel = new HomeMenuModel(wombat.NavigationModel, wombat.DriverManager, wombat.SettingsWrapper, wombat.ColorCollectionFactory,
                wombat.PaintLineFactory, wombat.InstalledDatabasesDao, wombat.ActivationStatus, wombat.ActivationChangedNotifier, wombat.MeasurementConditionsValidator);
            var licenceDialog = new LicenceDialogRecorder();
            var instrumentConnection = new BackgroundWorker();
            var homeMenuViewModel = new HomeMenuViewModel(homeMenuModel, wombat.CalibrationLauncher, licenceDialog, wombat.SpotSizeModel,
                wombat.BusyIndicatorViewModel, wombat.MessageBoxShower, wombat.SettingsWrapper, instrumentConnection, new FileUtils());
            var shutdownCodes = new List<int>();
            homeMenuViewModel.ForceClose += () => shutdownCodes.Add(0);

            typeof(HomeMenuViewModel).GetMethod("CheckActivation", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(homeMenuViewModel, null);

            Assert.Equal(1, licenceDialog.Launches);
            Assert.Equal(new[] { 0 }, shutdownCodes);
            // The selected instrument is never connected past a closed gate.
            Assert.False(instrumentConnection.IsBusy);
        }

        private class LicenceDialogRecorder : LicenseStatusLauncher
        {
            public int Launches { get; private set; }

            public override void Launch() => Launches++;
        }
    }
}
