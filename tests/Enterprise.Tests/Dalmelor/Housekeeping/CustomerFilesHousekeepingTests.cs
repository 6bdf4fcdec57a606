using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Enterprise.Tests.GalsaRio;
using GalsaRio;
using Dalmelor.Housekeeping;
using Dalmelor.Housekeeping.CustomerFiles;
using GalsaRio.CustomerFiles;
using CustomerFilesData = GalsaRio.CustomerFiles.CustomerFiles;
using SoldaTix.MessageBox;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The customer-files tabs of housekeeping on the CUSTOMER database of the SQL Server stand-in:
    /// maintenance (clear all, delete from a date, repair, compress), options (the server the files
    /// are read from, its connection test), backup and restore, the automatic backup, export to a
    /// tab-delimited file and the merge of another customer database's backup. SMO is the stand-in
    /// of stubs/Smo. Importing an Access file needs Jet, so it does not run here.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class CustomerFilesHousekeepingTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        private readonly SettingsSnapshot _settings = new SettingsSnapshot();
        private readonly RecordingMessageShower _shower = new RecordingMessageShower();
        private readonly RecordingBusyIndicator _busy = new RecordingBusyIndicator();
        private readonly ICustomerFilesDao _dao;
        private readonly string _connectedServer;
        private readonly string _serverName;
        private readonly string _exportFolder = Path.Combine(Path.GetTempPath(), "dalmelor-export-" + Guid.NewGuid().ToString("N"));

        public CustomerFilesHousekeepingTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            _dao = fixture.Wombat.CustomerFilesDao;
            _connectedServer = fixture.Wombat.SettingsWrapper.ConnectedServer;
            _serverName = fixture.Wombat.ManageDatabases.ServerName;
            _dao.ClearAllCustomerFiles();
        }

        public void Dispose()
        {
            _dao.UpdateConnectedServer(_connectedServer);
            _fixture.Wombat.ManageDatabases.ServerName = _serverName;
            _dao.ClearAllCustomerFiles();
            _settings.Dispose();
            if (Directory.Exists(_exportFolder))
            {
                Directory.Delete(_exportFolder, true);
            }
        }

        /// <summary>A customer with one formula of two colorants, saved the given number of days ago.</summary>
        private void AddCustomerWithFormula(string lastName, string phone, string colorName, int daysAgo)
        {
            var files = new CustomerFilesData();
            var color = files.COLOR.NewCOLORRow();
            color.COLORID = Guid.NewGuid();
            color.CUSTOMERID = _dao.AddNewCustomer(lastName, "Pat", phone).CUSTOMERID;
            var units = files.UNITS.NewUNITSRow();
            units.UNITID = Guid.NewGuid();
            units.MAJORTITLE = "oz";
            units.MAJORUNIT = 1;
            units.MINORUNIT = 48;
            var product = files.PRODUCTINFO.NewPRODUCTINFORow();
            product.PRODUCTID = Guid.NewGuid();
            product.UNITID = units.UNITID;
            product.SUPPLIER = "Dalmelor";
            product.USETYPE = "Interior";
            product.PRODLINE = "Flat";
            product.BASE = "Base A";
            var formula = files.FORMULA.NewFORMULARow();
            formula.FORMULAID = Guid.NewGuid();
            formula.COLORID = color.COLORID;
            formula.PRODUCTID = product.PRODUCTID;
            formula.FORMULACODE = lastName.Substring(0, 2).ToUpper() + "1";
            formula.AUTOFORMULACODE = false;
            formula.BASEAMT = 128;
            formula.DATETIME = DateTime.Now.AddDays(-daysAgo);
            formula.COLORNAME = colorName;
            formula.DEFAULTCAN = "Gallon";
            var can = files.CANSIZE.NewCANSIZERow();
            can.PRODUCTID = product.PRODUCTID;
            can.CANSIZE = "Gallon";
            can.BASEAMT = 128;
            var colorants = new[] { ("KX", (short)2), ("YE", (short)1) }.Select(pigment =>
            {
                var colorant = files.COLORANT.NewCOLORANTRow();
                colorant.FORMULAID = formula.FORMULAID;
                colorant.PIGMENTID = pigment.Item1;
                colorant.MAJOR = pigment.Item2;
                colorant.MINOR = 12;
                colorant.SUBMINOR = 0;
                colorant.SUBSUBMINOR = 0;
                return colorant;
            }).ToArray();
            Assert.True(_dao.CreateColorRecord(files, color, formula, new[] { can }, product, units, colorants, new List<CustomerFilesData.REFLECTANCESRow>()));
        }

        private CustomerFilesMaintenanceViewModel MaintenanceTab() =>
            new CustomerFilesMaintenanceViewModel(new CustomerFilesMaintenanceModel(_dao), _fixture.Wombat.ManageDatabases, _shower, _busy, _fixture.Wombat.SettingsWrapper);

        [Fact]
        public void ClearAllEmptiesTheCustomerFilesOnceConfirmed()
        {
            AddCustomerWithFormula("Smith", "555-0101", "Ocean Blue", 3);
            var tab = MaintenanceTab();
            Assert.Equal(string.Format(Strings.CustomerFileInspectInformation, 1, 1), tab.GetCustomerCountInfo());

            _shower.Answer = MessageBoxResult.No;
            tab.ClearAll.Execute(null);
            Assert.Equal(1, _dao.GetCustomerCount());

            _shower.Answer = MessageBoxResult.Yes;
            tab.ClearAll.Execute(null);
            _busy.WaitHidden();

            Assert.Equal(new[] { "Question: " + Strings.ClearAllCustomerFilesMessage }, _shower.Shown.Distinct());
            Assert.Equal((0, 0), (_dao.GetCustomerCount(), _dao.GetFormulaCount()));
        }

        [Fact]
        public void DeleteFromDateRemovesTheFormulasSavedBeforeTheChosenDate()
        {
            AddCustomerWithFormula("Smith", "555-0101", "Ocean Blue", 30);
            AddCustomerWithFormula("Jones", "555-0202", "Sand", 1);
            var tab = MaintenanceTab();
            Assert.True(tab.DeleteFromDateEnabled);

            tab.SelectedDeleteDate = DateTime.Now.AddDays(-7);
            tab.DeleteFromDate.Execute(null);
            _busy.WaitHidden();

            Assert.Equal("Message: " + Strings.CustomerFilesDeletedMessage, _shower.WaitFor(2)[1]);
            Assert.Equal(1, _dao.GetFormulaCount());
            Assert.Single(_dao.GetAllFormulasWithFormulaCode("JO"));
        }

        [Theory]
        [InlineData("", true)]
        [InlineData("127.0.0.1", true)]
        [InlineData("storeserver", false)]
        public void DeletingIsOfferedOnlyForTheFilesOnThisComputer(string server, bool offered)
        {
            var tab = MaintenanceTab();

            _fixture.Wombat.SettingsWrapper.ConnectedServer = server;

            Assert.Equal(offered, tab.DeleteFromDateEnabled);
            Assert.Equal(offered, tab.ClearAllEnabled);
        }

        [Fact]
        public void AServerTypedInTheOptionsIsTheOneTheCustomerFilesAreReadFrom()
        {
            AddCustomerWithFormula("Smith", "555-0101", "Ocean Blue", 3);
            var model = new CustomerFilesOptionsModel(_fixture.Wombat.ManageDatabases, _dao);
            var tab = new CustomerFilesOptionsViewModel(model, _fixture.Wombat.ManageDatabases, _fixture.Wombat.SettingsWrapper, _shower, _busy);

            tab.ManualServerLocation = @"127.0.0.1\";

            Assert.Equal("127.0.0.1", model.GetSelectedServer());
            Assert.Equal("127.0.0.1", _fixture.Wombat.ManageDatabases.ServerName);
            Assert.Equal(1, _dao.GetCustomerCount());

            tab.ManualServerLocation = "";
            Assert.Equal(global::SoldaTix.WombatConstants.LocalHostString, model.GetSelectedServer());
        }

        /// <summary>The import/export tab as the housekeeping screen builds it.</summary>
        private ImportExportViewModel ImportExportTab(ImportExportModel importExportModel)
        {
            var importMessageBox = new ImportMessageBoxViewModel(importExportModel);
            return new ImportExportViewModel(importExportModel, importMessageBox,
                new ImportMessageBoxLauncher(importMessageBox, importExportModel, _fixture.Wombat.SettingsWrapper, _shower),
                _fixture.Wombat.SettingsWrapper, _shower, _busy);
        }

        private BackupRestoreViewModel BackupRestoreTab() =>
            new BackupRestoreViewModel(new BackupRestoreModel(), _fixture.Wombat.ManageDatabases, _fixture.Wombat.SettingsWrapper, _shower, _busy);

        /// <summary>Runs the SQL in the database; returns its first value as a number (0 when there is none).</summary>
        private static int Scalar(string database, string sql) =>
            Convert.ToInt32(TestDatabases.Scalar(SqlConnectionProvider.GetConnectionStringForDatabase(TestDatabases.Application, database), sql) ?? 0);

        /// <summary>
        /// The backup tab writes a backup file of CUSTOMER; restoring it (what the restore tab runs on its
        /// thread; its completion goes through Dispatcher.Invoke, which Mono lacks) brings back the
        /// customer files of that time, reports its progress, and upgrades the restored database.
        /// </summary>
        [Fact]
        public void ARestoredBackupBringsBackTheCustomerFilesOfItsTime()
        {
            AddCustomerWithFormula("Smith", "555-0101", "Ocean Blue", 3);
            // A customer database of an earlier program: no colorant file column (nor the view showing it).
            Scalar("CUSTOMER", "DROP VIEW CustomerFormulaView; ALTER TABLE FORMULA DROP COLUMN COLORANTFILE");
            Directory.CreateDirectory(_exportFolder);
            var tab = BackupRestoreTab();
            tab.SelectedBackupPath = _exportFolder;
            tab.BackupDbCommand.Execute(null);
            Assert.Equal(new[] { "Message: " + Strings.BackupDBSuccess }, _shower.WaitFor(1));
            var backup = Directory.GetFiles(_exportFolder, "CustomerDB-*.cdb").Single();
            _dao.ClearAllCustomerFiles();
            var progress = new List<int>();
            bool? completed = null;
            Exception error = null;

            _fixture.Wombat.ManageDatabases.RestoreDatabase(backup, (sender, e) => progress.Add(e.Percent), ok => completed = ok, e => error = e);

            Assert.Null(error);
            Assert.True(completed);
            Assert.Equal(100, progress.Last());
            Assert.Equal(new[] { "Smith" }, _dao.GetAllCustomers().Select(c => c.LASTNAME));
            Assert.Equal(1, _dao.GetFormulaCount());
            Assert.Equal(1, Scalar("CUSTOMER", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'FORMULA' AND COLUMN_NAME = 'COLORANTFILE'"));
        }

        /// <summary>
        /// Repair (CUSTOMER checked in single-user mode, the other sessions ended first) and compress (CUSTOMER
        /// shrunk), as the maintenance tab runs them on its thread (its messages go through Dispatcher.Invoke,
        /// which Mono lacks): the customer files stay.
        /// </summary>
        [Fact]
        public void RepairAndCompressKeepTheCustomerFiles()
        {
            AddCustomerWithFormula("Smith", "555-0101", "Ocean Blue", 3);

            _fixture.Wombat.ManageDatabases.RepairDatabase();
            _fixture.Wombat.ManageDatabases.CompressDatabase();

            Assert.Equal((1, 1), (_dao.GetCustomerCount(), _dao.GetFormulaCount()));
        }

        [Fact]
        public void TheConnectionTestFindsTheCustomerFilesOnTheServer()
        {
            var tab = new CustomerFilesOptionsViewModel(new CustomerFilesOptionsModel(_fixture.Wombat.ManageDatabases, _dao), _fixture.Wombat.ManageDatabases,
                _fixture.Wombat.SettingsWrapper, _shower, _busy);
            tab.ManualServerLocation = "127.0.0.1";

            tab.ManualServerConnect.Execute("Manual");

            Assert.Equal(new[] { "Message: " + Strings.CustomerDBConnectionSuccessful + " 127.0.0.1" }, _shower.Shown);
            Assert.Equal("127.0.0.1", _fixture.Wombat.SettingsWrapper.ConnectedServer);
        }

        /// <summary>
        /// The backup the start runs when the last one is older than the interval (ActivateBackupAgents,
        /// after the window shows): a backup file of CUSTOMER in the automatic backup folder.
        /// </summary>
        [Fact]
        public void TheAutomaticBackupIsWrittenWhenTheLastOneIsTooOld()
        {
            var settings = new global::CustomerFiles.AutoBackupSettings { LastBackupTime = DateTime.Today.AddDays(-30) };
            settings.Save();
            try
            {
                _fixture.Wombat.ManageDatabases.ActivateBackupAgents(_fixture.Wombat.SettingsWrapper.AutoBackupInterval, _exportFolder);

                var end = DateTime.UtcNow.AddSeconds(30);
                while (!Directory.Exists(_exportFolder) || Directory.GetFiles(_exportFolder, "CustomerDB-*.cdb").Length == 0)
                {
                    Assert.True(DateTime.UtcNow < end, "no automatic backup written");
                    Thread.Sleep(200);
                }
            }
            finally
            {
                settings.Reset();
            }
        }

        /// <summary>
        /// Import of another store's customer database (its backup file), as the import tab's worker runs
        /// it (the tab's progress window is WPF): the backup is restored as a temporary database, its
        /// customers are added to CUSTOMER and the temporary database is dropped.
        /// </summary>
        [Fact]
        public void AnotherCustomerDatabasesBackupIsMergedIntoTheCustomerFiles()
        {
            AddCustomerWithFormula("Smith", "555-0101", "Ocean Blue", 3);
            Directory.CreateDirectory(_exportFolder);
            var file = Path.Combine(_exportFolder, "otherstore.cdb");
            TestDatabases.Recreate("OtherStore", TestDatabases.CustomerTables);
            Scalar("OtherStore", "INSERT INTO CUSTOMER (CUSTOMERID, LASTNAME, FIRSTNAME, PHONENUMBER) VALUES (NEWID(), N'Jones', N'Bob', N'555-0202')");
            Scalar("master", $"BACKUP DATABASE OtherStore TO DISK = N'{file}'; DROP DATABASE OtherStore");

            var totals = DatabaseUtilities.ImportColorDesigner(file);

            Assert.Equal((1, 0), (totals.GetTotalCustomers(), totals.GetTotalFormulas()));
            Assert.Equal(new[] { "Jones", "Smith" }, _dao.GetAllCustomers().Select(c => c.LASTNAME).OrderBy(n => n));
            Assert.Equal(0, Scalar("master", "SELECT COUNT(*) FROM sys.databases WHERE name = 'TempCustomerDatabase'"));
        }

        /// <summary>
        /// A ColoRx file (a 960-byte header, then 480-byte records of name, date, phone and five
        /// colorant lines "colorant ounces") whose formula has a colorant amount that cannot be read:
        /// the formula is not saved without that colorant.
        /// </summary>
        [Fact]
        public void AColoRxFormulaWithAnUnreadableColorantAmountIsNotSavedWithoutIt()
        {
            Directory.CreateDirectory(_exportFolder);
            var file = Path.Combine(_exportFolder, "colorx.dat");
            var record = "Ocean Blue".PadRight(21) + "07-Mar-04".PadRight(19) + "12345".PadRight(40) + "KX 2".PadRight(40) + "YE 1/2".PadRight(40);
            File.WriteAllText(file, new string(' ', 960) + record.PadRight(480));

            var totals = DatabaseUtilities.ConvertColorX(file);

            Assert.Equal(0, totals.GetTotalFormulas());
            Assert.Equal(0, _dao.GetFormulaCount());
        }

        [Fact]
        public void ExportWritesEveryFormulaAsATabDelimitedLine()
        {
            AddCustomerWithFormula("Smith", "555-0101", "Ocean Blue", 3);
            Directory.CreateDirectory(_exportFolder);
            var importExportModel = new ImportExportModel();
            var tab = ImportExportTab(importExportModel);

            tab.SelectedExportPath = _exportFolder;
            Assert.Equal(importExportModel.DefaultExportFileName, tab.SelectedExportFile);
            tab.ExportDbCommand.Execute(null);
            _busy.WaitHidden();

            Assert.Equal(new[] { "Message: " + Strings.ExportDBSuccess }, _shower.WaitFor(1));
            var line = File.ReadAllLines(Path.Combine(_exportFolder, "Export.txt")).Single().Split('\t');
            Assert.Equal(new[] { "555-0101", "Smith", "Pat" }, line.Take(3));
            Assert.Equal(new[] { "Gallon", "128", "Dalmelor", "Interior", "Flat", "Base A", "" }, line.Skip(8).Take(7));
            Assert.Equal(new[] { "KX", "2", "12", "0", "0", "YE", "1", "12", "0", "0" }, line.Skip(15).Take(10));
            Assert.Equal(15 + 7 * 5, line.Length);
        }

        [Fact]
        public void AnExportFolderThatDoesNotExistIsRefused()
        {
            var tab = ImportExportTab(new ImportExportModel());

            tab.SelectedExportPath = _exportFolder;

            Assert.Equal(new[] { "Error: " + Strings.InvalidPath }, _shower.Shown);
            Assert.NotEqual(_exportFolder, tab.SelectedExportPath);
        }
    }
}
