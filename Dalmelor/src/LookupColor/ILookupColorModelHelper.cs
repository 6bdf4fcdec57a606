/*
 * Backs color lookup by holding per-category option selections keyed by int index. It answers
 * index questions: invalid, has next, last, base step or illuminant step. It builds formulas from
 * a database plus an IColorCollectionItem, or from a ReflectanceSet, and builds correction
 * formulas from mistint and target IMeasurement values. GetGeneratedFormulas returns
 * IFormulaColorItem results for a given item. The measurement-taken setters record a flag with a
 * GlossValue, and the custom match and target setters also take EGeometry values.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.ProductOptions;

namespace Dalmelor.LookupColor
{
	public interface ILookupColorModelHelper
	{
		bool IsEFBCrossLinked { get; set; }

		void ResetAvailableOptionList();

		void ResetModel();

		void SelectColorCollectionItem(IColorCollectionItem colorItem, IDatabase colorCollectionDatabase);

		void SelectCustomColorCollectionItem(ReflectanceSet reflectanceSet);

		void SetCustomMatchMeasurementTaken(bool isMeasurementTaken, GlossValue gloss, IEnumerable<EGeometry> measurementGeometry);

		void SetMistintMeasurementTaken(bool isMistintMeasurementTaken, GlossValue gloss);

		/// <summary>
		/// Unlike SetMistintMeasurementTaken, this setter and the custom match setter also receive
		/// the measurement geometries.
		/// </summary>
		void SetTargetMeasurementTaken(
			bool isTargetMeasurementTaken,
			GlossValue gloss,
			IEnumerable<EGeometry> measurementGeometry);

		ObservableCollection<string> GetAvailableCategories();

		void ReloadAvailableOptionList();

		List<string> GetCategorySelections();

		bool HasEnoughForFormula();

		bool IsInvalidCategoryIndex(int categoryIndex);

		bool HasNextCategory(int categoryIndex);

		string GetInstructionsForCategory(int selectedCategoryIndex);

		string GetTitleForSelectedCategory(int selectedCategoryIndex);

		ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex);

		string GetSelectedChoiceForOption(int selectedOptionIndex);

		void SetSelectedChoiceForOption(int selectedOptionIndex, string selectedChoice);

		/// <summary>
		/// Takes only the option index, with no choice argument, unlike SetSelectedChoiceForOption.
		/// </summary>
		void ClearSelectedChoiceForOption(int selectedOptionIndex);

		FormulaColorItem CreateFormulaColorItem(IColorCollectionItem colorCollectionItem);

		bool IsLastCategory(int categoryIndex);

		void GenerateFormulas(IDatabase selectedColorCollection, IColorCollectionItem selectedItem);

		void GenerateFormulas(ReflectanceSet reflectanceSet, IColorCollectionItem selectedItem);

		bool IsBaseSelectionStep(int categoryIndex);

		bool IsIlluminantSelectionStep(int categoryIndex);

		void GenerateCorrectionFormulas(
			IMeasurement mistintMeasurement,
			IMeasurement targetMeasurement,
			IColorCollectionItem targetMeasurementItem);

		IList<IColorItem> GetOrphanedFandeckColorsFromLinkedFormulaBook(IDatabase database);

		List<IFormulaColorItem> GetGeneratedFormulas(IColorCollectionItem colorCollectionItem);

		void SetCanSize(string cansize);

		ICanSize GetSelectedCanSize();

		/// <summary>
		/// Overload of GetSelectedCanSize that is handed a specific IColorCollectionItem.
		/// </summary>
		ICanSize GetSelectedCanSize(IColorCollectionItem colorCollectionItem);

		int GetTotalProductLineCategories();

		int GetCanSizeIndex();

		IDatabase GetSelectedPaintDatabase();
		string GetPaintLineSelectionForDatabase(IDatabase paintDatabase);

	}
}
