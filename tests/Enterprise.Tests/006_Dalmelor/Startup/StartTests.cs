using System.Linq;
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
            // Issue 22, job 2: the installed databases are those CD.DAT lists, each kind in its list;
            // the fandeck, a Raima one written by an earlier run, was converted by the start.
            var installed = wombat.InstalledDatabasesDao;
            Assert.Equal(new[] { _fixture.PaintLine.Part }, installed.GetPaintLineDatabases().Select(d => d.Part));
            Assert.Equal(new[] { (DalmelorFixture.PaintName, EDatabaseType.Paint) }, installed.GetColorMatchingDatabases().Select(d => (d.Name, d.Type)));
            Assert.Equal(DalmelorFixture.Colors.Select(c => c.Name),
                wombat.GalsaRio.GetColorsItemsForColorCollection(_fixture.Fandeck, "").Select(c => c.Name));
            Assert.Contains(wombat.SettingsWrapper.CurrentlySelectedInstrument, wombat.DriverManager.GetSupportedSpotDevices());
            Assert.Equal(global::Dalmelor.Navigation.ENavigationMode.HomeMenu, _fixture.StartMode);
        }
    }
}
