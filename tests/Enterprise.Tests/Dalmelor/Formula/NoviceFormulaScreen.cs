/*
 * Builds the formula and formula results models, and on demand the customer files and manual entry
 * screens, from the fixture's WombatApplicationGraph, and wires the same events between them so a
 * change in one model reaches the others. WithManualEntry needs the customer files helper and
 * builds it through WithCustomerFiles when it is still null, so a test may call either one alone.
 * EnterFormula then drives the manual entry view model and its formula editor the way a user picks
 * and types. The helper classes below give the screens a measurement, a dispatcher pump, temporary
 * settings and a message shower, and each one records what happened or undoes what it changed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using Dalmelor;
using Dalmelor.Correction.Formula;
using Dalmelor.CustomerFiles;
using Dalmelor.CustomerFiles.CustomerFilesCorrection;
using Dalmelor.Expert.Rematch;
using Dalmelor.Formula;
using Dalmelor.FormulaResults;
using Dalmelor.LookupColor;
using Dalmelor.ManualEntry;
using Dalmelor.Measurement;
using Dalmelor.Rematch;
using InstrumentDrivers.Virtual;
using SoldaTix;
using SoldaTix.MessageBox;
using SoldaTix.MessageDialogs;
using DalmelorSettings = Dalmelor.Properties.Settings;
using EGeometry = ColorLibWrapper.ColorSpace.EGeometry;

namespace Enterprise.Tests.Dalmelor.FormulaJobs
{
    /// <summary>
    /// The formula screen and the formula results that every novice screen shares, and the manual
    /// entry screen, built from the fixture's services as ApplicationLoader.BuildScreens builds them
    /// (FormulaModel, FormulaResultsModel, InitializeManualEntryMVVM).
    /// </summary>
    internal sealed class NoviceFormulaScreen
    {
        /// <summary>
        /// The two subscriptions link the models both ways: a formula picked in the results reaches
        /// FormulaModel, and a can size change in FormulaModel reaches the results. Both models
        /// share the fixture's PaintLineFactory, SettingsWrapper and FormulaCostCalc instances.
        /// </summary>
        public NoviceFormulaScreen(DalmelorFixture fixture, ScreenUser user)
        {
            Wombat = fixture.Wombat;
            User = user;
            FormulaModel = new FormulaModel(Wombat.DaoFactory, Wombat.PaintLineFactory, Wombat.SettingsWrapper, Wombat.CustomerFilesDao, Wombat.FormulaCostCalc);
            FormulaResultsModel = new FormulaResultsModel(Wombat.FormulatorFactory, Wombat.SettingsWrapper, Wombat.PaintLineFactory, Wombat.DriverManager, Wombat.FormulaCostCalc);
            // The handlers are never detached, so the two models stay linked for as long as they
            // live.
            FormulaResultsModel.SelectedFormulaChanged += FormulaModel.OnSelectedFormulaChanged;
            FormulaModel.CostCanSizeChanged += FormulaResultsModel.OnCanSizeChange;
        }

        public WombatApplicationGraph Wombat { get; }

        public ScreenUser User { get; }

        public FormulaModel FormulaModel { get; }

        public FormulaResultsModel FormulaResultsModel { get; }

        /// <summary>
        /// Stays null until WithCustomerFiles runs. The other properties with private setters are
        /// likewise null until WithCustomerFiles or WithManualEntry sets them.
        /// </summary>
        public CustomerFilesModel CustomerFilesModel { get; private set; }

        public CustomerFilesViewModel CustomerFilesViewModel { get; private set; }

        public CustomerFilesViewModelHelper CustomerFiles { get; private set; }

        public ManualEntryModel ManualEntryModel { get; private set; }

        public ManualEntryViewModel ManualEntryViewModel { get; private set; }

        public FormulaEditorModelManualEntry FormulaEditorModel { get; private set; }

        public FormulaEditorControlViewModel FormulaEditorViewModel { get; private set; }

        /// <summary>The customer files screen, as BuildScreens builds it, that the novice screens save to.</summary>
        public NoviceFormulaScreen WithCustomerFiles()
        {
            var w = Wombat;
            // Works on this screen's own FormulaModel and FormulaResultsModel instances rather
            // than new ones, so it sees what the novice screens hold.
            CustomerFilesModel = new CustomerFilesModel(w.CustomerFilesDao, FormulaModel, FormulaResultsModel, w.NavigationModel, w.PaintLineFactory,
                w.DaoFactory, w.SettingsWrapper);
            // The customer files screen gets its own editor model, separate from the manual entry
            // editor. One editorModel instance is shared by the launcher, the window view model
            // and the control view model.
            var editorModel = new CustomerFilesFormulaEditorModel(new PigmentQuantityComparer(), w.GalsaRio);
            var editorViewModel = new FormulaEditorControlViewModel(editorModel, User, w.ColorantSets);
            var measurementModel = new MeasurementModel(w.SpotSizeModel, w.SettingsWrapper, w.DriverManager, w.MeasurementConditionsValidator);
            // User is passed as the message shower to every view model built here, so whatever
            // these screens show ends up in ScreenUser's lists.
            CustomerFilesViewModel = new CustomerFilesViewModel(CustomerFilesModel, User,
                new FormulaEditorLauncher(editorModel, User, w.PaintLineFactory, new FormulaEditorWindowViewModel(editorModel, User, editorViewModel), editorViewModel, FormulaModel),
                new CustomerFilesCorrectionLauncher(null, User, measurementModel, new MeasurementViewModel(measurementModel, User, w.CalibrationLauncher, w.BusyIndicatorViewModel),
                    new MeasureMistintModel(), CustomerFilesModel, w.FormulatorFactory, w.InstalledDatabasesDao, w.FormulaCostCalc,
                    global::Dalmelor.Properties.Strings.Quart, global::Dalmelor.Properties.Strings.Cost, global::Dalmelor.Properties.Strings.PriceBand, DalmelorSettings.Default),
                new RematchLauncher(w.NavigationModel, new ExpertModelRematchContainer(), new RematchConsumerContainer(), new RematchConsumerContainer(), w.SettingsWrapper),
                w.BusyIndicatorViewModel);
            // WithManualEntry checks this property to decide whether WithCustomerFiles still has
            // to run.
            CustomerFiles = new CustomerFilesViewModelHelper(CustomerFilesViewModel);
            // Returning this lets the calls chain, as in new NoviceFormulaScreen(fixture,
            // user).WithCustomerFiles().WithManualEntry().
            return this;
        }

        /// <summary>As ApplicationLoader.InitializeManualEntryMVVM, with the user's message shower.</summary>
        public NoviceFormulaScreen WithManualEntry()
        {
            // If WithCustomerFiles is called again later, it replaces the CustomerFiles
            // properties, while ManualEntryViewModel keeps the helper captured here.
            var customerFiles = CustomerFiles ?? WithCustomerFiles().CustomerFiles;
            var w = Wombat;
            // Each helper takes a fresh DAO from DaoFactory and the same PaintLineFactory.
            var formulaBookHelper = new ManualEntryFormulaBookModelHelper(w.DaoFactory.CreateFormulaBookDao(), w.PaintLineFactory);
            var paintLineHelper = new ManualEntryPaintLineModelHelper(w.DaoFactory.CreatePaintLineDao(), w.PaintLineFactory);
            var fandeckHelper = new LookupColorModelHelper(w.DaoFactory, w.PaintLineFactory, null, w.FormulatorFactory, w.SettingsWrapper, new ManualEntryLookupModelConstants());
            FormulaEditorModel = new FormulaEditorModelManualEntry(w.DaoFactory, FormulaModel);
            FormulaEditorViewModel = new FormulaEditorControlViewModel(FormulaEditorModel, User, w.ColorantSets);
            // NavigationModel is the fixture's shared instance, so from now on every mode switch
            // resets this editor's sliders. The handler is never removed.
            w.NavigationModel.CurrentModeChanged += FormulaEditorViewModel.ResetSliders;
            ManualEntryModel = new ManualEntryModel(w.PaintLineFactory, formulaBookHelper, fandeckHelper, paintLineHelper, FormulaEditorModel,
                FormulaResultsModel, w.SettingsWrapper);
            // These subscriptions need ManualEntryModel and FormulaEditorModel to exist, which is
            // why they come after both constructors. They carry FormulaModel's changes into the
            // manual entry model and the editor, and the editor model's changes into the editor
            // view's rows.
            FormulaModel.CanSizeChanged += ManualEntryModel.OnCanSizeChanged;
            FormulaModel.ReloadFormulaValuesInView += FormulaEditorModel.OnReloadFormula;
            FormulaEditorModel.FormulaChanged += FormulaEditorViewModel.LoadPigmentValuesInView;
            ManualEntryViewModel = new ManualEntryViewModel(ManualEntryModel, User, w.BusyIndicatorViewModel, customerFiles);
            return this;
        }

        /// <summary>
        /// Enters a formula on the manual entry screen as the user does: the paint line and the
        /// choices of each step picked from the choices list (ChoicesView reports each pick), then
        /// the colorants and amounts typed into the formula editor's rows and applied.
        /// </summary>
        public void EnterFormula(string paintLine, string[] choices, params (string Colorant, string Major, string Minor)[] amounts)
        {
            // The paint line is looked up by its text in Choices. A name that is not in the list
            // gives -1, and that -1 is set as it is.
            ManualEntryViewModel.SelectedChoiceIndex = ManualEntryViewModel.Choices.IndexOf(paintLine);
            // Setting the index alone does not act on the pick. OnSelectedChoiceChanged is what
            // handles it, so it is called after every assignment.
            ManualEntryViewModel.OnSelectedChoiceChanged();
            foreach (var choice in choices)
            {
                // Each step's pick is looked up in Choices as it stands after the previous pick.
                ManualEntryViewModel.SelectedChoiceIndex = ManualEntryViewModel.Choices.IndexOf(choice);
                ManualEntryViewModel.OnSelectedChoiceChanged();
            }
            // Amounts are typed only after the last choice. ApplyChangesCommand then applies the
            // editor's rows, with a null parameter.
            TypeAmounts(amounts);
            FormulaEditorViewModel.ApplyChangesCommand.Execute(null);
        }

        /// <summary>
        /// Picks colorants and types amounts into the editor's rows, from the first row on. The
        /// amount boxes' setters store the text at once (SetMajorAmount...) and again in a callback
        /// queued through Dispatcher.BeginInvoke(Delegate, object[]), which Mono does not implement:
        /// the immediate part is what runs here.
        /// </summary>
        public void TypeAmounts(params (string Colorant, string Major, string Minor)[] amounts)
        {
            // Entry i goes into PigmentList[i], so PigmentList must have at least amounts.Length
            // rows or the indexer throws. Rows past the end of amounts are left as they were.
            for (var row = 0; row < amounts.Length; row++)
            {
                var pigmentRow = FormulaEditorViewModel.PigmentList[row];
                // The match is exact and case-sensitive: the colorant "ye" finds no pigment named
                // "YE", and the row gets index -1.
                pigmentRow.PigmentIndex = pigmentRow.AvailablePigments.ToList().FindIndex(p => p.PigmentName == amounts[row].Colorant);
                pigmentRow.SetMajorAmount(amounts[row].Major);
                pigmentRow.SetMinorAmount(amounts[row].Minor);
            }
            // Raised once after all the rows are filled, not once per row.
            FormulaEditorViewModel.OnValueChangedEvent();
        }

        /// <summary>The displayed formula as "colorant major/minor" (the formula screen's rows).</summary>
        public static string[] Amounts(IFormulaColorItem formula)
        {
            // A pigment YE with MajorAmount 1 and MinorAmount 24 gives "YE 1/24". The rows keep
            // PigmentQuantityList's order.
            return formula.PigmentQuantityList.Select(p => $"{p.PigmentName} {p.MajorAmount}/{p.MinorAmount}").ToArray();
        }
    }

    /// <summary>
    /// The Measure button on a measurement model: the Virtual instrument reads the reading given (31
    /// points, 400 to 700 nm, in percent) from its readings file, put back afterwards.
    /// </summary>
    internal static class VirtualInstrument
    {
        /// <summary>
        /// percentAt is called with the indexes 0 to 30, one per point. Each value is written with
        /// two decimals in the invariant culture, so 12.5 becomes "12.50" whatever the test's
        /// culture is.
        /// </summary>
        public static void Measure(MeasurementModel measurement, Func<int, double> percentAt)
        {
            var file = new VirtualInstrumentUtility().VirtualMeasurementsFile(EGeometry.Geometry045);
            // The original text is kept so that finally can write it back whatever happens.
            var readings = System.IO.File.ReadAllText(file);
            var completed = new ManualResetEvent(false);
            // Subscribed before the trigger, so a completion raised straight away is not missed.
            // The handler only sets the wait handle.
            MeasurementDelegate onCompleted = m => completed.Set();
            measurement.MeasurementCompleted += onCompleted;
            try
            {
                System.IO.File.WriteAllText(file, string.Join(",", Enumerable.Range(0, 31).Select(i => percentAt(i).ToString("0.00", CultureInfo.InvariantCulture))));
                // The connection is verified and opened before the trigger. finally disconnects
                // even when the wait times out or a step throws.
                measurement.VerifyConnectionCreated();
                measurement.ConnectForMeasurement();
                measurement.TriggerMeasurement();
                // Waits at most 30 seconds. On a timeout the handler is still removed and the file
                // restored before the TimeoutException leaves the method.
                if (!completed.WaitOne(TimeSpan.FromSeconds(30)))
                {
                    throw new TimeoutException("the Virtual instrument did not measure");
                }
            }
            finally
            {
                measurement.MeasurementCompleted -= onCompleted;
                measurement.DisconnectMeasurement();
                // The readings file is restored last, after the instrument has been disconnected.
                System.IO.File.WriteAllText(file, readings);
            }
        }
    }

    /// <summary>The WPF message loop's part the view models rely on: runs what they queued on the dispatcher.</summary>
    internal static class Ui
    {
        /// <summary>
        /// Pushes a nested frame on the current thread's dispatcher and queues a
        /// Background-priority callback that ends it. Work queued above Background priority runs
        /// first, and then PushFrame returns. It must run on the thread whose dispatcher the view
        /// models queued their work on, and work queued at a lower priority is still pending when
        /// it returns.
        /// </summary>
        public static void DoEvents()
        {
            var frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }
    }

    /// <summary>
    /// The program's settings changed for one test, in memory only (as the fixture sets its own),
    /// and put back on Dispose.
    /// </summary>
    internal sealed class SettingsChange : IDisposable
    {
        /// <summary>
        /// Holds each changed setting's value from before its first Set, keyed by name. Dispose
        /// writes these values back.
        /// </summary>
        private readonly Dictionary<string, object> _saved = new Dictionary<string, object>();

        /// <summary>A label printer set up with a custom label template (a file of this test run).</summary>
        public SettingsChange WithLabelPrinter()
        {
            // Each call gets a new file name in the temp folder, so separate runs never share a
            // template file.
            _labelTemplate = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dalmelor-label-" + Guid.NewGuid().ToString("N") + ".label");
            System.IO.File.WriteAllText(_labelTemplate, "label");
            // The template type is stored as the enum's int value, and LabelTemplate points at the
            // file just written.
            return Set("Printer", "Label printer").Set("LabelTemplateType", (int)global::EvreRo.Printer.ELabelTemplateType.Custom).Set("LabelTemplate", _labelTemplate);
        }

        private string _labelTemplate;

        public SettingsChange Set(string name, object value)
        {
            // Only the first Set of a name records the old value. So after Set("Printer",
            // a).Set("Printer", b), Dispose restores the value from before a, not a.
            if (!_saved.ContainsKey(name))
            {
                _saved[name] = DalmelorSettings.Default[name];
            }
            // This changes DalmelorSettings.Default in memory only; nothing here calls Save.
            DalmelorSettings.Default[name] = value;
            return this;
        }

        public void Dispose()
        {
            foreach (var setting in _saved)
            {
                DalmelorSettings.Default[setting.Key] = setting.Value;
            }
            // Set only when WithLabelPrinter ran. The file is deleted after the setting that
            // points at it has been restored.
            if (_labelTemplate != null)
            {
                System.IO.File.Delete(_labelTemplate);
            }
        }
    }

    /// <summary>
    /// The user in front of the screens: what the program shows is recorded (errors and warnings
    /// apart from the rest), and questions get the answer the test sets.
    /// </summary>
    internal sealed class ScreenUser : IMessageShower
    {
        /// <summary>
        /// Errors and warnings both land here. A title or details is joined to the text with ": ",
        /// so ShowError("Save failed", "disk full") records "Save failed: disk full".
        /// </summary>
        public List<string> Errors { get; } = new List<string>();

        public List<string> Messages { get; } = new List<string>();

        /// <summary>
        /// The answer every question gets. It is Yes unless the test sets another.
        /// </summary>
        public MessageBoxResult Answer { get; set; } = MessageBoxResult.Yes;

        public void ShowError(string errorMessage) => Errors.Add(errorMessage);
        public void ShowError(string errorMessage, string details) => Errors.Add(errorMessage + ": " + details);
        /// <summary>
        /// errorNumber is dropped; only the message and details are recorded.
        /// </summary>
        public void ShowError(string errorMessage, string details, string errorNumber) => Errors.Add(errorMessage + ": " + details);
        public void ShowMessage(string message) => Messages.Add(message);
        public void ShowModelessMessage(string message) => Messages.Add(message);
        public void ShowModelessMessage(string title, string message, string details, MessageBoxButtons buttonOption, EMessageBoxType messageType) => Messages.Add(message);
        public MessageBoxResult ShowMessage(string message, MessageBoxButtons buttons) => Ask(message);
        public void ShowMessage(string title, string message) => Messages.Add(message);
        public MessageBoxResult ShowMessage(string title, string message, MessageBoxButtons buttons) => Ask(message);
        /// <summary>
        /// Yes gives 0 and any other answer gives 1, so both a No and a Cancel answer give 1. The
        /// three-button overload never returns 2.
        /// </summary>
        public int ShowMessageWithButtons(string msgText, string firstButton, string secondButton, EMessageBoxType messageBoxType) => Ask(msgText) == MessageBoxResult.Yes ? 0 : 1;
        public int ShowMessageWithButtons(string msgText, string firstButton, string secondButton, string thirdButton, EMessageBoxType messageBoxType) => Ask(msgText) == MessageBoxResult.Yes ? 0 : 1;
        public void ShowWarning(string message) => Errors.Add(message);
        public void ShowWarning(string title, string message) => Errors.Add(title + ": " + message);
        /// <summary>
        /// This overload has no message text, so the title is what gets recorded.
        /// </summary>
        public MessageBoxResult ShowWarning(string title, MessageBoxButtons buttons) => Ask(title);
        public MessageBoxResult ShowYesNoCancelMessage(string title, string message) => Ask(message);
        public MessageBoxResult ShowYesNoCancelMessage(string message) => Ask(message);
        public MessageBoxResult ShowYesNoMessage(string title, string message) => Ask(message);
        public MessageBoxResult ShowYesNoMessage(string message) => Ask(message);

        /// <summary>
        /// buttonPressedAction is never invoked, and the returned close action does nothing.
        /// </summary>
        public void ShowMessageBoxWithCloseAction(string msgText, string firstButon, string seconcdButton, EMessageBoxType messageBoxType, Action<int> buttonPressedAction, out Action closeAction)
        {
            Messages.Add(msgText);
            closeAction = () => { };
        }

        public void ShowCancelMessageWithCloseAction(string messagText, string cancelText, Action<int> cancelledAction, out Action closeMessageBoxAction)
        {
            Messages.Add(messagText);
            closeMessageBoxAction = () => { };
        }

        public void CloseMessageBoxWindow()
        {
        }

        /// <summary>
        /// Every file and folder dialog returns null, whatever arguments it gets.
        /// </summary>
        public string PopupFolderDialog(string defaultDirectory = "") => null;
        public string PopupOpenFileDialog(string title, string defaultExtension, string filter, string defaultDirectory) => null;
        public string PopupOpenFileDialog(string title, string defaultExtension, string filter) => null;
        public string PopupSaveFileDialog(string title, string defaultExtension, string filter) => null;
        public string PopupSaveFileDialog(string title, string defaultExtension, string filter, string defaultDirectory) => null;

        /// <summary>
        /// Questions go to Messages, not Errors, even when they arrive through ShowWarning.
        /// </summary>
        private MessageBoxResult Ask(string question)
        {
            Messages.Add(question);
            return Answer;
        }
    }
}
