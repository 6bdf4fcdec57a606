/*
 * Checks navigation wiring in two ways. The first reads NavigationModel's private initializer and
 * customer-file-consumer dictionaries, and NavigationViewModel's private model, by reflection from
 * the fixture's started Wombat, and compares them with the screens' models. The second builds its
 * own NavigationModel and NavigationViewModel, registers a recording initializer for every mode,
 * switches to one mode, and checks which initializer ran, which CurrentModeChanged fired and which
 * view flags the view model then reports.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dalmelor.CustomerFiles;
using Dalmelor.Housekeeping;
using Dalmelor.Navigation;
using Xunit;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// Navigation between the screens: the navigation model the start builds, the screens' models
    /// the start registers for each mode, and the navigation view model behind the main window's
    /// button bar and grids.
    /// </summary>
    [Collection(DalmelorCollection.Name)]
    public class NavigationTests
    {
        private readonly DalmelorFixture _fixture;

        public NavigationTests(DalmelorFixture fixture)
        {
            _fixture = fixture;
        }

        [WpfFact]
        public void StartRegistersEachScreensModelForItsMode()
        {
            var wombat = _fixture.Wombat;
            // The fields are private and found by name; if one is renamed GetField returns null
            // and the test fails with a NullReferenceException, not an assertion.
            var initializers = (IDictionary<ENavigationMode, INavigationModeInitializer>)typeof(NavigationModel)
                .GetField("_navigationInitializers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wombat.NavigationModel);
            var consumers = (IDictionary<ENavigationMode, ICustomerFileConsumer>)typeof(NavigationModel)
                .GetField("_customerFileConsumers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wombat.NavigationModel);

            Assert.Same(wombat.HomeMenuModel, initializers[ENavigationMode.HomeMenu]);
            Assert.Same(wombat.LookupColorModel, initializers[ENavigationMode.LookupColor]);
            Assert.Same(wombat.MeasureColorModel, initializers[ENavigationMode.MeasureColor]);
            Assert.Same(wombat.PaletteSearchModel, initializers[ENavigationMode.PaletteSearch]);
            Assert.Same(wombat.CorrectionModel, initializers[ENavigationMode.FormulaCorrection]);
            Assert.Same(wombat.ManualEntryModel, initializers[ENavigationMode.ManualEntry]);
            Assert.Same(wombat.NoviceColorHarmonyModel, initializers[ENavigationMode.ColorHarmony]);
            Assert.Same(wombat.ExpertModel, initializers[ENavigationMode.Expert]);
            Assert.Same(wombat.CustomerFilesModel, initializers[ENavigationMode.CustomerFiles]);
            // Housekeeping is checked by type only, not against an instance held by Wombat.
            Assert.IsType<HousekeepingModel>(initializers[ENavigationMode.Housekeeping]);
            // Only these five modes are looked up as customer-file consumers, and a missing one
            // throws KeyNotFoundException; the two arrays pair each mode with the model expected
            // for it by position.
            Assert.Equal(new object[] { wombat.LookupColorModel, wombat.MeasureColorModel, wombat.PaletteSearchModel, wombat.CorrectionModel, wombat.ManualEntryModel },
                new[] { ENavigationMode.LookupColor, ENavigationMode.MeasureColor, ENavigationMode.PaletteSearch, ENavigationMode.FormulaCorrection, ENavigationMode.ManualEntry }
                    .Select(mode => (object)consumers[mode]));
            // The view model must wrap the very NavigationModel the start built, not a second one.
            Assert.Same(wombat.NavigationModel, typeof(NavigationViewModel).GetField("_model", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wombat.NavigationViewModel));
        }

        /// <summary>
        /// The navigation model as BuildServices makes it, each mode registered as BuildScreens does,
        /// and the navigation view model as BuildScreens makes it (its launchers, which these paths
        /// do not open, left out).
        /// </summary>
        [Theory]
        [InlineData(ENavigationMode.HomeMenu, "HomeMenuView FlyInMenus")]
        [InlineData(ENavigationMode.Expert, "ExpertView FormulaView FlyInMenus ExpertMenu")]
        [InlineData(ENavigationMode.Housekeeping, "HouseKeepingView")]
        [InlineData(ENavigationMode.LookupColor, "NoviceView FormulaView")]
        [InlineData(ENavigationMode.MeasureColor, "NoviceView FormulaView")]
        [InlineData(ENavigationMode.ManualEntry, "NoviceView FormulaView")]
        [InlineData(ENavigationMode.FormulaCorrection, "NoviceView FormulaView")]
        [InlineData(ENavigationMode.PaletteSearch, "NoviceView FormulaView")]
        [InlineData(ENavigationMode.CustomerFiles, "FormulaView CustomerFiles")]
        [InlineData(ENavigationMode.ColorHarmony, "ColorHarmonyView")]
        public void SwitchingToAModeRunsItsInitializerAndShowsItsViews(ENavigationMode mode, string views)
        {
            var wombat = _fixture.Wombat;
            // A fresh model, so the fixture's Wombat is never switched; its services come from
            // Wombat or are left null.
            var navigationModel = new NavigationModel(wombat.SettingsWrapper, null, wombat.DriverManager, wombat.PaintLineFactory, null, null, wombat.InstalledDatabasesDao);
            var initialized = new List<ENavigationMode>();
            // Every mode gets a recorder, so a switch that also ran another mode's initializer
            // would show up in the list.
            foreach (var each in System.Enum.GetValues(typeof(ENavigationMode)).Cast<ENavigationMode>())
            {
                // The foreach variable is new on each pass, so each recorder adds its own mode.
                navigationModel.AddNavigationModeInitializer(each, new RecordingInitializer(() => initialized.Add(each)));
            }
            var navigationViewModel = new NavigationViewModel(navigationModel, null, null, null, wombat.MessageBoxShower, null, null, null);
            var changes = new List<ENavigationMode>();
            // Subscribed before the switch so the event SetCurrentMode raises is caught.
            navigationModel.CurrentModeChanged += changes.Add;

            navigationModel.SetCurrentMode(mode);

            // Exactly one initializer and one change event, both for the target mode.
            Assert.Equal(new[] { mode.ToString() }, initialized.Select(each => each.ToString()));
            Assert.Equal(new[] { mode.ToString() }, changes.Select(each => each.ToString()));
            var shown = new[]
            {
                ("HomeMenuView", navigationViewModel.HomeMenuViewVisible), ("ExpertView", navigationViewModel.ExpertViewVisible),
                ("NoviceView", navigationViewModel.NoviceViewVisible), ("HouseKeepingView", navigationViewModel.HouseKeepingViewVisible),
                ("FormulaView", navigationViewModel.FormulaViewVisible), ("CustomerFiles", navigationViewModel.CustomerFilesVisible),
                ("FlyInMenus", navigationViewModel.FlyInMenusVisible), ("ExpertMenu", navigationViewModel.ExpertMenuVisible),
                ("ColorHarmonyView", navigationViewModel.ColorHarmonyViewVisible)
            };
            // Visible views are joined in this array's order, which is the order the InlineData
            // strings list them in.
            Assert.Equal(views, string.Join(" ", shown.Where(view => view.Item2).Select(view => view.Item1)));
            // The Home button shows for every mode except HomeMenu.
            Assert.Equal(mode != ENavigationMode.HomeMenu, navigationViewModel.HomeBtnVisible);
        }

        /// <summary>
        /// Stands in as any mode's initializer and only calls back, so the test sees which modes
        /// SetCurrentMode started without running real screens.
        /// </summary>
        private class RecordingInitializer : INavigationModeInitializer
        {
            private readonly System.Action _initialized;

            public RecordingInitializer(System.Action initialized)
            {
                _initialized = initialized;
            }

            public void InitializeNavigationMode() => _initialized();
        }
    }
}
