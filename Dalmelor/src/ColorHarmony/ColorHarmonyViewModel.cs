/*
 * Shows colour harmony results in a WPF view. It keeps the list of harmony fandecks, three accent
 * lists (safe, statement and bold), and a fourth list that mirrors whichever accent is selected.
 * Choosing a fandeck, or a model Reload, starts a harmonize pass through a BackgroundWorker; its
 * completion handler copies the model's results into the lists and hides the busy indicator. The
 * accent choice is held in one enum field. The Lighter, Darker and Reset commands adjust that
 * accent in the model and then re-read every list synchronously.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using ColorLibWrapper;
using Dalmelor.LabelPrinter;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Color = System.Drawing.Color;

namespace Dalmelor.ColorHarmony
{
    public class ColorHarmonyViewModel : ViewModelBase
    {
        private readonly IColorHarmonyModel _model;
        private readonly HarmonyLabelPrinterLauncher _printLauncher;
        private readonly IMessageShower _shower;
        private readonly IBusyIndicator _busyIndicator;
        /// <summary>
        /// Runs the harmonize pass. Its DoWork and RunWorkerCompleted handlers are attached in the
        /// constructor, and Harmonize checks IsBusy before each start.
        /// </summary>
        private readonly BackgroundWorker _harmonyWorker;
        private readonly IDispatcherWrapper _dispatcherWrapper;

        /// <summary>
        /// Background fill for an accent tab: opaque grey 64,64,64 when the tab is not selected,
        /// and the lighter 102,102,102 when it is, as set in the constructor.
        /// </summary>
        private readonly Color _accentNonSelectedBackgroundColor;
        private readonly Color _accentSelectedBackgroundColor;
        private ColorCollectionListItem _selectedHarmonyFandeck;
        /// <summary>
        /// True while AvailableHarmonyFandecks is being cleared and refilled, so selection changes
        /// raised by the list binding during that time are not pushed to the model.
        /// </summary>
        private bool _isUpdatingList;
        private ICommand _printCommand;
        private ICommand _lighterCommand;
        private ICommand _resetCommand;
        private ICommand _darkerCommand;
        /// <summary>
        /// Single source for all three *AccentsSelected getters, so at most one of them returns
        /// true at a time.
        /// </summary>
        private ESelectedAccent _selectedAccent;

        public ColorHarmonyViewModel(IColorHarmonyModel model, IMessageShower shower, IBusyIndicator busyIndicator, HarmonyLabelPrinterLauncher printLauncher, BackgroundWorker harmonyWorker, IDispatcherWrapper dispatcherWrapper)
        {
            _model = model;
            _printLauncher = printLauncher;
            _shower = shower;
            _busyIndicator = busyIndicator;
            _harmonyWorker = harmonyWorker;
            _dispatcherWrapper = dispatcherWrapper;

            _accentNonSelectedBackgroundColor = Color.FromArgb(255, 64, 64, 64);
            _accentSelectedBackgroundColor = Color.FromArgb(255, 102, 102, 102);
            // Model reloads go through RunOnDispatcherThread before OnReload touches the bound
            // collections and starts a new harmonize pass.
            _model.Reload += () => RunOnDispatcherThread(OnReload, null);
            _harmonyWorker.DoWork += OnPerformHarmonyWork;
            _harmonyWorker.RunWorkerCompleted += OnHarmonizeCompleted;

            // Order matters here: InitView fills AvailableHarmonyFandecks and raises change
            // notifications, so the collections must already exist.
            InitDatabindingObjects();
            InitView();
        }

        /// <summary>
        /// Builds a new worker and wraps Dispatcher.CurrentDispatcher, which is the dispatcher of
        /// the calling thread. Call it on the UI thread so that the BeginInvoke retries in
        /// Harmonize run there.
        /// </summary>
        public ColorHarmonyViewModel(IColorHarmonyModel model, IMessageShower shower, IBusyIndicator busyIndicator,
            HarmonyLabelPrinterLauncher printerLauncher)
            : this(model, shower, busyIndicator, printerLauncher, new BackgroundWorker(), new DispatcherWrapper(System.Windows.Threading.Dispatcher.CurrentDispatcher))
        {
        }

        #region Databinding Properties

        public SmartObservableCollection<ColorCollectionListItem> AvailableHarmonyFandecks { get; private set; }

        public ICommand PrintCommand
        {
            // Each command is created on first access and cached, so the view binds to the same
            // instance every time.
            get { return _printCommand ?? (_printCommand = new RelayCommand(param => OnPrint())); }
        }

        public ICommand LighterCommand
        {
            get { return _lighterCommand ?? (_lighterCommand = new RelayCommand(param => OnLighterHarmony())); }
        }

        public ICommand ResetCommand
        {
            get { return _resetCommand ?? (_resetCommand = new RelayCommand(param => OnResetLighterDarker())); }
        }

        public ICommand DarkerCommand
        {
            get { return _darkerCommand ?? (_darkerCommand = new RelayCommand(param => OnDarkerHarmony())); }
        }

        public ColorCollectionListItem SelectedHarmonyFandeck
        {
            get { return _selectedHarmonyFandeck; }
            set
            {
                // The field is always updated. The model is changed, and a harmonize pass started,
                // only when the change does not come from UpdateAvailableFandeckList refilling the
                // list.
                _selectedHarmonyFandeck = value;
                if (!_isUpdatingList)
                {
                    _model.SelectedHarmonyColorCollection = value;
                    Harmonize();
                }
                OnPropertyChanged("SelectedHarmonyFandeck");
            }
        }

        public SmartObservableCollection<IHarmonyColor> SafeAccentsList { get; private set; }

        public SmartObservableCollection<IHarmonyColor> StatementAccentsList { get; private set; }

        public SmartObservableCollection<IHarmonyColor> BoldAccentsList { get; private set; }

        public SmartObservableCollection<IHarmonyColor> SelectedAccentsList { get; private set; }

        public bool SafeAccentsSelected
        {
            get { return _selectedAccent == ESelectedAccent.Safe; }
            set
            {
                // Setting false only dims this tab's background. Setting true also moves
                // _selectedAccent here, copies this accent's colours into SelectedAccentsList and
                // refreshes the Lighter, Darker and Reset states, which the model tracks per
                // accent.
                SafeAccentsBackground = value ? _accentSelectedBackgroundColor : _accentNonSelectedBackgroundColor;
                if (value)
                {
                    _selectedAccent = ESelectedAccent.Safe;
                    UpdatePaletteForSelectedAccent();
                    RefreshLighterDarkerControls();
                }
                OnPropertyChanged("SafeAccentsSelected");
                OnPropertyChanged("SafeAccentsBackground");
            }
        }

        public bool StatementAccentsSelected
        {
            get { return _selectedAccent == ESelectedAccent.Statement; }
            set
            {
                StatementAccentsBackground = value ? _accentSelectedBackgroundColor : _accentNonSelectedBackgroundColor;
                if (value)
                {
                    _selectedAccent = ESelectedAccent.Statement;
                    UpdatePaletteForSelectedAccent();
                    RefreshLighterDarkerControls();
                }
                OnPropertyChanged("StatementAccentsSelected");
                OnPropertyChanged("StatementAccentsBackground");
            }
        }

        public bool BoldAccentsSelected
        {
            get { return _selectedAccent == ESelectedAccent.Bold; }
            set
            {
                BoldAccentsBackground = value ? _accentSelectedBackgroundColor : _accentNonSelectedBackgroundColor;
                if (value)
                {
                    _selectedAccent = ESelectedAccent.Bold;
                    UpdatePaletteForSelectedAccent();
                    RefreshLighterDarkerControls();
                }
                OnPropertyChanged("BoldAccentsSelected");
                OnPropertyChanged("BoldAccentsBackground");
            }
        }

        public Color SafeAccentsBackground { get; private set; }
        public Color StatementAccentsBackground { get; private set; }
        public Color BoldAccentsBackground { get; private set; }
        
        public bool IsCloseVisible
        {
            get { return _model.IsCloseVisible; }
        }

        public bool IsPrintVisible
        {
            get { return _model.IsPrintVisible; }
        }

        public bool IsPrintEnabled
        {
            // Printing is enabled whenever the selected accent has at least one colour;
            // UpdatePaletteForSelectedAccent raises the change.
            get { return SelectedAccentsList.Count > 0; }
        }

        public bool LighterEnabled
        {
            // The model is asked about the current accent only, so this value is re-raised
            // whenever the accent or the results change.
            get { return _model.IsLighterAvailable(_selectedAccent); }
        }

        public bool DarkerEnabled
        {
            get { return _model.IsDarkerAvailable(_selectedAccent); }
        }

        public bool ResetEnabled
        {
            get { return _model.IsResetAvailable(_selectedAccent); }
        }

        // source color fields
        public Color SourceColorSwatch
        {
            get { return _model.SourceColorSwatch; }
        }

        public string SourceColorName
        {
            get { return _model.SourceColorName; }
        }

        public string SourceColorNumber
        {
            get { return _model.SourceColorNumber; }
        }

        public Color SourceForegroundColor
        {
            // The text colour over the source swatch is chosen from the source colour's LCh
            // lightness L.
            get { return ForegroundColorDeterminer.GetForegroundColor(_model.SourceLCh.L); }
        }

        public Color ViewForegroundColor
        {
            get { return _model.IsWindowedMode() ? Color.White : Color.Black; }
        }

        #endregion

        #region View Setup and Refreshes

        private void InitView()
        {
            // Resets the accent to Safe before refilling the fandeck list. No harmonize pass is
            // started here; callers such as OnReload start one.
            InitSelectedAccents();
            UpdateAvailableFandeckList();
            OnPropertyChanged("SourceColorSwatch");
            OnPropertyChanged("SourceForegroundColor");
            OnPropertyChanged("SourceColorName");
            OnPropertyChanged("SourceColorNumber");
            OnPropertyChanged("IsCloseVisible");
            OnPropertyChanged("IsPrintVisible");
        }

        private void InitSelectedAccents()
        {
            _selectedAccent = ESelectedAccent.Safe;
            SafeAccentsBackground = _accentSelectedBackgroundColor;
            StatementAccentsBackground = _accentNonSelectedBackgroundColor;
            BoldAccentsBackground = _accentNonSelectedBackgroundColor;
            OnPropertyChanged("SafeAccentsSelected");
            OnPropertyChanged("StatementAccentsSelected");
            OnPropertyChanged("BoldAccentsSelected");
            OnPropertyChanged("SafeAccentsBackground");
            OnPropertyChanged("StatementAccentsBackground");
            OnPropertyChanged("BoldAccentsBackground");
        }

        private void UpdateAvailableFandeckList()
        {
            _isUpdatingList = true;
            // Clearing the bound list may push a null selection back through
            // SelectedHarmonyFandeck, and the flag keeps that from reaching the model.
            AvailableHarmonyFandecks.Clear();
            AvailableHarmonyFandecks.AddRange(_model.GetAvailableHarmonySources());
            _isUpdatingList = false;

            _selectedHarmonyFandeck = _model.SelectedHarmonyColorCollection; // avoid resetting selected harmony collection
            OnPropertyChanged("SelectedHarmonyFandeck");
        }

        #endregion

        #region Harmonizing

        private void Harmonize()
        {
            // Only one run is allowed at a time. While the worker is busy, the call is queued on
            // the dispatcher and retried, and this repeats until the previous run has completed.
            if (_harmonyWorker.IsBusy)
            {
                _dispatcherWrapper.BeginInvoke(new ThreadStart(Harmonize));
            }
            else
            {
                _harmonyWorker.RunWorkerAsync();
            }
        }

        private void OnPerformHarmonyWork(object sender, DoWorkEventArgs e)
        {
            // The busy indicator is shown, and the model's Harmonize is called, through
            // RunOnDispatcherThread rather than directly on the worker thread.
            RunOnDispatcherThread(() =>
                                      {
                                          _busyIndicator.SetBusyIndicatorVisible(true, Strings.HarmonizingDotDotDot, false);
                                          _model.Harmonize();
                                      }, null);
        }

        private void OnHarmonizeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run returns without touching the lists or the busy indicator.
            if (e.Cancelled)
            {
                return;
            }
            // On failure the previous lists stay as they were; only the indicator is hidden and
            // the message shown.
            if (e.Error != null)
            {
                _busyIndicator.SetBusyIndicatorVisible(false);
                _shower.ShowError(Strings.ErrorHarmonizing, e.Error.Message);
            }
            else
            {
                // The lists are refreshed before the indicator is hidden.
                UpdateColorHarmonyResults();

                _busyIndicator.SetBusyIndicatorVisible(false);
            }
        }

        private void UpdateColorHarmonyResults()
        {
            UpdateSafeAccents();
            UpdateStatementAccents();
            UpdateBoldAccents();
            // The palette is rebuilt after the three source lists because it copies from whichever
            // of them is selected.
            UpdatePaletteForSelectedAccent();
            RefreshLighterDarkerControls();
        }

        private void RefreshLighterDarkerControls()
        {
            OnPropertyChanged("LighterEnabled");
            OnPropertyChanged("DarkerEnabled");
            OnPropertyChanged("ResetEnabled");
        }

        private void UpdateSafeAccents()
        {
            SafeAccentsList.Clear();
            SafeAccentsList.AddRange(_model.GetSafeAccents());
        }

        private void UpdateStatementAccents()
        {
            StatementAccentsList.Clear();
            StatementAccentsList.AddRange(_model.GetStatementAccents());
        }

        private void UpdateBoldAccents()
        {
            BoldAccentsList.Clear();
            BoldAccentsList.AddRange(_model.GetBoldAccents());
        }

        private void UpdatePaletteForSelectedAccent()
        {
            // Gets one of the live accent lists and copies it item by item. If no accent matches,
            // the empty list leaves SelectedAccentsList empty and printing disabled.
            var selectedAccentColors = GetSelectedAccentHarmonyColors();
            SelectedAccentsList.Clear();
            foreach (var color in selectedAccentColors)
            {
                SelectedAccentsList.Add(color);
            }
            OnPropertyChanged("IsPrintEnabled");
        }

        private IEnumerable<IHarmonyColor> GetSelectedAccentHarmonyColors()
        {
            // Checked in the same order as GetSelectedAccentDescription, so the printed title and
            // the printed colours agree.
            if (SafeAccentsSelected)
            {
                return SafeAccentsList;
            }
            if (StatementAccentsSelected)
            {
                return StatementAccentsList;
            }
            if (BoldAccentsSelected)
            {
                return BoldAccentsList;
            }
            return new List<IHarmonyColor>();
        }

        #endregion

        #region Initialization

        private void InitDatabindingObjects()
        {
            AvailableHarmonyFandecks = new SmartObservableCollection<ColorCollectionListItem>();
            SafeAccentsList = new SmartObservableCollection<IHarmonyColor>();
            StatementAccentsList = new SmartObservableCollection<IHarmonyColor>();
            BoldAccentsList = new SmartObservableCollection<IHarmonyColor>();
            SelectedAccentsList = new SmartObservableCollection<IHarmonyColor>();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Resets the accent to Safe, refreshes the fandeck list and the source colour fields, then
        /// harmonizes against the model's current selection.
        /// </summary>
        private void OnReload()
        {
            InitView();
            Harmonize();
        }

        private void OnPrint()
        {
            try
            {
                // Any exception from this call, including one caused by a null
                // SelectedHarmonyFandeck, is shown as an error rather than propagated.
                _printLauncher.LaunchLabelPrinterDialog(_model.GetReferenceColorItem(), SelectedHarmonyFandeck.CollectionName, GetSelectedAccentDescription(), GetSelectedAccentHarmonyColors());
            }
            catch (Exception ex)
            {
                _shower.ShowError(Strings.ErrorPrintingHarmonyLabel, ex.Message);
            }
        }

        private string GetSelectedAccentDescription()
        {
            if (SafeAccentsSelected)
            {
                return Strings.SafeAccents;
            }
            if (StatementAccentsSelected)
            {
                return Strings.StatementAccents;
            }
            if (BoldAccentsSelected)
            {
                return Strings.BoldAccents;
            }
            // Empty when _selectedAccent is none of the three values.
            return "";
        }

        private void OnLighterHarmony()
        {
            // The model changes the accent first. Then all three lists, the palette and the button
            // states are re-read synchronously on the calling thread, without the background
            // worker.
            _model.LightenSelectedAccent(_selectedAccent);
            UpdateColorHarmonyResults();
        }

        private void OnResetLighterDarker()
        {
            // Uses the same refresh path as the Lighter and Darker commands.
            _model.ResetLighterDarkerForSelectedAccent(_selectedAccent);
            UpdateColorHarmonyResults();
        }

        private void OnDarkerHarmony()
        {
            _model.DarkenSelectedAccent(_selectedAccent);
            UpdateColorHarmonyResults();
        }

        #endregion
    }
}
