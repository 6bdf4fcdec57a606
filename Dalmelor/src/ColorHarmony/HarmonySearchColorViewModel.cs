/*
 * View model for the harmony color search panel. It copies the model's color-collection list into
 * a bindable combo list with an "all collections" entry at index 0. It runs the text search on a
 * BackgroundWorker and, when the worker completes, copies the model's filtered items into a sorted
 * CollectionViewSource. The _isUpdatingColorCollection flag is shared by list rebuilds, the
 * selection setters and the reload handler. It stops programmatic list changes from reaching the
 * model, and a reload waits for it to clear. Model Reload events clear the filter and rerun
 * InitView.
 */
#region Using

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Dalmelor.Novice;
using Dalmelor.Sorting;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
using SoldaTix.Utility;

#endregion Using

namespace Dalmelor.ColorHarmony
{
    public class HarmonySearchColorViewModel : ViewModelBase, ISearchColorViewModel
    {
        /// <summary>
        /// Event handlers are attached first. GetListOfColorCollections must run before InitView,
        /// which reads _availableColorCollections. InitDatabindingItems must also run first,
        /// because it creates the collections and view that UpdateSort and
        /// UpdateColorCollectionItemsResults use.
        /// </summary>
        public HarmonySearchColorViewModel(
            IHarmonySearchColorModel model,
            IMessageShower shower,
            ColorCollectionItemSortFactory sortFactory,
            IBusyIndicator busyIndicatorViewModel,
            BackgroundWorker searchThread)
        {
            _model = model;
            _shower = shower;
            _sortFactory = sortFactory;
            _busyIndicatorViewModel = busyIndicatorViewModel;
            _searchThread = searchThread;

            _model.Reload += OnReloadEvent;
            _searchThread.DoWork += DoSearchWork;
            _searchThread.RunWorkerCompleted += DoSearchComplete;

            GetListOfColorCollections();
            InitDatabindingItems();
            InitView();
        }

        /// <summary>
        /// Supplies a default sort factory and a fresh BackgroundWorker, so each instance owns its
        /// own worker.
        /// </summary>
        public HarmonySearchColorViewModel(IHarmonySearchColorModel model, IMessageShower shower, IBusyIndicator busyIndicatorViewModel)
            : this(model, shower, new ColorCollectionItemSortFactory(), busyIndicatorViewModel, new BackgroundWorker())
        {
        }

        #region Databinding Properties

        public SmartObservableCollection<ColorCollectionListItem> ColorCollectionList { get; private set; }

        public ICommand SearchCommand
        {
            get
            {
                // The command is created on first access and then cached; its parameter is
                // ignored.
                return _searchColorCommand ?? (_searchColorCommand = new RelayCommand(param => OnSearch()));
            }
        }

        public ColorCollectionListItem SelectedColorCollectionListItem
        {
            get { return _selectedColorCollectionListItem; }
            set
            {
                try
                {
                    // The value is stored even when it is null. A null value skips both the model
                    // update and the change notification.
                    _selectedColorCollectionListItem = value;
                    if (value == null)
                    {
                        return;
                    }

                    _model.SelectedColorCollection = _selectedColorCollectionListItem;

                    // During a list rebuild the model is still updated, but no notification is
                    // raised, so bindings are not re-triggered mid-rebuild.
                    if (!_isUpdatingColorCollection)
                    {
                        OnPropertyChanged("SelectedColorCollectionListItem");
                    }
                }
                catch (Exception e)
                {
                    // Errors from the model are shown to the user rather than thrown back into the
                    // binding.
                    ShowError(String.Format(Properties.Strings.ErrorSelectingColorCollection, e.Message), null, null);
                    return;
                }
            }
        }

        public int SelectedColorCollectionIndex
        {
            get { return _selectedColorCollectionIndex; }
            set
            {
                // While the list is being rebuilt, only the field changes; the model keeps its
                // current selection.
                _selectedColorCollectionIndex = value;
                if (!_isUpdatingColorCollection)
                {
                    OnSelectedColorCollectionIndexChanged();
                }
            }
        }

        private void OnSelectedColorCollectionIndexChanged()
        {
            // Both "no selection" (negative index) and the "all" entry at index 0 mean searching
            // all collections with no single collection selected.
            if (SelectedColorCollectionIndex < 0)
            {
                _model.AllColorCollections = true;
                _model.SelectedColorCollection = null;
            }
            else if (SelectedColorCollectionIndex == AllSelectionIndex)
            {
                _model.AllColorCollections = true;
                _model.SelectedColorCollection = null;
            }
            else
            {
                _model.AllColorCollections = false;
                UpdateSelectedColorCollection();
            }

            OnPropertyChanged("SelectedColorCollectionIndex");
        }

        private void UpdateSelectedColorCollection()
        {
            // Indexes past the end throw here, outside the try block, so the exception leaves the
            // setter. For example, with list [All, A, B], index 2 selects B and index 3 throws.
            if (SelectedColorCollectionIndex >= _colorCollections.Count)
            {
                throw new ApplicationException("Invalid color collection index was selected.");
            }

            try
            {
                _model.AllColorCollections = false;
                _model.SelectedColorCollection = _colorCollections[SelectedColorCollectionIndex];
            }
            catch (Exception e)
            {
                ShowError(String.Format(Properties.Strings.ErrorSelectingColorCollection, e.Message), null, null);
            }
        }

        #region list of color collection items

        public CollectionViewSource FilteredColorCollectionItems { get; set; }
        public SmartObservableCollection<IColorCollectionItem> FilteredColorCollectionItemsInternal { get; set; }

        public IColorCollectionItem SelectedColorCollectionItem
        {
            get { return _selectedColorCollectionItem; }
            set
            {
                _selectedColorCollectionItem = value;
                OnPropertyChanged("SelectedColorCollectionItem");
            }
        }

        public bool ColorSearchVisible { get { return true; } }

        public void OnSelectedColorItemChanged()
        {
            try
            {
                if (SelectedColorCollectionItem == null)
                {
                    return;
                }

                // Null is ignored, and any model error is shown instead of thrown.
                _model.SelectFilteredColorCollectionItem(SelectedColorCollectionItem);
            }
            catch (Exception e)
            {
                _shower.ShowError(Properties.Strings.ErrorSelectingColorItem, e.Message);
                return;
            }
        }

        #endregion list of color collection items

        #region Search criteria

        public string SearchFilter
        {
            get { return _searchFilter; }
            set
            {
                // A null current value always triggers assignment and notification. Assigning an
                // equal string does nothing.
                if (_searchFilter == null || !_searchFilter.Equals(value))
                {
                    _searchFilter = value;
                    OnPropertyChanged("SearchFilter");
                }
            }
        }

        public string SearchResultsLabel
        {
            get
            {
                // Exactly one match uses the singular format; every other count, including zero,
                // uses the plural format.
                int matchesFound = FilteredColorCollectionItemsInternal.Count;
                string format = matchesFound == 1 ? Properties.Strings.FoundItem : Properties.Strings.FoundItems;
                return String.Format(format, matchesFound);
            }
        }

        public bool FoundItemsPanelVisible { get { return true; } }
        public bool SearchResultsVisible { get; private set; }
        public bool Enabled
        {
            get { return _enabled; }
            set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
                // The cursor follows Enabled: disabling the panel shows the wait cursor and
                // enabling it restores the arrow.
                CurrentCursor = Enabled ? Cursors.Arrow : Cursors.Wait;
            }
        }

        public Cursor CurrentCursor
        {
            get { return _cursor; }
            private set
            {
                _cursor = value;
                OnPropertyChanged("CurrentCursor");
            }
        }

        public bool SortName
        {
            get { return _isSortName; }
            set
            {
                _isSortName = value;
                // Only a true value re-sorts the view; setting false just stores the flag and
                // notifies.
                if (value)
                {
                    UpdateSort(ESortOption.Name);
                }
                OnPropertyChanged("SortName");
            }
        }

        public bool SortNumber
        {
            get { return _isSortNumber; }
            set
            {
                _isSortNumber = value;
                if (value)
                {
                    UpdateSort(ESortOption.Number);
                }
                OnPropertyChanged("SortNumber");
            }
        }

        public bool SortColorCollection
        {
            get { return _isSortColorCollection; }
            set
            {
                _isSortColorCollection = value;
                if (value)
                {
                    UpdateSort(ESortOption.ColorCollection);
                }
                OnPropertyChanged("SortColorCollection");
            }
        }

        public bool ChangeLightingVisible { get { return false; } }

        public SmartObservableCollection<string> LightingConditionList { get; private set; }
        public int SelectedLightingConditionIndex { get; set; }

        public bool SortDeltaEThenProduct { get; set; }
        public bool SortProductThenDE { get; set; }

        public bool SortVisible { get { return true; } }

        public bool PaletteSearchSortingVisible { get { return false; } }

        public void OnSearch()
        {
            // A second search request while the worker is running is ignored rather than queued.
            if (_searchThread.IsBusy)
            {
                return;
            }

            // The panel is disabled and the busy indicator shown before the worker starts;
            // DoSearchComplete reverses both.
            Enabled = false;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Properties.Strings.SearchingDotDotDot, false);
            _searchThread.RunWorkerAsync();
        }

        /// <summary>
        /// Expects the ListBox's first visual child to be a Decorator that wraps a ScrollViewer. If
        /// any layer is missing, for example before the template is applied, the method returns
        /// without scrolling.
        /// </summary>
        public void OnColorListResort(ListBox listBox)
        {
            if (VisualTreeHelper.GetChildrenCount(listBox) == 0)
            {
                return;
            }

            var border = VisualTreeHelper.GetChild(listBox, 0) as Decorator;
            if (border == null)
            {
                return;
            }

            var scroll = border.Child as ScrollViewer;
            if (scroll == null)
            {
                return;
            }

            scroll.ScrollToVerticalOffset(1);
        }

        #endregion search criteria

        #endregion Databinding Properties

        #region Private Methods

        private void DoSearchWork(object sender, DoWorkEventArgs args)
        {
            // Runs on the worker thread. Results stay in the model and are copied into the bound
            // collections only in DoSearchComplete.
            _model.SearchColorCollectionItems(SearchFilter);
        }

        private void DoSearchComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // On error, the previous results are left in place and only the message is shown.
                if (e.Error != null)
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    _shower.ShowError(String.Format(Properties.Strings.LookupColor_ErrorFindingResults, e.Error.Message));
                    return;
                }

                UpdateColorCollectionItemsResults();
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
            }
            finally
            {
                // The finally block makes the results panel visible and re-enables the UI whether
                // the search succeeded, failed, or the copy threw.
                ShowSearchResults();
                Enabled = true;
            }
        }

        private void UpdateSort(ESortOption sortOption)
        {
            var filteredColorSorter = _sortFactory.GetSorter(sortOption);
            // CustomSort exists only on ListCollectionView; any other view type is left unsorted.
            var listView = FilteredColorCollectionItems.View as ListCollectionView;
            if (listView != null)
            {
                listView.CustomSort = filteredColorSorter;
            }
        }

        private void UpdateColorCollectionItemsResults()
        {
            // Clear and AddRange replace the whole result set. The label is re-notified because
            // the count changed, and Refresh reapplies the custom sort.
            FilteredColorCollectionItemsInternal.Clear();
            FilteredColorCollectionItemsInternal.AddRange(_model.FilteredColorCollectionItems);

            OnPropertyChanged("SearchResultsLabel");
            FilteredColorCollectionItems.View.Refresh();
        }

        private void InitView()
        {
            HideSearchResults();
            // Applies the name sort directly, without touching the sort flags, which
            // InitDatabindingItems already set to Name.
            UpdateSort(ESortOption.Name);
            // _colorCollections points to the same collection instance that
            // GetListOfColorCollections filled.
            _colorCollections = _availableColorCollections;
            UpdateColorCollectionList(_colorCollections);
            // The field is set directly to avoid pushing the selection back into the model through
            // the setter. IndexOf returns -1 when the model's collection is absent, which the
            // index setter treats like "all".
            _selectedColorCollectionIndex = _model.AllColorCollections ? AllSelectionIndex : _colorCollections.IndexOf(_model.SelectedColorCollection);
            OnPropertyChanged("SelectedColorCollectionIndex");
            UpdateColorCollectionItemsResults();
        }

        private void OnReloadEvent()
        {
            // A list refresh started by OnColorCollectionListChanged may still be running on
            // another thread. This blocks, polling every 100 ms, until that refresh clears the
            // flag.
            if (_isUpdatingColorCollection)
            {
                _busyIndicatorViewModel.SetBusyIndicatorVisible(true, "Updating Color Collections...", false);

                //wait for color collections to be updated. hacky, but fast
                while (_isUpdatingColorCollection)
                {
                    System.Threading.Thread.Sleep(100);
                }

                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
            }

            // Clearing the filter before InitView means the reloaded view starts with no search
            // text.
            SearchFilter = "";

            InitView();
        }

        private void UpdateColorCollectionList(System.Collections.Generic.IEnumerable<ColorCollectionListItem> colorCollections)
        {
            // The flag covers Clear and Add so that selection setters fired by bindings during the
            // rebuild do not update the model.
            _isUpdatingColorCollection = true;
            ColorCollectionFactory.GetUniqueDisplayNames(colorCollections);
            UpdateObservableCollection(ColorCollectionList, colorCollections);
            _isUpdatingColorCollection = false;
        }

        private void UpdateObservableCollection(System.Collections.Generic.ICollection<ColorCollectionListItem> collection, System.Collections.Generic.IEnumerable<ColorCollectionListItem> itemsToAdd)
        {
            collection.Clear();

            // A null source leaves the bound list empty.
            if (itemsToAdd != null)
            {
                foreach (var item in itemsToAdd)
                {
                    collection.Add(item);
                }
            }
        }

        private void InitDatabindingItems()
        {
            //databinding items with initial values
            _enabled = true;
            _cursor = Cursors.Arrow;
            SearchFilter = string.Empty;
            _isSortName = true;
            _isSortNumber = false;
            _isSortColorCollection = false;

            FilteredColorCollectionItemsInternal = new SmartObservableCollection<IColorCollectionItem>();
            FilteredColorCollectionItems = new CollectionViewSource { Source = FilteredColorCollectionItemsInternal };

            // This runs before ColorCollectionList is created, while the update flag is false, so
            // the model receives its own "all" item and a notification is raised.
            SelectedColorCollectionListItem = _model.AllColorCollectionListItem;
            ColorCollectionList = new SmartObservableCollection<ColorCollectionListItem>();

            LightingConditionList = new SmartObservableCollection<string>();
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

        private void GetListOfColorCollections()
        {
            _availableColorCollections = _model.GetListOfColorCollections();
            // The "all" entry is inserted at AllSelectionIndex in the collection the model
            // returns, so combo-box index 0 never refers to a real collection.
            _availableColorCollections.Insert(AllSelectionIndex, new ColorCollectionListItem { CollectionName = Properties.Strings.AllColorCollections });
        }

        public void OnColorCollectionListChanged()
        {
            // The flag is set before the list is reloaded on another thread and is cleared by the
            // second delegate handed to RunOnNewThread. OnReloadEvent waits on this flag.
            _isUpdatingColorCollection = true;
            RunOnNewThread(GetListOfColorCollections, () => _isUpdatingColorCollection = false, null);
        }

        #endregion Private Methods

        #region Private Members

        private readonly IHarmonySearchColorModel _model;
        private readonly IMessageShower _shower;
        private readonly ColorCollectionItemSortFactory _sortFactory;
        private readonly IBusyIndicator _busyIndicatorViewModel;
        private readonly BackgroundWorker _searchThread;

        //indexes in the color collection combo boxes that are not actually color collections
        private const int AllSelectionIndex = 0;

        /// <summary>
        /// The model's collection list with the "all" entry at index 0; its indexes match
        /// SelectedColorCollectionIndex.
        /// </summary>
        private ObservableCollection<ColorCollectionListItem> _availableColorCollections;
        private ObservableCollection<ColorCollectionListItem> _colorCollections;

        private string _searchFilter;
        private bool _enabled;
        private Cursor _cursor;
        private IColorCollectionItem _selectedColorCollectionItem;
        private int _selectedColorCollectionIndex;
        /// <summary>
        /// True while the combo list is being rebuilt or reloaded in the background.
        /// </summary>
        private bool _isUpdatingColorCollection;
        private ICommand _searchColorCommand;
        private bool _isSortName;
        private bool _isSortNumber;
        private bool _isSortColorCollection;
        private ColorCollectionListItem _selectedColorCollectionListItem;

        #endregion Private Members
    }
}
