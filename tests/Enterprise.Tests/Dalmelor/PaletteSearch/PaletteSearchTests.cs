using System;
using System.Collections;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using Dalmelor;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.PaletteSearch;
using Dalmelor.Sorting;
using SoldaTix;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// Palette search: the ΔE search PaletteSearchViewModel starts after a measurement, over the
    /// formula book through the colours of its linked fandeck, and its results ordered by each
    /// sorter of ColorCollectionItemSortFactory (as a result list's CustomSort orders them).
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class PaletteSearchTests : IDisposable
    {
        private readonly NoviceScreens _screens;
        private readonly PaletteSearchModel _model;

        public PaletteSearchTests(DalmelorFixture fixture)
        {
            _screens = new NoviceScreens(fixture);
            _model = _screens.NewPaletteSearch();
            _model.InitializeNavigationMode();
        }

        public void Dispose() => _screens.Dispose();

        private void MeasureAndSearch(double reflectancePercent)
        {
            VirtualReading.Measure(_screens.NewMeasurement(_model.OnMeasurementCompleted), reflectancePercent);
            _model.IncrementCurrentCategoryIndex();
            _model.PerformPaletteSearch();
        }

        [Theory]
        [InlineData(ESortOption.DeltaE, "Snow,Sand,Ocean Blue")]
        [InlineData(ESortOption.ProductLineDeltaE, "Snow,Sand,Ocean Blue")]
        [InlineData(ESortOption.Name, "Ocean Blue,Sand,Snow")]
        [InlineData(ESortOption.Number, "Ocean Blue,Sand,Snow")]
        [InlineData(ESortOption.ColorCollection, "Ocean Blue,Sand,Snow")]
        [InlineData(ESortOption.ProductLine, "Ocean Blue,Sand,Snow")]
        public void SearchFindsTheBooksColoursByDeltaEAndEachSorterOrdersThem(ESortOption sortOption, string order)
        {
            // Every colour of the book within reach: a near-white reading (the book's Snow is 90 %).
            _screens.Set("PaletteSearchSearchQualityAcceptable", 100f);
            MeasureAndSearch(92);

            Assert.Equal("Snow,Sand,Ocean Blue", string.Join(",", _model.Results.Select(r => r.Name)));
            Assert.True(_model.Results.Select(r => r.DE).SequenceEqual(_model.Results.Select(r => r.DE).OrderBy(de => de)));
            var sorted = new ArrayList(_model.Results);
            sorted.Sort(new ColorCollectionItemSortFactory().GetSorter(sortOption));
            Assert.Equal(order, string.Join(",", sorted.Cast<IColorCollectionItem>().Select(r => r.Name)));
        }

        /// <summary>Default thresholds: excellent, good and acceptable below 1, 2 and 3 ΔE.</summary>
        [Theory]
        [InlineData(60, "Sand", "PaletteSearchQualityExcellent")]
        [InlineData(58, "Sand", "PaletteSearchQualityGood")]
        [InlineData(45, "", null)]
        public void OnlyColoursWithinTheAcceptableDeltaEAreFoundAndLabelledByQuality(double reflectancePercent, string found, string quality)
        {
            MeasureAndSearch(reflectancePercent);

            Assert.Equal(found, string.Join(",", _model.Results.Select(r => r.Name)));
            if (quality != null)
            {
                Assert.Contains(Strings.ResourceManager.GetString(quality), _model.Results.Single().FormattedDE);
            }
        }

        /// <summary>
        /// A rematched 16-point curve is read under the light and observer the settings choose for
        /// the lighting (D50/2 for daylight, F7/10 for fluorescent): a flat 50 % grey stays neutral.
        /// </summary>
        [Theory]
        [InlineData(EPaletteSearchIllumiantSelection.Daylight, "PaletteSearchDaylightIlluminantObserver", 2)]
        [InlineData(EPaletteSearchIllumiantSelection.Florescent, "PaletteSearchFlorescentIlluminantObserver", 3)]
        public void ASixteenPointRematchIsReadUnderTheLightAndObserverOfTheSettings(EPaletteSearchIllumiantSelection lighting, string setting, int pair)
        {
            _screens.Set("PaletteSearchIlluminant", (int)lighting);
            _screens.Set(setting, pair);

            _model.LoadRematch(new ReflectanceSet(Enumerable.Repeat(50.0, 16).ToArray(), null, null, EGeometry.Geometry045), System.Drawing.Color.Gray, null);

            Assert.Equal(76.07, _model.MeasurementLab.L, 2);
            Assert.Equal(0, _model.MeasurementLab.A, 2);
            Assert.Equal(0, _model.MeasurementLab.B, 2);
        }

        [Fact]
        public void OnlyFormulaBookAndFandeckColoursCanBeChosen()
        {
            var paintLineColour = new ColorCollectionItem { Name = "Sand", ColorCollectionDatabaseType = EDatabaseType.PaintLine };

            Assert.Throws<ApplicationException>(() => _model.SelectFilteredColorCollectionItem(paintLineColour, false));
        }
    }
}
