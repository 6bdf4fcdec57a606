using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using Dalmelor;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.MeasureColor;
using GalsaRio.CustomerFiles;
using InstrumentDrivers;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.Utility;
using VALNEVIKDatabasePackager;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// Measure colour: a reading of the Virtual instrument taken through the measurement panel's
    /// model, the closest colours found by the palette search it feeds (the Measure button's screen
    /// when searching is on) and the chosen colour's formula; the measurement conditions validator
    /// that the home Measure button runs first.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class MeasureColorTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        private readonly NoviceScreens _screens;

        public MeasureColorTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            _screens = new NoviceScreens(fixture);
        }

        public void Dispose() => _screens.Dispose();

        [Fact]
        public void MeasuringFindsTheClosestColourAndItsFormula()
        {
            var paletteSearch = _screens.NewPaletteSearch();
            paletteSearch.InitializeNavigationMode();

            // A flat 58 % grey: the book's Sand is a flat 60 %.
            VirtualReading.Measure(_screens.NewMeasurement(paletteSearch.OnMeasurementCompleted), 58);
            // PaletteSearchViewModel.OnMeasurementCompleted, then the search it starts.
            paletteSearch.IncrementCurrentCategoryIndex();
            paletteSearch.PerformPaletteSearch();

            var closest = Assert.Single(paletteSearch.Results);
            Assert.Equal(("Sand", "SA-2"), (closest.Name, closest.Number));
            Assert.Contains(Strings.PaletteSearchQualityGood, closest.FormattedDE);
            // OnSelectedColorItemChanged, OnSelectedChoiceChanged for each step, formulas at the last.
            paletteSearch.SelectFilteredColorCollectionItem(closest, false);
            paletteSearch.IncrementCurrentCategoryIndex();
            foreach (var choice in new[] { "Interior", "Gloss", "Gallon" })
            {
                Assert.Contains(choice, paletteSearch.GetChoicesForCategory(paletteSearch.CurrentCategoryIndex));
                paletteSearch.SetSelectedChoiceForOption(paletteSearch.CurrentCategoryIndex, choice);
                paletteSearch.IncrementCurrentCategoryIndex();
            }
            Assert.True(paletteSearch.IsCategoryLastOption());
            paletteSearch.GeneratedFormulas();
            paletteSearch.UpdatedGeneratedFormulaItems();

            Assert.Equal("Gallon, Base B: KX 3/12", _screens.PickFirstFormula());
        }

        [Fact]
        public void WithoutAPaintDatabaseForFormulationAMeasurementOffersNoPaintLine()
        {
            var measureColor = _screens.NewMeasureColor();
            measureColor.InitializeNavigationMode();

            VirtualReading.Measure(_screens.NewMeasurement(measureColor.OnMeasurementCompleted), 58);
            measureColor.IncrementCurrentCategoryIndex();

            Assert.True(measureColor.HasMeasurementData());
            Assert.Equal(1, measureColor.CurrentCategoryIndex);
            Assert.Empty(measureColor.GetChoicesForCategory(1));
        }

        /// <summary>
        /// A rematched 16-point curve gets its LCh under D65/2, as other curves and live readings
        /// do: a flat 50 % grey stays neutral.
        /// </summary>
        [Fact]
        public void ASixteenPointRematchGetsANeutralLChForAGrey()
        {
            var measureColor = _screens.NewMeasureColor();
            measureColor.InitializeNavigationMode();
            IFormulaColorItem shown = null;
            measureColor.SelectedFormulaChanged += formula => shown = formula;

            measureColor.LoadRematch(new ReflectanceSet(Enumerable.Repeat(50.0, 16).ToArray(), null, null, EGeometry.Geometry045), System.Drawing.Color.Gray, null);

            Assert.Equal(76.07, shown.ColorCollectionItem.LCh.L, 2);
            Assert.Equal(0, shown.ColorCollectionItem.LCh.C, 2);
        }

        /// <summary>
        /// Formulation only (no palette search): the instrument must have a paint database of its
        /// geometry; "CFH" paint databases are X-Rite sphere ones, the others 0/45. The paint
        /// database is installed (the only line of CD.DAT) and enabled, and the program's paint line
        /// factory lists it.
        /// </summary>
        [Theory]
        [InlineData("CF703-0001", InstrumentType.Virtual, true)]
        [InlineData("CF703-0001", InstrumentType.VirtualSP, false)]
        [InlineData("CFH703-0001", InstrumentType.VirtualSP, true)]
        [InlineData("CFH703-0001", InstrumentType.Virtual, false)]
        public void FormulationNeedsAPaintDatabaseOfTheInstrumentsGeometry(string paintDatabasePart, InstrumentType instrument, bool accepted)
        {
            var wombat = _fixture.Wombat;
            _screens.Set("FormulaSearchOption", (int)EFormulaSearchOptions.FormulaOnly);
            _screens.Set("ENABLED_PAINT_LINES", new StringCollection { paintDatabasePart });
            var cdDat = Path.Combine(new FileUtils().ColorDesignerDatabaseDirectory, "CD.DAT");
            var installed = File.ReadAllBytes(cdDat);
            new MrUpdate().BuildNewCdDatFile(new List<AuDeployablePart> { new AuDeployablePart(paintDatabasePart, EDatabaseType.Paint, "1.0", "Paint") }, 0);
            // The palette search collections are not consulted when only formulating.
            var validator = new MeasurementConditionsValidator(wombat.SettingsWrapper, null, new PaintLineFactory(new MRConfigDao(), wombat.SettingsWrapper),
                new PaintLineGeometryFilter(wombat.DaoFactory.CreatePaintLineDao()), wombat.ColorCollectionFactory);

            var refusal = Record.Exception(() => validator.VerifyValidColorMatchConfiguration(instrument));
            File.WriteAllBytes(cdDat, installed);

            Assert.Equal(accepted, validator.IsColorMatchConfigurationValid(instrument));
            if (accepted)
            {
                Assert.Null(refusal);
            }
            else
            {
                Assert.Equal(Strings.ColorMatchDatabaseErrorBadGeometry, Assert.IsType<ColorMatchConfigurationException>(refusal).Message);
            }
        }

        [Theory]
        [InlineData(EFormulaSearchOptions.SearchOnly, true, null)]
        [InlineData(EFormulaSearchOptions.SearchOnly, false, "PaletteSearchDatabaseError")]
        [InlineData(EFormulaSearchOptions.FormulaOnly, true, "ColorMatchDatabaseErrorBadGeometry")]
        public void TheProgramsValidatorChecksTheInstalledCollectionsForTheSearchOption(EFormulaSearchOptions option, bool bookEnabled, string refusal)
        {
            _screens.Set("FormulaSearchOption", (int)option);
            if (!bookEnabled)
            {
                _screens.Set("ENABLED_COLOR_COLLECTION_COLORS", new System.Collections.Specialized.StringCollection());
            }

            var error = Record.Exception(() => _fixture.Wombat.MeasurementConditionsValidator.VerifyValidColorMatchConfiguration(InstrumentType.Virtual));

            Assert.Equal(refusal == null ? null : Strings.ResourceManager.GetString(refusal), (error as ColorMatchConfigurationException)?.Message);
        }
    }
}
