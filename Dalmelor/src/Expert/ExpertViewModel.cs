using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Dalmelor.Capsure;
using Dalmelor.Expert.Correction;
using Dalmelor.Expert.Measurement;
using Dalmelor.FormulaResults;
using Dalmelor.Sorting;
using Strings = Dalmelor.Properties.Strings;

namespace Dalmelor.Expert
{
    /// <summary>
    /// View model behind the expert search view; it holds bound state itself and delegates data
    /// lookups, searching and formula generation to the injected IExpertModel.
    /// </summary>
    public class ExpertViewModel : ViewModelBase, IExpertViewModel
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ExpertViewModel));
        
        /// <summary>
        /// Index of the leading "all" or "auto" entry that the Get*List helpers insert at position
        /// 0; the index handlers treat this index and any negative index as "no specific
        /// selection".
        /// </summary>
        private const int AllSelectionIndex = 0;
        private readonly IMessageShower _messageShower;
        private readonly IExpertModel _model;
        private RelayCommand _clearResultsCommand;
        private Cursor _cursor;
        private bool _enabled;
        private RelayCommand _goCommand;
        /// <summary>
        /// Each flag is true while its bound list is cleared and refilled, so the matching index or
        /// item setter only stores the value and skips the model updates and cascades it would
        /// otherwise run.
        /// </summary>
        private bool _isUpdatingCanSizes;
        private bool _isUpdatingBases;
        private bool _isUpdatingIlluminants;
        private bool _isUpdatingColorCollection;
        private bool _isUpdatingPaintLineCollection;
        private bool _isUpdatingProductLines;
        /// <summary>
        /// Backing fields for the radio-style sort bindings; only a transition to true applies a
        /// sorter, a false value is merely recorded.
        /// </summary>
        private bool _isSortName;
        private bool _isSortNumber;
        private bool _isSortColorCollection;
        private bool _isSortDeltaEThenProduct;
        private bool _isSortProductThenDE;
        private string _searchFilter;
        private int _selectedCanSizeIndex;
        private int _selectedBaseIndex;
        private int _selectedIlluminantIndex;
        private ColorCollectionListItem _selectedColorCollectionListItem;
        private int _selectedPaintLineIndex;
        private int _selectedProductLineIndex;
        /// <summary>
        /// Runs DoSearchWork; cancellation is requested from the busy indicator's cancel button and
        /// checked by DoSearchWork after the model's search returns.
        /// </summary>
        private readonly BackgroundWorker _searchThread;
        /// <summary>
        /// Runs GenerateFormulaWork for the currently selected result item; each non-null selection
        /// starts it.
        /// </summary>
        private readonly BackgroundWorker _generateFormulaThread;
        private readonly IBusyIndicator _busyIndicatorViewModel;
        private readonly IFormulaResultsVisiblityHolder _formulaResultsHolder;
        private readonly IDispatcherWrapper _currentDispatcher;
        private readonly SearchResultsFilter _searchResultsFilter;
        private readonly ICustomerFilesViewModelHelper _customerFilesViewModel;
        private readonly ExpertMeasurementConnectionContainer _expertConnectionControllerContainer;
        private readonly ISetFocus _setDefaultFocus;
        private readonly ColorCollectionItemSortFactory _sortFactory;
        /// <summary>
        /// Shared with the memory watcher in OnSearch, which sets ThreadCancelled and
        /// CancelForcedByLackOfResources; OnSearchComplete reads the forced flag to choose its
        /// warning and resets both flags on the cancelled path.
        /// </summary>
        private readonly ICancelable _cancelable;
        private bool _isSortingVisible;
        private bool _isPaletteSearchSortingVisible;
        private IColorCollectionItem _selectedColorCollectionItem;
        /// <summary>
        /// Loop condition of the memory watcher; cleared when the watcher trips a limit and when
        /// OnSearchComplete runs, which ends the watcher's loop within one 500 ms sleep.
        /// </summary>
        private bool _isMonitoringMemory;
        /// <summary>
        /// Created lazily on the watcher's first iteration and then reused by later searches.
        /// </summary>
        private PerformanceCounter _percentCommitBytes;
        /// <summary>
        /// Watcher limits: more than 1,200,000,000 bytes reported by GC.GetTotalMemory, or more
        /// than 90 percent committed bytes in use, cancels the search.
        /// </summary>
        private const long MaxAllocatedMem = 1200000000L;
        private const int MaxCommittedMemoryPercent = 90;

        /// <summary>
        /// Set by OnFormulaChanged; when the customer files view closes, a true value clears the
        /// results and selections and is reset to false.
        /// </summary>
        private bool _formulaChanged;

        /// <summary>
        /// Supplies a default sort factory, a new search results filter and a wrapper around
        /// Dispatcher.CurrentDispatcher, which is the dispatcher of the constructing thread, so the
        /// deferred sort defaults posted with BeginInvoke run on that thread.
        /// </summary>
        public ExpertViewModel(IExpertModel model, IMessageShower messageShower, BackgroundWorker searchThread, 
            BackgroundWorker generateFormulaThread, IBusyIndicator busyIndicatorViewModel, IFormulaResultsVisiblityHolder formulaResultsHolder, 
            ICustomerFilesViewModelHelper customerFilesViewModel, ExpertMeasurementConnectionContainer expertConnectionControllerContainer, 
            ISetFocus setDefaultFocus, ICancelable cancelable)
            : this(model, messageShower, searchThread, generateFormulaThread, new ColorCollectionItemSortFactory(), 
            busyIndicatorViewModel, formulaResultsHolder, new DispatcherWrapper(Dispatcher.CurrentDispatcher), 
            new SearchResultsFilter(), customerFilesViewModel, expertConnectionControllerContainer, setDefaultFocus, cancelable)
        {
        }

        public ExpertViewModel(IExpertModel model, IMessageShower messageShower, BackgroundWorker searchThread, BackgroundWorker generateFormulaThread, 
            ColorCollectionItemSortFactory sorter, IBusyIndicator busyIndicatorViewModel, IFormulaResultsVisiblityHolder formulaResultsHolder, 
            IDispatcherWrapper currentDispatcher, SearchResultsFilter searchResultsFilter, ICustomerFilesViewModelHelper customerFilesViewModel, 
            ExpertMeasurementConnectionContainer expertConnectionControllerContainer, ISetFocus setDefaultFocus, ICancelable cancelable)
        {
            _model = model;
            _messageShower = messageShower;
            _searchThread = searchThread;
            _generateFormulaThread = generateFormulaThread;
            _busyIndicatorViewModel = busyIndicatorViewModel;
            _formulaResultsHolder = formulaResultsHolder;
            _currentDispatcher = currentDispatcher;
            _searchResultsFilter = searchResultsFilter;
            _customerFilesViewModel = customerFilesViewModel;
            _expertConnectionControllerContainer = expertConnectionControllerContainer;
            _setDefaultFocus = setDefaultFocus;
            _sortFactory = sorter;
            _cancelable = cancelable;

            // InitDataBindingObjects must run first: it creates the bound collections and the
            // CollectionViewSource that InitView fills and that the Filter subscription below
            // needs.
            InitDataBindingObjects();
            InitView();

            // The cancel button only requests cancellation; the search stops when the model or
            // DoSearchWork observes it.
            _busyIndicatorViewModel.CancelClicked += OnSearchCancelled;

            // Required for CancelAsync in OnSearchCancelled; without it CancelAsync throws.
            _searchThread.WorkerSupportsCancellation = true;
            _searchThread.DoWork += DoSearchWork;
            _searchThread.RunWorkerCompleted += OnSearchComplete;

            _generateFormulaThread.DoWork += GenerateFormulaWork;
            _generateFormulaThread.RunWorkerCompleted += OnGenerateFormulaCompleted;

            // Model notifications are routed through RunOnDispatcherThread before the handlers
            // touch bound collections and properties.
            _model.ReloadViewModel += () => RunOnDispatcherThread(OnReloadViewModel);
            _model.MeasurementTaken += () => RunOnDispatcherThread(OnMeasurementTaken);
            // Every View.Refresh re-runs this filter over all items, hiding those that do not
            // match the currently selected can size and base.
            FilteredColorCollectionItems.Filter += FilterColorCollectionSearchResults;
            // Lets the view reconnect the measurement device and optionally clear results once the
            // customer files dialog closes after OnSaveFormula.
            _customerFilesViewModel.Closed += OnSaveFormulaCompleted;
        }

        private void OnSearchCancelled(object sender, EventArgs eventArgs)
        {
            _searchThread.CancelAsync();
        }

        /// <summary>
        /// Reacts to a new measurement: correction data and swatches are dropped, the filter text
        /// is emptied by writing the field so the SearchFilter setter does not discard the
        /// measurement just taken, and the paint line, color collection and product lists are
        /// rebuilt in that order before the results list is refreshed.
        /// </summary>
        public void OnMeasurementTaken()
        {
            _model.ClearCorrectionMeasurementInformation();
            ClearCorrectionSwatches();

            _searchFilter = "";
            OnPropertyChanged("SearchFilter");

            MeasuredColorSwatch = _model.MeasuredColor;
            OnPropertyChanged("MeasuredColorSwatch");

            // Paint lines are reloaded before color collections; each stage falls back to its
            // "all" choice when the model's selection is no longer offered.
            _model.ReloadValidPaintLines();
            var paintLineList = GetPaintLineList();
            UpdateModelWithValidSelectedPaintLine(paintLineList);
            UpdatePaintLineList(paintLineList);
            RefreshSelectedPaintLineIndex(paintLineList);

            _model.ReloadValidColorCollections();
            var colorCollectionList = GetColorCollectionList();
            UpdateModelWithValidSelectedColorCollection(colorCollectionList);
            UpdateColorCollectionList(colorCollectionList);
            _selectedColorCollectionListItem = _model.SelectedColorCollection;
            // If the model's collection is not in the rebuilt list, the model and the bound item
            // both revert to the all-collections item.
            UpdateSelectedColorCollectionListDefaultToAllCollections();
            OnPropertyChanged("SelectedColorCollectionListItem");

            UpdateSelectedProductsBecauseOfPaintLineChange();
            UpdateColorCollectionItemsResults();
            OnPropertyChanged("GoEnabled");
        }

        /// <summary>
        /// Keeps the bound item and the model in step; when ColorCollectionList does not contain
        /// the model's selection, the model is moved to AllColorCollectionsItem so the combo box
        /// never points at a missing entry.
        /// </summary>
        private void UpdateSelectedColorCollectionListDefaultToAllCollections()
        {
            if (ColorCollectionList.Contains(_model.SelectedColorCollection))
            {
                _selectedColorCollectionListItem = _model.SelectedColorCollection;
                return;
            }

            _model.SelectedColorCollection = _model.AllColorCollectionsItem;
            _selectedColorCollectionListItem = _model.SelectedColorCollection;
        }

        /// <summary>
        /// A specific paint line that is not in the rebuilt list is replaced by "all" with an empty
        /// name, so RefreshSelectedPaintLineIndex yields 0 instead of the -1 IndexOf would return.
        /// </summary>
        private void UpdateModelWithValidSelectedPaintLine(ICollection<string> paintLineList)
        {
            if (!_model.AllPaintLines && !paintLineList.Contains(_model.SelectedPaintLine))
            {
                _model.AllPaintLines = true;
                _model.SelectedPaintLine = "";
            }
        }

        /// <summary>
        /// Same rule for collections: a specific collection missing from the rebuilt list reverts
        /// the model to the all-collections item.
        /// </summary>
        private void UpdateModelWithValidSelectedColorCollection(ICollection<ColorCollectionListItem> colorCollectionList)
        {
            if (!_model.AllColorCollections && !colorCollectionList.Contains(_model.SelectedColorCollection))
            {
                _model.AllColorCollections = true;
                _model.SelectedColorCollection = _model.AllColorCollectionsItem;
            }
        }

        public Color MeasuredColorSwatch { get; private set; }
        public bool MeasurementSwatchVisible { get; private set; }
        public Color MeasuredMistintColorSwatch { get; private set; }
        public Color MeasuredTargetColorSwatch { get; private set; }
        public bool CorrectSwatchesVisible { get; private set; }

        /// <summary>
        /// Counts what the filtered view shows, not the internal list, so can size and base
        /// filtering change the number; a count of 1 uses the singular format and 0 or 3 use the
        /// plural one.
        /// </summary>
        public string SearchResultsLabel
        {
            get
            {
                var count = 0;
                var lcv = FilteredColorCollectionItems.View as ListCollectionView;
                if (lcv != null)
                {
                    count = lcv.Count;
                }
                return string.Format(count == 1 ? Strings.FoundItem : Strings.FoundItems, count);
            }
        }

        public bool SearchResultsVisible { get; private set; }

        public Cursor CurrentCursor
        {
            get { return _cursor; }
            private set
            {
                _cursor = value;
                OnPropertyChanged("CurrentCursor");
            }
        }

        public bool ResultsTabActive { get; set; }
        public bool FormulaTabActive { get; set; }

        /// <summary>
        /// The command is created on first access and cached; its enablement is exposed separately
        /// through GoEnabled.
        /// </summary>
        public ICommand GoCommand
        {
            get { return _goCommand ?? (_goCommand = new RelayCommand(param => OnSearch())); }
        }

        public ICommand ClearResultsCommand
        {
            get { return _clearResultsCommand ?? (_clearResultsCommand = new RelayCommand(param => OnClearResults())); }
        }

        public SmartObservableCollection<ColorCollectionListItem> ColorCollectionList { get; set; }

        /// <summary>
        /// Outside a list rebuild, a new collection is pushed to the model, then the paint lines
        /// valid for it are reloaded, then the products for the resulting paint line are rebuilt,
        /// in that order, before GoEnabled is re-evaluated.
        /// </summary>
        public ColorCollectionListItem SelectedColorCollectionListItem
        {
            get { return _selectedColorCollectionListItem; }
            set
            {
                _selectedColorCollectionListItem = value;
                if (!_isUpdatingColorCollection)
                {
                    OnSelectedColorCollectionListItemChanged();
                    UpdateSelectedPaintLineBecauseOfColorCollectionChange();
                    UpdateSelectedProductsBecauseOfPaintLineChange();
                    OnPropertyChanged("GoEnabled");
                }
            }
        }

        public SmartObservableCollection<string> PaintLineList { get; private set; }

        /// <summary>
        /// Outside a list rebuild, the new paint line is pushed to the model and the model's valid
        /// color collections are reloaded; the bound collection selection is then resynchronised
        /// and the product list rebuilt for the new paint line.
        /// </summary>
        public int SelectedPaintLineIndex
        {
            get { return _selectedPaintLineIndex; }
            set
            {
                _selectedPaintLineIndex = value;
                if (!_isUpdatingPaintLineCollection)
                {
                    OnSelectedPaintLineIndexChanged();
                    _model.ReloadValidColorCollections();
                    UpdatedSelectedColorCollectionBecauseOfPaintLineChange();
                    UpdateSelectedProductsBecauseOfPaintLineChange();
                    OnPropertyChanged("GoEnabled");
                }
            }
        }

        public ObservableCollection<string> ProductList { get; private set; }

        /// <summary>
        /// Outside a list rebuild, the product at this index, or "all" for index 0 and negatives,
        /// is pushed to the model and GoEnabled is re-evaluated.
        /// </summary>
        public int SelectedProductIndex
        {
            get { return _selectedProductLineIndex; }
            set
            {
                _selectedProductLineIndex = value;
                if (!_isUpdatingProductLines)
                {
                    OnSelectedProductIndexChanged();
                    OnPropertyChanged("SelectedProductIndex");
                    OnPropertyChanged("GoEnabled");
                }
            }
        }

        public ObservableCollection<string> CanSizeList { get; private set; }

        /// <summary>
        /// Outside a list rebuild, the selected result is cleared, the can size is pushed to the
        /// model and the base list is rebuilt for it; the view is then refreshed because the filter
        /// depends on both can size and base, and the label count may change.
        /// </summary>
        public int SelectedCanSizeIndex
        {
            get { return _selectedCanSizeIndex; }
            set
            {
                _selectedCanSizeIndex = value;
                if (!_isUpdatingCanSizes)
                {
                    SelectedColorCollectionItem = null;
                    OnSelectedCanSizeIndexChanged(value);
                    UpdateBaseListAndSelection();
                    OnPropertyChanged("SelectedCanSizeIndex");
                    SelectedColorCollectionItem = null;
                    FilteredColorCollectionItems.View.Refresh();
                    OnPropertyChanged("SearchResultsLabel");
                }
            }
        }

        /// <summary>
        /// These visibility flags are read from the model each time;
        /// UpdateCanBaseIlluminantVisibility raises their change notifications after searches.
        /// </summary>
        public bool CanSizeSelectionVisible
        {
            get { return _model.IsSelectCanSizeVisible(); }
        }

        public bool BaseSelectionVisible
        {
            get { return _model.IsSelectBaseVisible(); }
        }

        public bool IlluminantSelectionVisible
        {
            get { return _model.IsSelectIlluminantVisible(); }
        }

        /// <summary>
        /// Any measurement or any specific collection, paint line or product enables Go at once;
        /// otherwise the trimmed filter text needs at least two characters, so " a " trims to "a"
        /// and gives false while "ab" gives true.
        /// </summary>
        public bool GoEnabled
        {
            get
            {
                if (_model.IsMeasurementInformationAvailable()) return true;
                if (!_model.AllColorCollections) return true;
                if (!_model.AllPaintLines) return true;
                if (!_model.AllProductLines) return true;
                if (StringUtils.IsEmpty(SearchFilter)) return false;
                return SearchFilter.Trim().Length > 1;
            }
        }

        public bool CanBaseLightOptionsVisible
        {
            get
            {
                return CanSizeSelectionVisible || BaseSelectionVisible || IlluminantSelectionVisible;
            }
        }

        public SmartObservableCollection<string> BaseList { get; private set; }

        /// <summary>
        /// Outside a list rebuild, the base is pushed to the model, the selected result is cleared
        /// and the view is refreshed so the base filter is reapplied.
        /// </summary>
        public int SelectedBaseIndex
        {
            get { return _selectedBaseIndex; }
            set
            {
                _selectedBaseIndex = value;
                if (!_isUpdatingBases)
                {
                    OnSelectedBaseIndexChanged(value);
                    OnPropertyChanged("SelectedBaseIndex");
                    SelectedColorCollectionItem = null;
                    FilteredColorCollectionItems.View.Refresh();
                    OnPropertyChanged("SearchResultsLabel");
                }
            }
        }

        public SmartObservableCollection<string> LightingConditionsList { get; private set; }

        /// <summary>
        /// Outside a list rebuild, the illuminant is pushed to the model and the selected result is
        /// cleared; the view is not refreshed because the result filter uses only can size and
        /// base.
        /// </summary>
        public int SelectedLightingConditionIndex
        {
            get { return _selectedIlluminantIndex; }
            set
            {
                _selectedIlluminantIndex = value;
                if (!_isUpdatingIlluminants)
                {
                    OnSelectedLightingConditionIndexChanged(value);
                    OnPropertyChanged("SelectedLightingConditionIndex");
                    SelectedColorCollectionItem = null;
                }
            }
        }

        /// <summary>
        /// Setting any sort flag to true replaces the view's CustomSort with the matching sorter
        /// from the factory.
        /// </summary>
        public bool SortName
        {
            get { return _isSortName; }
            set
            {
                _isSortName = value;
                if (value) UpdateSort(ESortOption.Name);
                OnPropertyChanged("SortName");
            }
        }

        public bool SortColorCollection
        {
            get { return _isSortColorCollection; }
            set
            {
                _isSortColorCollection = value;
                if (value) UpdateSort(ESortOption.ColorCollection);
                OnPropertyChanged("SortColorCollection");
            }
        }

        public bool SortNumber
        {
            get { return _isSortNumber; }
            set
            {
                _isSortNumber = value;
                if (value) UpdateSort(ESortOption.Number);
                OnPropertyChanged("SortNumber");
            }
        }

        /// <summary>
        /// The delta-E sort is applied only while the model has a measurement; otherwise the flag
        /// changes and the previous sorter stays in effect.
        /// </summary>
        public bool SortDeltaEThenProduct
        {
            get { return _isSortDeltaEThenProduct; }
            set
            {
                _isSortDeltaEThenProduct = value;
                if (value && _model.IsMeasurementAvailable()) UpdateSort(ESortOption.DeltaE);
                OnPropertyChanged("SortDeltaEThenProduct");
            }
        }

        /// <summary>
        /// Same measurement requirement as SortDeltaEThenProduct, using the product-then-delta-E
        /// sorter.
        /// </summary>
        public bool SortProductThenDE
        {
            get { return _isSortProductThenDE; }
            set
            {
                _isSortProductThenDE = value;
                if (value && _model.IsMeasurementAvailable()) UpdateSort(ESortOption.ProductLineDeltaE);
                OnPropertyChanged("SortProductThenDE");
            }
        }

        /// <summary>
        /// An unchanged value returns early, but the first assignment while the field is null
        /// always proceeds; any change discards measurement and correction data, so internal code
        /// that only needs to empty the text writes _searchFilter directly instead.
        /// </summary>
        public string SearchFilter
        {
            get { return _searchFilter; }
            set
            {
                if (_searchFilter != null && _searchFilter.Equals(value)) return;
                _searchFilter = value;
                OnPropertyChanged("SearchFilter");
                ClearMeasurementInformation();
                OnPropertyChanged("GoEnabled");
            }
        }

        /// <summary>
        /// Returns to single-swatch display: the measurement swatch is shown and both correction
        /// swatches are hidden and set to Color.Empty.
        /// </summary>
        private void ClearCorrectionSwatches()
        {
            MeasurementSwatchVisible = true;
            CorrectSwatchesVisible = false;
            MeasuredMistintColorSwatch = Color.Empty;
            MeasuredTargetColorSwatch = Color.Empty;
            OnPropertyChanged("MeasurementSwatchVisible");
            OnPropertyChanged("CorrectSwatchesVisible");
            OnPropertyChanged("MeasuredMistintColorSwatch");
            OnPropertyChanged("MeasuredTargetColorSwatch");
        }

        /// <summary>
        /// Drops measurement data in the model and view, then rebuilds the paint line and color
        /// collection lists so that a selection no longer offered reverts to its "all" choice.
        /// </summary>
        private void ClearMeasurementInformation()
        {
            _model.ClearMeasurementInformation();

            MeasuredColorSwatch = Color.Empty;
            OnPropertyChanged("MeasuredColorSwatch");

            ClearCorrectionSwatches();

            _model.ReloadValidPaintLines();
            var paintLineList = GetPaintLineList();
            UpdateModelWithValidSelectedPaintLine(paintLineList);
            UpdatePaintLineList(paintLineList);
            RefreshSelectedPaintLineIndex(paintLineList);

            _model.ReloadValidColorCollections();
            var colorCollectionList = GetColorCollectionList();
            UpdateModelWithValidSelectedColorCollection(colorCollectionList);
            UpdateColorCollectionList(colorCollectionList);
            UpdateSelectedColorCollectionListDefaultToAllCollections();
            OnPropertyChanged("SelectedColorCollectionListItem");
        }

        /// <summary>
        /// An unchanged value returns early, so the default name sort is posted only on the
        /// transition to visible; BeginInvoke runs it after the current dispatcher work.
        /// </summary>
        public bool SortingVisible
        {
            get { return _isSortingVisible; }
            set
            {
                if (value == _isSortingVisible) return;
                _isSortingVisible = value;
                OnPropertyChanged("SortingVisible");
                if (_isSortingVisible)
                {
                    _currentDispatcher.BeginInvoke(new ThreadStart(SetDefaultSortOption));
                }
            }
        }

        private void SetDefaultSortOption()
        {
            SortName = true;
        }

        /// <summary>
        /// Also switches the cursor: an arrow when enabled and a wait cursor when disabled; the
        /// worker methods clear it and the completion handlers restore it.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            private set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
                CurrentCursor = Enabled ? Cursors.Arrow : Cursors.Wait;
            }
        }

        /// <summary>
        /// Like SortingVisible, but the default is the delta-E-then-product sort, which only takes
        /// effect when a measurement is available.
        /// </summary>
        public bool PaletteSearchSortingVisible
        {
            get { return _isPaletteSearchSortingVisible; }
            set
            {
                if (value == _isPaletteSearchSortingVisible) return;
                _isPaletteSearchSortingVisible = value;
                OnPropertyChanged("PaletteSearchSortingVisible");
                if (_isPaletteSearchSortingVisible)
                {
                    _currentDispatcher.BeginInvoke(new ThreadStart(SetDefaultPaletteSortOption));
                }
            }
        }

        private void SetDefaultPaletteSortOption()
        {
            SortDeltaEThenProduct = true;
        }

        public bool MeasurementVisible { get; private set; }
        /// <summary>
        /// View over FilteredColorCollectionItemsInternal; it applies the can size and base filter
        /// and the selected CustomSort, and SearchResultsLabel counts through it.
        /// </summary>
        public CollectionViewSource FilteredColorCollectionItems { get; set; }
        public SmartObservableCollection<IColorCollectionItem> FilteredColorCollectionItemsInternal { get; set; }

        /// <summary>
        /// Each non-null assignment, including the same item again, starts formula generation;
        /// assigning null only clears the selection and notifies.
        /// </summary>
        public IColorCollectionItem SelectedColorCollectionItem
        {
            get{ return _selectedColorCollectionItem;}
            set
            {
                _selectedColorCollectionItem = value;
                OnSelectFilteredColorCollectionItem();
                OnPropertyChanged("SelectedColorCollectionItem");
            }
        }

        /// <summary>
        /// Pushes the bound item to the model and derives AllColorCollections by comparing it with
        /// the model's all-collections item.
        /// </summary>
        private void OnSelectedColorCollectionListItemChanged()
        {
            _model.SelectedColorCollection = _selectedColorCollectionListItem;
            _model.AllColorCollections = _selectedColorCollectionListItem.Equals(_model.AllColorCollectionsItem);
            OnPropertyChanged("SelectedColorCollectionListItem");
        }

        /// <summary>
        /// Negative indices, such as the -1 IndexOf returns for a missing name, and index 0 both
        /// select all paint lines; any other index is looked up by name in a freshly built list.
        /// </summary>
        private void OnSelectedPaintLineIndexChanged()
        {
            if (SelectedPaintLineIndex < 0)
            {
                _model.AllPaintLines = true;
                _model.SelectedPaintLine = string.Empty;
            }
            else if (SelectedPaintLineIndex == AllSelectionIndex)
            {
                _model.AllPaintLines = true;
                _model.SelectedPaintLine = string.Empty;
            }
            else
            {
                _model.AllPaintLines = false;
                UpdateSelectedPaintLine();
            }
            OnPropertyChanged("SelectedPaintLineIndex");
        }

        /// <summary>
        /// Same mapping for products: negative or 0 means all products, any other index is resolved
        /// through UpdateSelectedProductLine.
        /// </summary>
        private void OnSelectedProductIndexChanged()
        {
            if (SelectedProductIndex < 0)
            {
                _model.AllProductLines = true;
                _model.SelectedProduct = string.Empty;
            }
            else if (SelectedProductIndex == AllSelectionIndex)
            {
                _model.AllProductLines = true;
                _model.SelectedProduct = string.Empty;
            }
            else
            {
                _model.AllProductLines = false;
                UpdateSelectedProductLine();
            }
        }

        /// <summary>
        /// Same mapping for can sizes; the caller passes the index explicitly because
        /// UpdateCanSizeListAndSelection sets only the backing field.
        /// </summary>
        private void OnSelectedCanSizeIndexChanged(int value)
        {
            if(value<0)
            {
                _model.AllCanSizes = true;
                _model.SelectedCanSize = string.Empty;
            }
            else if(value == AllSelectionIndex)
            {
                _model.AllCanSizes = true;
                _model.SelectedCanSize = string.Empty;
            }
            else
            {
               _model.AllCanSizes = false;
               OnSelectedCanSizeChangedEvent();
            }
        }

        /// <summary>
        /// Index 0 means auto base only without correction information; with it, GetBaseList has no
        /// auto entry, so index 0 is a real base and is pushed to the model with AutoBaseSelect
        /// off.
        /// </summary>
        private void OnSelectedBaseIndexChanged(int value)
        {
            if (value < 0)
            {
                _model.AutoBaseSelect = true;
                _model.SelectedBase = string.Empty;
            }
            else if (value == AllSelectionIndex && !_model.HasCorrectionInformation)
            {
                _model.AutoBaseSelect = true;
                _model.SelectedBase = string.Empty;
            }
            else
            {
                _model.AutoBaseSelect = false;
                OnSelectedBaseChangedEvent();
            }
        }

        /// <summary>
        /// Negative or 0 selects automatic illuminant choice; other indices are resolved to a name
        /// through OnSelectedIlluminantChangedEvent.
        /// </summary>
        private void OnSelectedLightingConditionIndexChanged(int value)
        {
            if (value < 0)
            {
                _model.AutoIlluminantSelect = true;
                _model.SelectedIlluminant = string.Empty;
            }
            else if (value == AllSelectionIndex)
            {
                _model.AutoIlluminantSelect = true;
                _model.SelectedIlluminant = string.Empty;
            }
            else
            {
                _model.AutoIlluminantSelect = false;
                OnSelectedIlluminantChangedEvent();
            }
        }

        /// <summary>
        /// RunWorkerAsync throws while a previous formula generation is still running; that
        /// exception is caught here and shown as an error message instead of reaching the binding.
        /// </summary>
        private void OnSelectFilteredColorCollectionItem()
        {
            try
            {
                if (SelectedColorCollectionItem != null)
                {
                    _generateFormulaThread.RunWorkerAsync();
                }
            }
            catch (Exception ex)
            {
                _messageShower.ShowError(string.Format(Strings.ErrorSelectingColorItem, ex.Message));
            }
        }

        /// <summary>
        /// Rebuilds the list from the model to translate the index to a name; an index past the end
        /// throws outside the try, so it reaches the setter's caller rather than the message box.
        /// </summary>
        private void UpdateSelectedPaintLine()
        {
            var paintList = GetPaintLineList();
            if (SelectedPaintLineIndex >= paintList.Count)
            {
                throw new ApplicationException("Invalid paint line index was selected.");
            }

            try
            {
                _model.SelectedPaintLine = paintList[SelectedPaintLineIndex];
            }
            catch (Exception ex)
            {
                _messageShower.ShowError(string.Format(Strings.ErrorSelectingPaintLine, ex.Message));
            }
        }

        /// <summary>
        /// Same lookup for the product index, using the model's products for the current paint line
        /// plus the leading "all" entry.
        /// </summary>
        private void UpdateSelectedProductLine()
        {
            var productList = GetProductList();
            if (SelectedProductIndex >= productList.Count)
            {
                throw new ApplicationException("Invalid product line index was selected.");
            }

            try
            {
                _model.SelectedProduct = productList[SelectedProductIndex];    
            }
            catch (Exception ex)
            {
                _messageShower.ShowError(string.Format(Strings.ErrorSelectingProduct, ex.Message));
            }
            
        }

        /// <summary>
        /// Same lookup for the can size index; the list includes the leading "all" entry, so index
        /// i maps to the model's entry i-1.
        /// </summary>
        private void OnSelectedCanSizeChangedEvent()
        {
            var canSizeList = GetCanSizeList();
            if (SelectedCanSizeIndex >= canSizeList.Count)
            {
                throw new ApplicationException("Invalid can size index was selected.");
            }

            try
            {
                _model.SelectedCanSize = canSizeList[SelectedCanSizeIndex];
            }
            catch (Exception ex)
            {
                _messageShower.ShowError(string.Format(Strings.ErrorSelectingCanSize, ex.Message));
            }
        }

        /// <summary>
        /// Same lookup for the base index; with correction information there is no auto entry, so
        /// indices map directly to the model's bases.
        /// </summary>
        private void OnSelectedBaseChangedEvent()
        {
            var baseList = GetBaseList();
            if (SelectedBaseIndex >= baseList.Count)
            {
                throw new ApplicationException("Invalid Base index was selected.");
            }

            try
            {
                _model.SelectedBase = baseList[SelectedBaseIndex];
            }
            catch (Exception ex)
            {
                _messageShower.ShowError(string.Format(Strings.ErrorSelectingBase, ex.Message));
            }
        }

        /// <summary>
        /// Same lookup for the illuminant index, whose list always starts with the auto entry.
        /// </summary>
        private void OnSelectedIlluminantChangedEvent()
        {
            var conditionList = GetLightingConditionsList();
            if (SelectedLightingConditionIndex >= conditionList.Count)
            {
                throw new ApplicationException("Invalid Illuminant index was selected.");
            }

            try
            {
                _model.SelectedIlluminant = conditionList[SelectedLightingConditionIndex];
            }
            catch (Exception ex)
            {
                _messageShower.ShowError(string.Format(Strings.ErrorSelectingIlluminant, ex.Message));
            }
        }

        /// <summary>
        /// Resets every model selection, drops generated formulas and returns keyboard focus to the
        /// view's default control.
        /// </summary>
        private void OnClearResults()
        {
            _model.ResetSelections();
            _model.ClearAllFormulas();
            _setDefaultFocus.SetFocusToDefaultControl();
        }

        /// <summary>
        /// Every update flag is raised first so the property setters below only store their initial
        /// values and do not call into the model before the lists exist.
        /// </summary>
        private void InitDataBindingObjects()
        {
            _isUpdatingColorCollection = true;
            _isUpdatingPaintLineCollection = true;
            _isUpdatingProductLines = true;
            _isUpdatingCanSizes = true;
            _isUpdatingBases = true;
            _isUpdatingIlluminants = true;

            ColorCollectionList = new SmartObservableCollection<ColorCollectionListItem>();

            //Set All Color Collections Option
            SelectedColorCollectionListItem = _model.AllColorCollectionsItem;

            //Set All Paint Lines Option
            PaintLineList = new SmartObservableCollection<string>();
            SelectedPaintLineIndex = 0;

            //Set All products option
            ProductList = new ObservableCollection<string>();
            SelectedProductIndex = 0;

            //Set All Can Sizes
            CanSizeList = new ObservableCollection<string>();
            SelectedCanSizeIndex = 0;

            //Set All Bases.
            BaseList = new SmartObservableCollection<string>();
            SelectedBaseIndex = 0;

            //Set All Illuminants
            LightingConditionsList = new SmartObservableCollection<string>();
            SelectedLightingConditionIndex = 0;

            _searchFilter = string.Empty;
          
            //The Observable search results
            FilteredColorCollectionItemsInternal = new SmartObservableCollection<IColorCollectionItem>();
            // The CollectionViewSource must exist before the constructor subscribes to its Filter
            // event.
            FilteredColorCollectionItems = new CollectionViewSource { Source = FilteredColorCollectionItemsInternal };
            
            _selectedColorCollectionItem = null;

            // From here on, index changes reach the model through the setters.
            _isUpdatingColorCollection = false;
            _isUpdatingPaintLineCollection = false;
            _isUpdatingProductLines = false;
            _isUpdatingCanSizes = false;
            _isUpdatingBases = false;
            _isUpdatingIlluminants = false;

            MeasuredColorSwatch = Color.Empty;
            ClearCorrectionSwatches();
        }

        /// <summary>
        /// Items that are not IColorCollectionItem reach the filter as null; the selected can size
        /// and base are passed as empty strings when "all" or "auto" is chosen.
        /// </summary>
        private void FilterColorCollectionSearchResults(object sender, FilterEventArgs e)
        {
            e.Accepted = _searchResultsFilter.IsSearchResultValid(e.Item as IColorCollectionItem, GetSelectedCanSize(), GetSelectedBase());
        }

        /// <summary>
        /// Index 0 (all) and out-of-range indices give an empty string; for a list of "All", "1L",
        /// "4L", index 2 gives "4L" and index 0 gives "".
        /// </summary>
        private string GetSelectedCanSize()
        {
            if (CanSizeList == null || CanSizeList.Count < 1) return "";
            if (CanSizeList.Count > SelectedCanSizeIndex && SelectedCanSizeIndex > 0)
            {
                return CanSizeList[SelectedCanSizeIndex];
            }
            return "";
        }

        /// <summary>
        /// Index 0 counts as a real base only with correction information, matching GetBaseList,
        /// which omits the auto entry in that case.
        /// </summary>
        private string GetSelectedBase()
        {
            if (BaseList == null || BaseList.Count < 1) return "";
            if (BaseList.Count > SelectedBaseIndex)
            {
                if (SelectedBaseIndex > 0 || _model.HasCorrectionInformation)
                {
                    return BaseList[SelectedBaseIndex];
                }
            }
            return "";
        }

        /// <summary>
        /// Rebuilds the whole view from the model's current state: hides results, fills the
        /// collection, paint line and product lists, restores their indices, empties the filter
        /// text, reloads results and the can size, base and illuminant options, and chooses a
        /// default sort.
        /// </summary>
        private void InitView()
        {
            //Clear any existing search results
            HideSearchResults();
            _customerFilesViewModel.CustomerFilesVisible = false;

            //Update Color Collection List
            var collectionList = GetColorCollectionList();
            UpdateColorCollectionList(collectionList);

            //Update Paint Line List
            var paintLines = GetPaintLineList();
            UpdatePaintLineList(paintLines);

            //Update Product List
            var productLines = GetProductList();
            UpdateProductList(productLines);

            // Pushing the bound item back to the model keeps AllColorCollections consistent with
            // the item shown.
            UpdateSelectedColorCollectionListDefaultToAllCollections();
            OnSelectedColorCollectionListItemChanged();

            //Update Paint Line Index
            RefreshSelectedPaintLineIndex(paintLines);

            //Update product Line Index
            _selectedProductLineIndex = _model.AllProductLines? 0: productLines.IndexOf(_model.SelectedProduct);
            // Product index written to the field directly; -1 when the model's product is not in
            // the list.
            OnPropertyChanged("SelectedProductIndex");

            //Clear the search filter
            _searchFilter = string.Empty;
            OnPropertyChanged("SearchFilter");

            //Set the Color Collection Search Results to All.
            UpdateColorCollectionItemsResults();
            //Update Can, Base and Illuminant Selection
            UpdateCanBaseIlluminantOptions();
       
            //display Results
            DisplayResultsTab();

            // Shows either the single measured swatch or the mistint and target pair, depending on
            // whether correction information exists.
            UpdateMeasurementView();


            Enabled = true;

            // Chooses the default sort for whichever sorting mode DisplayResultsTab just made
            // visible; both defaults are posted to run after the current dispatcher work.
            if (SortingVisible)
            {
                _currentDispatcher.BeginInvoke(new ThreadStart(SetDefaultSortOption));
            }
            else
            {
                _currentDispatcher.BeginInvoke(new ThreadStart(SetDefaultPaletteSortOption));
            }

            OnPropertyChanged("GoEnabled");
        }

        /// <summary>
        /// Writes the backing field so the SelectedPaintLineIndex setter's model updates and
        /// cascades do not run; the index is -1 if the model's paint line is missing from the list.
        /// </summary>
        private void RefreshSelectedPaintLineIndex(List<string> paintLines)
        {
            _selectedPaintLineIndex = _model.AllPaintLines ? 0 : paintLines.IndexOf(_model.SelectedPaintLine);
            OnPropertyChanged("SelectedPaintLineIndex");
        }

        /// <summary>
        /// Hidden when the model has no measurement; otherwise correction information decides
        /// between the two-swatch and single-swatch display.
        /// </summary>
        private void UpdateMeasurementView()
        {
            MeasurementVisible = _model.IsMeasurementAvailable();
            OnPropertyChanged("MeasurementVisible");
            if (MeasurementVisible)
            {
                if (_model.HasCorrectionInformation)
                {
                    UpdateMeasurementSwatchesForCorrection();
                }
                else
                {
                    MeasuredColorSwatch = _model.MeasuredColor;
                    OnPropertyChanged("MeasuredColorSwatch");
                    ClearCorrectionSwatches();
                }
            }
        }

        /// <summary>
        /// Shows the model's mistint and target colors and hides the single measured swatch.
        /// </summary>
        private void UpdateMeasurementSwatchesForCorrection()
        {
            MeasuredMistintColorSwatch = _model.CorrectionMistintColor;
            MeasuredTargetColorSwatch = _model.CorrectionTargetColor;
            CorrectSwatchesVisible = true;
            MeasurementSwatchVisible = false;
            OnPropertyChanged("MeasuredMistintColorSwatch");
            OnPropertyChanged("MeasuredTargetColorSwatch");
            OnPropertyChanged("CorrectSwatchesVisible");
            OnPropertyChanged("MeasurementSwatchVisible");
        }

        /// <summary>
        /// Replaces the bound results with the model's current list, then refreshes so the filter
        /// and sort are reapplied and the label count updates.
        /// </summary>
        private void UpdateColorCollectionItemsResults()
        {
            FilteredColorCollectionItemsInternal.Clear();
            FilteredColorCollectionItemsInternal.AddRange(_model.FilteredColorCollectionItems);
            FilteredColorCollectionItems.View.Refresh();
            OnPropertyChanged("SearchResultsLabel");
        }

        /// <summary>
        /// Called after a collection change: reloads the paint lines the model allows for it,
        /// reverts to "all" if the chosen line disappeared, and re-points the index without running
        /// its setter.
        /// </summary>
        private void UpdateSelectedPaintLineBecauseOfColorCollectionChange()
        {
            _model.ReloadValidPaintLines();
            var paintLineList = GetPaintLineList();
            UpdateModelWithValidSelectedPaintLine(paintLineList);
            UpdatePaintLineList(paintLineList);
            RefreshSelectedPaintLineIndex(paintLineList);
        }

        /// <summary>
        /// Only with a specific paint line is the model's current collection copied into the bound
        /// field, bypassing the setter so its paint line cascade does not run again.
        /// </summary>
        private void UpdatedSelectedColorCollectionBecauseOfPaintLineChange()
        {
            if (!_model.AllPaintLines)
            {
                _selectedColorCollectionListItem = _model.SelectedColorCollection;
                OnPropertyChanged("SelectedColorCollectionListItem");
            }
        }

        /// <summary>
        /// Rebuilds the products for the current paint line; a product that is no longer listed
        /// falls back to index 0, and OnSelectedProductIndexChanged then writes "all products" back
        /// to the model.
        /// </summary>
        private void UpdateSelectedProductsBecauseOfPaintLineChange()
        {
            var productList = GetProductList();
            UpdateProductList(productList);

            if (_model.AllProductLines)
            {
                _selectedProductLineIndex = 0;
            }
            else
            {
                var product = _model.SelectedProduct;
                _selectedProductLineIndex = productList.Contains(product) ? productList.IndexOf(product) : 0;
            }

            OnSelectedProductIndexChanged();
            OnPropertyChanged("SelectedProductIndex");
        }

        /// <summary>
        /// Rebuilds the can sizes and reselects the model's can size, falling back to index 0
        /// ("all") when it is missing, then pushes the resulting choice back to the model.
        /// </summary>
        private void UpdateCanSizeListAndSelection()
        {
            var canSizeList = GetCanSizeList();
            UpdateCanSizeList(canSizeList);
            if (_model.AllCanSizes)
            {
                _selectedCanSizeIndex = 0;
            }
            else
            {
                var canSize = _model.SelectedCanSize;
                _selectedCanSizeIndex = canSizeList.Contains(canSize) ? canSizeList.IndexOf(canSize) : 0;
            }
            OnSelectedCanSizeIndexChanged(_selectedCanSizeIndex);
            OnPropertyChanged("SelectedCanSizeIndex");
        }

        /// <summary>
        /// Rebuilds the bases and reselects the model's base, falling back to index 0; with
        /// correction information that index is a real base, which OnSelectedBaseIndexChanged then
        /// selects with auto base off.
        /// </summary>
        private void UpdateBaseListAndSelection()
        {
            var baseList = GetBaseList();
            UpdateBaseList(baseList);
            if (_model.AutoBaseSelect)
            {
                _selectedBaseIndex = 0;
            }
            else
            {
                var baseItem = _model.SelectedBase;
                _selectedBaseIndex = baseList.Contains(baseItem) ? baseList.IndexOf(baseItem) : 0;
            }
            OnSelectedBaseIndexChanged(_selectedBaseIndex);
            OnPropertyChanged("SelectedBaseIndex");
        }

        /// <summary>
        /// The "all" entry is a new item carrying only a display name, inserted ahead of the
        /// model's collections.
        /// </summary>
        private ObservableCollection<ColorCollectionListItem> GetColorCollectionList()
        {
            var list = _model.GetListOfColorCollections();
            var collections = new ObservableCollection<ColorCollectionListItem>();
            collections.Insert(0, new ColorCollectionListItem { CollectionName = Strings.AllColorCollections });
            foreach (var item in list)
            {
                collections.Add(item);
            }
            return collections;
        }
        /// <summary>
        /// Result is "All" followed by the model's paint lines, so bound index i above 0 maps to
        /// the model's entry i-1.
        /// </summary>
        private List<string> GetPaintLineList()
        {
            var list = _model.GetListOfPaintLines();
            var paintLines = new List<string>();
            paintLines.Insert(0, Strings.AllPaintLines);
            paintLines.InsertRange(1,list);
            return paintLines;
        }

        /// <summary>
        /// The all-products entry is inserted at position 0 of the collection the model returns for
        /// the current paint line.
        /// </summary>
        private ObservableCollection<string> GetProductList()
        {
            var productList = _model.GetListOfProductsForCurrentPaintLine();
            productList.Insert(0, Strings.AllProducts);
            return productList;
        }

        private IList<string> GetCanSizeList()
        {
            IList<string> canSizeList = _model.GetListOfAvailableCanSizes();
            canSizeList.Insert(0, Strings.AllCanSizes);
            return canSizeList;
        }

        /// <summary>
        /// Prepends the auto-base entry only without correction information; callers and
        /// GetSelectedBase rely on this when interpreting index 0.
        /// </summary>
        private IList<string> GetBaseList()
        {
            var baseList = _model.GetListOfAvailableBases();
            // NOTE: We only have the auto base option if we do not have corrected search bases and illuminants.
            if (!_model.HasCorrectionInformation)
            {
                baseList.Insert(0, Strings.AutoBaseSelect);
            }
            return baseList;
        }

        /// <summary>
        /// The auto-illuminant entry is always prepended, so index 0 always means automatic
        /// selection.
        /// </summary>
        private IList<string> GetLightingConditionsList()
        {
            var conditionList = _model.GetListOfIlluminants();
            conditionList.Insert(0, Strings.AutoIlluminantSelect);
            return conditionList;
        }

        /// <summary>
        /// Passes the new items through ColorCollectionFactory.GetUniqueDisplayNames before copying
        /// them in, with the update flag raised so selection changes caused by Clear do not reach
        /// the model.
        /// </summary>
        private void UpdateColorCollectionList(ObservableCollection<ColorCollectionListItem> colorCollections)
        {
            _isUpdatingColorCollection = true;
            ColorCollectionFactory.GetUniqueDisplayNames(colorCollections);
            UpdateObservableCollection(ColorCollectionList, colorCollections);
            _isUpdatingColorCollection = false;
        }

        /// <summary>
        /// Clears the target and adds each item in order; a null source leaves the target empty.
        /// </summary>
        private void UpdateObservableCollection(ICollection<ColorCollectionListItem> collection,
                                                IEnumerable<ColorCollectionListItem> itemsToAdd)
        {
            collection.Clear();
            if (itemsToAdd != null)
            {
                foreach (ColorCollectionListItem item in itemsToAdd)
                {
                    collection.Add(item);
                }
            }
        }

        private void UpdatePaintLineList(IEnumerable<string> paintLines)
        {
            _isUpdatingPaintLineCollection = true;
            UpdateObservableCollection(PaintLineList, paintLines);
            _isUpdatingPaintLineCollection = false;
        }

        private void UpdateProductList(IEnumerable<string> listOfProducts)
        {
            _isUpdatingProductLines = true;
            UpdateObservableCollection(ProductList, listOfProducts);
            _isUpdatingProductLines = false;
        }

        private void UpdateCanSizeList(IEnumerable<string> listOfCanSizes)
        {
            _isUpdatingCanSizes = true;
            UpdateObservableCollection(CanSizeList, listOfCanSizes);
            _isUpdatingCanSizes = false;
        }

        /// <summary>
        /// The flag keeps base-index changes raised by Clear and AddRange from reaching the model.
        /// </summary>
        private void UpdateBaseList(IEnumerable<string> lisOfBases)
        {
            _isUpdatingBases = true;
            BaseList.Clear();
            BaseList.AddRange(lisOfBases);
            _isUpdatingBases = false;
        }

        private void UpdateLightingConditionsList(IEnumerable<string> lisOfLighting)
        {
            _isUpdatingIlluminants = true;
            LightingConditionsList.Clear();
            LightingConditionsList.AddRange(lisOfLighting);
            _isUpdatingIlluminants = false;
        }

        /// <summary>
        /// Starts a search unless one is running: a watcher polls memory every 500 ms while
        /// _isMonitoringMemory is set and, above 90 percent committed bytes or 1,200,000,000
        /// managed bytes, marks the shared ICancelable as cancelled for lack of resources and
        /// stops.
        /// </summary>
        internal void OnSearch()
        {
            var monitorMemory = new Action(
                    () =>
                    {
                        _isMonitoringMemory = true;
                        var calls = 0;
                        while (_isMonitoringMemory)
                        {
                            if (_percentCommitBytes == null)
                                _percentCommitBytes = new PerformanceCounter(
                                    "Memory",
                                    "% Committed Bytes In Use");
                            var percentCommitBytesUsed = (int) _percentCommitBytes.NextValue();

                            var totalMemory = GC.GetTotalMemory(false); //Don't force a full collect each check
                            if (calls++ == 10)
                            {
                                calls = 0;
                            }
                            if (percentCommitBytesUsed > MaxCommittedMemoryPercent || totalMemory > MaxAllocatedMem)
                            {
                                Log.Warn(string.Format("Resources limited, stopping the search. % Committed Bytes in Use: {0} -- Total Memory Consumed: {1}", percentCommitBytesUsed, totalMemory));
                                _cancelable.CancelForcedByLackOfResources = true;
                                _cancelable.ThreadCancelled = true;
                                _isMonitoringMemory = false;
                            }
                            else
                            {
                                Thread.Sleep(500);
                            }

                        }
                        return;
                    });

            // Handed to RunOnNewThread together with the watcher; it sets Enabled back to true.
            var enabled = new Action(()=>
                    {
                        Enabled = true;
                        return;
                    } );


            // A second Go while the worker is busy is only logged; otherwise stale results and
            // formulas are cleared and the empty list is shown before the worker starts.
            if (!_searchThread.IsBusy)
            {
                _model.ClearSearchResults();
                _model.ClearAllFormulas();
                UpdateColorCollectionItemsResults();
                _searchThread.RunWorkerAsync();
                RunOnNewThread(monitorMemory, enabled);
            }
            else
            {
                Log.Warn(message: "A expert mode search attempt was attempted while one was already in progress");
            }
        }

        /// <summary>
        /// Runs when the search worker finishes; it stops the memory watcher first, then handles an
        /// error, a cancellation or success, and the finally block re-enables the view and shows
        /// results unless the search was cancelled.
        /// </summary>
        private void OnSearchComplete(object sender, RunWorkerCompletedEventArgs args)
        {
            try
            {
                _isMonitoringMemory = false;

                if (args.Error != null)
                {
                    // Out-of-memory and timeout failures show the too-many-results warning; other
                    // errors show their message.
                    if (args.Error is OutOfMemoryException || args.Error is TimeoutException)
                    {
                        _messageShower.ShowWarning(Strings.TooManySearchResults);
                    }
                    else
                    {
                        _messageShower.ShowError(string.Format(Strings.ErrorFindingResults, args.Error.Message));
                    }

                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    return;
                }

                // A cancellation forced by the watcher shows the too-many-results warning; both
                // cancel flags are reset so the next search starts clear.
                if (args.Cancelled)
                {
                    if (_cancelable.CancelForcedByLackOfResources)
                    {
                        _messageShower.ShowWarning(Strings.TooManySearchResults);
                        _cancelable.CancelForcedByLackOfResources = false;
                    }

                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    _cancelable.ThreadCancelled = false;
                    return;
                }
                // Success path: the can size list is rebuilt before the base list because bases
                // are listed for the chosen can size, then correction choices are applied and the
                // results reloaded.
                DisplayResultsTab();
                UpdateCanSizeListAndSelection();
                UpdateBaseListAndSelection();
                UpdateCanBaseIlluminantVisibility();
                UpdatePostSearchCorrectionOptions();
                UpdateColorCollectionItemsResults();
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
            }
            catch (OutOfMemoryException)
            {
                _messageShower.ShowWarning(Strings.TooManySearchResults);
            }
            catch (TimeoutException)
            {
                _messageShower.ShowWarning(Strings.TooManySearchResults);
            }
            catch (Exception ex)
            {
                Log.Error(message: "Unexpected exception following an Expert Mode Search",
                          exception: ex);
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                _messageShower.ShowError(string.Format(Strings.ErrorFindingResults, ex.Message));
            }
            finally
            {
                if (!args.Cancelled)
                {
                    ShowSearchResults();
                }
                Enabled = true;
            }
        }

        /// <summary>
        /// Runs on the worker thread; the model's Search receives the worker as sender, and after
        /// it returns a pending cancellation marks the run as cancelled; other exceptions reach
        /// OnSearchComplete through args.Error.
        /// </summary>
        private void DoSearchWork(object sender, DoWorkEventArgs args)
        {
            try
            {
                Enabled = false;
                _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.Searching, true);
                _model.Search(SearchFilter, sender);
                // If sender is not a BackgroundWorker, a new worker with no pending cancellation
                // is used, so the run counts as completed.
                var worker = sender as BackgroundWorker ?? new BackgroundWorker();
                if (worker.CancellationPending)
                {
                    Log.Info(message: "Expert search cancelled by user");
                    args.Cancel = true;
                    args.Result = "User Cancelled";
                }
            }
            catch (CancelException ex)
            {
                Log.Info(message: "Expert search cancelled: " + ex.Message);
                args.Cancel = true;
                args.Result = ex.Message;
            }
        }

        /// <summary>
        /// Runs on the worker thread; previous formula results are cleared first, and the selection
        /// is read when the work starts, so a null selection generates nothing.
        /// </summary>
        private void GenerateFormulaWork(object sender, DoWorkEventArgs args)
        {
            Enabled = false;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.GeneratingFormulas, false);
            _model.ClearFormulaResults();
            if (SelectedColorCollectionItem != null)
            {
                _model.GenerateFormulasFor(SelectedColorCollectionItem);
            }
        }

        /// <summary>
        /// On error, whatever formulas were generated are still loaded and the results tab stays
        /// active; the can-scaling exception shows the desired and native can size names, other
        /// errors their message; on success the formulas tab is shown before loading.
        /// </summary>
        private void OnGenerateFormulaCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            try
            {
                if (args.Error != null)
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    _model.LoadGeneratedFormulas();
                    DisplayResultsTab();
                    var cannotScaleException = args.Error as GalsaRio.MelbeZa.FormulaBookCannotScaleException;
                    if (cannotScaleException != null)
                    {
                        _messageShower.ShowError(Strings.ErrorScalingFormula, string.Format(Strings.ErrorScalingFormulaBookFormula, cannotScaleException.DesiredCanSize.Name, cannotScaleException.NativeCanSize.Name));
                    }
                    else
                    {
                        _messageShower.ShowError(Strings.ErrorGeneratingFormula, args.Error.Message);
                    }
                }
                else
                {
                    DisplayFormulasTab();
                    _model.LoadGeneratedFormulas();
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                }
            }
            catch (Exception ex)
            {
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                _model.LoadGeneratedFormulas();
                DisplayResultsTab();
                _messageShower.ShowError(Strings.ErrorLoadingFormulas, ex.Message);
            }
            finally
            {
                Enabled = true;
            }
        }

        /// <summary>
        /// Name sorting shows only without a measured color or correction swatches; palette sorting
        /// needs both color-match search enabled in the model and a measured color, so after a
        /// measurement name sorting is hidden.
        /// </summary>
        private void DisplayResultsTab()
        {
            ResultsTabActive = true;
            OnPropertyChanged("ResultsTabActive");
            FormulaTabActive = false;
            OnPropertyChanged("FormulaTabActive");
            SortingVisible = MeasuredColorSwatch == Color.Empty && !CorrectSwatchesVisible;
            PaletteSearchSortingVisible = _model.IsSearchColorMatchEnabled() && MeasuredColorSwatch != Color.Empty;
            _formulaResultsHolder.SetFormulaResultsVisible(false);
        }

        /// <summary>
        /// Activates the formulas tab and makes the formula results visible through the holder.
        /// </summary>
        private void DisplayFormulasTab()
        {
            FormulaTabActive = true;
            OnPropertyChanged("FormulaTabActive");
            ResultsTabActive = false;
            OnPropertyChanged("ResultsTabActive");
            _formulaResultsHolder.SetFormulaResultsVisible(true);
        }

        /// <summary>
        /// Handler for the model's ReloadViewModel event, run through the dispatcher.
        /// </summary>
        private void OnReloadViewModel()
        {
            InitView();
            _setDefaultFocus.SetFocusToDefaultControl();
        }

        /// <summary>
        /// Empties the filter text through the field so the SearchFilter setter does not clear the
        /// measurement about to be taken.
        /// </summary>
        public void OnMeasurementStarted()
        {
            _searchFilter = "";
            OnPropertyChanged("SearchFilter");
        }

        /// <summary>
        /// Replaces any measurement with the correction's mistint and target data, selects all
        /// collections and the correction's paint line and product, rebuilds the view and searches;
        /// the options are stored before OnSearch so OnSearchComplete can apply base and can size
        /// afterwards.
        /// </summary>
        public void OnCorrectionSelectionsCompleted(CorrectionExpertSearchOptions correctionSearchOptions)
        {
            _model.ClearMeasurementInformation();
            _model.SetCorrectionMeasurement(correctionSearchOptions.MistintMeasurement, correctionSearchOptions.MistintColor,
                correctionSearchOptions.TargetMeasurement, correctionSearchOptions.TargetColor);

            // NOTE: These are dependant upon each other - reload the paint lines after color collection is selected
            _model.ReloadValidColorCollections();
            _model.AllColorCollections = true;
            _model.SelectedColorCollection = _model.AllColorCollectionsItem;

            _model.ReloadValidPaintLines();

            SetSelectedPaintLine(correctionSearchOptions);
            SetSelectedProduct(correctionSearchOptions);

            InitView();
            CorrectionSearchOptions = correctionSearchOptions;
            OnSearch();
        }

        /// <summary>
        /// Holds correction options from OnCorrectionSelectionsCompleted until a successful search
        /// completion consumes them; error and cancel paths return before that and leave them set.
        /// </summary>
        private CorrectionExpertSearchOptions CorrectionSearchOptions { get; set; }

        /// <summary>
        /// Cleared in the finally block even if applying the base or can size throws, so the
        /// options are applied at most once.
        /// </summary>
        private void UpdatePostSearchCorrectionOptions()
        {
            try
            {
                if (CorrectionSearchOptions != null)
                {
                    SetSelectedBase();
                    SetSelectedCanSize();
                    UpdateCanBaseIlluminantOptions();
                }
            }
            finally
            {
                CorrectionSearchOptions = null;
            }
        }

        /// <summary>
        /// Turns off automatic base choice and selects the correction's base through the model.
        /// </summary>
        private void SetSelectedBase()
        {
            if (CorrectionSearchOptions == null) return;

            _model.GetListOfAvailableBases();
            _model.AutoBaseSelect = false;
            _model.SetSelectedBase(CorrectionSearchOptions.SelectedBase);
        }

        /// <summary>
        /// Applies the correction's can size choice, either all can sizes with an empty name or the
        /// specific size through the model.
        /// </summary>
        private void SetSelectedCanSize()
        {
            if (CorrectionSearchOptions == null) return;

            if (CorrectionSearchOptions.AllCanSizes)
            {
                _model.AllCanSizes = true;
                _model.SelectedCanSize = "";
            }
            else
            {
                _model.AllCanSizes = false;
                _model.SetSelectedCanSize(CorrectionSearchOptions.SelectedCanSize);
            }
        }

        /// <summary>
        /// Applies the correction's product choice to the model before InitView rebuilds the
        /// product list.
        /// </summary>
        private void SetSelectedProduct(CorrectionExpertSearchOptions correctionSearchOptions)
        {
            if (correctionSearchOptions.AllProducts)
            {
                _model.AllProductLines = true;
                _model.SelectedProduct = "";
            }
            else
            {
                _model.AllProductLines = false;
                _model.SelectedProduct = correctionSearchOptions.SelectedProduct;
            }
        }

        /// <summary>
        /// Applies the correction's paint line choice to the model after its valid paint lines have
        /// been reloaded.
        /// </summary>
        private void SetSelectedPaintLine(CorrectionExpertSearchOptions correctionSearchOptions)
        {
            if (correctionSearchOptions.AllPaintLines)
            {
                _model.AllPaintLines = true;
                _model.SelectedPaintLine = "";
            }
            else
            {
                _model.AllPaintLines = false;
                _model.SetSelectedPaintLine(correctionSearchOptions.SelectedPaintLine);
            }
        }

        /// <summary>
        /// Clears all model selections, hands the measured Lab value to the model and searches at
        /// once.
        /// </summary>
        public void OnCapsureMeasurement(Lab lab)
        { 
            _model.ResetSelections();

            _model.OnMeasurementCompleted(lab);
          
            OnSearch();

            OnPropertyChanged("GoEnabled");            
        }

        /// <summary>
        /// Setting SearchFilter discards measurement data; a known collection is selected through
        /// the bound setter, running its paint line and product cascade, and searched, while an
        /// unknown one reverts to all collections and only shows a warning.
        /// </summary>
        public void LoadExternalColor(string colorCollectionName, string colorName)
        {
            SearchFilter = colorName;
            if (_model.HasColorCollectionFromExternalSource(colorCollectionName))
            {
                _model.SetSelectedColorCollectionFromExternalSource(colorCollectionName);
                SelectedColorCollectionListItem = _model.SelectedColorCollection;
                OnPropertyChanged("SelectedColorCollectionListItem");
                OnSearch();
            }
            else
            {
                _model.AllColorCollections = true;
                SelectedColorCollectionListItem = _model.AllColorCollectionsItem;
                OnPropertyChanged("SelectedColorCollectionListItem");
                _messageShower.ShowWarning(string.Format(Strings.ColorCollectionDoesNotExist, colorCollectionName));
            }
        }

        /// <summary>
        /// Exactly one supported collection selects it and searches; more than one searches all
        /// collections; zero reverts to all collections and shows a warning naming the fan deck,
        /// without searching.
        /// </summary>
        public void LookupCapsureColor(CapsureMeasurement capsureMeasurement)
        {
            SearchFilter = capsureMeasurement.ColorName;
            int numSupportedColorCollections = _model.NumberSupportedCapsureColorCollections(capsureMeasurement);
            if (numSupportedColorCollections == 1)
            {
                _model.SetSelectedColorCollectionFromCapsureGuid(capsureMeasurement);
                SelectedColorCollectionListItem = _model.SelectedColorCollection;
                OnPropertyChanged("SelectedColorCollectionListItem");
                OnSearch();
            }
            else if (numSupportedColorCollections > 1)
            {
                _model.AllColorCollections = true;
                SelectedColorCollectionListItem = _model.AllColorCollectionsItem;
                OnPropertyChanged("SelectedColorCollectionListItem");
                OnSearch();
            }
            else
            {
                _model.AllColorCollections = true;
                SelectedColorCollectionListItem = _model.AllColorCollectionsItem;
                OnPropertyChanged("SelectedColorCollectionListItem");
                _messageShower.ShowWarning(string.Format(Strings.ColorCollectionDoesNotExist, capsureMeasurement.FandeckName));
            }
        }

        /// <summary>
        /// Rebuilds the three option lists and sets the indices through the backing fields; a model
        /// selection missing from its list gives -1 from IndexOf.
        /// </summary>
        private void UpdateCanBaseIlluminantOptions()
        {
            UpdateCanSizeList(GetCanSizeList());
            UpdateBaseList(GetBaseList());
            UpdateLightingConditionsList(GetLightingConditionsList());

            _selectedCanSizeIndex = _model.AllCanSizes == true ? 0 : CanSizeList.IndexOf(_model.SelectedCanSize);
            OnPropertyChanged("SelectedCanSizeIndex");
            _selectedBaseIndex = _model.AutoBaseSelect == true ? 0 : BaseList.IndexOf(_model.SelectedBase);
            OnPropertyChanged("SelectedBaseIndex");
            _selectedIlluminantIndex =  _model.AutoIlluminantSelect == true ? 0 : LightingConditionsList.IndexOf(_model.SelectedIlluminant);
            OnPropertyChanged("SelectedLightingConditionIndex");

            UpdateCanBaseIlluminantVisibility();
        }

        private void UpdateCanBaseIlluminantVisibility()
        {
            OnPropertyChanged("CanSizeSelectionVisible");
            OnPropertyChanged("BaseSelectionVisible");
            OnPropertyChanged("IlluminantSelectionVisible");
            OnPropertyChanged("CanBaseLightOptionsVisible");
        }

        /// <summary>
        /// The measurement connection is dropped and awaited before the save dialog opens;
        /// OnSaveFormulaCompleted re-initialises it when the dialog's Closed event fires.
        /// </summary>
        public void OnSaveFormula()
        {
            try
            {
                _expertConnectionControllerContainer.DisconnectMeasurementAndWait();
                _customerFilesViewModel.OnSaveFormula(EViewModelHelperSource.Expert);
            }
            catch (Exception ex)
            {
                _messageShower.ShowError(Strings.ErrorSaveCustomerFormula, ex.Message);
            }
        }

        /// <summary>
        /// Reconnects measurement and, if a formula changed while saving, clears results and
        /// selections; failures are only logged.
        /// </summary>
        private void OnSaveFormulaCompleted()
        {
            try
            {
                _expertConnectionControllerContainer.InitializeMeasurement();
                if (_formulaChanged)
                {
                    OnClearResults();
                    _formulaChanged = false;
                }
            }
            catch (Exception ex)
            {
                Log.Warn(message: "There was an exception when attempting to reestablish connection in Expert mode following saving to customer files", exception: ex);
            }
        }

        /// <summary>
        /// Subscriptions are forwarded to the customer files view model, so outside handlers share
        /// the Closed event that also drives OnSaveFormulaCompleted.
        /// </summary>
        public event GenericEventHandler Closed
        {
            add { _customerFilesViewModel.Closed += value; }
            remove { _customerFilesViewModel.Closed -= value; }
        }

        /// <summary>
        /// Write-only pass-through to the customer files view model.
        /// </summary>
        public bool CustomerFilesVisible
        {
            set
            {
                _customerFilesViewModel.CustomerFilesVisible = value;
            }
        }

        /// <summary>
        /// The new sorter is set as the view's CustomSort, which re-sorts the view; nothing happens
        /// when the view is not a ListCollectionView.
        /// </summary>
        private void UpdateSort(ESortOption sortOption)
        {
            var sorter = _sortFactory.GetSorter(sortOption);
            var lcv = FilteredColorCollectionItems.View as ListCollectionView;
            if (lcv != null) lcv.CustomSort = sorter;
        }

        private void HideSearchResults()
        {
            SearchResultsVisible = false;
            OnPropertyChanged("SearchResultsVisible");
        }

        private void ShowSearchResults()
        {
            SearchResultsVisible = true;
            OnPropertyChanged("SearchResultsVisible");
        }

        /// <summary>
        /// Marks the formula as edited so the next close of the customer files view clears the
        /// results.
        /// </summary>
        public void OnFormulaChanged()
        {
            _formulaChanged = true;
        }
    }
}
