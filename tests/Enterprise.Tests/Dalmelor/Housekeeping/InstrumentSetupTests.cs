/*
 * Drives the Instruments tab view model and the calibration dialog's model and view model directly
 * against the fixture's driver manager, settings wrapper and calibration wait timer. Every test
 * builds fresh view models that share this instance's recorders for messages and the busy
 * indicator. Selecting an instrument on the tab saves it into the settings, and connection is
 * reported through the busy indicator, so a test waits for it to be hidden before reading
 * connection state. The calibration tests watch the model's CalibrationSuccess event to know when
 * a step has finished. Settings a test changes are put back by the snapshot taken when the
 * instance is built.
 */
using System;
using System.Linq;
using System.Threading;
using Dalmelor.Housekeeping.Instruments;
using InstrumentDrivers;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The Instruments tab (InstrumentViewModel over InstrumentModel) and the calibration dialog
    /// (what CalibrationLauncher opens: CalibrateInstrumentViewModel over CalibrateInstrumentModel),
    /// on the Virtual instrument of the program's driver manager.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class InstrumentSetupTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        /// <summary>
        /// xUnit builds a new instance for every test, so this snapshot captures the settings just
        /// before each test and Dispose restores them afterwards.
        /// </summary>
        private readonly SettingsSnapshot _settings = new SettingsSnapshot();
        /// <summary>
        /// Fresh recorders per test, so Shown starts empty and the hidden count starts at zero.
        /// </summary>
        private readonly RecordingMessageShower _shower = new RecordingMessageShower();
        private readonly RecordingBusyIndicator _busy = new RecordingBusyIndicator();

        public InstrumentSetupTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
        }

        public void Dispose() => _settings.Dispose();

        /// <summary>
        /// Builds a new tab on every call over the fixture's shared driver manager and settings
        /// wrapper, wired to this instance's recorders.
        /// </summary>
        private InstrumentViewModel InstrumentsTab() =>
            new InstrumentViewModel(new InstrumentModel(_fixture.Wombat.DriverManager), _fixture.Wombat.SettingsWrapper, _shower, _busy);

        [Fact]
        public void SelectingTheVirtualInstrumentConnectsItAndShowsItsCalibrationPlaqueValues()
        {
            // Starts from None so that the later check for Virtual can only pass if selecting on
            // the tab wrote the setting.
            _fixture.Wombat.SettingsWrapper.CurrentlySelectedInstrument = InstrumentType.None;
            var tab = InstrumentsTab();

            tab.CurrentlySelectedInstrument = tab.AvailableInstruments.Single(instrument => instrument.UserDeviceName == "Virtual");
            // Blocks for up to 30 seconds until the indicator has been hidden once. On timeout it
            // returns silently, and the assertions below fail instead.
            _busy.WaitHidden();

            Assert.Empty(_shower.Shown);
            Assert.Equal(InstrumentType.Virtual, _fixture.Wombat.SettingsWrapper.CurrentlySelectedInstrument);
            Assert.Equal(Strings.Connected, tab.InstrumentConnectionStatus);
            Assert.Equal("1234", tab.SerialNumber);
            Assert.True(tab.CalPlaqueValuesCommandVisible);

            tab.CalPlaqueValuesCommand.Execute(null);

            Assert.True(tab.CalPlaqueBorderVisible);
            // Range(0, 31) yields steps 0 to 30, so the expected wavelengths are 400, 410, up to
            // 400 + 10 * 30 = 700. They are compared as strings and in order.
            Assert.Equal(Enumerable.Range(0, 31).Select(step => (400 + 10 * step).ToString()), tab.CalPlaqueList.Select(item => item.Wavelength));
            Assert.All(tab.CalPlaqueList, item => Assert.Equal(95.0, item.Value));
        }

        [Fact]
        public void ChoosingNoInstrumentIsSavedAtOnceWithoutConnecting()
        {
            var tab = InstrumentsTab();

            // The first available entry is the no-instrument choice, as the next assertion shows.
            tab.CurrentlySelectedInstrument = tab.AvailableInstruments.First();

            Assert.Equal(Strings.None, tab.CurrentlySelectedInstrument.UserDeviceName);
            Assert.Equal(InstrumentType.None, _fixture.Wombat.SettingsWrapper.CurrentlySelectedInstrument);
            Assert.False(tab.CalPlaqueValuesCommandVisible);
            // The indicator was never shown, which means no connection was attempted for the
            // no-instrument choice.
            Assert.False(_busy.IsVisible);
        }

        [Fact]
        public void TheCalibrationDialogCalibratesTheVirtualInstrumentWithTheWhiteStep()
        {
            // No instrument is selected here, so the validation below passes only if the restored
            // settings already name the Virtual instrument.
            var model = new CalibrateInstrumentModel(_fixture.Wombat.DriverManager, _fixture.Wombat.SettingsWrapper, _fixture.Wombat.CalibrationWaitTimer);
            Assert.True(model.ValidateConnectionToCurrentlySelectedInstrument());
            var dialog = new CalibrateInstrumentViewModel(model, _shower);
            Assert.True(dialog.WhiteCalButtonEnabled);

            // The event may be raised from another thread, so a reset event lets the test block
            // until it fires.
            var calibrated = new ManualResetEventSlim();
            model.CalibrationSuccess += type => calibrated.Set();

            dialog.CalMeasure.Execute("White");

            // Wait returns false after 30 seconds without the event, and that fails the test.
            Assert.True(calibrated.Wait(TimeSpan.FromSeconds(30)));
            Assert.True(dialog.WhiteCalibrationSuccess);
            Assert.False(dialog.WhiteCalButtonEnabled);
            Assert.Equal(Strings.CalibrationStepDone, dialog.WhiteButtonContent);
            Assert.True(model.CheckForCalibrationError());
            Assert.False(model.IsCalibrationRequired());
            Assert.Empty(_shower.Shown);
            dialog.CalClose.Execute(null);
        }

        [Fact]
        public void WithNoInstrumentSelectedTheCalibrationDialogIsNotOpened()
        {
            _fixture.Wombat.SettingsWrapper.CurrentlySelectedInstrument = InstrumentType.None;
            var model = new CalibrateInstrumentModel(_fixture.Wombat.DriverManager, _fixture.Wombat.SettingsWrapper, _fixture.Wombat.CalibrationWaitTimer);

            // With no instrument selected, validation fails, calibration counts as required, and
            // no plaque cover is reported.
            Assert.False(model.ValidateConnectionToCurrentlySelectedInstrument());
            Assert.True(model.IsCalibrationRequired());
            Assert.False(model.DoesCalPlaqueHaveCover());
        }
    }
}
