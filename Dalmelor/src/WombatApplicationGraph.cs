using Activation;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using Dalmelor.Activation;
using Dalmelor.ColorHarmony;
using Dalmelor.Correction;
using Dalmelor.CustomerFiles;
using Dalmelor.Dispensers;
using Dalmelor.Expert;
using Dalmelor.Expert.Measurement;
using Dalmelor.Expert.MenuActions;
using Dalmelor.FlyinMenus;
using Dalmelor.Formula;
using Dalmelor.FormulaResults;
using Dalmelor.Housekeeping;
using Dalmelor.Housekeeping.About;
using Dalmelor.Housekeeping.About.InstalledOptions;
using Dalmelor.Housekeeping.BarCodes;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.Housekeeping.Configuration;
using Dalmelor.Housekeeping.CustomerFiles;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Housekeeping.FormulaCost;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.Housekeeping.Printer;
using Dalmelor.Housekeeping.SetupOptions;
using Dalmelor.Housekeeping.WorkingOptions;
using Dalmelor.LabelPrinter;
using Dalmelor.LookupColor;
using Dalmelor.ManualEntry;
using Dalmelor.MeasureColor;
using Dalmelor.Measurement;
using Dalmelor.Navigation;
using Dalmelor.Novice;
using Dalmelor.PaletteSearch;
using Dalmelor.Tinter;
using Dalmelor.Tinter.TinterSelection;
using EvreRo.Tinters;
using GalsaRio;
using GalsaRio.CustomerFiles;
using GalsaRio.MelbeZa;
using InstrumentDrivers;
using RaimaNet.Dao;
using SoldaTix.BusyIndicator;
using SoldaTix.Linking;
using SoldaTix.MessageBox;
using SoldaTix.Utility;

namespace Dalmelor
{
    /// <summary>
    /// What ApplicationLoader builds when the program starts, apart from the main window: the
    /// services, each screen's model and the view model of each view of the main window, and the
    /// navigation between the screens.
    /// </summary>
    public class WombatApplicationGraph
    {
        // Made before the main window (ApplicationLoader.LoadDatabases).
        public FileUtils FileUtils { get; set; }
        public ColorLib ColorLib { get; set; }
        public ColorMath ColorMath { get; set; }
        public SettingsWrapper SettingsWrapper { get; set; }
        public Cancelable Cancelable { get; set; }
        public DaoFactory DaoFactory { get; set; }
        public IInstalledDatabasesDao InstalledDatabasesDao { get; set; }
        public IRaimaDao RaimaDao { get; set; }
        public CalibrationWaitTimer CalibrationWaitTimer { get; set; }
        public InstrumentDriverManager DriverManager { get; set; }
        public SpotSizeModel SpotSizeModel { get; set; }

        // The shared services and the navigation model (ApplicationLoader.BuildServices).
        public MessageBoxShower MessageBoxShower { get; set; }
        public BusyIndicatorViewModel BusyIndicatorViewModel { get; set; }
        public IGalsaRio GalsaRio { get; set; }
        public IMelbeZaDao MelbeZaDao { get; set; }
        public Linker Linker { get; set; }
        public ColorCollectionFactory ColorCollectionFactory { get; set; }
        public PaintLineFactory PaintLineFactory { get; set; }
        public FormulaCostCalc FormulaCostCalc { get; set; }
        public Formulation.FormulatorFactory FormulatorFactory { get; set; }
        public ICustomerFilesDao CustomerFilesDao { get; set; }
        public global::CustomerFiles.ManageDatabases ManageDatabases { get; set; }
        public ActivationStatus ActivationStatus { get; set; }
        public ActivationChangedNotifier ActivationChangedNotifier { get; set; }
        public ITinter Tinter { get; set; }
        public CanisterSettings CanisterSettings { get; set; }
        public TinterUtility TinterUtility { get; set; }
        public TinterSelection TinterSelection { get; set; }
        public LabelPrinterLauncher LabelPrinterLauncher { get; set; }
        public HarmonyLabelPrinterLauncher HarmonyPrinterLauncher { get; set; }
        public CalibrationLauncher CalibrationLauncher { get; set; }
        internal Databases LinkedColorCollections { get; set; }
        public MeasurementConditionsValidator MeasurementConditionsValidator { get; set; }
        public DispenserSetupModel DispenserSetupModel { get; set; }
        public ColorantSets ColorantSets { get; set; }
        public NavigationModel NavigationModel { get; set; }

        // Each screen's models (ApplicationLoader.BuildScreens).
        public FormulaModel FormulaModel { get; set; }
        public CustomerFilesModel CustomerFilesModel { get; set; }
        public HomeMenuModel HomeMenuModel { get; set; }
        public LookupColorModel LookupColorModel { get; set; }
        public MeasureColorModel MeasureColorModel { get; set; }
        public PaletteSearchModel PaletteSearchModel { get; set; }
        public CorrectionModel CorrectionModel { get; set; }
        public ManualEntryModel ManualEntryModel { get; set; }
        public INavigationModeInitializer NoviceColorHarmonyModel { get; set; }
        public INavigationModeInitializer ExpertModel { get; set; }

        // The view models, one for each view of the main window (the DataContexts).
        public NavigationViewModel NavigationViewModel { get; set; }
        public FormulaViewModel FormulaViewModel { get; set; }
        public DispenseViewModel FormulaDispenseViewModel { get; set; }
        public CustomerFilesViewModel CustomerFilesViewModel { get; set; }
        public HomeMenuViewModel HomeMenuViewModel { get; set; }
        public FlyinMenusViewModel FlyinMenusViewModel { get; set; }
        public MenuActionsViewModel MenuActionsViewModel { get; set; }
        public ExpertViewModel ExpertViewModel { get; set; }
        public FormulaResultsViewModel ExpertFormulaResultsViewModel { get; set; }
        public ExpertMeasurementViewModel ExpertMeasurementViewModel { get; set; }
        public ExpertRetrieveSamplesViewModel ExpertRetrieveSamplesViewModel { get; set; }
        internal NoviceViewModel NoviceViewModel { get; set; }
        public LookupColorViewModel LookupColorViewModel { get; set; }
        public MeasureColorViewModel MeasureColorViewModel { get; set; }
        public MeasurementViewModel MeasureColorMeasurementViewModel { get; set; }
        public PaletteSearchViewModel PaletteSearchViewModel { get; set; }
        public MeasurementViewModel PaletteSearchMeasurementViewModel { get; set; }
        public CorrectionViewModel CorrectionViewModel { get; set; }
        public MeasurementViewModel CorrectionMeasurementViewModel { get; set; }
        public ManualEntryViewModel ManualEntryViewModel { get; set; }
        public FormulaEditorControlViewModel ManualEntryFormulaEditorViewModel { get; set; }
        public NoviceColorHarmonyViewModel NoviceColorHarmonyViewModel { get; set; }
        public MeasurementViewModel ColorHarmonyMeasurementViewModel { get; set; }
        public HarmonySearchColorViewModel HarmonySearchColorViewModel { get; set; }
        public ColorHarmonyViewModel ColorHarmonyViewModel { get; set; }
        internal HousekeepingViewModel HousekeepingViewModel { get; set; }
        public SetupOptionsViewModel SetupOptionsViewModel { get; set; }
        public WorkingOptionsViewModel WorkingOptionsViewModel { get; set; }
        public InstrumentViewModel InstrumentViewModel { get; set; }
        public DispenserSetupViewModel DispenserSetupViewModel { get; set; }
        public PrinterSetupViewModel PrinterSetupViewModel { get; set; }
        public ColorMatchSetupViewModel ColorMatchSetupViewModel { get; set; }
        public Housekeeping.ColorHarmony.ColorHarmonySetupViewModel ColorHarmonySetupViewModel { get; set; }
        internal BarCodesSetupViewModel BarcodesSetupViewModel { get; set; }
        public FormulaCostViewModel FormulaCostViewModel { get; set; }
        internal CustomerFilesMaintenanceViewModel CustomerFilesMaintenanceViewModel { get; set; }
        public BackupRestoreViewModel BackupRestoreViewModel { get; set; }
        internal ImportExportViewModel ImportExportViewModel { get; set; }
        internal CustomerFilesOptionsViewModel CustomerFilesOptionsViewModel { get; set; }
        internal AboutWombatViewModel AboutWombatViewModel { get; set; }
        public InstalledOptionsViewModel InstalledOptionsViewModel { get; set; }
        internal UpdatesConfigurationViewModel UpdateConfigurationViewModel { get; set; }
        internal ColorCollectionSetupViewModel ColorCollectionSetupViewModel { get; set; }
    }
}
