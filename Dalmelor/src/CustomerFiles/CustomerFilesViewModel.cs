/*
 * Drives a customer-files screen that moves through four view states: searching customers or
 * formula codes, displaying a customer with their saved formulas, editing customer details, and
 * handling a formula code with no customer. Search text setters query the model at once and refill
 * the result lists; picking a result loads the customer into the model, refreshes FormulaList and
 * switches to the Display state. Formula detail edits are buffered in private fields and written
 * to the model only on save, with FormulaDetailsChanged and SaveFormulaDetailsVisible tracking
 * unsaved edits. SaveFormulaWhenCustomerChosen and CopyFormulaInProgress are shared flags: while
 * set, choosing a customer adds the model's current formula to that customer. Editing, correction
 * and rematch are handed to injected launchers.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;
using log4net;
using Dalmelor.CustomerFiles.CustomerFilesCorrection;
using Dalmelor.ManualEntry;
using Dalmelor.Properties;
using Dalmelor.Rematch;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles;

#endregion

namespace Dalmelor.CustomerFiles
{
    public class CustomerFilesViewModel : ViewModelBase, IInternalView, ISearchCustomerFilesViewModel
    {
        #region Fields

        /// <summary>
        /// Captured in the constructor from the constructing thread, so the view model must be
        /// built on the UI thread for SelectCustomer calls to be marshalled back onto it.
        /// </summary>
        private readonly Dispatcher _dispatcher;

        private bool _isNavigatedFromMainMenu;

        private static readonly ILog Log = LogManager.GetLogger(typeof(CustomerFilesViewModel));
        /// <summary>
        /// The first entry (the date/time sort) is the default: InitView and the
        /// SelectedFormulaSort getter both fall back to index 0.
        /// </summary>
        private readonly SmartObservableCollection<string> _availableFormulaSorts = new SmartObservableCollection<string>
        {
          Strings.DateTime,
          Strings.ColorName,
          Strings.ColorNumber,
          Strings.ColorDesc,
          Strings.FormulaCode,
          Strings.JobDescription
        };

        private string _currentFormulaDate;

        private string _jobDescription;
        private string _formulaCode;
        private string _notes;
        private string _colorDescription;
        /// <summary>
        /// Kept in step with FormulaList by RefreshFormulaList; it hides rematch and edit, and
        /// makes OnClose fire CustomerFilesSelectedFormulaChanged.
        /// </summary>
        private bool _noFormulas;
        private EViewState _viewState;
        private Cursor _cursor;
        private ICommand _modifyCustomerCommand;
        private ICommand _newCustomerCommand;
        private ICommand _saveFormulaDetailsCommand;
        private ICommand _cancelFormulaDetailsCommand;
        private ICommand _saveCustomerInfoCommand;
        private ICommand _closeCommand;
        private ICommand _modifyFormulaDetailsCommand;
        private ICommand _editFormulaCommand;
        private ICommand _copyFormulaCommand;
        private ICommand _deleteFormulaCommand;
        private ICommand _correctFormulaCommand;
        private ICommand _rematchCommand;

        private string _searchLastName;
        private string _searchFirstName;
        private string _searchPhoneNumber;
        private string _searchFormulaCode;

        /// <summary>
        /// Reset to -1 directly by UpdateCustomerNames, which skips the setter's guard against
        /// negative values.
        /// </summary>
        private int _selectedCustomerIndex;
        /// <summary>
        /// True only while RefreshFormulaList clears and refills FormulaList, so
        /// SelectedFormulaIndex reports -1 instead of looking up an item in a half-built list.
        /// </summary>
        private bool _updatingFormulaList;

        private bool _customerFilesVisible;
        private string _selectedFormulaSort;

        private readonly ICustomerFilesModel _model;
        private readonly IMessageShower _shower;
        private readonly IFormulaEditorLauncher _formulaEditorLauncher;
        private readonly ICustomerFilesCorrectionLauncher _correctionLauncher;
        private readonly IRematchLauncher _rematchLauncher;
        private BusyIndicatorViewModel _busyIndicatorViewModel;
        private FormulaCodeSearchResult _selectedFormulaCode;
        private ICommand _deleteFormulaCodeCommand;

        public event GenericEventHandler Closed;
        public event GenericEventHandler CustomerFilesSelectedFormulaChanged;
        public event GenericEventHandler FormulaListSorted;

        /// <summary>
        /// Each command is created on first read and cached, so every binding receives the same
        /// RelayCommand instance.
        /// </summary>
        public ICommand NewCustomerCommand
        {
            get
            {
                return _newCustomerCommand ?? (_newCustomerCommand = new RelayCommand(param => OnNewCustomer()));
            }
        }

        public ICommand SaveCustomerInfoCommand
        {
            get
            {
                return _saveCustomerInfoCommand ??
                       (_saveCustomerInfoCommand = new RelayCommand(param => OnSaveCustomerInfo()));
            }
        }

        public ICommand SaveFormulaDetailsCommand
        {
            get
            {
                return _saveFormulaDetailsCommand ??
                       (_saveFormulaDetailsCommand = new RelayCommand(param => OnSaveFormulaDetails()));
            }
        }

        public ICommand CancelFormulaDetailsCommand
        {
            get
            {
                return _cancelFormulaDetailsCommand ??
                       (_cancelFormulaDetailsCommand = new RelayCommand(param => OnCloseFormulaDetailsCommand()));
            }
        }

        public ICommand ModifyCustomerCommand
        {
            get
            {
                return _modifyCustomerCommand ??
                       (_modifyCustomerCommand = new RelayCommand(param => OnModifyCustomer()));
            }
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new RelayCommand(param => OnClose())); }
        }

        public ICommand ModifyFormulaDetailsCommand
        {
            get
            {
                return _modifyFormulaDetailsCommand ??
                       (_modifyFormulaDetailsCommand = new RelayCommand(param => OnModifyFormulaDetailsCommand()));
            }
        }

        public ICommand EditFormulaCommand
        {
            get
            {
                return _editFormulaCommand ?? (_editFormulaCommand = new RelayCommand(param => OnEditFormulaCommand()));
            }
        }

        public ICommand CopyFormulaCommand
        {
            get
            {
                return _copyFormulaCommand ?? (_copyFormulaCommand = new RelayCommand(param => OnCopyFormulaCommand()));
            }
        }

        public ICommand DeleteFormulaCommand
        {
            get
            {
                return _deleteFormulaCommand ??
                       (_deleteFormulaCommand = new RelayCommand(param => OnDeleteFormulaCommand()));
            }
        }

        public ICommand CorrectFormulaCommand
        {
            get
            {
                return _correctFormulaCommand ??
                       (_correctFormulaCommand = new RelayCommand(param => OnCorrectFormulaCommand()));
            }
        }

        public ICommand RematchCommand
        {
            get
            {
                return _rematchCommand ?? (_rematchCommand = new RelayCommand(param => OnRematchCommand()));
            }
        }

        public ICommand DeleteFormulaCodeCommand
        {
            get
            {
                return _deleteFormulaCodeCommand ??
                       (_deleteFormulaCodeCommand = new RelayCommand(param => OnDeleteFormulaCodeCommand()));
            }
        }

        /// <summary>
        /// Deletes the selected formula code through the model, then returns to the Search state;
        /// InitView clears both result lists and the search text, so the deleted code no longer
        /// appears.
        /// </summary>
        private void OnDeleteFormulaCodeCommand()
        {
            _model.DeleteFormulaCode(SelectedFormulaCode);
            CurrentViewState = EViewState.Search;
            InitView();
        }

        #endregion

        #region Init

        /// <summary>
        /// All collections are created here, before any setter that clears or fills them can run,
        /// and the view starts in Search state with customer-name searching.
        /// </summary>
        public CustomerFilesViewModel(
            ICustomerFilesModel model,
            IMessageShower shower,
            IFormulaEditorLauncher formulaEditorLauncher,
            ICustomerFilesCorrectionLauncher correctionLauncher,
            IRematchLauncher rematchLauncher,
            BusyIndicatorViewModel busyIndicatorViewModel)
        {
            _dispatcher = Dispatcher.CurrentDispatcher;

            _model = model;
            _shower = shower;
            _formulaEditorLauncher = formulaEditorLauncher;
            _correctionLauncher = correctionLauncher;
            _rematchLauncher = rematchLauncher;
            _busyIndicatorViewModel = busyIndicatorViewModel;

            SearchVisible = true;
            CreateModifyCustomerVisible = false;
            ModifyFormulaCodeVisible = false;
            DisplayCustomerFilesVisible = false;

            SearchCustomerResultsList = new SmartObservableCollection<ICustomer>();
            FormulaCodeResultsList = new SmartObservableCollection<FormulaCodeSearchResult>();
            FormulaList = new SmartObservableCollection<CustomerFormulaItem>();

            CurrentViewState = EViewState.Search;
            CurrentSearchMode = ESearchMode.Customer;

            // Lets the model request a full reset of this screen through Reload.
            _model.Reload += Reload;
        }

        #endregion

        #region Model Properties

        /// <summary>
        /// Hiding the screen also tells the model the customer files were closed; showing it only
        /// raises the notification.
        /// </summary>
        public bool CustomerFilesVisible
        {
            get { return _customerFilesVisible; }
            set
            {
                _customerFilesVisible = value;
                OnPropertyChanged("CustomerFilesVisible");

                if (!_customerFilesVisible)
                {
                    _model.OnCloseCustomerFiles();
                }
            }
        }

        public bool ModifyFormulaVisible { get; private set; }

        private bool SaveFormulaWhenCustomerChosen { get; set; }
        private bool CopyFormulaInProgress { get; set; }

        /// <summary>
        /// Formula-code search is turned off while a formula is waiting to be saved to a chosen
        /// customer, because that flow needs a customer, not a code.
        /// </summary>
        public bool AllowSearchByFormulaCode
        {
            get { return !SaveFormulaWhenCustomerChosen; }
        }

        /// <summary>
        /// True when any of the four buffered detail fields differs from the model's value; for
        /// example a buffered notes value of "repaint" against a model value of "" makes it true,
        /// and it becomes false again once SaveFormulaDetails writes the buffer to the model.
        /// </summary>
        public bool SaveFormulaDetailsVisible
        {
            get
            {
                return !(_model.JobDescription.Equals(_jobDescription) &&
                         _model.ColorDescription.Equals(_colorDescription) && _model.FormulaCode.Equals(_formulaCode) &&
                         _model.Notes.Equals(_notes));
            }
        }

        public bool CreateModifyCustomerVisible { get; private set; }

        public bool DisplayCustomerFilesVisible { get; private set; }

        public bool SearchVisible { get; private set; }
        public bool IsFormulaCodeSearchable { get; set; }

        /// <summary>
        /// Rematch needs at least one formula in the list and reflectance data on the selected
        /// formula.
        /// </summary>
        public bool RematchVisible
        {
            get { return !_noFormulas && (_model.DoesFormulaHaveReflectance); }
        }

        /// <summary>
        /// All three model checks must pass for the correct button to appear.
        /// </summary>
        public bool CorrectVisible
        {
            get { return (_model.IsCorrectionAllowed()) && _model.DoesFormulaGeometryMatch && _model.IsSelectedFormulaCorrectable; }
        }

        public string SearchTitle { get; set; }

        public SmartObservableCollection<ICustomer> SearchCustomerResultsList { get; set; }

        /// <summary>
        /// Negative values are ignored, so clearing the selection from the view never loads a
        /// customer. The busy indicator is shown before the customer load is queued; the first
        /// delegate runs SelectCustomer on the captured dispatcher and the second hides the
        /// indicator again.
        /// </summary>
        public int SelectedCustomerIndex
        {
            get { return _selectedCustomerIndex; }
            set
            {
                if (value < 0) return;

                _selectedCustomerIndex = value;
                try
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(true);
                    RunOnNewThread(() =>
                    {
                        _dispatcher.Invoke(
                            new Action(() => SelectCustomer(SearchCustomerResultsList[_selectedCustomerIndex])));
                    }, () =>
                    {
                        _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    });
                }
                catch (Exception e)
                {
                    Log.Error("Failed to load customer file information.", e);
                    _shower.ShowError(Strings.ErrorSavingToCustomerFiles, e.Message);
                }
            }
        }

        /// <summary>
        /// Loads the chosen customer into the model, adding the model's current formula to them
        /// first when a save or copy is pending, then raises the customer and formula notifications
        /// and shows the Display state.
        /// </summary>
        private void SelectCustomer(ICustomer customer)
        {
            // The second argument is false during a pending save, which is the only case where the
            // formula list must then be reloaded from the model.
            _model.SetSelectedFilteredCustomer(customer, !SaveFormulaWhenCustomerChosen);

            bool refreshRequired = false;
            // A pending save or copy is consumed here: both flags are cleared before the formula
            // is added, so a second selection will not add it again.
            if (SaveFormulaWhenCustomerChosen)
            {
                refreshRequired = true;
                SaveFormulaWhenCustomerChosen = false;
                CopyFormulaInProgress = false;
                _model.AddCurrentFormulaToCurrentCustomer();
            }

            UpdateModifyCustomerProperties();
            // refreshRequired asks the model for a reloaded list so the formula just added is
            // included.
            RefreshFormulaList(refreshRequired);
            UpdateModifyFormulaProperties();

            if (SaveFormulaWhenCustomerChosen)
            {
                ShowModifyFormula();
            }

            CurrentViewState = EViewState.Display;
        }

        /// <summary>
        /// Setting a code loads it into the model before the notifications are raised, so the code
        /// and date text read the new selection.
        /// </summary>
        public FormulaCodeSearchResult SelectedFormulaCode
        {
            get { return _selectedFormulaCode; }
            set
            {
                _selectedFormulaCode = value;
                SelectFormulaCode(_selectedFormulaCode);
                OnPropertyChanged("SelectedFormulaCode");
                OnPropertyChanged("SelectedFormulaCodeText");
                OnPropertyChanged("SelectedFormulaCodeDateText");
            }
        }

        /// <summary>
        /// A code whose CustomerID is Guid.Empty belongs to no customer and opens the
        /// ModifyFormulaCode state; any other code shows that customer's files. A null code updates
        /// the model and lists but leaves the view state unchanged.
        /// </summary>
        private void SelectFormulaCode(FormulaCodeSearchResult formulaCode)
        {
            _model.SetSelectedFormulaCode(formulaCode);

            UpdateModifyCustomerProperties();
            RefreshFormulaList();
            UpdateModifyFormulaProperties();

            if (SaveFormulaWhenCustomerChosen)
            {
                ShowModifyFormula();
            }

            if(formulaCode != null)
                CurrentViewState = formulaCode.CustomerID.Equals(Guid.Empty) ? EViewState.ModifyFormulaCode : EViewState.Display;
        }

        public bool SearchCustomerResultsVisible
        {
            get { return CurrentSearchMode == ESearchMode.Customer; }
        }

        public bool SearchFormulaCodeResultsVisible
        {
            get { return CurrentSearchMode == ESearchMode.Formula; }
        }

        public SmartObservableCollection<FormulaCodeSearchResult> FormulaCodeResultsList { get; set; }

        /// <summary>
        /// Every change reruns the customer search with all three search fields, and this setter
        /// orders results by last name; a model failure is logged and shown, and the result list is
        /// left as it was.
        /// </summary>
        public string SearchLastName
        {
            get { return _searchLastName; }
            set
            {
                _searchLastName = value;
                OnPropertyChanged("SearchLastName");
                // Creating a customer depends on last name or phone number, so the enabled state
                // is re-evaluated with each keystroke.
                OnPropertyChanged("CreateNewCustomerEnabled");

                IEnumerable<ICustomer> results;
                try
                {
                    results = _model.FindCustomers(SearchFirstName, SearchLastName, SearchPhoneNumber).OrderBy(c => c.LastName);
                }
                catch (Exception e)
                {
                    Log.Error("Error searching customers by last name", e);
                    _shower.ShowError(e.Message);
                    return;
                }

                UpdateCustomerNames(results);

                UpdateSearchProperties();
            }
        }

        /// <summary>
        /// Same search as SearchLastName but ordered by first name; here a search failure is logged
        /// and rethrown to the caller, which during InitView is caught and shown as a connection
        /// error.
        /// </summary>
        public string SearchFirstName
        {
            get { return _searchFirstName; }
            set
            {
                _searchFirstName = value;
                OnPropertyChanged("SearchFirstName");
                OnPropertyChanged("CreateNewCustomerEnabled");

                IEnumerable<ICustomer> results;
                try
                {
                    results = _model.FindCustomers(SearchFirstName, SearchLastName, SearchPhoneNumber).OrderBy(c => c.FirstName);
                }
                catch (Exception e)
                {
                    Log.Error("Error searching customers by first name", e);
                    throw;
                }

                UpdateCustomerNames(results);

                UpdateSearchProperties();
            }
        }

        /// <summary>
        /// Same search ordered by phone number; failures are logged and shown, and the result list
        /// is left as it was.
        /// </summary>
        public string SearchPhoneNumber
        {
            get { return _searchPhoneNumber; }
            set
            {
                _searchPhoneNumber = value;

                IEnumerable<ICustomer> results;
                try
                {
                    results = _model.FindCustomers(SearchFirstName, SearchLastName, SearchPhoneNumber).OrderBy(c => c.PhoneNumber);
                }
                catch (Exception e)
                {
                    Log.Error("Error searching customers by phone number", e);
                    _shower.ShowError(e.Message);
                    return;
                }

                UpdateCustomerNames(results);

                UpdateSearchProperties();
            }
        }

        /// <summary>
        /// Refills the formula code results from the model on every change; no exception handling
        /// happens here.
        /// </summary>
        public string SearchFormulaCode
        {
            get { return _searchFormulaCode; }
            set
            {
                _searchFormulaCode = value;

                var results = _model.FindMatchingFormulaCodes(SearchFormulaCode);

                UpdateFormulaCodeResults(results);

                UpdateSearchProperties();
            }
        }

        public SmartObservableCollection<CustomerFormulaItem> FormulaList { get; private set; }

        /// <summary>
        /// The getter derives the index from the model's selected item instead of storing it, so it
        /// reads -1 while the list is being rebuilt or when the selected item is not in
        /// FormulaList.
        /// </summary>
        public int SelectedFormulaIndex
        {
            get
            {
                if (_updatingFormulaList)
                {
                    return -1;
                }

                CustomerFormulaItem item = _model.SelectedFormulaItem;
                if (item == null || !FormulaList.Contains(item))
                {
                    return -1;
                }

                return FormulaList.IndexOf(item);
            }
            // Values outside 0..Count-1 leave the model selection alone but still raise all
            // notifications, which is how -1 clears the view after the last formula is deleted.
            // The busy indicator is hidden in finally whether or not loading fails.
            set
            {
                try
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(true);

                    if (value < FormulaList.Count && value >= 0)
                        _model.SetSelectedFormulaItem(FormulaList[value]);

                    OnPropertyChanged("SelectedFormulaIndex");
                    OnPropertyChanged("RematchVisible");
                    OnPropertyChanged("CorrectVisible");
                    OnPropertyChanged("IsEditAllowed");

                    UpdateModifyCustomerProperties();
                    UpdateModifyFormulaProperties();
                }
                catch (Exception e)
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    _shower.ShowError("Unable to display formula", e.Message);
                    Log.Error("CustomerFiles retrieval error", e);
                }
                finally
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                }
            }
        }

        public bool SearchNotVisible
        {
            get { return !SearchVisible; }
        }

        /// <summary>
        /// A first name alone is not enough: for example only "Ann" in the first name gives false,
        /// while a phone number with empty names gives true.
        /// </summary>
        public bool CreateNewCustomerEnabled
        {
            get
            {
                return StringUtils.EmptyStringIfNull(SearchLastName).Length > 0 ||
                       StringUtils.EmptyStringIfNull(SearchPhoneNumber).Length > 0;
            }
        }

        public string CustomerFullName
        {
            get { return String.Format("{0} {1}", FirstName, LastName); }
        }

        #endregion

        #region Event Handlers - Initiated By WPF View

        /// <summary>
        /// Runs when the model raises Reload: it resets the search view, drops any pending save or
        /// copy, turns formula-code search back on and clears the model's formula view, with the
        /// busy indicator shown for the duration.
        /// </summary>
        private void Reload()
        {
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true);
            InitView();
            SaveFormulaWhenCustomerChosen = false;
            CopyFormulaInProgress = false;
            IsFormulaCodeSearchable = true;
            OnPropertyChanged("IsFormulaCodeSearchable");
            _model.ClearFormulaView();
            CurrentCursor = Cursors.Arrow;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Setting this in either direction also clears the model's selected customer to
        /// Guid.Empty.
        /// </summary>
        public bool IsNavigatedFromMainMenu
        {
            get { return _isNavigatedFromMainMenu; }
            set
            {
                _isNavigatedFromMainMenu = value;
                _model.SelectedCustomerID = Guid.Empty;
            }
        }

        /// <summary>
        /// The source argument is not read; every call runs the same setup as a launch from the
        /// main menu.
        /// </summary>
        public void LaunchCustomerFilesForSavedFormula(EViewModelHelperSource source)
        {
            LauchFromMainMenu();
        }

        /// <summary>
        /// Resets the search view and then arms SaveFormulaWhenCustomerChosen, so the next customer
        /// picked receives the model's current formula; formula-code search is disabled for that
        /// flow. InitView must run first because it does not touch these flags.
        /// </summary>
        private void LauchFromMainMenu()
        {
            InitView();
            SaveFormulaWhenCustomerChosen = true;
            CopyFormulaInProgress = false;
            // This notification is raised after the value changes, so bindings read the new
            // IsFormulaCodeSearchable value.
            IsFormulaCodeSearchable = false;
            OnPropertyChanged("IsFormulaCodeSearchable");
        }

        #endregion

        /// <summary>
        /// Returns the screen to a blank customer search. Each search text assignment below runs
        /// its setter, so the customer search is run three times and the formula code search once;
        /// any exception from them lands in the catch and is shown with the connected server's
        /// name.
        /// </summary>
        public void InitView()
        {
            // The setter returns early for negative values, so this line does not load or clear a
            // customer.
            SelectedCustomerIndex = -1;
            ModifyFormulaVisible = false;
            try
            {
                CurrentViewState = EViewState.Search;

                SearchCustomerResultsList.Clear();
                FormulaCodeResultsList.Clear();

                SearchFirstName = "";
                SearchPhoneNumber = "";
                SearchLastName = "";
                SearchFormulaCode = "";
                // Assigning the sort also refreshes the formula list and fires FormulaListSorted.
                SelectedFormulaSort = AvailableFormulaSorts[0];
                OnPropertyChanged("SelectedFormulaSort");
                SearchTitle = Strings.Customers;
                CurrentSearchMode = ESearchMode.Customer;
                UpdateSearchProperties();
            }
            catch (Exception exc)
            {
                _shower.ShowError(String.Format(Strings.CustomerFilesConnectionError, Settings.Default.ConnectedServer), exc.Message);
            }
        }

        /// <summary>
        /// The getter falls back to the first available sort when nothing is set. The setter passes
        /// the sort name to the model, rebuilds FormulaList in the new order and fires
        /// FormulaListSorted.
        /// </summary>
        public string SelectedFormulaSort
        {
            get
            {
                if (string.IsNullOrEmpty(_selectedFormulaSort))
                {
                    _selectedFormulaSort = AvailableFormulaSorts[0];
                }
                return _selectedFormulaSort;
            }
            set
            {
                _selectedFormulaSort = value;
                _model.FormulaSortOrder = _selectedFormulaSort;
                RefreshFormulaList();
                GenericEventHandlerHelper.FireEvent(FormulaListSorted);
            }
        }

        public SmartObservableCollection<string> AvailableFormulaSorts
        {
            get { return _availableFormulaSorts; }
        }

        /// <summary>
        /// Write-only: all four visibility flags are cleared first and then exactly one is set for
        /// the four enum values, so two panels never show together. The chosen state is kept in
        /// _viewState for OnClose.
        /// </summary>
        private EViewState CurrentViewState
        {
            set
            {
                SearchVisible = false;
                DisplayCustomerFilesVisible = false;
                CreateModifyCustomerVisible = false;
                ModifyFormulaCodeVisible = false;

                _viewState = value;

                switch (_viewState)
                {
                    case EViewState.Search:
                        SearchVisible = true;
                        break;
                    case EViewState.Display:
                        DisplayCustomerFilesVisible = true;
                        break;
                    case EViewState.ModifyCustomer:
                        CreateModifyCustomerVisible = true;
                        break;
                    case EViewState.ModifyFormulaCode:
                        ModifyFormulaCodeVisible = true;
                        break;
                }

                UpdateVisibleModeProperties();
            }
        }

        /// <summary>
        /// With no selected code only the label and colon are shown, so the text never contains
        /// "null".
        /// </summary>
        public string SelectedFormulaCodeText
        {
            get
            {
                return (SelectedFormulaCode == null)
                    ? string.Format("{0}: ", Strings.FormulaCode)
                    : string.Format("{0}: {1}", Strings.FormulaCode, SelectedFormulaCode.FormulaCode);
            }
        }

        public string SelectedFormulaCodeDateText
        {
            get
            {
                return (SelectedFormulaCode == null)
                    ? string.Format("{0}: ", Strings.DateTime)
                    : string.Format("{0}: {1}", Strings.DateTime, SelectedFormulaCode.FormulaDateTime);
            }
        }

        public bool ModifyFormulaCodeVisible { get; private set; }

        #region Private Methods
        /// <summary>
        /// In ModifyCustomer state, close means leave the edit form: unsaved changes are saved on
        /// Yes, the customer is reloaded from the data source either way and the view returns to
        /// Display. Otherwise the screen itself closes, except when a copy is pending in Search
        /// state, where close cancels the copy and goes back to Display without firing Closed.
        /// </summary>
        private void OnClose()
        {
            if (_viewState == EViewState.ModifyCustomer)
            {
                if (_model.HasCustomerInfoChanged && (_shower.ShowYesNoMessage(Strings.SaveFormulaChanges) == MessageBoxResult.Yes))
                {
                    _model.SaveCustomerInformation();
                }
                _model.LoadCustomerInformationFromDatasource();
                CurrentViewState = EViewState.Display;
                UpdateModifyCustomerProperties();
            }
            else
            {
                // With no formulas left, listeners and the model are told the selected formula
                // changed so they stop showing the old one.
                if (_noFormulas)
                {
                    GenericEventHandlerHelper.FireEvent(CustomerFilesSelectedFormulaChanged);
                    _model.OnCustomerFilesFormulaChanged();
                }

                if (_viewState == EViewState.Display)
                {
                    // The prompt appears only when a detail was edited and still differs from the
                    // model; the buffers are cleared after either answer.
                    if (FormulaDetailsChanged && SaveFormulaDetailsVisible)
                    {
                        if (_shower.ShowYesNoMessage(Strings.SaveFormulaChanges) == MessageBoxResult.Yes)
                        {
                            OnSaveFormulaDetails();
                        }
                        ClearFormulaDetails();
                    }
                }
                else if (_viewState == EViewState.Search && CopyFormulaInProgress)
                {
                    // Both CopyFormulaInProgress and SaveFormulaWhenCustomerChosen are cleared.
                    CopyFormulaInProgress = false;
                    SaveFormulaWhenCustomerChosen = false;
                    OnPropertyChanged("AllowSearchByFormulaCode");
                    CurrentViewState = EViewState.Display;
                    return;
                }
                _model.CheckForReturnToHome();
                GenericEventHandlerHelper.FireEvent(Closed);
            }
        }

        /// <summary>
        /// Persists the edited customer fields held in the model, refreshes their bindings and
        /// returns to Display.
        /// </summary>
        private void OnSaveCustomerInfo()
        {
            _model.SaveCustomerInformation();
            UpdateModifyCustomerProperties();
            CurrentViewState = EViewState.Display;
        }
        

        /// <summary>
        /// Creates a customer from the current search text and selects them as if picked from the
        /// results, which also adds a pending formula if one is waiting.
        /// </summary>
        private void OnNewCustomer()
        {
            try
            {
                ICustomer customer = _model.SaveNewCustomer(SearchFirstName, SearchLastName, SearchPhoneNumber);
                SelectCustomer(customer);
            }
            catch (Exception e)
            {
                Log.Error("Failed to save customer file", e);
                _shower.ShowError(Strings.ErrorSavingToCustomerFiles, e.Message);
            }
        }

        /// <summary>
        /// Customer detail properties read and write the model directly, so edits are not buffered;
        /// OnClose decides whether to save them through HasCustomerInfoChanged.
        /// </summary>
        public string LastName
        {
            get { return _model.LastName; }
            set
            {
                _model.LastName = value;
                OnPropertyChanged("LastName");
            }
        }

        public string CityStateZip
        {
            get { return _model.CityStateZip; }
            set
            {
                _model.CityStateZip = value;
                OnPropertyChanged("CityStateZip");
            }
        }

        public string StreetAddress
        {
            get { return _model.StreetAddress; }
            set
            {
                _model.StreetAddress = value;
                OnPropertyChanged("StreetAddress");
            }
        }

        public string FirstName
        {
            get { return _model.FirstName; }
            set
            {
                _model.FirstName = value;
                OnPropertyChanged("FirstName");
            }
        }

        public string PhoneNumber
        {
            get { return _model.PhoneNumber; }
            set
            {
                _model.PhoneNumber = value;
                OnPropertyChanged("PhoneNumber");
            }
        }

        public string EmailAddress
        {
            get { return _model.EmailAddress; }
            set
            {
                _model.EmailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        public bool IsContractor
        {
            get { return _model.IsContractor; }
            set
            {
                _model.IsContractor = value;
                OnPropertyChanged("IsContractor");
            }
        }

        /// <summary>
        /// The four detail setters buffer the trimmed value, and value must be non-null because
        /// Trim is called on it. FormulaDetailsChanged becomes true the first time a trimmed value
        /// differs from a non-null previous one and stays true until a save or clear: with an old
        /// value "blue", assigning " blue " leaves it false and assigning "navy" sets it.
        /// </summary>
        public string ColorDescription
        {
            get { return _colorDescription; }
            set
            {
                if (!FormulaDetailsChanged)
                {
                    FormulaDetailsChanged = (_colorDescription != null) && (!_colorDescription.Equals(value.Trim()));
                }

                _colorDescription = value.Trim();
                OnPropertyChanged("ColorDescription");
                OnPropertyChanged("SaveFormulaDetailsVisible");
            }
        }

        public string Notes
        {
            get { return _notes; }
            set
            {
                if (!FormulaDetailsChanged)
                {
                    FormulaDetailsChanged = (_notes != null) && (!_notes.Equals(value.Trim()));
                }

                _notes = value.Trim();
                OnPropertyChanged("Notes");
                OnPropertyChanged("SaveFormulaDetailsVisible");
            }
        }

        public string JobDescription
        {
            get { return _jobDescription; }
            set
            {
                if (!FormulaDetailsChanged)
                {
                    FormulaDetailsChanged = (_jobDescription != null) && (!_jobDescription.Equals(value.Trim()));
                }

                _jobDescription = value.Trim();
                OnPropertyChanged("JobDescription");
                OnPropertyChanged("SaveFormulaDetailsVisible");
            }
        }

        public string FormulaCode
        {
            get { return _formulaCode; }
            set
            {
                if (!FormulaDetailsChanged)
                {
                    FormulaDetailsChanged = (_formulaCode != null) && (!_formulaCode.Equals(value.Trim()));
                }

                _formulaCode = value.Trim();
                OnPropertyChanged("FormulaCode");
                OnPropertyChanged("SaveFormulaDetailsVisible");
            }
        }

        /// <summary>
        /// Read-only; filled as a short date and time string by LoadModifyFormulaProperties.
        /// </summary>
        public string FormulaDateTime
        {
            get { return _currentFormulaDate; }
        }

        private void OnModifyCustomer()
        {
            CurrentViewState = EViewState.ModifyCustomer;
        }

        /// <summary>
        /// Raised after every view state change, because each of these values depends on the
        /// current panel or the formula list.
        /// </summary>
        private void UpdateVisibleModeProperties()
        {
            OnPropertyChanged("SearchVisible");
            OnPropertyChanged("SearchNotVisible");
            OnPropertyChanged("SaveFormulaDetailsVisible");
            OnPropertyChanged("DisplayCustomerFilesVisible");
            OnPropertyChanged("CreateModifyCustomerVisible");
            OnPropertyChanged("ModifyFormulaCodeVisible");
            OnPropertyChanged("HasSelectedFormula");
            OnPropertyChanged("HasFormulas");
            OnPropertyChanged("RematchVisible");
            OnPropertyChanged("CorrectVisible");
            OnPropertyChanged("IsEditAllowed");
        }

        /// <summary>
        /// Replaces the list contents with the model's items while _updatingFormulaList hides the
        /// selection; the flag is cleared before notifications so SelectedFormulaIndex and
        /// HasSelectedFormula report the new selection.
        /// </summary>
        private void RefreshFormulaList(bool reloadFormulaListNeeded = false)
        {
            _updatingFormulaList = true;

            FormulaList.Clear();
            FormulaList.AddRange(_model.GetFormulaItemsForCustomer(reloadFormulaListNeeded));

            _updatingFormulaList = false;
            _noFormulas = (FormulaList.Count == 0);
            OnPropertyChanged("SelectedFormulaIndex");
            OnPropertyChanged("ModifyFormulaVisible");
            OnPropertyChanged("HasSelectedFormula");
            OnPropertyChanged("HasFormulas");
        }

        private void UpdateModifyCustomerProperties()
        {
            OnPropertyChanged("LastName");
            OnPropertyChanged("FirstName");
            OnPropertyChanged("CityStateZip");
            OnPropertyChanged("StreetAddress");
            OnPropertyChanged("PhoneNumber");
            OnPropertyChanged("EmailAddress");
            OnPropertyChanged("IsContractor");
            OnPropertyChanged("CustomerFullName");
        }

        /// <summary>
        /// Copies the model's current formula details into the buffers by field, not through the
        /// setters, so loading never marks the details as changed.
        /// </summary>
        private void LoadModifyFormulaProperties()
        {
            _currentFormulaDate = _model.FormulaDate.ToShortDateString() + " " + _model.FormulaDate.ToShortTimeString();
            _colorDescription = _model.ColorDescription;
            _jobDescription = _model.JobDescription;
            _formulaCode = _model.FormulaCode;
            _notes = _model.Notes;
        }

        /// <summary>
        /// Raises notifications only; the buffers must already be loaded for bindings to see the
        /// new formula.
        /// </summary>
        private void UpdateModifyFormulaProperties()
        {
            OnPropertyChanged("ColorDescription");
            OnPropertyChanged("JobDescription");
            OnPropertyChanged("FormulaCode");
            OnPropertyChanged("Notes");
            OnPropertyChanged("FormulaDateTime");
            OnPropertyChanged("SaveFormulaDetailsVisible");
            OnPropertyChanged("HasSelectedFormula");
            OnPropertyChanged("HasFormulas");
        }

        private void UpdateSearchProperties()
        {
            OnPropertyChanged("SearchLastName");
            OnPropertyChanged("SearchFirstName");
            OnPropertyChanged("SearchPhoneNumber");
            OnPropertyChanged("SearchFormulaCode");
            OnPropertyChanged("SearchTitle");
            OnPropertyChanged("SelectedCustomerIndex");
            OnPropertyChanged("SelectedFormulaCode");
            OnPropertyChanged("SearchCustomerResultsVisible");
            OnPropertyChanged("SearchFormulaCodeResultsVisible");
            OnPropertyChanged("AllowSearchByFormulaCode");
            OnPropertyChanged("CreateNewCustomerEnabled");
            OnPropertyChanged("IsCustomerSearchMode");
        }

        public bool HasFormulas
        {
            get { return FormulaList.Count > 0; }
        }

        public bool IsEditAllowed
        {
            get { return !_noFormulas && _model.IsEditFormulaAllowed(); }
        }

        public bool HasSelectedFormula
        {
            // Reads -1 while the list is being rebuilt, so this is false during a refresh.
            get { return SelectedFormulaIndex >= 0; }
        }

        /// <summary>
        /// The list is cleared before filling, so an empty search result leaves it empty.
        /// </summary>
        private void UpdateFormulaCodeResults(IEnumerable<FormulaCodeSearchResult> formulaCodeSearchResults)
        {
            FormulaCodeResultsList.Clear();
            FormulaCodeResultsList.AddRange(formulaCodeSearchResults);

            OnPropertyChanged("ModifyFormulaVisible");
        }

        /// <summary>
        /// The index is reset without the setter because the old index no longer points to the same
        /// customer in the new list.
        /// </summary>
        private void UpdateCustomerNames(IEnumerable<ICustomer> customers)
        {
            SearchCustomerResultsList.Clear();
            SearchCustomerResultsList.AddRange(customers);
            _selectedCustomerIndex = -1;
        }

        private void OnModifyFormulaDetailsCommand()
        {
            ShowModifyFormula();
        }

        /// <summary>
        /// Buffers are loaded from the model before notifying, so the form opens with the saved
        /// values and no pending changes.
        /// </summary>
        private void ShowModifyFormula()
        {
            ModifyFormulaVisible = true;
            LoadModifyFormulaProperties();
            UpdateModifyFormulaProperties();
            OnPropertyChanged("ModifyFormulaVisible");
        }

        /// <summary>
        /// Saves the buffered details and closes the edit form; SaveFormulaDetails does not change
        /// ModifyFormulaVisible itself.
        /// </summary>
        private void OnSaveFormulaDetails()
        {
            SaveFormulaDetails();
            ModifyFormulaVisible = false;
            OnPropertyChanged("ModifyFormulaVisible");
        }

        /// <summary>
        /// Writes all four buffered details to the model and saves. The duplicate check runs only
        /// when the code changed, and the comparison must happen before the new code is written to
        /// the model. A duplicate only produces a message; the save continues. A null buffered code
        /// skips the check.
        /// </summary>
        private void SaveFormulaDetails()
        {
            _model.ColorDescription = _colorDescription;
            _model.JobDescription = _jobDescription;

            //check NEW formula code only
            bool checkForDuplicateCodes = false;
            if (_formulaCode != null)
            {
                checkForDuplicateCodes = !_formulaCode.Equals(_model.FormulaCode);
            }
            _model.FormulaCode = _formulaCode;
            _model.Notes = _notes;

            if (checkForDuplicateCodes && _model.IsDuplicateFormulaCode())
            {
                Log.Error(Strings.DuplicateFormulaCodeMessage);
                _shower.ShowMessage(Strings.DuplicateFormulaCodeMessage);
            }
            _model.SaveAllCustomerAndFormulaInformation();
            _model.SaveAllCustomerAndFormulaInformation();
            RefreshFormulaList();

            FormulaDetailsChanged = false;
        }

        /// <summary>
        /// Empties the buffers so a later compare against the model reports changes; the model
        /// keeps its saved values.
        /// </summary>
        private void ClearFormulaDetails()
        {
            _colorDescription = "";
            _notes = "";
            _jobDescription = "";
            _formulaCode = "";
            FormulaDetailsChanged = false;
        }

        private bool FormulaDetailsChanged { get; set; }

        /// <summary>
        /// With unsaved differences the user chooses: Cancel keeps the form open, Yes saves, No
        /// discards the buffers. Without differences the form simply closes.
        /// </summary>
        private void OnCloseFormulaDetailsCommand()
        {
            if (SaveFormulaDetailsVisible)
            {
                MessageBoxResult answer = _shower.ShowYesNoCancelMessage(Strings.DoYouWantToSaveFormulaChanges);
                if (answer == MessageBoxResult.Cancel)
                {
                    return;
                }
                if (answer == MessageBoxResult.Yes)
                {
                    SaveFormulaDetails();
                }
                else
                {
                    ClearFormulaDetails();
                }
            }

            ModifyFormulaVisible = false;
            OnPropertyChanged("ModifyFormulaVisible");
        }

        /// <summary>
        /// The editor receives the model's formula and a clone of it. The handler is subscribed
        /// only for the duration of the launch and removed in finally, so edit results are received
        /// only while this dialog call is running and handlers never pile up over repeated edits.
        /// </summary>
        private void OnEditFormulaCommand()
        {
            _model.ResetFormulaViewCanSize();

            _formulaEditorLauncher.FormulaUpdated += OnFormulaEdited;
            try
            {
                FormulaColorItem clonedItem = _model.FormulaColorItem.Clone() as FormulaColorItem;
                _formulaEditorLauncher.LaunchFormulaEditorDialog(_model.FormulaColorItem, clonedItem, _model);
            }
            catch (Exception e)
            {
                Log.Error(Strings.ErrorLaunchingEditFormula, e);
                _shower.ShowError(Strings.ErrorLaunchingEditFormula, e.Message);
            }
            finally
            {
                _formulaEditorLauncher.FormulaUpdated -= OnFormulaEdited;
            }
        }

        /// <summary>
        /// The edited formula always replaces the model's copy; the database is updated only if the
        /// user answers Yes, and a database failure is logged and shown while the in-memory edit
        /// remains.
        /// </summary>
        private void OnFormulaEdited(FormulaColorItemEditedArgs formulaColorItem)
        {
            _model.UpdateFormulaToEdited(formulaColorItem.FormulaColorItem);
            if (_shower.ShowYesNoMessage(Strings.SaveToCustomerFiles) == MessageBoxResult.Yes)
            {
                try
                {
                    _model.UpdateFormulaToDatabase(formulaColorItem.FormulaColorItem);
                }
                catch (Exception e)
                {
                    Log.Error("Error updating formula to database", e);
                    _shower.ShowError(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns to search with both flags set; picking a customer then adds the current formula
        /// to them in SelectCustomer, and closing from Search cancels the copy in OnClose.
        /// </summary>
        private void OnCopyFormulaCommand()
        {
            SaveFormulaWhenCustomerChosen = true;
            CopyFormulaInProgress = true;
            CurrentViewState = EViewState.Search;
        }

        /// <summary>
        /// After a confirmed delete the list is rebuilt and the selection moves to the same
        /// position or the one before it: deleting index 2 of three formulas leaves two, 2 is not
        /// below 2, so index 1 is selected; deleting index 0 of three selects the new index 0. An
        /// empty list clears the selection and the model's formula view.
        /// </summary>
        private void OnDeleteFormulaCommand()
        {
            try
            {
                if (_shower.ShowYesNoMessage(Strings.ConfirmDeleteFormula) == MessageBoxResult.Yes)
                {
                    // Read before the delete, because afterwards the model's selected item is gone
                    // and the getter would return -1.
                    var currentFormulaIndex = SelectedFormulaIndex;
                    _model.DeleteCurrentFormula();
                    RefreshFormulaList();

                    if (FormulaList.Count == 0)
                    {
                        _noFormulas = true;
                        //prevents SelectedFormulaIndex trying to update nonexistent formula after delete
                        SelectedFormulaIndex = -1;
                        _model.ClearFormulaView();
                    }
                    else if (currentFormulaIndex < FormulaList.Count)
                    {
                        SelectedFormulaIndex = currentFormulaIndex;
                    }
                    else
                    {
                        SelectedFormulaIndex = currentFormulaIndex - 1;
                    }
                }
            }
            catch (Exception e)
            {
                _shower.ShowError(e.Message);
            }
        }

        /// <summary>
        /// After a completed correction the list is rebuilt and the first formula is selected; a
        /// cancelled dialog leaves the list and selection as they were.
        /// </summary>
        private void OnCorrectFormulaCommand()
        {
            try
            {
                _correctionLauncher.ShowDialog();
                if (_correctionLauncher.WasCorrectionCompleted)
                {
                    RefreshFormulaList();
                    SelectedFormulaIndex = 0;
                }
            }
            catch(Exception e)
            {
                _shower.ShowError(e.Message);
            }
        }

        /// <summary>
        /// Reflectance, color and a clone of the formula are read from the model before Closed is
        /// fired, so the rematch uses the selection that was current when the command ran. Formulas
        /// whose color collection comes from the customer files database have their reflectance
        /// sets filled in by CustomerFilesUtility first; others use the stored set as is.
        /// </summary>
        private void OnRematchCommand()
        {
            try
            {
                ReflectanceSet selectedFormulaReflectanceSet = _model.SelectedFormulaReflectanceSet;
                System.Drawing.Color selectedFormulaColor = _model.SelectedFormulaColor;
                var clonedItem = _model.FormulaColorItem.Clone() as FormulaColorItem;

                ReflectanceSet rematchReflectance;

                GenericEventHandlerHelper.FireEvent(Closed);

                if (clonedItem.ColorCollectionItem.ColorCollectionDatabaseType == EDatabaseType.CustomerFiles)
                    rematchReflectance = CustomerFilesUtility.PopulateAllReflectanceSets(selectedFormulaReflectanceSet);
                else
                    rematchReflectance = selectedFormulaReflectanceSet;

                _rematchLauncher.LaunchRematch(rematchReflectance, selectedFormulaColor, clonedItem);
             
            }
            catch (Exception ex)
            {
                _shower.ShowError(ex.Message);
            }
        }

        #endregion

        /// <summary>
        /// Lists the visibility and mode flags on one line for logging and debugging.
        /// </summary>
        public override string ToString()
        {
            return "ModifyFormulaVisible: " +
                   ModifyFormulaVisible +
                   ", SaveFormulaWhenCustomerChosen: " +
                   SaveFormulaWhenCustomerChosen + ", CreateModifyCustomerVisible: " + CreateModifyCustomerVisible +
                   ", DisplayCustomerFilesVisible: " + DisplayCustomerFilesVisible + ", SearchVisible: " +
                   SearchVisible + ", IsFormulaCodeSearchable: " + IsFormulaCodeSearchable +
                   ", SearchTitle: " + SearchTitle + ", ModifyFormulaCodeVisible: " + ModifyFormulaCodeVisible + ", CurrentSearchMode: " + CurrentSearchMode;
        }

        private ESearchMode CurrentSearchMode { get; set; }
        /// <summary>
        /// Write-only switch between customer-name and formula-code searching; true selects
        /// customer mode and the "Customers" title, false the formula code mode and title.
        /// </summary>
        public bool CustomerNameSearchMode
        {
            set
            {
                CurrentSearchMode = value ? ESearchMode.Customer : ESearchMode.Formula;
                SearchTitle = value ? Strings.Customers : Strings.FormulaCodes;

                OnPropertyChanged("SearchFormulaCodeResultsVisible");
                OnPropertyChanged("SearchCustomerResultsVisible");
                OnPropertyChanged("SearchTitle");
            }
        }

        public bool IsCustomerSearchMode
        {
            get { return CurrentSearchMode == ESearchMode.Customer; }
        }

        /// <summary>
        /// Set by Reload to the arrow cursor; the setter is private, so only this class changes it.
        /// </summary>
        public Cursor CurrentCursor
        {
            get { return _cursor; }
            private set
            {
                _cursor = value;
                OnPropertyChanged("CurrentCursor");
            }
        }

        #region Nested type: EViewState

        /// <summary>
        /// Each value maps to exactly one visibility flag set by CurrentViewState.
        /// </summary>
        private enum EViewState
        {
            Search,
            ModifyCustomer,
            Display,
            ModifyFormulaCode
        };

        #endregion
    }
}
