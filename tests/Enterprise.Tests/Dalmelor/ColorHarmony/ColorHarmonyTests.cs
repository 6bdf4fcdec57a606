using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Linq;
using ColorLibWrapper.ColorMath16;
using Dalmelor.ColorHarmony.ColorHarmonyEngine;
using Dalmelor.ColorHarmony;
using Dalmelor.LabelPrinter;
using Dalmelor.Measurement;
using Dalmelor.Properties;
using EvreRo.Printer;
using MR_PRINTERLib;
using Dalmelor;
using GalsaRio;
using GalsaRio.MelbeZa;
using SoldaTix;
using SoldaTix.DatabaseUtils;
using SoldaTix.Fandeck;
using Xunit;
using EGeometry = ColorLibWrapper.ColorSpace.EGeometry;
using HarmonyEngine = Dalmelor.ColorHarmony.ColorHarmonyEngine.ColorHarmony;
using HarmonyMath = ColorLibWrapper.ColorHarmonyMath.ColorHarmony;

namespace Enterprise.Tests.Dalmelor.FormulaJobs
{
    /// <summary>
    /// Colour harmony against the fixture's fandeck, on the models that
    /// ApplicationLoader builds for the novice screen (InitializeNoviceColorHarmonyMVVM) and for
    /// ColorHarmonyLauncher and ColorHarmonyLauncherWithGetSource. The novice screen's view model and
    /// the harmony view model's Reload and harmonize worker go through
    /// ViewModelBase.RunOnDispatcherThread (Dispatcher.Invoke(Action), which Mono lacks): there the
    /// models' calls are made as those handlers make them, and the harmony view model is built once
    /// the harmony is made, for its Lighter, Darker, Reset and Print commands. The fixture's colours
    /// are neutral greys; for accents the fandeck gets, for each test, a family of warm tints of one
    /// hue (collection "Harmony tints", removed afterwards) and the source is a Virtual reading of
    /// that tint.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class ColorHarmonyTests : IDisposable
    {
        private readonly DalmelorFixture _fixture;
        private readonly SettingsChange _settings;
        private readonly ScreenUser _user = new ScreenUser();

        private const string TintCollection = "Harmony tints";

        /// <summary>
        /// Warm tints (16-point fractions rising by the slope from 400 to 700 nm): LCh about 59/15/75,
        /// 64/13/74, 80/12/74 and 86/11/74, two pairs within the harmony's reach of the reading's
        /// lighter and darker monochromatic steps.
        /// </summary>
        private static readonly (double Level, double Slope)[] Tints = { (0.15, 0.25), (0.2, 0.25), (0.4, 0.35), (0.5, 0.35) };

        private static float[] Tint((double Level, double Slope) tint) => Enumerable.Range(0, 16).Select(i => (float)(tint.Level + tint.Slope * i / 15)).ToArray();

        public ColorHarmonyTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
            var factory = new FandeckColorFactory(fixture.Wombat.ColorLib, fixture.Wombat.ColorMath, EColorMath16Illuminant.Daylight);
            fixture.Wombat.DaoFactory.CreateFandeckDao().AddFandeckColors(fixture.Fandeck.Path, Tints.Select((tint, index) =>
            {
                var color = factory.CreateFandeckColor("Tint " + (index + 1), "T-" + (index + 1), index, EGeometry.Geometry045, Tint(tint), Tint(tint), Tint(tint));
                return new FandeckColor(color.Name, color.Number, index, EGeometry.Geometry045, Tint(tint), Tint(tint), Tint(tint), color.XYZ, color.LCh, color.RGBColor, TintCollection);
            }).ToList(), null);
            _settings = new SettingsChange()
                // The formula book's collection; the fandeck linked to it gives the harmony colours.
                .Set("ENABLED_COLOR_COLLECTION_COLORS", new StringCollection { fixture.FormulaBook.Part + "\n" + DalmelorFixture.FormulaBookName })
                .WithLabelPrinter();
        }

        public void Dispose()
        {
            _settings.Dispose();
            var collection = "(SELECT CollectionId FROM COLORCOLLECTIONS WHERE CollectionName = @name)";
            var colors = $"(SELECT ColorId FROM COLORS WHERE CollectionId IN {collection})";
            using (var connection = new SqlConnection(SqlConnectionProvider.GetConnectionStringForDatabase(Enterprise.Tests.GalsaRio.TestDatabases.Application,
                DatabaseUtility.GetDatabaseNameFromPartNumber(_fixture.Fandeck.Part))))
            using (var command = new SqlCommand(
                $"DELETE FROM REFLECTANCEVALUES WHERE ReflectanceId IN (SELECT ReflectanceId FROM REFLECTANCES WHERE ColorId IN {colors}); " +
                $"DELETE FROM REFLECTANCES WHERE ColorId IN {colors}; DELETE FROM COLORS WHERE CollectionId IN {collection}; " +
                "DELETE FROM COLORCOLLECTIONS WHERE CollectionName = @name", connection))
            {
                command.Parameters.AddWithValue("@name", TintCollection);
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A Virtual reading of a tint at the given level. Its slope is small because a reading comes
        /// out more chromatic than the fandeck colour of the same curve (the instrument's colour path
        /// against the 16-point fandeck maths): LCh about 70/14/80.
        /// </summary>
        private static void MeasureTint(MeasurementModel measurement, double level)
        {
            VirtualInstrument.Measure(measurement, i => 100 * (level + 0.025 * i / 30));
        }

        private ColorHarmonyModel NewHarmonyModel(bool windowMode)
        {
            var w = _fixture.Wombat;
            return new ColorHarmonyModel(w.ColorCollectionFactory, w.SettingsWrapper, new HarmonyEngine(new HarmonyMath()), w.DaoFactory.CreateFandeckDao(),
                w.MelbeZaDao, windowMode);
        }

        private MeasurementModel NewMeasurementModel()
        {
            var w = _fixture.Wombat;
            return new MeasurementModel(w.SpotSizeModel, w.SettingsWrapper, w.DriverManager, w.MeasurementConditionsValidator);
        }

        private HarmonySearchColorModel NewSearchModel()
        {
            var w = _fixture.Wombat;
            return new HarmonySearchColorModel(w.ColorCollectionFactory, w.GalsaRio, w.MelbeZaDao);
        }

        private ColorHarmonyViewModel Harmonized(ColorHarmonyModel harmony, PrintingDialog printing = null)
        {
            // What the view model's harmonize worker runs on the dispatcher.
            harmony.Harmonize();
            var view = new ColorHarmonyViewModel(harmony, _user, _fixture.Wombat.BusyIndicatorViewModel, printing ?? new PrintingDialog(_fixture, _user));
            // The Reset button refreshes the three palettes from the model as the worker's completion does.
            view.ResetCommand.Execute(null);
            return view;
        }

        private static IEnumerable<string> Names(IEnumerable<IHarmonyColor> colors) => colors.Select(c => c.Name).ToList();

        private static IEnumerable<string> TintNames(IEnumerable<string> names) => names.Where(name => name.StartsWith("Tint")).ToList();

        [Fact]
        public void TheNoviceScreenHarmonizesAMeasuredColourAndPrintsTheHarmonyLabel()
        {
            var measurement = NewMeasurementModel();
            var search = NewSearchModel();
            var harmony = NewHarmonyModel(false);
            var novice = new NoviceColorHarmonyModel(measurement, search, harmony, _fixture.Wombat.SettingsWrapper, _fixture.Wombat.ColorLib);
            novice.InitializeNavigationMode();
            Assert.Equal(new[] { Strings.Measure, Strings.ColorCollection }, novice.GetAvailableColorSources());
            novice.ColorSourceChoice = Strings.Measure;
            Assert.Equal(ENoviceHarmonyStep.MeasureColor, novice.NoviceHarmonyStep);

            MeasureTint(measurement, 0.4);

            Assert.Equal(ENoviceHarmonyStep.Harmony, novice.NoviceHarmonyStep);
            Assert.Equal(new[] { Strings.ColorSource, Strings.Measure, Strings.Harmony }, novice.GetAvailableCategories());
            Assert.Equal((Strings.CustomColor, DalmelorFixture.FormulaBookName), (harmony.SourceColorName, harmony.SelectedHarmonyColorCollection.CollectionName));
            var view = Harmonized(harmony);
            var safe = Names(view.SafeAccentsList).ToList();
            // The best tint of each monochromatic step (the lighter and darker ones), after any grey of the achromatic steps.
            Assert.Equal(new[] { "Tint 1", "Tint 3" }, TintNames(safe));
            Assert.Equal(safe, Names(view.SelectedAccentsList));

            var printed = DymoEL60.Printed.Count;
            view.PrintCommand.Execute(null);

            Assert.Empty(_user.Errors);
            var label = DymoEL60.Printed.Skip(printed).Single().Root;
            Assert.Equal(new[] { Strings.SafeAccents, DalmelorFixture.FormulaBookName }, new[] { label.Element("AccentDescription").Value, label.Element("AccentFandeck").Value });
            Assert.Equal(safe, label.Element("ColorHarmony").Elements().Select(accent => accent.Element("Name").Value));
        }

        [Fact]
        public void LighterAndDarkerStepThroughTheMatchingColoursAndResetGoesBackToTheBest()
        {
            var harmony = NewHarmonyModel(false);
            var measurement = NewMeasurementModel();
            var novice = new NoviceColorHarmonyModel(measurement, NewSearchModel(), harmony, _fixture.Wombat.SettingsWrapper, _fixture.Wombat.ColorLib);
            novice.InitializeNavigationMode();
            novice.ColorSourceChoice = Strings.Measure;
            MeasureTint(measurement, 0.4);
            var view = Harmonized(harmony);
            Assert.Equal(new[] { "Tint 1", "Tint 3" }, TintNames(Names(view.SafeAccentsList)));
            Assert.True(view.LighterEnabled);
            Assert.False(view.ResetEnabled);

            view.LighterCommand.Execute(null);
            Assert.Equal(new[] { "Tint 2", "Tint 4" }, TintNames(Names(view.SelectedAccentsList)));
            Assert.True(view.ResetEnabled && view.DarkerEnabled);
            view.LighterCommand.Execute(null);
            Assert.Equal(new[] { "Tint 2", "Tint 4" }, TintNames(Names(view.SelectedAccentsList)));
            view.DarkerCommand.Execute(null);
            Assert.Equal(new[] { "Tint 1", "Tint 3" }, TintNames(Names(view.SelectedAccentsList)));

            view.LighterCommand.Execute(null);
            view.ResetCommand.Execute(null);
            Assert.Equal(new[] { "Tint 1", "Tint 3" }, TintNames(Names(view.SelectedAccentsList)));
            Assert.False(view.ResetEnabled);
        }

        [Fact]
        public void AColourLookedUpOnTheNoviceScreenBecomesTheHarmonySource()
        {
            var search = NewSearchModel();
            var harmony = NewHarmonyModel(false);
            var novice = new NoviceColorHarmonyModel(NewMeasurementModel(), search, harmony, _fixture.Wombat.SettingsWrapper, _fixture.Wombat.ColorLib);
            novice.InitializeNavigationMode();
            novice.ColorSourceChoice = Strings.ColorCollection;
            Assert.Equal(ENoviceHarmonyStep.LookupColor, novice.NoviceHarmonyStep);

            search.SearchColorCollectionItems("sand");
            search.SelectFilteredColorCollectionItem(search.FilteredColorCollectionItems.Single());

            Assert.Equal(ENoviceHarmonyStep.Harmony, novice.NoviceHarmonyStep);
            Assert.Equal(new[] { Strings.ColorSource, Strings.Color, Strings.Harmony }, novice.GetAvailableCategories());
            Assert.Equal(("Sand", "SA-2"), (harmony.SourceColorName, harmony.SourceColorNumber));
        }

        [Fact]
        public void TheLaunchersHarmonizeInTheirOwnWindowModels()
        {
            // ColorHarmonyLauncher (from a formula's colour): its window model, loaded with the colour
            // when the window has loaded.
            var measurement = NewMeasurementModel();
            var measured = NewHarmonyModel(false);
            var source = new NoviceColorHarmonyModel(measurement, NewSearchModel(), measured, _fixture.Wombat.SettingsWrapper, _fixture.Wombat.ColorLib);
            source.InitializeNavigationMode();
            source.ColorSourceChoice = Strings.Measure;
            MeasureTint(measurement, 0.4);
            var item = measured.GetReferenceColorItem();
            var windowModel = NewHarmonyModel(true);
            windowModel.LoadSourceHarmonyColor(item, item.LCh);
            var window = Harmonized(windowModel);
            Assert.True(window.IsCloseVisible);
            Assert.NotEmpty(window.SafeAccentsList);

            // ColorHarmonyLauncherWithGetSource (expert menu): a new novice model on its shared
            // measurement, search and harmony models, started when its window has loaded.
            var launcherMeasurement = NewMeasurementModel();
            var launcherHarmony = NewHarmonyModel(false);
            var launcherSearch = NewSearchModel();
            launcherSearch.ClearListeners();
            launcherHarmony.ClearListeners();
            var launched = new NoviceColorHarmonyModel(launcherMeasurement, launcherSearch, launcherHarmony, _fixture.Wombat.SettingsWrapper, _fixture.Wombat.ColorLib);
            launched.InitializeNavigationMode();
            launched.ColorSourceChoice = Strings.Measure;
            MeasureTint(launcherMeasurement, 0.4);
            Assert.False(launcherHarmony.IsCloseVisible);
            Assert.Equal(Names(window.SafeAccentsList), Names(Harmonized(launcherHarmony).SafeAccentsList));
        }

        [Theory]
        [InlineData("Virtual", true)]
        [InlineData("None", false)]
        public void MeasuringIsOfferedAsASourceOnlyWithAnInstrument(string instrument, bool measureOffered)
        {
            using (new SettingsChange().Set("CURRENTLY_SELECTED_INSTRUMENT", instrument))
            {
                var novice = new NoviceColorHarmonyModel(NewMeasurementModel(), NewSearchModel(), NewHarmonyModel(false), _fixture.Wombat.SettingsWrapper, _fixture.Wombat.ColorLib);
                novice.InitializeNavigationMode();
                Assert.Equal(measureOffered, novice.GetAvailableColorSources().Contains(Strings.Measure));
            }
        }

        [Fact]
        public void AFormulaBookWithoutALinkedFandeckCannotBeHarmonized()
        {
            var harmony = NewHarmonyModel(false);
            harmony.LoadSourceHarmonyColor(new ColorCollectionItem { Name = "Any", Number = "1" }, new global::ColorLibWrapper.ColorSpace.LCh(50, 10, 40));
            harmony.SelectedHarmonyColorCollection = new ColorCollectionListItem
            {
                CollectionName = "Unlinked", Database = new Database("Unlinked", _fixture.Folder, "705-unlinked", "1.0", EDatabaseType.FormulaBook)
            };

            Assert.Contains("not linked", Assert.Throws<ApplicationException>(() => harmony.Harmonize()).Message);
            Assert.False(harmony.IsLighterAvailable(ESelectedAccent.Safe));
        }

        /// <summary>
        /// Hues are compared around the hue circle: a fandeck red at 5 degrees matches a red target
        /// at 355 degrees.
        /// </summary>
        [Fact]
        public void AFandeckRedAcrossZeroDegreesMatchesARedTarget()
        {
            var red = new FandeckColor("Red", "R-1", 0, EGeometry.Geometry045, null, null, null, null, new global::ColorLibWrapper.ColorSpace.LCh(50, 30, 5), System.Drawing.Color.Red);

            var result = new HarmonyResultFactory().FindMatchingColors(new global::ColorLibWrapper.ColorSpace.LCh(50, 30, 355), new List<FandeckColor> { red });

            Assert.Equal(new[] { "Red" }, Names(result.GetResults()));
        }

    }

    /// <summary>
    /// Stands in for the harmony label dialog that HarmonyLabelPrinterLauncher opens (a WPF window):
    /// the dialog's view model, made as the launcher makes it, with Print pressed once.
    /// </summary>
    internal sealed class PrintingDialog : HarmonyLabelPrinterLauncher
    {
        private readonly DalmelorFixture _fixture;
        private readonly ScreenUser _user;

        public PrintingDialog(DalmelorFixture fixture, ScreenUser user)
        {
            _fixture = fixture;
            _user = user;
        }

        public override void LaunchLabelPrinterDialog(IColorCollectionItem referenceColor, string accentFandeckName, string accentDescription, IEnumerable<IHarmonyColor> harmonyColors)
        {
            var dialog = new HarmonyLabelPrinterViewModel(new Printer(_fixture.Wombat.CustomerFilesDao), _user, _fixture.Wombat.SettingsWrapper, referenceColor,
                accentFandeckName, accentDescription, harmonyColors.Select(color => new AccentColor(color.Name, color.Number)).ToList()) { NumLabels = 1 };
            dialog.PrintLabelCommand.Execute(null);
        }
    }
}
