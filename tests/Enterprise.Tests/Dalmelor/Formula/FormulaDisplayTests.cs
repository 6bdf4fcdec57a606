using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Dalmelor.Formula;
using Dalmelor.FormulaResults;
using Dalmelor.Housekeeping.FormulaCost;
using Dalmelor.LabelPrinter;
using Enterprise.Tests.GalsaRio;
using EvreRo.Printer;
using GalsaRio;
using MR_PRINTERLib;
using SoldaTix;
using Xunit;

namespace Enterprise.Tests.Dalmelor.FormulaJobs
{
    /// <summary>
    /// Formula display: the formula screen's view, save, custom can size and printed
    /// label, for a formula entered on the manual entry screen (a quart of the fixture's formula
    /// book: KX 2 oz 24 shots, YE 1 oz). The formula screen's view model follows the formula through
    /// ViewModelBase.RunOnDispatcherThread (Dispatcher.Invoke(Action), which Mono lacks), so here it
    /// is used before a formula is chosen or built over one already shown, and the can size and print go through the calls it makes
    /// on FormulaModel (SelectedCanSize, OnApplyCustomCanSize, OnPrint) and the label printer's view
    /// model that LabelPrinterLauncher opens.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class FormulaDisplayTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        private readonly SettingsChange _settings;
        private readonly NoviceFormulaScreen _screen;

        public FormulaDisplayTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            _settings = new SettingsChange()
                .Set("ENABLED_PAINT_LINES", new StringCollection { fixture.FormulaBook.Part })
                .Set("ALLOW_CUSTOM_CAN_SIZES", true)
                .WithLabelPrinter();
            _screen = new NoviceFormulaScreen(fixture, new ScreenUser()).WithManualEntry();
        }

        public void Dispose() => _settings.Dispose();

        private void EnterQuartFormula()
        {
            _screen.ManualEntryModel.InitializeNavigationMode();
            _screen.EnterFormula(DalmelorFixture.FormulaBookName, new[] { "Interior", "Flat", "Quart", "Base A" }, ("KX", "2", "24"), ("YE", "1", "0"));
        }

        [Fact]
        public void TheFormulaScreenChangesViewScalesToACustomCanSizeAndPrintsTheLabel()
        {
            // The formula screen as the program builds it at its start, before any formula.
            var start = new NoviceFormulaScreen(_fixture, _screen.User);
            var formulaView = new FormulaViewModel(start.FormulaModel, _screen.User, _fixture.Wombat.LabelPrinterLauncher, FormulaResultsVisiblityHolder.Instance);
            var columns = formulaView.ColumnViewMode;
            formulaView.ChangeViewCommand.Execute(null);
            Assert.Equal((!columns, columns, !columns), (formulaView.ColumnViewMode, formulaView.StringViewMode, start.FormulaModel.IsColumnViewMode));
            // Save hands the displayed formula to the screens' OnSaveFormula (the customer files: see ManualEntryTests).
            var saveAsked = 0;
            formulaView.SaveFormula += () => saveAsked++;
            formulaView.SaveCommand.Execute(null);
            Assert.Equal(1, saveAsked);

            EnterQuartFormula();
            var model = _screen.FormulaModel;
            Assert.Equal(model.CustomCanSizeString, model.GetAvailableCanSizes(true).Last());
            var custom = new CustomCanSizeVolume(2, ECustomCanSizeUnit.Gallons);
            Assert.True(model.AddCustomCanSize(custom));
            model.ScaleFormulaValuesForCansize(custom.ToString());
            model.DisplayedCanSize = custom.ToString();

            Assert.Contains(custom.ToString(), model.GetAvailableCanSizes(true));
            Assert.Equal(new[] { "KX 20/0", "YE 8/0" }, NoviceFormulaScreen.Amounts(model.DisplayedFormulaColorItem));

            model.VerifyAutoFormulaCode();
            var printed = DymoEL60.Printed.Count;
            var labelPrinter = new LabelPrinterViewModel(new Printer(_fixture.Wombat.CustomerFilesDao), model.DisplayedFormulaColorItem,
                _fixture.Wombat.MessageBoxShower, _fixture.Wombat.SettingsWrapper) { NumLabels = 1 };
            labelPrinter.PrintLabelCommand.Execute(null);

            var canSize = DymoEL60.Printed.Skip(printed).Single().Root.Element("Formula").Element("CanSize");
            Assert.Equal(custom.ToString(), canSize.Element("Name").Value);
            Assert.Equal(new[] { "KX 20", "YE 8" }, canSize.Elements("Pigment").Select(p => p.Attribute("ID").Value + " " + p.Element("MajorAmount").Value));
        }

        [Fact]
        public void TheFormulaScreenBuiltOverAShownFormulaListsItsColorants()
        {
            EnterQuartFormula();

            var formulaView = new FormulaViewModel(_screen.FormulaModel, _screen.User, _fixture.Wombat.LabelPrinterLauncher, FormulaResultsVisiblityHolder.Instance);

            Assert.Equal(new[] { "KX", "YE" }, formulaView.PigmentQuantityList.Select(p => p.PigmentName));
        }

        /// <summary>
        /// Results listed while a gallon of a quart formula is shown (the palette search's mixed
        /// results keep the chosen can size) get the price band of the formula screen, as the list
        /// had when the can size changed: KX 3 and YE 12.5 a unit cost 2.50 a gallon, under 1 a quart.
        /// </summary>
        [Fact]
        public void ResultsListedAfterACanSizeChangeShowThePriceBandOfTheFormulaScreen()
        {
            var costs = new FormulaCostViewModel(_fixture.Wombat.DispenserSetupModel, _fixture.Wombat.MelbeZaDao, _screen.User, _fixture.Wombat.SettingsWrapper);
            try
            {
                costs.AvailablePigments.Single(p => p.PigmentName == "KX").PigmentCost = 3;
                costs.AvailablePigments.Single(p => p.PigmentName == "YE").PigmentCost = 12.5;
                for (var index = 0; index < costs.PriceBands.Count; index++)
                {
                    costs.PriceBands[index].BandId = index < 2 ? "P" + (index + 1) : "";
                    costs.PriceBands[index].MaximumPrice = index == 1 ? "1" : "";
                }
                costs.ApplyPriceBandChanges.Execute(null);
                EnterQuartFormula();
                var model = _screen.FormulaModel;
                var book = (IFormulaColorItem)((ICloneable)model.DisplayedFormulaColorItem).Clone();
                book.GeneratedFormulaType = EGeneratedFormulaType.Lookup;
                var results = _screen.FormulaResultsModel;
                results.OnFormulaResultsUpdated(new List<IFormulaColorItem> { book });
                results.SelectGeneratedFormulaItem(results.GetGeneratedFormulas(true).Single());
                model.ScaleFormulaValuesForCansize("Gallon");
                var shown = model.FormulaCost;
                Assert.Equal(new[] { shown }, results.GetGeneratedFormulas(true).Select(formula => formula.FormulaCost));

                results.OnMixedFormulaResultsUpdated(book, new List<IFormulaColorItem> { book });

                Assert.EndsWith("P2", shown);
                Assert.Equal(new[] { shown, shown }, results.GetOptionalFormulas().Concat(results.GetGeneratedFormulas(true)).Select(formula => formula.FormulaCost));
            }
            finally
            {
                TestDatabases.Execute(SqlConnectionProvider.GetConnectionStringForDatabase(TestDatabases.Application, "MelbeZa"),
                    "DELETE FROM COLORANTCOSTS; DELETE FROM COLORANTSETSETTINGS; DELETE FROM PRICEBANDS");
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheCustomCanSizeEntryIsOfferedOnlyWhenTheSettingAllowsIt(bool allowed)
        {
            using (new SettingsChange().Set("ALLOW_CUSTOM_CAN_SIZES", allowed))
            {
                EnterQuartFormula();
                Assert.Equal(allowed, _screen.FormulaModel.GetAvailableCanSizes(true).Contains(_screen.FormulaModel.CustomCanSizeString));
                Assert.Equal(new[] { "Quart", "Gallon" }, _screen.FormulaModel.GetAvailableCanSizes(false));
            }
        }

        [Fact]
        public void ACustomCanSizeTheFormulaCannotScaleToIsRefused()
        {
            EnterQuartFormula();
            var tooSmall = new CustomCanSizeVolume(0.001, ECustomCanSizeUnit.Gallons);

            Assert.False(_screen.FormulaModel.AddCustomCanSize(tooSmall));
            Assert.DoesNotContain(tooSmall.ToString(), _screen.FormulaModel.GetAvailableCanSizes(true));
        }

        /// <summary>
        /// An edit of one formula of the results (the formula editor's UpdateSelectedFormulaColorItem)
        /// keeps a book formula of the list listed, whatever its delta E, as the first list kept it.
        /// </summary>
        [Fact]
        public void EditingAResultKeepsTheBookFormulaInTheList()
        {
            EnterQuartFormula();
            var book = (IFormulaColorItem)((ICloneable)_screen.FormulaModel.DisplayedFormulaColorItem).Clone();
            book.GeneratedFormulaType = EGeneratedFormulaType.Lookup;
            book.DeltaE = 6;
            var matched = (IFormulaColorItem)((ICloneable)book).Clone();
            matched.GeneratedFormulaType = EGeneratedFormulaType.Formulation;
            matched.DeltaE = 0.5;
            var results = _screen.FormulaResultsModel;
            results.OnFormulaResultsUpdated(new List<IFormulaColorItem> { book, matched });
            Assert.Equal(2, results.GetGeneratedFormulas(true).Count);

            results.SelectGeneratedFormulaItem(results.GetGeneratedFormulas(true).Last());
            results.UpdateSelectedFormulaColorItem(matched);

            Assert.Equal(new[] { 6, 0.5 }, results.GetGeneratedFormulas(true).Select(formula => formula.DeltaE));
        }
    }
}
