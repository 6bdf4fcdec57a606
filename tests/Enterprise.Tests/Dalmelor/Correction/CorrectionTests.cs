using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using Dalmelor.Correction;
using Dalmelor.LookupColor;
using Dalmelor.Measurement;
using Dalmelor.Properties;
using EvreRo.Formulation;
using GalsaRio.CustomerFiles;
using SoldaTix;
using SoldaTix.Formulation;
using Xunit;
using DalmelorSettings = Dalmelor.Properties.Settings;

namespace Enterprise.Tests.Dalmelor.FormulaJobs
{
    /// <summary>
    /// Formula correction on the novice correction screen's models as
    /// ApplicationLoader.InitializeFormulaCorrectionMVVM joins them: the screen's measurement model
    /// on the Virtual instrument, its correction model and the shared formula screen, with the
    /// fixture's installed 903 paint line (<see cref="CorrectionPaintLine"/>) enabled, whose
    /// formulator is the GMMathEngine stand-in. The correction view model handles the model's events and its
    /// formula worker through ViewModelBase.RunOnDispatcherThread (Dispatcher.Invoke(Action), which
    /// Mono lacks), so its steps are made here as it makes them: OnMeasurementCompleted and
    /// OnSelectedChoiceChanged (IncrementCurrentCategoryIndex), GenerateFormulaWork and
    /// OnGenerateFormulaCompleted, where the formula results view selects the first formula.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class CorrectionTests : IDisposable
    {
        private readonly SettingsChange _settings;
        private readonly NoviceFormulaScreen _screen;
        private readonly MeasurementModel _measurement;
        private readonly CorrectionModel _correction;

        public CorrectionTests(DalmelorFixture fixture)
        {
            var w = fixture.Wombat;
            // The 903 formulator keeps the chosen light's illuminants in the settings (iMatchIlluminantSelections).
            _settings = new SettingsChange().Set("ENABLED_PAINT_LINES", new StringCollection { fixture.PaintLine.Part })
                .Set("iMatchIlluminantSelections", DalmelorSettings.Default.iMatchIlluminantSelections);
            _screen = new NoviceFormulaScreen(fixture, new ScreenUser());
            _measurement = new MeasurementModel(w.SpotSizeModel, w.SettingsWrapper, w.DriverManager, w.MeasurementConditionsValidator);
            var helper = new LookupColorModelHelper(w.DaoFactory, w.PaintLineFactory, null, w.FormulatorFactory, w.SettingsWrapper, new CorrectionModelConstants());
            _correction = new CorrectionModel(helper, w.ColorLib, w.SettingsWrapper, _screen.FormulaResultsModel);
            _screen.FormulaModel.CanSizeChanged += _correction.OnCanSizeChanged;
            _measurement.SetCurrentMeasurementModeDeterminer(_correction);
            _measurement.MeasurementCompleted += _correction.OnMeasurementCompleted;
            _measurement.MeasurementTaken += _correction.OnMeasurementTaken;
            _correction.SelectedFormulaChanged += _screen.FormulaModel.OnSelectedFormulaChanged;
            _correction.InitializeNavigationMode();
        }

        public void Dispose()
        {
            _settings.Dispose();
        }

        private void Measure(double percent)
        {
            VirtualInstrument.Measure(_measurement, i => percent);
            _correction.IncrementCurrentCategoryIndex();
        }

        private void Choose(string choice)
        {
            var step = _correction.CurrentCategoryIndex;
            Assert.Contains(choice, _correction.GetChoicesForCategory(step));
            _correction.SetSelectedChoiceForCategory(step, choice);
            _correction.IncrementCurrentCategoryIndex();
        }

        [Fact]
        public void TheMeasuredMistintIsCorrectedToTheMeasuredTarget()
        {
            Assert.Equal(EMeasurementMode.Mistint, _correction.CurrentMeasurementMode);
            // A flat 60 % grey was tinted where the customer's colour is a flat 58 %.
            Measure(60);
            Assert.Equal(EMeasurementMode.Target, _correction.CurrentMeasurementMode);
            Measure(58);

            Assert.Equal(new[] { CorrectionPaintLine.Name }, _correction.GetChoicesForCategory(2));
            foreach (var choice in new[] { CorrectionPaintLine.Name, "Interior", "Gallon", "Base A", MelbezaIlluminant.ToString(EMelbezaIlluminant.Daylight) })
            {
                Choose(choice);
            }
            Assert.True(_correction.IsLastCategory());
            _correction.GenerateFormulas();
            _correction.UpdatedGeneratedFormulaItemDisplay();
            _screen.FormulaResultsModel.SelectGeneratedFormulaItem(_screen.FormulaResultsModel.GetGeneratedFormulas(false).First());

            Assert.True(_correction.FormulaSelected);
            var shown = _screen.FormulaModel.DisplayedFormulaColorItem;
            Assert.Equal((EGeneratedFormulaType.Correction, "Gallon", "Base A", CorrectionPaintLine.Name),
                (shown.GeneratedFormulaType, shown.CanSize, shown.BaseDisplayName, shown.ColorCollectionItem.PaintDatabase));
            // The engine stand-in's addition to the gallon: 13/48 oz of Black.
            Assert.Equal(new[] { "Black 0/13" }, NoviceFormulaScreen.Amounts(shown));
        }

        [Fact]
        public void ClearingTheSelectionsStartsAgainAtTheMistint()
        {
            Measure(58);
            Measure(60);

            _correction.ClearSelections();

            Assert.False(_correction.HasAllMeasurementData());
            Assert.Equal(new[] { Strings.Mistint }, _correction.GetAvailableCategories());
            Assert.Equal(EMeasurementMode.Mistint, _correction.CurrentMeasurementMode);
        }
    }
}
