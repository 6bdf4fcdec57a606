/*
 * Drives a step-by-step manual entry wizard: the view model mirrors an IManualEntryModel into
 * bindable lists, texts and panel flags, and sends user input back into that model. Whenever the
 * model raises Reload or RefreshView, the category list is rebuilt, the selection is synced from
 * the model's current index, and one of three panels is shown: formula editor, custom options, or
 * a choice menu for the current category. Property setters forward edits straight to the model,
 * while two guard flags and direct backing-field writes keep rebuilds from feeding values back. A
 * WPF validation rule for integer pigment amounts below a maximum is declared alongside.
 */
using System;
using System.Linq;
using SoldaTix;
using SoldaTix.MVVM;

using SoldaTix.Utility;
using Dalmelor.FormulaResults;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Windows.Input;
using Dalmelor.LookupColor;
using SoldaTix.BusyIndicator;
using Dalmelor.Properties;


namespace Dalmelor.ManualEntry
{
    public class ManualEntryViewModel : ViewModelBase, IChoicesViewModel
    {
        #region Constructors

        /// <summary>
        /// Owns the wizard state (current category index, chosen values, custom entries); this
        /// class reads it back on every refresh and never caches it beyond the bound fields.
        /// </summary>
        private readonly IManualEntryModel _model;
        private readonly IMessageShower _shower;
        private readonly IBusyIndicator _busyIndicator;
        /// <summary>
        /// Receives every EditFormulaVisible assignment, so the formula results display follows the
        /// formula step on each refresh.
        /// </summary>
        private readonly IFormulaResultsVisiblityHolder _formulaResultsHolder;
        /// <summary>
        /// Only touched in InitView, which hides customer files on construction and on every
        /// reload.
        /// </summary>
        private readonly ICustomerFilesViewModelHelper _customerFilesViewModel;

        private bool _editFormulaVisible;

        /// <summary>
        /// Both model events are attached before the first InitView, and InitDataBindingObjects
        /// must run first because RefreshView clears and fills collections that would otherwise
        /// still be null.
        /// </summary>
        public ManualEntryViewModel(IManualEntryModel model,
                                    IMessageShower shower, 
                                    IBusyIndicator busyIndicator,
                                    IFormulaResultsVisiblityHolder formulaResultsHolder,
                                    ICustomerFilesViewModelHelper customerFilesViewModel)
        {
            _model               = model;
            _shower              = shower;
            _busyIndicator       = busyIndicator;
            _formulaResultsHolder= formulaResultsHolder;
            _customerFilesViewModel = customerFilesViewModel;

            // Reload goes through OnReloadEvent, which reports failures; RefreshView is attached
            // directly, so its exceptions reach whoever raised the event.
            _model.Reload += OnReloadEvent;
            _model.RefreshView += RefreshView;

            InitDataBindingObjects();
            InitView();
        }

        /// <summary>
        /// Creates the view model using the shared formula results visibility holder.
        /// </summary>
        /// <param name="model">An instance implementing IManualEntryModel.</param>
        /// <param name="shower">An instance implementing IMessageShower.</param>
        /// <param name="busyIndicator">An instance implementing IBusyIndicator.</param>
        /// <param name="customerFilesViewModel">An instance implementing ICustomerFilesViewModelHelper.</param>
        public ManualEntryViewModel(IManualEntryModel model,
                                    IMessageShower shower,
                                    IBusyIndicator busyIndicator,
                                    ICustomerFilesViewModelHelper customerFilesViewModel)
            :
            this(model,
                 shower,
                 busyIndicator,
                 FormulaResultsVisiblityHolder.Instance,
                 customerFilesViewModel)
        {
        }

        #endregion

        #region Public properties

        #region Visibility

        /// <summary>
        /// Exactly one of this, CustomOptionsVisible and EditFormulaVisible is true after
        /// UpdateViewForCurrentSelectedOption, which also raises their change notifications.
        /// </summary>
        public bool SelectMenuOptionsVisible
        {
            get; private set;
        }

        public bool CustomOptionsVisible
        {
            get; private set;
        }

        /// <summary>
        /// The setter raises no PropertyChanged itself; it forwards the value to the shared holder,
        /// and UpdateViewForCurrentSelectedOption notifies afterwards.
        /// </summary>
        public bool EditFormulaVisible
        {
            get
            {
                return _editFormulaVisible;
            }
            set
            {
                _editFormulaVisible = value;
                _formulaResultsHolder.SetFormulaResultsVisible(value);
            }
        }

        #endregion

        #region Command

        private ICommand _customDoneCommand;

        /// <summary>
        /// Created once on first read and reused; executing it commits the custom fields to the
        /// model and refreshes the whole view.
        /// </summary>
        public ICommand CustomDoneCommand
        {
            get
            {
                return _customDoneCommand ?? (_customDoneCommand =
                    new RelayCommand(param => OnCustomEditingDone()));
            }
        }

        #endregion

        #region Categories

        /// <summary>
        /// Holds the model's categories followed by Custom when custom entries exist and Formula
        /// when a formula is editable or selected, so indices past the model's count address these
        /// extras.
        /// </summary>
        public SmartObservableCollection<string> VisibleCategories
        {
            get; private set;
        }

        private int _selectedCategoryIndex;

        /// <summary>
        /// The value is always stored, but while UpdateVisibleOptions rebuilds the list the setter
        /// stops before touching the model or notifying.
        /// </summary>
        public int SelectedCategoryIndex  
        { 
            get { return _selectedCategoryIndex; }
            set 
            { 
                _selectedCategoryIndex = value;
                
                if (_isUpdatingVisibleOptionList) return;

                // Only user-driven changes reach here; it validates the index and makes it the
                // model's current category.
                OnSelectedCategoryChanged(); 

                OnPropertyChanged("SelectedCategoryIndex");
            }
        }

        /// <summary>
        /// True only when customer files are enabled and no custom base has been entered; notified
        /// whenever CustomBaseName changes and on each panel update.
        /// </summary>
        public bool BaseWarningVisible
        {
            get
            {
                return _model.IsCustomerFilesEnabled && string.IsNullOrEmpty(CustomBaseName);
            }
        }

        public string CategoryTitle
        {
            get; private set;
        }

        public string CategoryInstructions
        {
            get; private set;
        }

        // Choices for current category
        public SmartObservableCollection<string> Choices
        {
            get; private set; 
        }

        private int _selectedChoiceIndex;

        /// <summary>
        /// Setting this only records the index; applying the choice needs a separate call to
        /// OnSelectedChoiceChanged.
        /// </summary>
        public int SelectedChoiceIndex  
        {
            get { return _selectedChoiceIndex; }
            set 
            { 
                _selectedChoiceIndex = value;

                if (_isUpdatingChoicesList) return;

                OnPropertyChanged("SelectedChoiceIndex"); // We do not want to call OnSelectedChoiceChanged being triggered
            }
        }

        /// <summary>
        /// Resolves SelectedChoiceIndex against the model's current category, whose list shows the
        /// model choices plus a trailing Custom entry when available. Example: choices A, B, C with
        /// custom available give 4 entries; index 3 selects custom and moves to the custom step,
        /// index 1 stores B and advances, index 4 or -1 does nothing. A category with no model
        /// choices is skipped even if Custom is offered. The view is refreshed afterwards whether
        /// or not the step succeeded.
        /// </summary>
        public void OnSelectedChoiceChanged()
        {
            try
            {
                _busyIndicator.SetBusyIndicatorVisible(true);

                var idxCurrentCategory = _model.CurrentCategoryIndex;
                var choicesForOption = _model.GetChoicesForCategory(idxCurrentCategory);
                var numChoices = GetNumberOfAvailableCategoryChoices(idxCurrentCategory, choicesForOption);

                if (choicesForOption.Count > 0 && !IsInvalidOptionSelection(SelectedChoiceIndex, numChoices))
                {
                    if (IsCustomOptionSelected(choicesForOption.Count + 1)) // Add one for the selection made to enter a new 'free' amount
                    {
                        SelectCustomOption();
                        _model.IncrementCurrentCategoryIndexToCustomStep();
                    }
                    else
                    {
                        SelectChoiceAndIncrement(idxCurrentCategory, choicesForOption[SelectedChoiceIndex]);
                    }
                }
            }
            catch (Exception e)
            {
                // The error is shown and execution continues, so RefreshView still redraws from
                // whatever state the model holds.
                _shower.ShowError(string.Format(Strings.LookupColor_ErrorSelectingMenuOption, e.Message));
            }

            RefreshView();
            _busyIndicator.SetBusyIndicatorVisible(false);
        }

        private void SelectCustomOption()
        {
           _model.SetCustomChoiceForOption();
        }

        /// <summary>
        /// Matches the Choices list length: model choices plus one when Custom is appended.
        /// </summary>
        private int GetNumberOfAvailableCategoryChoices(int categoryIndex, ICollection<string> choicesForOption)
        {
            return choicesForOption.Count + (_model.IsCustomAvailableForCategory(categoryIndex) ? 1 : 0);
        }

        /// <summary>
        /// The caller passes model count + 1, so the custom entry is the index equal to the model
        /// count, the last slot of Choices.
        /// </summary>
        private bool IsCustomOptionSelected(int numberAvailableChoices)
        {
            return SelectedChoiceIndex == numberAvailableChoices - 1;
        }

        /// <summary>
        /// A failed store or advance is treated as a database version mismatch when a paint line is
        /// selected: the busy indicator is hidden before the message, which names the line's type,
        /// name and part, and the exception is swallowed. With no paint line the exception is
        /// rethrown to OnSelectedChoiceChanged.
        /// </summary>
        private void SelectChoiceAndIncrement(int categoryIndex, string selection)
        {
            try
            {
                _model.SetSelectedChoiceForOption(categoryIndex, selection);
                _model.IncrementCurrentCategoryIndex();
            }
            catch
            {
                // Check for incorrect database version
                var pl = _model.SelectedPaintLine;
                _busyIndicator.SetBusyIndicatorVisible(false);
                if (pl != null)
                    _shower.ShowError(
                        Strings.DatabaseVersionErrorMessage,
                        string.Format(Strings.DatabaseVersionErrorDetails, pl.Type, pl.Name, pl.Part));
                else
                    throw;
            }            
        }

        #endregion

        #region Custom options

        private string _customOption1;

        /// <summary>
        /// The four CustomOption properties map to model product option slots 0 to 3; each setter
        /// writes the model immediately and raises no notification.
        /// </summary>
        public string CustomOption1
        {
            get { return _customOption1; }
            set 
            { 
                _customOption1 = value;

                _model.SetCustomChoiceForProductOption(0, value);
            }
        }

        public bool CustomOption1Visible
        {
            get;
            private set;
        }

        private string _customOption2;

        public string CustomOption2
        {
            get { return _customOption2; }
            set 
            { 
                _customOption2 = value;

                _model.SetCustomChoiceForProductOption(1, value);
            }
        }

        public bool CustomOption2Visible
        {
            get;
            private set;
        }

        private string _customOption3;

        public string CustomOption3
        {
            get { return _customOption3; }
            set
            {
                _customOption3 = value;

                _model.SetCustomChoiceForProductOption(2, value);
            }
        }

        public bool CustomOption3Visible
        {
            get;
            private set;
        }

        private string _customOption4;

        public string CustomOption4
        {
            get { return _customOption4; }
            set
            {
                _customOption4 = value;

                _model.SetCustomChoiceForProductOption(3, value);
            }
        }

        public bool CustomOption4Visible
        {
            get;
            private set;
        }

        public string CustomProductHeading1
        {
            get;
            private set;
        }

        public string CustomProductHeading2
        {
            get;
            private set;
        }

        public string CustomProductHeading3
        {
            get;
            private set;
        }

        public string CustomProductHeading4
        {
            get;
            private set;
        }

        private string _customBaseName;

        /// <summary>
        /// Writes the base to the model at once and renotifies BaseWarningVisible, since the
        /// warning depends on this value.
        /// </summary>
        public string CustomBaseName
        {
            get { return _customBaseName; }
            set 
            { 
                _customBaseName = value;
                _model.SetCustomBase(value);
                OnPropertyChanged("BaseWarningVisible");
            }
        }



        /// <summary>
        /// Refilled from the model each time the custom panel is updated.
        /// </summary>
        public SmartObservableCollection<string> CustomCanSizes
        {
            get; private set;
        }

        private int _selectedCustomCanSizeIndex;

        /// <summary>
        /// Only indices inside CustomCanSizes reach the model; -1 or out-of-range values are stored
        /// but leave the model's can size unchanged.
        /// </summary>
        public int SelectedCustomCanSizeIndex 
        {
            get { return _selectedCustomCanSizeIndex; }
            set
            {
                _selectedCustomCanSizeIndex = value;
                if (value >= 0 && value < CustomCanSizes.Count)
                {
                    _model.SetCustomCanSize(CustomCanSizes[value]);
                }
            }
        }

        #endregion

        #endregion

        #region Private methods

        /// <summary>
        /// Custom fields are set through backing fields so no empty values are pushed into the
        /// model during construction.
        /// </summary>
        private void InitDataBindingObjects()
        {
            VisibleCategories = new SmartObservableCollection<string>();
            Choices = new SmartObservableCollection<string>();

            _selectedCategoryIndex = 0;
            // -1 means no choice selected.
            _selectedChoiceIndex = -1;
            // This goes through the setter while CustomCanSizes is still null; the value >= 0
            // check fails first, so Count is never read.
            SelectedCustomCanSizeIndex = -1;
            

            CategoryTitle = string.Empty;
            CategoryInstructions = string.Empty;

            CustomCanSizes = new SmartObservableCollection<string>();

            _customOption1 = "";
            _customOption2 = "";
            _customOption3 = "";
            _customOption4 = "";


            CustomProductHeading1 = "";
            CustomProductHeading2 = "";
            CustomProductHeading3 = "";
            CustomProductHeading4 = "";
            CustomOption1Visible = false;
            CustomOption2Visible = false;
            CustomOption3Visible = false;
            CustomOption4Visible = false;

            _customBaseName = "";

        }

        /// <summary>
        /// Rebuilds the view for a reloaded model and turns any failure into an error message
        /// instead of letting it escape the event.
        /// </summary>
        private void OnReloadEvent()
        {
            try
            {
                InitView();
            }
            catch (Exception e)
            {
                _shower.ShowError(string.Format(Strings.ManualEntry_ErrorLoadingManualEntry, e.Message));
            }
        }

        /// <summary>
        /// Customer files are hidden before the view is redrawn from the model.
        /// </summary>
        private void InitView()
        {
            _customerFilesViewModel.CustomerFilesVisible = false;
            RefreshView();
        }

        /// <summary>
        /// Category list first: UpdateVisibleOptions syncs SelectedCategoryIndex from the model,
        /// and the panel update then reads that index; the reverse order would show the previous
        /// category.
        /// </summary>
        private void RefreshView()
        {
            UpdateVisibleOptions();
            UpdateViewForCurrentSelectedOption();
        }

        /// <summary>
        /// While true, SelectedCategoryIndex changes caused by clearing and refilling
        /// VisibleCategories are not treated as user selections.
        /// </summary>
        private bool _isUpdatingVisibleOptionList;
        /// <summary>
        /// Same guard for SelectedChoiceIndex while Choices is rebuilt.
        /// </summary>
        private bool _isUpdatingChoicesList;

        // Construct (or reconstruct) list of visible categories from model
        private void UpdateVisibleOptions()
        {
            _isUpdatingVisibleOptionList = true;
            IList<string> categories = _model.GetAvailableCategories();

            VisibleCategories.Clear();
            VisibleCategories.AddRange(categories);

            // These two conditions must stay identical to GetOptionalNumberCategories, or the
            // bound check in OnSelectedCategoryChanged would disagree with the list the user sees.
            if (_model.IsCustomEntriesEntered)
            {
                VisibleCategories.Add(Strings.Custom);
            }

            if (_model.IsEditFormulaAvailable || _model.CustomerFileFormulaSelected)
            {
                VisibleCategories.Add(Strings.Formula);
            }

            _isUpdatingVisibleOptionList = false;

            // Set through the field so OnSelectedCategoryChanged does not run and write the index
            // back to the model.
            _selectedCategoryIndex = _model.CurrentCategoryIndex;
            OnPropertyChanged("SelectedCategoryIndex");
        }


        /// <summary>
        /// Formula is checked before custom, so a step where both report visible shows the formula
        /// editor.
        /// </summary>
        private void UpdateViewForCurrentSelectedOption()
        {
            if (_model.IsEditFormulaVisible())
            {
                SelectMenuOptionsVisible = false;
                CustomOptionsVisible = false;
                // Assigned through the property so the shared results holder is updated on every
                // refresh.
                EditFormulaVisible = true;
            }
            else if (_model.IsCustomOptionsVisible())
            {
                UpdateCustomOptionView();
                SelectMenuOptionsVisible = false;
                CustomOptionsVisible = true;
                EditFormulaVisible = false;
            }
            else
            {
                UpdateCurrentOptionView();
                SelectMenuOptionsVisible = true;
                CustomOptionsVisible = false;
                EditFormulaVisible = false;
            }

            OnPropertyChanged("SelectMenuOptionsVisible");
            OnPropertyChanged("CustomOptionsVisible");
            OnPropertyChanged("BaseWarningVisible");
            OnPropertyChanged("EditFormulaVisible");
        }

        // Update the view only for the custom view
        private void UpdateCustomOptionView()
        {
            UpdateCustomProductOptions();

            // Field writes here and below avoid sending the model's own values back to it through
            // the setters.
            _customBaseName = _model.GetCustomBaseName();

            CustomCanSizes.Clear();
            CustomCanSizes.AddRange(_model.GetCustomCanSizes());
            var selectedCanSize = _model.GetSelectedCustomCanSize();
            // Null or empty means no can size; a size missing from the list also yields -1 through
            // IndexOf.
            if (string.IsNullOrEmpty(selectedCanSize))
            {
                _selectedCustomCanSizeIndex = -1;
            }
            else
            {
                _selectedCustomCanSizeIndex = CustomCanSizes.IndexOf(selectedCanSize);
            }

            OnPropertyChanged("CustomBaseName");
            OnPropertyChanged("SelectedCustomCanSizeIndex");
        }

        /// <summary>
        /// Each of the four slots is either filled from model slot 0 to 3 with its heading and
        /// shown, or cleared and hidden; all twelve properties are notified at the end.
        /// </summary>
        private void UpdateCustomProductOptions()
        { 
            if (_model.IsOption1Available())
            {
                _customOption1 = _model.GetProductOptionChoice(0);
                CustomProductHeading1 = _model.GetCustomProductHeading1();
                CustomOption1Visible = true;
            }
            else
            {
                _customOption1 = "";
                CustomProductHeading1 = "";
                CustomOption1Visible = false;
            }

            if (_model.IsOption2Available())
            {
                _customOption2 = _model.GetProductOptionChoice(1);
                CustomProductHeading2 = _model.GetCustomProductHeading2();
                CustomOption2Visible = true;
            }
            else
            {
                _customOption2 = "";
                CustomProductHeading2 = "";
                CustomOption2Visible = false;
            }

            if (_model.IsOption3Available())
            {
                _customOption3 = _model.GetProductOptionChoice(2);
                CustomProductHeading3 = _model.GetCustomProductHeading3();
                CustomOption3Visible = true;
            }
            else
            {
                _customOption3 = "";
                CustomProductHeading3 = "";
                CustomOption3Visible = false;
            }

            if (_model.IsOption4Available())
            {
                _customOption4 = _model.GetProductOptionChoice(3);
                CustomProductHeading4 = _model.GetCustomProductHeading4();
                CustomOption4Visible = true;
            }
            else
            {
                _customOption4 = "";
                CustomProductHeading4 = "";
                CustomOption4Visible = false;
            }

            OnPropertyChanged("CustomOption1Visible");
            OnPropertyChanged("CustomOption2Visible");
            OnPropertyChanged("CustomOption3Visible");
            OnPropertyChanged("CustomOption4Visible");
            OnPropertyChanged("CustomOption1");
            OnPropertyChanged("CustomOption2");
            OnPropertyChanged("CustomOption3");
            OnPropertyChanged("CustomOption4");
            OnPropertyChanged("CustomProductHeading1");
            OnPropertyChanged("CustomProductHeading2");
            OnPropertyChanged("CustomProductHeading3");
            OnPropertyChanged("CustomProductHeading4");
        }

        // Update the view for the curent category selected
        private void UpdateCurrentOptionView()
        {
            // SelectedCategoryIndex equals the model's current index here, either synced in
            // UpdateVisibleOptions or just written in OnSelectedCategoryChanged.
            CategoryTitle            = _model.GetTitleForCategory(SelectedCategoryIndex);
            CategoryInstructions     = _model.GetInstructionsForCategory(SelectedCategoryIndex);
            OnPropertyChanged("CategoryTitle");
            OnPropertyChanged("CategoryInstructions");

            UpdateChoicesList();
        }

        /// <summary>
        /// Rebuilds Choices for the selected category, then derives the highlighted index from the
        /// model's stored value. Example: choices A, B, C; stored B gives 1, stored null gives -1,
        /// stored X not in the list gives 3, the position where Custom is appended.
        /// </summary>
        private void UpdateChoicesList()
        {
            _isUpdatingChoicesList = true;
            IList<string> choices = _model.GetChoicesForCategory(SelectedCategoryIndex);
            Choices.Clear();
            Choices.AddRange(choices.ToList());
            // Optionally, add custom to the choices also
            if (_model.IsCustomAvailableForCategory(SelectedCategoryIndex))
            {
                Choices.Add(Strings.Custom);
            }

            // Cleared before the index is computed; the index is still written through the field,
            // so no extra selection handling is triggered.
            _isUpdatingChoicesList = false;

            // Find what the selected choice is
            string selectedChoice = _model.GetSelectedChoiceForOption(SelectedCategoryIndex);
            if (selectedChoice == null)
            // nothing previously selected in this option
            {
                _selectedChoiceIndex = -1;
            }
            else if (choices.Contains(selectedChoice))
            // previously selected in list
            {
                _selectedChoiceIndex = choices.IndexOf(selectedChoice);
            }
            else
            // previously selected custom
            {
                _selectedChoiceIndex = choices.Count();
            }

            OnPropertyChanged("SelectedChoiceIndex");

        }

        #region Event Handlers

        /// <summary>
        /// Handles a user category change; a cleared selection (-1) or an index past the list is
        /// ignored.
        /// </summary>
        private void OnSelectedCategoryChanged()
        {
            try
            {
                // The upper bound counts the Custom and Formula extras shown in the list.
                if(!IsInvalidOptionSelection(SelectedCategoryIndex, _model.GetAvailableCategories().Count + GetOptionalNumberCategories()))
                {
                    // The model must hold the new index before the panel update, since it decides
                    // which panel to show; the category list itself is not rebuilt here.
                    _model.CurrentCategoryIndex = SelectedCategoryIndex;
                    UpdateViewForCurrentSelectedOption();
                }
            }
            catch (Exception e)
            {
                _shower.ShowError(string.Format(Strings.ManualEntry_ErrorLoadingMenuOption, e.Message));
            }
        }

        /// <summary>
        /// Counts the extra Custom and Formula entries; for example 5 model categories with both
        /// extras allow indices 0 to 6.
        /// </summary>
        private int GetOptionalNumberCategories()
        {
            return (_model.IsCustomEntriesEntered ? 1 : 0) + (_model.IsEditFormulaAvailable || _model.CustomerFileFormulaSelected ? 1 : 0);
        }

        /// <summary>
        /// Invalid means negative or not below the count; for example (3, 3) is invalid and (2, 3)
        /// is valid.
        /// </summary>
        private static bool IsInvalidOptionSelection(int selectedIndex, int numberOfOptions)
        {
            return selectedIndex < 0 || !(selectedIndex < numberOfOptions);
        }



        /// <summary>
        /// The view is refreshed even when storing fails, so it shows what the model actually
        /// holds.
        /// </summary>
        private void OnCustomEditingDone()
        {
            try
            {
                _model.SetCustomInformation();
            }
            catch (Exception e)
            {
                _shower.ShowError(string.Format(Strings.ManualEntry_ErrorStoringCustomData, e.Message));
            }

            RefreshView();
        }

        #endregion

        #endregion


    }
    #region Validation

    /// <summary>
    /// Pigment amounts validation checks that the user has entered a valid positive integer
    /// for the pigment amounts
    /// </summary>
    public class PigmentAmountsValidationRule : System.Windows.Controls.ValidationRule
    {
        /// <summary>
        /// Exclusive upper bound: an amount must be strictly below it to pass.
        /// </summary>
        public float MaxValue { get; set; }
        /// <summary>
        /// Stays -1 unless an amount was clamped, so a caller can tell a correction happened.
        /// </summary>
        public float CorrectedValue { get; set; }

        /// <summary>
        /// Empty input passes, non-integers fail, negatives fail, zero passes, and amounts at or
        /// above MaxValue fail with a clamped CorrectedValue.
        /// </summary>
        public override System.Windows.Controls.ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // E0135: Set correctedValue to an invalid result as a catch if the amount was not corrected
            //        in the logic below
            CorrectedValue = -1;  
            // A null value throws here, before the empty check is reached.
            string stringValue = value.ToString();

            if (string.IsNullOrEmpty(stringValue))
                return new System.Windows.Controls.ValidationResult(true, null);

            int enteredValue;
            // Only whole numbers parse, so input such as 1.5 or 12a is rejected as not a number.
            if (!int.TryParse(stringValue, out enteredValue))
                return new System.Windows.Controls.ValidationResult(false, "Amount must be a number");

            // check number is greater than or equal to zero:            
            if (enteredValue < 0)
                return new System.Windows.Controls.ValidationResult(false, "Amount must be a positive number");

            // check number is less than colorant system size:
            if (enteredValue >= MaxValue)
            {
                // Example: MaxValue 1000 and input 1500 give CorrectedValue 999 and an invalid
                // result.
                CorrectedValue = MaxValue - 1;
                return new System.Windows.Controls.ValidationResult(false, "The amount has been corrected to the maximum valid amount");
            }

            return new System.Windows.Controls.ValidationResult(true, null);
        }
    }
    #endregion

}
