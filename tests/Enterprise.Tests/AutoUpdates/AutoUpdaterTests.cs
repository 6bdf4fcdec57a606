/*
 * Each test gets its own temp folder with a service data folder in it. That folder holds a catalog
 * of four databases, a customer file entitled to P, F and B, the customer's public RSA key, and a
 * colors.dat for each offered part. The installed-database list is an in-memory DAO. The
 * constructor starts the update service on a free port and records CD.DAT and LastUpdate.xml,
 * which the install pipeline overwrites. Dispose deletes the temp folder and any installed part
 * folders and writes those two files back. Part numbers carry a random suffix so their install
 * folders never meet real parts or another run's.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AutoUpdates;
using AutoUpdateService;
using Enterprise.Tests.VALNEVIKDatabasePackager;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.Utility;
using VALNEVIKDatabasePackager;
using Enterprise.Tests.Shared;
using Xunit;

namespace Enterprise.Tests.AutoUpdates
{
    /// <summary>
    /// Drives AutoUpdater as 003 does (installed-databases DAO, service URLs, RSA key) against the
    /// update-service stand-in, started here on a free port over a data folder made here.
    /// Installed here: paint P (1.0, offered 1.1), fandeck F (2.0, offered 2.0), logo L (no longer
    /// entitled); offered but not installed: formula book B.
    /// </summary>
    [Collection(MachineStateCollection.Name)]
    public class AutoUpdaterTests : IDisposable
    {
        /// <summary>
        /// Customer number; it names the customer files and must be the first line of CD.DAT after
        /// an install.
        /// </summary>
        private const uint Cbo = 4711;
        /// <summary>
        /// New for every instance, and xUnit creates one instance per test, so tests never share
        /// service data.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "autest_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Eight hex characters appended to each part letter, as in P3f9a0c12.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// The service gets only the public half (see the .key file), while AutoUpdater gets the
        /// full key pair.
        /// </summary>
        private readonly RSACryptoServiceProvider _rsa = new RSACryptoServiceProvider(2048);
        private readonly AutoUpdateServer _server;
        private readonly InstalledDatabases _dao = new InstalledDatabases();
        /// <summary>
        /// Original bytes per file, or null for a file that did not exist, so Dispose deletes that
        /// file instead of restoring it.
        /// </summary>
        private readonly Dictionary<string, byte[]> _savedFiles = new Dictionary<string, byte[]>();

        public AutoUpdaterTests()
        {
            var data = Directory.CreateDirectory(Path.Combine(_root, "service")).FullName;
            Directory.CreateDirectory(Path.Combine(data, "customers"));
            // L is in the catalog but missing from the customer's part numbers below, which makes
            // it a database to delete.
            new XElement("Catalog",
                new XElement("InstalledVersion", "1234"), new XElement("InstalledPatch", "P3"),
                TestServers.Database("Paint", P, "1.1"), TestServers.Database("FanDeck", F, "2.0"), TestServers.Database("FormulaBook", B, "3.0"), TestServers.Database("Logo", L, "1.0"))
                .Save(Path.Combine(data, "catalog.xml"));
            new XElement("Customer", new XElement("CustomerName", "Paint store"),
                    new XElement("PartNumber", P), new XElement("PartNumber", F), new XElement("PartNumber", B))
                .Save(Path.Combine(data, "customers", Cbo + ".xml"));
            File.WriteAllText(Path.Combine(data, "customers", Cbo + ".key"), _rsa.ToXmlString(false));
            foreach (var part in new[] { P, F, B })
            {
                // Package content per offered part; the preparation-failure test deletes B's
                // folder so the package cannot be built.
                Directory.CreateDirectory(Path.Combine(data, "MTCHRITE", part));
                File.WriteAllText(Path.Combine(data, "MTCHRITE", part, "colors.dat"), "colors of " + part);
            }

            _dao.Add(new Database("paint", "", P, "1.0", EDatabaseType.ColorMatchingDB));
            _dao.Add(new Database("fandeck", "", F, "2.0", EDatabaseType.Fandeck));
            _dao.Add(new Database("logo", "", L, "1.0", EDatabaseType.Logo));
            // L gets a real install folder so the pipeline test can check that it is removed.
            Directory.CreateDirectory(InstallPath(L));

            _server = new AutoUpdateServer(data, TestServers.FreePort());
            _server.Start();
            // CD.DAT's path comes from FileUtils, the same place the pipeline test later reads it.
            Save(Path.Combine(new FileUtils().ColorDesignerDatabaseDirectory, "CD.DAT"));
            Save(Path.Combine(WombatConstants.ValnevikPersistDirectory, "LastUpdate.xml"));
        }

        public void Dispose()
        {
            _server.Dispose();
            Directory.Delete(_root, true);
            foreach (var part in new[] { P, F, B, L })
            {
                // Install folders lie outside the temp root, so each part's folder is removed
                // separately.
                if (Directory.Exists(InstallPath(part))) Directory.Delete(InstallPath(part), true);
            }
            foreach (var saved in _savedFiles)
            {
                if (saved.Value == null) File.Delete(saved.Key);
                else File.WriteAllBytes(saved.Key, saved.Value);
            }
        }

        private string P => "P" + _tag;
        private string F => "F" + _tag;
        private string B => "B" + _tag;
        private string L => "L" + _tag;

        private static string InstallPath(string part)
        {
            // Builds a deployable part only to ask where a part number installs; the Unknown type
            // and empty strings are filler.
            return new AuDeployablePart(part, EDatabaseType.Unknown, "", "").GetInstallationPath();
        }

        private void Save(string file)
        {
            _savedFiles[file] = File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        private AutoUpdater CreateUpdater(bool forceUpdate = false)
        {
            var updater = new AutoUpdater(_dao, _server.WebServiceUrl, _rsa.ToXmlString(true), _server.KeyWebServiceUrl, true)
            {
                ForceUpdate = forceUpdate
            };
            // Runs before the updater is returned, since every test reads the lists it fills or
            // sends the request built from them.
            updater.DetermineDatabaseChanges();
            return updater;
        }

        private static void WaitUntilReady(AutoUpdater updater)
        {
            var watch = Stopwatch.StartNew();
            // Polls every 100 ms for up to 30 s. An exception from IsUpdatePackageReady passes
            // straight out of the loop, which the preparation-failure test relies on.
            while (!updater.IsUpdatePackageReady())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30), "package never ready");
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// The check is order-sensitive, and the expected order follows the catalog's P, F, B.
        /// </summary>
        [Theory]
        [InlineData(false, "P,B")]
        [InlineData(true, "P,F,B")]  // repair: the current fandeck is installed again
        public void DetermineDatabaseChanges_OffersNewerEntitledDatabasesAndRemovesTheOthers(bool forceUpdate, string expected)
        {
            var updater = CreateUpdater(forceUpdate);

            Assert.Equal(expected.Split(',').Select(letter => letter + _tag), updater.AvailableUpdates.Select(db => db.PartNumber));
            Assert.Equal(expected.Split(',').Length, updater.TotalUpdates);
            Assert.Contains(L, updater.DatabasesToDeleteString);
            Assert.True(updater.IsUpdateAvailable());
        }

        [Fact]
        public void Pipeline_InstallsThePackageRemovesTheDroppedDatabaseAndStoresTheList()
        {
            var updater = CreateUpdater();
            var reported = new List<string>();
            // PackageUpdate names each part as it is installed; F is absent because it was not
            // offered.
            updater.PackageUpdate += (sender, e) => reported.Add(e.PartNumber);

            // Runs the whole sequence in order: request, wait for the service to build the
            // package, download, install, then store the list.
            Assert.True(updater.SendUpdateRequest());
            WaitUntilReady(updater);
            // Wait returns false on timeout, which fails this assertion instead of hanging the
            // test.
            Assert.True(updater.Download(new CancellationTokenSource(), CultureInfo.InvariantCulture).Wait(30000));
            UpdateDetails details;
            var message = updater.Install(out details);
            updater.StoreUpdatedDatabases();

            // Success shows as an empty message and no details.
            Assert.Equal(string.Empty, message);
            Assert.Null(details);
            Assert.Equal(new[] { P, B }, reported);
            Assert.Equal("colors of " + B, File.ReadAllText(Path.Combine(InstallPath(B), "colors.dat")));
            Assert.False(Directory.Exists(InstallPath(L)));
            var cdDat = File.ReadAllLines(Path.Combine(new FileUtils().ColorDesignerDatabaseDirectory, "CD.DAT"));
            Assert.Equal(Cbo.ToString(), cdDat[0]);
            // After the CBO line, each line's second '|' field is a part number, and the expected
            // order is F, P, B.
            Assert.Equal(new[] { F, P, B }, cdDat.Skip(1).Select(line => line.Split('|')[1]));
            var lastUpdate = new LastUpdateListViewModel(File.ReadAllText(Path.Combine(WombatConstants.ValnevikPersistDirectory, "LastUpdate.xml")));
            // Only what this run installed is listed, as type name and version; F was not touched
            // and does not appear.
            Assert.Equal(new[] { "Paint Database 1.1", "Formula Book 3.0" }, lastUpdate.UpdatesList.Select(db => db.DBTypeName + " " + db.Version));
        }

        [Fact]
        public void Download_Cancelled_EndsCancelledAndKeepsNoPackage()
        {
            var updater = CreateUpdater();
            updater.SendUpdateRequest();
            WaitUntilReady(updater);
            var cancellation = new CancellationTokenSource();
            // Cancels at the first progress report, so the download is cut off after it has
            // started.
            updater.DownloadProgressChanged += (sender, e) => cancellation.Cancel();

            var download = updater.Download(cancellation, CultureInfo.InvariantCulture);

            // Waiting on a cancelled task throws AggregateException, and the task then reports
            // IsCanceled.
            Assert.Throws<AggregateException>(() => download.Wait(30000));
            Assert.True(download.IsCanceled);
            // No partial package may be left in the temp folder under the updater's download file
            // pattern.
            Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "VALNEVIKAutoUpdate_*.zip"));
        }

        [Fact]
        public void IsUpdatePackageReady_WhenTheServiceCannotPrepareThePackage_Throws()
        {
            var updater = CreateUpdater();
            // Deleting B's content after the changes are determined leaves B offered but
            // impossible to package.
            Directory.Delete(Path.Combine(_root, "service", "MTCHRITE", B), true);

            Assert.True(updater.SendUpdateRequest());

            // The exception comes from IsUpdatePackageReady inside the wait loop.
            Assert.Throws<PackagePreparationException>(() => WaitUntilReady(updater));
        }

        [Fact]
        public void SendUpdateRequest_WhenTheServiceIsDown_ReturnsNull()
        {
            var updater = CreateUpdater();
            // The server stops after the updater is built, so only the request itself finds no
            // listener, and the updater reports that as null rather than throwing.
            _server.Dispose();

            Assert.Null(updater.SendUpdateRequest());
        }

        /// <summary>
        /// In-memory DAO: the per-type lists filter the stored databases, CboNumber returns the
        /// test's customer number, and every per-part lookup throws NotSupportedException, so any
        /// updater call to one fails these tests.
        /// </summary>
        private class InstalledDatabases : List<IDatabase>, IInstalledDatabasesDao
        {
            private IList<IDatabase> OfType(EDatabaseType type) => this.Where(db => db.Type == type).ToList();
            public IList<IDatabase> GetFandeckDatabases() => OfType(EDatabaseType.Fandeck);
            public IList<IDatabase> GetFormulaBookDatabases() => OfType(EDatabaseType.FormulaBook);
            public IList<IDatabase> GetColorMatchingDatabases() => OfType(EDatabaseType.ColorMatchingDB);
            public IList<IDatabase> GetScreenSaverDatabases() => OfType(EDatabaseType.ScreenSaver);
            public IList<IDatabase> GetLogoDatabases() => OfType(EDatabaseType.Logo);
            public IList<IDatabase> GetPaintLineDatabases() => OfType(EDatabaseType.PaintLine);
            public IDatabase GetFandeckDatabaseForPartNumber(string partNumber) => throw new NotSupportedException();
            public IDatabase GetFormulaBookDatabaseForPartNumber(string partNumber) => throw new NotSupportedException();
            public IDatabase GetPaintDatabaseForPartNumber(string partNumber) => throw new NotSupportedException();
            public IDatabase GetPaintLineDatabasesForPartNumber(string partNumber) => throw new NotSupportedException();
            public bool HasPaintDatabaseForPartNumber(string partNumber) => throw new NotSupportedException();
            public IDatabase GetScreenSaverDatabaseForPartNumber(string partNumber) => throw new NotSupportedException();
            public IDatabase GetLogoDatabaseForPartNumber(string partNumber) => throw new NotSupportedException();
            public uint CboNumber => Cbo;
            public string GetNameForPartNumber(string partNumber) => throw new NotSupportedException();
        }
    }
}
