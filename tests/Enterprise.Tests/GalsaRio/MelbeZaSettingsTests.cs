/*
 * These tests run a MelbeZa data-access object against a database whose tables are recreated for
 * each test, because xUnit builds a new instance of the class for every test. They write
 * colorants, price bands, harmony enable states and colorant set settings, then read them back to
 * check that a later write for the same key replaces the earlier row. The settings-updated event
 * is recorded along the way. The last test feeds these rows to FormulaCostCalc and checks the cost
 * and the text it is shown as.
 */
using System.Collections.Generic;
using System.Linq;
using EvreRo.Formulation;
using GalsaRio.MelbeZa;
using SoldaTix;
using Xunit;

namespace Enterprise.Tests.GalsaRio
{
    /// <summary>
    /// Colorant costs, colorant set settings, price bands and color harmony settings in the MelbeZa
    /// database of the SQL Server stand-in, and formula costs worked out from them.
    /// </summary>
    [Collection("SqlServer")]
    public class MelbeZaSettingsTests
    {
        private readonly IMelbeZaDao _dao;
        /// <summary>
        /// Holds the setting name of every event the DAO raises, repeats included; the first test
        /// removes the repeats before comparing.
        /// </summary>
        private readonly List<string> _updates = new List<string>();

        public MelbeZaSettingsTests()
        {
            TestDatabases.UseServer();
            // Tables are recreated before the DAO is made, so each test starts with no colorants,
            // bands or settings.
            TestDatabases.Recreate("MelbeZa", TestDatabases.MelbeZaTables);
            _dao = MelbeZaDaoFactory.CreateMelbeZaDao();
            // Only the setting name is kept, and the value is ignored, so tests can check which
            // kinds of setting were written.
            _dao.MelbezaSettingsUpdated += (setting, value) => _updates.Add(setting);
        }

        [Fact]
        public void SettingsAreAddedThenUpdatedAndReadBack()
        {
            foreach (var (cost, available) in new[] { (2.5, true), (3.0, false) })
            {
                _dao.UpdateColorant(new DisplayPigment { PigmentName = "KX", ColorantSetName = "Set 1", DatabasePart = "P1", DatabaseVersion = "1", PigmentCost = cost, IsAvailableForFormulation = available });
            }
            // Both bands use band number 1, so B with a maximum of 20 replaces A.
            _dao.UpdatePriceBand(new PriceBand(1, "A", 10));
            _dao.UpdatePriceBand(new PriceBand(1, "B", 20));
            // Triad is enabled and then disabled, and Complement is enabled: the disabled list
            // holds only Triad, while the harmony list holds both.
            _dao.UpdateHarmonyEnableState("Triad", true);
            _dao.UpdateHarmonyEnableState("Triad", false);
            _dao.UpdateHarmonyEnableState("Complement", true);
            _dao.UpdateColorantSetSetting(new ColorantSetSettings { ColorantSetName = "Set 1", CanVolumeUnit = "Quarts", CurrencyCode = "USD" });

            var colorant = _dao.GetColorantCosts().Single();
            Assert.Equal(("KX", 3.0, false), (colorant.PigmentName, colorant.PigmentCost, colorant.IsAvailableForFormulation));
            var band = _dao.GetPriceBands().Single();
            Assert.Equal((1, "B", 20.0), (band.BandNum, band.BandId, band.MaximumPrice));
            Assert.Equal(new[] { "Triad" }, _dao.GetDisabledHarmonyList());
            Assert.Equal(2, _dao.GetHarmonyList().Count);
            Assert.Equal(("Quarts", "USD"), (_dao.GetColorantSetSettings("Set 1").CanVolumeUnit, _dao.GetColorantSetSettings("Set 1").CurrencyCode));
            // Distinct drops repeated events, and ordinal order makes the check independent of the
            // order the events were raised in.
            Assert.Equal(new[] { "ColorHarmonySettings", "Colorant", "ColorantSetSettings", "PriceBand" }, _updates.Distinct().OrderBy(u => u, System.StringComparer.Ordinal));
        }

        /// <summary>
        /// A named set's cost is changed from another database part that uses the set; a cost with
        /// no set is changed for its own part and version only.
        /// </summary>
        [Fact]
        public void ColorantCostUpdateChangesTheRowOfItsSetOrOfItsPartAndVersion()
        {
            // Trace: Set 1's row from P1 gets cost 3 from the P2 write and keeps part P1. Unnamed
            // P3/1 goes from 4 to 6, and P3/2 stays 5, leaving three rows.
            foreach (var (set, part, version, cost) in new[] { ("Set 1", "P1", "1", 2.0), ("Set 1", "P2", "1", 3.0), ("", "P3", "1", 4.0), ("", "P3", "2", 5.0), ("", "P3", "1", 6.0) })
            {
                _dao.UpdateColorant(new DisplayPigment { PigmentName = "KX", ColorantSetName = set, DatabasePart = part, DatabaseVersion = version, PigmentCost = cost, IsAvailableForFormulation = true });
            }

            // An empty set name gives a leading "/", which sorts ordinally before "S".
            Assert.Equal(new[] { "/P3/1 6", "/P3/2 5", "Set 1/P1/1 3" },
                _dao.GetColorantCosts().Select(c => $"{c.ColorantSetName}/{c.DatabasePart}/{c.DatabaseVersion} {c.PigmentCost}").OrderBy(c => c, System.StringComparer.Ordinal));
        }

        [Theory]
        [InlineData(false, "Cost 1.00 USD")]
        [InlineData(true, "Band B")]
        public void FormulaCostComesFromColorantCostsAndShowsAsPriceBandWhenThereAreBands(bool withPriceBands, string expected)
        {
            var database = new Database("Paint", "/nonexistent", "P1", "1", EDatabaseType.ColorMatchingDB);
            _dao.UpdateColorant(new DisplayPigment { PigmentName = "KX", ColorantSetName = "", DatabasePart = "P1", DatabaseVersion = "1", PigmentCost = 2.0, IsAvailableForFormulation = true });
            // This row supplies the USD seen in the unbanded cost text.
            _dao.UpdateColorantSetSetting(new ColorantSetSettings { ColorantSetName = "Paint (P1)", CanVolumeUnit = "Quarts", CurrencyCode = "USD" });
            if (withPriceBands)
            {
                // The cost of 1.0 is above A's maximum of 0.5 and within B's 2.0, so it shows as
                // "Band B".
                _dao.UpdatePriceBand(new PriceBand(1, "A", 0.5));
                _dao.UpdatePriceBand(new PriceBand(2, "B", 2.0));
            }
            // Sixteen ounces is half a US quart, so at the colorant cost of 2.0 the expected
            // formula cost is 1.0.
            var pigments = new List<IPigmentQuantity> { new PigmentQuantity { PigmentName = "KX", MajorAmount = 16, Delimiters = new Delimiters(new DelimiterUnit("oz", 1, "", ""), null, null, null, "", "", "P1", "1") } };
            var calculator = new FormulaCostCalc(_dao);

            var cost = calculator.Calculate(database, pigments, "Quarts", 1.0);

            // Compared to six decimal places.
            Assert.Equal(1.0, cost, 6);
            Assert.Equal(expected, calculator.GetCostString(database, cost, 1.0, "Cost", "Band"));
        }
    }
}
