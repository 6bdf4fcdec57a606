using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using ColorLibWrapper.ColorSpace;
using Dalmelor;
using Dalmelor.Correction;
using Dalmelor.Expert.Correction;
using Dalmelor.Expert.ManualEntry;
using Dalmelor.Expert.ManualEntry.Save;
using Dalmelor.Expert.Measurement;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.ManualEntry;
using Dalmelor.Measurement;
using Enterprise.Tests.Dalmelor.CustomerFiles;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Virtual;
using SoldaTix;
using SoldaTix.Utility;
using Xunit;
using Strings = Dalmelor.Properties.Strings;

namespace Enterprise.Tests.Dalmelor.Expert
{
    /// <summary>
    /// The expert screen's model (ExpertModel) driven as ExpertViewModel drives it (the view model
    /// needs WPF's dispatcher), its measurement, averaging, portable samples and correction dialogs,
    /// and the expert manual entry window's view models, on the Virtual instrument and the SQL
    /// Server stand-in.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class ExpertTests : IDisposable
    {
        private readonly Screens _screens;

        public ExpertTests(DalmelorFixture fixture)
        {
            _screens = new Screens(fixture);
        }

        public void Dispose() => _screens.Dispose();

        private MeasurementModel NewMeasurementModel()
        {
            var w = _screens.Fixture.Wombat;
            return new MeasurementModel(w.SpotSizeModel, w.SettingsWrapper, new MeasurementAverager(), w.DriverManager, w.MeasurementConditionsValidator);
        }

        /// <summary>
        /// Go as the screen runs it: results cleared, then the search (by the search text, or by
        /// the measurement when there is one) on the worker.
        /// </summary>
        private void Go(string searchFilter)
        {
            var model = _screens.ExpertModel;
            model.GetListOfColorCollections();
            model.GetListOfPaintLines();
            model.ClearSearchResults();
            model.ClearAllFormulas();
            model.Search(searchFilter, new BackgroundWorker());
        }

        [Fact]
        public void SearchesByNameAndByMeasurementFormulatesAndClears()
        {
            var model = _screens.ExpertModel;

            // Go with a colour name: the colour in each product and can of the formula book, and its formula.
            var formula = _screens.LookUpFormula("Sand");
            Assert.Equal(new[] { "Flat Gallon", "Flat Quart", "Gloss Gallon", "Gloss Quart" },
                model.FilteredColorCollectionItems.Select(i => i.Product + " " + i.CanSize).OrderBy(i => i));
            Assert.Equal("Sand", formula.ColorCollectionItem.Name);
            Assert.Equal(new[] { "KX", "YE" }, formula.PigmentQuantityList.Select(p => p.PigmentName));

            // Go with a measurement of the Virtual instrument (it gives the lines of its file in
            // turn; the near white one is taken): the formula book's white by its colour difference.
            var measurementModel = NewMeasurementModel();
            measurementModel.MeasurementCompleted += model.OnMeasurementCompleted;
            model.InitializeNavigationMode();
            var measurement = _screens.Measure(measurementModel);
            for (var reading = 1; reading < 3 && measurement.Lab.L < 90; reading++) measurement = _screens.Measure(measurementModel);
            Go("");
            Assert.Equal(measurement.Color, model.MeasuredColor);
            Assert.Equal(new[] { "Snow" }, model.FilteredColorCollectionItems.Select(i => i.Name).Distinct());
            Assert.All(model.FilteredColorCollectionItems, i => Assert.NotEmpty(i.FormattedDE));

            // Clear: no selections, results, measurement or formula are left.
            model.ResetSelections();
            model.ClearAllFormulas();
            Assert.Empty(model.FilteredColorCollectionItems);
            Assert.False(model.IsMeasurementInformationAvailable());
            Assert.True(model.AllColorCollections && model.AllPaintLines && model.AllProductLines && model.AllCanSizes);
            Assert.Null(_screens.FormulaModel.DisplayedFormulaColorItem.PigmentQuantityList);
        }

        /// <summary>
        /// With the installed 703 paint database enabled and colours only
        /// formulated, Go with a measurement (a flat 50 % grey) offers the paint database's product for
        /// the measured colour, and the result picked is formulated from the measurement by the
        /// Form32 engine (its stand-in) with the paint database's colorants.
        /// </summary>
        [Fact]
        public void FormulatesAMeasurementWithTheInstalledPaintDatabase()
        {
            var w = _screens.Fixture.Wombat;
            var model = _screens.ExpertModel;
            w.SettingsWrapper.EnabledPaintLines = new System.Collections.Specialized.StringCollection { _screens.Fixture.Paint.Part };
            w.SettingsWrapper.FormulaSearchOption = EFormulaSearchOptions.FormulaOnly;
            var measurementModel = NewMeasurementModel();
            measurementModel.MeasurementCompleted += model.OnMeasurementCompleted;
            model.InitializeNavigationMode();
            VirtualReading.Measure(measurementModel, 50);

            Go("");
            var item = model.FilteredColorCollectionItems.First();
            model.GenerateFormulasFor(item);
            model.LoadGeneratedFormulas();
            _screens.FormulaResultsModel.SelectGeneratedFormulaItem(_screens.FormulaResultsModel.GetGeneratedFormulas(true).First());

            Assert.Equal(DalmelorFixture.PaintName, item.PaintDatabase);
            var formula = _screens.FormulaModel.DisplayedFormulaColorItem;
            Assert.Equal(EGeneratedFormulaType.Formulation, formula.GeneratedFormulaType);
            Assert.NotEmpty(formula.PigmentQuantityList);
            Assert.All(formula.PigmentQuantityList, p => Assert.Contains(p.PigmentName, new[] { "B", "R" }));
        }

        /// <summary>
        /// A rematched 16-point curve is read under the palette search's light and observer, the
        /// pair the search reads the colours under: a flat 60 % grey finds the book's Sand (a flat
        /// 60 %) with no colour difference.
        /// </summary>
        [Fact]
        public void ASixteenPointRematchFindsTheColourOfTheSameCurveWithNoColourDifference()
        {
            var model = _screens.ExpertModel;
            _screens.Fixture.Wombat.SettingsWrapper.FormulaSearchOption = EFormulaSearchOptions.SearchOnly;
            model.InitializeNavigationMode();

            model.OnRematchMeasurement(new ReflectanceSet(Enumerable.Repeat(60.0, 16).ToArray(), null, null, EGeometry.Geometry045), System.Drawing.Color.Gray, null);
            Go("");

            Assert.Equal(new[] { "Sand" }, model.FilteredColorCollectionItems.Select(i => i.Name).Distinct());
            Assert.All(model.FilteredColorCollectionItems, i => Assert.Equal(0, i.DE, 2));
        }

        /// <summary>
        /// A rematched 16-point curve formulated with the installed paint database gets its LCh
        /// under D50/10, as other curves do: a flat 50 % grey stays neutral.
        /// </summary>
        [Fact]
        public void ASixteenPointRematchFormulatedGetsANeutralLChForAGrey()
        {
            var w = _screens.Fixture.Wombat;
            var model = _screens.ExpertModel;
            w.SettingsWrapper.EnabledPaintLines = new System.Collections.Specialized.StringCollection { _screens.Fixture.Paint.Part };
            w.SettingsWrapper.FormulaSearchOption = EFormulaSearchOptions.FormulaOnly;
            model.InitializeNavigationMode();
            model.OnRematchMeasurement(new ReflectanceSet(Enumerable.Repeat(50.0, 16).ToArray(), null, null, EGeometry.Geometry045), System.Drawing.Color.Gray, null);

            Go("");
            var item = model.FilteredColorCollectionItems.First();
            model.GenerateFormulasFor(item);

            Assert.Equal(76.07, item.LCh.L, 2);
            Assert.Equal(0, item.LCh.C, 2);
        }

        /// <summary>
        /// The paint databases for a measurement's geometries are the formulation-capable ones that
        /// suit them: of the formula book and the 0/45 paint database, only the paint database.
        /// </summary>
        [Fact]
        public void OnlyFormulationCapableDatabasesArePaintDatabasesForAMeasurementsGeometries()
        {
            var fixture = _screens.Fixture;
            var filter = new PaintLineGeometryFilter(fixture.Wombat.DaoFactory.CreatePaintLineDao());

            Assert.Equal(new[] { fixture.Paint }, filter.FilterAvailablePaintDatabases(new[] { fixture.FormulaBook, fixture.Paint }, new[] { EGeometry.Geometry045 }));
        }

        /// <summary>
        /// With averaging on, the expert measurement's first reading opens the averaging dialog
        /// (MeasurementAveragerLauncher) seeded with it; a second reading there and Accept send the
        /// average of both to the expert screen.
        /// </summary>
        [Fact]
        public void AveragesReadingsInTheAveragingDialogForTheExpertScreen()
        {
            var w = _screens.Fixture.Wombat;
            var model = _screens.ExpertModel;
            w.SettingsWrapper.AveragingSetting = EAveragingSetting.On;
            var expertMeasurement = NewMeasurementModel();
            expertMeasurement.MeasurementCompleted += model.OnMeasurementCompleted;
            model.InitializeNavigationMode();

            var first = _screens.Measure(expertMeasurement, taken: true);
            Assert.False(model.IsMeasurementInformationAvailable());

            var dialog = new MeasurementModel(w.SpotSizeModel, w.SettingsWrapper, w.DriverManager, w.MeasurementConditionsValidator);
            IMeasurement averaged = null;
            dialog.MeasurementCompleted += model.OnMeasurementCompleted;
            dialog.MeasurementCompleted += m => averaged = m;
            dialog.SetInitialMeasurement(first, expertMeasurement.IsConditionalAveragingTriggered());
            var second = _screens.Measure(dialog, taken: true);
            Assert.Equal(2, dialog.GetNumberOfMeasurementsTaken());
            dialog.AcceptAveragedMeasurements();

            Assert.Equal(second.Color, averaged.Color);
            Assert.NotEqual(first.Color, averaged.Color);
            Assert.Equal(averaged.Color, model.MeasuredColor);
        }

        /// <summary>
        /// Retrieve Samples: the samples stored in the portable instrument (the Virtual instrument's
        /// portable readings, installed here) are listed, and the one picked becomes the expert
        /// screen's measurement.
        /// </summary>
        [Fact]
        public void RetrievesThePortableSamplesAndMeasuresWithThePickedOne()
        {
            var w = _screens.Fixture.Wombat;
            var utility = new VirtualInstrumentUtility();
            var portableFile = utility.VirtualPortableMeasurementsFile(EGeometry.Geometry045);
            File.Copy(utility.VirtualMeasurementsFile(EGeometry.Geometry045), portableFile, true);
            try
            {
                w.SettingsWrapper.CurrentlySelectedPortableInstrument = InstrumentType.Virtual;
                var expertMeasurement = NewMeasurementModel();
                expertMeasurement.MeasurementCompleted += _screens.ExpertModel.OnMeasurementCompleted;
                Assert.True(expertMeasurement.ArePortableMeasurementsEnabled());
                expertMeasurement.VerifyPortableConnection();

                var samples = new RetrieveSamplesModel(w.DriverManager, w.SettingsWrapper);
                samples.RetrieveSamplesFromDevice();
                var list = new PortableSamplesViewModel(samples, _screens.Shower, w.BusyIndicatorViewModel, new BackgroundWorker());
                var closed = false;
                list.PortableSampleSelected += () => closed = true;
                Assert.Equal(new[] { 1, 2, 3 }, list.PortableSamplesList.Select(s => s.SampleIndex));
                Assert.False(list.RetrieveAllSamplesVisible);

                list.SelectedPortableSample = list.PortableSamplesList[1];
                Assert.True(closed);
                expertMeasurement.SelectPortableMeasurement(samples.SelectedPortableSample);

                Assert.Equal(list.PortableSamplesList[1].Color, _screens.ExpertModel.MeasuredColor);
            }
            finally
            {
                File.Delete(portableFile);
            }
        }

        /// <summary>
        /// Expert correction needs an enabled paint database the formulator can correct with, for
        /// the instrument's geometry; the fixture enables none, so the screen refuses. Behind that check, the correction dialog measures the mistint and
        /// the target on the Virtual instrument, and the expert screen searches in correction mode.
        /// </summary>
        [Fact]
        public void CorrectsOnlyWithAPaintDatabaseAfterMeasuringMistintAndTarget()
        {
            var w = _screens.Fixture.Wombat;
            Assert.False(w.NavigationModel.AreValidPaintDatabasesAvailable());

            var measurementModel = new MeasurementModel(w.SpotSizeModel, w.SettingsWrapper, w.DriverManager, w.MeasurementConditionsValidator);
            var mistintMode = new MistintMeasurementModeDeterminer();
            measurementModel.SetCurrentMeasurementModeDeterminer(mistintMode);
            var correction = new ExpertCorrectionModel(w.PaintLineFactory, w.SettingsWrapper, measurementModel, mistintMode,
                new TargetMeasurementModeDeterminer(), w.GalsaRio, new PaintLineGeometryFilter(w.DaoFactory.CreatePaintLineDao()));
            var launcher = new ExpertCorrectionLauncher(correction, null, w.CalibrationLauncher);
            correction.ClearAllMeasurementData();
            correction.IsMistintMeasurementMode = true;
            _screens.Measure(measurementModel);
            Assert.False(launcher.IsCorrectionReady());
            correction.IsMistintMeasurementMode = false;
            _screens.Measure(measurementModel);

            Assert.True(launcher.IsCorrectionReady());
            Assert.NotEqual(correction.MistintColor, correction.TargetColor);
            Assert.Equal(new[] { Strings.AllPaintLines }, correction.GetAvailablePaintLines());
            Assert.Empty(correction.GetAvailableBases());

            var model = _screens.ExpertModel;
            model.InitializeNavigationMode();
            model.SetCorrectionMeasurement(correction.MistintMeasurement, correction.MistintColor, correction.TargetMeasurement, correction.TargetColor);
            Go("");
            Assert.True(model.HasCorrectionInformation);
            Assert.Equal((correction.MistintColor, correction.TargetColor), (model.CorrectionMistintColor, model.CorrectionTargetColor));
            Assert.Empty(model.FilteredColorCollectionItems);
        }

        /// <summary>
        /// Choosing a paint line in the correction dialog while it lists no base keeps the first
        /// base position.
        /// </summary>
        [Fact]
        public void ChoosesAPaintLineForCorrectionWhileNoBaseIsListed()
        {
            var w = _screens.Fixture.Wombat;
            var measurementModel = new MeasurementModel(w.SpotSizeModel, w.SettingsWrapper, w.DriverManager, w.MeasurementConditionsValidator);
            var correction = new ExpertCorrectionModel(w.PaintLineFactory, w.SettingsWrapper, measurementModel, new MistintMeasurementModeDeterminer(),
                new TargetMeasurementModeDeterminer(), w.GalsaRio, new PaintLineGeometryFilter(w.DaoFactory.CreatePaintLineDao()));

            correction.SelectedPaintLineIndex = 0;

            Assert.Equal(0, correction.SelectedBaseIndex);
            Assert.Empty(correction.GetAvailableBases());
        }

        /// <summary>
        /// Expert manual entry: paint line, product, can and base chosen, a colorant and its amounts
        /// entered and made darker, then Save, and a new customer chosen in the customer search.
        /// </summary>
        /// <summary>
        /// The expert manual entry window's view models, built as ManualEntryExpertViewLauncher builds
        /// them on the models ApplicationLoader.BuildServices makes.
        /// </summary>
        private (ManualEntryExpertViewModel Window, ExpertEditColorantsViewModel Colorants, SaveFormulaToCustomerFileViewModel Search, SaveFormulaToCustomerFileModel Save) OpenManualEntry()
        {
            var w = _screens.Fixture.Wombat;
            var editColorants = new ExpertEditColorantsModel(w.ColorantSets, w.GalsaRio, w.PaintLineFactory);
            var manualEntry = new ManualEntryExpertModel(w.PaintLineFactory, w.GalsaRio, editColorants, w.FormulaCostCalc, w.SettingsWrapper, w.CustomerFilesDao, w.TinterUtility);
            var save = new SaveFormulaToCustomerFileModel(w.CustomerFilesDao, w.PaintLineFactory, w.GalsaRio);
            manualEntry.ResetAllSelections();
            editColorants.Reset();
            var window = new ManualEntryExpertViewModel(manualEntry, editColorants, save, w.LabelPrinterLauncher, _screens.Shower);
            save.CloseSaveFormula += () => window.SaveFormulaViewVisible = false;
            return (window, new ExpertEditColorantsViewModel(editColorants, new PigmentValuesViewModelFactory(_screens.Shower), new FormulaComparer(), w.ColorantSets),
                new SaveFormulaToCustomerFileViewModel(save, _screens.Shower), save);
        }

        /// <summary>
        /// A colorant chosen in the first row with its amounts typed (the row's own setters; the
        /// typed-text path defers through WPF's dispatcher). Choosing it refills the model's colorant
        /// list on a BackgroundWorker (ValueChangedEvent); that is waited for, as a user's typing
        /// comes after it, so that it does not refill the list at the same time as a later step.
        /// </summary>
        private static AllPigmentValuesViewModel EnterColorant(ExpertEditColorantsViewModel colorants, string colorant, string major, string minor)
        {
            var row = colorants.PigmentList[0];
            using (var chosen = new ManualResetEventSlim())
            {
                GenericEventHandler onChosen = chosen.Set;
                row.ValueChangedEvent += onChosen;
                row.PigmentIndex = row.AvailablePigments.IndexOf(row.AvailablePigments.Single(p => p.PigmentName == colorant));
                Assert.True(chosen.Wait(TimeSpan.FromMinutes(1)));
                row.ValueChangedEvent -= onChosen;
            }
            row.SetMajorAmount(major);
            row.SetMinorAmount(minor);
            return row;
        }

        /// <summary>
        /// Expert manual entry: paint line, product, can and base chosen, a colorant and its amounts
        /// entered and made darker, then Save, and a new customer chosen in the customer search.
        /// </summary>
        [Fact]
        public void SavesAManualEntryFormulaMadeDarkerToANewCustomer()
        {
            var w = _screens.Fixture.Wombat;
            var (window, colorants, search, save) = OpenManualEntry();
            window.SelectedPaintLineItem = DalmelorFixture.FormulaBookName;
            window.SelectedProductItem = "Flat";
            window.SelectedCanSizeItem = "Gallon";
            window.SelectedBaseItem = "Base A";
            var row = EnterColorant(colorants, "KX", "2", "12");
            colorants.PercentageAmount = "50";
            colorants.AdjustShade.Execute("Darker");
            Assert.Equal(("3", "18"), (row.MajorAmount, row.MinorAmount));

            window.SaveCommand.Execute(null);
            Assert.True(window.SaveFormulaViewVisible);
            var lastName = "Manual" + Guid.NewGuid().ToString("N").Substring(0, 6);
            search.SearchLastName = lastName;
            search.NewCustomerCommand.Execute(null);

            Assert.False(window.SaveFormulaViewVisible);
            Assert.Empty(_screens.Shower.Errors);
            Assert.Contains(lastName, Assert.Single(_screens.Shower.Messages));
            var stored = w.CustomerFilesDao.GetFormula(save.StoredFormulaID, new global::GalsaRio.CustomerFiles.CustomerFiles());
            var kx = stored.PigmentQuantityList.Single();
            Assert.Equal(("KX", 3f, 18f, "Base A", "Gallon"), (kx.PigmentName, kx.MajorAmount, kx.MinorAmount, stored.BaseDisplayName, stored.CanSize));
        }

        /// <summary>
        /// Edit colorants: the typed percentage makes every amount lighter or darker, the slider
        /// by its signed amount (below zero lighter).
        /// </summary>
        [Theory]
        [InlineData("Darker", "20", "0", "2", "33")]
        [InlineData("Lighter", "20", "0", "1", "38")]
        [InlineData("Slide", "0", "-20", "1", "38")]
        [InlineData("Slide", "0", "0", "2", "12")]
        public void AdjustsTheShadeOfTheEnteredColorants(string direction, string percentage, string slide, string major, string minor)
        {
            var (window, colorants, _, _) = OpenManualEntry();
            window.SelectedPaintLineItem = DalmelorFixture.FormulaBookName;
            var row = EnterColorant(colorants, "KX", "2", "12");
            colorants.PercentageAmount = percentage;
            colorants.SlideAmount = slide;

            colorants.AdjustShade.Execute(direction);

            Assert.Equal((major, minor), (row.MajorAmount, row.MinorAmount));
        }

        [Fact]
        public void RefusesToSaveAManualEntryWithoutAllSelections()
        {
            var (window, colorants, _, _) = OpenManualEntry();
            window.SelectedPaintLineItem = DalmelorFixture.FormulaBookName;
            EnterColorant(colorants, "KX", "2", "12");

            window.SaveCommand.Execute(null);

            Assert.False(window.SaveFormulaViewVisible);
            Assert.Equal(new[] { Strings.InvalidManualEntrySelectionsForSave }, _screens.Shower.Errors);
        }
    }
}
