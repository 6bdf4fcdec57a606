/*
 * Drives a step-by-step color lookup screen. Step 0 takes a color measurement, the following steps
 * each offer a list of choices, and an extra Formula step appears once the model holds a selected
 * formula. The model owns the current step index and the selections; RefreshView mirrors them into
 * the bound category and choice lists and picks which of three panels is shown. A finished
 * measurement or a picked choice advances the step, and reaching the last category starts formula
 * generation on the injected BackgroundWorker, whose completion handler chooses the step to land
 * on and re-enables the screen.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Utility;
using Dalmelor.LookupColor;
using Dalmelor.Novice;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.MeasureColor
{
    public class MeasureColorViewModel : ViewModelBase, IChoicesViewModel, IOptionsViewModel
    {
        private readonly IMeasureColorModel _model;
        private readonly IMessageShower _shower;
        private readonly IBusyIndicator _busyIndicatorViewModel;
        /// <summary>
        /// Runs formula generation; its DoWork and completion handlers are wired in the
        /// constructor, and GenerateFormulas starts it only when it is idle.
        /// </summary>
        private readonly BackgroundWorker _generateFormulasThread;

        private bool _isMeasureColorVisible;
        private bool _isSelectMenuOptionsVisible;
        private int _selectedCategoryIndex;
        private int _selectedChoiceIndex;
        /// <summary>
        /// True while VisibleCategories is rebuilt, so selection changes pushed back by the bound
        /// list are stored but do not move the model to another step.
        /// </summary>
        private bool _isUpdatingVisibleOptionList;
        /// <summary>
        /// True while Choices is rebuilt; SelectedChoiceIndex then stores values without raising a
        /// change notification.
        /// </summary>
        private bool _isUpdatingChoicesList;
        /// <summary>
        /// Set when the user keeps settings on returning to the measure step; the next measurement
        /// with data then tries to jump straight to formula generation instead of stepping one
        /// category forward. Cleared on discard, on reload and once it has been used.
        /// </summary>
        private bool _advanceToFinalStepOnNewMeasurement;
        private Cursor _cursor;
        private bool _enabled;
        private string _categoryTitle;
        private string _categoryInstructions;
        private readonly ICustomerFilesViewModelHelper _customerFilesViewModel;

        /// <summary>
        /// Category index of the paint line step; an empty choice list at this step is reported as
        /// missing paint lines for the instrument geometry.
        /// </summary>
        private const int SelectPaintLineCategoryIndex = 1;

        public MeasureColorViewModel(IMeasureColorModel model, IMessageShower shower, IBusyIndicator busyIndicatorViewModel, BackgroundWorker generateFormulasThread, ICustomerFilesViewModelHelper customerFilesViewModelHelper)
        {
            _model = model;
            _shower = shower;
            _busyIndicatorViewModel = busyIndicatorViewModel;
            _generateFormulasThread = generateFormulasThread;
            _customerFilesViewModel = customerFilesViewModelHelper;
            // Reload resets the view, RefreshView rebuilds it from the model, and
            // MeasurementCompleted advances the steps.
            _model.Reload += OnReloadEvent;
            _model.RefreshView += RefreshView;
            _model.MeasurementCompleted += OnMeasurementCompleted;
            _generateFormulasThread.DoWork += GenerateFormulaWork;
            _generateFormulasThread.RunWorkerCompleted += OnGenerateFormulaCompleted;
            // Picking a formula from customer files drops the current selections and returns to
            // the measure step.
            _customerFilesViewModel.CustomerFilesSelectedFormulaChanged += DiscardSettingsAndGoToColorStep;
            
            // The bound collections must exist before InitView, because its RefreshView clears and
            // fills them.
            InitDataBindingObjects();
            InitView();
            Enabled = true;
        }

        public bool MeasureColorVisible
        {
            get { return _isMeasureColorVisible; }
            set
            {
                _isMeasureColorVisible = value;
                OnPropertyChanged("MeasureColorVisible");
            }
        }

        public bool SelectMenuOptionsVisible
        {
            get { return _isSelectMenuOptionsVisible; }
            set
            {
                _isSelectMenuOptionsVisible = value;
                OnPropertyChanged("SelectMenuOptionsVisible");
            }
        }

        public SmartObservableCollection<string> VisibleCategories { get; private set; }

        public int SelectedCategoryIndex
        {
            get { return _selectedCategoryIndex; }
            set
            {
                // Hack to suppress the selection change that happens when the actual tab reloads through a customer files colors choose event
                if ((value == 0) && _model.FormulaSelected && !_model.CustomerFileFormulaSelected) return;

                // The value is stored before the update check, so the field still follows the
                // control while the list is rebuilt; UpdateVisibleOptions then overwrites it with
                // the model's index.
                _selectedCategoryIndex = value;
                if (_isUpdatingVisibleOptionList) return;
                OnSelectedCategoryChanged();
                OnPropertyChanged("SelectedCategoryIndex");
            }
        }

        /// <summary>
        /// Called with the tab the user is about to switch to; returning false vetoes the switch.
        /// Only a switch to the first tab while a non-customer-file formula is selected asks
        /// whether to keep settings: Yes or Custom1 keeps them, No discards them, Cancel or Custom2
        /// vetoes, and any other result lets the switch go ahead with nothing changed.
        /// </summary>
        public bool ValidateCategorySelection(string newSelection)
        {
            if (VisibleCategories.Contains(newSelection) && VisibleCategories.IndexOf(newSelection) == 0 && _model.FormulaSelected && !_model.CustomerFileFormulaSelected)
            {
                MessageBoxResult result = PromptSelectNewColorOptions();
                switch (result)
                {
                    case MessageBoxResult.Yes:
                    case MessageBoxResult.Custom1:
                        KeepSettingsAndGoToColorStep();
                        break;
                    case MessageBoxResult.No:
                        DiscardSettingsAndGoToColorStep();
                        break;
                    case MessageBoxResult.Cancel:
                    case MessageBoxResult.Custom2:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps the selections and arms the flag, so the next measurement can go straight to
        /// formula generation.
        /// </summary>
        private void KeepSettingsAndGoToColorStep()
        {
            _advanceToFinalStepOnNewMeasurement = true;
            _model.CurrentCategoryIndex = 0;
            RefreshView();
        }

        /// <summary>
        /// Resets the model to step 0 and clears every selection; it also handles the customer
        /// files formula change event.
        /// </summary>
        private void DiscardSettingsAndGoToColorStep()
        {
            _advanceToFinalStepOnNewMeasurement = false;
            _model.CurrentCategoryIndex = 0;
            _model.ClearSelections();
            RefreshView();
        }

        public SmartObservableCollection<string> Choices { get; private set; }

        public int SelectedChoiceIndex
        {
            get { return _selectedChoiceIndex; }
            set
            {
                // The field is always stored; only the notification is held back while the choices
                // are rebuilt.
                _selectedChoiceIndex = value;
                if (!_isUpdatingChoicesList)
                {
                    OnPropertyChanged("SelectedChoiceIndex");
                }
            }
        }

        public string CategoryTitle
        {
            get { return _categoryTitle; }
            private set { 
                _categoryTitle = value;
                OnPropertyChanged("CategoryTitle");
            }
        }

        public string CategoryInstructions
        {
            get { return _categoryInstructions; }
            private set { 
                _categoryInstructions = value;
                OnPropertyChanged("CategoryInstructions");
            }
        }

        public bool Enabled
        {
            get { return _enabled; }
            private set { 
                _enabled = value;
                OnPropertyChanged("Enabled");
                // The cursor follows Enabled: Arrow when enabled, Wait when disabled.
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

        #region Methods

        /// <summary>
        /// Applies the choice picked at the current step. It stores the choice and moves the model
        /// one step forward. If that reaches the last category, it starts formula generation and
        /// returns without refreshing, because the worker's completion handler sets the view. A
        /// negative index or an empty choice list leaves the step unchanged and only refreshes.
        /// Errors are shown and the view is still refreshed.
        /// </summary>
        public void OnSelectedChoiceChanged()
        {
            try
            {
                int selectedCategoryIndex = _model.CurrentCategoryIndex;
                var availableChoices = _model.GetChoicesForCategory(selectedCategoryIndex);
                if (availableChoices.Count > 0 && !IsInvalidOptionSelection(SelectedChoiceIndex, availableChoices.Count))
                {
                    _model.SetSelectedChoiceForCategory(selectedCategoryIndex, availableChoices[SelectedChoiceIndex]);
                    _model.IncrementCurrentCategoryIndex();
                    if (_model.IsLastCategory())
                    {
                        GenerateFormulas();

                        return;
                    }
                }
            }
            catch (Exception e)
            {
                _shower.ShowError(string.Format(Strings.LookupColor_ErrorSelectingMenuOption, e.GetInstrumentDriverMessage()));
            }
            RefreshView();
        }

        private void RefreshView()
        {
            // Both updates run on the dispatcher thread because they change bound collections and
            // properties, which lets model event handlers call this method.
            RunOnDispatcherThread(() =>
                {
                    UpdateVisibleOptions();
                    UpdateViewForCurrentSelectedOption();
                });
        }

        /// <summary>
        /// Rebuilds the category tabs from the model and adds the Formula tab after them when a
        /// formula is selected. It then sets the selection straight from the model's current index.
        /// For example, with three categories and a formula selected, the tabs are indexes 0 to 3,
        /// and the Formula tab's index 3 equals the category count.
        /// </summary>
        private void UpdateVisibleOptions()
        {
            _isUpdatingVisibleOptionList = true;
            var availableCategories = _model.GetAvailableCategories();
            VisibleCategories.Clear();
            foreach (var availableCategory in availableCategories)
            {
                VisibleCategories.Add(availableCategory);
            }
            if (_model.FormulaSelected)
            {
                VisibleCategories.Add(Strings.Formula);
            }
            _isUpdatingVisibleOptionList = false;
            // Written to the field, not the property, so the setter's guard and
            // OnSelectedCategoryChanged are not run for this sync.
            _selectedCategoryIndex = _model.CurrentCategoryIndex;
            OnPropertyChanged("SelectedCategoryIndex");
        }

        private void UpdateViewForCurrentSelectedOption()
        {
            // Index 0 shows the measurement panel. An index equal to the category count shows
            // formula results when a formula is selected. Any other index shows that category's
            // choice list, with an error if the paint line step has no choices.
            if (SelectedCategoryIndex == 0)
            {
                MeasureColorVisible = true;
                SelectMenuOptionsVisible = false;
                _model.FormulaResultsVisible = false;
            }
            else if (_model.FormulaSelected && _model.CurrentCategoryIndex == _model.GetAvailableCategories().Count)
            {
                MeasureColorVisible = false;
                SelectMenuOptionsVisible = false;
                _model.FormulaResultsVisible = true;
            }
            else
            {
                UpdateCurrentOptionView();
                MeasureColorVisible = false;
                SelectMenuOptionsVisible = true;
                _model.FormulaResultsVisible = false;
                if (Choices.Count < 1 && SelectedCategoryIndex == SelectPaintLineCategoryIndex)
                {
                    _shower.ShowError(Strings.NoPaintLinesForGeometryAvailable, Strings.NoMatchingDatabaseGeometryDetails);
                }
            }
        }

        private void UpdateCurrentOptionView()
        {
            CategoryTitle = _model.GetTitleForCategory(SelectedCategoryIndex);
            CategoryInstructions = _model.GetInstructionsForCategory(SelectedCategoryIndex);
            UpdatedChoicesList();
        }

        /// <summary>
        /// Rebuilds Choices for the selected category, then sets the selected index from the
        /// model's stored choice, or -1 when none is stored. It notifies once, after the list is
        /// complete.
        /// </summary>
        private void UpdatedChoicesList()
        {
            _isUpdatingChoicesList = true;
            var optionsForSelectedCategoryIndex = _model.GetChoicesForCategory(SelectedCategoryIndex);
            Choices.Clear();
            foreach (var optionForIndex in optionsForSelectedCategoryIndex)
            {
                Choices.Add(optionForIndex);
            }
            _isUpdatingChoicesList = false;

            var selectedChoice = _model.GetSelectedChoiceForCategory(SelectedCategoryIndex);
            if (string.IsNullOrEmpty(selectedChoice))
            {
                _selectedChoiceIndex = -1;
            }
            else
            {
                _selectedChoiceIndex = optionsForSelectedCategoryIndex.IndexOf(selectedChoice);
            }
            OnPropertyChanged("SelectedChoiceIndex");
        }

        /// <summary>
        /// Moves the model to the tab the user picked. An index equal to the category count passes
        /// the check; that is the Formula tab index built in UpdateVisibleOptions. Negative indexes
        /// are ignored.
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
            catch (Exception e)
            {
                _shower.ShowError(string.Format(Strings.LookupColor_ErrorLoadingMenuOption, e.GetInstrumentDriverMessage()));
            }
        }

        /// <summary>
        /// An index equal to numberOfOptions counts as valid; only negatives and indexes past it
        /// are rejected. With 3 options, -1 and 4 are invalid while 0 to 3 pass.
        /// </summary>
        private static bool IsInvalidOptionSelection(int selectedIndex, int numberOfOptions)
        {
            return (selectedIndex < 0 || selectedIndex > numberOfOptions);
        }

        private MessageBoxResult PromptSelectNewColorOptions()
        {
            return _shower.ShowYesNoCancelMessage(Strings.MeasureColor_KeepSettingsQuestion);
        }
        

        private void OnReloadEvent()
        {
            InitView();
        }

        /// <summary>
        /// Runs on the worker's thread: it disables the screen, shows the busy indicator and has
        /// the model generate formulas. An exception thrown here reaches OnGenerateFormulaCompleted
        /// through args.Error.
        /// </summary>
        private void GenerateFormulaWork(object sender, DoWorkEventArgs args)
        {
            Enabled = false;
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.GeneratingFormulas, false);
            _model.GeneratedFormulas();
        }

        /// <summary>
        /// Handles the outcome on the dispatcher thread. On error it clears the generated data and
        /// steps back to the last valid category. On success with a formula it jumps to the Formula
        /// tab, whose index equals the category count. With no formula it reports that and lands on
        /// the last category, count minus one. The finally block re-enables the screen on every
        /// path.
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
                                                  _shower.ShowError(Strings.ErrorGeneratingFormula, args.Error.Message);
                                                  _model.ResetGeneratedFormulaInformation();
                                                  _model.ResetToLastValidCategoryIndex();
                                                  RefreshView();
                                              }
                                              else
                                              {
                                                  _model.UpdatedGeneratedFormulaItemDisplay();
                                                  if (_model.FormulaSelected)
                                                  {
                                                      // Set before UpdateVisibleOptions, which copies this
                                                      // index into the tab selection.
                                                      _model.CurrentCategoryIndex =
                                                          _model.GetAvailableCategories().Count;
                                                      ShowFormulaResultsView();
                                                      UpdateVisibleOptions();
                                                      _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                                                  }
                                                  else
                                                  {
                                                      _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                                                      _shower.ShowError(Strings.NoFormulasCouldBeGenerated);
                                                      _model.CurrentCategoryIndex =
                                                          _model.GetAvailableCategories().Count - 1;
                                                      RefreshView();
                                                  }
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
                                      });
        }

        private void ShowFormulaResultsView()
        {
            MeasureColorVisible = false;
            SelectMenuOptionsVisible = false;
            _model.FormulaResultsVisible = true;
        }
        
        /// <summary>
        /// Clears the keep-settings flag, hides the customer files view and rebuilds from the
        /// model; runs at construction and on every model Reload.
        /// </summary>
        private void InitView()
        {
            _advanceToFinalStepOnNewMeasurement = false;
            _customerFilesViewModel.CustomerFilesVisible = false;
            RefreshView();
        }

        /// <summary>
        /// Creates the bound collections and default values through the fields, so no change
        /// notifications or step changes fire while the object is being built.
        /// </summary>
        private void InitDataBindingObjects()
        {
            _isUpdatingVisibleOptionList = true;
            _isUpdatingChoicesList = true;
            VisibleCategories = new SmartObservableCollection<string>();
            Choices = new SmartObservableCollection<string>();
            _selectedCategoryIndex = 0;
            _selectedChoiceIndex = -1;
            _categoryTitle = string.Empty;
            _categoryInstructions = string.Empty;
            _isUpdatingVisibleOptionList = false;
            _isUpdatingChoicesList = false;
        }

        /// <summary>
        /// Acts only when the model holds measurement data. If the keep-settings flag is set, it is
        /// cleared first so it applies once. Then, if the model can advance to the final category,
        /// formulas are generated and the method returns before refreshing; otherwise the generated
        /// formula information is reset. Without the flag the model moves one step forward. Errors
        /// are shown and the view is refreshed.
        /// </summary>
        private void OnMeasurementCompleted() 
        {
                try
                {
                    if (_model.HasMeasurementData())
                    {
                        if(_advanceToFinalStepOnNewMeasurement)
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
                }
                catch (Exception e)
                {
                    _shower.ShowError(string.Format(Strings.ErrorSelectingColorItem, e.GetInstrumentDriverMessage()));
                }
                RefreshView();
        }        

        /// <summary>
        /// Does nothing while a generation is running, so repeated triggers are dropped, not
        /// queued.
        /// </summary>
        private void GenerateFormulas()
        {
            if (!_generateFormulasThread.IsBusy)
            {
                _generateFormulasThread.RunWorkerAsync();
            }
        }

        public void OnSaveFormula()
        {
            _customerFilesViewModel.OnSaveFormula(EViewModelHelperSource.Measure);
        }

        /// <summary>
        /// Handlers are attached straight to the customer files helper's Closed event; this class
        /// never raises it.
        /// </summary>
        public event GenericEventHandler Closed
        {
            add { _customerFilesViewModel.Closed += value; }
            remove { _customerFilesViewModel.Closed -= value; }
        }

        /// <summary>
        /// Write-only pass-through to the customer files helper.
        /// </summary>
        public bool CustomerFilesVisible
        {
            set { _customerFilesViewModel.CustomerFilesVisible = value; }
        }

        #endregion
    }
}
