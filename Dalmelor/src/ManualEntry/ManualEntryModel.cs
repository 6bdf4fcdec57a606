/*
 * Drives a step-by-step manual formula entry: the user picks a paint line, walks through the
 * categories it offers, can optionally enter custom choices, and then reaches a formula editor
 * step. A customer file formula can be loaded instead, which skips straight to the editor. The
 * current step is an index: 0 is the paint line picker, the helper's categories follow, then an
 * optional custom step, then the editor. The selected paint line's database type decides which of
 * three option helpers answers category questions. Changes are pushed to the formula editor model,
 * and the view is told to reload or refresh through events.
 */
using System.Collections.Generic;
using System.Linq;
using Dalmelor.CustomerFiles;
using Dalmelor.FormulaResults;
using Dalmelor.Navigation;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles;

namespace Dalmelor.ManualEntry
{
    public class ManualEntryModel : IManualEntryModel, INavigationModeInitializer, ICustomerFileConsumer
    {
        public event GenericEventHandler Reload;
        public event GenericEventHandler RefreshView;

        /// <summary>
        /// Builds the sorted list of paint line databases that fills the picker at step 0.
        /// </summary>
        private readonly IPaintLineFactory _paintLineFactory;

        private readonly IManualEntryOptionsHelper _formulaBookOptionHelper;
        private readonly IManualEntryOptionsHelper _paintOptionsHelper;
        private readonly IManualEntryOptionsHelper _paintLineOptionHelper;
        /// <summary>
        /// Set only by LoadCustomerFile, and cleared by ClearCustomerFileFormula or ResetModel;
        /// while it is non-null the editor step is index 1 rather than one past the categories.
        /// </summary>
        private IFormulaColorItem _customerFileColorItem;

        private IDatabase _selectedPaintLine;

        /// <summary>
        /// Maps each picker display name back to its database, so a selected string can be turned
        /// into a paint line.
        /// </summary>
        private readonly Dictionary<string, IDatabase> _displayNameToPaintDatabases;

        private const int SelectPaintLineIndex = 0;

        /// <summary>
        /// Set when the user opts for custom entry; it adds one extra step, the custom step,
        /// between the last category and the editor.
        /// </summary>
        private bool _hasCustomChoiceSelected;

        private readonly IFormulaEditorModelManualEntry _formulaEditorModel;
        private readonly IFormulaResultsModel _formulaResultsModel;
        private readonly ISettingsWrapper _settingsWrapper;

        public ManualEntryModel(IPaintLineFactory paintLineFactory,
            IManualEntryOptionsHelper formulaBookOptionHelper,
            IManualEntryOptionsHelper paintOptionsHelper,
            IManualEntryOptionsHelper paintLineOptionHelper,
            IFormulaEditorModelManualEntry formulaEditorModel,
            IFormulaResultsModel formulaResultsModel,
            ISettingsWrapper settingsWrapper)
        {
            _paintLineFactory = paintLineFactory;
            _formulaBookOptionHelper = formulaBookOptionHelper;
            _paintOptionsHelper = paintOptionsHelper;
            _paintLineOptionHelper = paintLineOptionHelper;
            _formulaEditorModel = formulaEditorModel;
            _formulaResultsModel = formulaResultsModel;
            _settingsWrapper = settingsWrapper;
            // Must be created before ResetModel, which clears and refills this dictionary.
            _displayNameToPaintDatabases = new Dictionary<string, IDatabase>();

            ResetModel();
        }

        /// <summary>
        /// Returns the model to the paint line picker on entering this mode, hides results, blanks
        /// the editor with an empty item, and asks the view to reload.
        /// </summary>
        public void InitializeNavigationMode()
        {
            ResetModel();
            _formulaResultsModel.IsVisible = false;
            FireNoSelectionSelectedColorItemChanged();
            GenericEventHandlerHelper.FireEvent(Reload);
        }

        public bool IsCustomEntriesEntered
        {
            get { return HasCustomItemEntry(); }
        }

        public bool IsEditFormulaAvailable { get; private set; }

        public bool CustomerFileFormulaSelected
        {
            get { return _customerFileColorItem != null; }
        }

        /// <summary>
        /// With no paint line selected, only the single picker category is reported, titled after
        /// whether a customer file is loaded.
        /// </summary>
        public IList<string> GetAvailableCategories()
        {
            if (IsPaintLineSelected())
            {
                return Helper.GetAvailableCategories();
            }
            return new List<string>
            {
                FirstCategoryName
            };
        }

        private string FirstCategoryName
        {
            get
            {
                if (CustomerFileFormulaSelected)
                {
                    return Strings.ManualEntry;
                }
                return Strings.PaintLine;
            }
        }

        private int _currentCategoryIndex;

        /// <summary>
        /// Setting the index also pushes editor updates when a paint line is selected: it shows the
        /// full formula view at the editor step, and otherwise only the non-pigment option changes.
        /// With no paint line it only stores the value.
        /// </summary>
        public int CurrentCategoryIndex
        { 
            get { return _currentCategoryIndex;  }
            set 
            {
                _currentCategoryIndex = value;
                if(IsPaintLineSelected())
                {
                    if(IsEditFormulaVisible())
                    {
                        UpdateFormulaViewWithCurrentFormula();
                    }
                    else
                    {
                        UpdateSelectedOptionsChanged();
                    }
                }
            }
        }

        public bool IsCustomerFilesEnabled
        {
            get { return _settingsWrapper.CustomerFiles; }
        }

        /// <summary>
        /// Advances one step through the setter, which refreshes the editor. If more categories
        /// remain, their option list is reloaded. Otherwise it jumps to the editor unless a custom
        /// entry was started but not yet finished, in which case it stays on the custom step.
        /// </summary>
        public void IncrementCurrentCategoryIndex()
        {
            if (IsPaintLineSelected())
            {
                CurrentCategoryIndex++;

                if (HasNextOption())
                {
                    Helper.ReloadAvailableOptionList();
                }
                else if (!HasCustomItemEntry() || CustomItemEntryCompleted)
                {
                    SetFormulaSelected();
                }
            }
        }

        /// <summary>
        /// The custom step sits at the index equal to the number of category selections, just past
        /// the last category.
        /// </summary>
        public void IncrementCurrentCategoryIndexToCustomStep()
        {
            CurrentCategoryIndex = Helper.GetCategorySelections().Count;
        }

        private bool HasNextOption()
        {
            return IsPaintLineSelected() && Helper.HasNextCategory(CurrentCategoryIndex);
        }

        /// <summary>
        /// Custom values are never offered on the picker step or the can size step, nor at indexes
        /// past the last category.
        /// </summary>
        public bool IsCustomAvailableForCategory(int selectedCategoryIndex)
        {
            if (selectedCategoryIndex == 0 || Helper.IsCanSizeCategory(selectedCategoryIndex))
            {
                return false;
            }
            return selectedCategoryIndex < GetAvailableCategories().Count;
        }

        /// <summary>
        /// True only on the custom step, whose index equals the category count. For example, with 3
        /// categories the custom step is index 3.
        /// </summary>
        public bool IsCustomOptionsVisible()
        {
            return CurrentCategoryIndex != 0 &&  WasCustomOptionsSelected() && CurrentCategoryIndex == GetAvailableCategories().Count;
        }

        private bool WasCustomOptionsSelected()
        {
            return _hasCustomChoiceSelected;
        }

        /// <summary>
        /// For a customer file the editor is index 1. For a paint line it is one step past the
        /// custom step when custom was chosen, else right after the categories. For example, 3
        /// categories with custom chosen puts the editor at index 4, and without custom at index 3.
        /// </summary>
        public bool IsEditFormulaVisible()
        {
            if (CustomerFileFormulaSelected)
            {
                return CurrentCategoryIndex == 1;
            }

            if (IsPaintLineSelected() && IsEditFormulaAvailable)
            {
                int formulaEditorIndex = GetAvailableCategories().Count + (WasCustomOptionsSelected() ? 1 : 0);
                return CurrentCategoryIndex == formulaEditorIndex;
            }
            return false;
        }

        public string GetTitleForCategory(int selectedCategoryIndex)
        {
            if (selectedCategoryIndex == SelectPaintLineIndex)
            {
                return Strings.SelectPaintLineTitle;
            }
            return Helper.GetTitleForSelectedCategory(selectedCategoryIndex);
        }

        public string GetInstructionsForCategory(int selectedCategoryIndex)
        {
            if (selectedCategoryIndex == SelectPaintLineIndex)
            {
                return Strings.SelectPaintLineInstructions;
            }
            return Helper.GetInstructionsForCategory(selectedCategoryIndex);
        }
        
        /// <summary>
        /// Index 0 lists the picker's display names, and indexes beyond the categories get an empty
        /// list.
        /// </summary>
        public IList<string> GetChoicesForCategory(int selectedCategoryIndex)
        {
            if (selectedCategoryIndex == SelectPaintLineIndex)
            {
                return new List<string>(_displayNameToPaintDatabases.Keys);
            }
            if (selectedCategoryIndex < GetAvailableCategories().Count)
            {
                return Helper.GetChoicesForCategory(selectedCategoryIndex);
            }
            return new List<string>();
        }

        public string GetSelectedChoiceForOption(int selectedCategoryIndex)
        {
            if (IsPaintLineSelected())
            {
                if (selectedCategoryIndex == SelectPaintLineIndex)
                {
                    return GetDisplayNameForDatabase(_selectedPaintLine);
                }
                return Helper.GetSelectedChoiceForOption(selectedCategoryIndex);
            }
            return "";
        }

        /// <summary>
        /// Drops any loaded customer file first. On step 0 the paint line is switched before Helper
        /// is used, so the helper for the new database type handles the selection. A display name
        /// not in the dictionary makes the indexer throw. Any change resets custom state and editor
        /// availability.
        /// </summary>
        public void SetSelectedChoiceForOption(int categoryIndex, string selection)
        {
            ClearCustomerFileFormula();
            if (categoryIndex == SelectPaintLineIndex)
            {
                _selectedPaintLine = _displayNameToPaintDatabases[selection];
                _formulaEditorModel.Database = _selectedPaintLine;
            }
            Helper.SetSelectedChoiceForOption(categoryIndex, selection);
            ClearCustomEntries();
            IsEditFormulaAvailable = false;
            UpdateSelectedOptionsChanged();
        }

        public void SetCustomChoiceForProductOption(int productIndex, string customOption)
        {
            Helper.SetChoiceForProductOption(productIndex, customOption);
            UpdateSelectedOptionsChanged();
        }

        public void SetCustomBase(string baseOption)
        {
            Helper.SetBaseChoice(baseOption);
            UpdateSelectedOptionsChanged();
        }

        /// <summary>
        /// Unlike SetCustomCanSize, this stores the can size without pushing an editor update, and
        /// does nothing when no paint line is selected.
        /// </summary>
        public void OnCanSizeChanged(string canSize)
        {
            if (IsPaintLineSelected())
            {
                Helper.SetCanSizeChoice(canSize);
            }
        }

        public void SetCustomCanSize(string canSize)
        {
            Helper.SetCanSizeChoice(canSize);
            UpdateSelectedOptionsChanged();
        }

        /// <summary>
        /// Marks the custom path as chosen and has the helper fill empty selections for categories
        /// the user has not answered.
        /// </summary>
        public void SetCustomChoiceForOption()
        {
            if ( IsPaintLineSelected())
            {
                _hasCustomChoiceSelected = true;
                Helper.PopulateEmptySelectionsForAllMissingOptions();
            }
        }

        public string GetProductOptionChoice(int productOptionIndex)
        {
            if (IsPaintLineSelected())
            {
                return Helper.GetSelectedProductOptionChoice(productOptionIndex);   
            }
            return "";
        }
        
        public string GetCustomBaseName()
        {
            if (IsPaintLineSelected())
            {
                return Helper.GetSelectedBase();   
            }
            return "";
        }

        public IList<string> GetCustomCanSizes()
        {
            if (!IsPaintLineSelected())
            {
                return new List<string>();
            }
            return Helper.GetAvailableCanSizeNames();
        }

        public string GetSelectedCustomCanSize()
        {
            if (IsPaintLineSelected())
            {
                return Helper.GetSelectedCanSizeName();
            }
            return "";
        }
        
        /// <summary>
        /// Completes custom entry and moves straight to the editor; CustomItemEntryCompleted lets
        /// IncrementCurrentCategoryIndex go past the custom step later.
        /// </summary>
        public void SetCustomInformation()
        {
            if (IsPaintLineSelected())
            {
                _hasCustomChoiceSelected = true;
                CustomItemEntryCompleted = true;
                UpdateSelectedOptionsChanged();
                SetFormulaSelected();
            }
        }

        public string GetCustomProductHeading1()
        {
            if (!IsPaintLineSelected())
            {
                return "";
            }
            return Helper.Option1Title;
        }

        public string GetCustomProductHeading2()
        {
            if (!IsPaintLineSelected())
            {
                return "";
            }
            return Helper.Option2Title;
        }

        public string GetCustomProductHeading3()
        {
            if (!IsPaintLineSelected())
            {
                return "";
            }
            return Helper.Option3Title;
        }

        public string GetCustomProductHeading4()
        {
            if (!IsPaintLineSelected())
            {
                return "";
            }
            return Helper.Option4Title;
        }

        /// <summary>
        /// The index is reset through its setter while the previous paint line is still selected.
        /// After that, the helpers, editor items, results, and picker list are all rebuilt from
        /// scratch.
        /// </summary>
        private void ResetModel()
        {
            CurrentCategoryIndex = SelectPaintLineIndex;
            ClearCustomEntries();
            IsEditFormulaAvailable = false;
            _selectedPaintLine = null;
            _formulaBookOptionHelper.ResetModel();
            _paintOptionsHelper.ResetModel();
            _paintLineOptionHelper.ResetModel();
            _formulaEditorModel.EditorFormulaColorItem = null;
            _formulaEditorModel.OriginalFormulaColorItem = null;
            _customerFileColorItem = null;
            _formulaResultsModel.Reset();
            ReloadPaintDatabaseCollection();
        }

        private void ClearCustomEntries()
        {
            CustomItemEntryCompleted = false;
            _hasCustomChoiceSelected = false;
        }

        /// <summary>
        /// Names come from GetUniqueDisplayName over the whole sorted list so that lines with the
        /// same name still get distinct keys; Dictionary.Add throws if two names ever match.
        /// </summary>
        private void ReloadPaintDatabaseCollection()
        {
            _displayNameToPaintDatabases.Clear();
            List<IDatabase> sortedPaintLines = _paintLineFactory.GetSortedPaintLines();
            foreach (IDatabase database in sortedPaintLines)
            {
                _displayNameToPaintDatabases.Add(ColorCollectionFactory.GetUniqueDisplayName(database, sortedPaintLines), database);
            }
        }

        /// <summary>
        /// Sends an item with empty can size, base and color so the editor shows no selection.
        /// </summary>
        private void FireNoSelectionSelectedColorItemChanged()
        {
            FormulaColorItem formulaColorItem = new FormulaColorItem()
            {
                CanSize = string.Empty,
                ColorCollectionItem = new ColorCollectionItem(),
                BaseDisplayName = string.Empty,
                BaseIdentifierName = string.Empty,
            };
            _formulaEditorModel.UpdateNonPigmentChanges(formulaColorItem);
        }

        private bool IsPaintLineSelected()
        {
            return _selectedPaintLine != null;
        }

        /// <summary>
        /// Dereferences _selectedPaintLine, so callers check IsPaintLineSelected first. FormulaBook
        /// and Formulator types have their own helpers, and every other type uses the paint options
        /// helper.
        /// </summary>
        private IManualEntryOptionsHelper Helper
        {
            get
            {
                switch (_selectedPaintLine.Type)
                {
                    case EDatabaseType.FormulaBook:
                        return _formulaBookOptionHelper;
                    case EDatabaseType.Formulator:
                        return _paintLineOptionHelper;
                    default:
                        return _paintOptionsHelper;
                }
            }
        }

        /// <summary>
        /// A reverse lookup by reference. It returns the first matching key, or an empty string
        /// when the database is null or not listed.
        /// </summary>
        private string GetDisplayNameForDatabase(IDatabase database)
        {
            foreach (KeyValuePair<string, IDatabase> displayNameToPaintDatabase in _displayNameToPaintDatabases.Where(displayNameToPaintDatabase => displayNameToPaintDatabase.Value == database))
            {
                return displayNameToPaintDatabase.Key;
            }
            return "";
        }

        private bool HasCustomItemEntry()
        {
            return _hasCustomChoiceSelected;
        }

        private bool CustomItemEntryCompleted { get; set; }

        /// <summary>
        /// IsEditFormulaAvailable is set first because GetCurrentFormulaColorItem passes it to the
        /// helper. The index field is written directly, skipping the setter's updates, and the
        /// formula view is then refreshed once here.
        /// </summary>
        private void SetFormulaSelected()
        {
            IsEditFormulaAvailable = true;
            _currentCategoryIndex = Helper.GetAvailableCategories().Count + (HasCustomItemEntry() ? 1 : 0);
            UpdateFormulaViewWithCurrentFormula();
        }

        /// <summary>
        /// An editor item is built only when none exists, so a loaded customer file or an existing
        /// edit is kept rather than replaced.
        /// </summary>
        private void UpdateFormulaViewWithCurrentFormula()
        {
            if(null == _formulaEditorModel.EditorFormulaColorItem)
            {
                _formulaEditorModel.EditorFormulaColorItem = GetCurrentFormulaColorItem();
            }
            _formulaEditorModel.UpdateFormulaViewWithCurrentFormula();
        }

        private void UpdateSelectedOptionsChanged()
        {
            _formulaEditorModel.UpdateNonPigmentChanges(GetCurrentFormulaColorItem());
        }

        private IFormulaColorItem GetCurrentFormulaColorItem()
        {
            return Helper.CreateFormulaColorItemForManualEntry(_selectedPaintLine, IsEditFormulaAvailable);
        }

        public IDatabase SelectedPaintLine
        {
            get { return _selectedPaintLine; }
        }

        /// <summary>
        /// The four option checks report whether the helper has at least 1, 2, 3 or 4 product line
        /// categories. For example, a count of 2 enables options 1 and 2 only.
        /// </summary>
        public bool IsOption1Available()
        {
            if(!IsPaintLineSelected())
            {
                return false;
            }
            return Helper.GetTotalProductLineCategories() >= 1;
        }

        public bool IsOption2Available()
        {
            if(!IsPaintLineSelected())
            {
                return false;
            }
            return Helper.GetTotalProductLineCategories() >= 2;
        }

        public bool IsOption3Available()
        {
            if(!IsPaintLineSelected())
            {
                return false;
            }
            return Helper.GetTotalProductLineCategories() >= 3;
        }

        public bool IsOption4Available()
        {
            if(!IsPaintLineSelected())
            {
                return false;
            }
            return Helper.GetTotalProductLineCategories() >= 4;
        }

        /// <summary>
        /// Clears the editor items only when they came from a customer file, so the next formula
        /// view rebuilds them from the paint line.
        /// </summary>
        private void ClearCustomerFileFormula()
        {
            if(null != _customerFileColorItem)
            {
                _customerFileColorItem = null;
                _formulaEditorModel.EditorFormulaColorItem = null;
                _formulaEditorModel.OriginalFormulaColorItem = null;
            }
        }

        /// <summary>
        /// Resets everything, then uses the file's item as both the editor and the original
        /// formula. Index 1 is the editor step for customer files, and with no paint line selected
        /// the setter pushes no update. RefreshView lets the view redraw.
        /// </summary>
        public void LoadCustomerFile(IFormulaColorItem customerFileFormulaColorItem)
        {
            ResetModel();
            _formulaEditorModel.EditorFormulaColorItem = customerFileFormulaColorItem;
            _formulaEditorModel.OriginalFormulaColorItem = customerFileFormulaColorItem;
            _customerFileColorItem = customerFileFormulaColorItem;
            CurrentCategoryIndex = 1;
            IsEditFormulaAvailable = true;
            GenericEventHandlerHelper.FireEvent(RefreshView);
        }
    }
}
