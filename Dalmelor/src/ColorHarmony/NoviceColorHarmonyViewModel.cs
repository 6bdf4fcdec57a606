/*
 * Drives the novice harmony wizard's category list and color-source choices from
 * INoviceColorHarmonyModel. Model Reload and ColorSelected events run on the dispatcher thread.
 * There they rebuild VisibleCategories and Choices and raise the visibility properties that switch
 * between step panels. Category indexes 0, 1 and 2 map to the source, color and harmony steps in
 * both directions. The _isUpdatingList flag marks programmatic list rebuilds so the selection
 * setters ignore them.
 */
#region Using

using System;
using System.Linq;
using SoldaTix;
using SoldaTix.MVVM;
using Dalmelor.LookupColor;
using Dalmelor.Novice;

#endregion Using

namespace Dalmelor.ColorHarmony
{
    public class NoviceColorHarmonyViewModel : ViewModelBase, IOptionsViewModel, IChoicesViewModel
    {
        public NoviceColorHarmonyViewModel(INoviceColorHarmonyModel model, IMessageShower shower)
        {
            _model = model;
            _shower = shower;

            VisibleCategories = new SmartObservableCollection<string>();
            Choices = new SmartObservableCollection<string>();

            // Handlers go through RunOnDispatcherThread so that the bound collections and property
            // notifications are updated on the dispatcher.
            _model.Reload += () => RunOnDispatcherThread((OnReloadEvent));
            _model.ColorSelected += () => RunOnDispatcherThread(OnColorSelected);
        }

        #region IChoicesViewModel Implementation

        /// <summary>
        /// Every category change is accepted.
        /// </summary>
        public bool ValidateCategorySelection(string newSelection)
        {
            return true;
        }

        public SmartObservableCollection<string> VisibleCategories { get; private set; }

        public int SelectedCategoryIndex
        {
            get { return _selectedCategoryIndex; }
            set
            {
                _selectedCategoryIndex = value;

                // don't process change requests from list selection updates
                if (_isUpdatingList)
                {
                    return;
                }

                try
                {
                    // Index 1 picks the color step that matches the current source. For example,
                    // the Measure source gives MeasureColor, and any other source gives
                    // LookupColor.
                    switch (value)
                    {
                        case 0:
                            _model.NoviceHarmonyStep = ENoviceHarmonyStep.ColorSource;
                            break;
                        case 1:
                            _model.NoviceHarmonyStep = _model.IsColorSourceMeasurement() ? ENoviceHarmonyStep.MeasureColor : ENoviceHarmonyStep.LookupColor;
                            break;
                        case 2:
                            _model.NoviceHarmonyStep = ENoviceHarmonyStep.Harmony;
                            break;
                        default:
                            // Indexes outside 0 to 2 throw and are shown as an error. The index is
                            // stored and notified anyway, while the step stays unchanged.
                            throw new ApplicationException(String.Format("Color Harmony does not support step '{0}'", value));
                    }
                    UpdateVisibleStep();
                }
                catch (Exception e)
                {
                    _shower.ShowError(Properties.Strings.ErrorSelectingColorHarmonyStep, e.Message);
                }
                OnPropertyChanged("SelectedCategoryIndex");
            }
        }

        #endregion

        #region IOptionsViewModel Implementation

        public SmartObservableCollection<string> Choices { get; private set; }

        public int SelectedChoiceIndex
        {
            get { return _selectedChoiceIndex; }
            set
            {
                _selectedChoiceIndex = value;
                // Notifications are suppressed only during a list rebuild.
                if (!_isUpdatingList)
                {
                    OnPropertyChanged("SelectedChoiceIndex");
                }
            }
        }

        public void OnSelectedChoiceChanged()
        {
            // An index of -1 (no selection) or an index past the list is ignored.
            if (SelectedChoiceIndex > -1 && SelectedChoiceIndex < Choices.Count)
            {
                try
                {
                    // The model setter may change the step, so the categories and panel visibility
                    // are recomputed afterwards.
                    _model.ColorSourceChoice = Choices[SelectedChoiceIndex];
                    UpdateVisibleCategories();
                    UpdateVisibleStep();
                }
                catch (Exception e)
                {
                    _shower.ShowError(Properties.Strings.ErrorSelectingColorHarmonyColorSource, e.Message);
                }
            }
        }

        public string CategoryTitle
        {
            get { return Properties.Strings.ColorHarmonyChooseColorSourceTitle; }
        }

        public string CategoryInstructions
        {
            get { return Properties.Strings.ColorHarmonyChooseColorSourceInstructions; }
        }

        /// <summary>
        /// Each visibility property compares against the single current step, so at most one of the
        /// four is true at a time.
        /// </summary>
        public bool SelectColorSourceVisible
        {
            get { return _model.NoviceHarmonyStep == ENoviceHarmonyStep.ColorSource; }
        }

        public bool MeasureColorVisible
        {
            get { return _model.NoviceHarmonyStep == ENoviceHarmonyStep.MeasureColor; }
        }

        public bool LookupColorVisible
        {
            get { return _model.NoviceHarmonyStep == ENoviceHarmonyStep.LookupColor; }
        }

        public bool HarmonyVisible
        {
            get { return _model.NoviceHarmonyStep == ENoviceHarmonyStep.Harmony; }
        }

        #endregion IOptionsViewModel implementation

        #region Private Methods

        private void OnReloadEvent()
        {
            Init();
            UpdateVisibleStep();
        }

        private void Init()
        {
            UpdateVisibleCategories();
            UpdateColorSourceChoices();
        }

        private void UpdateVisibleCategories()
        {
            // The flag covers Clear and AddRange so that selection changes raised by the list
            // binding do not move the wizard step.
            _isUpdatingList = true;
            VisibleCategories.Clear();
            VisibleCategories.AddRange(_model.GetAvailableCategories());
            _isUpdatingList = false;
            UpdateSelectedVisibleCategory();
        }

        private void UpdateSelectedVisibleCategory()
        {
            // The field is written directly, bypassing the setter, so the model step is only
            // reflected and not reapplied. A step outside the four cases leaves the index
            // unchanged but still notifies.
            switch (_model.NoviceHarmonyStep)
            {
                case ENoviceHarmonyStep.ColorSource:
                    _selectedCategoryIndex = 0;
                    break;

                case ENoviceHarmonyStep.LookupColor:
                case ENoviceHarmonyStep.MeasureColor:
                    _selectedCategoryIndex = 1;
                    break;

                case ENoviceHarmonyStep.Harmony:
                    _selectedCategoryIndex = 2;
                    break;
            }
            OnPropertyChanged("SelectedCategoryIndex");
        }

        private void UpdateColorSourceChoices()
        {
            _isUpdatingList = true;
            Choices.Clear();

            Choices.AddRange(_model.GetAvailableColorSources());

            _isUpdatingList = false;
            // Called after the flag is cleared so that the restored choice selection raises its
            // notification.
            UpdateSelectedColorSourceChoice();
        }

        private void UpdateSelectedColorSourceChoice()
        {
            string choice = _model.ColorSourceChoice;
            // After a reset the model choice is an empty string, which is not in Choices, so the
            // selection becomes -1.
            SelectedChoiceIndex = Choices.Contains(choice) ? Choices.IndexOf(choice) : -1;
        }

        private void OnColorSelected()
        {
            // A new color adds the Harmony category, so the categories are rebuilt before the
            // panels switch.
            UpdateVisibleCategories();
            UpdateVisibleStep();
        }

        private void UpdateVisibleStep()
        {
            OnPropertyChanged("SelectColorSourceVisible");
            OnPropertyChanged("MeasureColorVisible");
            OnPropertyChanged("LookupColorVisible");
            OnPropertyChanged("HarmonyVisible");
        }

        #endregion Private Methods

        #region Private Members

        private readonly INoviceColorHarmonyModel _model;
        private readonly IMessageShower _shower;
        private int _selectedCategoryIndex;
        private int _selectedChoiceIndex;
        private bool _isUpdatingList;

        #endregion Private Members
    }
}
