using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using AutoUpdates;
using AutoUpdates.Properties;
using AutoUpdateService;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.Utility;
using VALNEVIK_AutoDBUpdater;
using VALNEVIKDatabasePackager;
using Enterprise.Tests.Shared;
using Xunit;
using DalmelorSettings = Dalmelor.Properties.Settings;

namespace Enterprise.Tests.VALNEVIK_AutoDBUpdater
{
    /// <summary>
    /// Runs the update program's start as MainWindow joins it (App's flags, MainWindowModel, the
    /// AutoUpdates view model) against the update-service stand-in, started here on a free port that
    /// the settings point at. The customer's key sits in the machine key container the program
    /// exports; the countdown reads the main program's user.config, written here. The service offers
    /// paint P 1.1, formula book B 3.0, fandeck F 2.0 and paint line L 1.0 to customer 0 (the CBO
    /// when no CD.DAT lists one).
    /// </summary>
    [Collection(MachineStateCollection.Name)]
    public class UpdaterStartTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "updstart_" + Guid.NewGuid().ToString("N"));
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly AutoUpdateServer _server;
        private readonly string _savedWebService = DalmelorSettings.Default.AutoUpdateWebService;
        private readonly string _savedKeyWebService = DalmelorSettings.Default.AutoUpdateKeyWebService;
        private readonly CultureInfo _savedCulture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo _savedUICulture = Thread.CurrentThread.CurrentUICulture;
        private readonly string _companyFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AlraLio,_Inc");
        private readonly bool _companyFolderExisted;
        private readonly bool _keyExisted = KeyExists();
        private readonly Dictionary<string, byte[]> _savedFiles = new Dictionary<string, byte[]>();

        public UpdaterStartTests()
        {
            var data = Directory.CreateDirectory(Path.Combine(_root, "service")).FullName;
            Directory.CreateDirectory(Path.Combine(data, "customers"));
            new XElement("Catalog", TestServers.Database("Paint", P, "1.1"), TestServers.Database("FormulaBook", B, "3.0"),
                    TestServers.Database("FanDeck", F, "2.0"), TestServers.Database("PaintLine", L, "1.0"))
                .Save(Path.Combine(data, "catalog.xml"));
            // Databases already installed on this machine stay entitled, so none is marked for removal.
            var installed = new MRConfigDao();
            var installedParts = installed.GetColorMatchingDatabases().Concat(installed.GetFormulaBookDatabases())
                .Concat(installed.GetFandeckDatabases()).Concat(installed.GetPaintLineDatabases())
                .Concat(installed.GetScreenSaverDatabases()).Concat(installed.GetLogoDatabases()).Select(db => db.Part);
            new XElement("Customer", Parts.Concat(installedParts).Select(part => new XElement("PartNumber", part)))
                .Save(Path.Combine(data, "customers", "0.xml"));
            // The customer's key pair is made in the machine key container; the service holds its public half.
            using (var container = new RSACryptoServiceProvider(1024, KeyContainer()))
            {
                File.WriteAllText(Path.Combine(data, "customers", "0.key"), container.ToXmlString(false));
            }
            foreach (var part in Parts)
            {
                Directory.CreateDirectory(Path.Combine(data, "MTCHRITE", part));
                File.WriteAllText(Path.Combine(data, "MTCHRITE", part, "colors.dat"), "colors of " + part);
            }
            _server = new AutoUpdateServer(data, TestServers.FreePort());
            _server.Start();
            DalmelorSettings.Default.AutoUpdateWebService = _server.WebServiceUrl;
            DalmelorSettings.Default.AutoUpdateKeyWebService = _server.KeyWebServiceUrl;

            _companyFolderExisted = Directory.Exists(_companyFolder);
            CommandLineFlags.FedInCulture = null;
            CommandLineFlags.IncludeVALNEVIKUpdates = false;
            Save(CdDat);
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_root, true);
            DalmelorSettings.Default.AutoUpdateWebService = _savedWebService;
            DalmelorSettings.Default.AutoUpdateKeyWebService = _savedKeyWebService;
            if (!_keyExisted)
            {
                using (var container = new RSACryptoServiceProvider(KeyContainer()))
                {
                    container.PersistKeyInCsp = false;
                    container.Clear();
                }
            }
            if (!_companyFolderExisted && Directory.Exists(_companyFolder)) Directory.Delete(_companyFolder, true);
            else if (Directory.Exists(UserConfigFolder)) Directory.Delete(UserConfigFolder, true);
            CommandLineFlags.FedInCulture = null;
            CommandLineFlags.IncludeVALNEVIKUpdates = false;
            Thread.CurrentThread.CurrentCulture = _savedCulture;
            Thread.CurrentThread.CurrentUICulture = _savedUICulture;
            foreach (var part in Parts)
            {
                var path = new AuDeployablePart(part, EDatabaseType.Unknown, "", "").GetInstallationPath();
                if (Directory.Exists(path)) Directory.Delete(path, true);
            }
            foreach (var saved in _savedFiles)
            {
                if (saved.Value == null) File.Delete(saved.Key);
                else File.WriteAllBytes(saved.Key, saved.Value);
            }
        }

        private string P => "P" + _tag;
        private string B => "B" + _tag;
        private string F => "F" + _tag;
        private string L => "L" + _tag;
        private string[] Parts => new[] { P, B, F, L };
        private static string CdDat => Path.Combine(new FileUtils().ColorDesignerDatabaseDirectory, "CD.DAT");

        private string UserConfigFolder => Path.Combine(_companyFolder, "ColorDesignerPLUS.exe_Url_" + _tag);

        private static CspParameters KeyContainer()
        {
            return new CspParameters { KeyContainerName = WombatConstants.CDPRSAPPKContainerName, Flags = CspProviderFlags.UseMachineKeyStore };
        }

        private static bool KeyExists()
        {
            var existing = KeyContainer();
            existing.Flags |= CspProviderFlags.UseExistingKey;
            try
            {
                using (new RSACryptoServiceProvider(existing)) return true;
            }
            catch (CryptographicException)
            {
                return false;
            }
        }

        private void Save(string file)
        {
            _savedFiles[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        /// <summary>
        /// The main program's user.config in the folder the updater reads (its version folder is the
        /// main program's file version).
        /// </summary>
        private void WriteUserConfig(params string[] settingLines)
        {
            var version = FileVersionInfo.GetVersionInfo(WombatConstants.ValnevikExePath).FileVersion;
            var folder = Directory.CreateDirectory(Path.Combine(UserConfigFolder, version)).FullName;
            File.WriteAllLines(Path.Combine(folder, "user.config"), new[]
            {
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>", "<configuration>", "    <userSettings>",
                "        <Dalmelor.Properties.Settings>"
            }.Concat(settingLines).Concat(new[] { "        </Dalmelor.Properties.Settings>", "    </userSettings>", "</configuration>" }));
        }

        private static string[] DelaySetting(string value)
        {
            return new[] { "            <setting name=\"AutoUpdateDelayTimer\" serializeAs=\"String\">", "                <value>" + value + "</value>", "            </setting>" };
        }

        /// <summary>
        /// The start of MainWindow_OnLoaded up to the view model.
        /// </summary>
        private static AutoUpdateViewModel Start(MainWindowModel model, out AutoUpdater updater)
        {
            Assert.True(model.CanWebServiceBeReached());
            updater = model.CreateAutoUpdater();
            updater.DetermineDatabaseChanges();
            return model.CreateAutoUpdateViewModel(null);
        }

        [Fact]
        public void Flags_SetCultureAndIncludeSoftwareAndRepairAndTimer()
        {
            var args = new[] { "VALNEVIK_AutoDBUpdater.exe", "/culture=de-DE", "/cdpu", "/repair", "/timerstart" };

            CommandLineFlags.ReadFlags(args);
            var model = new MainWindowModel(args);
            var updater = model.CreateAutoUpdater();

            Assert.Equal("de-DE", CommandLineFlags.FedInCulture.Name);
            Assert.Equal("de-DE", Thread.CurrentThread.CurrentUICulture.Name);
            Assert.True(updater.IncludeVALNEVIKUpdates);
            Assert.True(updater.ForceUpdate);
            Assert.True(model.TimerEnabled);
        }

        [Theory]
        [InlineData("/culture=", false, false, false)]  // no culture after "=": none is set
        [InlineData("/CDPU", true, false, false)]       // /cdpu ignores case
        [InlineData("/cdpu=1", false, false, false)]    // but must be the whole argument
        [InlineData("/Repair", false, false, false)]    // /repair and /timerstart match case
        [InlineData("/TimerStart", false, false, false)]
        public void Flags_Rules(string flag, bool includeSoftware, bool repair, bool timer)
        {
            var args = new[] { "VALNEVIK_AutoDBUpdater.exe", flag };

            CommandLineFlags.ReadFlags(args);
            var model = new MainWindowModel(args);
            var updater = model.CreateAutoUpdater();

            Assert.Null(CommandLineFlags.FedInCulture);
            Assert.Equal(includeSoftware, updater.IncludeVALNEVIKUpdates);
            Assert.Equal(repair, updater.ForceUpdate);
            Assert.Equal(timer, model.TimerEnabled);
        }

        [Fact]
        public void Start_ListsTheDatabasesThatCanBeUpdated()
        {
            Directory.CreateDirectory(UserConfigFolder);  // the main program's settings folder, which the countdown reads

            AutoUpdater updater;
            var viewModel = Start(new MainWindowModel(new[] { "VALNEVIK_AutoDBUpdater.exe" }), out updater);

            Assert.Equal(Parts, viewModel.AvailableUpdatesList.Select(db => db.PartNumber));
            Assert.Equal("4", viewModel.TotalUpdates);
            Assert.Null(viewModel.StatusUpdateText);  // no countdown without /timerstart
        }

        [Fact]
        public void Countdown_FromTheUserSetting_ThenTheUpdateInstallsThePackage()
        {
            WriteUserConfig(DelaySetting("2"));
            var model = new MainWindowModel(new[] { "VALNEVIK_AutoDBUpdater.exe", "/timerstart" });
            AutoUpdater updater;
            var viewModel = Start(model, out updater);
            var shown = new List<string> { viewModel.StatusUpdateText };

            while (model.CountDown())
            {
                shown.Add(viewModel.StatusUpdateText);
            }

            Assert.Equal(new[] { 2, 1, 0 }.Select(seconds => string.Format(Strings.AutoUpdateCountdownTimer, seconds)), shown);

            Install(updater);
            Assert.Equal("colors of " + B, File.ReadAllText(Path.Combine(new AuDeployablePart(B, EDatabaseType.Unknown, "", "").GetInstallationPath(), "colors.dat")));
        }

        /// <summary>
        /// The status dialog's pipeline on the updater a start built.
        /// </summary>
        private static void Install(AutoUpdater updater)
        {
            Assert.True(updater.SendUpdateRequest());
            var watch = Stopwatch.StartNew();
            while (!updater.IsUpdatePackageReady())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "package never ready");
                Thread.Sleep(100);
            }
            Assert.True(updater.Download(new CancellationTokenSource(), CommandLineFlags.FedInCulture).Wait(30000));
            UpdateDetails details;
            Assert.Equal(string.Empty, updater.Install(out details));
        }

        /// <summary>
        /// A start of the program in a run of its own, on the service at the given URLs: the parts
        /// that its update list offers.
        /// </summary>
        private static string[] Offered(string webService, string keyWebService, string[] args)
        {
            DalmelorSettings.Default.AutoUpdateWebService = webService;
            DalmelorSettings.Default.AutoUpdateKeyWebService = keyWebService;
            CommandLineFlags.ReadFlags(args);
            AutoUpdater updater;
            return Start(new MainWindowModel(args), out updater).AvailableUpdatesList.Select(db => db.PartNumber).ToArray();
        }

        /// <summary>
        /// A start with nothing installed installs the paint, formula book, fandeck
        /// and paint line on offer and lists them in CD.DAT; the next start, a run of its own, offers
        /// none of them again, and a start with /repair offers them all again.
        /// </summary>
        [Fact]
        public void Install_TheNextStartOffersNothingAgain_RepairOffersTheInstalledDatabases()
        {
            File.Delete(CdDat);
            Directory.CreateDirectory(UserConfigFolder);
            AutoUpdater updater;
            Start(new MainWindowModel(new[] { "VALNEVIK_AutoDBUpdater.exe" }), out updater);

            Install(updater);

            Assert.Empty(FreshDomain.Run<string[]>(GetType(), nameof(Offered), _server.WebServiceUrl, _server.KeyWebServiceUrl, new[] { "VALNEVIK_AutoDBUpdater.exe" }));
            Assert.Equal(Parts.OrderBy(p => p), FreshDomain.Run<string[]>(GetType(), nameof(Offered), _server.WebServiceUrl, _server.KeyWebServiceUrl,
                new[] { "VALNEVIK_AutoDBUpdater.exe", "/repair" }).OrderBy(p => p));
        }

        [Theory]
        [InlineData("Elsewhere/", true)]  // the server answers 404: it is there
        [InlineData(null, false)]         // nothing listens
        public void WebServiceCheck_WhenTheServiceDoesNotAnswer_Fails(string path, bool reachable)
        {
            if (path == null) _server.Dispose();
            DalmelorSettings.Default.AutoUpdateWebService = new Uri(new Uri(_server.WebServiceUrl), "/" + path).ToString();

            Assert.Equal(reachable, new MainWindowModel(new[] { "VALNEVIK_AutoDBUpdater.exe" }).CanWebServiceBeReached());
        }

        [Theory]
        [InlineData("120", 120)]
        [InlineData("soon", 0)]  // unreadable: the update starts at the first tick
        [InlineData("-", 0)]     // no such setting: the first line is read instead
        [InlineData(null, 301)]  // no user.config of this version: five minutes
        public void Countdown_DelayRules(string value, int expected)
        {
            if (value == null) Directory.CreateDirectory(UserConfigFolder);
            else WriteUserConfig(value == "-" ? new string[0] : DelaySetting(value));

            Assert.Equal(expected, new MainWindowModel(new string[0]).GetUpdateTimer());
        }
    }
}
