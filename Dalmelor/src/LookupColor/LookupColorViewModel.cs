/*
 * Drives the color lookup screen: the user searches a fandeck for a color, then answers a sequence
 * of option categories, and once the last category is answered formulas are generated and shown.
 * Searches and formula generation run on the two injected BackgroundWorkers; their DoWork handlers
 * call the model, and their completion handlers refresh the bound collections, hide the busy
 * indicator and re-enable the screen. The model's CurrentCategoryIndex decides which step is
 * shown, and this class mirrors it into VisibleCategories, Choices and SelectedCategoryIndex,
 * shifting by PaintLineVisibleOffset when the paint line step is hidden from the visible list.
 * Several _isUpdating flags hold back change notifications or re-entry while lists are rebuilt.
 * RefreshView must update the category list before the option view, so the index the view reads is
 * current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Dalmelor.Novice;
using Dalmelor.Properties;
using Dalmelor.Sorting;
using SoldaTix;
using SoldaTix.MVVM;
using GalsaRio.MelbeZa;
using SoldaTix.BusyIndicator;
using MessageBoxResult = SoldaTix.MessageBox.MessageBoxResult;

namespace Dalmelor.LookupColor
{
    /// <summary>
    /// Logic controller for the Lookup Color Designer.
    /// </summary>
    public class LookupColorViewModel : ViewModelBase, IChoicesViewModel, IViewModelWithSort, ISearchColorViewModel, IOptionsViewModel
    {
        private readonly ILookupColorModel _model;
        private readonly ColorCollectionItemSortFactory _sortFactory;
        private RelayCommand _searchColorCommand;
        /// <summary>
        /// Backing field for the collection dropdown; several paths assign it directly and raise
        /// the notification themselves, bypassing the setter, which would also push the value into
        /// the model.
        /// </summary>
        private ColorCollectionListItem _selectedColorCollectionListItem;
        private string _searchFilter;
        private int _selectedCategoryIndex;
        private int _selectedChoiceIndex;
        /// <summary>
        /// True while the collection dropdown is rebuilt or the list is reloaded on another thread;
        /// it silences the selection notification and makes OnReloadEvent wait.
        /// </summary>
        private bool _isUpdatingColorCollection;
        /// <summary>
        /// True while VisibleCategories is rebuilt, so a binding that writes SelectedCategoryIndex
        /// during the rebuild only stores the index without acting on it.
        /// </summary>
        private bool _isUpdatingVisibleOptionList;
        /// <summary>
        /// Holds back SelectedChoiceIndex notifications while Choices is cleared and refilled.
        /// </summary>
        private bool _isUpdatingChoicesList;
        private bool _isSearchForColorVisible;
        private bool _isSelectMenuOptionsVisible;
        private bool _isSortName;
        private bool _isSortNumber;
        private bool _isSortColorCollection;
        private readonly IBusyIndicator _busyIndicatorViewModel;
        /// <summary>
        /// Injected workers; handlers are attached in the constructor, and IsBusy checks keep a
        /// second run from starting while one is active.
        /// </summary>
        private readonly BackgroundWorker _searchThread;
        private readonly BackgroundWorker _generateFormulasThread;
        private readonly ICustomerFilesViewModelHelper _customerFilesViewModel;
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LookupColorViewModel));

        /// <summary>
        /// Visible category position of the paint line step; an empty choice list there raises the
        /// no-paint-lines error.
        /// </summary>
        const int SelectPaintLineCategoryIndex = 1;


        private readonly SmartObservableCollection<string> _lightingConditionList = new SmartObservableCollection<string>();
        
        /// <summary>
        /// Convenience constructor that supplies a default ColorCollectionItemSortFactory.
        /// </summary>
        public LookupColorViewModel(ILookupColorModel model, IMessageShower shower, IBusyIndicator busyIndicatorViewModel, BackgroundWorker searchThread, BackgroundWorker generateFormulasThread, ICustomerFilesViewModelHelper customerFilesViewModelHelper)
            : this(model, shower, new ColorCollectionItemSortFactory(), busyIndicatorViewModel, searchThread, generateFormulasThread, customerFilesViewModelHelper)
        {
        }

        /// <summary>
        /// Initializing the object.
        /// </summary>
        public LookupColorViewModel(ILookupColorModel model, IMessageShower shower, ColorCollectionItemSortFactory sortFactory, IBusyIndicator busyIndicatorViewModel, BackgroundWorker searchThread, BackgroundWorker generateFormulasThread, ICustomerFilesViewModelHelper customerFilesViewModelHelper)
            : base(null, shower)
        {
            _model = model;
            _sortFactory = sortFactory;
            _busyIndicatorViewModel = busyIndicatorViewModel;
            _searchThread = searchThread;
            _generateFormulasThread = generateFormulasThread;
            _customerFilesViewModel = customerFilesViewModelHelper;

            _model.Reload += OnReloadEvent;
            _model.RefreshView += ReloadForCustomerFileLoaded;
            
            // Order matters: InitDataBindingObjects creates the collections and view source that
            // the next two calls fill, and GetListOfColorCollections must fill
            // _availableColorCollections before InitView copies it into the dropdown.
            InitDataBindingObjects();
            GetListOfColorCollections();
            InitView();

            // DoWork handlers run on the worker thread and call the model; the completion handlers
            // update the bound state afterwards.
            _searchThread.DoWork += DoSearchWork;
            _searchThread.RunWorkerCompleted += DoSearchComplete;
            _generateFormulasThread.DoWork += GenerateFormulaWork;
            _generateFormulasThread.RunWorkerCompleted += OnGenerateFormulaCompleted;
            // Choosing a formula in the customer files panel resets this flow to the color step
            // and clears earlier choices.
            _customerFilesViewModel.CustomerFilesSelectedFormulaChanged += DiscardSettingsAndGoToColorStep;

            // Applies the name sorter and checks the name option; setting Enabled also switches
            // the cursor to the arrow.
            SortName = true;
            Enabled = true;
        }

        public string SearchResultsLabel
        {
            get
            {
                // Counts the bound results, so exactly 1 item uses the singular FoundItem format
                // and any other count, including 0, uses FoundItems.
                int count = FilteredColorCollectionItemsInternal.Count;
                return string.Format(count == 1 ? Strings.FoundItem : Strings.FoundItems, count);
            }
        }
        /// <summary>
        /// Private setter with no notification of its own; HideSearchResults and ShowSearchResults
        /// raise the change by hand.
        /// </summary>
        public bool SearchResultsVisible { get; private set; }

        /// <summary>
        /// Indicates the visibility of the Found items panel
        /// </summary>
        public bool FoundItemsPanelVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Routes the search to the model
        /// </summary>
        public ICommand SearchCommand
        {
            get
            {
                // Created on first access and reused; the command parameter is ignored and
                // OnSearch decides whether a search actually starts.
                return _searchColorCommand ??
                       (_searchColorCommand = new RelayCommand(param => OnSearch()));
            }
        }

        /// <summary>
        /// Dropdown list of color collection options
        /// </summary>
        public ObservableCollection<ColorCollectionListItem> ColorCollectionList { get; private set; }

        /// <summary>
        /// Sets the panel containing the search box to (in)visible
        /// </summary>
        public bool ColorSearchVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Sets the Change Lighting (Color Balance) button visible for 3WSIS only.
        /// </summary>
        public bool ChangeLightingVisible
        {
            get { return false; }
        }         

        /// <summary>
        /// Current Color Collection selected in the dropdown
        /// </summary>
        public ColorCollectionListItem SelectedColorCollectionListItem
        {
            get
            {
                return _selectedColorCollectionListItem;
            }
            set
            {
                try
                {
                    // The field is stored even for null, but null returns before the model is told
                    // or any notification is raised.
                    _selectedColorCollectionListItem = value;

                    if (value == null) // i.e. selected color collection is being reset
                        return; 

                    // Exceptions from the model while it takes the new collection are caught below
                    // and shown as an error message instead of reaching the binding.
                    _model.SelectedColorCollection = _selectedColorCollectionListItem;
                    // No notification while the dropdown is being rebuilt, so refilling the list
                    // does not look like a user selection.
                    if (!_isUpdatingColorCollection)
                    {
                        OnPropertyChanged("SelectedColorCollectionListItem");
                    }
                }
                catch (Exception e)
                {
                    ShowError(string.Format(Strings.ErrorSelectingColorCollection, e.Message));
                }
                }
        }

        /// <summary>
        /// Filter string in Fandeck search results
        /// </summary>
        public string SearchFilter
        {
            get
            {
                return _searchFilter;
            }

            set
            {
                // Notifies only on a real change; a null current value always takes the
                // assignment, and a null new value counts as a change against any non-null filter.
                if (_searchFilter == null || (!(_searchFilter.Equals(value))))
                {
                    _searchFilter = value;
                    OnPropertyChanged("SearchFilter");
                }

            }
        }
        
        /// <summary>
        /// View wrapped around FilteredColorCollectionItemsInternal; UpdateSort sets its custom
        /// sort, and UpdateColorCollectionItemsResults refreshes it after refilling the inner list.
        /// </summary>
        public CollectionViewSource FilteredColorCollectionItems { get; set; }
        public SmartObservableCollection<IColorCollectionItem> FilteredColorCollectionItemsInternal { get; set; }


        /// <summary>
        /// Sets the Search For Color panel to be visible/invisible
        /// </summary>
        public bool SearchForColorVisible
        {
            get
            {
                return _isSearchForColorVisible;
            }
            set
            {
                _isSearchForColorVisible = value;
                OnPropertyChanged("SearchForColorVisible");
            }
        }

        /// <summary>
        /// Sets the Options panel to be visible/invisible
        /// </summary>
        public bool SelectMenuOptionsVisible
        {
            get
            {
                return _isSelectMenuOptionsVisible;
            }
            set
            {
                _isSelectMenuOptionsVisible = value;
                OnPropertyChanged("SelectMenuOptionsVisible");
            }
        }

        /// <summary>
        /// Currently visible categories of options
        /// </summary>
        public ObservableCollection<string> VisibleCategories { get; private set; }

        /// <summary>
        /// Currently selected category of options
        /// </summary>
        public int SelectedCategoryIndex
        {
            get
            {
                return _selectedCategoryIndex;
            }

            set
            {
                // A move back to the color step at index 0 is ignored once a formula has been
                // chosen, unless that formula came from a customer file; ValidateCategorySelection
                // is where the user is asked about that move.
                if (value == 0 && _model.FormulaSelected && !_model.CustomerFileFormulaSelected)
                {
                    return;
                }

                _selectedCategoryIndex = value;
                // During UpdateVisibleOptions only the value is stored, so rebuilding
                // VisibleCategories does not move the model's category.
                if (_isUpdatingVisibleOptionList)
                {
                    return;
                }

                OnSelectedCategoryChanged();
                OnPropertyChanged("SelectedCategoryIndex");
            }
        }

        /// <summary>
        /// Confirms whether the changing of hte category is valid
        /// </summary>
        /// <param name="newSelection"></param>
        public bool ValidateCategorySelection(string newSelection)
        {
            // Asks only when the target is the first visible category and a non-customer-file
            // formula is selected; every other selection is accepted without a prompt.
            if (VisibleCategories.Contains(newSelection) &&
                VisibleCategories.IndexOf(newSelection) == 0 &&
                _model.FormulaSelected &&
                !_model.CustomerFileFormulaSelected)
            {
                // Yes or Ok keeps the earlier choices and No clears them; Cancel or Close rejects
                // the change, and any other result falls through and accepts it.
                switch (PromptSelectNewColorOptions())
                {
                    case MessageBoxResult.Yes:
                    case MessageBoxResult.Ok:
                        KeepSettingsAndGoToColorStep();
                        break;
                    case MessageBoxResult.No:
                        DiscardSettingsAndGoToColorStep();
                        break;
                    case MessageBoxResult.Cancel:
                    case MessageBoxResult.Close:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns to the color step but keeps the choices, arming the flag so the next color pick
        /// tries to jump straight to the final category.
        /// </summary>
        private void KeepSettingsAndGoToColorStep()
        {
            _advanceToFinalStepOnColorSelection = true;
            _model.CurrentCategoryIndex = 0;
            RefreshView();
            // RefreshView has already synced SelectedCategoryIndex to 0, so this pushes index 0
            // back to the model and draws the color step.
            OnSelectedCategoryChanged();
        }

        /// <summary>
        /// Returns to the color step with a clean slate: the model's choices are cleared, the
        /// results list is reloaded, and the dropdown is reset to the model's all-collections item
        /// without going through the setter.
        /// </summary>
        private void DiscardSettingsAndGoToColorStep()
        {
            HideSearchResults();
            _advanceToFinalStepOnColorSelection = false;
            _model.CurrentCategoryIndex = 0;
            _model.ClearSelections();
            UpdateColorCollectionItemsResults();
            _selectedColorCollectionListItem = _model.AllColorCollectionListItem;
            OnPropertyChanged("SelectedColorCollectionListItem");
            RefreshView();
            OnSelectedCategoryChanged();
        }

        /// <summary>
        /// Set only by KeepSettingsAndGoToColorStep and consumed by the next
        /// OnSelectedColorItemChanged, so it applies to one color pick at most.
        /// </summary>
        private bool _advanceToFinalStepOnColorSelection;

        /// <summary>
        /// Currently visible options for the currently selected category
        /// </summary>
        public ObservableCollection<string> Choices { get; private set; }

        /// <summary>
        /// Currently selected index in the list of options (Choices)
        /// </summary>
        public int SelectedChoiceIndex
        {
            get
            {
                return _selectedChoiceIndex;
            }
            set
            {
                // Stored even while Choices is being refilled; only the notification is held back
                // then.
                _selectedChoiceIndex = value;
                if (!_isUpdatingChoicesList)
                {
                    OnPropertyChanged("SelectedChoiceIndex");
                }
            }
        }

        /// <summary>
        /// Keep the left-most color columns stuck when resorting
        /// </summary>
        /// <param name="listBox"></param>
        public void OnColorListResort(ListBox listBox)
        {
            // Walks into the ListBox template, expecting its first visual child to be a Decorator
            // that holds a ScrollViewer, and scrolls that to vertical offset 1.0; nothing happens
            // if the template is not built yet or has another shape.
            if (VisualTreeHelper.GetChildrenCount(listBox) > 0)
            {
                var decorator = (VisualTreeHelper.GetChild(listBox, 0)) as Decorator;
                if (decorator != null)
                {
                    if (decorator.Child is ScrollViewer)
                    {
                        ((ScrollViewer)decorator.Child).ScrollToVerticalOffset(1.0);
                    }
                }
            }
        }

        /// <summary>
        /// Re-entry guard for OnSelectedChoiceChanged; it is cleared at the end of that method or,
        /// when formula generation starts, in OnGenerateFormulaCompleted.
        /// </summary>
        private bool _isUpdatingSelectedChoice;

        private string _categoryTitle;
        private string _categoryInstructions;

        /// <summary>
        /// Title of the currently selected category
        /// </summary>
        public string CategoryTitle
        {
            get
            {
                return _categoryTitle;
            }
            private set
            {
                _categoryTitle = value;
                OnPropertyChanged("CategoryTitle");
            }
        }

        /// <summary>
        /// Instructions for the currently selected category
        /// </summary>
        public string CategoryInstructions
        {
            get
            {
                return _categoryInstructions;
            }
            private set
            {
                _categoryInstructions = value;
                OnPropertyChanged("CategoryInstructions");
            }
        }

        private void OnSelectedCategoryChanged()
        {
            try
            {
                // Negative or out-of-range indexes leave the model untouched.
                if (IsInvalidOptionSelection(SelectedCategoryIndex, _model.GetAvailableCategories().Count))
                {
                    return;
                }

                _model.CurrentCategoryIndex = SelectedCategoryIndex;
                // Visible index 0 is the color step and is never shifted; later steps are adjusted
                // by the model when the paint line step is hidden from the visible list.
                if (SelectedCategoryIndex > 0)
                {
                    _model.AdjustCategoryIndexByPaintLineOffset(PaintLineVisibleOffset);
                }
                UpdateViewForCurrentSelectedOption();
            }
            catch (Exception e)
            {
                ShowError(string.Format(Strings.LookupColor_ErrorLoadingMenuOption, e.Message));
            }
        }

        /// <summary>
        /// Stores the chosen option and moves on to the next category,
        /// or generates the formulas once the last category has been answered.
        /// </summary>
        public void OnSelectedChoiceChanged()
        {
            // Refilling Choices or SelectedChoiceIndex during RefreshView can call back here, and
            // the guard ignores those nested calls.
            if (_isUpdatingSelectedChoice)
            {
                return;
            }

            _isUpdatingSelectedChoice = true;
            try
            {
                int categoryIndex = _model.CurrentCategoryIndex;
                var categoryChoices = _model.GetChoicesForCategory(categoryIndex);
                // An empty category or a selection of -1 stores nothing and only refreshes the
                // view.
                if (categoryChoices.Count > 0 && !IsInvalidOptionSelection(SelectedChoiceIndex, categoryChoices.Count))
                {
                    // Stores the chosen text for the category and then advances; reaching the last
                    // option starts formula generation and returns early, leaving the guard set
                    // until the worker completes.
                    _model.SetSelectedChoiceForOption(categoryIndex, categoryChoices[SelectedChoiceIndex]);
                    _model.IncrementCurrentCategoryIndex();
                    if (_model.IsCategoryLastOption())
                    {
                        GenerateFormulas();
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                ShowError(string.Format(Strings.LookupColor_ErrorSelectingMenuOption, e.Message));
            }

            // Also runs after an error, so the view reflects whatever category index the model
            // ended on.
            RefreshView();
            _isUpdatingSelectedChoice = false;
        }

        private void GenerateFormulas()
        {
            // A request while generation is already running is dropped.
            if (!_generateFormulasThread.IsBusy)
            {
                _generateFormulasThread.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Runs on the worker thread; an exception from the model arrives as args.Error in
        /// OnGenerateFormulaCompleted.
        /// </summary>
        private void GenerateFormulaWork(object sender, DoWorkEventArgs args)
        {
            Enabled = false;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.GeneratingFormulas, false);
            _model.GeneratedFormulas();
        }

        /// <summary>
        /// Completion handler for formula generation: it either shows the results step or rolls the
        /// model back and reports why.
        /// </summary>
        private void OnGenerateFormulaCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            try
            {
                // On failure the generated formula data is reset and the model returns to its last
                // valid category, so the user stays on the option steps.
                if (args.Error != null)
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    _model.ResetGeneratedFormulaInformation();
                    if (args.Error is FormulaBookCannotScaleException)
                    {
                        // With formula rounding on, only the short scale message is shown;
                        // otherwise FormulaWontScaleMore adds detail.
                        if (Settings.Default.FormulaRounding)
                        {
                            ShowError(Strings.FormulaWontScale);
                        }
                        else
                        {
                            ShowError(Strings.FormulaWontScale, Strings.FormulaWontScaleMore);
                        }
                    }
                    else
                    {
                        ShowError(Strings.ErrorGeneratingFormula, args.Error.Message);
                    }
                    _model.ResetToLastValidCategoryIndex();
                    RefreshView();
                }
                else
                {
                    _model.UpdatedGeneratedFormulaItems();
                    // The formula step sits one past the last category, shifted by
                    // PaintLineVisibleOffset, and UpdateViewForCurrentSelectedOption tests the
                    // same sum to recognise it; with 4 categories and an offset of 1 the index
                    // becomes 5.
                    _model.CurrentCategoryIndex = _model.GetAvailableCategories().Count + PaintLineVisibleOffset;
                    ShowFormulaResultsView();
                    // Rebuilds the tabs so the Formula entry appears and the visible index lands
                    // on it.
                    UpdateVisibleOptions();
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                }
            }
            catch (Exception e)
            {
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                ShowError(Strings.ErrorLoadingFormulas, e.Message);
            }
            finally
            {
                // Always re-enables the screen and clears the choice guard that
                // OnSelectedChoiceChanged left set.
                Enabled = true;
                _isUpdatingSelectedChoice = false;
            }
        }

        /// <summary>
        /// Starts a search unless one is already running
        /// </summary>
        public void OnSearch()
        {
            try
            {
                // A click while a search runs is skipped; the catch covers RunWorkerAsync refusing
                // a busy worker.
                if (!_searchThread.IsBusy)
                {
                    _searchThread.RunWorkerAsync();
                }
            }
            catch (Exception)
            {
                Log.Info("LookupColorViewModel detected search is still busy. Skipping redundant click.");
            }
        }

        private void UpdateColorCollectionItemsResults()
        {
            // Copies the model's current filtered items into the bound collection, then updates
            // the count label and refreshes the sorted view.
            FilteredColorCollectionItemsInternal.Clear();
            FilteredColorCollectionItemsInternal.AddRange(_model.FilteredColorCollectionItems);
            OnPropertyChanged("SearchResultsLabel");
            FilteredColorCollectionItems.View.Refresh();
        }

        private IColorCollectionItem _selectedColorCollectionItem;

        /// <summary>
        /// Color item currently selected in the search results
        /// </summary>
        public IColorCollectionItem SelectedColorCollectionItem
        {
            get
            {
                return _selectedColorCollectionItem;
            }
            set
            {
                _selectedColorCollectionItem = value;
                OnPropertyChanged("SelectedColorCollectionItem");
            }
        }

        public void OnSelectedColorItemChanged()
        {
            try
            {
                if (SelectedColorCollectionItem != null)
                {
                    // Clears the model's previous pick before selecting the new one.
                    _model.ResetLastSelectedItem();
                    _model.SelectFilteredColorCollectionItem(SelectedColorCollectionItem);
                    // When settings were kept, the one-time flag is consumed and the model tries
                    // to jump to the final category; if it can, formulas are generated at once,
                    // and if not, the category index is left where it was.
                    if (_advanceToFinalStepOnColorSelection)
                    {
                        _advanceToFinalStepOnColorSelection = false;
                        if (_model.AdvanceToFinalCategoryIfPossible())
                        {
                            GenerateFormulas();
                            return;
                        }
                    }
                    else
                    {
                        // Normal flow: move from the color step to the next category.
                        _model.IncrementCurrentCategoryIndex();
                    }
                }
            }
            catch (FormulaBookCannotScaleException e)
            {
                // A formula book that cannot scale reports the names of the desired and native can
                // sizes.
                ShowError(Strings.ErrorScalingAllFormulas, string.Format(Strings.ErrorScalingFormulaBookFormula, e.DesiredCanSize.Name, e.NativeCanSize.Name));
            }
            catch (Exception e)
            {
                ShowError(string.Format(Strings.ErrorSelectingColorItem, e.Message));
            }

            RefreshView();
        }

        private static bool IsInvalidOptionSelection(int selectedIndex, int numberOfOptions)
        {
            // Any negative index, including -1 for no selection, counts as invalid, and so does
            // any index above numberOfOptions.
            return selectedIndex < 0 || selectedIndex > numberOfOptions;
        }

        private void InitDataBindingObjects()
        {
            // The guards are raised while the bound objects are first created; CategoryTitle,
            // CategoryInstructions and SearchFilter still notify because their setters ignore
            // these flags.
            _isUpdatingVisibleOptionList = true;
            _isUpdatingChoicesList = true;
            _isUpdatingColorCollection = true;

            ColorCollectionList = new ObservableCollection<ColorCollectionListItem>();
            VisibleCategories = new ObservableCollection<string>();
            Choices = new ObservableCollection<string>();
            _selectedCategoryIndex = 0;
            // -1 means that no choice is selected in the list.
            _selectedChoiceIndex = -1;
            _selectedColorCollectionListItem = _model.AllColorCollectionListItem;
            CategoryTitle = string.Empty;
            CategoryInstructions = string.Empty;
            SearchFilter = string.Empty;
            FilteredColorCollectionItemsInternal = new SmartObservableCollection<IColorCollectionItem>();
            FilteredColorCollectionItems = new CollectionViewSource { Source = FilteredColorCollectionItemsInternal };

            _isUpdatingColorCollection = false;
            _isUpdatingVisibleOptionList = false;
            _isUpdatingChoicesList = false;
        }

        /// <summary>
        /// Handler for the model's RefreshView event: clears the filter, rebuilds the dropdown from
        /// the cached collection list, takes the model's selected collection and reloads the
        /// results without restarting the flow.
        /// </summary>
        private void ReloadForCustomerFileLoaded()
        {
            SearchFilter = "";
            _colorCollections = _availableColorCollections;
            UpdateColorCollectionList(_colorCollections);
            _selectedColorCollectionListItem = _model.SelectedColorCollection;
            OnPropertyChanged("SelectedColorCollectionListItem");
            UpdateColorCollectionItemsResults();
            RefreshView();
        }

        private void InitView()
        {
            // Applied here because FilteredColorCollectionItems already exists by this point.
            UpdateSort(ESortOption.Name);
            _advanceToFinalStepOnColorSelection = false;
            CustomerFilesVisible = false;
            HideSearchResults();

            // _colorCollections ends up pointing at the same list as _availableColorCollections.
            _colorCollections = _availableColorCollections;
            UpdateColorCollectionList(_colorCollections);
            _selectedColorCollectionListItem = _model.SelectedColorCollection;
            OnPropertyChanged("SelectedColorCollectionListItem");
            UpdateColorCollectionItemsResults();

            // A pending measurement drives an automatic search: its color name becomes the filter,
            // and its fandeck is selected if the model finds it. It is then cleared so a later
            // reload does not repeat it.
            var measurement = _model.CapsureMeasurementValue;
            if (measurement != null)
            {
                SearchFilter = measurement.ColorName;
                if (_model.SetSelectedColorCollectionListItemForCapsureMeasurementValue(measurement))
                {
                    _selectedColorCollectionListItem = _model.SelectedColorCollection;
                    OnPropertyChanged("SelectedColorCollectionListItem");
                    OnSearch();
                }
                else
                {
                    ShowMessage(string.Format(Strings.ColorCollectionDoesNotExist, measurement.FandeckName), null);
                }
                _model.CapsureMeasurementValue = null;
            }
            else
            {
                SearchFilter = "";
            }

            RefreshView();
        }

        private void UpdateColorCollectionList(ObservableCollection<ColorCollectionListItem> colorCollections)
        {
            _isUpdatingColorCollection = true;
            // Display names are passed through ColorCollectionFactory before the dropdown is
            // refilled, with the selection notification held back throughout.
            ColorCollectionFactory.GetUniqueDisplayNames(colorCollections);
            UpdateObservableCollection(ColorCollectionList, colorCollections);
            _isUpdatingColorCollection = false;
        }

        private void UpdateObservableCollection(ICollection<ColorCollectionListItem> collection, IEnumerable<ColorCollectionListItem> itemsToAdd)
        {
            collection.Clear();
            // A null source leaves the target empty instead of throwing.
            if (itemsToAdd == null)
            {
                return;
            }

            foreach (var item in itemsToAdd)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// UpdateVisibleOptions recomputes SelectedCategoryIndex from the model before the option
        /// view reads it; errors are logged and shown, not rethrown.
        /// </summary>
        private void RefreshView()
        {
            try
            {
                UpdateVisibleOptions();
                UpdateViewForCurrentSelectedOption();
            }
            catch (Exception e)
            {
                Log.Error(string.Format("There was an unhandled Exception [{0}] while Refreshing View", e.Message), e);
                ShowError(e.Message);
            }
        }

        private void UpdateViewForCurrentSelectedOption()
        {
            // Three exclusive views: search while the model is in color search mode; formula
            // results when a formula exists and the index is on the formula step; otherwise the
            // option list for the current category.
            if (_model.IsSearchColorModeActive())
            {
                SearchForColorVisible = true;
                SelectMenuOptionsVisible = false;
                _model.FormulaResultsVisible = false;
                return;
            }

            if (_model.FormulaSelected &&
                _model.CurrentCategoryIndex == _model.GetAvailableCategories().Count + PaintLineVisibleOffset)
            {
                SearchForColorVisible = false;
                SelectMenuOptionsVisible = false;
                _model.FormulaResultsVisible = true;
                return;
            }

            UpdateCurrentOptionView();
            SearchForColorVisible = false;
            SelectMenuOptionsVisible = true;
            _model.FormulaResultsVisible = false;

            // An empty choice list on the paint line step means that no paint line matches, and
            // this is reported as an error.
            if (Choices.Count < 1 && SelectedCategoryIndex == SelectPaintLineCategoryIndex)
            {
                ShowError(Strings.NoPaintLinesForGeometryAvailable, Strings.NoMatchingDatabaseGeometryDetails);
            }
        }

        private void ShowFormulaResultsView()
        {
            SearchForColorVisible = false;
            SelectMenuOptionsVisible = false;
            _model.FormulaResultsVisible = true;
        }

        /// <summary>
        /// Rebuilds the tabs from the model, skipping null or empty names, and appends a Formula
        /// entry when a formula is selected, so that entry's visible index equals the number of
        /// non-empty categories.
        /// </summary>
        private void UpdateVisibleOptions()
        {
            _isUpdatingVisibleOptionList = true;
            var availableCategories = _model.GetAvailableCategories();
            VisibleCategories.Clear();
            foreach (var category in availableCategories)
            {
                if (!string.IsNullOrEmpty(category))
                {
                    VisibleCategories.Add(category);
                }
            }

            if (_model.FormulaSelected)
            {
                VisibleCategories.Add(Strings.Formula);
            }
            _isUpdatingVisibleOptionList = false;

            // Sets the field directly, bypassing the setter that would write back into the model;
            // for example, model index 3 with an offset of 1 gives visible index 2.
            _selectedCategoryIndex = _model.CurrentCategoryIndex - PaintLineVisibleOffset;
            OnPropertyChanged("SelectedCategoryIndex");
        }

        /// <summary>
        /// Offset between the visible category list and the model's category index
        /// when the paint line step is hidden.
        /// </summary>
        private int PaintLineVisibleOffset
        {
            get
            {
                // The offset is 1 only for a form book or an enabled paint line, when
                // IsEFBCrossLinked is false and the model has moved past index 0; otherwise
                // visible and model indexes match.
                if (!_model.IsFormBook && !_model.IsPaintLine)
                {
                    return 0;
                }

                if (_model.IsPaintLine && !_model.IsPaintLineEnabledForSelection)
                {
                    return 0;
                }

                return (_model.IsEFBCrossLinked || _model.CurrentCategoryIndex <= 0) ? 0 : 1;
            }
        }

        private void UpdateCurrentOptionView()
        {
            // Model lookups take the model index, so the offset is added back to the visible
            // index.
            CategoryTitle = _model.GetTitleForCategory(SelectedCategoryIndex + PaintLineVisibleOffset);
            CategoryInstructions = _model.GetInstructionsForCategory(SelectedCategoryIndex + PaintLineVisibleOffset);
            UpdatedChoicesList();
        }

        private void UpdatedChoicesList()
        {
            // For example, visible index 1 with an offset of 1 reads model category 2.
            int categoryIndex = SelectedCategoryIndex + PaintLineVisibleOffset;

            _isUpdatingChoicesList = true;
            var categoryChoices = _model.GetChoicesForCategory(categoryIndex);
            Choices.Clear();
            foreach (var choice in categoryChoices)
            {
                Choices.Add(choice);
            }
            _isUpdatingChoicesList = false;

            var selectedChoice = _model.GetSelectedChoiceForOption(categoryIndex);
            // Without a stored choice the list shows no selection (-1); otherwise the stored
            // text's position in the new list is used.
            _selectedChoiceIndex = string.IsNullOrEmpty(selectedChoice) ? -1 : categoryChoices.IndexOf(selectedChoice);
            OnPropertyChanged("SelectedChoiceIndex");
        }

        private void OnReloadEvent()
        {
            // If the collection list is being rebuilt on another thread, the busy indicator is
            // shown and the flag is polled every 100 ms until it clears, after which the view is
            // rebuilt from scratch.
            if (_isUpdatingColorCollection)
            {
                _busyIndicatorViewModel.SetBusyIndicatorVisible(true, "Updating Color Collections...", false);
                while (_isUpdatingColorCollection)
                {
                    Thread.Sleep(100);
                }
            }

            InitView();
            _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
        }

        /// <summary>
        /// List of sorting options
        /// </summary>
        public bool SortName
        {
            get { return _isSortName; }
            set
            {
                _isSortName = value;
                // Only selecting applies a sorter; setting false just records the value, since the
                // option chosen next applies its own.
                if (value == true)
                {
                    UpdateSort(ESortOption.Name);
                }
                OnPropertyChanged("SortName");
            }
        }

        /// <summary>
        /// List of sorting options
        /// </summary>
        public bool SortDeltaEThenProduct { get; set; }

        /// <summary>
        /// List of sorting options
        /// </summary>
        public bool SortProductThenDE { get; set; }

        /// <summary>
        /// List of sorting options
        /// </summary>
        public bool SortColorCollection
        {
            get { return _isSortColorCollection; }
            set
            {
                _isSortColorCollection = value;
                if (value == true)
                {
                    UpdateSort(ESortOption.ColorCollection);
                }
                OnPropertyChanged("SortColorCollection");
            }
        }

        /// <summary>
        /// List of sorting options
        /// </summary>
        public bool SortNumber
        {
            get { return _isSortNumber; }
            set
            {
                _isSortNumber = value;
                if (value == true)
                {
                    UpdateSort(ESortOption.Number);
                }
                OnPropertyChanged("SortNumber");
            }
        }

        /// <summary>
        /// The custom sort replaces any earlier one; if the view is not a ListCollectionView,
        /// nothing is sorted.
        /// </summary>
        private void UpdateSort(ESortOption sortOption)
        {
            var sorter = _sortFactory.GetSorter(sortOption);
            var view = FilteredColorCollectionItems.View as ListCollectionView;
            if (view != null) 
                view.CustomSort = sorter;
        }

        /// <summary>
        /// Show the sort panel
        /// </summary>
        public bool SortVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Show the sort panel
        /// </summary>
        public bool PaletteSearchSortingVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Height of drawn color swatches 
        /// </summary>
        public int BoxHeight { get { return 50; } }

        private bool _enabled;

        /// <summary>
        /// Enable/Disable the color button elements.
        /// </summary>
        public bool Enabled 
        { 
            get { return _enabled;}
            private set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
                // The cursor follows Enabled: the arrow when enabled, the wait cursor while a
                // search or formula generation runs.
                CurrentCursor = Enabled ? Cursors.Arrow : Cursors.Wait;
            }
        }

        private Cursor _cursor;

        public Cursor CurrentCursor
        {
            get
            {
                return _cursor;
            }

            private set
            {
                _cursor = value;
                OnPropertyChanged("CurrentCursor");
            }
        }

        /// <summary>
        /// Prompt the user to select if they want to discard settings or move forward to color step
        /// and route accordingly.
        /// </summary>
        private MessageBoxResult PromptSelectNewColorOptions()
        {
            return ShowYesNoCancelMessage(Strings.LookupColor_KeepSettingsQuestion);
        }

        #region background device search
        /// <summary>
        /// Kick off the search from here, since it requires form info
        /// Disable the elements containing the color collection list and choice list
        /// Color buttons will not reflect the new options until the options have been
        /// finalized and selected by the user.
        /// </summary>
        private void DoSearchWork(object sender, DoWorkEventArgs args)
        {
            // Runs on the search worker thread with the current SearchFilter; the results stay in
            // the model until DoSearchComplete copies them.
            Enabled = false;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.SearchingDotDotDot, false);
            _model.SearchColorCollectionItems(SearchFilter);
        }
        #endregion

        #region after search completes
        /// <summary>
        /// Enable the elements containing the color collection list and choice list
        /// Color buttons will now reflect the new options
        /// </summary>
        private void DoSearchComplete(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // On error the previous results stay in the list.
                if (e.Error != null)
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    ShowError(string.Format(Strings.LookupColor_ErrorFindingResults, e.Error.Message));
                    return;
                }

                UpdateColorCollectionItemsResults();
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
            }
            finally
            {
                // Runs even after an error, so the results panel is shown and the screen
                // re-enabled in every case.
                ShowSearchResults();
                Enabled = true;
            }
        }
        #endregion

        /// <summary>
        /// Hide the search results
        /// </summary>
        private void HideSearchResults()
        {
            SearchResultsVisible = false;
            OnPropertyChanged("SearchResultsVisible");
        }

        /// <summary>
        /// Display the search results
        /// </summary>
        private void ShowSearchResults()
        {
            SearchResultsVisible = true;
            OnPropertyChanged("SearchResultsVisible");
        }

        /// <summary>
        /// Lighting conditions available for selection
        /// </summary>
        public SmartObservableCollection<string> LightingConditionList
        {
            get { return _lightingConditionList; }
        }

        /// <summary>
        /// The index of the selected lighting condition.
        /// </summary>
        public int SelectedLightingConditionIndex { get; set; }

        #region ICustomerFilesViewModel

        public bool CustomerFilesVisible
        {
            // Write-only; the value is forwarded to the customer files helper.
            set { _customerFilesViewModel.CustomerFilesVisible = value; }
        }

        public void OnSaveFormula()
        {
            // Tags the save as coming from the lookup flow.
            _customerFilesViewModel.OnSaveFormula(EViewModelHelperSource.Lookup);
        }

        #endregion

        private ObservableCollection<ColorCollectionListItem> _colorCollections;
        private ObservableCollection<ColorCollectionListItem> _availableColorCollections;

        /// <summary>
        /// Gets the list of color collections from the model and inserts
        /// the "all color collections" entry at the first position.
        /// </summary>
        private void GetListOfColorCollections()
        {
            // Takes the model's list and inserts a name-only all-collections entry at position 0,
            // so it comes first in the dropdown.
            _availableColorCollections = _model.GetListOfColorCollections();
            _availableColorCollections.Insert(0, new ColorCollectionListItem { CollectionName = Strings.AllColorCollections });
        }

        public void OnColorCollectionListChanged()
        {
            // The whole get Color Collection List was made cross thread
            // The get color collection list was failing because the
            // color collection list was getting cleared out by the other thread.
            // This was causing an unhandled exception when reading out of bounds
            // on an empty list
            _isUpdatingColorCollection = true;
            // The flag is raised before the background load starts and cleared by the completion
            // callback passed here, so OnReloadEvent waits until the load ends.
            RunOnNewThread(GetListOfColorCollections, () => _isUpdatingColorCollection = false, null);
        }
    }
}
