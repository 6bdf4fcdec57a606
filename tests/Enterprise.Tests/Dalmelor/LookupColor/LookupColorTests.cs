/*
 * Drives LookupColorModel through the calls its view model makes, against the fixture's formula
 * book: choose the book's collection, filter its colours, select one, answer each option step,
 * then generate formulas. Search and Choose are the shared steps. Each test gets a fresh model,
 * with InitializeNavigationMode already run by the constructor.
 */
using System;
using System.Linq;
using Dalmelor.LookupColor;
using Xunit;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// Lookup colour: the calls LookupColorViewModel makes on its model (collection list, search,
    /// colour pick, one choice per step, formulas when the last step is answered), on the fixture's
    /// formula book.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class LookupColorTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        private readonly NoviceScreens _screens;
        private readonly LookupColorModel _model;

        public LookupColorTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            _screens = new NoviceScreens(fixture);
            _model = _screens.NewLookupColor();
            _model.InitializeNavigationMode();
        }

        public void Dispose() => _screens.Dispose();

        private void Search(string filter)
        {
            // Single fails the test unless exactly one offered collection has the formula book's
            // part, so every search runs over that book; the filter is applied only after the
            // collection is set.
            _model.SelectedColorCollection = _model.GetListOfColorCollections().Single(c => c.Database.Part == _fixture.FormulaBook.Part);
            _model.SearchColorCollectionItems(filter);
        }

        /// <summary>LookupColorViewModel.OnSelectedChoiceChanged for the choice of that text.</summary>
        private void Choose(string choice)
        {
            // The index is read once, before the choice is set, so the choice goes to the step
            // being shown and the increment then moves on; Assert.Contains fails early if that
            // step does not offer the text.
            var category = _model.CurrentCategoryIndex;
            var choices = _model.GetChoicesForCategory(category);
            Assert.Contains(choice, choices);
            _model.SetSelectedChoiceForOption(category, choice);
            _model.IncrementCurrentCategoryIndex();
        }

        [Fact]
        public void LookingUpAColourGivesItsFormulaScaledForTheChosenCan()
        {
            Search("sand");
            _model.ResetLastSelectedItem();
            _model.SelectFilteredColorCollectionItem(_model.FilteredColorCollectionItems.Single());
            // Moves past the colour step so the first Choose answers the first option step.
            _model.IncrementCurrentCategoryIndex();
            Choose("Interior");
            Choose("Flat");
            Choose("Quart");
            Assert.True(_model.IsCategoryLastOption());
            _model.GeneratedFormulas();
            // Worked at 48 shots an ounce: KX 2 oz 12 shots is 108 shots and YE 1 oz 12 shots is
            // 60; a quart is a quarter of a gallon, so 27 and 15 shots, shown as 0/27 and 0/15.
            _model.UpdatedGeneratedFormulaItems();

            // The book holds Sand Flat for a gallon: KX 2 oz 12 shots, YE 1 oz 12 shots (48 shots an ounce).
            Assert.Equal("Quart, Base A: KX 0/27, YE 0/15", _screens.PickFirstFormula());
        }

        [Theory]
        [InlineData("SAND", "Sand")]
        [InlineData("sn-3", "Snow")]
        [InlineData("", "Ocean Blue,Sand,Snow")]
        public void SearchMatchesNameOrNumberIgnoringCase(string filter, string found)
        {
            // "SAND" finds Sand by name in another case, "sn-3" finds Snow by number, and an empty
            // filter keeps every colour.
            Search(filter);

            Assert.Equal(found, string.Join(",", _model.FilteredColorCollectionItems.Select(c => c.Name)));
        }

        [Fact]
        public void WithoutAPaintDatabaseTheFormulaBookIsOfferedAndItsColourSkipsThePaintLineStep()
        {
            // Only the formula book's part is offered, so Search below finds the same collection.
            Assert.Equal(new[] { _fixture.FormulaBook.Part }, _model.GetListOfColorCollections().Select(c => c.Database.Part));

            Search("snow");
            _model.SelectFilteredColorCollectionItem(_model.FilteredColorCollectionItems.Single());
            _model.IncrementCurrentCategoryIndex();

            Assert.True(_model.IsFormBook);
            Assert.Equal(new[] { "Interior" }, _model.GetChoicesForCategory(_model.CurrentCategoryIndex));
        }
    }
}
