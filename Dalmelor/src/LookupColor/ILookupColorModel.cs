/*
 * Walks color lookup through steps: categories are addressed by int index, and
 * CurrentCategoryIndex tracks the active one. That index is moved by the increment, reset, advance
 * and paint-line offset methods. Each category index yields a title, instructions and a choice
 * list, and selections are read and written per option index. A selected ColorCollectionListItem
 * and a search filter back FilteredColorCollectionItems, from which one IColorCollectionItem can
 * be selected. The Reload and RefreshView events carry no arguments.
 */
using System.Collections.ObjectModel;
using Dalmelor.Capsure;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.LookupColor
{
	public interface ILookupColorModel
	{
		event GenericEventHandler Reload;

		event GenericEventHandler RefreshView;

		bool IsSearchColorModeActive();

		ObservableCollection<string> GetAvailableCategories();

		int CurrentCategoryIndex { get; set; }

		void IncrementCurrentCategoryIndex();

		void ResetToLastValidCategoryIndex();

		bool AdvanceToFinalCategoryIfPossible();

		CapsureMeasurement CapsureMeasurementValue { get; set; }

		bool SetSelectedColorCollectionListItemForCapsureMeasurementValue(CapsureMeasurement capsureMeasurementValue);

		string GetInstructionsForCategory(int selectedCategoryIndex);

		string GetTitleForCategory(int selectedCategoryIndex);

		ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex);

		string GetSelectedChoiceForOption(int selectedOptionIndex);

		void SetSelectedChoiceForOption(int selectedOptionIndex, string selectedChoice);

		ObservableCollection<ColorCollectionListItem> GetListOfColorCollections();

		ColorCollectionListItem SelectedColorCollection { get; set; }

		ColorCollectionListItem AllColorCollectionListItem { get; }

		void SearchColorCollectionItems(string searchFilter);

		ObservableCollection<IColorCollectionItem> FilteredColorCollectionItems { get; }

		void SelectFilteredColorCollectionItem(IColorCollectionItem colorCollectionItem);

		void ClearSelections();

		bool FormulaSelected { get; }

		/// <summary>
		/// Write-only: there is no getter, so this visibility cannot be read back through this
		/// interface.
		/// </summary>
		bool FormulaResultsVisible { set; }

		bool CustomerFileFormulaSelected { get; }

		bool IsEFBCrossLinked { get; }

		bool IsFormBook { get; }

		bool IsPaintLine { get; }

		bool IsPaintLineEnabledForSelection { get; }

		bool IsCategoryLastOption();

		void GeneratedFormulas();

		void ResetLastSelectedItem();

		void UpdatedGeneratedFormulaItems();

		void ResetGeneratedFormulaInformation();

		void AdjustCategoryIndexByPaintLineOffset(int paintLineVisibleOffset);

	}
}
