using System.Linq;
using Dalmelor;
using GalsaRio;
using SoldaTix;
using Xunit;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The start as LoadWombatApplication runs it (its non-WPF part, on DalmelorFixture).
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class StartTests
    {
        private readonly DalmelorFixture _fixture;

        public StartTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void StartJoinsTheSettingsTheInstalledDatabasesAndTheInstrument()
        {
            var wombat = _fixture.Wombat;

            // The data layer reaches the server and login the settings name.
            Assert.Equal("User ID=sa;Password=stand-in", SettingsHelper.ConnectionCredentials);
            Assert.Equal(wombat.CustomerFilesDao.GetAllCustomers().Count, wombat.CustomerFilesDao.GetCustomerCount());
            // Every screen's colour collections come from the installed formula book and fandeck.
            Assert.Equal(new[] { (_fixture.FormulaBook.Part, DalmelorFixture.FormulaBookName), (_fixture.Fandeck.Part, DalmelorFixture.FandeckName) },
                wombat.ColorCollectionFactory.GetAllColorCollectionsUnfilteredUnSorted().Select(c => (c.Part, c.CollectionName)));
            Assert.Equal(DalmelorFixture.Colors.Select(c => c.Name),
                wombat.GalsaRio.GetColorsItemsForColorCollection(_fixture.FormulaBook, "").Select(c => c.Name));
            // The installed databases are those CD.DAT lists, each kind in its list;
            // the fandeck, a Raima one written by an earlier run, was converted by the start.
            var installed = wombat.InstalledDatabasesDao;
            Assert.Equal(new[] { _fixture.PaintLine.Part }, installed.GetPaintLineDatabases().Select(d => d.Part));
            Assert.Equal(new[] { (DalmelorFixture.PaintName, EDatabaseType.Paint) }, installed.GetColorMatchingDatabases().Select(d => (d.Name, d.Type)));
            Assert.Equal(DalmelorFixture.Colors.Select(c => c.Name),
                wombat.GalsaRio.GetColorsItemsForColorCollection(_fixture.Fandeck, "").Select(c => c.Name));
            Assert.Contains(wombat.SettingsWrapper.CurrentlySelectedInstrument, wombat.DriverManager.GetSupportedSpotDevices());
            Assert.Equal(global::Dalmelor.Navigation.ENavigationMode.HomeMenu, _fixture.StartMode);
        }

        /// <summary>
        /// At a later start, an installed formula book that is not yet on schema 2
        /// (a Raima book, no SQL database) is converted by the start's schema check
        /// (VerifyVersion2Schema → SqlSchemaUpdater.UpdateSqlDatabase), and the program finds its
        /// colours in the new database; the fixture's book, on schema 2 already, stays attached.
        /// </summary>
        [Fact]
        public void StartConvertsAnInstalledFormulaBookThatIsNotOnSchema2()
        {
            var part = _fixture.InstallRaimaFormulaBook("Raima Book");
            try
            {
                var wombat = new ApplicationLoader().LoadDatabases(new DalmelorFixture.ProgressRecorder());

                var book = wombat.InstalledDatabasesDao.GetFormulaBookDatabaseForPartNumber(part.PartNumber);
                var galsaRio = wombat.DaoFactory.CreateGalsaRio(true);
                Assert.Equal(new[] { "Sky" }, galsaRio.GetColorsItemsForColorCollection(book, "").Select(c => c.Name));
                Assert.Equal(DalmelorFixture.Colors.Select(c => c.Name), galsaRio.GetColorsItemsForColorCollection(_fixture.FormulaBook, "").Select(c => c.Name));
            }
            finally
            {
                _fixture.Uninstall(part);
            }
        }
    }
}
