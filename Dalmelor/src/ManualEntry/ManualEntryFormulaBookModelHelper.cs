/*
 * Drives a step-by-step manual entry selection: a paint line or color collection is picked first,
 * then its product menu options, then a can size and a base. Picked values live in one list with a
 * fixed slot layout: paint line at 0, options at 1..N, can size at N+1 and base at N+2, where N is
 * read from the loaded menu rows. After each change the list of category titles shown to the user
 * is rebuilt from that list, so it grows by one step per choice made. Choosing the paint line at
 * step 0 loads the menu rows and can sizes that every later step filters, so that choice has to
 * come before any other step. Once the steps are filled, CreateFormulaColorItemForManualEntry
 * turns the selections into a formula color item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using RaimaNet.Dao;
using System.Windows;
using ColorLibWrapper.ColorSpace;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Paint;
using GalsaRio.CustomerFiles;

namespace Dalmelor.ManualEntry
{
    public class ManualEntryFormulaBookModelHelper : IManualEntryOptionsHelper
    {
        /// <summary>
        /// Supplies delimiters, can sizes and menu rows for the database resolved from a chosen
        /// display name.
        /// </summary>
        private readonly IFormulaBookDao _formulaBookDao;
        private readonly PaintLineFactory _paintLineFactory;
        /// <summary>
        /// Category titles in step order; ReloadAvailableOptionList clears and refills this same
        /// instance rather than replacing it.
        /// </summary>
        private readonly ObservableCollection<string> _availableCategories;
	    /// <summary>
	    /// Chosen value per step, indexed by the slot layout; its length is how far the user has
	    /// progressed, and it decides which categories appear.
	    /// </summary>
	    private readonly List<string> _optionChoiceSelections;
	    /// <summary>
	    /// Filled together with _databaseDisplayNameList so a chosen display name can be resolved
	    /// back to its database, while the list keeps display order.
	    /// </summary>
	    private readonly Dictionary<string, IDatabase> _displayNameToFormulaBookDatabases;
        private readonly IList<string> _databaseDisplayNameList;
	    /// <summary>
	    /// Menu rows of the chosen paint line; null until a line is chosen, and every count and
	    /// index below treats null or empty as having no options.
	    /// </summary>
	    private IList<MenuBaseSelections> _availableMenuOptions;
		private IList<ICanSize> _availableCanSizes;
        private readonly Dictionary<string, IBase> _displayNameToBases;
        /// <summary>
        /// Decides which database type the step-0 list offers: formula books when true, color
        /// collections otherwise.
        /// </summary>
        private readonly bool _isPaintLineHelper;

        private const int SelectPaintLineStepIndex = 0;
		private const int NumberPreMenuOptions = 1;
		/// <summary>
		/// Can size and base follow the menu options, hence two slots after them.
		/// </summary>
		private const int NumberPostMenuOptions = 2;

        public ManualEntryFormulaBookModelHelper(IFormulaBookDao formulaBookDao, PaintLineFactory paintLineFactory, bool isPaintLineHelper = false)
        {
            _formulaBookDao = formulaBookDao;
            _paintLineFactory = paintLineFactory;
            _isPaintLineHelper = isPaintLineHelper;

            _availableCategories = new ObservableCollection<string>();
            _optionChoiceSelections = new List<string>();
            _displayNameToFormulaBookDatabases = new Dictionary<string, IDatabase>();
            _databaseDisplayNameList = new List<string>();
            _displayNameToBases = new Dictionary<string, IBase>();
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through this class show up in the
        /// caller's reference.
        /// </summary>
        public List<string> GetCategorySelections()
        {
            return _optionChoiceSelections;
        }

		/// <summary>
		/// The name list is cleared here because BuildFormulaBookDatabaseList clears only the
		/// dictionary; without this, names would be appended a second time.
		/// </summary>
		public void ResetModel()
	    {
            _displayNameToFormulaBookDatabases.Clear();
            _databaseDisplayNameList.Clear();
            _optionChoiceSelections.Clear();

			BuildFormulaBookDatabaseList();
            _displayNameToBases.Clear();
        }

		public ObservableCollection<string> GetAvailableCategories()
	    {
	        return _availableCategories;
	    }

        /// <summary>
        /// Returns null, not an empty string, for an index outside the steps chosen so far.
        /// </summary>
        public string GetSelectedChoiceForOption(int selectedOptionIndex)
        {
            if (selectedOptionIndex >= 0 && selectedOptionIndex < _optionChoiceSelections.Count)
            {
                return _optionChoiceSelections[selectedOptionIndex];
            }

            return null;
        }

	    public string GetSelectedProductOptionChoice(int productOptionIndex)
	    {
            // Product option indices are one larger than when information is provided in the selections list.
	        var expectedOptionChoice = productOptionIndex + 1;

            // The second check keeps non-option slots out; e.g. with N=1, product index 1 maps to
            // slot 2, the can size, and 1 < 1 fails, so an empty string comes back.
            if (expectedOptionChoice < _optionChoiceSelections.Count && productOptionIndex < NumberMenuOptions)
	        {
	            return _optionChoiceSelections[expectedOptionChoice];
	        }

            return String.Empty;
	    }

	    /// <summary>
	    /// Base sits at slot N+2, e.g. slot 4 with two options; an empty string comes back until
	    /// that many steps have been chosen.
	    /// </summary>
	    public string GetSelectedBase()
	    {
	        var expectedBaseIndex = ExpectedBaseIndex;

            if (expectedBaseIndex < _optionChoiceSelections.Count)
	        {
	            return _optionChoiceSelections[expectedBaseIndex];
	        }

            return String.Empty;
	    }

	    public string GetSelectedCanSizeName()
	    {
	        var expectedCanSizeIndex = ExpectedCanSizeIndex;

            if (expectedCanSizeIndex < _optionChoiceSelections.Count)
	        {
	            return _optionChoiceSelections[expectedCanSizeIndex];
	        }

            return String.Empty;
	    }

        public int GetTotalProductLineCategories()
        {
            return NumberMenuOptions;
        }

        /// <summary>
        /// Choosing step 0 loads the chosen line's menu rows and can sizes before the choice is
        /// stored. A line with no can sizes leaves only the paint line category and throws without
        /// storing the choice, although the menu rows have already been replaced.
        /// </summary>
        public void SetSelectedChoiceForOption(int selectedOptionIndex, string selectedChoice)
	    {
			if (selectedOptionIndex == SelectPaintLineStepIndex)
			{
                LoadAvailableMenuOptions(selectedChoice);
                LoadAvailableCanSizes(selectedChoice);
	            if (_availableCanSizes.Count == 0)
	            {
                    // No can sizes are available so reset the options and throw an exception
                    ResetAvailableOptionList();
                    throw new Exception();
	            }
                // A newly chosen line may have fewer options, so selections past its expected
                // count are dropped; e.g. moving from a 3-option line (6 slots) to a 1-option line
                // (4 slots) removes the last two.
                ClearSelectionsForAnyInvalidOptions();
			}

            // Replacing an existing slot rebuilds the category list as well; appending a new step
            // grows it.
            if (selectedOptionIndex < _optionChoiceSelections.Count)
            {
                _optionChoiceSelections[selectedOptionIndex] = selectedChoice;
                ReloadAvailableOptionList();
                return;
            }

            // Appending ignores selectedOptionIndex and puts the choice at the end, so it lands at
            // that index only when the index equals the current count.
            _optionChoiceSelections.Add(selectedChoice);

            ReloadAvailableOptionList();
	    }

        /// <summary>
        /// Pads every step not yet chosen with an empty string, except the can size slot, which
        /// gets the first available can size name. Because the list then reaches past the can size
        /// slot, the reload shows every category up to Base.
        /// </summary>
        public void PopulateEmptySelectionsForAllMissingOptions()
	    {
            for (var i = _optionChoiceSelections.Count; i < NumberExpectedCategories; ++i)
            {
                _optionChoiceSelections.Add(String.Empty);

                if (i == ExpectedCanSizeIndex)
                {
                    _optionChoiceSelections[i] = GetAvailableCanSizeNames()[0];
                }
            }

            ReloadAvailableOptionList();
	    }

        /// <summary>
        /// Only trims the tail beyond the expected count; selections inside the range are kept even
        /// if the new line does not offer them.
        /// </summary>
        public void ClearSelectionsForAnyInvalidOptions()
	    {
            while (_optionChoiceSelections.Count > NumberExpectedCategories)
            {
                _optionChoiceSelections.RemoveAt(_optionChoiceSelections.Count - 1);
            }
	    }

		public void ClearSelectedChoiceForOption(int selectedOptionIndex)
		{
            // Removes this step and every later one, so no later choice remains that was filtered
            // by the removed value; RemoveRange throws for a negative index or one past the count.
            _optionChoiceSelections.RemoveRange(selectedOptionIndex, _optionChoiceSelections.Count - selectedOptionIndex);
			ReloadAvailableOptionList();
		}

        public void ReloadAvailableOptionList()
        {
            // Rebuilds the titles from scratch: paint line always first, then the Build* chain
            // adds one title for each step the current selections allow.
            ResetAvailableOptionList();
            BuildFirstOption();
        }

		private void ResetAvailableOptionList()
		{
            _availableCategories.Clear();
            _availableCategories.Add(Strings.PaintLine);
		}

        /// <summary>
        /// Only the paint line and can size steps have instructions; every other step, base
        /// included, gets an empty string.
        /// </summary>
        public string GetInstructionsForCategory(int selectedCategoryIndex)
        {
            switch (selectedCategoryIndex)
            {
                case SelectPaintLineStepIndex:
                    return Strings.SelectPaintLineInstructions;
                default:
                    return ExpectedCanSizeIndex == selectedCategoryIndex ? Strings.SelectCanSizeInstructions : String.Empty;
            }
        }

        /// <summary>
        /// The can size check runs before the raw step numbers 1 to 3, so a can size slot numbered
        /// 2 or 3 gets the can size title; e.g. with one option, step 2 is Select can size, not
        /// option 2.
        /// </summary>
        public string GetTitleForSelectedCategory(int selectedCategoryIndex)
        {
            switch (selectedCategoryIndex)
            {
                case SelectPaintLineStepIndex:
                    return Strings.SelectPaintLineTitle;
                default:
                    if (ExpectedCanSizeIndex == selectedCategoryIndex)
                    {
                        return Strings.SelectCanSize;
                    }

                    switch (selectedCategoryIndex)
                    {
                        case 1:
                            return Strings.SelectOption1;
                        case 2:
                            return Strings.SelectOption2;
                        case 3:
                            return Strings.SelectOption3;
                        default:
                            return String.Empty;
                    }
            }
        }

        /// <summary>
        /// Accepts indices up to and including the category count, so the step just past the last
        /// shown category can still be queried.
        /// </summary>
        private bool IsInvalidCategoryIndex(int categoryIndex)
        {
            return categoryIndex < 0 || categoryIndex > _availableCategories.Count;
        }

        /// <summary>
        /// Step 0 returns true even before any menu rows are loaded, when the expected count would
        /// be 1. After that a step has a next one while it is below N+3, e.g. steps 1 to 4 with two
        /// options.
        /// </summary>
        public bool HasNextCategory(int categoryIndex)
        {
            if (categoryIndex == 0)
            {
                return true;
            }

            return categoryIndex < NumberExpectedCategories;
        }

	    public IList<string> GetAvailableCanSizeNames()
	    {
	        return _availableCanSizes.Select(availableCanSize => availableCanSize.Name).ToList();
	    }

	    public ICanSize GetCanSizeForName(string canSizeName)
	    {
	        // Exact name match; returns null when no loaded can size has the name.
	        return _availableCanSizes.FirstOrDefault(availableCanSize => availableCanSize.Name.Equals(canSizeName));
	    }

		/// <summary>
		/// Builds the item from the current selections. With no menu rows, the can size, volume and
		/// base stay empty, 0 and not custom. The product text is the last non-empty option, but
		/// only when isEditFormulaAvailable; otherwise it stays empty.
		/// </summary>
		public IFormulaColorItem CreateFormulaColorItemForManualEntry(IDatabase selectedPaintLine, bool isEditFormulaAvailable)
		{
		    IDelimiters delimiters = GetPaintLineDelimiters(selectedPaintLine);

		    string option1 = GetSelectedProductOptionChoice(0);
            string option2 = (NumberMenuOptions > 1) ? GetSelectedProductOptionChoice(1) : String.Empty;
            string option3 = (NumberMenuOptions > 2) ? GetSelectedProductOptionChoice(2) : String.Empty;
            string option4 = (NumberMenuOptions > 3) ? GetSelectedProductOptionChoice(3) : String.Empty;
            string lastOption = String.Empty;

            var selectedCanSizeName = string.Empty;
            var selectedCanVolume = 0f;
            var selectedBase = string.Empty;
            var customBase = false;
		    if (HasMenuOptions())
		    {
		        // A name not among the loaded can sizes leaves the name empty and the volume 0.
		        ICanSize canSize = GetCanSizeForName(GetSelectedCanSizeName());
		        if (canSize != null)
		        {
		            selectedCanSizeName = canSize.Name;
		            selectedCanVolume = canSize.Volume;
		        }

		        if (isEditFormulaAvailable)
                {
                    lastOption = GetLastOption(option1, option2, option3, option4);

                }

		        selectedBase = GetSelectedBase();

		        // A base is custom when it is not among the bases the current option selections
		        // allow, as computed for the base step.
		        customBase = !IsBaseAvailable(selectedBase);
		    }

			return new FormulaColorItem
			{
				CanSize = selectedCanSizeName,
				CanVolume = selectedCanVolume,
				Delimiters = delimiters,
				ColorCollectionItem = CreateManualEntryColorCollectionItem(selectedPaintLine, lastOption, selectedBase, selectedCanSizeName, selectedCanVolume),
				BaseDisplayName = selectedBase,
				BaseIdentifierName = selectedBase,
				IsCustomBase = customBase,
                PigmentQuantityList = null,

                Option1Title = String.IsNullOrEmpty(option1) ? String.Empty : Strings.Option1,
                Option2Title = String.IsNullOrEmpty(option2) ? String.Empty : Strings.Option2,
                Option3Title = String.IsNullOrEmpty(option3) ? String.Empty : Strings.Option3,
                Option4Title = String.IsNullOrEmpty(option4) ? String.Empty : Strings.Option4,

                Option1Value = option1,
                Option2Value = option2,
                Option3Value = option3,
                Option4Value = option4
			};
		}

        /// <summary>
        /// Uses the same filtered list the base step shows; if that step index is past the category
        /// count, the list is empty and every base counts as custom.
        /// </summary>
        private bool IsBaseAvailable(string selectedBase)
        {
            if (GetChoicesForCategory(ExpectedBaseIndex).Contains(selectedBase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each title appears, with a trailing colon, only when the book has at least that many
        /// options.
        /// </summary>
        public string Option1Title
	    {
            get { return NumberMenuOptions <= 0 ? string.Empty : Strings.Option1 + ":"; }
	    }

        public string Option2Title
	    {
            get { return NumberMenuOptions <= 1 ? string.Empty : Strings.Option2 + ":"; }
	    }

        public string Option3Title
        {
            get { return NumberMenuOptions <= 2 ? string.Empty : Strings.Option3 + ":"; }
        }

        public string Option4Title
        {
            get { return NumberMenuOptions <= 3 ? string.Empty : Strings.Option4 + ":"; }
        }

        /// <summary>
        /// Step 0 lists the database display names. Later steps depend on N, and an N of 0 (no menu
        /// rows) or above 3 throws an ApplicationException.
        /// </summary>
        public ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex)
		{
            if (IsInvalidCategoryIndex(selectedCategoryIndex))
            {
                return new ObservableCollection<string>();
            }

            if (selectedCategoryIndex == SelectPaintLineStepIndex)
            {
                return BuildCollection(_databaseDisplayNameList);
            }

		    switch (NumberMenuOptions)
		    {
				case 1:
                    return GetChoicesForCategoryForOneOptionFormulaBook(selectedCategoryIndex);
                case 2:
                    return GetChoicesForCategoryForTwoOptionFormulaBook(selectedCategoryIndex);
                case 3:
                    return GetChoicesForCategoryForThreeOptionFormulaBook(selectedCategoryIndex);
				default:
					throw new ApplicationException(string.Format("Cannot support a Formulabook with {0} number of product options", NumberMenuOptions));
		    }
		}

        /// <summary>
        /// One-option layout: option 1 at step 1, can size at step 2, and any higher step lists
        /// bases filtered by option 1.
        /// </summary>
        private ObservableCollection<string> GetChoicesForCategoryForOneOptionFormulaBook(int categoryIndex)
        {
            switch (categoryIndex)
            {
                case SelectPaintLineStepIndex:
                    return BuildCollection(_databaseDisplayNameList);
                case 1:
                    return GetOption1Choices();
                case 2:
                    return GetCanSizeChoices();
                default:
                    return GetBaseChoices(GetBestFilteredOptionsForOneSelection());
            }
        }

        /// <summary>
        /// Two-option layout: option 2 choices are limited to rows matching option 1, and the bases
        /// use both selections.
        /// </summary>
        private ObservableCollection<string> GetChoicesForCategoryForTwoOptionFormulaBook(int categoryIndex)
        {
            switch (categoryIndex)
            {
                case SelectPaintLineStepIndex:
                    return BuildCollection(_databaseDisplayNameList);
                case 1:
                    return GetOption1Choices();
                case 2:
                    return GetOption2Choices(GetBestFilteredOptionsForOneSelection());
                case 3:
                    return GetCanSizeChoices();
                default:
                    return GetBaseChoices(GetBestFilteredOptionsForTwoSelections());
            }
        }

        /// <summary>
        /// Three-option layout: each option step is filtered by all the options before it, and the
        /// bases use all three.
        /// </summary>
        private ObservableCollection<string> GetChoicesForCategoryForThreeOptionFormulaBook(int categoryIndex)
        {
            switch (categoryIndex)
            {
                case SelectPaintLineStepIndex:
                    return BuildCollection(_databaseDisplayNameList);
                case 1:
                    return GetOption1Choices();
                case 2:
                    return GetOption2Choices(GetBestFilteredOptionsForOneSelection());
                case 3:
                    return GetOption3Choices(GetBestFilteredOptionsForTwoSelections());
                case 4:
                    return GetCanSizeChoices();
                default:
                    return GetBaseChoices(GetBestFilteredOptionsForThreeSelections());
            }
        }

        private ObservableCollection<string> GetOption1Choices()
        {
            var observableCollection = new ObservableCollection<string>();
            // The Where runs lazily inside the foreach, so its Contains check sees the values
            // added in earlier iterations; this yields distinct values in first-seen order.
            foreach (var menuOptions in _availableMenuOptions.Where(menuOptions => !observableCollection.Contains(menuOptions.Option1)))
            {
                observableCollection.Add(menuOptions.Option1);
            }

            return observableCollection;
        }

        /// <summary>
        /// Same de-duplication as GetOption1Choices, applied to rows already filtered by option 1.
        /// </summary>
        private static ObservableCollection<string> GetOption2Choices(IEnumerable<MenuBaseSelections> filteredMenuOptions)
        {
            var observableCollection = new ObservableCollection<string>();
            foreach (var menuOptions in filteredMenuOptions.Where(menuOptions => !observableCollection.Contains(menuOptions.Option2)))
            {
                observableCollection.Add(menuOptions.Option2);
            }

            return observableCollection;
        }

        /// <summary>
        /// Same de-duplication, applied to rows filtered by options 1 and 2.
        /// </summary>
        private static ObservableCollection<string> GetOption3Choices(IEnumerable<MenuBaseSelections> filteredMenuOptions)
        {
            var observableCollection = new ObservableCollection<string>();
            foreach (var menuOptions in filteredMenuOptions.Where(menuOptions => !observableCollection.Contains(menuOptions.Option3)))
            {
                observableCollection.Add(menuOptions.Option3);
            }

            return observableCollection;
        }

        /// <summary>
        /// Lists every can size name in load order, without de-duplication.
        /// </summary>
        private ObservableCollection<string> GetCanSizeChoices()
        {
            var canSizes = new ObservableCollection<string>();
            foreach (var canSize in _availableCanSizes)
            {
                canSizes.Add(canSize.Name);
            }

            return canSizes;
        }

        /// <summary>
        /// Distinct base names in first-seen order from the filtered rows.
        /// </summary>
        private static ObservableCollection<string> GetBaseChoices(IEnumerable<MenuBaseSelections> filteredMenuOptions)
        {
            var observableCollection = new ObservableCollection<string>();
            foreach (var menuOptions in filteredMenuOptions.Where(menuOptions => !observableCollection.Contains(menuOptions.OptionBase.Name)))
            {
                observableCollection.Add(menuOptions.OptionBase.Name);
            }

            return observableCollection;
        }

        private static ObservableCollection<string> BuildCollection(IEnumerable<string> input)
        {
            var output = new ObservableCollection<string>();
            foreach (var item in input)
            {
                output.Add(item);
            }

            return output;
        }

        private IDelimiters GetPaintLineDelimiters(IDatabase selectedPaintLine)
        {
            return _formulaBookDao.GetDelimiters(selectedPaintLine);
        }

        /// <summary>
        /// A manual entry carries no measured color: empty color, no LCh and a hidden swatch. The
        /// base parameter fills Base whether or not that base is custom.
        /// </summary>
        private static ColorCollectionItem CreateManualEntryColorCollectionItem(IDatabase selectedPaintLine, string product, string customBase, string selectedCanSize, double selectedCanVolume)
        {
            return new ColorCollectionItem
                       {
                           Name = Strings.ManualEntry,
                           Number = String.Empty,
                           Color = Color.Empty,
                           LCh = null,
                           ColorCollection = String.Empty,
                           ColorCollectionPartNumber = String.Empty,
                           Product = product,
                           HexColor = ColorTranslator.ToHtml(Color.White),
                           PaintDatabase = selectedPaintLine.Name,
                           PaintDatabasePartNumber = selectedPaintLine.Part,
                           Base = customBase,
                           ColorCollectionDatabaseType = EDatabaseType.ColorCollection,
                           CanSize = selectedCanSize,
                           CanVolume = selectedCanVolume,
                           ColorSwatchVisible = Visibility.Hidden
                       };
        }

        /// <summary>
        /// Read from the first menu row only; 0 when no rows are loaded.
        /// </summary>
        private int NumberMenuOptions
        {
            get
            {
                if (!HasMenuOptions())
                {
                    return 0;
                }

                return _availableMenuOptions[0].NumberMenuOptions;
            }
        }

        private bool HasMenuOptions()
        {
            return _availableMenuOptions != null && _availableMenuOptions.Count > 0;
        }

        /// <summary>
        /// 1 until a line with menu rows is loaded, otherwise 1 + N + 2, e.g. 5 slots for two
        /// options.
        /// </summary>
        private int NumberExpectedCategories
        {
            get
            {
                if (!HasMenuOptions())
                {
                    return NumberPreMenuOptions;
                }

                return NumberPreMenuOptions + NumberMenuOptions + NumberPostMenuOptions;
            }
        }

        /// <summary>
        /// Keeps only databases of the current type, but makes their names unique against all
        /// databases; Dictionary.Add throws if two display names still collide.
        /// </summary>
        private void BuildFormulaBookDatabaseList()
        {
            _displayNameToFormulaBookDatabases.Clear();
            var allDatabases = _paintLineFactory.GetAllPaintLinesUnfilteredUnSorted();
            var databaseType = GetCurrentDatabaseType();
            foreach (var database in allDatabases.Where(database => database.Type == databaseType))
            {
                var displayName = ColorCollectionFactory.GetUniqueDisplayName(database, allDatabases);
                _displayNameToFormulaBookDatabases.Add(displayName, database);
                _databaseDisplayNameList.Add(displayName);
            }
        }

        private EDatabaseType GetCurrentDatabaseType()
        {
            return _isPaintLineHelper ?
                EDatabaseType.Formulabook :
                EDatabaseType.ColorCollection;
        }

        private IDatabase GetDatabaseForDisplayName(string displayName)
        {
            // The dictionary indexer throws KeyNotFoundException for a name not in the current
            // list.
            return _displayNameToFormulaBookDatabases[displayName];
        }

        private void LoadAvailableCanSizes(string databaseName)
        {
            // Replaces the can sizes of any previously chosen line.
            _availableCanSizes = _formulaBookDao.GetCanSizesForFormulaBook(GetDatabaseForDisplayName(databaseName));
        }

		private void LoadAvailableMenuOptions(string databaseName)
		{
            _availableMenuOptions = _formulaBookDao.GetMenuAndBaseSelectionsForDatabase(GetDatabaseForDisplayName(databaseName), new List<string>());
		}

        public bool IsCanSizeCategory(int categoryIndex)
        {
            // False for every index while no menu rows are loaded, since the can size index is
            // then -1 and step indices start at 0.
            return categoryIndex == ExpectedCanSizeIndex;
        }

        /// <summary>
        /// Overwrites an option slot (product index + 1) only when it already exists; it never
        /// appends and does not rebuild the categories.
        /// </summary>
        public void SetChoiceForProductOption(int productIndex, string customOption)
        {
            var expectedProductIndex = productIndex + 1;
            if (expectedProductIndex < _optionChoiceSelections.Count)
            {
                _optionChoiceSelections[expectedProductIndex] = customOption;
            }
        }

        /// <summary>
        /// Stores any value without checking it against the base choices, so a base outside that
        /// list is later reported as custom.
        /// </summary>
        public void SetBaseChoice(string baseChoice)
        {
            var expectedBaseIndex = ExpectedBaseIndex;
            if (expectedBaseIndex < _optionChoiceSelections.Count)
            {
                _optionChoiceSelections[expectedBaseIndex] = baseChoice;
            }
        }

        /// <summary>
        /// Unknown can size names are silently ignored, as is any call made before the can size
        /// slot exists.
        /// </summary>
        public void SetCanSizeChoice(string canSize)
        {
            var expectedCanSizeIndex = ExpectedCanSizeIndex;
            if (expectedCanSizeIndex < _optionChoiceSelections.Count && GetAvailableCanSizeNames().Contains(canSize))
           {
                _optionChoiceSelections[expectedCanSizeIndex] = canSize;
           }
        }

        /// <summary>
        /// Slot N+1, or -1 when no menu rows are loaded.
        /// </summary>
        private int ExpectedCanSizeIndex
        {
            get
            {
                if (!HasMenuOptions())
                {
                    return -1;
                }

                return NumberPreMenuOptions + NumberMenuOptions;
            }
        }

        /// <summary>
        /// Slot N+2, or -1 when no menu rows are loaded.
        /// </summary>
        private int ExpectedBaseIndex
        {
            get
            {
                if (!HasMenuOptions())
                {
                    return -1;
                }

                return NumberPreMenuOptions + NumberMenuOptions + 1; // Base index is 1 after Can Size
            }
        }

        /// <summary>
        /// Option 1 appears as soon as menu rows are loaded, before any option is chosen; each
        /// later Build method adds the next title only when the previous step has a selection.
        /// </summary>
        private void BuildFirstOption()
        {
            if (HasMenuOptions())
            {
                _availableCategories.Add(Strings.Option1);
                BuildSecondOption();
            }
        }

        /// <summary>
        /// With N=2: one selection shows Paint line and Option 1, two add Option 2, three add Can
        /// size, and four add Base.
        /// </summary>
        private void BuildSecondOption()
        {
            if (_optionChoiceSelections.Count < 2)
            {
                return;
            }

            if (NumberMenuOptions > 1)
            {
                _availableCategories.Add(Strings.Option2);
                BuildThirdOption();
            }
            else
            {
                BuildCanBaseOptions();
            }
        }

        private void BuildThirdOption()
        {
            if (_optionChoiceSelections.Count < 3)
            {
                return;
            }

            if (NumberMenuOptions > 2)
            {
                _availableCategories.Add(Strings.Option3);
                BuildLastOption();
            }
            else
            {
                BuildCanBaseOptions();
            }
        }

        private void BuildLastOption()
        {
            if (_optionChoiceSelections.Count < 4)
            {
                return;
            }

            BuildCanBaseOptions();
        }

        /// <summary>
        /// Base appears only after a can size is chosen, that is, once the list reaches past the
        /// can size slot.
        /// </summary>
        private void BuildCanBaseOptions()
        {
            _availableCategories.Add(Strings.CanSize);

            if (_optionChoiceSelections.Count > ExpectedCanSizeIndex)
            {
                _availableCategories.Add(Strings.Base);
            }
        }

        private IEnumerable<MenuBaseSelections> GetBestFilteredOptionsForOneSelection()
        {
            // Reads slot 1, so at least two selections are needed or the index throws. If no row
            // matches, all rows are returned, so a value not in the book does not leave the next
            // step empty.
            var filteredOptions = _availableMenuOptions.Where(menuOption => menuOption.Option1.Equals(_optionChoiceSelections[1])).ToList();
	        if (filteredOptions.Count > 0)
	        {
	            return filteredOptions;
	        }
			
            return _availableMenuOptions;
        }

        /// <summary>
        /// Narrows further by option 2 with the same fallback; e.g. rows (A,X), (A,Y), (B,X) with
        /// selections A and Z give (A,X) and (A,Y).
        /// </summary>
        private IEnumerable<MenuBaseSelections> GetBestFilteredOptionsForTwoSelections()
		{
            var filteredOptions = GetBestFilteredOptionsForOneSelection();
            var filteredOptions2 = filteredOptions.Where(menuOption => menuOption.Option2.Equals(_optionChoiceSelections[2])).ToList();
            if (filteredOptions2.Count > 0)
            {
                return filteredOptions2;
            }

            return filteredOptions;
		}

        /// <summary>
        /// Adds the option 3 filter on slot 3, again falling back to the previous result when
        /// nothing matches.
        /// </summary>
        private IEnumerable<MenuBaseSelections> GetBestFilteredOptionsForThreeSelections()
        {
            var filteredOptions = GetBestFilteredOptionsForTwoSelections();
            var filteredOptions2 = filteredOptions.Where(menuOption => menuOption.Option3.Equals(_optionChoiceSelections[3])).ToList();
            if (filteredOptions2.Count > 0)
            {
                return filteredOptions2;
            }

            return filteredOptions;
        }

        /// <summary>
        /// Returns the highest-numbered non-empty option; e.g. (A, B, empty, empty) gives B.
        /// </summary>
        private static string GetLastOption(string option1, string option2, string option3, string option4)
        {
            if (!string.IsNullOrEmpty(option4))
            {
                return option4;
            }
            if (!string.IsNullOrEmpty(option3))
            {
                return option3;
            }
            if (!string.IsNullOrEmpty(option2))
            {
                return option2;
            }
            if (!string.IsNullOrEmpty(option1))
            {
                return option1;
            }

            return string.Empty;
        }
    }
}
