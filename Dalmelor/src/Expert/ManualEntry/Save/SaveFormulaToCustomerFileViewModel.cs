/*
 * View model for choosing the customer who receives the formula held by the save model: editing
 * any of the three search fields reruns the model's customer search and refills
 * SearchCustomerResultsList. Picking a result by index, or creating a new customer from the
 * current search text, stores the formula under that customer, shows a confirmation and asks the
 * model to close the save view. Formula-code members serve the shared search interface, but
 * AllowSearchByFormulaCode and IsFormulaCodeSearchable always return false.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Input;
using log4net;
using SoldaTix;
using Dalmelor.CustomerFiles;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles;

namespace Dalmelor.Expert.ManualEntry.Save
{
    public class SaveFormulaToCustomerFileViewModel : ViewModelBase, ISearchCustomerFilesViewModel
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(SaveFormulaToCustomerFileViewModel));
        private readonly ISaveFormulaToCustomerFileModel _model;
        readonly IMessageShower _shower;

        /// <summary>
        /// Last search result, kept so ResetSelectedCustomerIndex can refill the list without
        /// searching again.
        /// </summary>
        IEnumerable<ICustomer> _customers;
        ICommand _newCustomerCommand;
        string _searchLastName;
        string _searchFirstName;
        string _searchPhoneNumber;
        ESearchMode CurrentSearchMode { get; set; }
        /// <summary>
        /// -1 means no selection; since the setter ignores negatives, only direct writes to this
        /// field produce -1.
        /// </summary>
        Int32 _selectedCustomerIndex;

        public SaveFormulaToCustomerFileViewModel(ISaveFormulaToCustomerFileModel model, IMessageShower shower)
        {
            _model = model;
            _shower = shower;

            CurrentSearchMode = ESearchMode.Customer;

            SearchCustomerResultsList = new SmartObservableCollection<ICustomer>();
            FormulaCodeResultsList = new SmartObservableCollection<FormulaCodeSearchResult>();
            // The setter ignores -1, so the field stays at 0 until the first search below sets it
            // to -1.
            SelectedCustomerIndex = -1;
            SearchCustomerResultsList.Clear();
            FormulaCodeResultsList.Clear();

            // Each assignment goes through a setter that queries the model, so construction runs
            // three searches; fields not yet set are null, which FindCustomers treats as empty, so
            // each search matches every customer.
            SearchFirstName = "";
            SearchPhoneNumber = "";
            SearchLastName = "";
            SearchFormulaCode = "";
            SearchTitle = Properties.Strings.Customers;
            
            CurrentSearchMode = ESearchMode.Customer;
        }

        public SmartObservableCollection<ICustomer> SearchCustomerResultsList { get; set; }
        public SmartObservableCollection<FormulaCodeSearchResult> FormulaCodeResultsList { get; set; }

        public bool SearchVisible
        {
            get { return true; }
        }

        public string SearchTitle { get; set; }

        public bool CustomerNameSearchMode
        {
            set
            {
                // true selects customer mode and false formula mode; the title and both
                // result-visibility flags are then re-announced.
                CurrentSearchMode = value ? ESearchMode.Customer : ESearchMode.Formula;
                SearchTitle = value ? Properties.Strings.Customers : Properties.Strings.FormulaCodes;
                OnPropertyChanged("SearchFormulaCodeResultsVisible");
                OnPropertyChanged("SearchCustomerResultsVisible");
                OnPropertyChanged("SearchTitle");
            }
        }

        public Int32 SelectedCustomerIndex
        {
            get { return _selectedCustomerIndex; }
            set
            {
                // Negative values, such as a cleared list selection, are ignored, so clearing the
                // list never stores a formula.
                if (value < 0)
                {
                    return;
                }

                _selectedCustomerIndex = value;
                OnPropertyChanged("SelectedCustomerIndex");

                // A valid index immediately files the formula under that customer and closes the
                // view; any exception, including one from the list lookup, is shown with the
                // save-error text.
                try
                {
                    SelectCustomer(SearchCustomerResultsList[_selectedCustomerIndex]);
                }
                catch (Exception ex)
                {
                    _shower.ShowError(Properties.Strings.ErrorSavingToCustomerFiles, ex.Message);
                }
            }

        }

        /// <summary>
        /// Clears the selection through the field, because the setter would ignore -1, and refills
        /// the results from the last search so they show again.
        /// </summary>
        public void ResetSelectedCustomerIndex()
        {
            _selectedCustomerIndex = -1;

            if (_customers != null)
            {
                SearchCustomerResultsList.Clear();
                SearchCustomerResultsList.AddRange(_customers);
            }

            OnPropertyChanged("SelectedCustomerIndex");
        }

        public bool AllowSearchByFormulaCode
        {
            get { return false; }
        }

        public FormulaCodeSearchResult SelectedFormulaCode { get; set; }

        public ICommand NewCustomerCommand
        {
            get { return _newCustomerCommand ?? (_newCustomerCommand = new RelayCommand(param => OnNewCustomer())); }
        }

        public bool IsFormulaCodeSearchable
        {
            get { return false; }
        }

        public bool IsCustomerSearchMode
        {
            get { return CurrentSearchMode == ESearchMode.Customer; }
        }

        public bool SearchCustomerResultsVisible
        {
            get { return CurrentSearchMode == ESearchMode.Customer; }
        }

        public bool SearchFormulaCodeResultsVisible
        {
            get { return CurrentSearchMode == ESearchMode.Formula; }
        }

        public string SearchLastName
        {
            get { return _searchLastName; }
            set
            {
                _searchLastName = value;
                OnPropertyChanged("SearchLastName");
                OnPropertyChanged("CreateNewCustomerEnabled");
                IEnumerable<ICustomer> customers;

                try
                {
                    // Results are re-sorted by the field being edited, although the model already
                    // orders by last name; typing a first name lists matches alphabetically by
                    // first name.
                    customers = _model.FindCustomers(SearchFirstName, SearchLastName, SearchPhoneNumber).OrderBy(c => c.LastName);
                }
                catch (Exception ex)
                {
                    // On failure the error is logged and shown and the previous results stay in
                    // the list.
                    Log.Error("Error searching customers by last name", ex);
                    _shower.ShowError(ex.Message);
                    return;
                }

                UpdateCustomerNames(customers);
                UpdateSearchProperties();
            }
        }

        public string SearchFirstName
        {
            get { return _searchFirstName; }
            set
            {
                _searchFirstName = value;
                OnPropertyChanged("SearchFirstName");
                OnPropertyChanged("CreateNewCustomerEnabled");
                IEnumerable<ICustomer> customers;

                try
                {
                    customers = _model.FindCustomers(SearchFirstName, SearchLastName, SearchPhoneNumber).OrderBy(c => c.FirstName);
                }
                catch (Exception ex)
                {
                    Log.Error("Error searching customers by first name", ex);
                    _shower.ShowError(ex.Message);
                    return;
                }

                UpdateCustomerNames(customers);
                UpdateSearchProperties();
            }
        }

        public string SearchPhoneNumber
        {
            get { return _searchPhoneNumber; }
            set
            {
                // Unlike the name setters this raises no notifications before searching;
                // SearchPhoneNumber and CreateNewCustomerEnabled are announced by
                // UpdateSearchProperties only when the search succeeds.
                _searchPhoneNumber = value;
                IEnumerable<ICustomer> customers;

                try
                {
                    customers = _model.FindCustomers(SearchFirstName, SearchLastName, SearchPhoneNumber).OrderBy(c => c.PhoneNumber);
                }
                catch (Exception ex)
                {
                    Log.Error("Error searching customers by phone number", ex);
                    _shower.ShowError(ex.Message);
                    return;
                }

                UpdateCustomerNames(customers);
                UpdateSearchProperties();
            }
        }

        public string SearchFormulaCode { get; set; }

        public Boolean CreateNewCustomerEnabled
        {
            // Creating a customer needs a last name or a phone number; a first name alone keeps it
            // disabled.
            get { return StringUtils.EmptyStringIfNull(SearchLastName).Length > 0 || StringUtils.EmptyStringIfNull(SearchPhoneNumber).Length > 0; }
        }

        /// <summary>
        /// The index field is set to -1 directly because the setter ignores negatives, and the
        /// results are kept for ResetSelectedCustomerIndex.
        /// </summary>
        private void UpdateCustomerNames(IEnumerable<ICustomer> customers)
        {
            SearchCustomerResultsList.Clear();
            SearchCustomerResultsList.AddRange(customers);
            _selectedCustomerIndex = -1;
            _customers = customers;
        }

        /// <summary>
        /// Re-announces every search-related property so the view refreshes title, visibility flags
        /// and the cleared selection after a new result set.
        /// </summary>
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

        /// <summary>
        /// Store, confirm, then close; if storing throws, no confirmation is shown, the view stays
        /// open and the caller reports the error.
        /// </summary>
        private void SelectCustomer(ICustomer customer)
        {

            _model.StoreFormulaToCustomer(customer);
            _shower.ShowMessage(String.Format(Properties.Strings.FormulaSaveToCustomerFile, customer));

            _model.CloseSaveFormulaView();
        }

        private void OnNewCustomer()
        {
            try
            {
                // The customer is created from the search text as typed, and its new id is then
                // used to store the formula.
                var customer = _model.SaveNewCustomer(SearchFirstName, SearchLastName, SearchPhoneNumber);

                SelectCustomer(customer);
            }
            catch (Exception e)
            {
                _shower.ShowError(Properties.Strings.ErrorSavingToCustomerFiles, e.Message);
            }
        }
    }
}
