/*
 * Supports manual entry options: category titles, instructions and choices by int index, and
 * per-option selections that can be set or cleared, or populated for all missing options at once.
 * It also holds base, can size and product option choices. GetCanSizeForName takes a can size name
 * string and returns an ICanSize. CreateFormulaColorItemForManualEntry builds an IFormulaColorItem
 * from a paint line database and an edit-availability flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SoldaTix;
using SoldaTix.CanSizes;

namespace Dalmelor.ManualEntry
{
	public interface IManualEntryOptionsHelper
	{
		void ReloadAvailableOptionList();

		void ResetModel();

		ObservableCollection<string> GetAvailableCategories();

		bool HasNextCategory(int categoryIndex);

		string GetTitleForSelectedCategory(int selectedCategoryIndex);

		string GetInstructionsForCategory(int selectedCategoryIndex);

		List<string> GetCategorySelections();

		ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex);

		string GetSelectedChoiceForOption(int selectedOptionIndex);

		void SetSelectedChoiceForOption(int selectedOptionIndex, string selectedChoice);

		void ClearSelectedChoiceForOption(int selectedOptionIndex);

		void PopulateEmptySelectionsForAllMissingOptions();

		IList<string> GetAvailableCanSizeNames();

		ICanSize GetCanSizeForName(string canSizeName);

		IFormulaColorItem CreateFormulaColorItemForManualEntry(IDatabase selectedPaintLine, bool isEditFormulaAvailable);

		string Option1Title { get; }

		string Option2Title { get; }

		string Option3Title { get; }

		string Option4Title { get; }

		bool IsCanSizeCategory(int categoryIndex);

		void SetChoiceForProductOption(int productIndex, string customOption);

		void SetBaseChoice(string baseChoice);

		void SetCanSizeChoice(string canSize);

		string GetSelectedProductOptionChoice(int productOptionIndex);

		string GetSelectedBase();

		string GetSelectedCanSizeName();

		int GetTotalProductLineCategories();
	}
}
