/*
 * Tests that build ActivationModel and its view models directly. They drive web and manual
 * activation, saving registration details, entering the AUI number, and the virtual instrument.
 * Two tests write machine-wide files through MachineFile, which restores what was there. Tests
 * that replace the static ActivationViewModel.CreateRegistrationLauncher get it back in Dispose,
 * which xUnit calls after each test because it creates a new instance per test. The class shares
 * the ActivationLauncher collection with the other activation test classes, so xUnit runs them one
 * after another instead of in parallel.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using Activation;
using ActivationLauncher;
using ActivationLauncher.ManualActivation;
using ActivationLauncher.Properties;
using ActivationLauncher.RegistrationWindow;
using InstrumentDrivers;
using SoldaTix;
using Xunit;

namespace Enterprise.Tests.ActivationLauncher
{
    /// <summary>
    /// The activation program's jobs through its model and view models, built as App builds them,
    /// on the licence library's stand-in (which refuses) and with no registration server answering.
    /// </summary>
    [Collection("ActivationLauncher")]
    public class ActivationJobTests : IDisposable
    {
        /// <summary>
        /// The AUI test writes this file and reads it back. It lies under the machine-wide
        /// application data folder, so the test wraps it in MachineFile.
        /// </summary>
        internal static readonly string AuiPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "AlraLio", "ColorDesigner", "AUI.txt");
        /// <summary>
        /// Calls UserRegistrationInfo's private static GetSerilizationFile by reflection to get the
        /// registration file path, so the test can back it up and restore it. If that method is
        /// renamed or changed, this static initializer throws and every test in the class fails.
        /// </summary>
        internal static readonly string RegistrationPath = (string)typeof(UserRegistrationInfo).GetMethod("GetSerilizationFile", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        /// <summary>
        /// Captured when xUnit constructs the instance, before any test replaces the hook, so
        /// Dispose can restore the real factory and later tests don't get the confirming launcher.
        /// </summary>
        private readonly Func<IRegistrationLauncher> _originalLauncher = ActivationViewModel.CreateRegistrationLauncher;

        public void Dispose()
        {
            ActivationViewModel.CreateRegistrationLauncher = _originalLauncher;
        }

        /// <summary>
        /// The Theory at the end passes the other product code and type; all other tests use these
        /// Wombat defaults.
        /// </summary>
        internal static ActivationModel CreateModel(string productCode = ActivationStatus.WombatProductCode, EApplicationType applicationType = EApplicationType.Wombat)
        {
            return new ActivationModel(productCode, "Test product", "CBO1", applicationType);
        }

        /// <summary>
        /// Every view model gets the same collaborators: a driver manager over real timer and
        /// settings wrappers, a network check that has already passed so no outside host is
        /// contacted, and the given shower to collect errors.
        /// </summary>
        private static ActivationViewModel CreateViewModel(RecordingShower shower)
        {
            var manager = new InstrumentDriverManager(new CalibrationWaitTimer(), new SettingsWrapper());
            return new ActivationViewModel(CreateModel(), shower, new VerifiedNetwork(), manager);
        }

        /// <summary>
        /// The view model hands the model's WebException to its own error path on the dispatcher
        /// (Dispatcher.Invoke(Action)), which Mono's WindowsBase lacks; so this job is run on the
        /// model underneath.
        /// </summary>
        [Fact]
        public void ActivatingThroughTheWebServiceIsRefusedWhenNoServerAnswers()
        {
            var model = CreateModel();
            var manager = new InstrumentDriverManager(new CalibrationWaitTimer(), new SettingsWrapper());

            // No registration server answers during tests, so the web-service call cannot connect
            // and the model lets the WebException out.
            var error = Assert.Throws<WebException>(() => model.ActivateUsingWebService(model.GetProductCode(), model.GetRegistrationCode(),
                "WMBT-5123-4567-8901-2345", UserRegistrationInfo.Load(), manager));

            Assert.Equal(WebExceptionStatus.ConnectFailure, error.Status);
        }

        [Fact]
        public void ManualActivationWithALicenceKeyIsRefused()
        {
            var shower = new RecordingShower();
            var vm = new ManualActivationViewModel(CreateModel(), shower);
            var closed = false;
            vm.RequestClose += () => closed = true;

            vm.LicenseKey = "1234-5678-9012-3456";
            vm.ActivateCommand.Execute(null);

            // Exactly one error and no close request, so a refused key leaves the dialog open for
            // another try.
            Assert.Equal(new[] { Strings.LicenseKeyInvalidLicenseKey }, shower.Errors);
            Assert.False(closed);
        }

        [Fact]
        public void RegistrationDetailsAreSavedLoadedAndTheirEmailChecked()
        {
            // MachineFile moves any existing registration file aside first, so Load does not see
            // details saved on this machine, and it puts the file back afterwards.
            using (new MachineFile(RegistrationPath))
            {
                var info = UserRegistrationInfo.Load();
                UserRegistrationRules.Fill(info);
                info.Save();

                var loaded = UserRegistrationInfo.Load();
                // The nine text fields must come back exactly as Fill set them; only the date part
                // of PurchaseDate is compared.
                Assert.Equal(new object[] { "Jane", "Doe", "Paints Ltd", "1 Main St", "Springfield", "IL", "62701", "US", "jane@example.com", info.PurchaseDate.Date },
                    new object[] { loaded.FirstName, loaded.LastName, loaded.Company, loaded.Address1, loaded.City, loaded.State, loaded.PostalCode, loaded.Country, loaded.Email, loaded.PurchaseDate.Date });

                // A bad address goes onto the loaded details and reaches the view model through
                // the launcher hook, whose dialog is confirmed unchanged. The command must then
                // stop with the invalid-email message and not stay busy.
                loaded.Email = "jane.example.com";
                ActivationViewModel.CreateRegistrationLauncher = () => new ConfirmingRegistrationLauncher(loaded);
                var shower = new RecordingShower();
                var vm = CreateViewModel(shower);
                vm.ActivateUsingWebService.Execute(null);

                Assert.Equal(new[] { Strings.InvalidEmailAddress }, shower.Errors);
                Assert.False(vm.IsBusy);
            }
        }

        [Fact]
        public void TheVirtualInstrumentGivesItsSerialNumberThroughTheManager()
        {
            // GetSpotDeviceAutoConnection exists only on the concrete class, hence the cast. It
            // picks the virtual instrument before the connect call below.
            IInstrumentDriverManager manager = new InstrumentDriverManager(new CalibrationWaitTimer(), new SettingsWrapper());
            ((InstrumentDriverManager)manager).GetSpotDeviceAutoConnection(InstrumentType.Virtual);

            manager.ConnectForSpotMeasurement();
            var serialNumber = manager.GetInstrumentInformationSerialNumber();
            manager.DisconnectSpotMeasurement();

            Assert.Equal(InstrumentType.Virtual, manager.CurrentInstrumentType);
            Assert.Equal("1234", serialNumber);
        }

        [Fact]
        public void TheAuiNumberIsBuiltSavedAndOfferedAgain()
        {
            using (var aui = new MachineFile(AuiPath))
            {
                var vm = CreateViewModel(new RecordingShower());
                // The four AUI parts are set as a user would type them. BuildAUINumber is private,
                // so it is called by reflection; as the file assertion shows, it also writes the
                // number to AuiPath.
                vm.AUITriple = "123";
                vm.AUIQuad1 = "4567";
                vm.AUIQuad2 = "8901";
                vm.AUIQuad3 = "2345";

                var auiNumber = typeof(ActivationViewModel).GetMethod("BuildAUINumber", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(vm, null);

                // Layout: product code without version, a dash, the AUI product version, then the
                // typed digits with their dashes. For example, code ABC and version 7 give
                // ABC-7123-4567-8901-2345.
                var expected = ActivationStatus.WombatProductCodeNoVersion + "-" + XdbmgrWrapper.WombatAUIProductVersion + "123-4567-8901-2345";
                Assert.Equal(new object[] { expected, expected }, new object[] { auiNumber, File.ReadAllText(aui.Path) });
                // A new view model reads the saved file back and splits it into the same four
                // fields.
                var next = CreateViewModel(new RecordingShower());
                Assert.Equal(new[] { "123", "4567", "8901", "2345" }, new[] { next.AUITriple, next.AUIQuad1, next.AUIQuad2, next.AUIQuad3 });
            }
        }

        [Theory]
        [InlineData(ActivationStatus.WombatProductCode, EApplicationType.Wombat, ActivationStatus.WombatProductCodeNoVersion, XdbmgrWrapper.WombatProductVersion, XdbmgrWrapper.WombatAUIProductVersion)]
        [InlineData(ActivationStatus.WombatLabProductCode, EApplicationType.WombatLab, ActivationStatus.WombatLabProductCodeNoVersion, XdbmgrWrapper.WombatLabProductVersion, XdbmgrWrapper.WombatLabAUIProductVersion)]
        public void ProductVersionsFollowTheApplicationType(string productCode, EApplicationType applicationType, string codeNoVersion, int version, int auiVersion)
        {
            // Each row pairs a product code and application type with the version constants they
            // must yield, so the Wombat and WombatLab values cannot be swapped unnoticed.
            var model = CreateModel(productCode, applicationType);

            Assert.Equal(new object[] { codeNoVersion, version, auiVersion },
                new object[] { model.GetProductCodeNoVersion(), model.GetProductVersion(), model.GetAUIProductVersion() });
        }
    }
}
