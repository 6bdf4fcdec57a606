/*
 * Keeps the state behind a customer-files screen: the selected customer, that customer's formulas
 * held in one shared CustomerFiles dataset, and the selected formula's row, list item and color
 * item built from it. Selection methods set a customer or formula ID and refill the dataset
 * through ICustomerFilesDao. SetSelectedFormulaRow then resolves the row, and
 * UpdateDisplayForLoadedFormula fetches the formula's color item and raises FormulaChanged. The
 * editable customer and formula properties change only in-memory rows or fields, and they reach
 * storage through the Save methods. The class also acts as an IDatabase for the selected formula:
 * it answers Part, Colorants and ColorantSetName, and members such as Name, Path and Version throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using log4net;
using Dalmelor.FormulaResults;
using Dalmelor.Novice;
using SoldaTix;
using GalsaRio;
using GalsaRio.CustomerFiles;
using SoldaTix.Utility;
using SoldaTix.Formulation;
using Dalmelor.Formula;
using Dalmelor.Navigation;
using Dalmelor.Properties;

namespace Dalmelor.CustomerFiles
{
    using CustomerFiles = GalsaRio.CustomerFiles.CustomerFiles;

    /// <summary>
    /// Each public selection method changes _selectedFormulaID or SelectedCustomerID first and then
    /// calls SetSelectedFormulaRow, so the row, the list item and the cached color item are derived
    /// in that order and agree with each other.
    /// </summary>
    public class CustomerFilesModel : ICustomerFilesModel, INavigationModeInitializer, IDatabase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof (CustomerFilesModel));
        private readonly ICustomerFilesDao _dao;
        /// <summary>
        /// One dataset instance is created here and then refilled in place by
        /// GetFormulasForCustomer. Every row lookup, sort and GetFormula call reads from this
        /// dataset, so it holds only the rows loaded for the current customer.
        /// </summary>
        private readonly CustomerFiles _formulasForCurrentCustomer = new CustomerFiles();
        /// <summary>
        /// The default DateTime, which is DateTime.MinValue. FormulaDate returns it to mean that no
        /// date could be read.
        /// </summary>
        private readonly DateTime _emptyDateTime;
        private readonly IFormulaResultsUpdated _formulaResultsModel;
        private readonly ICustomerFileNoviceLoader _noviceLoader;
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly ISelectedFormula _selectedFormula;
        private readonly IGalsaRio _galsaRio;
        /// <summary>
        /// The formula most recently added by AddCurrentFormulaToCurrentCustomer. It stays
        /// Guid.Empty until a formula is added, and IsBreadCrumbReloadNecessary compares other
        /// selections against it.
        /// </summary>
        private Guid _launchedFormulaID = Guid.Empty;
        /// <summary>
        /// The ID that SetSelectedFormulaRow resolves into SelectedFormulaRow. Guid.Empty means no
        /// formula is selected.
        /// </summary>
        private Guid _selectedFormulaID = Guid.Empty;
        private CustomerFiles.CustomerFormulaViewRow _selectedFormulaRow;
        /// <summary>
        /// The color item returned by the last FormulaColorItem read. DoesFormulaGeometryMatch
        /// reads this field directly, which works only after a FormulaColorItem read has refreshed
        /// it.
        /// </summary>
        private IFormulaColorItem _formulaColorItem;
        private Guid _formulaId;
        private CustomerFormulaItem _selectedFormulaItem;
        /// <summary>
        /// The cached color item for the selected formula. It is set when a formula is loaded and
        /// cleared by SetSelectedFormulaRow when the selection moves to a different formula, which
        /// makes the next FormulaColorItem read fetch a new one from the dao.
        /// </summary>
        private IFormulaColorItem _formulaColorItemUpdate;

        public CustomerFilesModel(ICustomerFilesDao dao, ISelectedFormula selectedFormula, IFormulaResultsUpdated formulaResultsModel,
            ICustomerFileNoviceLoader noviceLoader, IPaintLineFactory paintLineFactory, IDaoFactory daoFactory, ISettingsWrapper settingsWrapper)
        {
            _dao = dao;
            // The GalsaRio instance is used only in AddCurrentFormulaToCurrentCustomer, to read
            // the colorants of the formula's paint database.
            _galsaRio = daoFactory.CreateGalsaRio(true);
            _selectedFormula = selectedFormula;
            _formulaResultsModel = formulaResultsModel;
            _noviceLoader = noviceLoader;
            _paintLineFactory = paintLineFactory;
            _settingsWrapper = settingsWrapper;
            _emptyDateTime = new DateTime();
            // ResetModel runs last, after every dependency is assigned, because it calls into the
            // dao-backed selection code. No handler can be attached during construction, so the
            // Reload event it raises reaches none.
            ResetModel();
        }

        /// <summary>
        /// The customer whose row was last resolved by SetSelectedFormulaRow. It is Guid.Empty
        /// until a formula row has been found.
        /// </summary>
        private Guid PreviouslySelectedCustomerID { get; set; }
        public event GenericEventHandler CustomerFilesSelectedFormulaChanged;
        public event GenericEventHandler Reload;

        public event FormulaChangedHandler FormulaChanged;
        public event CustomerFilesIDsChanged FormulaCustomerDaoDetailsChanged;

        /// <summary>
        /// Listeners get a blank FormulaColorItem with empty names and a null pigment list. The
        /// item is built only when FormulaChanged has subscribers.
        /// </summary>
        public void ClearFormulaView()
        {
            if (FormulaChanged != null)
            {
                FormulaColorItem formula = new FormulaColorItem()
                    {
                        CanSize = string.Empty,
                        ColorCollectionItem = new ColorCollectionItem(),
                        BaseDisplayName = string.Empty,
                        BaseIdentifierName = string.Empty,
                        PigmentQuantityList = null
                    };
                FormulaChanged(formula);
            }
        }

        /// <summary>
        /// A null argument is ignored. A formula that is not in the current customer's dataset
        /// yields Guid.Empty. SetSelectedFormulaRow then clears the row and item, and
        /// UpdateDisplayForLoadedFormula returns without raising anything.
        /// </summary>
        public void SetSelectedFormulaItem(CustomerFormulaItem formula)
        {
            if (formula != null)
            {
                // The match is made only against rows already loaded for the current customer. The
                // dataset is not reloaded here.
                List<CustomerFiles.CustomerFormulaViewRow> row = _formulasForCurrentCustomer.CustomerFormulaView.Where(formulaRow => formulaRow.FORMULAID == formula.FormulaID).ToList();
                if (!row.Any())
                {
                    _selectedFormulaID = Guid.Empty;
                }
                else
                {
                    _selectedFormulaID = row.First().FORMULAID;
                }
                SetSelectedFormulaRow();
                UpdateDisplayForLoadedFormula(_selectedFormulaID);
            }
        }

        /// <summary>
        /// Sets the ID only. Customer fields and formulas keep their old values until
        /// LoadCustomerInformationFromDatasource and a formula reload run.
        /// </summary>
        public void SetSelectedCustomerId(ICustomer customer)
        {
            SelectedCustomerID = _dao.GetCustomerIDForCustomer(customer);
        }

        /// <summary>
        /// The order matters: the ID is set first, then the customer fields and formulas are loaded
        /// for that ID, then the first formula in the current sort order is selected. The display
        /// is updated only when the caller asks for it.
        /// </summary>
        public void SetSelectedFilteredCustomer(ICustomer customer, bool loadFormulaToDisplay)
        {
            SelectedCustomerID = _dao.GetCustomerIDForCustomer(customer);
            LoadCustomerInformationFromDatasource();
            ReloadFormulasForCorrectCustomer();
            SelectFirstAvailableFormulaForCurrentCustomer();

            if (loadFormulaToDisplay)
            {
                UpdateDisplayForLoadedFormula(_selectedFormulaID);
            }
        }

        public void SetSelectedFormulaCode(FormulaCodeSearchResult formulaCode)
        {
            if (formulaCode != null)
            {
                // The customer is checked against every stored customer, so an ID that matches no
                // row leaves SelectedCustomerID as Guid.Empty.
                IEnumerable<CustomerFiles.CUSTOMERRow> customers = _dao.GetAllCustomers().Where(c => c.CUSTOMERID == formulaCode.CustomerID);
                SelectedCustomerID = customers.Any() ? customers.First().CUSTOMERID : Guid.Empty;

                // A result without a customer skips the dataset reload and row selection. The
                // formula is still shown by its ID at the end.
                if (!formulaCode.CustomerID.Equals(Guid.Empty))
                {
                    LoadCustomerInformationFromDatasource();
                    ReloadFormulasForCorrectCustomer();
                    List<CustomerFiles.CustomerFormulaViewRow> row = _formulasForCurrentCustomer.CustomerFormulaView.Where(formulaRow => formulaRow.FORMULAID == formulaCode.FormulaID).ToList();

                    if (!row.Any())
                    {
                        _selectedFormulaID = Guid.Empty;
                    }
                    else
                    {
                        _selectedFormulaID = row.First().FORMULAID;
                    }
                    SetSelectedFormulaRow();
                }

                // The ID from the search result is passed, not _selectedFormulaID. The display
                // therefore loads the formula even when it was not found among the customer's
                // rows.
                UpdateDisplayForLoadedFormula(formulaCode.FormulaID);
            }
        }

        public string ColorDescription
        {
            get
            {
                // Returns "" when nothing is selected or the column is DBNull.
                // RowNotInTableException is caught because the held row can be removed from its
                // table when the dataset is refilled.
                if (SelectedFormulaRow == null)
                {
                    return "";
                }
                try
                {
                    return SelectedFormulaRow.IsCOLORDESCNull() ? "" : SelectedFormulaRow.COLORDESC;
                }
                catch (RowNotInTableException)
                {
                    return "";
                }
            }
            set
            {
                // The value is written only to the in-memory row.
                // SaveAllCustomerAndFormulaInformation persists it through _dao.UpdateFormulas.
                if (SelectedFormulaRow != null)
                {
                    SelectedFormulaRow.COLORDESC = value;
                }
            }
        }

        /// <summary>
        /// True whenever a formula row is selected, whether or not its DATETIME column holds a
        /// value.
        /// </summary>
        public bool HasFormulaDateTime()
        {
            return SelectedFormulaRow != null;
        }

        public DateTime FormulaDate
        {
            get 
            {
                if (SelectedFormulaRow == null)
                {
                    return _emptyDateTime;
                }
                try
                {
                    // A typed row throws StrongTypingException when DATETIME is DBNull. Both that
                    // case and a detached row fall back to _emptyDateTime.
                    return SelectedFormulaRow.DATETIME;
                }
                catch (RowNotInTableException)
                {
                    return _emptyDateTime;
                }
                catch (StrongTypingException)
                {
                    return _emptyDateTime;
                }
            }
            set
            {
                if (SelectedFormulaRow != null)
                {
                    SelectedFormulaRow.DATETIME = value;
                }
            }
        }

        public string JobDescription
        {
            get
            {
                if (SelectedFormulaRow == null)
                {
                    return "";
                }
                try
                {
                    // This uses the same null-to-"" and detached-row handling as ColorDescription.
                    return SelectedFormulaRow.IsJOBDESCNull() ? "" : SelectedFormulaRow.JOBDESC;
                }
                catch(RowNotInTableException)
                {
                    return "";
                }
            }
            set
            {
                if (SelectedFormulaRow != null)
                {
                    SelectedFormulaRow.JOBDESC = value;
                }
            }
        }

        public string FormulaCode
        {
            get 
            {
                if (SelectedFormulaRow == null)
                {
                    return "";
                }
                try
                {
                    // FormulaCode follows the same pattern. IsDuplicateFormulaCode reads this
                    // value, so an unselected formula counts as an empty code.
                    return SelectedFormulaRow.IsFORMULACODENull() ? "" : SelectedFormulaRow.FORMULACODE;
                }
                catch(RowNotInTableException)
                {
                    return "";
                }
            }
            set
            {
                if (SelectedFormulaRow != null)
                {
                    SelectedFormulaRow.FORMULACODE = value;
                }
            }
        }

        public ReflectanceSet SelectedFormulaReflectanceSet
        {
            // A selected formula is required: FormulaColorItem returns null when nothing is
            // selected, and this dereference then fails.
            get { return FormulaColorItem.FormulaFormulationInfo.TargetReflectances; }
        }

        public Color SelectedFormulaColor
        {
            // Same precondition as SelectedFormulaReflectanceSet: a formula must be selected.
            get { return FormulaColorItem.ColorCollectionItem.Color; }
        }

        /// <summary>
        /// A read-only view of the selected row's COLORANTFILE. It uses the same empty-string
        /// fallbacks as the other row-backed properties.
        /// </summary>
        public string ColorantFile
        {
            get
            {
                if (SelectedFormulaRow == null)
                {
                    return "";
                }
                try
                {
                    return SelectedFormulaRow.IsCOLORANTFILENull() ? "" : SelectedFormulaRow.COLORANTFILE;
                }
                catch (RowNotInTableException)
                {
                    return "";
                }
            }
        }

        public IFormulaColorItem FormulaColorItem
        {
            get 
            {
                if (SelectedFormulaItem == null)
                {
                    return null;
                }
                // Each read has side effects. It records the formula ID, refreshes
                // _formulaColorItem and may fill the cache, so repeated reads return the same
                // instance until the cache is cleared.
                _formulaId = SelectedFormulaItem.FormulaID;
                // Prefers the item cached for the selected formula and only asks the data source,
                // caching its answer, when none is cached; the database path is then reapplied on
                // every read.
                _formulaColorItem = _formulaColorItemUpdate = _formulaColorItemUpdate ?? _dao.GetFormula(SelectedFormulaItem.FormulaID, _formulasForCurrentCustomer);
                // A database is looked up only when the item has a color collection with a part
                // number. Otherwise the existing NameDatDirectory is left unchanged.
                var database = null != _formulaColorItem.ColorCollectionItem && _formulaColorItem.ColorCollectionItem.PaintDatabasePartNumber != null ? _paintLineFactory.FindDatabaseForID(_formulaColorItem.ColorCollectionItem.PaintDatabasePartNumber) : null;

                if (database != null)
                {
                    _formulaColorItem.Delimiters.NameDatDirectory = database.Path;
                }

                return _formulaColorItem;
            } 
        }

        /// <summary>
        /// An empty sort order or Strings.DateTime lists the newest formulas first. The other
        /// recognised orders sort ascending on their column. An unrecognised order returns null,
        /// and callers must handle that.
        /// </summary>
        private IEnumerable<CustomerFiles.CustomerFormulaViewRow> GetSortedList()
        {
            IEnumerable<CustomerFiles.CustomerFormulaViewRow> sorted = null;

            if (string.IsNullOrEmpty(FormulaSortOrder) || FormulaSortOrder.Equals(Strings.DateTime))
            {
                sorted = from formula in _formulasForCurrentCustomer.CustomerFormulaView orderby formula.DATETIME descending select formula;
            }
            else if (FormulaSortOrder.Equals(Strings.ColorDesc))
            {
                sorted = from formula in _formulasForCurrentCustomer.CustomerFormulaView orderby formula.COLORDESC select formula;
            }
            else if (FormulaSortOrder.Equals(Strings.ColorName))
            {
                sorted = from formula in _formulasForCurrentCustomer.CustomerFormulaView orderby formula.COLORNAME select formula;
            }
            else if (FormulaSortOrder.Equals(Strings.ColorNumber))
            {
                sorted = from formula in _formulasForCurrentCustomer.CustomerFormulaView orderby formula.COLORNUMBER select formula;
            }
            else if (FormulaSortOrder.Equals(Strings.FormulaCode))
            {
                sorted = from formula in _formulasForCurrentCustomer.CustomerFormulaView orderby formula.FORMULACODE select formula;
            }
            else if (FormulaSortOrder.Equals(Strings.JobDescription))
            {
                sorted = from formula in _formulasForCurrentCustomer.CustomerFormulaView orderby formula.JOBDESC select formula;
            }

            return sorted;
        }

        /// <summary>
        /// With no customer selected the list is empty. The rows come from the dataset as last
        /// loaded, so callers reload it first when they need fresh data.
        /// </summary>
        public List<CustomerFormulaItem> GetFormulaItemsForCustomer(bool reloadNeededAfterSave)
        {
            var formulaItems = new List<CustomerFormulaItem>();

            if (SelectedCustomerID == Guid.Empty)
            {
                return formulaItems;
            }

            // Formulas without a value for the sort field are listed after the others.
            IEnumerable<CustomerFiles.CustomerFormulaViewRow> sorted = GetSortedList();

            // Holds the rows whose sort label is empty, and they are added after the sorted ones.
            // Example: sorting by FormulaCode with codes "B", "" and "A" sorts to "", "A", "B",
            // and the method returns A, B, then the empty one.
            var stringEmptyList = new List<CustomerFormulaItem>();
            if (sorted != null)
            {
                foreach (CustomerFiles.CustomerFormulaViewRow formulaView in sorted)
                {
                    // DBNull text columns become "", so the item never carries a null description,
                    // job, code or notes.
                    string colorDesc = "";
                    if (!formulaView.IsCOLORDESCNull())
                    {
                         colorDesc += formulaView.COLORDESC;
                    }
                    string jobDesc = "";
                    if (!formulaView.IsJOBDESCNull())
                    {
                        jobDesc = formulaView.JOBDESC;
                    }
                    string formulaCode = "";
                    if (!formulaView.IsFORMULACODENull())
                    {
                        formulaCode = formulaView.FORMULACODE;
                    }
                    string notes = "";
                    if (!formulaView.IsNOTESNull())
                    {
                        notes = formulaView.NOTES;
                    }

                    // The swatch color comes from the first dataset row that shares this row's
                    // COLORID. CreateFormulaRGB describes the fallbacks.
                    Color color = CreateFormulaRGB(formulaView);

                    bool invalidSortLabel = false;
                    // Only ColorDesc, FormulaCode and JobDescription orders move empty labels to
                    // the end. Date, ColorName and ColorNumber orders keep their sorted position.
                    if (!string.IsNullOrEmpty(FormulaSortOrder) && !FormulaSortOrder.Equals(Strings.DateTime))
                    {
                        if (FormulaSortOrder.Equals(Strings.ColorDesc))
                        {
                            invalidSortLabel = string.IsNullOrEmpty(colorDesc);
                        }
                        else if (FormulaSortOrder.Equals(Strings.FormulaCode))
                        {
                            invalidSortLabel = string.IsNullOrEmpty(formulaCode);
                        }
                        else if (FormulaSortOrder.Equals(Strings.JobDescription))
                        {
                            invalidSortLabel = string.IsNullOrEmpty(jobDesc);
                        }
                    }

                    if (invalidSortLabel)
                    {
                        stringEmptyList.Add(new CustomerFormulaItem(formulaView.COLORNAME,
                                                                    colorDesc,
                                                                    jobDesc, formulaCode,
                                                                    notes,
                                                                    formulaView.FORMULAID,
                                                                    formulaView.COLORNUMBER, formulaView.DATETIME,
                                                                   ColorUtils.ToSolidColorBrush(color)));
                    }
                    else
                    {
                        formulaItems.Add(new CustomerFormulaItem(formulaView.COLORNAME,
                                                                    colorDesc,
                                                                    jobDesc, formulaCode,
                                                                    notes,
                                                                    formulaView.FORMULAID,
                                                                    formulaView.COLORNUMBER, formulaView.DATETIME,
                                                                   ColorUtils.ToSolidColorBrush(color)));
                    }
                }
            }
            // The empty-label items keep their relative sorted order when they are appended.
            formulaItems.AddRange(stringEmptyList);

            return formulaItems;
        }

        public bool IsDatabaseInstalled
        {
            get
            {
                // A selected formula item is required. The dao is asked each time, and the answer
                // is not cached.
                return _dao.IsSavedDatabaseInstalledForFormula(SelectedFormulaItem.FormulaID);
            }
        }

        public IEnumerable<Guid> LinkedCapsureFandecks
        {
            get
            {
                // A new empty list is returned on each read.
                return new List<Guid>();
            }
        }

        /// <summary>
        /// Notes uses the same row-backed pattern as ColorDescription: "" when nothing is selected,
        /// the column is DBNull or the row is detached, and setters write only to memory.
        /// </summary>
        public string Notes
        {
            get 
            {
                if (SelectedFormulaRow == null)
                {
                    return "";
                }
                try
                {
                    return SelectedFormulaRow.IsNOTESNull() ? "" : SelectedFormulaRow.NOTES;
                }
                catch (RowNotInTableException)
                {
                    return "";
                }           
            }
            set
            {
                if (SelectedFormulaRow != null)
                {
                    SelectedFormulaRow.NOTES = value;
                }
            }
        }

        /// <summary>
        /// These customer fields are working copies. LoadCustomerInformationFromDatasource fills
        /// them from the customer row, and SaveCustomerInformationToDatasource writes them back.
        /// </summary>
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string PhoneNumber { get; set; }
        public string CityStateZip { get; set; }
        public string StreetAddress { get; set; }
        public string EmailAddress { get; set; }
        public bool IsContractor { get; set; }

        /// <summary>
        /// Each field is compared with the current stored row, fetched again from the dao on every
        /// access, and the first difference returns true. DBNull columns count as "" and a DBNull
        /// contractor flag counts as false, matching how LoadCustomerInformationFromDatasource
        /// fills the fields.
        /// </summary>
        public bool HasCustomerInfoChanged
        {
            get
            {
                if (!FirstName.Equals(SelectedCustomerRow.FIRSTNAME))
                {
                    return true;
                }
                if (!LastName.Equals(SelectedCustomerRow.IsLASTNAMENull() ? "" : SelectedCustomerRow.LASTNAME))
                {
                    return true;
                }
                if (!StreetAddress.Equals(SelectedCustomerRow.IsSTREETNull() ? "" : SelectedCustomerRow.STREET))
                {
                    return true;
                }
                if (!PhoneNumber.Equals(SelectedCustomerRow.IsPHONENUMBERNull() ? "" : SelectedCustomerRow.PHONENUMBER))
                {
                    return true;
                }
                if (!CityStateZip.Equals(SelectedCustomerRow.IsCITYSTATEZIPNull() ? "" : SelectedCustomerRow.CITYSTATEZIP))
                {
                    return true;
                }
                if (!EmailAddress.Equals(SelectedCustomerRow.IsEMAILNull() ? "" : SelectedCustomerRow.EMAIL))
                {
                    return true;
                }
                if (!IsContractor.Equals(!SelectedCustomerRow.IsCONTRACTORNull() && SelectedCustomerRow.CONTRACTOR))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// DBNull columns count as "" here, the same as in the property getters. A
        /// RowNotInTableException from a detached row ends the checks and reports no change.
        /// </summary>
        public bool HasFormulaInfoChanged
        {
            get
            {
                try
                {
                    if (!ColorDescription.Equals(SelectedFormulaRow.IsCOLORDESCNull() ? "" : SelectedFormulaRow.COLORDESC))
                    {
                        return true;
                    }
                    if (!JobDescription.Equals(SelectedFormulaRow.IsJOBDESCNull() ? "" : SelectedFormulaRow.JOBDESC))
                    {
                        return true;
                    }
                    if (!FormulaCode.Equals(SelectedFormulaRow.IsFORMULACODENull() ? "" : SelectedFormulaRow.FORMULACODE))
                    {
                        return true;
                    }
                    if (!Notes.Equals(SelectedFormulaRow.IsNOTESNull() ? "" : SelectedFormulaRow.NOTES))
                    {
                        return true;
                    }                    
                }
                catch (RowNotInTableException)
                {
                    // Exception thrown when loaded when nothing is selected in an empty or null list.
                }
                return false;
            }
        }

        public string FormulaSortOrder { get; set; }

        /// <summary>
        /// The fields are reset first, so a customer with DBNull columns shows blanks rather than
        /// values left over from the previous customer. With no matching customer row, every field
        /// stays blank.
        /// </summary>
        public void LoadCustomerInformationFromDatasource()
        {
            ResetCustomerInformation();

            CustomerFiles.CUSTOMERRow customerRow = SelectedCustomerRow;

            if (customerRow == null)
            {
                return;
            }

            if (!customerRow.IsLASTNAMENull())
            {
                LastName = customerRow.LASTNAME;
            }
            if (!customerRow.IsPHONENUMBERNull())
            {
                PhoneNumber = customerRow.PHONENUMBER;
            }
            // FIRSTNAME is read without a null check, unlike the other columns.
            FirstName = customerRow.FIRSTNAME;
            if (!customerRow.IsCONTRACTORNull())
            {
                IsContractor = customerRow.CONTRACTOR;
            }
            if (!customerRow.IsSTREETNull())
            {
                StreetAddress = customerRow.STREET;
            }
            if (!customerRow.IsCITYSTATEZIPNull())
            {
                CityStateZip = customerRow.CITYSTATEZIP;
            }
            if (!customerRow.IsEMAILNull())
            {
                EmailAddress = customerRow.EMAIL;
            }
        }

        /// <summary>
        /// Field values are copied into the customer row before UpdateCustomers commits them. The
        /// selected formula row, which holds any edits made through the formula properties, is then
        /// committed.
        /// </summary>
        public void SaveAllCustomerAndFormulaInformation()
        {
            SaveCustomerInformationToDatasource();
            _dao.UpdateCustomers();
            _dao.UpdateFormulas(SelectedFormulaRow);
        }

        public void SaveCustomerInformation()
        {
            SaveCustomerInformationToDatasource();
            _dao.UpdateCustomers();
        }

        /// <summary>
        /// After a delete, the dataset is reloaded and the first formula in sort order becomes the
        /// selection. Nothing happens when no formula is selected.
        /// </summary>
        public void DeleteCurrentFormula()
        {
            if (_selectedFormulaID != Guid.Empty)
            {
                _dao.DeleteFormula(_selectedFormulaID);
                ReloadFormulasForCorrectCustomer();
                SelectFirstAvailableFormulaForCurrentCustomer();
            }
        }

        /// <summary>
        /// Matching is case-insensitive prefix matching on last name, first name and phone, and
        /// null arguments become "", which matches everything. Example: lastName "ab" with null
        /// first name and phone returns every customer whose last name starts with "Ab" in any
        /// case, ordered by last name.
        /// </summary>
        public IList<ICustomer> FindCustomers(string firstName, string lastName, string phoneNumber)
        {
            return _dao.GetAllCustomers()
                .Where(c => c.LASTNAME.ToLower().StartsWith(StringUtils.EmptyStringIfNull(lastName).ToLower()) &&
                            c.FIRSTNAME.ToLower().StartsWith(StringUtils.EmptyStringIfNull(firstName).ToLower()) &&
                            GetPhoneNumberForCustomerRow(c).ToLower().StartsWith(StringUtils.EmptyStringIfNull(phoneNumber).ToLower()))
                .OrderBy(c => c.LASTNAME)
                .Select(customerRow => new Customer(customerRow.LASTNAME, customerRow.FIRSTNAME, GetPhoneNumberForCustomerRow(customerRow), customerRow.CUSTOMERID) as ICustomer)
                .ToList();
        }

        /// <summary>
        /// A DBNull phone column becomes "", so StartsWith in FindCustomers works on every row.
        /// </summary>
        private static string GetPhoneNumberForCustomerRow(CustomerFiles.CUSTOMERRow customerRow)
        {
            if (customerRow.IsPHONENUMBERNull())
            {
                return "";
            }
            return customerRow.PHONENUMBER;
        }

        public IList<FormulaCodeSearchResult> FindMatchingFormulaCodes(string formulaCode)
        {
            return _dao.GetAllFormulasWithFormulaCode(formulaCode);
        }

        /// <summary>
        /// Set only by SetSelectedFormulaItem() and by SetSelectedFormulaRow when it clears the
        /// selection. FormulaColorItem, Colorants and IsDatabaseInstalled all depend on it.
        /// </summary>
        public CustomerFormulaItem SelectedFormulaItem
        {
            get 
            { 
                return _selectedFormulaItem; 
            }
            private set 
            { 
                _selectedFormulaItem = value; 
            }
        }
      
        /// <summary>
        /// The list item is rebuilt from the selected row, with the same null-to-"" conversion and
        /// swatch color as GetFormulaItemsForCustomer. With no row selected it returns without
        /// changing SelectedFormulaItem.
        /// </summary>
        private void SetSelectedFormulaItem()
        {
            CustomerFiles.CustomerFormulaViewRow formulaRow = SelectedFormulaRow;

            if (formulaRow == null)
            {
                return;
            }
            string colorDesc = "";

            if (!formulaRow.IsCOLORDESCNull())
            {
                colorDesc += formulaRow.COLORDESC;
            }

            string jobDesc = "";

            if (!formulaRow.IsJOBDESCNull())
            {
                jobDesc = formulaRow.JOBDESC;
            }

            string formulaCode = "";

            if (!formulaRow.IsFORMULACODENull())
            {
                formulaCode = formulaRow.FORMULACODE;
            }

            string notes = "";

            if (!formulaRow.IsNOTESNull())
            {
                notes = formulaRow.NOTES;
            }

            Color colorRGB = CreateFormulaRGB(formulaRow);
            SelectedFormulaItem = new CustomerFormulaItem(formulaRow.COLORNAME,
                                                                    colorDesc,
                                                                    jobDesc, formulaCode,
                                                                    notes,
                                                                    formulaRow.FORMULAID,
                                                                    formulaRow.COLORNUMBER, formulaRow.DATETIME,
                                                                   ColorUtils.ToSolidColorBrush(colorRGB));
        }

        public void OnCloseCustomerFiles()
        {
            _noviceLoader.OnCustomerFilesClosed();
        }

        /// <summary>
        /// The new customer becomes the selection, and its fields are loaded back from the stored
        /// row. The returned Customer is built from the arguments and the new ID.
        /// </summary>
        public ICustomer SaveNewCustomer(string firstName, string lastName, string phoneNumber)
        {
            SelectedCustomerID = _dao.AddNewCustomer(lastName, firstName, phoneNumber).CUSTOMERID;
            LoadCustomerInformationFromDatasource();
            return new Customer(lastName, firstName, phoneNumber, SelectedCustomerID);
        }

        /// <summary>
        /// The item must carry a customer-file formula ID, because only stored formulas can be
        /// updated. After the update the dataset is reloaded and the row re-resolved before
        /// listeners receive the same item.
        /// </summary>
        public void UpdateFormulaToDatabase(IFormulaColorItem formulaColorItem)
        {
            if (formulaColorItem == null)
            {
                throw new ArgumentNullException("formulaColorItem");
            }
            if (formulaColorItem.CustomerFileFormulaID == Guid.Empty)
            {
                throw new ArgumentException("FormulaColorItem should be from the database", "formulaColorItem");
            }
            
            _dao.UpdateFormulaFor(formulaColorItem);
            ReloadFormulasForCorrectCustomer();
            SetSelectedFormulaRow();
            if (FormulaChanged != null)
            {
                FormulaChanged(formulaColorItem);
            }


        }
        
        /// <summary>
        /// Deletes by the search result's ID, then reloads only the customer fields. The formula
        /// dataset keeps its rows until the next reload.
        /// </summary>
        public void DeleteFormulaCode(FormulaCodeSearchResult selectedFormulaCode)
        {
            if (selectedFormulaCode != null)
            {
                _dao.DeleteFormula(selectedFormulaCode.FormulaID);
                LoadCustomerInformationFromDatasource();
            }
        }

        /// <summary>
        /// An empty code is never a duplicate. Otherwise any row from FindFormulaCodesLike with a
        /// non-empty code makes this return true.
        /// </summary>
        public bool IsDuplicateFormulaCode()
        {
            if (string.IsNullOrEmpty(FormulaCode))
            {
                return false;
            }
            CustomerFiles.FORMULADataTable formulas = _dao.FindFormulaCodesLike(FormulaCode);

            return formulas != null && formulas.Count(formCode => !string.IsNullOrEmpty(formCode.FORMULACODE)) > 0;
        }

        public bool IsCorrectionAllowed()
        {
            return _settingsWrapper.AllowCorrectFormulas;
        }

        public bool IsEditFormulaAllowed()
        {
            return _settingsWrapper.AllowEditFormulas;
        }

        /// <summary>
        /// The pigments of the cached color item are replaced in place, in the same order, so
        /// FormulaColorItem returns the edited quantities. Listeners then receive the argument
        /// item, not the cached one.
        /// </summary>
        public void UpdateFormulaToEdited(IFormulaColorItem formulaColorItem)
        {
            FormulaColorItem.PigmentQuantityList.Clear();
            foreach (var pigmentQuantity in formulaColorItem.PigmentQuantityList)
            {
                FormulaColorItem.PigmentQuantityList.Add(pigmentQuantity);
            }
            if (FormulaChanged != null)
            {
                FormulaChanged(formulaColorItem);
            }          
        }

        public Guid SelectedCustomerID { get; set; }

        /// <summary>
        /// Does nothing without a selected customer. Colorants are added to the customer database
        /// only when the paint database, colorant set part number and version are all known, but
        /// the formula is added in every case.
        /// </summary>
        public void AddCurrentFormulaToCurrentCustomer()
        {
            if (SelectedCustomerID == Guid.Empty)
            {
                return;
            }

            IDatabase database = _paintLineFactory.FindDatabaseForID(_selectedFormula.PaintLinePartNumber);
            string colorantSetPartNumber = _selectedFormula.PartNumber;
            string colorantSetVersion = _selectedFormula.Version;

            if (database != null && colorantSetPartNumber != null && colorantSetVersion != null)
            {
                var colorants = _galsaRio.GetColorantsForDatabase(database);
                _dao.AddColorantsToDatabase(colorants, _selectedFormula.ColorCollectionPartNumber, colorants, colorantSetPartNumber, colorantSetVersion);
            }

            _selectedFormula.FormulaCode = ""; // Do not save the formula code from the last formula
            _selectedFormulaID = _dao.AddFormula(_selectedFormula.DisplayedFormulaColorItem, _selectedFormula, SelectedCustomerID, false, colorantSetPartNumber, colorantSetVersion).FORMULAID;
            SetSelectedFormulaRow();
            // Recording this ID as the launched formula means that showing any other formula later
            // passes IsBreadCrumbReloadNecessary.
            _launchedFormulaID = _selectedFormulaID;
            FireFormulaDaoIDsChanged(SelectedCustomerID, _selectedFormulaID);
        }

        /// <summary>
        /// The handler is copied to a local first, so a handler removed after the null check cannot
        /// cause a null call.
        /// </summary>
        private void FireFormulaDaoIDsChanged(Guid customerID, Guid formulaID)
        {
            var changed = FormulaCustomerDaoDetailsChanged;
            if (changed != null)
            {
                changed(customerID, formulaID);
            }
        }

        /// <summary>
        /// A selected formula row and a stored customer row are required. The new formula is built
        /// from the selected formula with the generated pigments, tagged with Strings.Correction,
        /// and then becomes the selection.
        /// </summary>
        public void AddGeneratedFormulaItemToCustomer(IGeneratedFormulaItem generatedFormulaItem)
        {
            _selectedFormulaID = _dao.AddNewFormulaBasedOnFormulaWithPigments(SelectedFormulaRow.FORMULAID, generatedFormulaItem.PigmentQuantityList, SelectedCustomerRow.CUSTOMERID, _formulasForCurrentCustomer, Strings.Correction).FORMULAID;
            SetSelectedFormulaRow();
            FireFormulaDaoIDsChanged(SelectedCustomerID, _selectedFormulaID);
        }

        public ISelectedFormula SelectedFormula
        {
            get { return _selectedFormula; }
        }

        /// <summary>
        /// Correctable means that a color item with a color collection exists and its paint
        /// database part number is not empty.
        /// </summary>
        public bool IsSelectedFormulaCorrectable
        {
            get
            {
                if (FormulaColorItem == null)
                {
                    return false;
                }
                if (FormulaColorItem.ColorCollectionItem == null)
                {
                    return false;
                }
                if (FormulaColorItem.ColorCollectionItem.PaintDatabasePartNumber.IsEmpty())
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Each step guards the next dereference, so a missing item, formulation info or
        /// reflectance set yields false rather than an exception.
        /// </summary>
        public bool DoesFormulaHaveReflectance
        {
            get
            {
                if (FormulaColorItem == null)
                {
                    return false;
                }
                if (FormulaColorItem.FormulaFormulationInfo == null)
                {
                    return false;
                }
                if (FormulaColorItem.FormulaFormulationInfo.TargetReflectances == null)
                {
                    return false;
                }
                if (FormulaColorItem.FormulaFormulationInfo.TargetReflectances.IsEmpty())
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// True only when the formula has target reflectances and the chosen instrument's geometry
        /// fits: sphere instruments need a sphere database or a sphere geometry, other instruments need
        /// a 0/45 database or Geometry045.
        /// </summary>
        public bool DoesFormulaGeometryMatch
        {
            get 
            {
                if (!DoesFormulaHaveReflectance)
                {
                    return false;
                }

                // The instrument setting is a stored string. An unparsable value also yields
                // false.
                if (Strings.None.Equals(Properties.Settings.Default.CURRENTLY_SELECTED_INSTRUMENT))
                {
                    return false; // No instrument connected, don't enable for correction.
                }

                InstrumentType instrument;
                if (!Enum.TryParse(Properties.Settings.Default.CURRENTLY_SELECTED_INSTRUMENT, out instrument))
                {
                    return false;
                }

                bool isInstrumentSphere = InstrumentDriverManager.IsInstrumentSphere(instrument);

                // Reading FormulaColorItem here also refreshes the _formulaColorItem field that
                // the checks below use, so this line must come first.
                IFormulaColorItem formulaColorItem = FormulaColorItem;
                if (formulaColorItem == null)
                {
                    return false;
                }

                IDatabase selectedDatabase = null;
                if (isInstrumentSphere)
                {
                    // When the formula names a paint database, that database decides the result.
                    // The reflectance geometry is checked only when the formula names no database.
                    if (null != _formulaColorItem.ColorCollectionItem && _formulaColorItem.ColorCollectionItem.PaintDatabasePartNumber != null)
                    {
                        selectedDatabase = _paintLineFactory.FindDatabaseForID(_formulaColorItem.ColorCollectionItem.PaintDatabasePartNumber);
                        return selectedDatabase != null && (selectedDatabase.IsAlraLioSphereDatabase || selectedDatabase.IsColorgenSphereDatabase);
                    }
                    return (formulaColorItem.FormulaFormulationInfo.TargetReflectances.IsGeometrySupported(EGeometry.GeometrySphereIncluded) || formulaColorItem.FormulaFormulationInfo.TargetReflectances.IsGeometrySupported(EGeometry.GeometrySphereColorgen));
                } 

                // This check tests for an empty part number as well as null, while the sphere
                // branch tests only for null, so an empty part number reaches the geometry check
                // here.
                if (null != _formulaColorItem.ColorCollectionItem && !string.IsNullOrEmpty(_formulaColorItem.ColorCollectionItem.PaintDatabasePartNumber))
                {
                    selectedDatabase = _paintLineFactory.FindDatabaseForID(_formulaColorItem.ColorCollectionItem.PaintDatabasePartNumber);
                    return selectedDatabase != null && selectedDatabase.IsAlraLio045Database;
                }

                return formulaColorItem.FormulaFormulationInfo.TargetReflectances.IsGeometrySupported(EGeometry.Geometry045);
               
            }
        }

        /// <summary>
        /// Same precondition as the other FormulaColorItem-backed getters: a formula must be
        /// selected.
        /// </summary>
        public EMelbezaIlluminant Illuminant
        {
            get { return FormulaColorItem.FormulaFormulationInfo.Illuminant; }
        }

        /// <summary>
        /// Entering navigation mode clears all selection state, the same way construction does.
        /// </summary>
        public void InitializeNavigationMode()
        {
            ResetModel();
        }

        public string Name
        {
            get { throw new NotSupportedException(); }
        }

        public string Path
        {
            get { throw new NotSupportedException(); }
        }

        public string MDFPath
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The selected formula's database part number. A formula row must be selected.
        /// </summary>
        public string Part
        {
            get { return SelectedFormulaRow.DATABASEPARTNUMBER; }
        }

        public string Version
        {
            get { throw new NotSupportedException(); }
        }

        public EDatabaseType Type
        {
            get { throw new NotSupportedException(); }
        }

        public Action ResetFormulaViewCanSize { get; set; }

        /// <summary>
        /// Returns true when StringUtils.AnyFound finds part prefixed with "cf", "cfl" or "cfh" in
        /// Part, checked in that order.
        /// </summary>
        public bool IsDatabaseTypeOfPart(string part)
        {
            if (StringUtils.AnyFound(Part, "cf" + part)) { return true; }
            if (StringUtils.AnyFound(Part, "cfl" + part)) { return true; }
            if (StringUtils.AnyFound(Part, "cfh" + part)) { return true; }
            return false;
        }

        public bool IsAlraLio045Database
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsAlraLioSphereDatabase
        {
            get { throw new NotSupportedException(); }
        }

        public bool IsColorgenSphereDatabase
        {
            get { throw new NotSupportedException(); }
        }     

        public bool HasLinkedDatabases
        {
            get { throw new NotSupportedException(); }
        }

        public List<string> LinkedDatabasePartNumbers
        {
            get { throw new NotSupportedException(); }
        }

        public List<IColorant> Colorants
        {
            // Colorants are fetched from the dao for the selected formula item on each read, and
            // the list is not cached.
            get { return _dao.GetColorantsForFormula(SelectedFormulaItem.FormulaID); }
        }

        public EGeometry Geometry
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public bool IsDatabaseFormulation
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public string ColorantSetName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// With no customer selected the dataset keeps its current rows, so lookups still see the
        /// last customer's formulas or nothing after ResetModel.
        /// </summary>
        private void ReloadFormulasForCorrectCustomer()
        {
            if (SelectedCustomerID != Guid.Empty)
            {
                _dao.GetFormulasForCustomer(SelectedCustomerID, _formulasForCurrentCustomer);
            }
        }

        private CustomerFiles.CustomerFormulaViewRow PreviouslySelectedFormulaRow { get; set; }

        /// <summary>
        /// Guid.Empty clears both the row and the item. Otherwise the ID is looked up in the loaded
        /// rows, with one reload if it is missing, and the list item is rebuilt from the row that
        /// is found.
        /// </summary>
        private void SetSelectedFormulaRow()
        {
            if (_selectedFormulaID.Equals(Guid.Empty))
            {
                SelectedFormulaRow = null;
                SelectedFormulaItem = null;
                return;
            }

            // A customer's formulas are loaded into a separate dataset that is discarded after the
            // call, so _formulasForCurrentCustomer is not changed here.
            if (!PreviouslySelectedCustomerID.Equals(Guid.Empty))
            {
                var originalFormulaSet = new CustomerFiles();
                _dao.GetFormulasForCustomer(PreviouslySelectedCustomerID, originalFormulaSet);
            }

            List<CustomerFiles.CustomerFormulaViewRow> row = _formulasForCurrentCustomer.CustomerFormulaView.Where(formulaRow => formulaRow.FORMULAID == _selectedFormulaID).ToList();
            
            // If the formula id is stale, retrieve the most recently updated data from the database.
            if (!row.Any())
            {
                // After the reload, a formula that is found has its color item fetched and
                // announced right away. A formula that is still missing leaves the row null and
                // raises nothing.
                ReloadFormulasForCorrectCustomer();
                row = _formulasForCurrentCustomer.CustomerFormulaView.Where(formulaRow => formulaRow.FORMULAID == _selectedFormulaID).ToList();
                SelectedFormulaRow = row.Any() ? row.First() : null;
                if (SelectedFormulaRow != null)
                {
                    PreviouslySelectedCustomerID = SelectedFormulaRow.CUSTOMERID;
                    _formulaColorItemUpdate = _dao.GetFormula(SelectedFormulaRow.FORMULAID, _formulasForCurrentCustomer);
                    _formulaColorItem = _formulaColorItemUpdate;
                    _selectedFormulaID = row.First().FORMULAID;
                    if (FormulaChanged != null)
                    {
                        FormulaChanged(_formulaColorItemUpdate);
                    }
                }
            }
            else
            {
                SelectedFormulaRow = row.Any() ? row.First() : null;
                if (SelectedFormulaRow != null)
                {
                    PreviouslySelectedCustomerID = SelectedFormulaRow.CUSTOMERID;
                    // The cached color item is kept only while the selection stays on the same
                    // formula. Switching formulas clears it, so the next FormulaColorItem read
                    // fetches the new formula from the dao.
                    if (SelectedFormulaItem == null || SelectedFormulaItem.FormulaID != _selectedFormulaID)
                    {
                        _formulaColorItemUpdate = null;
                    }
                }
            }
            SetSelectedFormulaItem();
        }

        /// <summary>
        /// Private so that only SetSelectedFormulaRow and the properties built on it change which
        /// row is selected.
        /// </summary>
        private CustomerFiles.CustomerFormulaViewRow SelectedFormulaRow
        {
            get { return _selectedFormulaRow; }
            set { _selectedFormulaRow = value; }
        }

        /// <summary>
        /// The novice loader is told before subscribers are, so it has already reacted when the
        /// event handlers run.
        /// </summary>
        public void OnCustomerFilesFormulaChanged()
        {
            _noviceLoader.OnCustomerFilesFormulaChanged();
            GenericEventHandlerHelper.FireEvent(CustomerFilesSelectedFormulaChanged);
        }

        /// <summary>
        /// The formula is fetched into both caches, its database directory is set, the breadcrumb
        /// update runs if needed, and FormulaChanged is raised. A formula without a color
        /// collection stops after caching and raises nothing.
        /// </summary>
        private void UpdateDisplayForLoadedFormula(Guid formulaID)
        {
            if (formulaID == Guid.Empty)
            {
                return;
            }

            // The formula is read against the current customer's dataset, and both cache fields
            // point to the same new item.
            _formulaColorItemUpdate = _dao.GetFormula(formulaID, _formulasForCurrentCustomer);
            _formulaColorItem = _formulaColorItemUpdate;

            if (null == _formulaColorItemUpdate.ColorCollectionItem)
            {
                return;
            }

            if (_formulaColorItemUpdate.ColorCollectionItem.PaintDatabasePartNumber != null)
            {
                IDatabase database = _paintLineFactory.FindDatabaseForID(_formulaColorItemUpdate.ColorCollectionItem.PaintDatabasePartNumber);

                if (database != null)
                {
                    _formulaColorItemUpdate.Delimiters.NameDatDirectory = database.Path;
                }
            }

            // Formula results and the novice loader are updated only when a launched formula
            // exists and a different formula is being shown.
            if (IsBreadCrumbReloadNecessary(formulaID))
            {
                _formulaResultsModel.OnFormulaResultsUpdated(new List<IFormulaColorItem>() { _formulaColorItemUpdate });
                _noviceLoader.OnCustomerFileLoaded(_formulaColorItemUpdate);
                OnCustomerFilesFormulaChanged();
            }

            if (FormulaChanged != null)
            {
                FormulaChanged(_formulaColorItemUpdate);
            }
        }

        /// <summary>
        /// Example: after launching formula A, showing B returns true and showing A again returns
        /// false. With nothing launched it always returns false.
        /// </summary>
        private bool IsBreadCrumbReloadNecessary(Guid selectedFormulaID)
        {
            return (_launchedFormulaID != Guid.Empty && selectedFormulaID != _launchedFormulaID);
        }

        /// <summary>
        /// Returns black when the first row with this COLORID has any DBNull channel, and
        /// Color.Empty when a channel is negative or Color.FromArgb rejects a value. Example: R=300
        /// makes FromArgb throw ArgumentException, so the result is Color.Empty. Only the first
        /// matching row is examined, because every path breaks out of the loop.
        /// </summary>
        private Color CreateFormulaRGB(CustomerFiles.CustomerFormulaViewRow formulaRow)
        {
            Color color = Color.Black;

            foreach (var colorRec in _formulasForCurrentCustomer.CustomerFormulaView.Where(colorRec => colorRec.COLORID == formulaRow.COLORID))
            {
                if (colorRec.IsRNull() || colorRec.IsBNull() || colorRec.IsGNull())
                {
                    break;
                }
                try
                {
                    if (colorRec.R < 0 || colorRec.G < 0 || colorRec.B < 0)
                    {
                        color = Color.Empty;
                    }
                    else
                    {
                        color = Color.FromArgb(colorRec.R, colorRec.G, colorRec.B);
                    }
                    break;
                }
                catch (Exception)
                {
                    color = Color.Empty;
                    break;
                }
            }
            return color;
        }

        /// <summary>
        /// Every working field is copied over the stored row, so blank fields overwrite the stored
        /// values with "". A stored customer must be selected.
        /// </summary>
        private void SaveCustomerInformationToDatasource()
        {
            CustomerFiles.CUSTOMERRow customerRow = SelectedCustomerRow;

            customerRow.LASTNAME = LastName;
            customerRow.FIRSTNAME = FirstName;
            customerRow.PHONENUMBER = PhoneNumber;
            customerRow.STREET = StreetAddress;
            customerRow.CITYSTATEZIP = CityStateZip;
            customerRow.EMAIL = EmailAddress;
            customerRow.CONTRACTOR = IsContractor;
        }

        /// <summary>
        /// Each read asks the dao for the row, so the result always reflects the current
        /// SelectedCustomerID.
        /// </summary>
        private CustomerFiles.CUSTOMERRow SelectedCustomerRow
        {
            get 
            {
                return _dao.GetCustomerForCustomerID(SelectedCustomerID);
            }
        }

        /// <summary>
        /// Strings are set to "" rather than null, so the Equals calls in HasCustomerInfoChanged
        /// have a value to work on.
        /// </summary>
        private void ResetCustomerInformation()
        {
            LastName = "";
            FirstName = "";
            PhoneNumber = "";
            CityStateZip = "";
            StreetAddress = "";
            EmailAddress = "";
            IsContractor = false;
        }

        /// <summary>
        /// The first formula in the current sort order is selected after GetFormula confirms it can
        /// be loaded. If that load throws, a warning is logged and the previous selection is left
        /// as it was.
        /// </summary>
        private void SelectFirstAvailableFormulaForCurrentCustomer()
        {
            IEnumerable<CustomerFiles.CustomerFormulaViewRow> sortedRows = GetSortedList();

            if (_formulasForCurrentCustomer.CustomerFormulaView.Count > 0)
            {
                CustomerFiles.CustomerFormulaViewRow formula = sortedRows.FirstOrDefault();

                if (formula != null)
                {
                    try
                    {
                        _dao.GetFormula(formula.FORMULAID, _formulasForCurrentCustomer);
                        _selectedFormulaID = formula.FORMULAID;
                        SetSelectedFormulaRow();
                    }
                    catch (Exception ex)
                    {
                        Log.Warn("Formula not found.", ex);
                    }
                }
            }
        }

        /// <summary>
        /// The dataset and IDs are cleared first, so SetSelectedFormulaRow sees Guid.Empty and
        /// clears the row and item. The customer fields are then blanked and Reload is raised to
        /// listeners.
        /// </summary>
        private void ResetModel()
        {
            _formulasForCurrentCustomer.Clear();
            SelectedCustomerID = Guid.Empty;
            _selectedFormulaID = Guid.Empty;
            _launchedFormulaID = Guid.Empty;
            SetSelectedFormulaRow();
            ResetCustomerInformation();
            GenericEventHandlerHelper.FireEvent(Reload);
        }

        /// <summary>
        /// Only forwards the request to the novice loader. This model's state is not changed.
        /// </summary>
        public void CheckForReturnToHome()
        {
            _noviceLoader.CheckForReturnToHomeOnClose();
        }
    }
}
