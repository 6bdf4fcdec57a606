/*
 * Tests the housekeeping login and the setup and working options view models against the fixture's
 * settings wrapper. The constructor stores a known housekeeping password before each test, and the
 * snapshot puts the previous one back afterwards. The Login helper repeats the dialog's two checks
 * in order: the view model's check, which reports a refusal through the message recorder, then the
 * model's own check. The options tests write through view model setters and then read the values
 * back from the settings, or from a second wrapper and model, to show the choices reached the
 * stored settings.
 */
using System;
using Dalmelor;
using Dalmelor.Housekeeping;
using Dalmelor.Housekeeping.SetupOptions;
using Dalmelor.Housekeeping.WorkingOptions;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The housekeeping login (LoginLauncher's dialog: the typed password handed to
    /// LoginWindowViewModel, the Unlock button's check, then the launcher's own check) and the setup
    /// and working options tabs, on the program's settings, behind the licence stand-in.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class LoginAndOptionsTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        private readonly SettingsSnapshot _settings = new SettingsSnapshot();
        private readonly RecordingMessageShower _shower = new RecordingMessageShower();

        public LoginAndOptionsTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            // Field initialisers run before this body, so the snapshot already holds the earlier
            // password, and Dispose restores it.
            _fixture.Wombat.SettingsWrapper.HousekeepingPassword = "paint42";
        }

        public void Dispose() => _settings.Dispose();

        /// <summary>What LoginLauncher.Login returns once the user typed a password and pressed Unlock.</summary>
        private bool Login(string typed, out LoginWindowViewModel viewModel)
        {
            var model = new LoginWindowModel(_fixture.Wombat.SettingsWrapper);
            // With exit mode off, the view model shows the housekeeping prompt, which the first
            // test checks.
            viewModel = new LoginWindowViewModel(model, _shower) { IsExitWombatMode = false };
            viewModel.EnteredPassword = typed;
            var dialogResult = viewModel.IsEnteredPasswordValid();
            // The && skips the model's check whenever the view model already refused the password.
            return dialogResult && model.IsEnteredPasswordValid();
        }

        [Fact]
        public void TheHousekeepingPasswordOpensHousekeepingAndAWrongOneIsRefused()
        {
            Assert.True(Login("paint42", out var viewModel));
            Assert.Equal(Strings.HousekeepingLoginMessage, viewModel.PromptText);
            Assert.Empty(_shower.Shown);

            // Only the first letter's case differs, and the password is refused, so the comparison
            // is case sensitive.
            Assert.False(Login("Paint42", out viewModel));
            // The refusal arrives as a titled ShowMessage call, recorded as "Message: title|text".
            Assert.Equal(new[] { "Message: " + Strings.PasswordInvalidTitle + "|" + Strings.PasswordInvalidMessage }, _shower.Shown);
            Assert.True(viewModel.IsPasswordFocused);
        }

        /// <summary>
        /// Each row holds the old password, two new entries and the resource name of the message
        /// expected last. The rows cover a wrong old password, a two-character password that is too
        /// short, entries that differ, and one valid change.
        /// </summary>
        [Theory]
        [InlineData("wrong", "new1", "new1", "InvalidPassword")]
        [InlineData("paint42", "ab", "ab", "PasswordLengthTooShortMessasge")]
        [InlineData("paint42", "abc", "abd", "PasswordsDontMatchMessage")]
        [InlineData("paint42", "abc", "abc", "PasswordChangeSuccessMessage")]
        public void AChangedPasswordNeedsTheOldOneAndTwoEqualEntriesOfThreeCharacters(string old, string new1, string new2, string message)
        {
            // The empty password is refused and records a message. The result is ignored because
            // only the view model is needed.
            Login("", out var viewModel);
            viewModel.ChangeMode();
            Assert.True(viewModel.PasswordChangeVisibility);

            var changed = viewModel.ChangePassword(old, new1, new2);

            // Only the success row is expected to report a change.
            Assert.Equal(message == "PasswordChangeSuccessMessage", changed);
            // The last recorded entry is read because the refused empty login already added one
            // before it.
            Assert.Contains(Strings.ResourceManager.GetString(message), _shower.Shown[_shower.Shown.Count - 1]);
            // After a successful change the first new entry is stored. Otherwise the constructor's
            // password is left as it was.
            Assert.Equal(changed ? new1 : "paint42", _fixture.Wombat.SettingsWrapper.HousekeepingPassword);
        }

        [Fact]
        public void SetupAndWorkingOptionsAreStoredInTheSettingsTheScreensRead()
        {
            var settings = _fixture.Wombat.SettingsWrapper;
            var setup = new SetupOptionsViewModel(new SetupOptionsModel(settings, _fixture.Wombat.ActivationStatus));
            var working = new WorkingOptionsViewModel(new WorkingOptionsModel(settings, _fixture.Wombat.ActivationStatus), _shower);

            // Inverting the current value makes this a real change whatever the starting state.
            setup.CustomerFiles = !settings.CustomerFiles;
            setup.KioskMode = true;
            setup.LanguageSelection = true;
            setup.CustomTitleText = "Main Street Paints";
            working.AllowEditFormulas = true;
            // Casts the enum to the combo index, so this relies on the index order matching the
            // enum values.
            working.SelectedFormulaDisplayIndex = (int)EFormulaViewFormat.Strings;

            // A separate wrapper and model read the values back, which shows they reached the
            // stored settings and are not just held by the first view model.
            var reopened = new SetupOptionsViewModel(new SetupOptionsModel(new SettingsWrapper(), _fixture.Wombat.ActivationStatus));
            Assert.Equal(setup.CustomerFiles, reopened.CustomerFiles);
            Assert.True(reopened.KioskMode);
            Assert.True(settings.LanguageSelection);
            Assert.Equal("Main Street Paints", settings.CustomTitleText);
            Assert.True(settings.AllowEditFormulas);
            Assert.Equal(EFormulaViewFormat.Strings, settings.FormulaViewFormat);
        }

        [Fact]
        public void WithoutALicenceEveryPackageOptionStaysOfferedAndNoneIsForcedOff()
        {
            var settings = _fixture.Wombat.SettingsWrapper;
            // Both are switched on first, so the assertions show that an unlicensed state leaves
            // them on instead of clearing them.
            settings.FormulaCorrection = true;
            settings.AllowCorrectFormulas = true;

            var setup = new SetupOptionsViewModel(new SetupOptionsModel(settings, _fixture.Wombat.ActivationStatus));
            var working = new WorkingOptionsViewModel(new WorkingOptionsModel(settings, _fixture.Wombat.ActivationStatus), _shower);

            Assert.False(_fixture.Wombat.ActivationStatus.IsWombatLicensed());
            Assert.True(setup.ColorHarmonyVisible && setup.ColorMatchVisible && setup.CorrectionVisible && setup.ToolsTipsVisible);
            Assert.True(setup.RetrieveMeasurementsVisible);
            Assert.True(setup.FormulaCorrection);
            Assert.True(working.AllowFormulaCorrectionVisible);
            Assert.True(working.AllowCorrectFormulas);
        }

        [Fact]
        public void TurningMoreFormulasOffAlsoTurnsOffShowingThemAutomatically()
        {
            var working = new WorkingOptionsViewModel(new WorkingOptionsModel(_fixture.Wombat.SettingsWrapper, _fixture.Wombat.ActivationStatus), _shower);
            working.MoreFormulas = true;
            working.MoreFormulasAutomatically = true;

            // Turning MoreFormulas off must also clear the dependent flag, both on the view model
            // and in the stored setting.
            working.MoreFormulas = false;

            Assert.False(working.MoreFormulasAutomatically);
            Assert.False(_fixture.Wombat.SettingsWrapper.MenuShowMoreFormulasAutomatically);
        }
    }
}
