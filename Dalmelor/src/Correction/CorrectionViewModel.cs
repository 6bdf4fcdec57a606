/*
 * Drives the correction workflow screen as a series of category steps held by the model. Steps 0
 * and 1 show the color measurement panel, later steps show a list of choices, and a trailing
 * Formula entry shows generated results. Model events are run on the dispatcher thread and mostly
 * end in RefreshView, which rebuilds the category list from the model and then picks which panel
 * to show. Picking a choice records it and advances the model's step, and reaching the last step
 * starts formula generation on the injected BackgroundWorker. Two update flags suppress setter
 * side effects while bound collections are rebuilt.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using InstrumentDrivers.Utility;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Dalmelor.LookupColor;
using Dalmelor.Novice;
using Dalmelor.Properties;

namespace Dalmelor.Correction
{
    public class CorrectionViewModel : ViewModelBase, IChoicesViewModel, IOptionsViewModel
    {
        private readonly ICorrectionModel _model;
        private readonly IMessageShower _shower;
        private readonly IBusyIndicator _busyIndicatorViewModel;
        private readonly BackgroundWorker _generateFormulasThread;
        private bool _isMeasureColorVisible;
        private bool _isSelectMenuOptionsVisible;
        private int _selectedCategoryIndex;
        private int _selectedChoiceIndex;
        /// <summary>
        /// While true, writes to SelectedCategoryIndex only store the value, so rebuilding
        /// VisibleCategories cannot move the model's step or raise change events.
        /// </summary>
        private bool _isUpdatingVisibleOptionList;
        /// <summary>
        /// While true, SelectedChoiceIndex writes are stored without notification, so clearing and
        /// refilling Choices reports no passing selections.
        /// </summary>
        private bool _isUpdatingChoicesList;
        /// <summary>
        /// Set only when the user keeps previous settings on returning to a color step; the next
        /// completed measurement clears it and tries to skip straight to the final category.
        /// </summary>
        private bool _advanceToFinalStepOnNewMeasurement;
        private readonly ICustomerFilesViewModelHelper _customerFilesViewModelHelper;
        private Cursor _cursor;
        public SmartObservableCollection<string> Choices { get; private set; }
        /// <summary>
        /// The value -1 means no choice. Setting this only notifies; OnSelectedChoiceChanged is
        /// what applies the selection to the model.
        /// </summary>
        public int SelectedChoiceIndex
        {
            get
            {
                return _selectedChoiceIndex;
            }
            set
            {
                _selectedChoiceIndex = value;
                if (!_isUpdatingChoicesList)
                {
                    OnPropertyChanged("SelectedChoiceIndex");
                }
            }
        }
        public SmartObservableCollection<string> VisibleCategories { get; private set; }
        public int SelectedCategoryIndex
        {
            get
            {
                return _selectedCategoryIndex;
            }
            set
            {
                // While a generated formula that is not a customer-file formula is selected, moves
                // to color steps 0 and 1 are ignored here. ValidateCategorySelection handles that
                // case by setting the model index directly.
                if ((value == 0 || value == 1) && _model.FormulaSelected)
                {
                    if (!_model.CustomerFileFormulaSelected)
                    {
                        return;
                    }
                }
                _selectedCategoryIndex = value;
                // During a list rebuild the value is kept, but the model is not touched and no
                // notification is raised; UpdateVisibleOptions sets the final index itself.
                if (_isUpdatingVisibleOptionList)
                {
                    return;
                }
                OnSelectedCategoryChanged();
                OnPropertyChanged("SelectedCategoryIndex");
            }
        }

        /// <summary>
        /// Wires model, worker and helper events first, then builds the collections and the first
        /// view.
        /// </summary>
        public CorrectionViewModel(ICorrectionModel model, IMessageShower shower, IBusyIndicator busyIndicatorViewModel, BackgroundWorker generateFormulasThread, ICustomerFilesViewModelHelper customerFilesViewModelHelper)
        {
            _model = model;
            _shower = shower;
            _busyIndicatorViewModel = busyIndicatorViewModel;
            _generateFormulasThread = generateFormulasThread;
            _customerFilesViewModelHelper = customerFilesViewModelHelper;
            // Each model event handler is wrapped in RunOnDispatcherThread, so bound properties
            // and collections are changed on the dispatcher thread.
            _model.Reload += () => RunOnDispatcherThread((OnReloadEvent));
            _model.RefreshView += () => RunOnDispatcherThread(RefreshView);
            _model.MeasurementCompleted += () => RunOnDispatcherThread(() => OnMeasurementCompleted());
            _generateFormulasThread.DoWork += GenerateFormulaWork;
            _generateFormulasThread.RunWorkerCompleted += OnGenerateFormulaCompleted;
            // Picking a different saved customer formula drops the current selections and returns
            // to the first color step without a prompt.
            _customerFilesViewModelHelper.CustomerFilesSelectedFormulaChanged += () => DiscardSettingsAndGoToColorStep(0);
            // The collections must exist before InitView, because RefreshView clears and refills
            // them.
            InitDataBindingObjects();
            InitView();
            // Setting Enabled last also sets the arrow cursor.
            Enabled = true;
        }

        /// <summary>
        /// Returns false only when the user cancels the keep-settings prompt, telling the caller to
        /// reject the new selection. Every other case returns true, including a name not in the
        /// list. The prompt appears only when moving to step 0 or 1 while a generated formula that
        /// is not a customer-file formula is selected.
        /// </summary>
        public bool ValidateCategorySelection(string newSelection)
        {
            if (VisibleCategories.Contains(newSelection))
            {
                int newSelectedIndex = VisibleCategories.IndexOf(newSelection);
                if (newSelectedIndex == 0 || newSelectedIndex == 1)
                {
                    if (_model.FormulaSelected && !_model.CustomerFileFormulaSelected)
                    {
                        MessageBoxResult result = PromptSelectNewColorOptions();
                        switch (result)
                        {
                            // Closing the box counts as No: selections are kept, and the next
                            // measurement may jump back to the final step.
                            case MessageBoxResult.Close:
                            case MessageBoxResult.No:
                                KeepSettingsAndGoToColorStep(newSelectedIndex);
                                break;
                            case MessageBoxResult.Yes:
                                DiscardSettingsAndGoToColorStep(newSelectedIndex);
                                break;
                            // On Cancel, the current step is left unchanged.
                            case MessageBoxResult.Cancel:
                            case MessageBoxResult.Ok:
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the model's step directly and refreshes, which bypasses the SelectedCategoryIndex
        /// guard. Selections are kept, and the jump to the final step is armed for the next
        /// measurement.
        /// </summary>
        private void KeepSettingsAndGoToColorStep(int selectedIndex)
        {
            _advanceToFinalStepOnNewMeasurement = true;
            _model.CurrentCategoryIndex = selectedIndex;
            RefreshView();
        }

        /// <summary>
        /// Makes the same move without the jump; selections are cleared through the model, so
        /// choices must be made again.
        /// </summary>
        private void DiscardSettingsAndGoToColorStep(int selectedIndex)
        {
            _advanceToFinalStepOnNewMeasurement = false;
            _model.CurrentCategoryIndex = selectedIndex;
            _model.ClearSelections();
            RefreshView();
        }

        /// <summary>
        /// Stores the choice at SelectedChoiceIndex for the model's current step and advances one
        /// step. If the new step is the last category, formula generation starts and the method
        /// returns without refreshing, because OnGenerateFormulaCompleted refreshes later. An empty
        /// choice list or a negative index only refreshes the view. Example: at step 3 with choices
        /// [A, B], index 1 stores B and advances to step 4.
        /// </summary>
        public void OnSelectedChoiceChanged()
        {
            try
            {
                int currentCategoryIndex = _model.CurrentCategoryIndex;
                List<string> availableChoices = _model.GetChoicesForCategory(currentCategoryIndex);
                if (availableChoices.Count > 0 && !IsInvalidOptionSelection(SelectedChoiceIndex, availableChoices.Count))
                {
                    _model.SetSelectedChoiceForCategory(currentCategoryIndex, availableChoices[SelectedChoiceIndex]);
                    _model.IncrementCurrentCategoryIndex();
                    if (_model.IsLastCategory())
                    {
                        // RunWorkerAsync throws InvalidOperationException if a generation is
                        // already running; the catch below reports it and the view is refreshed.
                        GenerateFormulas();
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                _shower.ShowError(string.Format(Strings.LookupColor_ErrorSelectingMenuOption, ex.GetInstrumentDriverMessage()));
            }
            // Reached after an error or a normal step change, so the bound view is always resynced
            // with the model.
            RefreshView();
        }

        public bool MeasureColorVisible
        {
            get
            {
                return _isMeasureColorVisible;
            }
            set
            {
                _isMeasureColorVisible = value;
                OnPropertyChanged("MeasureColorVisible");
            }
        }
        private string _categoryTitle;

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

        private string _categoryInstructions;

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

        private bool _enabled;
        public bool Enabled
        {
            get
            {
                return _enabled;
            }

            private set
            {
                _enabled = value;
                OnPropertyChanged("Enabled");
                // The cursor follows Enabled and shows a wait cursor while formula generation has
                // the view disabled.
                CurrentCursor = Enabled ? Cursors.Arrow : Cursors.Wait;
            }
        }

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

        public void OnSaveFormula()
        {
            _customerFilesViewModelHelper.OnSaveFormula(EViewModelHelperSource.Correction);
        }

        /// <summary>
        /// Subscriptions are forwarded to the customer files helper, so handlers run when that
        /// helper raises Closed.
        /// </summary>
        public event GenericEventHandler Closed
        {
            add { _customerFilesViewModelHelper.Closed += value; }
            remove { _customerFilesViewModelHelper.Closed -= value; }
        }

        /// <summary>
        /// Write-only, and passed straight to the helper.
        /// </summary>
        public bool CustomerFilesVisible
        {
            set { _customerFilesViewModelHelper.CustomerFilesVisible = value; }
        }

        /// <summary>
        /// Shows only the formula results panel; the formula branch of
        /// UpdateViewForCurrentSelectedOption makes the same three assignments.
        /// </summary>
        private void ShowFormulaResultsView()
        {
            MeasureColorVisible = false;
            SelectMenuOptionsVisible = false;
            _model.FormulaResultsVisible = true;
        }

        /// <summary>
        /// Fills the backing fields directly, so no setter side effects or model calls run before
        /// the view is set up.
        /// </summary>
        private void InitDataBindingObjects()
        {
            _isUpdatingVisibleOptionList = true;
            _isUpdatingChoicesList = true;
            VisibleCategories = new SmartObservableCollection<string>();
            Choices = new SmartObservableCollection<string>();
            _selectedCategoryIndex = 0;
            // The value -1 means nothing is chosen.
            _selectedChoiceIndex = -1;
            _categoryTitle = string.Empty;
            _categoryInstructions = string.Empty;
            _isUpdatingVisibleOptionList = false;
            _isUpdatingChoicesList = false;
        }

        /// <summary>
        /// Used at construction and on model Reload: clears the pending jump flag, hides customer
        /// files and rebuilds the view from the model's current state.
        /// </summary>
        private void InitView()
        {
            _advanceToFinalStepOnNewMeasurement = false;
            _customerFilesViewModelHelper.CustomerFilesVisible = false;
            RefreshView();
        }

        /// <summary>
        /// Decides how far to move after a measurement. With all measurement data present, a step
        /// past 0 and the jump flag armed, the flag is cleared and the model is asked to advance to
        /// the final category. If it can, formulas are generated at once; otherwise generated
        /// formula information is reset and the step stays where it is. Every other case advances
        /// one step.
        /// </summary>
        private void OnMeasurementCompleted()
        {
            try
            {
                if (_model.HasAllMeasurementData())
                {
                    if (_model.CurrentCategoryIndex != 0)
                    {
                        if (_advanceToFinalStepOnNewMeasurement)
                        {
                            _advanceToFinalStepOnNewMeasurement = false;
                            if (_model.AdvanceToFinalCategoryIfPossible())
                            {
                                GenerateFormulas();
                                return;
                            }
                            _model.ResetGeneratedFormulaInformation();
                        }
                        else
                        {
                            _model.IncrementCurrentCategoryIndex();
                        }
                    }
                    else
                    {
                        _model.IncrementCurrentCategoryIndex();
                    }
                }
                else
                {
                    _model.IncrementCurrentCategoryIndex();
                }
            }
            catch (Exception ex)
            {
                _shower.ShowError(string.Format(Strings.ErrorSelectingColorItem, ex.GetInstrumentDriverMessage()));
            }
            RefreshView();
        }

        /// <summary>
        /// Order matters: UpdateVisibleOptions syncs SelectedCategoryIndex from the model, which
        /// UpdateViewForCurrentSelectedOption then reads.
        /// </summary>
        private void RefreshView()
        {
            UpdateVisibleOptions();
            UpdateViewForCurrentSelectedOption();
        }

        /// <summary>
        /// Rebuilds the category names from the model and, when a formula is selected, appends a
        /// Formula entry whose index equals the category count. Example: three categories take
        /// indices 0 to 2 and Formula takes 3, matching the index set in
        /// OnGenerateFormulaCompleted.
        /// </summary>
        private void UpdateVisibleOptions()
        {
            _isUpdatingVisibleOptionList = true;
            IList<string> availableCategories = _model.GetAvailableCategories();
            VisibleCategories.Clear();
            foreach (string category in availableCategories)
            {
                VisibleCategories.Add(category);
            }

            if (_model.FormulaSelected)
            {
                VisibleCategories.Add(Strings.Formula);
            }
            _isUpdatingVisibleOptionList = false;
            // The backing field is set from the model and notified once after the rebuild,
            // bypassing the setter guard and OnSelectedCategoryChanged.
            _selectedCategoryIndex = _model.CurrentCategoryIndex;
            OnPropertyChanged("SelectedCategoryIndex");
        }

        /// <summary>
        /// Picks one of three panels: results when the model's step is the Formula entry, the
        /// measure panel for steps 0 and 1, and otherwise the choices menu for the selected step.
        /// </summary>
        private void UpdateViewForCurrentSelectedOption()
        {
            if (_model.FormulaSelected && _model.CurrentCategoryIndex == _model.GetAvailableCategories().Count)
            {
                MeasureColorVisible = false;
                SelectMenuOptionsVisible = false;
                _model.FormulaResultsVisible = true;
            }
            else if (SelectedCategoryIndex == 0 || SelectedCategoryIndex == 1)
            {
                // Setting false and then true raises notifications for both values, so bindings
                // see a change even when the panel was already visible; the extra
                // OnPropertyChanged repeats the false notification.
                MeasureColorVisible = false;
                OnPropertyChanged("MeasureColorVisible");
                MeasureColorVisible = true;
                SelectMenuOptionsVisible = false;
                _model.FormulaResultsVisible = false;
            }
            else
            {
                UpdateCurrentOptionView();
                MeasureColorVisible = false;
                SelectMenuOptionsVisible = true;
                _model.FormulaResultsVisible = false;
            }
        }

        private void OnReloadEvent()
        {
            InitView();
        }

        /// <summary>
        /// Accepts indices from 0 up to and including the category count, the last being the
        /// Formula entry. It then moves the model to that step and updates only the panels, without
        /// rebuilding the list.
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
                _shower.ShowError(string.Format(Strings.LookupColor_ErrorLoadingMenuOption, ex.GetInstrumentDriverMessage()));
            }
        }

        /// <summary>
        /// Only negative values and values above numberOfOptions are invalid; numberOfOptions
        /// itself passes. Example: with 3 options, -1 and 4 are invalid, while 3 is valid.
        /// </summary>
        private static bool IsInvalidOptionSelection(int selectedIndex, int numberOfOptions)
        {
            return selectedIndex < 0 || selectedIndex > numberOfOptions;
        }

        /// <summary>
        /// Runs as the worker's DoWork handler: disables the view, shows the busy message and lets
        /// the model generate formulas. Any exception thrown here reaches
        /// OnGenerateFormulaCompleted through args.Error.
        /// </summary>
        private void GenerateFormulaWork(object sender, DoWorkEventArgs args)
        {
            Enabled = false;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.GeneratingCorrectionFormulas, false);
            _model.GenerateFormulas();
        }

        /// <summary>
        /// On error, hides the busy indicator, discards partial results, reports the message and
        /// returns the model to its last valid step. On success, a selected formula moves the step
        /// to the Formula entry; otherwise an error is shown and the step goes back to the last
        /// category. The finally block re-enables the view on every path, including the early
        /// return.
        /// </summary>
        private void OnGenerateFormulaCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            try
            {
                if (args.Error != null)
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    _model.ResetGeneratedFormulaInformation();
                    _shower.ShowError(Strings.ErrorGeneratingFormula, args.Error.Message);
                    _model.ResetToLastValidCategoryIndex();
                    RefreshView();
                    return;
                }
                
                _model.UpdatedGeneratedFormulaItemDisplay();
                if (_model.FormulaSelected)
                {
                    // The category count is the Formula entry's index, since UpdateVisibleOptions
                    // appends that entry after all categories.
                    _model.CurrentCategoryIndex = _model.GetAvailableCategories().Count;
                    ShowFormulaResultsView();
                    UpdateVisibleOptions();
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                }
                else
                {
                    _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                    _shower.ShowError(Strings.NoFormulasCouldBeGenerated);
                    // Example: with 5 categories, the step becomes 4, which is the last category
                    // before generation.
                    _model.CurrentCategoryIndex = _model.GetAvailableCategories().Count - 1;
                    RefreshView();
                }
            }
            catch (Exception e)
            {
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                _shower.ShowError(Strings.ErrorLoadingFormulas, e.Message);
            }
            finally
            {
                Enabled = true;
            }
        }

        /// <summary>
        /// Loads the title, instructions and choices for SelectedCategoryIndex, which RefreshView
        /// has just synced from the model.
        /// </summary>
        private void UpdateCurrentOptionView()
        {
            CategoryTitle = _model.GetTitleForCategory(SelectedCategoryIndex);
            CategoryInstructions = _model.GetInstructionsForCategory(SelectedCategoryIndex);
            UpdatedChoicesList();
        }

        /// <summary>
        /// Rebuilds Choices with SelectedChoiceIndex notifications suppressed, then restores the
        /// selection from the model's stored choice. The index is -1 when no choice is stored or
        /// the stored choice is no longer in the list, since IndexOf returns -1. A single
        /// notification is raised at the end.
        /// </summary>
        private void UpdatedChoicesList()
        {
            _isUpdatingChoicesList = true;
            List<string> availableChoices = _model.GetChoicesForCategory(SelectedCategoryIndex);
            Choices.Clear();
            foreach (string availableChoice in availableChoices)
            {
                Choices.Add(availableChoice);
            }
            _isUpdatingChoicesList = false;

            string selectChoice = _model.GetSelectedChoiceForCategory(SelectedCategoryIndex);
            if (string.IsNullOrEmpty(selectChoice))
            {
                _selectedChoiceIndex = -1;
            }
            else
            {

                _selectedChoiceIndex = availableChoices.IndexOf(selectChoice);
            }
            OnPropertyChanged("SelectedChoiceIndex");
        }

        private void GenerateFormulas()
        {
            _generateFormulasThread.RunWorkerAsync();
        }

        /// <summary>
        /// Yes discards settings, No or closing keeps them, and Cancel rejects the move, as handled
        /// in ValidateCategorySelection.
        /// </summary>
        private MessageBoxResult PromptSelectNewColorOptions()
        {
            return _shower.ShowYesNoCancelMessage(Strings.MeasureColor_KeepSettingsQuestion);
        }
    }
}
