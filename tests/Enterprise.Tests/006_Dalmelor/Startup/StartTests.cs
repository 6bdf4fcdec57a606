using System.Linq;
using GalsaRio;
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
            Assert.Contains(wombat.SettingsWrapper.CurrentlySelectedInstrument, wombat.DriverManager.GetSupportedSpotDevices());
            Assert.Equal(global::Dalmelor.Navigation.ENavigationMode.HomeMenu, _fixture.StartMode);
        }
    }
}
