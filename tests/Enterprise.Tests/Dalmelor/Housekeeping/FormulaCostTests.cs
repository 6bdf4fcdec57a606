/*
 * Tests the formula cost tab over the fixture's colorant sets and the MelbeZa tables
 * COLORANTCOSTS, COLORANTSETSETTINGS and PRICEBANDS. The tables are emptied before and after each
 * test. The formula book's paint line is added to EnabledPaintLines, and a SettingsSnapshot
 * created with the instance is disposed at the end. Each test builds the view model with CostTab,
 * enters values as the grid would, runs the apply command, and checks both what the shower
 * recorded and what a fresh read from MelbeZa returns.
 */
using System;
using System.Linq;
using Dalmelor.Housekeeping.FormulaCost;
using Enterprise.Tests.GalsaRio;
using GalsaRio;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The formula cost tab (FormulaCostViewModel over the dispenser setup model's colorant sets and
    /// the MelbeZa database on the SQL Server stand-in): colorant costs of the formula book's
    /// colorant set and the twelve price bands.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class FormulaCostTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        /// <summary>
        /// A field initializer, so the snapshot is taken before the constructor changes
        /// EnabledPaintLines.
        /// </summary>
        private readonly SettingsSnapshot _settings = new SettingsSnapshot();
        private readonly RecordingMessageShower _shower = new RecordingMessageShower();

        public FormulaCostTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            // Clears first, so every test starts from empty tables even if an earlier run left
            // rows behind.
            ClearCosts();
            // The formula book's paint line enabled, as the colour collections tab saves it.
            _fixture.Wombat.SettingsWrapper.EnabledPaintLines.Add(_fixture.FormulaBook.Part);
        }

        public void Dispose()
        {
            ClearCosts();
            _settings.Dispose();
        }

        /// <summary>No costs or price bands in MelbeZa, so that other tests' formulas cost nothing.</summary>
        private static void ClearCosts() =>
            TestDatabases.Execute(SqlConnectionProvider.GetConnectionStringForDatabase(TestDatabases.Application, "MelbeZa"),
                "DELETE FROM COLORANTCOSTS; DELETE FROM COLORANTSETSETTINGS; DELETE FROM PRICEBANDS");

        /// <summary>
        /// Builds a new view model on every call. The first test uses this to read the saved cost
        /// back rather than trust the open tab.
        /// </summary>
        private FormulaCostViewModel CostTab() =>
            new FormulaCostViewModel(_fixture.Wombat.DispenserSetupModel, _fixture.Wombat.MelbeZaDao, _shower, _fixture.Wombat.SettingsWrapper);

        /// <summary>Enters the band ids and maximum prices (band 1 has no maximum) the way the grid does, the others blank.</summary>
        private static void EnterBands(FormulaCostViewModel tab, params (string Id, string Maximum)[] bands)
        {
            // All twelve rows are written, and rows past the end of bands get an empty id and
            // maximum. So EnterBands(tab, ("P1", ""), ("P2", "40")) leaves rows 3 to 12 blank.
            for (var index = 0; index < tab.PriceBands.Count; index++)
            {
                tab.PriceBands[index].BandId = index < bands.Length ? bands[index].Id : "";
                tab.PriceBands[index].MaximumPrice = index < bands.Length ? bands[index].Maximum : "";
            }
        }

        [Fact]
        public void AColorantCostAndThePriceBandsAreSavedToMelbeZa()
        {
            var tab = CostTab();
            Assert.Equal($"{DalmelorFixture.FormulaBookName} ({_fixture.FormulaBook.Part})", tab.SelectedColorantSetItem.Name);
            Assert.Equal(new[] { "KX", "YE" }, tab.AvailablePigments.Select(pigment => pigment.PigmentName));
            Assert.Equal(12, tab.PriceBands.Count);

            tab.AvailablePigments.Single(pigment => pigment.PigmentName == "YE").PigmentCost = 12.5;
            EnterBands(tab, ("P1", ""), ("P2", "40"), ("P3", "25.5"));
            Assert.True(tab.ApplyButtonVisible);
            tab.ApplyPriceBandChanges.Execute(null);

            Assert.Empty(_shower.Shown);
            Assert.False(tab.SaveWarningVisible);
            var reopened = CostTab();
            Assert.Equal(12.5, reopened.AvailablePigments.Single(pigment => pigment.PigmentName == "YE").PigmentCost);
            var saved = _fixture.Wombat.MelbeZaDao.GetPriceBands();
            // All twelve bands are stored, the blank ones included.
            Assert.Equal(12, saved.Count);
            // P1's blank maximum reads back as 0.0. The bands are ordered by BandNum before the
            // first three are compared.
            Assert.Equal(new[] { ("P1", 0.0), ("P2", 40.0), ("P3", 25.5) },
                saved.OrderBy(band => band.BandNum).Take(3).Select(band => (band.BandId, band.MaximumPrice)));
        }

        [Theory]
        [InlineData("PriceBandsMissingInfo", "P1", "", "P2", "")]
        [InlineData("PriceBandsSequence", "P1", "", "P2", "10", "P3", "20")]
        [InlineData("PriceBandsLastMissing", "", "", "P2", "10")]
        [InlineData("duplicate", "P1", "", "p1", "10")]
        public void PriceBandsNeedUniqueIdsAFallingMaximumAndTheOpenEndedFirstBand(string refusal, params string[] entries)
        {
            var tab = CostTab();
            // A valid pair is saved first. After the refusal, S1 and S2 must still be the first
            // two stored bands, which shows the refused entry was not written.
            EnterBands(tab, ("S1", ""), ("S2", "9"));
            tab.ApplyPriceBandChanges.Execute(null);
            Assert.Empty(_shower.Shown);

            // entries are read in pairs, id then maximum: "P1", "", "P2", "10" becomes ("P1", "")
            // and ("P2", "10").
            EnterBands(tab, Enumerable.Range(0, entries.Length / 2).Select(index => (entries[2 * index], entries[2 * index + 1])).ToArray());
            tab.ApplyPriceBandChanges.Execute(null);

            var warning = Assert.Single(_shower.Shown);
            // The duplicate case is matched on its text, and the other cases on their resource
            // string. The duplicate data gives "P1" and "p1", so ids that differ only in case are
            // expected to count as duplicates.
            Assert.Contains(refusal == "duplicate" ? "duplicate Band ID" : Strings.ResourceManager.GetString(refusal), warning);
            Assert.True(tab.SaveWarningVisible);
            Assert.Equal(new[] { "S1", "S2" }, _fixture.Wombat.MelbeZaDao.GetPriceBands().OrderBy(band => band.BandNum).Take(2).Select(band => band.BandId));
        }
    }
}
