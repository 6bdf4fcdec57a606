using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using Dalmelor;
using Dalmelor.CustomerFiles;
using Dalmelor.Expert;
using Dalmelor.Expert.Rematch;
using Dalmelor.Formula;
using Dalmelor.FormulaResults;
using Dalmelor.ManualEntry;
using Dalmelor.Measurement;
using Dalmelor.PaletteSearch;
using Dalmelor.Rematch;
using InstrumentDrivers.Measurement;
using SoldaTix;
using DalmelorSettings = Dalmelor.Properties.Settings;

namespace Enterprise.Tests.Dalmelor.CustomerFiles
{
    /// <summary>
    /// The formula screen, the expert screen's model and the customer files screen, built from the
    /// fixture's services as ApplicationLoader.BuildScreens builds them (BuildScreens itself cannot
    /// run under Mono), with <see cref="Shower"/> answering the message boxes. The fandeck and the
    /// formula book are enabled as colour collections and the formula book as a paint line, as
    /// Housekeeping's setup enables them; the formula book folder gets the option and base tables
    /// of a paint database, which saving its formulas to customer files reads. The settings
    /// changed here and by the tests (search option, averaging, portable instrument) come back on
    /// Dispose.
    /// </summary>
    internal sealed class Screens : IDisposable
    {
        private readonly string[] _changedSettings =
        {
            nameof(DalmelorSettings.ENABLED_COLOR_COLLECTION_COLORS), nameof(DalmelorSettings.FormulaSearchOption),
            nameof(DalmelorSettings.MEASUREMENT_AVERAGING), nameof(DalmelorSettings.CURRENTLY_SELECTED_PORTABLE_INSTRUMENT),
            nameof(DalmelorSettings.ENABLED_PAINT_LINES)
        };
        private readonly object[] _savedSettings;

        public Screens(DalmelorFixture fixture)
        {
            Fixture = fixture;
            var w = fixture.Wombat;
            _savedSettings = _changedSettings.Select(name => DalmelorSettings.Default[name]).ToArray();
            w.SettingsWrapper.EnabledColorCollectionColors = new StringCollection
            {
                fixture.FormulaBook.Part + "\n" + fixture.FormulaBook.Name, fixture.Fandeck.Part + "\n" + fixture.Fandeck.Name
            };
            w.SettingsWrapper.EnabledPaintLines = new StringCollection { fixture.FormulaBook.Part };
            WritePaintDatabaseTables(fixture.FormulaBook.Path);

            FormulaModel = new FormulaModel(w.DaoFactory, w.PaintLineFactory, w.SettingsWrapper, w.CustomerFilesDao, w.FormulaCostCalc);
            FormulaResultsModel = new FormulaResultsModel(w.FormulatorFactory, w.SettingsWrapper, w.PaintLineFactory, w.DriverManager, w.FormulaCostCalc);
            FormulaResultsModel.SelectedFormulaChanged += FormulaModel.OnSelectedFormulaChanged;
            FormulaModel.CostCanSizeChanged += FormulaResultsModel.OnCanSizeChange;

            var paletteSearch = new PaletteSearch(w.DaoFactory, w.Linker, w.ColorLib, w.ColorMath, w.SettingsWrapper,
                new PaletteSearchHelper(w.ColorMath, w.ColorLib, w.SettingsWrapper));
            ExpertModel = new ExpertModel(w.DaoFactory, w.ColorCollectionFactory, w.PaintLineFactory, w.FormulatorFactory,
                FormulaResultsModel, w.SettingsWrapper, paletteSearch, w.Linker);
            ExpertModel.SelectedFormulaChanged += FormulaModel.OnSelectedFormulaChanged;

            CustomerFilesModel = new CustomerFilesModel(w.CustomerFilesDao, FormulaModel, FormulaResultsModel, w.NavigationModel,
                w.PaintLineFactory, w.DaoFactory, w.SettingsWrapper);
            CustomerFilesModel.FormulaChanged += FormulaModel.OnSelectedFormulaChanged;
            CustomerFilesModel.FormulaCustomerDaoDetailsChanged += FormulaModel.OnSelectedFormulaCustomerFileInfoChanged;
            CustomerFilesModel.ResetFormulaViewCanSize = FormulaModel.ResetCanSize;
            ExpertRematch.SetExpertModeExternalLoader(ExpertModel);
            var editorModel = new CustomerFilesFormulaEditorModel(new PigmentQuantityComparer(), w.GalsaRio);
            var editorViewModel = new FormulaEditorControlViewModel(editorModel, Shower, w.ColorantSets);
            var editorLauncher = new FormulaEditorLauncher(editorModel, Shower, w.PaintLineFactory,
                new FormulaEditorWindowViewModel(editorModel, Shower, editorViewModel), editorViewModel, FormulaModel);
            ViewModel = new CustomerFilesViewModel(CustomerFilesModel, Shower, editorLauncher, null,
                new RematchLauncher(w.NavigationModel, ExpertRematch, MeasureColorRematch, PaletteSearchRematch, w.SettingsWrapper),
                w.BusyIndicatorViewModel);
            Helper = new CustomerFilesViewModelHelper(ViewModel);
        }

        public DalmelorFixture Fixture { get; }
        public FormulaJobs.ScreenUser Shower { get; } = new FormulaJobs.ScreenUser();
        public FormulaModel FormulaModel { get; }
        public FormulaResultsModel FormulaResultsModel { get; }
        public ExpertModel ExpertModel { get; }
        public CustomerFilesModel CustomerFilesModel { get; }
        public CustomerFilesViewModel ViewModel { get; }
        public CustomerFilesViewModelHelper Helper { get; }
        public ExpertModelRematchContainer ExpertRematch { get; } = new ExpertModelRematchContainer();
        public RematchConsumerContainer MeasureColorRematch { get; } = new RematchConsumerContainer();
        public RematchConsumerContainer PaletteSearchRematch { get; } = new RematchConsumerContainer();

        /// <summary>
        /// The expert screen's Go for a colour name (after the lists the screen shows), then the
        /// choice of a result and of the first formula generated for it: the formula the formula
        /// screen then shows.
        /// </summary>
        public IFormulaColorItem LookUpFormula(string colorName, string product = "Flat")
        {
            ExpertModel.InitializeNavigationMode();
            ExpertModel.GetListOfColorCollections();
            ExpertModel.GetListOfPaintLines();
            ExpertModel.ClearSearchResults();
            ExpertModel.ClearAllFormulas();
            ExpertModel.Search(colorName, new BackgroundWorker());
            var item = ExpertModel.FilteredColorCollectionItems.First(i => i.Name == colorName && i.Product == product);
            ExpertModel.ClearFormulaResults();
            ExpertModel.GenerateFormulasFor(item);
            ExpertModel.LoadGeneratedFormulas();
            FormulaResultsModel.SelectGeneratedFormulaItem(FormulaResultsModel.GetGeneratedFormulas(true).First());
            return FormulaModel.DisplayedFormulaColorItem;
        }

        /// <summary>
        /// One reading of the Virtual instrument through a measurement model, as a screen's Measure
        /// button takes it: connect, trigger, wait for the completed (or, averaging, the taken)
        /// measurement, disconnect.
        /// </summary>
        public IMeasurement Measure(MeasurementModel measurementModel = null, bool taken = false)
        {
            var w = Fixture.Wombat;
            measurementModel = measurementModel ?? new MeasurementModel(w.SpotSizeModel, w.SettingsWrapper, w.DriverManager, w.MeasurementConditionsValidator);
            IMeasurement measurement = null;
            var done = new ManualResetEvent(false);
            MeasurementDelegate onMeasurement = m =>
            {
                measurement = m;
                done.Set();
            };
            if (taken) measurementModel.MeasurementTaken += onMeasurement;
            else measurementModel.MeasurementCompleted += onMeasurement;
            try
            {
                measurementModel.VerifyConnectionCreated();
                measurementModel.ConnectForMeasurement();
                measurementModel.TriggerMeasurement();
                done.WaitOne(TimeSpan.FromSeconds(30));
                return measurement;
            }
            finally
            {
                measurementModel.MeasurementTaken -= onMeasurement;
                measurementModel.MeasurementCompleted -= onMeasurement;
                measurementModel.DisconnectMeasurement();
            }
        }

        public void Dispose()
        {
            for (var i = 0; i < _changedSettings.Length; i++)
            {
                DalmelorSettings.Default[_changedSettings[i]] = _savedSettings[i];
            }
        }

        /// <summary>
        /// NAME.DAT under the name the paint database reader opens (Windows' file names ignore
        /// case), OPTIONS.DAT with the book's product options (Interior; Flat or Gloss) and
        /// BASE_TBL.DAT with their bases.
        /// </summary>
        private static void WritePaintDatabaseTables(string folder)
        {
            var nameDat = Path.Combine(folder, "NAME.DAT");
            if (!File.Exists(nameDat))
            {
                File.Copy(Path.Combine(folder, "name.dat"), nameDat);
            }
            File.WriteAllText(Path.Combine(folder, "OPTIONS.DAT"), "OPTIONS\r\n2\r\n0,1,0,0,Use,INT,Interior\r\n1,2,0,0,Sheen,FL,Flat,GL,Gloss\r\n" +
                                                                   "00,A.XC\r\n01,B.XC\r\nA.XC,11,0,Base A\r\nB.XC,11,0,Base B\r\n");
            File.WriteAllText(Path.Combine(folder, "BASE_TBL.DAT"), "[A.XC]\r\nBASE=Base A,Base A,Base A\r\n[B.XC]\r\nBASE=Base B,Base B,Base B\r\n");
        }
    }
}
