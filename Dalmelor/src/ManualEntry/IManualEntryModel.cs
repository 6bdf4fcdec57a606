/*
 * Steps through manual formula entry by category: categories are strings addressed by int index,
 * and CurrentCategoryIndex tracks the active one. Two increment methods move it, one directly to
 * the custom step. Each index gives a title, instructions, choices and a selected choice. Custom
 * values cover four product options, a base and a can size, with availability checks and a heading
 * for each option. The selected paint line is exposed as an IDatabase, and the Reload and
 * RefreshView events carry no arguments.
 */
using System.Collections.Generic;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.ManualEntry
{
	public interface IManualEntryModel
	{
		event GenericEventHandler Reload;

		event GenericEventHandler RefreshView;

		bool IsCustomEntriesEntered { get; }

		bool IsCustomerFilesEnabled { get; }

		bool IsEditFormulaAvailable { get; }

		IList<string> GetAvailableCategories();

		int CurrentCategoryIndex { get; set; }

		bool CustomerFileFormulaSelected { get; }

		void IncrementCurrentCategoryIndex();

		void IncrementCurrentCategoryIndexToCustomStep();

		bool IsCustomAvailableForCategory(int selectedCategoryIndex);

		bool IsCustomOptionsVisible();

		bool IsEditFormulaVisible();

		string GetTitleForCategory(int selectedCategoryIndex);

		string GetInstructionsForCategory(int selectedCategoryIndex);

		IList<string> GetChoicesForCategory(int selectedCategoryIndex);

		string GetSelectedChoiceForOption(int selectedCategoryIndex);

		void SetSelectedChoiceForOption(int categoryIndex, string selection);

		void SetCustomChoiceForProductOption(int productIndex, string customOption);

		void SetCustomBase(string baseOption);

		void SetCustomCanSize(string canSize);

		/// <summary>
		/// Takes no arguments, unlike the other SetCustom methods.
		/// </summary>
		void SetCustomChoiceForOption();

		string GetProductOptionChoice(int productIndex);

		string GetCustomBaseName();

		IList<string> GetCustomCanSizes();

		string GetSelectedCustomCanSize();

		void SetCustomInformation();

		string GetCustomProductHeading1();

		string GetCustomProductHeading2();

		string GetCustomProductHeading3();

		string GetCustomProductHeading4();

		IDatabase SelectedPaintLine { get; }

		bool IsOption1Available();

		bool IsOption2Available();

		bool IsOption3Available();

		bool IsOption4Available();
	}
}
