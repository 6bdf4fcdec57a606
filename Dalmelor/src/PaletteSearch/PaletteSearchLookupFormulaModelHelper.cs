/*
 * Walks a user through choosing one stored formula for a color from a formula book.
 * SelectColorCollectionItem loads the color's formulas. Each later choice fills a slot of
 * _optionChoiceSelections whose number equals its category index; slot 0 is a step the category
 * list never names. After each choice _availableCategories is rebuilt, so up to three option steps
 * appear, followed by a can size step, and GetChoicesForCategory narrows each step by the earlier
 * slots. Overwriting a slot prunes later slots that stop matching, and once the slots match a
 * formula, GetGeneratedFormulas or CreateFormulaColorItemWithFormula turn it into a
 * FormulaColorItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Dalmelor.LookupColor;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using RaimaNet.Dao;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.ProductOptions;

namespace Dalmelor.PaletteSearch
{
    using Formula = RaimaNet.Dao.Formula;
	/// <summary>
	/// Implements ILookupColorModelHelper for formula books. The members tied to measurements,
	/// correction, custom items and paint databases throw ApplicationException instead of working.
	/// </summary>
	public class PaletteSearchLookupFormulaModelHelper : ILookupColorModelHelper
    {
        /// <summary>
        /// Source of the color's formulas, the can sizes for a paint database part number and the
        /// popup message for a formula.
        /// </summary>
        private readonly IFormulaBookDao _formulaBookDao;
		//database info
        private IList<Formula> _selectedItemFormulas;
		
		//option info
        private readonly ObservableCollection<string> _availableCategories;
        /// <summary>
        /// Slot n holds the choice for category index n: slot 0 for category 0, then the option
        /// choices, then the can size in the slot after the last option. Count alone shows how far
        /// the walk has gone: 3 means one option plus a can size, 4 two options, 5 three.
        /// IsOneOptionFormulaBook and its siblings rely on this, so slots must stay contiguous.
        /// </summary>
        private readonly List<string> _optionChoiceSelections;

        public PaletteSearchLookupFormulaModelHelper(IFormulaBookDao formulaBookDao)
        {
            _formulaBookDao = formulaBookDao;
            _availableCategories = new ObservableCollection<string>();
            _optionChoiceSelections = new List<string>();
        }

        /// <summary>
        /// Returns the live list, not a copy, so edits by the caller change the model's state
        /// directly.
        /// </summary>
        public List<string> GetCategorySelections()
        {
            return _optionChoiceSelections;
        }

        /// <summary>
        /// Clears only the choices; the loaded formulas and the category list stay until
        /// SelectColorCollectionItem or ReloadAvailableOptionList run.
        /// </summary>
        public void ResetModel()
        {
            _optionChoiceSelections.Clear();
        }

        /// <summary>
        /// Replaces the formula list with every formula the DAO returns for the item's name and
        /// number in the given database. Existing choices and categories are left as they are.
        /// </summary>
        public void SelectColorCollectionItem(IColorCollectionItem colorItem, IDatabase colorCollectionDatabase)
        {
            _selectedItemFormulas = _formulaBookDao.GetFormulasForFormulaBookColorAndNumber(colorCollectionDatabase, colorItem.Name, colorItem.Number, true);
        }

        /// <summary>
        /// Always throws ApplicationException, as do the other measurement, correction and custom
        /// item entry points in this class.
        /// </summary>
        public void SelectCustomColorCollectionItem(ReflectanceSet reflectanceSet)
        {
            throw new ApplicationException("Custom Color Collection items are not supported for Formula Book lookup.");
        }

        public void SetCustomMatchMeasurementTaken(bool isMeasurementTaken, GlossValue gloss, IEnumerable<EGeometry> measurementGeometry)
        {
            throw new ApplicationException("Formula Books can not generate formulas from a measurement....yet.  Maybe when linking is in place");
        }

        public void SetMistintMeasurementTaken(bool isMistintMeasurementTaken, GlossValue gloss)
        {
            throw new ApplicationException("Formula Books do not support correction");
        }

        public void SetTargetMeasurementTaken(bool isTargetMeasurementTaken, GlossValue gloss, IEnumerable<EGeometry> measurementGeometry)
        {
            throw new ApplicationException("Formula Books do not support correction");
        }

        /// <summary>
        /// Returns the shared instance that ReloadAvailableOptionList refills in place.
        /// </summary>
        public ObservableCollection<string> GetAvailableCategories()
        {
            return _availableCategories;
        }

        /// <summary>
        /// Out-of-range indexes, including negatives, give an empty string rather than throwing.
        /// </summary>
        public String GetSelectedChoiceForOption(int selectedOptionIndex)
        {
            if (selectedOptionIndex >= 0 && selectedOptionIndex < _optionChoiceSelections.Count)
            {
                return _optionChoiceSelections[selectedOptionIndex];
            }
            return string.Empty;
        }

        /// <summary>
        /// An index inside the list overwrites that slot and then prunes later slots that no longer
        /// fit, which also rebuilds the categories. Any index at or past Count appends to the end,
        /// so slots stay contiguous: with Count 2, passing 5 stores the choice in slot 2. A
        /// negative index takes the first branch, and the indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void SetSelectedChoiceForOption(int selectedOptionIndex, String selectedChoice)
        {
            if (selectedOptionIndex < _optionChoiceSelections.Count)
            {
                _optionChoiceSelections[selectedOptionIndex] = selectedChoice;
                RemoveInvalidOptionChoicesFromOptionChoiceList();
            }
            else
            {
                _optionChoiceSelections.Add(selectedChoice);
                ReloadAvailableOptionList();
            }
        }

        /// <summary>
        /// Drops the slot at the index and every later slot. RemoveRange throws if the index is
        /// negative or above Count, and an index equal to Count removes nothing. Categories are not
        /// rebuilt here.
        /// </summary>
        public void ClearSelectedChoiceForOption(int selectedOptionIndex)
        {
            _optionChoiceSelections.RemoveRange(selectedOptionIndex, _optionChoiceSelections.Count - selectedOptionIndex);
        }

        /// <summary>
        /// Rebuilds the category names from scratch, where position i is category index i + 1. A
        /// step is listed only once the slot before it is filled, so the list grows by one name per
        /// choice. Slots [x] give [Option1]. Slots [x, A] give [Option1, Option2] when A has
        /// Option2 values, or [Option1, CanSize] when it has none. The Option1 check reads
        /// _selectedItemFormulas once any slot is filled, so formulas must be loaded by then.
        /// </summary>
        public void ReloadAvailableOptionList()
        {
            ResetAvailableOptionList();

            if (DoesSelectedItemHaveOption1())
            {
                _availableCategories.Add(Strings.Option1);
                BuildSecondOption(_availableCategories);
            }
        }

        /// <summary>
        /// Clears the same instance instead of replacing it, so the collection handed out by
        /// GetAvailableCategories stays current for whoever holds it.
        /// </summary>
        public void ResetAvailableOptionList()
        {
            _availableCategories.Clear();
        }

        /// <summary>
        /// Category index n reads _availableCategories[n - 1], so index 0 or an index past the list
        /// throws ArgumentOutOfRangeException; IsInvalidCategoryIndex checks that range. Only the
        /// can size step has instructions.
        /// </summary>
        public String GetInstructionsForCategory(int selectedCategoryIndex)
        {
            var selectedCategory = _availableCategories[GetOptionIndex(selectedCategoryIndex)];
            if (selectedCategory.Equals(Strings.CanSize))
            {
                return Strings.SelectCanSizeInstructions;
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps the stored category name to its title resource, and unknown names give an empty
        /// string. The index rule is the same as in GetInstructionsForCategory.
        /// </summary>
        public String GetTitleForSelectedCategory(int selectedCategoryIndex)
        {
            var selectedCategory = _availableCategories[GetOptionIndex(selectedCategoryIndex)];
            if (string.IsNullOrEmpty(selectedCategory))
            {
                return string.Empty;
            }
            
            if (selectedCategory.Equals(Strings.Option1))
            {
                return Strings.SelectOption1;
            }
            if (selectedCategory.Equals(Strings.Option2))
            {
                return Strings.SelectOption2;
            }
            if (selectedCategory.Equals(Strings.Option3))
            {
                return Strings.SelectOption3;
            }
            if (selectedCategory.Equals(Strings.CanSize))
            {
                return Strings.SelectCanSize;
            }
            return string.Empty;
        }

        /// <summary>
        /// Category indexes start at 1 for Option1 while list positions start at 0; category 0 has
        /// no entry in the list.
        /// </summary>
        private static int GetOptionIndex(int categoryIndex)
        {
            return categoryIndex - 1;
        }

        /// <summary>
        /// Valid indexes run from 1 to the number of listed categories, e.g. 1 to 3 when the list
        /// is [Option1, Option2, CanSize].
        /// </summary>
        public bool IsInvalidCategoryIndex(int categoryIndex)
        {
            return categoryIndex < 1 || categoryIndex > _availableCategories.Count;
        }

        /// <summary>
        /// True when another step follows this one. Category 0 always leads to Option1. Categories
        /// 1, 2 and 3 are followed when the formulas matching the earlier slots have Option1,
        /// Option2 or Option3 values. Index 4 and above give false, as the can size step is the
        /// deepest.
        /// </summary>
        public bool HasNextCategory(int categoryIndex)
        {
            if (categoryIndex == 0)
            {
                return true;
            }
            if (categoryIndex == 1 && DoesSelectedItemHaveOption1())
            {
                return true;
            }
            if (categoryIndex == 2 && DoesSelectedItemHaveOption2())
            {
                return true;
            }
            return categoryIndex == 3 && DoesSelectedItemHaveOption3();
        }

        /// <summary>
        /// Categories 0 and 1 are never last, because Option1 is followed by at least the can size
        /// step. Category 2 or 3 is last when it turned out to be the can size step, i.e. no
        /// Option2 or Option3 exists for the earlier choices; any other index counts as last.
        /// </summary>
        public bool IsLastCategory(int categoryIndex)
        {
            if (categoryIndex == 0 || categoryIndex == 1)
            {
                return false;
            }
            if (categoryIndex == 2 && DoesSelectedItemHaveOption2())
            {
                return false;
            }
            if (categoryIndex == 3 && DoesSelectedItemHaveOption3())
            {
                return false;
            }
            return true;
        }

        public void GenerateFormulas(IDatabase selectedColorCollection, IColorCollectionItem selectedItem)
        {
        }

        public void GenerateFormulas(ReflectanceSet reflectanceSet, IColorCollectionItem selectedItem)
        {
            throw new ApplicationException("Formula Books can not generate formulas from a measurement....yet.  Maybe when linking is in place");
        }

        //Base Selection not applicable to FormulaBook
        public bool IsBaseSelectionStep(int categoryIndex)
        {
            return false;
        }

        //Illuminant Selection not applicable to FormulaBook
        public bool IsIlluminantSelectionStep(int categoryIndex)
        {
            return false;
        }

        public void GenerateCorrectionFormulas(IMeasurement mistintMeasurement, IMeasurement targetMeasurement, IColorCollectionItem targetMeasurementItem)
        {
            throw new ApplicationException("Formula Books do not support correction");
        }

        /// <summary>
        /// Requires a full set of slots that matches a stored formula (see HasEnoughForFormula);
        /// otherwise First throws InvalidOperationException or a slot read throws. Pigments are
        /// copied into a new ObservableCollection, so the item does not share the formula's own
        /// collection.
        /// </summary>
        public List<IFormulaColorItem> GetGeneratedFormulas(IColorCollectionItem colorCollectionItem)
        {
            var selectedFormula = GetFormulaForSelectedOptionChoices();

            var pigmentQuantityList = new ObservableCollection<IPigmentQuantity>();
            foreach (IPigmentQuantity pigmentQuantity in selectedFormula.PigmentQuantities)
            {
                pigmentQuantityList.Add(pigmentQuantity);
            }

            var formulaColorItem = new FormulaColorItem
                {
                    CanSize = selectedFormula.CanSize.Name,
                    CanVolume = selectedFormula.CanSize.Volume,
                    Delimiters = selectedFormula.Delimiters,
                    ColorCollectionItem = colorCollectionItem,
                    BaseDisplayName = selectedFormula.BaseName,
                    BaseIdentifierName = selectedFormula.BaseName,
                    PopupMessage = _formulaBookDao.GetFormulaMessage(colorCollectionItem.ColorCollectionPartNumber, selectedFormula.MessageID),
                    PigmentQuantityList = pigmentQuantityList,
                    Option1Title = GetOption1Title(),
                    Option2Title = GetOption2Title(),
                    Option3Title = GetOption3Title(),
                    Option1Value = GetOption1SelectedChoice(),
                    Option2Value = GetOption2SelectedChoice(),
                    Option3Value = GetOption3SelectedChoice()
                };

            // Can sizes come from the item's paint database part number. Each one that
            // FormulaBookCanSizeValidator rejects for this formula's MisFlags is listed as
            // unavailable.
            var availableCanSizes = _formulaBookDao.GetCanSizesForFormulaBook(colorCollectionItem.PaintDatabasePartNumber);
            foreach (ICanSize availableCanSize in availableCanSizes.Where(t => !FormulaBookCanSizeValidator.IsCanSizeAllowed(t.Number, selectedFormula.MisFlags)))
            {
                formulaColorItem.UnavailableCanSizes.Add(availableCanSize);
            }

            // One formula matches the choices, so the list holds exactly one item.
            return new List<IFormulaColorItem>{ formulaColorItem };
        }

        /// <summary>
        /// The can size slot has the same number as its category index. Both -1 (no CanSize
        /// category listed yet) and an unfilled slot give null. The ICanSize object is taken from
        /// the first loaded formula whose can size name equals the chosen text.
        /// </summary>
        public ICanSize GetSelectedCanSize()
        {
            var canSizeCategoryIndex = ExpectedCanSizeCategoryIndex;
            if (canSizeCategoryIndex <= 0 || _optionChoiceSelections.Count <= canSizeCategoryIndex)
                return null;

            var selectedCanSize = _optionChoiceSelections[canSizeCategoryIndex];

            return _selectedItemFormulas.
                Where(formula => formula.CanSize.Name.Equals(selectedCanSize)).
                Select(formula => formula.CanSize).
                FirstOrDefault();
        }

        /// <summary>
        /// Uses the same slot lookup as the overload above, but resolves the name against the can
        /// sizes the DAO lists for the item's paint database part number. A null item returns null
        /// before the DAO is called. Otherwise the DAO is queried before the slot check, so it runs
        /// even when null follows.
        /// </summary>
        public ICanSize GetSelectedCanSize(IColorCollectionItem colorCollectionItem)
        {
            if (colorCollectionItem == null)
                return null;

            var canSizeCategoryIndex = ExpectedCanSizeCategoryIndex;
            var availableCanSizesBasedonProductLines = _formulaBookDao.GetCanSizesForFormulaBook(colorCollectionItem.PaintDatabasePartNumber);
            if (canSizeCategoryIndex <= 0 || _optionChoiceSelections.Count <= canSizeCategoryIndex)
                return null;

            var selectedCanSize = _optionChoiceSelections[canSizeCategoryIndex];

            return availableCanSizesBasedonProductLines.
                Where(canSize => canSize.Name.Equals(selectedCanSize)).
                FirstOrDefault();
        }

        /// <summary>
        /// Counts option levels across all loaded formulas, not only those matching the current
        /// choices. No formulas gives 0, any Option2 gives 2 (or 3 if any Option3 exists too), and
        /// otherwise 1. An Option3 without any Option2 still counts as 1.
        /// </summary>
        public int GetTotalProductLineCategories()
        {
            if (_selectedItemFormulas == null || _selectedItemFormulas.Count < 1)
                return 0;

            if (HasOption2(_selectedItemFormulas))
            {
                return HasOption3(_selectedItemFormulas) ? 3 : 2;
            }

            return 1;
        }

        /// <summary>
        /// Only replaces an existing can size slot, and only with a name that GetChoicesForCategory
        /// offers for that step. Empty input, a missing step, an unfilled slot or an unknown name
        /// leave the choices unchanged. Unlike SetSelectedChoiceForOption, no pruning or category
        /// rebuild follows.
        /// </summary>
        public void SetCanSize(string cansize)
        {
            if (string.IsNullOrEmpty(cansize))
                return;

            int canSizeCategoryIndex = ExpectedCanSizeCategoryIndex;

            if (canSizeCategoryIndex <= 0 || _optionChoiceSelections.Count <= canSizeCategoryIndex)
                return;

            // check if cansize is from the list of can sizes.
            if(GetChoicesForCategory(canSizeCategoryIndex).Contains(cansize))
                _optionChoiceSelections[canSizeCategoryIndex] = cansize;
        }

        public int GetCanSizeIndex()
        {
            return ExpectedCanSizeCategoryIndex;
        }

        /// <summary>
        /// Position of CanSize in the category list plus one, which is both its category index and
        /// its slot number; -1 while the can size step is not listed yet.
        /// </summary>
        private int ExpectedCanSizeCategoryIndex
        {
            get
            {
                for (int i = 0; i < _availableCategories.Count; i++)
                {
                    if (_availableCategories[i].Equals(Strings.CanSize))
                    {
                        return (i + 1); // this is plus one because the category index is one more then options.
                    }
                }
                return -1;
            }
        }

        public IDatabase GetSelectedPaintDatabase()
        {
            throw new ApplicationException("FormulaBookModelHelper does not support Paint Databases");
        }

        public string GetPaintLineSelectionForDatabase(IDatabase paintDatabase)
        {
            throw new ApplicationException("Not supported for FormulaBook databases");
        }

        #region IsEFBCrossLinked

        /// <summary>
        /// Always false; assigned values are discarded.
        /// </summary>
        public bool IsEFBCrossLinked
        {
            get { return false; }
            set { }
        }

        #endregion
        
		/// <summary>
		/// Carries only the color item and the option titles and values chosen so far; no pigments,
		/// can size or base are set.
		/// </summary>
		public FormulaColorItem CreateFormulaColorItem(IColorCollectionItem colorCollectionItem)
        {
            var formulaColorItem = new FormulaColorItem
                {
                    ColorCollectionItem = colorCollectionItem,
                    Option1Title = GetOption1Title(),
                    Option2Title = GetOption2Title(),
                    Option3Title = GetOption3Title(),
                    Option1Value = GetOption1SelectedChoice(),
                    Option2Value = GetOption2SelectedChoice(),
                    Option3Value = GetOption3SelectedChoice(),
                    PigmentQuantityList = null
                };
            return formulaColorItem;
        }

        /// <summary>
        /// Has the same preconditions as GetGeneratedFormulas.
        /// </summary>
        public FormulaColorItem CreateFormulaColorItemWithFormula(IColorCollectionItem item, IGeneratedFormulaItem selectedFormulaItem)
        {
            var selectedFormula = GetFormulaForSelectedOptionChoices();

            // Copies the passed item with the formula's can size and volume in place of the
            // originals, leaving the passed item unchanged. Product takes slot Count - 2, the slot
            // just before the can size, which is the deepest option chosen: with slots [x, A, B,
            // 1L] it is B.
            var colorCollectionItem = new ColorCollectionItem
                {
                    Name = item.Name,
                    Number = item.Number,
                    Color = item.Color,
                    LCh = item.LCh,
                    ColorSwatchVisible = item.ColorSwatchVisible,
                    HexColor = item.HexColor,
                    ColorCollection = item.ColorCollection,
                    ColorCollectionPartNumber = item.ColorCollectionPartNumber,
                    CanSize = selectedFormula.CanSize.Name,
                    CanVolume = (double)selectedFormula.CanSize.Volume,
                    PaintDatabase = item.PaintDatabase,
                    PaintDatabasePartNumber = item.PaintDatabasePartNumber,
                    ColorCollectionDatabaseType = item.ColorCollectionDatabaseType,
                    Base = item.Base,
                    // this line to update the product line to those changed on the formula
                    Product = _optionChoiceSelections[_optionChoiceSelections.Count - 2],
                };

            var pigmentQuantityList = new ObservableCollection<IPigmentQuantity>();
            foreach (var pigmentQuantity in selectedFormula.PigmentQuantities)
            {
                pigmentQuantityList.Add(pigmentQuantity);
            }

            // Built like the item in GetGeneratedFormulas, but without the list of unavailable can
            // sizes.
            var formulaColorItem = new FormulaColorItem
            {
                CanSize = selectedFormula.CanSize.Name,
                CanVolume = selectedFormula.CanSize.Volume,
                Delimiters = selectedFormula.Delimiters,
                ColorCollectionItem = colorCollectionItem,
                BaseDisplayName = selectedFormula.BaseName,
                BaseIdentifierName = selectedFormula.BaseName,
                PigmentQuantityList = pigmentQuantityList,
                Option1Title = GetOption1Title(),
                Option2Title = GetOption2Title(),
                Option3Title = GetOption3Title(),
                Option1Value = GetOption1SelectedChoice(),
                Option2Value = GetOption2SelectedChoice(),
                Option3Value = GetOption3SelectedChoice(),
                PopupMessage = _formulaBookDao.GetFormulaMessage(colorCollectionItem.ColorCollectionPartNumber, selectedFormula.MessageID)
            };
            return formulaColorItem;
        }

        /// <summary>
        /// Each step's choices are filtered by the slots before it. A step with no option values at
        /// its level offers can sizes instead, matching how BuildSecondOption and BuildThirdOption
        /// name it. Index 4, listed only when there are three options, filters by all three and
        /// offers can sizes. Values are distinct, in first-seen order.
        /// </summary>
        public ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex)
        {            
            if (IsInvalidCategoryIndex(selectedCategoryIndex))
            {
                return new ObservableCollection<string>();
            }

            if (selectedCategoryIndex == 1)
            {
                return GetOption1Choices();
            }
            if (selectedCategoryIndex == 2)
            {
                // Slot 1 holds the Option1 choice. Category 2 exists only once that slot is
                // filled, so the read stays in range.
                var filteredFormulas = _selectedItemFormulas.Where(formula => formula.Option1.Equals(_optionChoiceSelections[1])).ToList();
                if (HasOption2(filteredFormulas))
                {
                    return GetOption2Choices(filteredFormulas);
                }
                return GetCanSizeChoices(filteredFormulas);
            }
            if (selectedCategoryIndex == 3)
            {
                var filteredFormulas = _selectedItemFormulas.Where(formula => formula.Option1.Equals(_optionChoiceSelections[1]) && formula.Option2.Equals(_optionChoiceSelections[2])).ToList();
                if (HasOption3(filteredFormulas))
                {
                    return GetOption3Choices(filteredFormulas);
                }
                return GetCanSizeChoices(filteredFormulas);
            }
            var filteredFormulasForCanSize = _selectedItemFormulas.Where(formula => formula.Option1.Equals(_optionChoiceSelections[1]) && formula.Option2.Equals(_optionChoiceSelections[2]) && formula.Option3.Equals(_optionChoiceSelections[3])).ToList();
            return GetCanSizeChoices(filteredFormulasForCanSize);
        }

        /// <summary>
        /// Count decides which slot holds the can size: 3 slots put it at 2, 4 at 3, and 5 at 4.
        /// Returns true only when some formula matches every option slot and the can size; any
        /// other Count gives false.
        /// </summary>
        public bool HasEnoughForFormula()
        {
            if (IsOneOptionFormulaBook())
            {
                return _selectedItemFormulas.Any(formula => formula.Option1.Equals(_optionChoiceSelections[1]) && formula.CanSize.Name.Equals(_optionChoiceSelections[2]));
            }
            if (IsTwoOptionFormulaBook())
            {
                return _selectedItemFormulas.Any(formula => formula.Option1.Equals(_optionChoiceSelections[1]) && formula.Option2.Equals(_optionChoiceSelections[2]) && formula.CanSize.Name.Equals(_optionChoiceSelections[3]));
            }
            return IsThreeOptionFormulaBook() && _selectedItemFormulas.Any(formula => formula.Option1.Equals(_optionChoiceSelections[1]) && formula.Option2.Equals(_optionChoiceSelections[2]) && formula.Option3.Equals(_optionChoiceSelections[3]) && formula.CanSize.Name.Equals(_optionChoiceSelections[4]));
        }

        /// <summary>
        /// The Option1 step is offered only after slot 0 is filled and when any loaded formula has
        /// an Option1 value.
        /// </summary>
        private bool DoesSelectedItemHaveOption1()
        {
            return _optionChoiceSelections.Count > 0 && _selectedItemFormulas.Any(formula => formula.Option1 != null);
        }

        /// <summary>
        /// Option2 exists for the current Option1 choice when any formula with that Option1 has an
        /// Option2.
        /// </summary>
        private bool DoesSelectedItemHaveOption2()
        {
            return _optionChoiceSelections.Count > 1 && _selectedItemFormulas.Any(formula => formula.Option1.Equals(_optionChoiceSelections[1]) && formula.Option2 != null);
        }

        /// <summary>
        /// Formulas must match both slot 1 and slot 2. The null check on Option2 comes before
        /// Equals, so formulas without an Option2 are skipped.
        /// </summary>
        private bool DoesSelectedItemHaveOption3()
        {
            return _optionChoiceSelections.Count > 2 && _selectedItemFormulas.Any(formula => formula.Option1.Equals(_optionChoiceSelections[1]) && formula.Option2 != null && formula.Option2.Equals(_optionChoiceSelections[2]) && formula.Option3 != null);
        }

        /// <summary>
        /// The title appears only once slot 1 is filled.
        /// </summary>
        private string GetOption1Title()
        {
            return _optionChoiceSelections.Count <= 1 ? string.Empty : Strings.Option1;
        }

        /// <summary>
        /// Slot 2 is the Option2 choice only when HasNextCategory(2) confirms that Option2 exists;
        /// otherwise slot 2 holds a can size and no Option2 title is given.
        /// </summary>
        private string GetOption2Title()
        {
            if (_optionChoiceSelections.Count <= 2 || !HasNextCategory(2))
            {
                return string.Empty;
            }
            return Strings.Option2;
        }

        /// <summary>
        /// Same rule one level deeper: slot 3 counts as Option3 only when Option3 exists for the
        /// earlier choices.
        /// </summary>
        private string GetOption3Title()
        {
            if (_optionChoiceSelections.Count <= 3 || !HasNextCategory(3))
            {
                return string.Empty;
            }
            return Strings.Option3;
        }

        private string GetOption1SelectedChoice()
        {
            return _optionChoiceSelections.Count <= 1 ? string.Empty : _optionChoiceSelections[1];
        }

        /// <summary>
        /// Uses the same test as GetOption2Title, so a can size in slot 2 is never reported as an
        /// Option2 value.
        /// </summary>
        private string GetOption2SelectedChoice()
        {
            if (_optionChoiceSelections.Count <= 2 || !HasNextCategory(2))
            {
                return string.Empty;
            }
            return _optionChoiceSelections[2];
        }

        /// <summary>
        /// Uses the same test as GetOption3Title, so a can size in slot 3 is never reported as an
        /// Option3 value.
        /// </summary>
        private string GetOption3SelectedChoice()
        {
            if (_optionChoiceSelections.Count <= 3 || !HasNextCategory(3))
            {
                return string.Empty;
            }
            return _optionChoiceSelections[3];
        }

        /// <summary>
        /// Picks the first formula matching all slots; the branch follows Count as in
        /// HasEnoughForFormula. Any Count other than 3 or 4 is read as three options. Call only
        /// after HasEnoughForFormula returns true: with no match First throws
        /// InvalidOperationException, and with fewer than 5 slots the last branch can throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private Formula GetFormulaForSelectedOptionChoices()
        {
                if (IsOneOptionFormulaBook())
                {
                    return _selectedItemFormulas.First(formula => formula.Option1.Equals(_optionChoiceSelections[1]) && formula.CanSize.Name.Equals(_optionChoiceSelections[2]));
                }
                if (IsTwoOptionFormulaBook())
                {
                    return _selectedItemFormulas.First(formula => formula.Option1.Equals(_optionChoiceSelections[1]) && formula.Option2.Equals(_optionChoiceSelections[2]) && formula.CanSize.Name.Equals(_optionChoiceSelections[3]));
                }
            return _selectedItemFormulas.First(formula => formula.Option1.Equals(_optionChoiceSelections[1]) && formula.Option2.Equals(_optionChoiceSelections[2]) && formula.Option3.Equals(_optionChoiceSelections[3]) && formula.CanSize.Name.Equals(_optionChoiceSelections[4]));
        }

        /// <summary>
        /// Count 3 means slot 0, one option and a can size.
        /// </summary>
        private bool IsOneOptionFormulaBook()
        {
            return _optionChoiceSelections.Count == 3;
        }

        private bool IsTwoOptionFormulaBook()
        {
            return _optionChoiceSelections.Count == 4;
        }

        private bool IsThreeOptionFormulaBook()
        {
            return _optionChoiceSelections.Count == 5;
        }

        /// <summary>
        /// The query is lazy, so each choices.Contains check sees the values added by earlier loop
        /// passes. This removes duplicates while keeping first-seen order; materializing the query
        /// before the loop would let duplicates through.
        /// </summary>
        private static ObservableCollection<string> GetOption2Choices(IEnumerable<Formula> filteredFormulas)
        {
             var choices = new ObservableCollection<string>();
             foreach (var option2 in from formula in filteredFormulas
                                     select formula.Option2 into option2
                                     where !choices.Contains(option2)
                                     select option2)
            {
                choices.Add(option2);
            }
            return choices;
        }

        /// <summary>
        /// Removes duplicates with the same deferred evaluation as GetOption2Choices.
        /// </summary>
        private static ObservableCollection<string> GetOption3Choices(IEnumerable<Formula> filteredFormulas)
        {
            var choices = new ObservableCollection<string>();
            foreach (var option3 in from formula in filteredFormulas
                                     select formula.Option3 into option3
                                     where !choices.Contains(option3)
                                     select option3)
            {
                choices.Add(option3);
            }
            return choices;
        }

        /// <summary>
        /// Removes duplicate can size objects with the same lazy Contains pattern, using ICanSize
        /// equality. The rest go to CanSize.GetAllDistinctOrderedCanSizes, and their names are
        /// returned in the order it yields.
        /// </summary>
        private static ObservableCollection<string> GetCanSizeChoices(IEnumerable<Formula> filteredFormulas)
        {
            List<ICanSize> canSizes = new List<ICanSize>();
            foreach (var canSize in from formula in filteredFormulas
                                    select formula.CanSize into canSize
                                    where !canSizes.Contains(canSize)
                                    select canSize)
            {
                canSizes.Add(canSize);
            }

            var allCanSizes = CanSize.GetAllDistinctOrderedCanSizes(canSizes);
            
            var choices = new ObservableCollection<string>();
            foreach (var canSize in allCanSizes)
            {
                choices.Add(canSize.Name);
            }
            return choices;
        }

        /// <summary>
        /// Runs after a slot is overwritten. Checks the slots from 1 onward against the formulas,
        /// filtering each level by the one before, and cuts the list at the first slot no formula
        /// fits; then it rebuilds the categories. Example: slots [x, A, B, 1L] with slot 1 changed
        /// to C, where C's formulas have Option2 values but none equal B. The slots become [x, C]
        /// and the categories [Option1, Option2].
        /// </summary>
        private void RemoveInvalidOptionChoicesFromOptionChoiceList()
        {
            if (_optionChoiceSelections.Count > 1)
            {
                var filteredFormulas = _selectedItemFormulas.Where(formula => formula.Option1.Equals(_optionChoiceSelections[1])).ToList();
                // No formula has the new Option1 value, so every slot after 0 is dropped.
                if (filteredFormulas.Count == 0)
                {
                    _optionChoiceSelections.RemoveRange(1, _optionChoiceSelections.Count - 1); //remove the rest
                }
                else
                {
                    VerifySecondOptionChoiceSelectionStillValid(filteredFormulas);
                }
            }
            ReloadAvailableOptionList();
        }

        /// <summary>
        /// Slot 2 is read as Option2 when the filtered formulas have Option2 values and as a can
        /// size otherwise, matching BuildSecondOption.
        /// </summary>
        private void VerifySecondOptionChoiceSelectionStillValid(List<Formula> filteredFormulas)
        {
            if (_optionChoiceSelections.Count > 2)
            {
                if (HasOption2(filteredFormulas))
                {
                    filteredFormulas = filteredFormulas.Where(formula => formula.Option2.Equals(_optionChoiceSelections[2])).ToList();
                    if (filteredFormulas.Count == 0)
                    {
                        _optionChoiceSelections.RemoveRange(2, _optionChoiceSelections.Count - 2); //remove the rest
                    }
                    else
                    {
                        VerifyThirdOptionChoiceSelectionStillValid(filteredFormulas);
                    }
                }
                else if (!DoesCanSizeSelectionMatch(filteredFormulas, _optionChoiceSelections[2]))
                {
                    _optionChoiceSelections.RemoveRange(2, _optionChoiceSelections.Count - 2); //remove the rest
                }
            }
        }

        /// <summary>
        /// Same check one level deeper: slot 3 is either Option3 or a can size.
        /// </summary>
        private void VerifyThirdOptionChoiceSelectionStillValid(List<Formula> filteredFormulas)
        {
            if (_optionChoiceSelections.Count > 3)
            {
                if (HasOption3(filteredFormulas))
                {
                    filteredFormulas = filteredFormulas.Where(formula => formula.Option3.Equals(_optionChoiceSelections[3])).ToList();
                    if (filteredFormulas.Count == 0)
                    {
                        _optionChoiceSelections.RemoveRange(3, _optionChoiceSelections.Count - 3); //remove the rest
                    }
                    else
                    {
                        VerifyFourthOptionChoiceSelectionStillValid(filteredFormulas);
                    }
                }
                else if (!DoesCanSizeSelectionMatch(filteredFormulas, _optionChoiceSelections[3]))
                {
                    _optionChoiceSelections.RemoveRange(3, _optionChoiceSelections.Count - 3); //remove the rest
                }
            }
        }

        /// <summary>
        /// With three options, slot 4 can only hold a can size.
        /// </summary>
        private void VerifyFourthOptionChoiceSelectionStillValid(IEnumerable<Formula> filteredFormulas)
        {
            if (_optionChoiceSelections.Count > 4 && !DoesCanSizeSelectionMatch(filteredFormulas, _optionChoiceSelections[4]))
            {
                _optionChoiceSelections.RemoveRange(4, _optionChoiceSelections.Count - 4); //remove the rest
            }
        }

        /// <summary>
        /// A single formula with a value is enough to make the whole level present.
        /// </summary>
        private static bool HasOption2(IEnumerable<Formula> formulas)
        {
            return formulas.Any(formula => formula.Option2 != null);
        }

        private static bool HasOption3(IEnumerable<Formula> formulas)
        {
            return formulas.Any(formula => formula.Option3 != null);
        }

        /// <summary>
        /// Compares by can size name, the same text that is stored in the slots.
        /// </summary>
        private static bool DoesCanSizeSelectionMatch(IEnumerable<Formula> formulas, String canSizeSelection)
        {
            return formulas.Any(formula => formula.CanSize.Name.Equals(canSizeSelection));
        }

        /// <summary>
        /// Adds the step after Option1 once slot 1 is filled: Option2 when the Option1 choice has
        /// Option2 values, otherwise CanSize, which ends the chain.
        /// </summary>
        private void BuildSecondOption(ICollection<string> availableOptions)
        {
            if (_optionChoiceSelections.Count >= 2)
            {
                if (DoesSelectedItemHaveOption2())
                {
                    availableOptions.Add(Strings.Option2);
                    BuildThirdOption(availableOptions);
                }
                else
                {
                    availableOptions.Add(Strings.CanSize);
                }
            }
        }

        /// <summary>
        /// Applies the same rule once slot 2 is filled, adding either Option3 or CanSize.
        /// </summary>
        private void BuildThirdOption(ICollection<string> availableOptions)
        {
            if (_optionChoiceSelections.Count >= 3)
            {
                if (DoesSelectedItemHaveOption3())
                {
                    availableOptions.Add(Strings.Option3);
                    BuildLastOption(availableOptions);
                }
                else
                {
                    availableOptions.Add(Strings.CanSize);
                }
            }
        }

        /// <summary>
        /// Three options always end with the can size step, added once slot 3 is filled.
        /// </summary>
        private void BuildLastOption(ICollection<string> availableOptions)
        {
            if (_optionChoiceSelections.Count >= 4)
            {
                availableOptions.Add(Strings.CanSize);
            }
        }

        /// <summary>
        /// Lists distinct Option1 values over all loaded formulas, with the same lazy duplicate
        /// removal as GetOption2Choices.
        /// </summary>
        private ObservableCollection<string> GetOption1Choices()
        {
            var choices = new ObservableCollection<string>();
            foreach (string option1 in from formula in _selectedItemFormulas
                                        select formula.Option1 into option1
                                        where !choices.Contains(option1)
                                        select option1)
            {
                choices.Add(option1);
            }
            return choices;
        }

        // Not implemented for FormulaBooks
        public IList<IColorItem> GetOrphanedFandeckColorsFromLinkedFormulaBook(IDatabase database)
        {
            return null;
        }
    }
}
