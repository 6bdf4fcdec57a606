/*
 * Drives the manual-entry screen on the fixture's formula book: EnterFormula is given the book,
 * the step answers and the colorant amounts; the formula editor view model then applies, adjusts
 * or restores them; and the formula model's displayed item is what the assertions read. Amounts
 * are written as colorant, ounces and shots and shown as "KX 2/24". The constructor enables the
 * book as a paint line before the screen is built, and Dispose disposes only that settings change.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Dalmelor;
using SoldaTix;
using Xunit;

namespace Enterprise.Tests.Dalmelor.FormulaJobs
{
    /// <summary>
    /// Manual entry: a formula entered by colorant amounts on the fixture's formula
    /// book, edited in the formula editor and saved to a customer file.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class ManualEntryTests : IDisposable
    {
        /// <summary>
        /// Answers to the manual-entry steps in order; the first test shows that the last two
        /// become the formula's can size and base.
        /// </summary>
        private static readonly string[] FlatQuartBaseA = { "Interior", "Flat", "Quart", "Base A" };
        private readonly DalmelorFixture _fixture;
        private readonly SettingsChange _settings;
        private readonly NoviceFormulaScreen _screen;

        public ManualEntryTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            // The formula book is one of the store's enabled paint lines.
            _settings = new SettingsChange().Set("ENABLED_PAINT_LINES", new StringCollection { fixture.FormulaBook.Part });
            _screen = new NoviceFormulaScreen(fixture, new ScreenUser()).WithManualEntry();
            _screen.ManualEntryModel.InitializeNavigationMode();
        }

        public void Dispose() => _settings.Dispose();

        [Fact]
        public void AFormulaEnteredByColorantAmountsIsShownAndGoesToTheCustomerFilesToSave()
        {
            // Each tuple is colorant, ounces, shots as typed, so ("KX", "2", "24") is shown as KX
            // 2/24.
            _screen.EnterFormula(DalmelorFixture.FormulaBookName, FlatQuartBaseA, ("KX", "2", "24"), ("YE", "1", "0"));

            var shown = _screen.FormulaModel.DisplayedFormulaColorItem;
            Assert.Equal(new[] { "KX 2/24", "YE 1/0" }, NoviceFormulaScreen.Amounts(shown));
            // One tuple comparison checks can size, base and the paint database part together, so
            // a failure reports all three.
            Assert.Equal(("Quart", "Base A", _fixture.FormulaBook.Part), (shown.CanSize, shown.BaseDisplayName, shown.ColorCollectionItem.PaintDatabasePartNumber));
            Assert.Equal(EGeneratedFormulaType.Manual, shown.GeneratedFormulaType);

            // Save: the formula screen's Save goes to each novice screen's OnSaveFormula, which opens
            // the customer files to save the formula to the customer the user picks next.
            _screen.CustomerFiles.OnSaveFormula(EViewModelHelperSource.Lookup);
            // Saving from the lookup source opens the customer files with formula-code search
            // turned off.
            Assert.True(_screen.CustomerFilesViewModel.CustomerFilesVisible);
            Assert.False(_screen.CustomerFilesViewModel.IsFormulaCodeSearchable);
        }

        [Fact]
        public void RestoreBringsBackTheFirstAppliedFormula()
        {
            _screen.EnterFormula(DalmelorFixture.FormulaBookName, FlatQuartBaseA, ("KX", "2", "24"));
            // The typed amount reaches the displayed formula only through Apply, which then offers
            // Restore.
            _screen.TypeAmounts(("KX", "5", "0"));
            Assert.True(_screen.FormulaEditorViewModel.ApplyButtonVisible);
            _screen.FormulaEditorViewModel.ApplyChangesCommand.Execute(null);
            Assert.Equal(new[] { "KX 5/0" }, NoviceFormulaScreen.Amounts(_screen.FormulaModel.DisplayedFormulaColorItem));
            Assert.True(_screen.FormulaEditorViewModel.RestoreButtonVisible);

            // Restore brings back KX 2/24 from EnterFormula and hides its own button again.
            _screen.FormulaEditorViewModel.RestoreOriginalCommand.Execute(null);

            Assert.Equal(new[] { "KX 2/24" }, NoviceFormulaScreen.Amounts(_screen.FormulaModel.DisplayedFormulaColorItem));
            Assert.False(_screen.FormulaEditorViewModel.RestoreButtonVisible);
        }

        [Theory]
        [InlineData("Lighter", new[] { "KX 1/12", "YE 0/24" })]
        [InlineData("Darker", new[] { "KX 3/36", "YE 1/24" })]
        public void AdjustShadeScalesEveryColorantByThePercentage(string direction, string[] adjusted)
        {
            _screen.EnterFormula(DalmelorFixture.FormulaBookName, FlatQuartBaseA, ("KX", "2", "24"), ("YE", "1", "0"));
            var editor = _screen.FormulaEditorViewModel;
            // The percentage is set as text; at 50 both the lighter and the darker command are
            // enabled.
            editor.PercentageAmount = "50";
            Assert.True(editor.AdjustLighterEnabled && editor.AdjustDarkerEnabled);

            editor.AdjustShade.Execute(direction);
            Assert.True(editor.ApplyButtonVisible);
            editor.ApplyChangesCommand.Execute(null);

            // Worked at 48 shots an ounce: KX 2/24 is 120 shots and YE 1/0 is 48; Lighter by 50 %
            // gives 60 and 24 shots (1/12, 0/24), Darker gives 180 and 72 (3/36, 1/24).
            Assert.Equal(adjusted, NoviceFormulaScreen.Amounts(_screen.FormulaModel.DisplayedFormulaColorItem));
        }

        [Fact]
        public void AdjustShadeCapsAnAmountThatOutgrowsItsBoxAtItsLargestValue()
        {
            _screen.EnterFormula(DalmelorFixture.FormulaBookName, FlatQuartBaseA, ("KX", "9000", "0"));
            var editor = _screen.FormulaEditorViewModel;
            editor.PercentageAmount = "50";

            editor.AdjustShade.Execute("Darker");
            editor.ApplyChangesCommand.Execute(null);

            // Darker by 50 % would turn 9000 oz into 13500; the amount is held at 9998/0 instead,
            // the box's largest value as the test name puts it.
            Assert.Equal(new[] { "KX 9998/0" }, NoviceFormulaScreen.Amounts(_screen.FormulaModel.DisplayedFormulaColorItem));
        }

        [Fact]
        public void ACustomProductAndBaseTypedByTheUserGoToTheFormula()
        {
            var entry = _screen.ManualEntryViewModel;
            // OnSelectedChoiceChanged is called by hand after each index change, as the view would
            // trigger it; the first picks the formula book, the second the last choice, which is
            // the one that shows the custom options.
            entry.SelectedChoiceIndex = entry.Choices.IndexOf(DalmelorFixture.FormulaBookName);
            entry.OnSelectedChoiceChanged();
            entry.SelectedChoiceIndex = entry.Choices.Count - 1;
            entry.OnSelectedChoiceChanged();
            Assert.True(entry.CustomOptionsVisible);

            entry.CustomOption1 = "Exterior";
            entry.CustomBaseName = "Deep Base";
            // The can size is picked by its index in CustomCanSizes, so Gallon must be one of the
            // offered sizes.
            entry.SelectedCustomCanSizeIndex = entry.CustomCanSizes.IndexOf("Gallon");
            entry.CustomDoneCommand.Execute(null);
            Assert.True(entry.EditFormulaVisible);
            _screen.TypeAmounts(("YE", "3", "0"));
            _screen.FormulaEditorViewModel.ApplyChangesCommand.Execute(null);

            var shown = _screen.FormulaModel.DisplayedFormulaColorItem;
            // The typed product and base reach the formula as Option1Value and BaseDisplayName,
            // with IsCustomBase set and the chosen can size.
            Assert.Equal(("Exterior", "Deep Base", true, "Gallon"), (shown.Option1Value, shown.BaseDisplayName, shown.IsCustomBase, shown.CanSize));
            Assert.Equal(new[] { "YE 3/0" }, NoviceFormulaScreen.Amounts(shown));
        }
    }
}
