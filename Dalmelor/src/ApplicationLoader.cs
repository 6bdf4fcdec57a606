/*
 * Starts the desktop program and also offers a command-line path that only syncs formula books.
 * LoadWombatApplication runs LoadDatabases, BuildServices, BuildScreens and SetDataContexts in
 * that order, and each stage reads what the one before stored on a shared WombatApplicationGraph.
 * LoadDatabases converts the installed formula books and fandecks to the schema chosen on the
 * command line, reporting progress through the instance fields and the schema-update handlers, and
 * then restarts the instrument web service. BuildScreens links the models to each other through
 * events, registers each screen's model with the navigation model, and starts a background thread
 * that waits until the window is shown.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using Activation;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using CustomerFiles;
using Dalmelor.CustomerFiles;
using Dalmelor.CustomerFiles.CustomerFilesCorrection;
using Dalmelor.ColorHarmony;
using Dalmelor.ColorHarmony.ColorHarmonyEngine;
using Dalmelor.Correction;
using Dalmelor.Correction.Formula;
using Dalmelor.Dispensers;
using Dalmelor.Activation;
using Dalmelor.Expert;
using Dalmelor.Expert.Correction;
using Dalmelor.Expert.MenuActions;
using Dalmelor.Expert.Measurement;
using Dalmelor.Expert.Measurement.Averaging;
using Dalmelor.Expert.Rematch;
using Dalmelor.FlyinMenus;
using Dalmelor.Formula;
using Dalmelor.FormulaResults;
using Dalmelor.Housekeeping;
using Dalmelor.Housekeeping.About;
using Dalmelor.Housekeeping.About.InstalledOptions;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.Housekeeping.Instruments.Diagnostics;
using Dalmelor.Housekeeping.Instruments.MeasureXYZLab;
using Dalmelor.Housekeeping.BarCodes;
using Dalmelor.Housekeeping.ColorMatch;
using Dalmelor.Housekeeping.Configuration;
using Dalmelor.Housekeeping.CustomerFiles;
using Dalmelor.Housekeeping.FormulaCost;
using Dalmelor.Housekeeping.Printer;
using Dalmelor.Housekeeping.SetupOptions;
using Dalmelor.Housekeeping.WorkingOptions;
using Dalmelor.Expert.ManualEntry;
using Dalmelor.Expert.ManualEntry.Save;
using Dalmelor.Help;
using Dalmelor.Novice;
using Dalmelor.Rematch;
using Formulation.Formulation703;
using SoldaTix.NetworkUpdates;
using Dalmelor.ManualEntry;
using Dalmelor.LabelPrinter;
using Dalmelor.LookupColor;
using Dalmelor.MeasureColor;
using Dalmelor.Measurement;
using Dalmelor.Navigation;
using Dalmelor.PaintTips;
using Dalmelor.PaletteSearch;
using Dalmelor.Capsure;
using log4net;
using InstrumentDrivers;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.DynamicSplashScreen;
using SoldaTix.Fandeck;
using SoldaTix.Linking;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;
using SoldaTix.ProductNames;
using SoldaTix.Utility;
using GalsaRio;
using GalsaRio.CustomerFiles;
using Dalmelor.Properties;
using GalsaRio.MelbeZa;
using GalsaRio.ProductNames;
using EvreRo;
using EvreRo.Printer;
using EvreRo.Tinters;
using Dalmelor.Tinter;
using Dalmelor.Tinter.TinterSelection;

namespace Dalmelor
{
    /// <summary>
    /// One instance carries the conversion progress state: VerifyVersion2Schema and
    /// VerifyFandecksUpdated write the progress target and the four counter fields, and the three
    /// schema-update handlers read them. The private helpers are static and keep nothing on the
    /// instance, so LoadDatabases, BuildServices and BuildScreens hand their work to each other
    /// through the WombatApplicationGraph instead.
    /// </summary>
    public class ApplicationLoader
    {
        /// <summary>
        /// Progress target for the schema-update handlers. VerifyFandecksUpdated and the Version2
        /// branch of VerifyVersion2Schema assign it before they subscribe any handler. The handlers
        /// call UpdateProgress on it with no null check, so a handler raised before that assignment
        /// would throw a NullReferenceException.
        /// </summary>
        private IProgress m_progressUpdater;
        /// <summary>
        /// Counters for the formula-book pass. The total is the list count, and the current value
        /// runs from 1 up to that total as the loop advances. OnSchemaUpdateBusyTextChanged formats
        /// both into the X of Y text; for example, the second of five books gives 2 and 5.
        /// </summary>
        private int m_totalFormulaBooks;
        private int m_currentFormulaBook;
        /// <summary>
        /// Counters for the fandeck pass, kept apart from the formula-book ones. The fandeck pass
        /// runs after the formula-book pass, restarts its own count at zero and shows its own total
        /// through OnSchemaUpdateBusyTextChangedFandeck.
        /// </summary>
        private int m_totalFandecks;
        private int m_currentFandeck;

        /// <summary>
        /// A single log4net logger for the class, used by the static helpers and the instance
        /// methods alike.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ApplicationLoader));

        /// <summary>
        /// Command-line update path: builds its own DAO factory for the schema chosen on the
        /// command line and syncs every formula book to it. It creates no UI.
        /// </summary>
        public void UpdateRaimaFormulaBooks()
        {
            Log.Info("Update passed on command line. Updating formula book information");
            // This runs before the DaoFactory is built because the data layer takes the server,
            // credentials and limits from SettingsHelper. LoadDatabases and
            // RestoreSchema1FormulaBook make the same call before they touch any database.
            UseConnectionSettings();


            // This path makes its own color library, color math and settings objects and shares
            // none of them with LoadDatabases. Nothing here shows a window, so the sync uses only
            // these objects.
            ColorLib colorLib = new ColorLib();
            ColorMath colorMath = new ColorMath();
            SettingsWrapper settingsWrapper = new SettingsWrapper();

            // The schema is read once and passed to both the DaoFactory and UpdateDatabase, so the
            // DAOs and the sync work against the same schema.
            EFormulaBookSchema formulaBookSchema = GetFormulaBookSchema();

            // Fandeck colors use the daylight illuminant, as in LoadDatabases. The Cancelable is
            // new and nothing in this method cancels it. The bar code set comes from the
            // SettingsWrapper made just above.
            DaoFactory daoFactory = new DaoFactory(
                new FandeckColorFactory(colorLib, colorMath, EColorMath16Illuminant.Daylight),
                settingsWrapper, 
                EApplicationType.WCP,
                formulaBookSchema, 
                new Cancelable(), 
                settingsWrapper.SelectedBarCodeSetForDatabase);

            // The collection factory gets the installed databases DAO and a GalsaRio object from
            // CreateGalsaRio(true), the same arguments BuildServices gives its own collection
            // factory.
            ColorCollectionFactory colorCollectionFactory = new ColorCollectionFactory(daoFactory.CreateInstalledDatabasesDao(),settingsWrapper, daoFactory.CreateGalsaRio(true));

            // AsReadOnly wraps the list from GetAllFormulaBooks, so DatabaseSync gets a view it
            // cannot add to or remove from. The formula book DAO comes from the same factory, so
            // it uses the same schema.
            UpdateDatabase
                (colorCollectionFactory.GetAllFormulaBooks().AsReadOnly(), 
                    daoFactory.CreateFormulaBookRaimaDao(),
                    formulaBookSchema,
                    EApplicationType.WCP, daoFactory);

            Log.Info("Update is complete, shutting down.");
            
        }

        /// <summary>
        /// Hands the server, login and limits of the settings to the data layer (SettingsHelper),
        /// which every database connection reads.
        /// </summary>
        private static void UseConnectionSettings()
        {
            SettingsHelper.ConnectionString = Dalmelor.Properties.Settings.Default.ConnectionString;
            // The settings store the credentials encrypted; they are decrypted with SimpleAES
            // here, and SettingsHelper receives only the decrypted form.
            SettingsHelper.ConnectionCredentials = new SimpleAES().DecryptString(Dalmelor.Properties.Settings.Default.ConnectionCredentials);
            // The row limit and connection timeout are copied with no range check, so the data
            // layer gets whatever the settings file holds.
            SettingsHelper.SqlMaxRows = Dalmelor.Properties.Settings.Default.SqlMaxRows;
            SettingsHelper.SqlConnectionTimeout = Dalmelor.Properties.Settings.Default.SqlConnectionTimeout;
        }

        /// <summary>
        /// The command line is matched as a substring, and "/raima" is checked before "/schema1".
        /// When neither switch is present, the schema defaults to Version2.
        /// </summary>
        private static EFormulaBookSchema GetFormulaBookSchema()
        {
            // Environment.CommandLine holds the program path as well as the arguments, and
            // string.Contains compares ordinally, so the match is case-sensitive: "/RAIMA" does
            // not select Raima and falls through to the next test.
            if(Environment.CommandLine.Contains("/raima"))
                return EFormulaBookSchema.Raima;
            if(Environment.CommandLine.Contains("/schema1"))
                return EFormulaBookSchema.Version1;
            // Version2 applies when no switch is given. VerifyVersion2Schema converts formula
            // books only under this value; under Version1 it only rejects books already on the SQL
            // schema.
            return EFormulaBookSchema.Version2;
        }

        /// <summary>
        /// Copies label.bmp from the last database in the list into the install directory's Images
        /// folder, creating that folder if needed. A null or empty list is ignored. Copy failures
        /// are only logged.
        /// </summary>
        private void SetLabelBmp(IList<IDatabase> logoDatabases, IFileUtils fu)
        {
            if (logoDatabases == null || logoDatabases.Count < 1) return;
                try
                {
                    // Only the last database in the list supplies the bitmap. With three logo
                    // databases index 2 is used and the first two are ignored; with one database
                    // index 0 is used.
                    int lastIndex = logoDatabases.Count - 1;
                    string sourcePath = Path.Combine(logoDatabases[lastIndex].Path, "label.bmp");
                    // The destination is a folder, not a file path. It is created under the
                    // install directory when missing, and the copy call is given the folder.
                    string destinationPath = Path.Combine(EvreRo.WombatConfig.GetInstallDirectory(), "Images");

                    if (!fu.DirectoryExist(destinationPath))
                    {
                        fu.CreateDirectory(destinationPath);
                    }
                    fu.CopyFileToDirectory(sourcePath, destinationPath);
                }
                catch (Exception ex)
                {
                    // An exception from building the paths, creating the folder or copying lands
                    // here. Loading then carries on without the bitmap and logs only a warning.
                    Log.Warn("Unable to copy label.bmp.", ex);
                }

            
        }

        /// <summary>
        /// Blocks the calling thread until waitOnWindowShowEvent is signalled, so it must run off
        /// the UI thread. Otherwise a message box shown here could not appear before the window
        /// that signals the event is shown.
        /// </summary>
        private static void DoPostWindowShowActions(ISettingsWrapper settingsWrapper, IManageDatabases manageDatabases, 
            DispenserSetupViewModel dispenserSetupViewModel,IDispenserSetupModel dispenserSetupModel,
            IMelbeZaDao melbeZaDao, IMessageShower messageBoxShower,
            WaitHandle waitOnWindowShowEvent)
        {
            // BuildScreens runs this on a background thread, and the handle comes from the caller
            // of LoadWombatApplication. Because the thread is a background thread, it does not
            // keep the process alive if the program exits while it still waits.
            waitOnWindowShowEvent.WaitOne();
            
            // The colorant set check runs against the MelbeZa DAO. A true result brings up a
            // warning and a log entry and nothing more, and the remaining steps still run.
            if (dispenserSetupModel.CheckForColorantSetNameDBUpdate(melbeZaDao))
            {
                messageBoxShower.ShowWarning(Strings.DuplicateColorantMessage);
                Log.Info(Strings.DuplicateColorantMessage);
            }

            if (settingsWrapper.CustomerFiles)
            {
                // Backup agents are started only when customer files are enabled.
                manageDatabases.ActivateBackupAgents(settingsWrapper.AutoBackupInterval, settingsWrapper.AutoBackupCustomerDbPathNew);
            }

            // Nothing but the event subscription below holds the reminder. No field keeps it, so
            // the view model's event keeps it reachable.
            DispenserPurgeReminder dispenserPurgeReminder = new DispenserPurgeReminder(settingsWrapper, messageBoxShower);
            // Hooks the purge reminder to interval changes so that changing the setting restarts
            // its timer.
            dispenserSetupViewModel.UpdateDispenserPurgeInterval += dispenserPurgeReminder.ReActivatePurgeReminderTimer;
        }

      

        /// <summary>
        /// Builds the customer-files correction launcher around a mistint MeasurementModel and
        /// MeasurementViewModel of its own, which no other screen built in this class shares. The
        /// correction, formulation, cost and installed-database services are the shared ones passed
        /// in. The labels come from the Strings resources.
        /// </summary>
        private static CustomerFilesCorrectionLauncher InitializeCustomerFilesCorrectionLauncher(Window mainWindow, IInstrumentDriverManager driverManager, ISettingsWrapper settingsWrapper, IMessageShower messageBoxShower, 
            BusyIndicatorViewModel busyIndicatorViewModel, SpotSizeModel spotSizeModel, CalibrationLauncher calibrationLauncher, ICorrectFormulaModel correctFormulaModel, 
            Formulation.FormulatorFactory formulatorFactory, ICustomerFilesModel customerFilesModel, IFormulaCostCalc formulaCostCalc, 
            IInstalledDatabasesDao installedDatabasesDao, IMeasurementConditionsValidator measurementConditionsValidator)
        {

            MeasurementModel measurementModel = new MeasurementModel(spotSizeModel,
                                                               settingsWrapper, driverManager,
                                                               measurementConditionsValidator);

            MeasurementViewModel measureMistintViewModel = new MeasurementViewModel(measurementModel,
                                                                     messageBoxShower, calibrationLauncher,
                                                                     busyIndicatorViewModel);
            // Initialized here at creation time rather than when it first becomes visible, because
            // the launcher receives this view model up front.
            measureMistintViewModel.InitializeOnFirstVisibility();

            
            // Besides the shared services, the launcher gets three resource strings and the
            // application's Settings.Default object itself, not the SettingsWrapper.
            return new CustomerFilesCorrectionLauncher(
                mainWindow,
                messageBoxShower,
                measurementModel,
                measureMistintViewModel,
                correctFormulaModel,
                customerFilesModel,
                formulatorFactory,
                installedDatabasesDao,
                formulaCostCalc,
                Strings.Quart,
                Strings.Cost,
                Strings.PriceBand,
                Dalmelor.Properties.Settings.Default);
        }

        /// <summary>
        /// Builds the color harmony launcher and gives it both a measurement model and a color
        /// search model. Each call makes new ColorHarmonyModel, MeasurementModel and
        /// HarmonySearchColorModel instances, so none of them is shared with the novice Color
        /// Harmony screen built in InitializeNoviceColorHarmonyMVVM.
        /// </summary>
        private static IColorHarmonyLauncherWithGetSource InitializeColorHarmonyWithGetSourceLauncher(
            SpotSizeModel spotSizeModel,
            ISettingsWrapper settingsWrapper,
            InstrumentDriverManager instrumentDriverManager,
            ColorCollectionFactory colorCollectionFactory,
            IGalsaRio galsaRio,
            CalibrationLauncher calibrationLauncher,
            ColorLib colorLib,
            IColorHarmony colorHarmony,
            IFandeckDao fandeckDao,
            HarmonyLabelPrinterLauncher printerLauncher,
            IMelbeZaDao melbeZaDao,
            IMeasurementConditionsValidator measurementConditionsValidator)
        {
            // The last argument is false, as for the harmony model the novice screen receives. The
            // model inside the plain ColorHarmonyLauncher built in BuildScreens gets true.
            ColorHarmonyModel colorHarmonyModel = new ColorHarmonyModel(colorCollectionFactory, settingsWrapper, colorHarmony, fandeckDao, melbeZaDao, false);
            MeasurementModel measurementModel = new MeasurementModel(spotSizeModel, settingsWrapper, instrumentDriverManager, measurementConditionsValidator);

            var harmonySearchColorModel = new HarmonySearchColorModel(colorCollectionFactory, galsaRio, melbeZaDao);
            // This launcher gets a message box factory instead of the main window's shower that
            // the other launchers receive.
            var messageBoxFactory = new MessageBoxShowerFactory();
            
            return new ColorHarmonyLauncherWithGetSource(
                colorHarmonyModel,
                measurementModel,
                harmonySearchColorModel,
                calibrationLauncher,
                messageBoxFactory,
                settingsWrapper, 
                colorLib,
                printerLauncher);

        }

        /// <summary>
        /// Only UpdateRaimaFormulaBooks calls this. The application type goes both to the
        /// DatabaseSync constructor and to Sync, and the sync works over the read-only formula book
        /// list it is handed.
        /// </summary>
        private static void UpdateDatabase(System.Collections.ObjectModel.ReadOnlyCollection<IDatabase> formulabooks, IFormulaBookDao formulaBookDao, EFormulaBookSchema formulaBookSchema, EApplicationType applicationType, IDaoFactory daoFactory)
        {
            var syncer = new DatabaseSync(formulabooks, formulaBookDao, formulaBookSchema, applicationType, daoFactory);
            syncer.Sync(applicationType);
        }

        /// <summary>
        /// Builds the model behind ExpertCorrectionLauncher with a MeasurementModel of its own,
        /// separate from the expert screen's averaging model. BuildServices calls it once and
        /// passes a newly created paint line DAO, which only the geometry filter made here uses.
        /// </summary>
        private static ExpertCorrectionModel CreateExpertCorrectionModel(
            InstrumentDriverManager driverManager,
            ISettingsWrapper settingsWrapper,
            SpotSizeModel spotSizeModel,
            IPaintLineFactory paintLineFactory,
            IGalsaRio galsaRio,
            IPaintLineDao paintLineDao,
            IMeasurementConditionsValidator measurementConditionsValidator)
        {
            var measurementModel = new MeasurementModel(spotSizeModel, settingsWrapper, driverManager, measurementConditionsValidator);
            MistintMeasurementModeDeterminer mistintMeasurementModeDeterminer = new MistintMeasurementModeDeterminer();
            TargetMeasurementModeDeterminer targetMeasurementModeDeterminer = new TargetMeasurementModeDeterminer();
            // The mistint determiner is set as the current one at creation. Both determiners are
            // also passed to the correction model, which can switch between them.
            measurementModel.SetCurrentMeasurementModeDeterminer(mistintMeasurementModeDeterminer);

            // This geometry filter wraps the paint line DAO passed in. It is a different instance
            // from the filter that BuildServices gives to the navigation model and the measurement
            // conditions validator.
            PaintLineGeometryFilter paintLineGeometryFilter = new PaintLineGeometryFilter(paintLineDao);
            var expertCorrectionModel = new ExpertCorrectionModel(
                paintLineFactory,
                settingsWrapper,
                measurementModel,
                mistintMeasurementModeDeterminer,
                targetMeasurementModeDeterminer,
                galsaRio, 
                paintLineGeometryFilter);

            return expertCorrectionModel;
        }

        /// <summary>
        /// Builds the expert menu actions and stores their view model on the graph. It runs at the
        /// end of InitializeExpertMVVM because the listener and the menu view model need the expert
        /// view model and the expert measurement view model, and both exist only by then.
        /// </summary>
        private static void InitializeMenuActionsMVVM(
            WombatApplicationGraph wombat, 
            ISettingsWrapper settingsWrapper, 
            IMessageShower messageShower, 
            CapsureRetrieverLauncher capsureLauncher,
            IExpertViewModel expertViewModel, 
            PaintTipsLauncher paintTipsLauncher,
            IColorHarmonyLauncherWithGetSource colorHarmonyLauncher,
            IExpertMeasurementConnection expertMeasurementConnection)
        {
            Log.Info("Initializing Menu Actions MVVM");
            var menuActionsModel = new MenuActionsModel(settingsWrapper,
                                                        capsureLauncher,
                                                        new ExpertCapsureListener(expertViewModel));
            var menuActionsViewModel = new MenuActionsViewModel(menuActionsModel,
                                                                paintTipsLauncher,
                                                                colorHarmonyLauncher,
                expertMeasurementConnection, messageShower);

            // SetDataContexts later binds this view model to ExpertMenuActionView.
            wombat.MenuActionsViewModel = menuActionsViewModel;

        }

        /// <summary>
        /// Builds the expert screen and returns its ExpertModel, which BuildScreens registers as
        /// the Expert navigation initializer. It makes its own FormulaResultsModel instead of
        /// taking the one the novice screens share. It subscribes the expert view model to events
        /// from several shared models. Last, it fills the connection and rematch containers that
        /// other objects were given while still empty.
        /// </summary>
        private static INavigationModeInitializer InitializeExpertMVVM(WombatApplicationGraph wombat, Window mainWindow, ISetFocus expertView,
                                                         IDaoFactory daoFactory,
                                                         ColorCollectionFactory colorCollectionFactory,
                                                         IPaintLineFactory paintLineFactory,
                                                         Formulation.FormulatorFactory formulatorFactory,
                                                         IMessageShower messageShower,
                                                         IBusyIndicator busyIndicatorViewModel,
                                                         FormulaModel formulaModel,
                                                         ISettingsWrapper settingsWrapper,
                                                         InstrumentDriverManager driverManager,
                                                         FormulaEditorLauncher formulaEditorLauncher,
                                                         MeasureMistintLauncher correctFormulaLauncher,
                                                         CalibrationLauncher calibrationLauncher,
                                                         IFormulaResultsVisiblityHolder formulaResultsHolder,
                                                         SpotSizeModel spotSizeModel,
                                                         CapsureRetrieverLauncher capsureRetrieverLauncher,
                                                         ILinker linker,
                                                         ColorLib colorLib, 
                                                         IColorMath colorMath16,
                                                         IPaletteSearchHelper paletteSearchHelper,
                                                         PaintTipsLauncher paintTipsLauncher,
                                                         FormulaViewModel formulaViewModel,
                                                         ICustomerFilesViewModelHelper customerFilesViewModel,
                                                         FormulaCostCalc formulaCostCalc,
                                                         IExpertCorrectionCompletedModel expertCorrectionCompletedModel,
                                                         ExpertMeasurementConnectionContainer expertConnectionControllerContainer,
                                                         ExpertModelRematchContainer expertModelRematchContainer, 
                                                         INavigationModel navigationModel,
                                                         IColorHarmonyLauncher colorHarmonyLauncher,
                                                         IColorHarmonyLauncherWithGetSource colorHarmonyWithGetSourceLauncher,
                                                         ICancelable cancelable,
                                                         ICustomerFilesModel customerFilesModel,
                                                         IMeasurementConditionsValidator measurementConditionsValidator)
        {
            Log.Info("Initializing Expert MVVM");

            // This results model is separate from the one BuildScreens gives the novice screens
            // and customer files. It is linked to the same FormulaModel, so both results models
            // push selected formulas into one formula view.
            var formulaResultsModel = new FormulaResultsModel(formulatorFactory, settingsWrapper, 
                                                              paintLineFactory, driverManager, formulaCostCalc);
            var formulaResultsViewModel = new FormulaResultsViewModel(formulaResultsModel,
                                                                      formulaEditorLauncher,
                                                                      correctFormulaLauncher,
                                                                      settingsWrapper,
                                                                      messageShower,
                                                                      busyIndicatorViewModel,
                                                                      calibrationLauncher, formulaModel,
                                                                      expertConnectionControllerContainer, 
                                                                      colorHarmonyLauncher);
            wombat.ExpertFormulaResultsViewModel = formulaResultsViewModel;


            // These two subscriptions link the formula results and the formula model in both
            // directions: a selection change flows one way and a can-size change flows back.
            formulaResultsModel.SelectedFormulaChanged += formulaModel.OnSelectedFormulaChanged;
            formulaModel.CostCanSizeChanged += formulaResultsModel.OnCanSizeChange;

            // A PaletteSearch service for ExpertModel, distinct from the PaletteSearchModel behind
            // the novice Palette Search screen. It uses the palette search helper that
            // BuildScreens builds for the expert screen.
            var paletteSearch = new PaletteSearch.PaletteSearch(daoFactory, linker, colorLib, colorMath16, settingsWrapper, paletteSearchHelper);
            var expertModel = new ExpertModel(daoFactory, colorCollectionFactory, paintLineFactory, formulatorFactory,
                formulaResultsModel, settingsWrapper, paletteSearch, linker);
            // The averager launcher uses mainWindow as the owner of its dialogs. It reports
            // averaged results by calling expertModel.OnMeasurementCompleted directly as a
            // delegate, not through an event subscription.
            var measurementAverager = new MeasurementAveragerLauncher(spotSizeModel, settingsWrapper, 
                calibrationLauncher,mainWindow, expertModel.OnMeasurementCompleted, driverManager, measurementConditionsValidator);

            var averager = new MeasurementAverager();
            // This measurement model uses the averager constructor, unlike the per-screen models
            // built elsewhere. Each screen gets its own MeasurementModel, so its events reach only
            // that screen's subscribers.
            var measurementModel = new MeasurementModel(spotSizeModel, settingsWrapper, averager, driverManager, measurementConditionsValidator);

            var expertMeasurementViewModel = new ExpertMeasurementViewModel(measurementModel,
                                                              messageShower,
                                                              busyIndicatorViewModel, 
                                                              calibrationLauncher,
                                                              measurementAverager);
            wombat.ExpertMeasurementViewModel = expertMeasurementViewModel;
            
            // The sample retriever gets its own RetrieveSamplesModel over the driver manager and
            // uses the main window as the owner of what it opens.
            var sampler = new RetrieveSamplesLauncher(mainWindow, new RetrieveSamplesModel(driverManager, settingsWrapper), messageShower);


            
            // This view model shares the averaging measurementModel with
            // ExpertMeasurementViewModel, so both expert views drive one model, and its completion
            // reaches the single subscription below.
            var expertRetrieveSamplesViewModel = new ExpertRetrieveSamplesViewModel(measurementModel, sampler, messageShower, busyIndicatorViewModel);

            wombat.ExpertRetrieveSamplesViewModel = expertRetrieveSamplesViewModel;
            // The expert model feeds selected formulas into the shared FormulaModel, as the
            // results model above and the novice screen models do.
            expertModel.SelectedFormulaChanged += formulaModel.OnSelectedFormulaChanged;
            // Completed measurements from both this model and the averager launcher go to
            // expertModel.OnMeasurementCompleted.
            measurementModel.MeasurementCompleted += expertModel.OnMeasurementCompleted;
            // The view model gets two new BackgroundWorker objects of its own, so its background
            // jobs share no worker with the lookup, measure or correction screens.
            var expertViewModel = new ExpertViewModel(expertModel,
                                                      messageShower,
                                                      new BackgroundWorker(),
                                                      new BackgroundWorker(),
                                                      busyIndicatorViewModel,
                                                      formulaResultsHolder,
                                                      customerFilesViewModel,
                                                      expertConnectionControllerContainer,  
                                                      expertView,
                                                      cancelable);
            // OnFormulaChanged is subscribed to both the customer-files view-model helper and the
            // model, so a change raised by both is handled twice.
            customerFilesViewModel.CustomerFilesSelectedFormulaChanged += expertViewModel.OnFormulaChanged;
            customerFilesModel.CustomerFilesSelectedFormulaChanged += expertViewModel.OnFormulaChanged;
            wombat.ExpertViewModel = expertViewModel;
            // The lookup, measure and palette search view models also subscribe to SaveFormula on
            // the shared FormulaViewModel, so one save request raised there reaches all four
            // handlers.
            formulaViewModel.SaveFormula += expertViewModel.OnSaveFormula;
            // The start of a measurement comes from the measurement view model here, while the
            // completed result comes through the expert model subscription above.
            expertMeasurementViewModel.MeasurementTriggered += expertViewModel.OnMeasurementStarted;
            // BuildScreens passes the navigation model both as expertCorrectionCompletedModel and
            // as navigationModel, so the navigation model raises this correction-completed event.
            expertCorrectionCompletedModel.ExpertCorrectionCompleted += expertViewModel.OnCorrectionSelectionsCompleted;

            // now that we are done initializing this one, make sure the menu actions get it
            InitializeMenuActionsMVVM(wombat, settingsWrapper, messageShower, capsureRetrieverLauncher,
                expertViewModel, paintTipsLauncher, colorHarmonyWithGetSourceLauncher, expertMeasurementViewModel);

            // The containers are filled only here, so anything resolving through them before this
            // call does not get the expert connection or loader.
            expertConnectionControllerContainer.SetExpertMeasurementConnection(expertMeasurementViewModel, navigationModel, customerFilesViewModel);
            expertModelRematchContainer.SetExpertModeExternalLoader(expertModel);
            // The ExpertModel is returned as the Expert mode initializer. The expert view model
            // and the other objects built here stay reachable through the graph and the event
            // subscriptions.
            return expertModel;
            
        
        }

        /// <summary>
        /// Builds the novice Color Harmony screen from a measurement source, a search source and
        /// the harmony model that BuildScreens created with false. It returns the
        /// NoviceColorHarmonyModel that combines them, and BuildScreens registers that model for
        /// ColorHarmony mode.
        /// </summary>
        private static INavigationModeInitializer InitializeNoviceColorHarmonyMVVM(
            WombatApplicationGraph wombat,
            IMessageShower shower,
            SpotSizeModel spotSizeModel,
            ISettingsWrapper settingsWrapper,
            IInstrumentDriverManager driverManager,
            CalibrationLauncher calibrationLauncher,
            IBusyIndicator busyIndicatorViewModel,
            ColorCollectionFactory colorCollectionFactory,
            IGalsaRio galsaRio,
            ColorLib colorLib,
            ColorHarmonyModel harmonyModel,
            HarmonyLabelPrinterLauncher printerLauncher,
            IMelbeZaDao melbeZaDao,
            IMeasurementConditionsValidator measurementConditionsValidator)
        {
            Log.Info("Initializing Color Harmony MVVM");

            var measurementModel = new MeasurementModel(spotSizeModel, settingsWrapper, driverManager, measurementConditionsValidator);

            var measurementViewModel = new MeasurementViewModel(measurementModel, shower, calibrationLauncher, busyIndicatorViewModel);

            // Stored for SetDataContexts, which binds it to the measurement view inside
            // ColorHarmonyView.
            wombat.ColorHarmonyMeasurementViewModel = measurementViewModel;

            // This instance is separate from the HarmonySearchColorModel that
            // InitializeColorHarmonyWithGetSourceLauncher makes.
            var harmonySearchColorModel = new HarmonySearchColorModel(colorCollectionFactory, galsaRio, melbeZaDao);
            var harmonySearchColorViewModel = new HarmonySearchColorViewModel(harmonySearchColorModel, shower,
                                                                              busyIndicatorViewModel);

            wombat.HarmonySearchColorViewModel = harmonySearchColorViewModel;

          

            // The harmony view model and the combining model below hold the same harmonyModel
            // instance, so both work on one harmony state on this screen.
            var harmonyViewModel = new ColorHarmonyViewModel(harmonyModel, shower, busyIndicatorViewModel, printerLauncher);

            wombat.ColorHarmonyViewModel = harmonyViewModel;

            // Combines the measurement and lookup sources with the shared harmony model. This
            // per-screen measurement model is the one bound to MeasureColorView.
            var colorHarmonyModel = new NoviceColorHarmonyModel(measurementModel, harmonySearchColorModel,
                                                                harmonyModel, settingsWrapper, colorLib);

            var colorHarmonyViewModel = new NoviceColorHarmonyViewModel(colorHarmonyModel, shower);
            wombat.NoviceColorHarmonyViewModel = colorHarmonyViewModel;
            // Here only collection list changes refresh the search view model. Unlike the lookup
            // screen, this screen does not subscribe to paint line list changes.
            settingsWrapper.ColorCollectionListChanged += harmonySearchColorViewModel.OnColorCollectionListChanged;
            return colorHarmonyModel;
        }

        /// <summary>
        /// Builds the Lookup Color screen over the shared results model and returns its model for
        /// LookupColor navigation and for customer files. BuildScreens passes fandeckModelHelper as
        /// formulaBookModelHelper; Measure Color and Palette Search receive the same helper
        /// instance.
        /// </summary>
        private static LookupColorModel InitializeLookupColorMVVM(WombatApplicationGraph wombat,
                                                                  IMessageShower messageBoxShower,
                                                                  ISettingsWrapper settingsWrapper,
                                                                  IBusyIndicator busyIndicatorViewModel,
                                                                  FormulaModel formulaModel,
                                                                  FormulaViewModel formulaViewModel,
                                                                  FormulaResultsModel formulaResultsModel,
                                                                  DaoFactory daoFactory,
                                                                  ColorCollectionFactory colorCollectionFactory,
                                                                  ILookupColorModelHelper formulaBookModelHelper, 
                                                                  ICustomerFilesViewModelHelper customerFilesViewModelHelper, 
                                                                  IPaintLineFactory paintLineFactory)
        {
            Log.Info("Initializing Lookup Color MVVM");
            
            
            var lookupColorModel = new LookupColorModel(daoFactory, colorCollectionFactory, formulaBookModelHelper, 
                                                        settingsWrapper, formulaResultsModel, paintLineFactory);
            // The view model gets two new BackgroundWorker objects and the customer files helper,
            // and it also subscribes to the shared SaveFormula event below.
            var lookupColorViewModel = new LookupColorViewModel(lookupColorModel,
                                                                messageBoxShower,
                                                                busyIndicatorViewModel,
                new BackgroundWorker(), new BackgroundWorker(), customerFilesViewModelHelper);
            // Can size changes come down from the shared formula model, and the selected formula
            // goes back up to it at the end. The measure, palette and correction screens get the
            // same two-way link.
            formulaModel.CanSizeChanged += lookupColorModel.OnCanSizeChanged;
            formulaViewModel.SaveFormula += lookupColorViewModel.OnSaveFormula;
            
            // Both collection-list and paint-line-list changes refresh the same handler.
            settingsWrapper.ColorCollectionListChanged += lookupColorViewModel.OnColorCollectionListChanged;
            settingsWrapper.PaintLineListChanged += lookupColorViewModel.OnColorCollectionListChanged;
            wombat.LookupColorViewModel = lookupColorViewModel;
            lookupColorModel.SelectedFormulaChanged += formulaModel.OnSelectedFormulaChanged;
            return lookupColorModel;
        }

        /// <summary>
        /// Builds the Measure Color screen with its own MeasurementModel, whose taken and completed
        /// events both go to MeasureColorModel. It returns that model for MeasureColor navigation,
        /// customer files and rematch.
        /// </summary>
        private static MeasureColorModel InitializeMeasureColorMVVM(
            WombatApplicationGraph wombat,
            IMessageShower messageBoxShower, 
            ISettingsWrapper settingsWrapper, 
            ColorLib colorLib,
            IBusyIndicator busyIndicatorViewModel, 
            FormulaModel formulaModel,
            ILookupColorModelHelper fandeckModelHelper,
            SpotSizeModel spotSizeModel,
            CalibrationLauncher calibrationLauncher, 
            ICustomerFilesViewModelHelper customerFilesViewModelHelper, 
            FormulaViewModel formulaViewModel,
            IFormulaResultsModel formulaResultsModel,
            IInstrumentDriverManager driverManager,
            IMeasurementConditionsValidator measurementConditionsValidator)
        {
            Log.Info("Initializing Measure Color MVVM");
            var measurementModel = new MeasurementModel(spotSizeModel,settingsWrapper, driverManager, measurementConditionsValidator);

            var measurementViewModel = new MeasurementViewModel(measurementModel,
                                                               messageBoxShower, calibrationLauncher, busyIndicatorViewModel);

            wombat.MeasureColorMeasurementViewModel = measurementViewModel;
            // MeasureColorModel gets the shared fandeckModelHelper and the shared results model
            // but no measurement model. Measurements reach it only through the two event
            // subscriptions that follow.
            var measureColorModel = new MeasureColorModel(fandeckModelHelper, colorLib, settingsWrapper, formulaResultsModel);
            measurementModel.MeasurementCompleted += measureColorModel.OnMeasurementCompleted;
            measurementModel.MeasurementTaken += measureColorModel.OnMeasurementTaken;
            formulaModel.CanSizeChanged += measureColorModel.OnCanSizeChanged;
            // One BackgroundWorker is passed here, where the lookup screen passes two.
            var measureColorViewModel = new MeasureColorViewModel(measureColorModel, messageBoxShower, busyIndicatorViewModel, new BackgroundWorker(), customerFilesViewModelHelper);
            measureColorModel.SelectedFormulaChanged += formulaModel.OnSelectedFormulaChanged;
            formulaViewModel.SaveFormula += measureColorViewModel.OnSaveFormula;
            wombat.MeasureColorViewModel = measureColorViewModel;

            return measureColorModel;
        }

        /// <summary>
        /// Builds Palette Search with its own MeasurementModel and returns PaletteSearchModel. The
        /// view model is both handed back through the out parameter and stored on the graph. This
        /// screen subscribes only to MeasurementCompleted, whereas Measure Color also takes
        /// MeasurementTaken.
        /// </summary>
        private static PaletteSearchModel InitializePaletteSearchMVVM(
            WombatApplicationGraph wombat,
            IMessageShower messageBoxShower,
            ISettingsWrapper settingsWrapper,
            SpotSizeModel spotSizeModel,
            CalibrationLauncher calibrationLauncher,
            IBusyIndicator busyIndicatorViewModel,
            DaoFactory daoFactory,
            ColorCollectionFactory colorCollectionFactory,
            ILinker linker, IColorMath colorMath16, ColorLib colorLib,
            ILookupColorModelHelper formulaBookModelHelper,
            ILookupColorModelHelper fandeckFormulationOptionsHelper,
            ILookupColorModelHelper paletteSearchFormulationOptionsHelper,
            IFormulaResultsModel formulaResultsModel, 
            ICustomerFilesViewModelHelper customerFilesViewModelHelper,
            FormulaViewModel formulaViewModel,
            FormulaModel formulaModel,
            IPaintLineFactory paintLineFactory,
            out PaletteSearchViewModel viewModel,
            IInstrumentDriverManager driverManager,
            IMeasurementConditionsValidator measurementConditionsValidator)
        {
            Log.Info("Initializing Palette Search MVVM");
            var measurementModel = new MeasurementModel(spotSizeModel,settingsWrapper, driverManager, measurementConditionsValidator);

            var measurementViewModel = new MeasurementViewModel(measurementModel, messageBoxShower, calibrationLauncher, busyIndicatorViewModel);
            wombat.PaletteSearchMeasurementViewModel = measurementViewModel;
            // This helper is built for this screen; the expert screen gets a different
            // PaletteSearchHelper from BuildScreens.
            var palleteSearchHelper = new PaletteSearchHelper(colorMath16, colorLib, settingsWrapper);
            // The formulation helper takes the palette search options helper and a new GalsaRio
            // from CreateGalsaRio(true), not the one stored on the graph.
            var paletteFormulationHelper = new PaletteFormulationHelper(paletteSearchFormulationOptionsHelper, daoFactory.CreateGalsaRio(true), paintLineFactory, linker, settingsWrapper);
            // Three lookup helpers reach this model: the formula book helper built in
            // BuildScreens, the shared fandeck helper, and the palette search helper by way of the
            // formulation helper.
            var paletteSearchModel = new PaletteSearchModel(daoFactory, colorCollectionFactory, linker,
                colorLib, palleteSearchHelper,
                formulaBookModelHelper, fandeckFormulationOptionsHelper,
                formulaResultsModel, settingsWrapper, new ReflectanceSetFactory(), paletteFormulationHelper);
            viewModel = new PaletteSearchViewModel(paletteSearchModel, busyIndicatorViewModel, messageBoxShower, customerFilesViewModelHelper);
            formulaViewModel.SaveFormula += viewModel.OnSaveFormula;
            wombat.PaletteSearchViewModel = viewModel;
            measurementModel.MeasurementCompleted += paletteSearchModel.OnMeasurementCompleted;
            paletteSearchModel.SelectedFormulaChanged += formulaModel.OnSelectedFormulaChanged;
            formulaModel.CanSizeChanged += paletteSearchModel.OnCanSizeChanged;
            return paletteSearchModel;
        }

        /// <summary>
        /// Builds Formula Correction. It takes concrete MessageBoxShower, SettingsWrapper and
        /// PaintLineFactory types where the other screens take interfaces. Its CorrectionModel both
        /// receives this screen's measurements and chooses their measurement mode.
        /// </summary>
        private static CorrectionModel InitializeFormulaCorrectionMVVM(
            WombatApplicationGraph wombat,
            MessageBoxShower messageBoxShower,
            SettingsWrapper settingsWrapper, 
            ColorLib colorLib,
            DaoFactory daoFactory,
            IBusyIndicator busyIndicatorViewModel,
            PaintLineFactory paintLineFactory,
            FormulaModel formulaModel,
            Formulation.FormulatorFactory formulatorFactory,
            SpotSizeModel spotSizeModel,
            CalibrationLauncher calibrationLauncher,
            IFormulaResultsModel formulaResultsModel,
            ICustomerFilesViewModelHelper customerFilesViewModelHelper,
            IInstrumentDriverManager driverManager,
            IMeasurementConditionsValidator measurementConditionsValidator)
        {
            Log.Info("Initializing Correction MVVM");
            var measurementModel = new MeasurementModel(spotSizeModel,settingsWrapper, driverManager, measurementConditionsValidator);

            var measurementViewModel = new MeasurementViewModel(
                measurementModel, messageBoxShower, calibrationLauncher, busyIndicatorViewModel);
            wombat.CorrectionMeasurementViewModel = measurementViewModel;
            // Passes null for the third helper argument, the same as the manual-entry lookup
            // helper does.
            var lookupColorModelHelper = new LookupColorModelHelper(daoFactory, paintLineFactory, null, formulatorFactory,
                    settingsWrapper, new CorrectionModelConstants());
            // The correction model gets the lookup helper, the color library and the shared
            // results model. It is also the mode determiner and the measurement subscriber set
            // below.
            var correctionModel = new CorrectionModel(lookupColorModelHelper, colorLib, settingsWrapper, formulaResultsModel);
            formulaModel.CanSizeChanged += correctionModel.OnCanSizeChanged;
            // The correction model decides the measurement mode for this screen's measurements.
            measurementModel.SetCurrentMeasurementModeDeterminer(correctionModel);
            measurementModel.MeasurementCompleted += correctionModel.OnMeasurementCompleted;
            measurementModel.MeasurementTaken += correctionModel.OnMeasurementTaken;
            // One BackgroundWorker here, as on Measure Color.
            var correctionViewModel = new CorrectionViewModel(correctionModel, messageBoxShower, busyIndicatorViewModel, new BackgroundWorker(), customerFilesViewModelHelper);
            correctionModel.SelectedFormulaChanged += formulaModel.OnSelectedFormulaChanged;
            wombat.CorrectionViewModel = correctionViewModel;
            return correctionModel;
        }

        /// <summary>
        /// Builds the fly-in menus and connects their close request to shutdownAction. Its
        /// AboutWombatModel and InstalledOptionsModel are new instances, separate from the ones
        /// InitializeHomeMenuMVVM makes for the housekeeping about view.
        /// </summary>
        private static void InitializeFlyinMenusMVVM(WombatApplicationGraph wombat,
                                                     INavigationModel navigationModel,
                                                     InstrumentDriverManager driverManager,
                                                     ISettingsWrapper settingsWrapper, ITinterSelection tinterSelection,
                                                     TinterUtility tinterUtility,
                                                     IRaimaDao raimaDao,
                                                     LoginLauncher housekeepingLoginLauncher,
                                                     MeasureXYZViewLauncher measureXYZViewLauncher,
                                                     CalibrationLauncher calibrationLauncher,
                                                     InstrumentDiagnosticsLauncher instrumentDiagnosticsLauncher,
                                                     IBusyIndicator busyIndicatorViewModel,
                                                     EvreRo.Tinters.ITinter tinter,
                                                     IActivationStatus activationStatus,
                                                     ActivationChangedNotifier activationChangedNotifier,
                                                     ICanisterSettings canisterSettings, 
                                                     IMessageShower messageBoxShower, 
                                                     PaintLineFactory paintLineFactory,
                                                     IExpertMeasurementConnection expertMeasurementConnection,
                                                     ICustomerFileInfo customerFileInfo,
                                                     IInstalledDatabasesDao installedDatabasesDao,
                                                     Action<int> shutdownAction)
        {
            Log.Info("Initializing Flyin Menus MVVM");
            var aboutWombatModel = new AboutWombatModel(installedDatabasesDao);
            var installedOptionsModel = new InstalledOptionsModel(activationStatus, navigationModel, activationChangedNotifier, raimaDao, settingsWrapper);
            var dispenserFactory = new DispenserFactory(canisterSettings, tinter, messageBoxShower);
            var aboutDialogShower = new AboutDialogShower(aboutWombatModel, installedOptionsModel, messageBoxShower, settingsWrapper);
            var dispenserMaintenanceModel = new DispenserMaintenanceModel(canisterSettings, settingsWrapper, dispenserFactory);
            var dispenserMaintenanceLauncher = new DispenserMaintenanceLauncher(dispenserMaintenanceModel, settingsWrapper, messageBoxShower, tinterSelection, tinterUtility);
            // BuildScreens passes the customer files DAO as customerFileInfo. This Printer
            // therefore sits on the same DAO as the printer in BuildServices, but it is a separate
            // Printer instance.
            var printer = new Printer(customerFileInfo);
            var printedMRConfigLanguages = new MRConfigLanguages();
            
            // A new FileUtils is made here instead of using the one on the graph.
            var flyinMenusModel = new FlyinMenusModel(driverManager, settingsWrapper, navigationModel,
                tinterUtility, tinterSelection, new FileUtils(), paintLineFactory, tinter, printer, printedMRConfigLanguages);
            var flyinMenusViewModel = new FlyinMenusViewModel(flyinMenusModel, calibrationLauncher, housekeepingLoginLauncher,
                aboutDialogShower, measureXYZViewLauncher, instrumentDiagnosticsLauncher,
                dispenserMaintenanceLauncher,
                busyIndicatorViewModel, expertMeasurementConnection, 
                messageBoxShower);
            wombat.FlyinMenusViewModel = flyinMenusViewModel;
            // Closing from the flyin menus shuts down with exit code 0.
            flyinMenusViewModel.RequestClose += () => shutdownAction(0);
        }

        /// <summary>
        /// Builds the home menu and the about and installed options view models, and subscribes
        /// them to instrument and activation changes. It routes both close requests to
        /// shutdownAction and returns the HomeMenuModel for HomeMenu mode.
        /// </summary>
        private static HomeMenuModel InitializeHomeMenuMVVM(WombatApplicationGraph wombat,
                                                            INavigationModel navigationModel,
                                                            InstrumentDriverManager driverManager,
                                                            ISettingsWrapper settingsWrapper,
                                                            ColorCollectionFactory colorCollectionFactory,
                                                            PaintLineFactory paintLineFactory,
                                                            IRaimaDao raimaDao,
                                                            CalibrationLauncher calibrationLauncher,
                                                            SpotSizeModel spotSizeModel,
                                                            IBusyIndicator busyIndicatorViewModel,
                                                            IMessageShower messageBoxShower,
                                                            IActivationStatus activationStatus, 
                                                            ActivationChangedNotifier activationChangedNotifier,
                                                            IInstalledDatabasesDao installedDatabasesDao,
                                                            Action<int> shutdownAction,
                                                            IMeasurementConditionsValidator measurementConditionsValidator)
        {
            Log.Info("Initializing Home Menu MVVM");
            var homemenuModel = new HomeMenuModel(navigationModel, driverManager, settingsWrapper, colorCollectionFactory,
                                                  paintLineFactory, installedDatabasesDao, activationStatus, activationChangedNotifier, measurementConditionsValidator);

            var aboutWombatModel = new AboutWombatModel(installedDatabasesDao);
            var installedOptionsModel = new InstalledOptionsModel(activationStatus, navigationModel, activationChangedNotifier, raimaDao, settingsWrapper);
            
            var aboutWombatViewModel = new AboutWombatViewModel(aboutWombatModel);
            // The licence status launcher gets the activation status, the Raima DAO and the
            // settings. The home menu view model receives it along with the calibration launcher
            // and the spot size model.
            var licenseStatusLauncher = new LicenseStatusLauncher(activationStatus, messageBoxShower, raimaDao, settingsWrapper);
            wombat.AboutWombatViewModel = aboutWombatViewModel;
            var homeMenuViewModel = new HomeMenuViewModel(
                homemenuModel,
                calibrationLauncher,
                licenseStatusLauncher,
                spotSizeModel, busyIndicatorViewModel, 
                messageBoxShower, settingsWrapper);
            settingsWrapper.InstrumentChanged += homeMenuViewModel.OnInstrumentChange;
            // Activation changes refresh both the home-menu navigation buttons and the
            // installed-options view.
            activationChangedNotifier.ActivationChanged += homeMenuViewModel.UpdateForNavigationButtons;
            var installedOptionsViewModel = new InstalledOptionsViewModel(installedOptionsModel, messageBoxShower);
            activationChangedNotifier.ActivationChanged += installedOptionsViewModel.InitView;

            wombat.InstalledOptionsViewModel = installedOptionsViewModel;
            wombat.HomeMenuViewModel = homeMenuViewModel;
            // Both the normal close and the forced close shut down with exit code 0.
            homeMenuViewModel.RequestClose += () => shutdownAction(0);
            homeMenuViewModel.ForceClose += () => shutdownAction(0);


            
            return homemenuModel;
        }

        /// <summary>
        /// Builds Manual Entry around its own formula editor model, which is tied to the shared
        /// FormulaModel. It takes the concrete NavigationModel so that the editor's sliders reset
        /// on mode changes. It returns ManualEntryModel for ManualEntry mode and for customer
        /// files.
        /// </summary>
        private static ManualEntryModel InitializeManualEntryMVVM(WombatApplicationGraph wombat,
            PaintLineFactory paintLineFactory, 
            DaoFactory daoFactory, 
            Formulation.FormulatorFactory formulator,
            ISettingsWrapper settingsWrapper,
            IMessageShower messageBoxShower,
            FormulaModel formulaModel,
            NavigationModel navigationModel,
             IBusyIndicator busyIndicator,
             IFormulaResultsModel formulaResultsModel,
             ICustomerFilesViewModelHelper customerFilesViewModel, 
             IColorantSets colorantSets)
        {
            Log.Info("Initializing Manual Entry MVVM");
            // The formula book helper and the paint line helper each get a newly created DAO from
            // the factory.
            var manualEntryFormulaBookModelHelper = new ManualEntryFormulaBookModelHelper(daoFactory.CreateFormulaBookDao(), paintLineFactory);
            var manualEntryPaintLineModelHelper = new ManualEntryPaintLineModelHelper(daoFactory.CreatePaintLineDao(), paintLineFactory);
            // The fandeck and palette helpers in BuildScreens are given the shared linker; this
            // helper is not.
            var fandeckModelHelper = new LookupColorModelHelper(daoFactory, paintLineFactory, null, formulator,
                settingsWrapper, new ManualEntryLookupModelConstants());
            var formulaEditorModel = new FormulaEditorModelManualEntry(daoFactory, formulaModel);
            var formulaEditorViewModel = new FormulaEditorControlViewModel(formulaEditorModel, messageBoxShower, colorantSets);
            // Sliders are reset on every navigation mode change.
            navigationModel.CurrentModeChanged += formulaEditorViewModel.ResetSliders;
            var manualEntryModel = new ManualEntryModel(paintLineFactory,
                                                        manualEntryFormulaBookModelHelper, 
                                                fandeckModelHelper, 
                                                manualEntryPaintLineModelHelper, 
                                                formulaEditorModel, 
                                                formulaResultsModel,
                settingsWrapper);
            formulaModel.CanSizeChanged += manualEntryModel.OnCanSizeChanged;
            // Reload requests from the formula model go to the editor model, and the editor
            // model's FormulaChanged event refreshes the pigment values in the editor view model.
            formulaModel.ReloadFormulaValuesInView += formulaEditorModel.OnReloadFormula;
            formulaEditorModel.FormulaChanged += formulaEditorViewModel.LoadPigmentValuesInView;
            var manualEntryViewModel = new ManualEntryViewModel(manualEntryModel, messageBoxShower, busyIndicator, customerFilesViewModel);
            wombat.ManualEntryViewModel = manualEntryViewModel;
            // Stored for SetDataContexts, which binds it to the FormulaEditorControl inside
            // ManualEntryView.
            wombat.ManualEntryFormulaEditorViewModel = formulaEditorViewModel;

            return manualEntryModel;
        }

       

        /// <summary>
        /// LoadDatabases calls this once, so the Raima DAO holds the rounding value read at load
        /// time. Nothing in this class copies it again when the setting changes.
        /// </summary>
        private static void UpdateForFormulaRounding(ISettingsWrapper settingsWrapper, IRaimaDao raimaDao)
        {
            raimaDao.FormulaRounding = settingsWrapper.FormulaRounding;
        }

        /// <summary>
        /// LoadWombatApplication calls this once, with a new interceptor, after the data contexts
        /// are set.
        /// </summary>
        private static void UpdateForKioskMode(ISettingsWrapper settingsWrapper, ShutdownKeyInterceptor shutdownKeyInterceptor)
        {
            // Kiosk mode intercepts shutdown keys and shows the main window borderless and
            // maximized. Leaving kiosk mode restores a normal bordered window and then stops the
            // interceptor.
            if (settingsWrapper.KioskMode)
            {
                shutdownKeyInterceptor.Start();
                Dalmelor.MainWindow.Instance.WindowStyle = WindowStyle.None;
                Dalmelor.MainWindow.Instance.WindowState = WindowState.Maximized;
            }
            else
            {
                Dalmelor.MainWindow.Instance.WindowStyle = WindowStyle.SingleBorderWindow;
                Dalmelor.MainWindow.Instance.WindowState = WindowState.Normal;
                shutdownKeyInterceptor.Stop();
            }
        }

        /// <summary>
        /// Uses the 32-bit Program Files folder and falls back to Program Files when that folder
        /// path is empty.
        /// </summary>
        private static string WebServicePath
        {
            get
            {
                // ProgramFilesX86 is tried first. StringUtils.IsEmpty decides whether that result
                // is usable; if not, the plain Program Files folder is used.
                string webServicePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
                if (StringUtils.IsEmpty(webServicePath))
                {
                    webServicePath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                }
                // The result ends with a separator, and StartWebService appends the executable
                // name to it with Path.Combine.
                return Path.Combine(webServicePath, @"AlraLio\ColorDesignerPLUS\java\bin\");
            }
        }

        /// <summary>
        /// Starts the service executable from WebServicePath, passing the same port number that
        /// StopWebService connects to.
        /// </summary>
        private static void StartWebService()
        {
            // Process.Start returns once the process is launched and does not wait for the service
            // to listen. LaunchAndVerifyWebService does that waiting by polling the driver
            // manager.
            Process.Start(Path.Combine(WebServicePath,"ColorDesignerPrivateService.exe"), "4043 STOP");
            
        }

        /// <summary>
        /// Tries each address that DNS returns for the server, in order, and keeps the first socket
        /// that reports Connected. Returns null when the address list is empty.
        /// </summary>
        private static Socket ConnectSocket(string server, int port)
        {
            Socket s = null;

            // DNS can return several addresses for one name, such as an IPv6 and an IPv4 loopback
            // for localhost, and they are tried in the order returned.
            IPAddress[] hostEntry = Dns.GetHostEntry(server).AddressList;

            foreach (IPAddress address in hostEntry)
            {
                var endPoint = new IPEndPoint(address, port);
                // The socket family follows each address, so an IPv6 address gets an IPv6 socket.
                var tempSocket = new Socket(endPoint.AddressFamily, SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                tempSocket.Connect(endPoint);

                if (tempSocket.Connected)
                {
                    s = tempSocket;
                    break;
                }
            }
            // Null means the loop ended without a connected socket, and StopWebService then sends
            // nothing.
            return s;
        }
        
        /// <summary>
        /// Sends the ASCII text "STOP" to the service listening on local port 4043. If no socket
        /// was obtained, nothing is sent.
        /// </summary>
        private static void StopWebService()
        {
            var s = ConnectSocket("localhost", 4043);
            if (s == null) return;
            // ASCII encoding gives one byte per character, so exactly four bytes are sent.
            var bytesToSend = Encoding.ASCII.GetBytes("STOP");
            s.Send(bytesToSend, bytesToSend.Length, SocketFlags.None);
            // Disconnect(false) ends the connection without preparing the socket for reuse.
            s.Disconnect(false);
        }

        /// <summary>
        /// Stops any service instance that is already running before launching, then makes up to
        /// timesToTry launch-and-verify attempts. Returns false when every attempt fails; with
        /// timesToTry of zero or less, nothing is launched and the result is false.
        /// </summary>
        private static bool LaunchWebService(InstrumentDriverManager driverManager, int timesToTry)
        {
            // This runs once before the attempt loop, not before each retry.
            CloseExistingWebService();

            // LoadDatabases passes 3, so at most three launches and thirty polls happen before it
            // logs that the service did not respond and carries on.
            for (int i = 0; i < timesToTry; i++)
            {
                if (LaunchAndVerifyWebService(driverManager))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A launch counts as good only once the driver manager answers GetSupportedSpotDevices
        /// without throwing. It is polled at most 10 times with no delay between polls, and each
        /// exception is logged with the attempt index (0 to 9).
        /// </summary>
        private static bool LaunchAndVerifyWebService(InstrumentDriverManager driverManager)
        {
            LaunchWebService();

            // give the web service a chance to spin up, enumerate instruments;
            // try up to 10 times and break out of the loop when we get status
            List<InstrumentType> supportedDevices = null;
            for (int i = 0; i < 10; i++)
            {
                
                try
                {
                    // A returned list ends the loop and counts as success, even when it is empty.
                    // Only an exception leaves supportedDevices unset, and a null return from this
                    // call would also count as failure.
                    supportedDevices = driverManager.GetSupportedSpotDevices();
                }
                catch (Exception)
                {
                    // The index is appended to the resource text, so the third failed poll logs
                    // the text followed by 2.
                    Log.Info(Strings.App_Application_Startup_Waiting_for_web_service_to_respond____ + i);
                    continue;
                }
                // Reached only after a successful call, so supportedDevices is set. When all 10
                // calls throw, it stays null and the method returns false.
                break;
            }

            return supportedDevices != null;
        }

        /// <summary>
        /// If the service process is found, it is asked to stop and then given a fixed 2000 ms to
        /// exit before a new one is started. Any exception while checking or stopping is logged and
        /// swallowed so startup continues.
        /// </summary>
        private static void CloseExistingWebService()
        {
            try
            {
                // The process is looked up by name. When none is running, nothing is stopped and
                // there is no wait.
                if (ProcessImplementation.IsProcessRunning("ColorDesignerPrivateService"))
                {
                    StopWebService();
                    Thread.Sleep(2000);
                }
            }
            catch
            {
                // Only the fixed message is logged here, not the exception itself.
                Log.Info("Web service failed to stop");
            }
        }

        /// <summary>
        /// Start failures are logged rather than thrown, so LaunchAndVerifyWebService still goes on
        /// to poll for a response.
        /// </summary>
        private static void LaunchWebService()
        {
            try
            {
                StartWebService();
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, not the stack trace.
                Log.Error("Not able to start the instrument web service due to exception " + ex.Message);
            }
        }

        /// <summary>
        /// Reads a path left in a text file under common app data, then deletes the file before
        /// checking settings, so it is handled once only. If the path is already assigned to an
        /// enabled external button, nothing changes.
        /// </summary>
        private static void CheckForColoRx(ISettingsWrapper settings)
        {
            var fileUtils = new FileUtils();
            var colorxpath = Path.Combine(fileUtils.CommonAppDataPath, @"AlraLio\ColorDesigner\ColoRx.txt");
            if (fileUtils.FileExist(colorxpath))
            {
                // The text is compared as it stands, with no trimming, and string.Equals is
                // ordinal and case-sensitive. The stored path must therefore match character for
                // character to count as already present.
                var data = fileUtils.ReadAllText(colorxpath);
                fileUtils.DeleteFile(colorxpath);
                // A slot matches only when it is checked and holds the same path. If button 1 is
                // unchecked but still holds this path, no match is found, and the path is written
                // into slot 1 again because that is the first unchecked slot.
                if ((settings.ExternalButton1Checked && data.Equals(settings.CustomButton1Path))
                    || (settings.ExternalButton2Checked && data.Equals(settings.CustomButton2Path))
                    || (settings.ExternalButton3Checked && data.Equals(settings.CustomButton3Path)))
                    return;
                // The path goes into the first unused button slot. When all three are in use, slot
                // 3 is overwritten.
                if (!settings.ExternalButton1Checked)
                {
                    settings.ExternalButton1Checked = true;
                    settings.CustomButton1Name = Strings.ColoRx;
                    settings.CustomButton1Path = data;
                }
                else if (!settings.ExternalButton2Checked)
                {
                    settings.ExternalButton2Checked = true;
                    settings.CustomButton2Name = Strings.ColoRx;
                    settings.CustomButton2Path = data;
                }
                else
                {
                    settings.ExternalButton3Checked = true;
                    settings.CustomButton3Name = Strings.ColoRx;
                    settings.CustomButton3Path = data;
                }
                // Settings are saved only when a button slot was changed.
                settings.Save();
            }
        }

        /// <summary>
        /// Returns false, after closing the splash screen and showing an error, on the first
        /// formula book that cannot be brought to the selected schema. Returns true when there is
        /// nothing to do, including an empty list. For Version2, books are upgraded one at a time.
        /// For Version1, any book that is already on the SQL schema is rejected. For Raima, nothing
        /// is checked.
        /// </summary>
        private bool VerifyVersion2Schema(IInstalledDatabasesDao installedDatabasesDao, IProgress progressUpdater, IMessageShower shower, IDaoFactory daoFactory, TextWriter converterLogFile)
        {
           
            // The formula book list is read once here, and the count used for progress comes from
            // this same list.
            IList<IDatabase> formulabooks = installedDatabasesDao.GetFormulaBookDatabases();
            EFormulaBookSchema currentSchema = GetFormulaBookSchema();

            // Both updaters below share this product name factory, which is built for the schema
            // read from the command line.
            ProductNameFactory productNameFactory = new ProductNameFactory(new ProductNameGenerator(currentSchema, EApplicationType.WCP));

            if (currentSchema == EFormulaBookSchema.Version2)
            {
                // The progress target and the counters must be set before any update runs, because
                // the event handlers read them to build the "X of Y" text.
                m_progressUpdater = progressUpdater;
                // The updater's IO factory is fixed to Version2, which matches the current schema
                // in this branch.
                SqlSchemaUpdater updater = new SqlSchemaUpdater(new FormulaBookProductNamesIOFactory(EFormulaBookSchema.Version2, EApplicationType.WCP), daoFactory, productNameFactory);
                updater.SaveProgressPercentChanged += OnSchemaUpdateProgressPercentChanged;
                updater.BusyTextChanged += OnSchemaUpdateBusyTextChanged;
                m_totalFormulaBooks = formulabooks.Count;
                m_currentFormulaBook = 0;
                foreach(IDatabase db in formulabooks)
                {
                    // Incremented before the check, so the progress text is 1-based. For example,
                    // the second of three books shows 2 of 3.
                    m_currentFormulaBook++;
                    // Books already on the current schema are skipped with no log entries and no
                    // progress text.
                    if (!updater.IsSqlSchemaCurrent(db, EApplicationType.WCP))
                    {

                        var str = string.Format("Starting Formula Book Database Update:  " +
                                    "Name[{0}] Part[{1}] Version [{2}]", db.Name, db.Part, db.Version);
                        // Each step is written and flushed to the converter log at once, so the
                        // log shows how far a conversion got even if the process stops during the
                        // update.
                        converterLogFile.WriteLine(string.Format("{0:MM/dd/yyyy hh:mm:ss}: Formula Book convertion started.", DateTime.Now));
                        converterLogFile.WriteLine(str);
                        converterLogFile.Flush();
                        Log.Info(str);
                        // Reset here and GetTraceSeconds with the same argument after the update
                        // bracket the conversion. The completion line therefore reports the
                        // seconds spent in UpdateSqlDatabase.
                        TimeTracer.Reset(100);
                        // Stops at the first failure, so books later in the list are neither
                        // checked nor converted.
                        if (!updater.UpdateSqlDatabase(db, EApplicationType.WCP))
                        {
                            converterLogFile.WriteLine(string.Format("{0:MM/dd/yyyy hh:mm:ss}: ERROR in Formula Book conversion.", DateTime.Now));
                            str = string.Format("Formula Book Database {0} [{1}] can't be converted to db schema v2. It will be disabled.", db.Name, db.Part);
                            Log.Error(str);
                            converterLogFile.WriteLine(str);
                            converterLogFile.Flush();
                            // The splash is closed first, and then the error box names the book
                            // and part. Returning false makes LoadDatabases return null, so no
                            // main window is created.
                            Splasher.CloseSplash();
                            shower.ShowError(string.Format(Strings.CriticalDBError, db.Name,db.Part));
                            return false;
                        }

                        str = string.Format("Completed Formula Book Database Update ({3} seconds): " +
                                                "Name[{0}] Part[{1}] Version [{2}]", db.Name, db.Part, db.Version, TimeTracer.GetTraceSeconds(100));
                        Log.Info(str);
                        converterLogFile.WriteLine(str);
                        converterLogFile.WriteLine(string.Format("{0:MM/dd/yyyy hh:mm:ss}: Formula Book convertion completed.", DateTime.Now));
                        converterLogFile.Flush();
                    }
                }

            }
            else if (currentSchema != EFormulaBookSchema.Raima)
            {
                // leave raima databases alone; fail anything other than that or schema 2
                SqlSchemaUpdater updater = new SqlSchemaUpdater(new FormulaBookProductNamesIOFactory(EFormulaBookSchema.Version1, EApplicationType.WCP), daoFactory, productNameFactory);
                m_totalFormulaBooks = formulabooks.Count;
                m_currentFormulaBook = 0;

                foreach (var db in formulabooks)
                {
                    m_currentFormulaBook++;
                    // Here a book that already matches the SQL schema counts as incompatible with
                    // the Version1 mode selected on the command line.
                    if (updater.IsSqlSchemaCurrent(db, EApplicationType.WCP))
                    {
                        Splasher.CloseSplash();
                        shower.ShowError(Strings.SchemaIncompatible);
                        return false;
                    } 
                }
                

            }
            // Reached for Raima, for an empty list in either branch, and when all books passed.
            return true;

        }

        /// <summary>
        /// Converts each fandeck that has no SQL database yet. Returns false at the first failed
        /// conversion, after logging it and showing an error. Returns true when all succeed or the
        /// list is empty.
        /// </summary>
        private bool VerifyFandecksUpdated(IInstalledDatabasesDao installedDatabasesDao, IProgress progressUpdater, 
            MessageBoxShower shower, IDaoFactory daoFactory, TextWriter converterLogFile)
        {
            IList<IDatabase> fandecks = installedDatabasesDao.GetFandeckDatabases();
            // The updater below is built with Version2 IO whatever the command-line schema.
            // LoadDatabases also reaches this method for Raima and Version1 once the formula book
            // check passes.
            EFormulaBookSchema currentSchema = GetFormulaBookSchema();
            var factory = new ProductNameFactory(new ProductNameGenerator(currentSchema, EApplicationType.WCP));

            // Set again here because this method can run after the Version1 or Raima branch of
            // VerifyVersion2Schema, and neither branch assigns it.
            m_progressUpdater = progressUpdater;
            var updater = new SqlSchemaUpdater(new FormulaBookProductNamesIOFactory(EFormulaBookSchema.Version2,
                                                                                      EApplicationType.WCP),
                                                 daoFactory,factory);
            updater.SaveProgressPercentChanged += OnSchemaUpdateProgressPercentChanged;
            // Uses the fandeck text handler so the progress message counts fandecks rather than
            // formula books.
            updater.BusyTextChanged += OnSchemaUpdateBusyTextChangedFandeck;
            m_totalFandecks = fandecks.Count;
            m_currentFandeck = 0;
            // The counter advances for fandecks that need no conversion too, so the X of Y text
            // counts skipped fandecks as well.
            foreach (var db in fandecks)
            {
                m_currentFandeck++;
                // Only existence is checked. A fandeck that already has an SQL database is left as
                // it is, whereas formula books are checked for a current schema.
                if (!updater.DoesSqlDatabaseExist(db, EApplicationType.WCP))
                {
                    converterLogFile.WriteLine(string.Format("{0:MM/dd/yyyy hh:mm:ss}: Fandeck convertion started.", DateTime.Now));
                    var str = string.Format("Starting Fandeck Database Update:  " +
                                                "Name[{0}] Part[{1}] Version [{2}]", db.Name, db.Part, db.Version);
                    Log.Info(str);
                    converterLogFile.WriteLine(str);
                    converterLogFile.Flush();
                    TimeTracer.Reset(100);
                    if (!updater.UpdateSqlDatabaseFandeck(db, EApplicationType.WCP))
                    {
                        converterLogFile.WriteLine(string.Format("{0:MM/dd/yyyy hh:mm:ss}: ERROR in Fandeck conversion.", DateTime.Now));
                        str = string.Format("Fandeck Database {0} [{1}] can't be converted to sql database. It will be disabled.", db.Name, db.Part);
                        Log.Error(str);
                        converterLogFile.WriteLine(str);
                        converterLogFile.Flush();
                        Splasher.CloseSplash();
                        shower.ShowError(string.Format(Strings.CriticalDBErrorFandeck, db.Name, db.Part));
                        // A failure returns at once, so later fandecks are neither checked nor
                        // converted, and LoadDatabases returns null.
                        return false;
                    }

                    str = string.Format("Completed Fandeck Database Update ({3} seconds): " +
                                            "Name[{0}] Part[{1}] Version [{2}]", db.Name, db.Part, db.Version, TimeTracer.GetTraceSeconds(100));
                    Log.Info(str);
                    converterLogFile.WriteLine(str);
                    converterLogFile.WriteLine(string.Format("{0:MM/dd/yyyy hh:mm:ss}: Fandeck Convertion completed.", DateTime.Now));
                    converterLogFile.Flush();
                }
            }
            return true;

        }




        /// <summary>
        /// The updater raises this for each new stage of the current book. The two counters are
        /// read at the moment of the call, so the text shows whichever book the loop is on.
        /// </summary>
        void OnSchemaUpdateBusyTextChanged(string msg)
        {
            var str = string.Format(Strings.ConvertingXofY, m_currentFormulaBook, m_totalFormulaBooks, msg);
            // A percent of -1 is passed alongside text-only updates, and null text is passed with
            // percent-only updates, so each call changes only one part of the progress display.
            m_progressUpdater.UpdateProgress(str, -1);
        }

        /// <summary>
        /// The percent comes straight from the updater and is passed on unchanged, with no range
        /// check here.
        /// </summary>
        void OnSchemaUpdateProgressPercentChanged(int percentComplete)
        {
            m_progressUpdater.UpdateProgress(null, percentComplete);
        }

        

        /// <summary>
        /// Works like the formula book handler, but with the fandeck counters and the fandeck
        /// resource text.
        /// </summary>
        void OnSchemaUpdateBusyTextChangedFandeck(string msg)
        {
            var str = string.Format(Strings.ConvertingFandeckXofY, m_currentFandeck, m_totalFandecks, msg);
            m_progressUpdater.UpdateProgress(str, -1);
        }

        /// <summary>
        /// Starts the program. The program is built without WPF by <see cref="LoadDatabases"/> (before
        /// the main window exists), <see cref="BuildServices"/> and <see cref="BuildScreens"/>; this
        /// part only creates the main window, gives each of its views its view model and applies kiosk
        /// mode. Returns null when a
        /// database cannot be converted. A thread started by BuildScreens finishes the start once the
        /// window is shown.
        /// </summary>
        public MainWindow LoadWombatApplication(IProgress progressUpdater, Action<int> shutdownAction, ManualResetEvent waitOnWindowShowEvent, Application application)
        {
            // A null graph means a conversion failed and the user has already been shown an error,
            // so no window is created.
            var wombat = LoadDatabases(progressUpdater);
            if (wombat == null)
            {
                return null;
            }
            var window = new MainWindow();
            // BuildServices must come before BuildScreens, which reads every service back from the
            // graph. BuildScreens must come before SetDataContexts, which reads the view models
            // BuildScreens stored.
            BuildServices(wombat, window);
            // The window's ExpertView is passed as the expert screen's focus target before any
            // DataContext is set.
            BuildScreens(wombat, window, window.ExpertView, shutdownAction, waitOnWindowShowEvent);
            SetDataContexts(window, wombat);
            // Kiosk mode is applied last, to the finished window, with a new interceptor.
            UpdateForKioskMode(wombat.SettingsWrapper, new ShutdownKeyInterceptor());
            return window;
        }

        /// <summary>
        /// The start up to the main window: settings, the DAOs for the schema in use, the formula
        /// books and fandecks brought to that schema (with progress on the splash), the instrument web
        /// service and driver manager. Returns null, after telling the user, when a database cannot be
        /// converted.
        /// </summary>
        public WombatApplicationGraph LoadDatabases(IProgress progressUpdater)
        {
            Log.Info("Loading application");
            // These objects are stored on the graph at the end and reused by BuildServices and
            // BuildScreens, so the running program shares one settings wrapper, color library and
            // Cancelable.
            var fileUtils = new FileUtils();
            var colorLib = new ColorLib();
            var colorMath = new ColorMath();
            var settingsWrapper = new SettingsWrapper();
            var cancelable = new Cancelable();
            // Applied before the DaoFactory is built, as in the command-line update.
            UseConnectionSettings();
            var daoFactory = new DaoFactory(new FandeckColorFactory(colorLib, colorMath, EColorMath16Illuminant.Daylight),
                settingsWrapper, EApplicationType.WCP, GetFormulaBookSchema(), cancelable, settingsWrapper.SelectedBarCodeSetForDatabase);
            var installedDatabasesDao = daoFactory.CreateInstalledDatabasesDao();

            // The formula books and fandecks are brought to the current schema before anything
            // reads them; the conversion is logged to its own file beside the program's log.
            var startupShower = new MessageBoxShower(null);
            string converterLogDirectory = Path.Combine(fileUtils.CommonAppDataPath, @"AlraLio\ColorDesigner\log");
            // Directory.CreateDirectory does nothing when the folder already exists, so later
            // starts reuse the same folder.
            Directory.CreateDirectory(converterLogDirectory);
            // The writer opens in append mode, so each start adds to the same log. The using block
            // closes it before the rest of startup, including on the early return.
            using (TextWriter converterLogFile = new StreamWriter(Path.Combine(converterLogDirectory, "DatabaseConverter.log"), true))
            {
                // The || operator stops at the first false. When the formula books fail, the
                // fandecks are not checked, and the fandeck pass writes nothing to the log.
                if (!VerifyVersion2Schema(installedDatabasesDao, progressUpdater, startupShower, daoFactory, converterLogFile) ||
                    !VerifyFandecksUpdated(installedDatabasesDao, progressUpdater, startupShower, daoFactory, converterLogFile))
                {
                    return null;
                }
            }
            // Runs after the conversions, so a failed conversion returns before CheckForColoRx
            // reads or deletes its file.
            CheckForColoRx(settingsWrapper);
            // One Raima DAO is created here and shared through the graph with the home menu, the
            // fly-in menus and both installed options models.
            var raimaDao = daoFactory.CreateRaimaDao();
            UpdateForFormulaRounding(settingsWrapper, raimaDao);
            SetLabelBmp(installedDatabasesDao.GetLogoDatabases(), fileUtils);

            var calibrationWaitTimer = new CalibrationWaitTimer();
            var driverManager = new InstrumentDriverManager(calibrationWaitTimer, settingsWrapper);
            // A service that never answers only produces a logged error. The driver manager is
            // still stored, and startup carries on.
            if (!LaunchWebService(driverManager, 3))
            {
                Log.Error("The instrument web service did not respond");
            }
            // The SpotSizeModel is created once here over the driver manager, so every
            // MeasurementModel made in BuildServices and BuildScreens shares it.
            return new WombatApplicationGraph
            {
                FileUtils = fileUtils, ColorLib = colorLib, ColorMath = colorMath, SettingsWrapper = settingsWrapper, Cancelable = cancelable,
                DaoFactory = daoFactory, InstalledDatabasesDao = installedDatabasesDao, RaimaDao = raimaDao,
                CalibrationWaitTimer = calibrationWaitTimer, DriverManager = driverManager, SpotSizeModel = new SpotSizeModel(driverManager)
            };
        }

        /// <summary>
        /// The services the screens share (data access, formulation, customer files, licence,
        /// tinter, printers, calibration) and the navigation model with the launchers it opens. Needs
        /// no WPF: the main window is only handed on as the owner of the dialogs.
        /// </summary>
        public void BuildServices(WombatApplicationGraph wombat, Window mainWindow)
        {
            var fileUtils = wombat.FileUtils;
            var settingsWrapper = wombat.SettingsWrapper;
            var daoFactory = wombat.DaoFactory;
            var installedDatabasesDao = wombat.InstalledDatabasesDao;
            var calibrationWaitTimer = wombat.CalibrationWaitTimer;
            var driverManager = wombat.DriverManager;
            var spotSizeModel = wombat.SpotSizeModel;
            // The main window owns this shower, unlike the null-owner shower used during
            // conversion. It goes to the screens, launchers and housekeeping view models.
            var messageBoxShower = new MessageBoxShower(mainWindow);
            var messageShowerFactory = new MessageBoxShowerFactory();
            var busyIndicatorViewModel = new BusyIndicatorViewModel();

            // This is the GalsaRio object stored on the graph. PaletteFormulationHelper and the
            // command-line path each call CreateGalsaRio(true) again to get their own.
            var galsaRio = daoFactory.CreateGalsaRio(true);
            var melbeZaDao = MelbeZaDaoFactory.CreateMelbeZaDao();
            var linker = new Linker();
            var colorCollectionFactory = new ColorCollectionFactory(installedDatabasesDao, settingsWrapper, galsaRio);
            var paintLineFactory = new PaintLineFactory(installedDatabasesDao, settingsWrapper);
            var paintLineGeometryFilter = new PaintLineGeometryFilter(daoFactory.CreatePaintLineDao());
            var formulaCostCalc = new FormulaCostCalc(melbeZaDao);
            // One Form32 instance is shared by the engine and its factory.
            var form32 = new Form32();
            var formulatorFactory = new Formulation.FormulatorFactory(daoFactory, settingsWrapper,
                new FormulationSettings(fileUtils), new Form32Engine(form32, new Form32Factory(form32), new Form32ResultsParser()));
            // The connected server setting is read now to create the customer files DAO. The DAO
            // is then shared with the printer, the manual entry expert model and the customer
            // files screens.
            var customerFilesDao = daoFactory.CreateCustomerFilesDao(paintLineFactory, settingsWrapper.ConnectedServer);
            // The DAO is set through the property right after construction, so ManageDatabases has
            // it before any other object receives it.
            var manageDatabases = new global::CustomerFiles.ManageDatabases(fileUtils) { CustomerFilesDao = customerFilesDao };
            var activationStatus = new ActivationStatus();
            var activationChangedNotifier = new ActivationChangedNotifier(settingsWrapper, activationStatus);
            var tinter = new TinterFactory().CreateTinter();
            var canisterSettings = new CanisterSettings(settingsWrapper);
            var tinterUtility = new TinterUtility(settingsWrapper, canisterSettings);
            // Tinter selection uses the main window as the owner of its dialog and shares the
            // tinter utility with dispenser maintenance and dispensing.
            var tinterSelection = new TinterSelection(mainWindow, new TinterSelectionViewModel(settingsWrapper, tinterUtility));
            var printer = new Printer(customerFilesDao);
            var labelPrinterLauncher = new LabelPrinterLauncher(printer, messageBoxShower, settingsWrapper);
            var harmonyPrinterLauncher = new HarmonyLabelPrinterLauncher(printer, messageBoxShower, settingsWrapper);
            // Calibration gets the wait timer made in LoadDatabases, the same instance the driver
            // manager holds.
            var calibrationLauncher = new CalibrationLauncher(new CalibrateInstrumentModel(driverManager, settingsWrapper, calibrationWaitTimer),
                busyIndicatorViewModel, settingsWrapper, messageBoxShower);
            var linkedColorCollections = new Databases(colorCollectionFactory, linker);
            // The validator is built from the linked collections, the paint lines and the geometry
            // filter. The same instance goes to every MeasurementModel made after this point.
            var measurementConditionsValidator = new MeasurementConditionsValidator(settingsWrapper, linkedColorCollections,
                paintLineFactory, paintLineGeometryFilter, colorCollectionFactory);
            var dispenserSetupModel = new DispenserSetupModel(tinter, daoFactory, paintLineFactory, canisterSettings);
            // Colorant sets depend on the dispenser setup model. They are shared by the formula
            // editors and by the manual entry expert's colorant editing.
            var colorantSets = new ColorantSets(dispenserSetupModel, settingsWrapper);

            // Navigation, and the launchers it needs.
            var editColorantsModel = new ExpertEditColorantsModel(colorantSets, galsaRio, paintLineFactory);
            var manualEntryExpertModel = new ManualEntryExpertModel(paintLineFactory, galsaRio, editColorantsModel, formulaCostCalc,
                settingsWrapper, customerFilesDao, tinterUtility);
            var manualEntryExpertViewLauncher = new ManualEntryExpertViewLauncher(manualEntryExpertModel, editColorantsModel,
                new DispenseModel(tinterUtility, settingsWrapper, manualEntryExpertModel), messageShowerFactory, labelPrinterLauncher,
                tinterSelection, new SaveFormulaToCustomerFileModel(customerFilesDao, paintLineFactory, galsaRio), colorantSets);
            // The expert correction model is built here in BuildServices because the navigation
            // model needs its launcher at construction.
            var expertCorrectionLauncher = new ExpertCorrectionLauncher(CreateExpertCorrectionModel(driverManager, settingsWrapper,
                spotSizeModel, paintLineFactory, galsaRio, daoFactory.CreatePaintLineDao(), measurementConditionsValidator),
                messageShowerFactory, calibrationLauncher);
            // The navigation model is created with its launchers but no screens; BuildScreens
            // registers the screen models with it afterwards.
            var navigationModel = new NavigationModel(settingsWrapper, expertCorrectionLauncher, driverManager, paintLineFactory,
                manualEntryExpertViewLauncher, paintLineGeometryFilter, installedDatabasesDao);

            // Stored for BuildScreens, which reads these same properties back at its start.
            wombat.MessageBoxShower = messageBoxShower;
            wombat.BusyIndicatorViewModel = busyIndicatorViewModel;
            wombat.GalsaRio = galsaRio;
            wombat.MelbeZaDao = melbeZaDao;
            wombat.Linker = linker;
            wombat.ColorCollectionFactory = colorCollectionFactory;
            wombat.PaintLineFactory = paintLineFactory;
            wombat.FormulaCostCalc = formulaCostCalc;
            wombat.FormulatorFactory = formulatorFactory;
            wombat.CustomerFilesDao = customerFilesDao;
            wombat.ManageDatabases = manageDatabases;
            wombat.ActivationStatus = activationStatus;
            wombat.ActivationChangedNotifier = activationChangedNotifier;
            wombat.Tinter = tinter;
            wombat.CanisterSettings = canisterSettings;
            wombat.TinterUtility = tinterUtility;
            wombat.TinterSelection = tinterSelection;
            wombat.LabelPrinterLauncher = labelPrinterLauncher;
            wombat.HarmonyPrinterLauncher = harmonyPrinterLauncher;
            wombat.CalibrationLauncher = calibrationLauncher;
            wombat.LinkedColorCollections = linkedColorCollections;
            wombat.MeasurementConditionsValidator = measurementConditionsValidator;
            wombat.DispenserSetupModel = dispenserSetupModel;
            wombat.ColorantSets = colorantSets;
            wombat.NavigationModel = navigationModel;
        }

        /// <summary>
        /// Builds every screen's model and view model and the launchers they open, registers each
        /// screen's model for its navigation mode, and starts the thread that finishes the start once
        /// the window is shown. Needs no WPF: the main window is only handed on as the owner of the
        /// dialogs, and the expert view as the expert screen's focus target; the view models are left
        /// in the graph for the views.
        /// </summary>
        public void BuildScreens(WombatApplicationGraph wombat, Window mainWindow, ISetFocus expertView, Action<int> shutdownAction, WaitHandle waitOnWindowShowEvent)
        {
            var fileUtils = wombat.FileUtils;
            var colorLib = wombat.ColorLib;
            var colorMath = wombat.ColorMath;
            var settingsWrapper = wombat.SettingsWrapper;
            var cancelable = wombat.Cancelable;
            var daoFactory = wombat.DaoFactory;
            var installedDatabasesDao = wombat.InstalledDatabasesDao;
            var raimaDao = wombat.RaimaDao;
            var driverManager = wombat.DriverManager;
            var spotSizeModel = wombat.SpotSizeModel;
            var messageBoxShower = wombat.MessageBoxShower;
            var busyIndicatorViewModel = wombat.BusyIndicatorViewModel;
            var galsaRio = wombat.GalsaRio;
            var melbeZaDao = wombat.MelbeZaDao;
            var linker = wombat.Linker;
            var colorCollectionFactory = wombat.ColorCollectionFactory;
            var paintLineFactory = wombat.PaintLineFactory;
            var formulaCostCalc = wombat.FormulaCostCalc;
            var formulatorFactory = wombat.FormulatorFactory;
            var customerFilesDao = wombat.CustomerFilesDao;
            var manageDatabases = wombat.ManageDatabases;
            var activationStatus = wombat.ActivationStatus;
            var activationChangedNotifier = wombat.ActivationChangedNotifier;
            var tinter = wombat.Tinter;
            var canisterSettings = wombat.CanisterSettings;
            var tinterUtility = wombat.TinterUtility;
            var tinterSelection = wombat.TinterSelection;
            var labelPrinterLauncher = wombat.LabelPrinterLauncher;
            var harmonyPrinterLauncher = wombat.HarmonyPrinterLauncher;
            var calibrationLauncher = wombat.CalibrationLauncher;
            var linkedColorCollections = wombat.LinkedColorCollections;
            var measurementConditionsValidator = wombat.MeasurementConditionsValidator;
            var dispenserSetupModel = wombat.DispenserSetupModel;
            var colorantSets = wombat.ColorantSets;
            var navigationModel = wombat.NavigationModel;

            // The formula screen, the formula results every novice screen shares, and the
            // formula editor and mistint measurement the results open.
            var formulaResultsHolder = FormulaResultsVisiblityHolder.Instance;
            var formulaModel = new FormulaModel(daoFactory, paintLineFactory, settingsWrapper, customerFilesDao, formulaCostCalc);
            var formulaViewModel = new FormulaViewModel(formulaModel, messageBoxShower, labelPrinterLauncher, formulaResultsHolder);
            // This results model is shared by the lookup, measure, palette, correction and manual
            // entry screens and by customer files; the expert screen builds its own.
            var formulaResultsModel = new FormulaResultsModel(formulatorFactory, settingsWrapper, paintLineFactory, driverManager, formulaCostCalc);
            formulaResultsModel.SelectedFormulaChanged += formulaModel.OnSelectedFormulaChanged;
            formulaModel.CostCanSizeChanged += formulaResultsModel.OnCanSizeChange;
            var formulaEditorModel = new FormulaEditorModel(daoFactory);
            var formulaEditorControlViewModel = new FormulaEditorControlViewModel(formulaEditorModel, messageBoxShower, colorantSets);
            // The editor launcher gets a window view model and a control view model that both wrap
            // formulaEditorModel, and it also receives the shared formulaModel.
            var formulaEditorLauncher = new FormulaEditorLauncher(formulaEditorModel, messageBoxShower, paintLineFactory,
                new FormulaEditorWindowViewModel(formulaEditorModel, messageBoxShower, formulaEditorControlViewModel), formulaEditorControlViewModel, formulaModel);
            var correctFormulaModel = new MeasureMistintModel();
            // Mistint measurement has a MeasurementModel of its own, used by its launcher and the
            // view model made for it.
            var mistintMeasurementModel = new MeasurementModel(spotSizeModel, settingsWrapper, driverManager, measurementConditionsValidator);
            var measureMistintLauncher = new MeasureMistintLauncher(correctFormulaModel, mistintMeasurementModel,
                new MeasurementViewModel(mistintMeasurementModel, messageBoxShower, calibrationLauncher, busyIndicatorViewModel), messageBoxShower);

            // Customer files, shown on their own and inside the expert and novice screens.
            var expertConnectionContainer = new ExpertMeasurementConnectionContainer();
            var expertModelRematchContainer = new ExpertModelRematchContainer();
            var measureColorRematchConsumer = new RematchConsumerContainer();
            var paletteSearchRematchConsumer = new RematchConsumerContainer();
            var customerFilesModel = new CustomerFilesModel(customerFilesDao, formulaModel, formulaResultsModel, navigationModel,
                paintLineFactory, daoFactory, settingsWrapper);
            customerFilesModel.FormulaChanged += formulaModel.OnSelectedFormulaChanged;
            customerFilesModel.FormulaCustomerDaoDetailsChanged += formulaModel.OnSelectedFormulaCustomerFileInfoChanged;
            // This is a delegate assignment, not an event subscription. Customer files calls
            // formulaModel.ResetCanSize directly through it, and a second assignment would replace
            // it.
            customerFilesModel.ResetFormulaViewCanSize = formulaModel.ResetCanSize;
            // The customer files editor compares pigment quantities with PigmentQuantityComparer.
            // Its control, window and launcher are separate from the main formula editor's.
            var customerFilesFormulaEditorModel = new CustomerFilesFormulaEditorModel(new PigmentQuantityComparer(), galsaRio);
            var customerFilesFormulaEditorControlViewModel = new FormulaEditorControlViewModel(customerFilesFormulaEditorModel, messageBoxShower, colorantSets);
            var customerFilesViewModel = new CustomerFilesViewModel(customerFilesModel, messageBoxShower,
                new FormulaEditorLauncher(customerFilesFormulaEditorModel, messageBoxShower, paintLineFactory,
                    new FormulaEditorWindowViewModel(customerFilesFormulaEditorModel, messageBoxShower, customerFilesFormulaEditorControlViewModel),
                    customerFilesFormulaEditorControlViewModel, formulaModel),
                InitializeCustomerFilesCorrectionLauncher(mainWindow, driverManager, settingsWrapper, messageBoxShower, busyIndicatorViewModel, spotSizeModel,
                    calibrationLauncher, correctFormulaModel, formulatorFactory, customerFilesModel, formulaCostCalc, installedDatabasesDao,
                    measurementConditionsValidator),
                new RematchLauncher(navigationModel, expertModelRematchContainer, measureColorRematchConsumer, paletteSearchRematchConsumer, settingsWrapper),
                busyIndicatorViewModel);
            var customerFilesViewModelHelper = new CustomerFilesViewModelHelper(customerFilesViewModel);

            // The screens.
            var capsureRetrieverLauncher = new CapsureRetrieverLauncher(new CapsureMVVMFactory(settingsWrapper, linkedColorCollections), messageBoxShower);
            var paintTipsLauncher = new PaintTipsLauncher(messageBoxShower);
            // Three harmony engines and models are made in this method: this one for the novice
            // screen with false, one inside ColorHarmonyLauncher with true, and one inside the
            // get-source launcher with false.
            var colorHarmonyModel = new ColorHarmonyModel(colorCollectionFactory, settingsWrapper,
                new ColorHarmony.ColorHarmonyEngine.ColorHarmony(new ColorLibWrapper.ColorHarmonyMath.ColorHarmony()),
                daoFactory.CreateFandeckDao(), melbeZaDao, false);
            var colorHarmonyLauncher = new ColorHarmonyLauncher(new ColorHarmonyModel(colorCollectionFactory, settingsWrapper,
                new ColorHarmony.ColorHarmonyEngine.ColorHarmony(new ColorLibWrapper.ColorHarmonyMath.ColorHarmony()),
                daoFactory.CreateFandeckDao(), melbeZaDao, true), messageBoxShower, harmonyPrinterLauncher);
            var colorHarmonyWithGetSourceLauncher = InitializeColorHarmonyWithGetSourceLauncher(spotSizeModel, settingsWrapper, driverManager,
                colorCollectionFactory, galsaRio, calibrationLauncher, colorLib,
                new ColorHarmony.ColorHarmonyEngine.ColorHarmony(new ColorLibWrapper.ColorHarmonyMath.ColorHarmony()),
                daoFactory.CreateFandeckDao(), harmonyPrinterLauncher, melbeZaDao, measurementConditionsValidator);
            // The fandeck and palette search helpers differ only in their constants object.
            // Lookup, measure and palette search all share the fandeck helper.
            var fandeckModelHelper = new LookupColorModelHelper(daoFactory, paintLineFactory, linker, formulatorFactory, settingsWrapper, new FandeckLookupModelConstants());
            var paletteSearchModelHelper = new LookupColorModelHelper(daoFactory, paintLineFactory, linker, formulatorFactory, settingsWrapper, new PaletteSearchModelConstants());

            // Screens are built in this order, and each stores its view models on the graph. The
            // expert screen comes after the novice ones, and the fly-in menus come after it
            // because they use the container the expert screen fills.
            var homeMenuModel = InitializeHomeMenuMVVM(wombat, navigationModel, driverManager, settingsWrapper, colorCollectionFactory,
                paintLineFactory, raimaDao, calibrationLauncher, spotSizeModel, busyIndicatorViewModel, messageBoxShower, activationStatus,
                activationChangedNotifier, installedDatabasesDao, shutdownAction, measurementConditionsValidator);
            var lookupColorModel = InitializeLookupColorMVVM(wombat, messageBoxShower, settingsWrapper, busyIndicatorViewModel, formulaModel,
                formulaViewModel, formulaResultsModel, daoFactory, colorCollectionFactory, fandeckModelHelper, customerFilesViewModelHelper, paintLineFactory);
            var measureColorModel = InitializeMeasureColorMVVM(wombat, messageBoxShower, settingsWrapper, colorLib, busyIndicatorViewModel,
                formulaModel, fandeckModelHelper, spotSizeModel, calibrationLauncher, customerFilesViewModelHelper, formulaViewModel,
                formulaResultsModel, driverManager, measurementConditionsValidator);
            PaletteSearchViewModel paletteSearchViewModel;
            var paletteSearchModel = InitializePaletteSearchMVVM(wombat, messageBoxShower, settingsWrapper, spotSizeModel, calibrationLauncher,
                busyIndicatorViewModel, daoFactory, colorCollectionFactory, linker, colorMath, colorLib,
                new PaletteSearchLookupFormulaModelHelper(daoFactory.CreateFormulaBookDao()), fandeckModelHelper, paletteSearchModelHelper,
                formulaResultsModel, customerFilesViewModelHelper, formulaViewModel, formulaModel, paintLineFactory, out paletteSearchViewModel,
                driverManager, measurementConditionsValidator);
            var correctionModel = InitializeFormulaCorrectionMVVM(wombat, messageBoxShower, settingsWrapper, colorLib, daoFactory,
                busyIndicatorViewModel, paintLineFactory, formulaModel, formulatorFactory, spotSizeModel, calibrationLauncher,
                formulaResultsModel, customerFilesViewModelHelper, driverManager, measurementConditionsValidator);
            var manualEntryModel = InitializeManualEntryMVVM(wombat, paintLineFactory, daoFactory, formulatorFactory, settingsWrapper,
                messageBoxShower, formulaModel, navigationModel, busyIndicatorViewModel, formulaResultsModel, customerFilesViewModelHelper, colorantSets);
            var colorHarmonyNoviceModel = InitializeNoviceColorHarmonyMVVM(wombat, messageBoxShower, spotSizeModel, settingsWrapper,
                driverManager, calibrationLauncher, busyIndicatorViewModel, colorCollectionFactory, galsaRio, colorLib, colorHarmonyModel,
                harmonyPrinterLauncher, melbeZaDao, measurementConditionsValidator);
            // The expert screen gets its own palette search helper and the two expert containers,
            // which are still empty here and filled before this call returns.
            var expertModel = InitializeExpertMVVM(wombat, mainWindow, expertView, daoFactory, colorCollectionFactory, paintLineFactory, formulatorFactory,
                messageBoxShower, busyIndicatorViewModel, formulaModel, settingsWrapper, driverManager, formulaEditorLauncher,
                measureMistintLauncher, calibrationLauncher, formulaResultsHolder, spotSizeModel, capsureRetrieverLauncher, linker, colorLib,
                colorMath, new PaletteSearchHelper(colorMath, colorLib, settingsWrapper), paintTipsLauncher, formulaViewModel,
                customerFilesViewModelHelper, formulaCostCalc, navigationModel, expertConnectionContainer, expertModelRematchContainer,
                navigationModel, colorHarmonyLauncher, colorHarmonyWithGetSourceLauncher, cancelable, customerFilesModel,
                measurementConditionsValidator);
            // InitializeExpertMVVM has already filled the expert connection container passed here,
            // and customerFilesDao goes in as customerFileInfo for the fly-in printer.
            InitializeFlyinMenusMVVM(wombat, navigationModel, driverManager, settingsWrapper, tinterSelection, tinterUtility, raimaDao,
                new LoginLauncher(settingsWrapper, messageBoxShower), new MeasureXYZViewLauncher(driverManager, messageBoxShower),
                calibrationLauncher, new InstrumentDiagnosticsLauncher(driverManager, messageBoxShower, settingsWrapper),
                busyIndicatorViewModel, tinter, activationStatus, activationChangedNotifier, canisterSettings, messageBoxShower,
                paintLineFactory, expertConnectionContainer, customerFilesDao, installedDatabasesDao, shutdownAction);
            // Set only now, when both screen models exist. RematchLauncher received these
            // containers while they were still empty, when customer files were built.
            measureColorRematchConsumer.SetRematchConsumer(measureColorModel);
            paletteSearchRematchConsumer.SetRematchConsumer(paletteSearchModel);

            var noviceModel = new NoviceModel();
            // The novice and housekeeping view models follow mode changes through the same
            // CurrentModeChanged event as the manual entry sliders.
            navigationModel.CurrentModeChanged += noviceModel.OnCurrentModeChanged;
            wombat.NoviceViewModel = new NoviceViewModel(noviceModel);

            // Housekeeping and its tabs.
            var housekeepingViewModel = new HousekeepingViewModel(settingsWrapper);
            navigationModel.CurrentModeChanged += housekeepingViewModel.OnCurrentModeChanged;
            wombat.HousekeepingViewModel = housekeepingViewModel;
            wombat.SetupOptionsViewModel = new SetupOptionsViewModel(new SetupOptionsModel(settingsWrapper, activationStatus));
            wombat.WorkingOptionsViewModel = new WorkingOptionsViewModel(new WorkingOptionsModel(settingsWrapper, activationStatus), messageBoxShower);
            wombat.InstrumentViewModel = new InstrumentViewModel(new InstrumentModel(driverManager), settingsWrapper, messageBoxShower, busyIndicatorViewModel);
            // Kept in a local because the post-show thread below subscribes the purge reminder to
            // it.
            var dispenserSetupViewModel = new DispenserSetupViewModel(dispenserSetupModel, messageBoxShower, settingsWrapper);
            wombat.DispenserSetupViewModel = dispenserSetupViewModel;
            wombat.PrinterSetupViewModel = new PrinterSetupViewModel(new PrinterSetupModel(new PrinterInfo(), settingsWrapper),
                messageBoxShower, settingsWrapper, tinterUtility, new LabelTemplateUtility());
            wombat.ColorMatchSetupViewModel = new ColorMatchSetupViewModel(new ColorMatchSetupModel(settingsWrapper, activationStatus), messageBoxShower);
            wombat.ColorHarmonySetupViewModel = new Housekeeping.ColorHarmony.ColorHarmonySetupViewModel(new Housekeeping.ColorHarmony.ColorHarmonySetupModel(colorCollectionFactory,
                settingsWrapper, melbeZaDao), messageBoxShower, settingsWrapper);
            wombat.BarcodesSetupViewModel = new BarCodesSetupViewModel(new BarCodesSetupModel(settingsWrapper, paintLineFactory, galsaRio), messageBoxShower);
            wombat.FormulaCostViewModel = new FormulaCostViewModel(dispenserSetupModel, melbeZaDao, messageBoxShower, settingsWrapper);
            wombat.CustomerFilesMaintenanceViewModel = new CustomerFilesMaintenanceViewModel(new CustomerFilesMaintenanceModel(customerFilesDao),
                manageDatabases, messageBoxShower, busyIndicatorViewModel, settingsWrapper);
            wombat.BackupRestoreViewModel = new BackupRestoreViewModel(new BackupRestoreModel(), manageDatabases, settingsWrapper,
                messageBoxShower, busyIndicatorViewModel);
            var importExportModel = new ImportExportModel();
            var importMessageBoxViewModel = new ImportMessageBoxViewModel(importExportModel);
            wombat.ImportExportViewModel = new ImportExportViewModel(importExportModel, importMessageBoxViewModel,
                new ImportMessageBoxLauncher(importMessageBoxViewModel, importExportModel, settingsWrapper, messageBoxShower), settingsWrapper,
                messageBoxShower, busyIndicatorViewModel);
            wombat.CustomerFilesOptionsViewModel = new CustomerFilesOptionsViewModel(new CustomerFilesOptionsModel(manageDatabases,
                customerFilesDao), manageDatabases, settingsWrapper, messageBoxShower, busyIndicatorViewModel);
            // Network update settings are loaded once, when this view model is built.
            wombat.UpdateConfigurationViewModel = new UpdatesConfigurationViewModel(NetworkUpdatesModel.Load(), messageBoxShower, fileUtils);
            wombat.ColorCollectionSetupViewModel = new ColorCollectionSetupViewModel(new ColorCollectionSetupModel(colorCollectionFactory,
                paintLineFactory, settingsWrapper));

            // Navigation between the screens.
            navigationModel.AddNavigationModeInitializer(ENavigationMode.HomeMenu, homeMenuModel);
            navigationModel.AddNavigationModeInitializer(ENavigationMode.LookupColor, lookupColorModel);
            navigationModel.AddNavigationModeInitializer(ENavigationMode.MeasureColor, measureColorModel);
            navigationModel.AddNavigationModeInitializer(ENavigationMode.PaletteSearch, paletteSearchModel);
            navigationModel.AddNavigationModeInitializer(ENavigationMode.FormulaCorrection, correctionModel);
            navigationModel.AddNavigationModeInitializer(ENavigationMode.ManualEntry, manualEntryModel);
            navigationModel.AddNavigationModeInitializer(ENavigationMode.ColorHarmony, colorHarmonyNoviceModel);
            navigationModel.AddNavigationModeInitializer(ENavigationMode.Expert, expertModel);
            navigationModel.AddNavigationModeInitializer(ENavigationMode.CustomerFiles, customerFilesModel);
            navigationModel.AddNavigationModeInitializer(ENavigationMode.Housekeeping, new HousekeepingModel());
            // Only these five modes are registered as customer file consumers; Expert,
            // ColorHarmony, CustomerFiles, HomeMenu and Housekeeping are not.
            navigationModel.AddCustomerFileConsumer(ENavigationMode.LookupColor, lookupColorModel);
            navigationModel.AddCustomerFileConsumer(ENavigationMode.MeasureColor, measureColorModel);
            navigationModel.AddCustomerFileConsumer(ENavigationMode.PaletteSearch, paletteSearchModel);
            navigationModel.AddCustomerFileConsumer(ENavigationMode.FormulaCorrection, correctionModel);
            navigationModel.AddCustomerFileConsumer(ENavigationMode.ManualEntry, manualEntryModel);
            // F1 (HelpBinding) opens help through the same launcher as the Help button.
            var helpLauncher = new HelpLauncher(navigationModel);
            // Set on the static HelpBinding, so the binding uses this launcher for the life of the
            // process.
            HelpBinding.SetHelpLauncher(helpLauncher);
            wombat.NavigationViewModel = new NavigationViewModel(navigationModel, capsureRetrieverLauncher, paintTipsLauncher,
                new NoviceModeCapsureListener(navigationModel, lookupColorModel, paletteSearchModel), messageBoxShower, calibrationLauncher,
                expertConnectionContainer, helpLauncher);

            // The thread starts before SetDataContexts and before the window is shown, then waits
            // on the event. As a background thread, it lets the process exit even if it has not
            // finished.
            new Thread(() => DoPostWindowShowActions(settingsWrapper, manageDatabases, dispenserSetupViewModel, dispenserSetupModel,
                melbeZaDao, messageBoxShower, waitOnWindowShowEvent)) { IsBackground = true }.Start();

            wombat.FormulaModel = formulaModel;
            wombat.FormulaViewModel = formulaViewModel;
            // The formula screen's Tint button: the displayed formula (FormulaModel is its dispense helper).
            wombat.FormulaDispenseViewModel = new DispenseViewModel(new DispenseModel(tinterUtility, settingsWrapper, formulaModel), tinterSelection,
                labelPrinterLauncher, messageBoxShower);
            // The screen models are stored last, alongside the view models already on the graph.
            wombat.CustomerFilesModel = customerFilesModel;
            wombat.CustomerFilesViewModel = customerFilesViewModel;
            wombat.HomeMenuModel = homeMenuModel;
            wombat.LookupColorModel = lookupColorModel;
            wombat.MeasureColorModel = measureColorModel;
            wombat.PaletteSearchModel = paletteSearchModel;
            wombat.CorrectionModel = correctionModel;
            wombat.ManualEntryModel = manualEntryModel;
            wombat.NoviceColorHarmonyModel = colorHarmonyNoviceModel;
            wombat.ExpertModel = expertModel;
        }

        /// <summary>
        /// Gives each view of the main window the view model that BuildScreens made for it.
        /// </summary>
        private static void SetDataContexts(MainWindow window, WombatApplicationGraph wombat)
        {
            // The window itself takes the navigation view model, and each nested view below takes
            // the view model BuildScreens stored for it.
            window.DataContext = wombat.NavigationViewModel;
            window.BusyUserControl.DataContext = wombat.BusyIndicatorViewModel;
            window.FormulaView.DataContext = wombat.FormulaViewModel;
            window.FormulaView.tintPaintButton.DataContext = wombat.FormulaDispenseViewModel;
            // One CustomerFilesViewModel backs the standalone, expert and novice customer files
            // views, so the three show the same state.
            window.CustomerView.DataContext = wombat.CustomerFilesViewModel;
            window.ExpertView.CustomerFilesView.DataContext = wombat.CustomerFilesViewModel;
            window.NoviceView.CustomerFilesView.DataContext = wombat.CustomerFilesViewModel;
            window.HomeMenuView.DataContext = wombat.HomeMenuViewModel;
            window.FlyInMenusView.DataContext = wombat.FlyinMenusViewModel;
            window.ExpertMenuActionView.DataContext = wombat.MenuActionsViewModel;
            window.ExpertView.DataContext = wombat.ExpertViewModel;
            window.ExpertView.FormulaResultsView.DataContext = wombat.ExpertFormulaResultsViewModel;
            window.ExpertView.ExpertMeasurementView.DataContext = wombat.ExpertMeasurementViewModel;
            window.ExpertView.RetrieveSamplesView.DataContext = wombat.ExpertRetrieveSamplesViewModel;
            window.NoviceView.DataContext = wombat.NoviceViewModel;
            window.NoviceView.LookupColorView.DataContext = wombat.LookupColorViewModel;
            window.NoviceView.MeasureColorView.DataContext = wombat.MeasureColorViewModel;
            // The nested measurement views take the per-screen measurement view models, each built
            // over that screen's own MeasurementModel.
            window.NoviceView.MeasureColorView.MeasurementView.DataContext = wombat.MeasureColorMeasurementViewModel;
            window.NoviceView.PaletteSearchView.DataContext = wombat.PaletteSearchViewModel;
            window.NoviceView.PaletteSearchView.MeasurementView.DataContext = wombat.PaletteSearchMeasurementViewModel;
            window.NoviceView.CorrectionView.DataContext = wombat.CorrectionViewModel;
            window.NoviceView.CorrectionView.MeasurementView.DataContext = wombat.CorrectionMeasurementViewModel;
            window.NoviceView.ManualEntryView.DataContext = wombat.ManualEntryViewModel;
            window.NoviceView.ManualEntryView.FormulaEditorControl.DataContext = wombat.ManualEntryFormulaEditorViewModel;
            window.ColorHarmonyView.DataContext = wombat.NoviceColorHarmonyViewModel;
            // Inside ColorHarmonyView, the measure, lookup and harmony views take the three view
            // models built in InitializeNoviceColorHarmonyMVVM.
            window.ColorHarmonyView.MeasureColorView.DataContext = wombat.ColorHarmonyMeasurementViewModel;
            window.ColorHarmonyView.LookupColorView.DataContext = wombat.HarmonySearchColorViewModel;
            window.ColorHarmonyView.HarmonyView.DataContext = wombat.ColorHarmonyViewModel;
            var housekeepingView = window.HousekeepingView;
            housekeepingView.DataContext = wombat.HousekeepingViewModel;
            housekeepingView.SetupOptionsView.DataContext = wombat.SetupOptionsViewModel;
            housekeepingView.WorkingOptionsView.DataContext = wombat.WorkingOptionsViewModel;
            housekeepingView.InstrumentView.DataContext = wombat.InstrumentViewModel;
            housekeepingView.DispenserSetupView.DataContext = wombat.DispenserSetupViewModel;
            housekeepingView.PrinterSetupView.DataContext = wombat.PrinterSetupViewModel;
            housekeepingView.ColorMatchSetupView.DataContext = wombat.ColorMatchSetupViewModel;
            housekeepingView.ColorHarmonySetupView.DataContext = wombat.ColorHarmonySetupViewModel;
            housekeepingView.BarcodesSetupView.DataContext = wombat.BarcodesSetupViewModel;
            housekeepingView.FormulaCostView.DataContext = wombat.FormulaCostViewModel;
            housekeepingView.CustomerFilesMaintenanceView.DataContext = wombat.CustomerFilesMaintenanceViewModel;
            housekeepingView.BackupRestoreView.DataContext = wombat.BackupRestoreViewModel;
            housekeepingView.ImportExportView.DataContext = wombat.ImportExportViewModel;
            housekeepingView.CustomerFilesOptionsView.DataContext = wombat.CustomerFilesOptionsViewModel;
            housekeepingView.AboutWombatView.DataContext = wombat.AboutWombatViewModel;
            // The installed options view inside the about view takes the view model made in
            // InitializeHomeMenuMVVM, not the installed options model the fly-in menus hold.
            housekeepingView.AboutWombatView.InstalledOptionsView.DataContext = wombat.InstalledOptionsViewModel;
            housekeepingView.UpdateConfigurationView.DataContext = wombat.UpdateConfigurationViewModel;
            housekeepingView.ColorCollectionSetupView.DataContext = wombat.ColorCollectionSetupViewModel;
        }

        /// <summary>
        /// Delegates the restore for the given part number to the customer-files ManageDatabases.
        /// </summary>
        public void RestoreSchema1FormulaBook(string partNumber)
        {
            // Connection settings are applied before ManageDatabases is created, as the
            // command-line update does.
            UseConnectionSettings();
            // No CustomerFilesDao is set on this ManageDatabases, unlike the one BuildServices
            // builds.
            var cfm = new global::CustomerFiles.ManageDatabases(new FileUtils());
            cfm.RestoreSchema1FormulaBook(partNumber);
        }
    }
}
