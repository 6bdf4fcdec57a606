/*
 * Drives a stepwise palette search screen in which the model holds the current category index and
 * the selections, and this view model mirrors them into bound collections and visibility flags.
 * User actions (picking a choice, a color item, a collection or a lighting condition) move or
 * reset the model's category index, then RefreshView rebuilds the category list, the collection
 * list and the visible panel on the dispatcher. Searches and formula generation run on two
 * BackgroundWorkers. Their completion handlers return to the dispatcher, load the results, hide
 * the busy indicator and re-enable the view. Model events and the customer-files helper's
 * formula-change event feed back into the same refresh path.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Dalmelor.LookupColor;
using Dalmelor.Novice;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.PaletteSearch
{
    public class PaletteSearchViewModel : ViewModelBase, ISearchColorViewModel, IChoicesViewModel, IViewModelWithSort, IOptionsViewModel
    {
        /// <summary>
        /// Set only inside RefreshView's dispatcher callback, so a nested refresh started by
        /// property-change handlers returns at once.
        /// </summary>
        private bool _refreshingView;
        private readonly PaletteSearchModel _model;
        private string _categoryInstructions;
        private string _categoryTitle;
        private readonly IBusyIndicator _busyIndicatorViewModel;
        private readonly BackgroundWorker _performPaletteSearch;
        private readonly BackgroundWorker _generateFormulasThread;
        private ColorCollectionListItem _selectedColorCollectionListItem;
        /// <summary>
        /// While true, assigning SelectedColorCollectionListItem still updates the model but starts
        /// no search and raises no notification; it is raised only during InitDataBindingObjects.
        /// </summary>
        private bool _isUpdatingColorCollection;
        /// <summary>
        /// While true, the SelectedLightingConditionIndex setter keeps the value locally and
        /// neither pushes it to the model nor starts a search.
        /// </summary>
        private bool _isUpdatingLightingOptions;
        /// <summary>
        /// Records whether the running search was started with capsureSearch set to true; in that
        /// case an empty result shows the no-results message instead of switching to formulation
        /// mode.
        /// </summary>
        private bool _capsurePaletteSearch = false;
        private int _selectedLightingConditionIndex;
        private bool _enabled;
        private Cursor _cursor;
        /// <summary>
        /// While true, the SelectedCategoryIndex setter stores the value but runs no change
        /// handling and raises no notification, so index writes made while VisibleCategories is
        /// rebuilt leave the model's category alone.
        /// </summary>
        private bool _isUpdatingVisibleOptionList;
        private int _selectedCategoryIndex;
        /// <summary>
        /// When true, the next color item pick jumps straight to the final category instead of
        /// moving one step; it is set by KeepSettingsAndGoToColorStep and cleared after one use or
        /// when settings are discarded.
        /// </summary>
        private bool _advanceToFinalStepOnColorSelection;
        private readonly ObservableCollection<ColorCollectionListItem> _availableColorCollections;

        /// <summary>
        /// Invoked instead of showing the measure panel when the model is in measure-color mode and
        /// IsCapsureSearchMode is true; when it is null, nothing happens in that case.
        /// </summary>
        public Action CapsureRetrieveColorsAction { get; set; }

        /// <summary>
        /// Injected workers let callers supply their own BackgroundWorker instances; the
        /// two-worker-free overload below creates new ones.
        /// </summary>
        public PaletteSearchViewModel(PaletteSearchModel model, IBusyIndicator busyIndicatorViewModel,
            IMessageShower shower, BackgroundWorker performPaletteSearch, BackgroundWorker generateFormulasThread, ICustomerFilesViewModelHelper customerFilesViewModelHelper)
            : base(null, shower)
        {
            _model = model;
            _generateFormulasThread = generateFormulasThread;
            _performPaletteSearch = performPaletteSearch;
            _busyIndicatorViewModel = busyIndicatorViewModel;
            _customerFilesViewModel = customerFilesViewModelHelper;
            _availableColorCollections = new ObservableCollection<ColorCollectionListItem>();

            _model.Reload += OnReloadEvent;
            _model.RefreshViewForCustomerFileLoaded += OnRefreshForCustomerFileLoaded;
            _model.MeasurementCompleted += OnMeasurementCompleted;
            // The model calls this to refresh the view and start a search with capsureSearch true.
            // That search is dropped if one is already running.
            _model.CapsurePaletteSearch = () =>
            {
                RefreshView();
                UpdateViewForCurrentSelectedOption();
                StartPerformPaletteSearch(true);
            };

            // A formula change in the customer files helper clears every selection and returns the
            // view to category 0.
            _customerFilesViewModel.CustomerFilesSelectedFormulaChanged += DiscardSettingsAndGoToColorStep;

            // InitDataBindingObjects must run first, because InitView and RefreshView fill the
            // collections it creates.
            InitDataBindingObjects();
            InitView();

            _performPaletteSearch.DoWork += PerformPaletteSearch;
            _performPaletteSearch.RunWorkerCompleted += OnPaletteSearchCompleted;

            generateFormulasThread.DoWork += GenerateFormulaWork;
            _generateFormulasThread.RunWorkerCompleted += OnGenerateFormulaCompleted;

            // The Enabled setter also switches CurrentCursor back to the arrow.
            Enabled = true;
        }

        public PaletteSearchViewModel(PaletteSearchModel model, IBusyIndicator busyIndicatorViewModel, IMessageShower shower, ICustomerFilesViewModelHelper customerFilesViewModelHelper)
            : this(model, busyIndicatorViewModel, shower, new BackgroundWorker(),
            new BackgroundWorker(), customerFilesViewModelHelper)
        {
        }

        public IColorCollectionItem SelectedColorCollectionItem { get; set; }

        public bool ColorSearchVisible => false;
        /// <summary>
        /// Read from the model on every get; UpdateLightingConditionsView raises the change
        /// notification so bindings re-read it.
        /// </summary>
        public bool ChangeLightingVisible => _model.IsChangeLightingAvailable();

        public SmartObservableCollection<string> LightingConditionList { get; private set; }

        public int SelectedLightingConditionIndex
        {
            get { return _selectedLightingConditionIndex; }
            // Outside initialization, a new lighting index is pushed to the model and a new
            // palette search is requested. The bound value is stored and notified in every case.
            set
            {
                _selectedLightingConditionIndex = value;
                if (!_isUpdatingLightingOptions)
                {
                    _model.SelectedLightingConditionIndex = _selectedLightingConditionIndex;
                    OnLightingConditionChanged();
                }

                OnPropertyChanged("SelectedLightingConditionIndex");
            }
        }

        private void OnLightingConditionChanged()
        {
            StartPerformPaletteSearch();
        }

        public CollectionViewSource FilteredColorCollectionItems { get; set; }
        public SmartObservableCollection<IColorCollectionItem> FilteredColorCollectionItemsInternal { get; set; }

        public ObservableCollection<string> VisibleCategories { get; set; }

        public int SelectedCategoryIndex
        {
            get { return _selectedCategoryIndex; }
            // The early return keeps the stored index unchanged and raises no notification. During
            // a VisibleCategories rebuild the value is stored but nothing else runs.
            set
            {
                // User should not leave formula view without selecting an option
                if(value == 0 && _model.FormulaSelected && !_model.CustomerFileFormulaSelected)
                {
                    return;
                }

                _selectedCategoryIndex = value;
                if (_isUpdatingVisibleOptionList) return;

                OnSelectedCategoryChanged();
                OnPropertyChanged("SelectedCategoryIndex");
            }
        }

        /// <summary>
        /// Returns false to cancel a category switch. Names not in VisibleCategories pass. Only
        /// moving to index 0 while a formula not loaded from a customer file is selected asks the
        /// user: Yes or Ok keeps the selections and arms the jump back to the final step, No clears
        /// everything, and Cancel or No_To_All blocks the switch.
        /// </summary>
        public bool ValidateCategorySelection(string newSelection)
        {
            if (!VisibleCategories.Contains(newSelection))
                return true;

            if(VisibleCategories.IndexOf(newSelection) == 0 && _model.FormulaSelected && !_model.CustomerFileFormulaSelected)
            {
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
                    case MessageBoxResult.No_To_All:
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Keeps all model selections and goes back to category 0, so that the next color pick can
        /// jump straight to the final category.
        /// </summary>
        private void KeepSettingsAndGoToColorStep()
        {
            _advanceToFinalStepOnColorSelection = true;
            _model.CurrentCategoryIndex = 0;
            RefreshView();
            OnSelectedCategoryChanged();
        }

        /// <summary>
        /// Resets to category 0 with no selections and the all-collections item, then reloads the
        /// bound results from the model's Results. Search results stay hidden until the next search
        /// completes.
        /// </summary>
        private void DiscardSettingsAndGoToColorStep()
        {
            HideSearchResults();
            _advanceToFinalStepOnColorSelection = false;
            _model.CurrentCategoryIndex = 0;
            _model.ClearSelections();
            // Writes the field directly, because the property setter would start a new palette
            // search.
            _selectedColorCollectionListItem = _model.AllColorCollectionListItem;
            UpdateSelectedColorCollection();
            UpdateColorCollectionItemsResults();
            OnPropertyChanged("SelectedColorCollectionListItem");
            RefreshView();
            OnSelectedCategoryChanged();
        }

        private void UpdateColorCollectionItemsResults()
        {
            FilteredColorCollectionItemsInternal.Clear();
            FilteredColorCollectionItemsInternal.AddRange(_model.Results);
            FilteredColorCollectionItems.View.Refresh();

        }

        /// <summary>
        /// Throws when no list item is selected. An exception from the model while assigning is
        /// shown as a message and is not rethrown.
        /// </summary>
        private void UpdateSelectedColorCollection()
        {
            if (SelectedColorCollectionListItem == null)
                throw new ApplicationException("Invalid color collection index was selected.");

            try
            {
                _model.SelectedColorCollection = SelectedColorCollectionListItem;
            }
            catch (Exception ex)
            {
                ShowErrorMessage(string.Format(Strings.ErrorSelectingColorCollection, ex.Message));
            }
        }

        private MessageBoxResult PromptSelectNewColorOptions()
        {
            return ShowYesNoCancelMessage(Strings.LookupColor_KeepSettingsQuestion);
        }

        public ObservableCollection<string> Choices { get; set; }
        public int SelectedChoiceIndex { get; set; }

        public string CategoryTitle
        {
            get { return _categoryTitle; }
            private set
            {
                _categoryTitle = value;
                OnPropertyChanged("CategoryTitle");
            }
        }

        public string CategoryInstructions
        {
            get { return _categoryInstructions; }
            private set
            {
                _categoryInstructions = value;
                OnPropertyChanged("CategoryInstructions");
            }
        }

        /// <summary>
        /// An index equal to numberOfOptions passes. This lets OnSelectedCategoryChanged accept the
        /// Formula step that UpdateVisibleOptions appends after the model's categories: with 3
        /// categories, index 3 is the Formula entry.
        /// </summary>
        private static bool IsInvalidOptionSelection(int selectedIndex, int numberOfOptions)
        {
            return selectedIndex < 0 || selectedIndex > numberOfOptions;
        }

        /// <summary>
        /// Stores the chosen string for the model's current category and advances one category. If
        /// that lands on the last option, formula generation starts and the refresh is skipped,
        /// because the completion handler switches the view. SelectedChoiceIndex -1 (no selection)
        /// or an empty choice list changes nothing and only refreshes.
        /// </summary>
        public void OnSelectedChoiceChanged()
        {
            try
            {
                var selectedIndex = _model.CurrentCategoryIndex;
                var categoryChoices = _model.GetChoicesForCategory(selectedIndex);
                if (categoryChoices.Count > 0 && !IsInvalidOptionSelection(SelectedChoiceIndex, categoryChoices.Count))
                {
                    _model.SetSelectedChoiceForOption(selectedIndex, categoryChoices[SelectedChoiceIndex]);
                    _model.IncrementCurrentCategoryIndex();
                    if (_model.IsCategoryLastOption())
                    {
                        GenerateFormulas();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(string.Format(Strings.LookupColor_ErrorSelectingMenuOption, ex.Message));
            }

            RefreshView();
        }

        /// <summary>
        /// Copies the bound index into the model's current category and redraws the matching panel;
        /// errors become a message.
        /// </summary>
        private void OnSelectedCategoryChanged()
        {
            try
            {
                if (!IsInvalidOptionSelection(SelectedCategoryIndex, _model.GetAvailableCategories().Count))
                {
                    _model.CurrentCategoryIndex = SelectedCategoryIndex;
                    UpdateViewForCurrentSelectedOption();
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(string.Format(Strings.LookupColor_ErrorLoadingMenuOption, ex.Message));
            }
        }

        /// <summary>
        /// When the jump flag is armed, the model moves to the final category if it can, and
        /// formula generation starts; otherwise the view refreshes wherever the model now stands.
        /// Without the flag, the pick advances one category. A null item only refreshes.
        /// </summary>
        public void OnSelectedColorItemChanged()
        {
            try
            {
                if (SelectedColorCollectionItem != null)
                {
                    _model.SelectFilteredColorCollectionItem(SelectedColorCollectionItem, _advanceToFinalStepOnColorSelection);
                    if (_advanceToFinalStepOnColorSelection)
                    {
                        // Cleared before the jump attempt, so the flag covers a single pick even
                        // when the model call throws.
                        _advanceToFinalStepOnColorSelection = false;
                        if (_model.AdvanceToFinalCategoryIfPossible())
                        {
                            GenerateFormulas();
                            return;
                        }
                    }
                    else
                    {
                        _model.IncrementCurrentCategoryIndex();
                    }
                }
            }
            catch (Exception ex)
            {
                ShowErrorMessage(string.Format(Strings.ErrorSelectingColorItem, ex.Message));
            }

            RefreshView();
        }

        /// <summary>
        /// A request made while formulas are already being generated is dropped.
        /// </summary>
        private void GenerateFormulas()
        {
            if (!_generateFormulasThread.IsBusy)
                _generateFormulasThread.RunWorkerAsync();
        }

        private void OnRefreshForCustomerFileLoaded()
        {
            RefreshView();
            StartPerformPaletteSearch();
        }

        /// <summary>
        /// Marshals to the dispatcher. The order matters: UpdateVisibleOptions syncs
        /// SelectedCategoryIndex from the model first, because the panel update reads that index
        /// for the title, instructions and choices.
        /// </summary>
        private void RefreshView()
        {
            RunOnDispatcherThread(() =>
            {
                // Prevent recursively entering in this method
                if (_refreshingView) return;

                _refreshingView = true;
                try
                {
                    UpdateVisibleOptions();
                    UpdateColorCollectionList();
                    UpdateViewForCurrentSelectedOption();
                }
                finally
                {
                    _refreshingView = false;
                }
            });
        }

        /// <summary>
        /// Shows exactly one panel, chosen in priority order: measure, search color, formula, then
        /// options. The formula panel needs FormulaSelected and a model index equal to the category
        /// count, which is the appended Formula step: with 3 categories, index 3. In measure mode
        /// with IsCapsureSearchMode set, only the action runs and no flag changes, but
        /// notifications are still raised.
        /// </summary>
        private void UpdateViewForCurrentSelectedOption()
        {
            // If we are in measure color mode then make the view visible
            if (_model.IsMeasureColorModeActive())
            {
                if (_model.IsCapsureSearchMode)
                {
                    if (CapsureRetrieveColorsAction != null)
                        CapsureRetrieveColorsAction.Invoke();
                }
                else
                {
                    MeasureColorVisible = true;
                    SearchColorViewVisible = false;
                    SelectMenuOptionsVisible = false;
                    _model.FormulaResultsVisible = false;
                }
            }
            // If we are in search color mode bind to search color view model
            else if (_model.IsSearchColorModeActive())
            {
                UpdateLightingConditionsView();

                MeasureColorVisible = false;
                SearchColorViewVisible = true;
                SelectMenuOptionsVisible = false;
                _model.FormulaResultsVisible = false;
            }
            // Show the formula view only when we are on the last option category and the FormulaSelected flag is true
            else if (_model.FormulaSelected &&
                     _model.CurrentCategoryIndex == _model.GetAvailableCategories().Count)
            {
                MeasureColorVisible = false;
                SearchColorViewVisible = false;
                SelectMenuOptionsVisible = false;
                _model.FormulaResultsVisible = true;
            }
            // If we are in choices or options mode make the options view visible
            else
            {
                UpdateCurrentOptionView();

                MeasureColorVisible = false;
                SearchColorViewVisible = false;
                SelectMenuOptionsVisible = true;
                _model.FormulaResultsVisible = false;
            }

            UpdateViewProperyChanged();
        }

        /// <summary>
        /// Copies the model's index into the field directly, so the setter does not push it back or
        /// start another search.
        /// </summary>
        private void UpdateLightingConditionsView()
        {
            _selectedLightingConditionIndex = _model.SelectedLightingConditionIndex;
            OnPropertyChanged("SelectedLightingConditionIndex");
            OnPropertyChanged("ChangeLightingVisible");
        }

        /// <summary>
        /// Uses SelectedCategoryIndex, which the preceding UpdateVisibleOptions synced from the
        /// model's CurrentCategoryIndex.
        /// </summary>
        private void UpdateCurrentOptionView()
        {
            CategoryTitle = _model.GetTitleForCategory(SelectedCategoryIndex);
            CategoryInstructions = _model.GetInstructionsForCategory(SelectedCategoryIndex);
            UpdatedChoicesList();
        }

        private void UpdatedChoicesList()
        {
            var choicesForCurrentCategory = _model.GetChoicesForCategory(SelectedCategoryIndex);
            Choices.Clear();
            foreach (var choice in choicesForCurrentCategory)
            {
                Choices.Add(choice);
            }

            var selectedChoiceForCategory =
                _model.GetSelectedChoiceForOption(SelectedCategoryIndex);
            // With no stored choice, -1 clears the list selection. Otherwise IndexOf is used,
            // which also gives -1 if the stored string is no longer among the choices.
            if (string.IsNullOrEmpty(selectedChoiceForCategory))
            {
                SelectedChoiceIndex = -1;
                OnPropertyChanged("SelectedChoiceIndex");
                
            }
            else
            {
                SelectedChoiceIndex = choicesForCurrentCategory.IndexOf(selectedChoiceForCategory);
                OnPropertyChanged("SelectedChoiceIndex");
            }

        }

        public bool MoreButtonVisible => false;

        /// <summary>
        /// Keeps the suppression flag up while the bound list is rebuilt, then sets the field
        /// directly and notifies. When FormulaSelected is true, the Formula entry is appended, so
        /// its index equals the model's category count.
        /// </summary>
        private void UpdateVisibleOptions()
        {
            _isUpdatingVisibleOptionList = true;
            var visibleOptions = _model.GetAvailableCategories();
            VisibleCategories.Clear();
            foreach (var option in visibleOptions)
            {
                VisibleCategories.Add(option);
            }

            // The last step should be a default Formula list
            if (_model.FormulaSelected)
            {
                VisibleCategories.Add(Strings.Formula);
            }

            _isUpdatingVisibleOptionList = false;

            _selectedCategoryIndex = _model.CurrentCategoryIndex;
            OnPropertyChanged("VisibleCategories");
            OnPropertyChanged("SelectedCategoryIndex");
        }


        /// <summary>
        /// Runs on the dispatcher. A worker error clears the results list before the message is
        /// shown. The finally block shows the results panel and re-enables the view even after an
        /// error.
        /// </summary>
        private void OnPaletteSearchCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            RunOnDispatcherThread(() =>
            {
                try
                {
                    if (args.Error != null)
                    {
                        UpdatePaletteSearchResults(new List<IColorCollectionItem>());
                        _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                        ShowErrorMessage(string.Format(Strings.ErrorPerformingPaletteSearch, args.Error.Message));
                        return;
                    }

                    // Update view model results
                    UpdateViewModelAfterPaletteSearch();
                }
                catch (Exception ex)
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    ShowErrorMessage(string.Format(Strings.ErrorPerformingPaletteSearch, ex.Message));
                }
                finally
                {
                    ShowSearchResults();
                    Enabled = true;
                }
            });
        }

        /// <summary>
        /// With no results, and unless the search had capsureSearch set, the model switches to
        /// formulation mode and moves past the search step when either model option allows it. Both
        /// branches do the same steps. In all other empty cases the no-results message is shown.
        /// </summary>
        private void UpdateViewModelAfterPaletteSearch()
        {
            var searchResults = _model.Results;
            UpdatePaletteSearchResults(searchResults);
            _busyIndicatorViewModel.SetBusyIndicatorVisible(false);

            if (searchResults.Count < 1)
            {
                if (_model.IsFormulateOnSearchFailsAvailable() && !_capsurePaletteSearch)
                {
                    _model.EnableFormulationMode();
                    _model.IncrementCurrentCategoryIndex();
                    RefreshView();
                }
                else if (_model.IsAlwaysFormulateEnabled() && !_capsurePaletteSearch)
                {
                    _model.EnableFormulationMode();
                    _model.IncrementCurrentCategoryIndex();
                    RefreshView();
                }
                else
                {
                    ShowErrorMessage(Strings.NoResultsForPaletteSearch);
                }
            }

            SearchCountVisible = (searchResults.Count > 0);
            OnPropertyChanged("SearchCountVisible");
        }

        /// <summary>
        /// Runs on the dispatcher. On a worker error, the model falls back to its last valid
        /// category. On success, the formulas are loaded and the index is set to the category
        /// count, which is the Formula step. The formula panel is shown and the categories are
        /// rebuilt so the Formula entry is appended. The view is re-enabled in every case.
        /// </summary>
        private void OnGenerateFormulaCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            RunOnDispatcherThread(() =>
                                      {
                                          try
                                          {
                                              if (args.Error != null)
                                              {
                                                  _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                                                  ShowErrorMessage(Strings.ErrorGeneratingFormula, args.Error.Message);
                                                  _model.ResetToLastValidCategoryIndex();
                                              }
                                              else
                                              {
                                                  _model.UpdatedGeneratedFormulaItems();
                                                  // This equals the index of the Formula entry that
                                                  // UpdateVisibleOptions appends, which is the
                                                  // condition UpdateViewForCurrentSelectedOption
                                                  // checks for the formula panel.
                                                  _model.CurrentCategoryIndex = _model.GetAvailableCategories().Count;
                                                  ShowFormulaResultsView();
                                                  UpdateVisibleOptions();
                                                  _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                                              }
                                          }
                                          catch (Exception ex)
                                          {
                                              _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                                              ShowErrorMessage(Strings.ErrorLoadingFormulas, ex.Message);
                                          }
                                          finally
                                          {
                                              Enabled = true;
                                          }
                                      });
        }

        public bool Enabled
        {
            get { return _enabled; }
            // Disabling switches to the wait cursor; enabling restores the arrow.
            private set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
                CurrentCursor = Enabled ? Cursors.Arrow : Cursors.Wait;
            }
        }

        public bool MeasureColorVisible { get; set; }

        public bool SearchColorViewVisible { get; set; }

        public bool SelectMenuOptionsVisible { get; set; }

        public Cursor CurrentCursor
        {
            get { return _cursor; }
            private set
            {
                _cursor = value;
                OnPropertyChanged("CurrentCursor");
            }
        }

        /// <summary>
        /// Shows the formula panel directly, without the checks in
        /// UpdateViewForCurrentSelectedOption.
        /// </summary>
        private void ShowFormulaResultsView()
        {
            MeasureColorVisible = false;
            SearchColorViewVisible = false;
            SelectMenuOptionsVisible = false;
            _model.FormulaResultsVisible = true;

            UpdateViewProperyChanged();
        }

        /// <summary>
        /// The three visibility properties are plain auto-properties, so their bindings only update
        /// when this is called.
        /// </summary>
        private void UpdateViewProperyChanged()
        {
            OnPropertyChanged("MeasureColorVisible");
            OnPropertyChanged("SearchColorViewVisible");
            OnPropertyChanged("SelectMenuOptionsVisible");
        }

        public bool SortName { get; set; }

        public bool SortColorCollection { get; set; }

        public bool SortNumber { get; set; }

        /// <summary>
        /// Marshalled to the dispatcher before the model and bound collections are touched. It
        /// moves past the measure step, refreshes the view, then requests a search.
        /// </summary>
        public void OnMeasurementCompleted()
        {
            RunOnDispatcherThread(() =>
                                      {
                                          _model.IncrementCurrentCategoryIndex();
                                          RefreshView();
                                          StartPerformPaletteSearch();
                                      });
        }

        public ColorCollectionListItem SelectedColorCollectionListItem
        {
            get { return _selectedColorCollectionListItem; }
            set
            {
                // A null value is stored but otherwise ignored. Any other value always reaches the
                // model, while the search and notification are skipped during initialization.
                _selectedColorCollectionListItem = value;
                if (value == null)
                    return;

                _model.SelectedColorCollection = _selectedColorCollectionListItem;

                if (!_isUpdatingColorCollection)
                {
                    StartPerformPaletteSearch();
                    OnPropertyChanged("SelectedColorCollectionListItem");
                }
            }
        }

        /// <summary>
        /// A request made while a search is already running is dropped.
        /// </summary>
        private void StartPerformPaletteSearch(bool capsureSearch = false)
        {
            if (_performPaletteSearch.IsBusy)
                return;

            // Set only when the worker actually starts, so a dropped request leaves the flag of
            // the running search unchanged.
            _capsurePaletteSearch = capsureSearch;
            _performPaletteSearch.RunWorkerAsync();
        }

        public ObservableCollection<ColorCollectionListItem> ColorCollectionList => _availableColorCollections;

        public void OnSearch()
        {
        }

        /// <summary>
        /// Scrolls to vertical offset 1 through the ScrollViewer inside the list box's first visual
        /// child. It does nothing when the template has not produced children yet, or when the
        /// expected Decorator or ScrollViewer is absent.
        /// </summary>
        public void OnColorListResort(ListBox listBox)
        {
            if (VisualTreeHelper.GetChildrenCount(listBox) == 0)
                return;

            var border = VisualTreeHelper.GetChild(listBox, 0) as Decorator;

            if (border != null)
            {
                var scroll = border.Child as ScrollViewer;

                if (scroll != null)
                    scroll.ScrollToVerticalOffset(1);
            }
        }

        public  bool SortVisible => false;

        public bool PaletteSearchSortingVisible => false;

        private readonly ICustomerFilesViewModelHelper _customerFilesViewModel;

        public void OnSaveFormula()
        {
            _customerFilesViewModel.OnSaveFormula(EViewModelHelperSource.PaletteSearch);
        }

        /// <summary>
        /// Subscriptions are forwarded to the customer files helper, so its Closed event reaches
        /// the handlers added here.
        /// </summary>
        public event GenericEventHandler Closed
        {
            add { _customerFilesViewModel.Closed += value; }
            remove { _customerFilesViewModel.Closed -= value; }
        }

        /// <summary>
        /// Write-only; the value goes straight to the helper, and nothing is stored here.
        /// </summary>
        public bool CustomerFilesVisible
        {
            set { _customerFilesViewModel.CustomerFilesVisible = value; }
        }

        public bool SearchResultsVisible { get; private set; }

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

        private void OnReloadEvent()
        {
            InitView();
        }

        /// <summary>
        /// Used at construction and on the model's Reload event. It hides results and customer
        /// files, then rebuilds the collection list. Next it copies the lighting index and the
        /// selected collection from the model into the fields directly, so no search starts, and
        /// then it refreshes.
        /// </summary>
        private void InitView()
        {
            HideSearchResults();
            CustomerFilesVisible = false;
            UpdateColorCollectionList();
            _selectedLightingConditionIndex = _model.SelectedLightingConditionIndex;
            _selectedColorCollectionListItem = _model.SelectedColorCollection;
            OnPropertyChanged("SelectedColorCollectionListItem");
            RefreshView();
        }

        /// <summary>
        /// Runs on the worker thread. It disables the view and shows the busy indicator before the
        /// model search; OnPaletteSearchCompleted reverses both.
        /// </summary>
        private void PerformPaletteSearch(object sender, DoWorkEventArgs args)
        {
            Enabled = false;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.Searching, false);
            _model.PerformPaletteSearch();
        }

        /// <summary>
        /// Runs on the worker thread like PerformPaletteSearch; OnGenerateFormulaCompleted hides
        /// the indicator and re-enables the view.
        /// </summary>
        private void GenerateFormulaWork(object sender, DoWorkEventArgs args)
        {
            Enabled = false;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.GeneratingFormulas, false);
            _model.GeneratedFormulas();
        }

        /// <summary>
        /// Refreshing the CollectionViewSource view after the refill makes the bound list re-read
        /// the internal collection.
        /// </summary>
        private void UpdatePaletteSearchResults(IEnumerable<IColorCollectionItem> searchResults)
        {
            FilteredColorCollectionItemsInternal.Clear();
            foreach (var searchResult in searchResults)
            {
                FilteredColorCollectionItemsInternal.Add(searchResult);
            }
            FilteredColorCollectionItems.View.Refresh();
        }

        /// <summary>
        /// Creates every bound collection with the suppression flags raised.
        /// FilteredColorCollectionItems wraps the internal list, so updates go to the internal list
        /// and are followed by a View.Refresh. The lighting list is filled while lighting changes
        /// are suppressed.
        /// </summary>
        private void InitDataBindingObjects()
        {
            _isUpdatingVisibleOptionList = true;
            _isUpdatingColorCollection = true;
            VisibleCategories = new ObservableCollection<string>();
            Choices = new ObservableCollection<string>();
            _selectedCategoryIndex = 0;
            CategoryTitle = string.Empty;
            CategoryInstructions = string.Empty;
            FilteredColorCollectionItemsInternal = new SmartObservableCollection<IColorCollectionItem>();
            FilteredColorCollectionItems = new CollectionViewSource();
            FilteredColorCollectionItems.Source = FilteredColorCollectionItemsInternal;
            LightingConditionList = new SmartObservableCollection<string>();
            _isUpdatingColorCollection = false;
            _isUpdatingVisibleOptionList = false;
            _isUpdatingLightingOptions = true;

            LightingConditionList.Clear();
            foreach (var lightingString in _model.GetListofAvailableLightingConditions())
            {
                LightingConditionList.Add(lightingString);
            }

            _isUpdatingLightingOptions = false;
            RefreshView();
        }

        /// <summary>
        /// After the fill, the list is passed to ColorCollectionFactory.GetUniqueDisplayNames.
        /// </summary>
        private void UpdateColorCollectionList()
        {
            _availableColorCollections.Clear();

            foreach (var collection in GetListOfColorCollections())
            {
                _availableColorCollections.Add(collection);
            }

            ColorCollectionFactory.GetUniqueDisplayNames(_availableColorCollections);
        }

        private IEnumerable<ColorCollectionListItem> GetListOfColorCollections()
        {
            var collections = _model.GetListOfColorCollections();
            // Places the all-collections item at index 0, ahead of the model's collections.
            collections.Insert(0, _model.AllColorCollectionListItem);
            return collections;
        }

        #region ViewModel Interface: ISearchColorViewModel
        public string SearchFilter { get; set; }
        #endregion

        #region ViewModel Interface: IChoicesViewModel
        public string SearchResultsLabel { get; set; }
        public bool FoundItemsPanelVisible => false;
        #endregion

        /// <summary>
        /// Set after each completed search to whether it found at least one item.
        /// </summary>
        public bool SearchCountVisible { get; private set; }

        #region Sorting
        public bool SortDeltaEThenProduct { get; set; }

        public bool SortProductThenDE { get; set; }
        #endregion
    }
}
