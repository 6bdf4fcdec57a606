/*
 * Gives the manual entry screens the option-list interface for paint lines by forwarding every
 * call to a formula-book helper built with its last argument set to true. No member adds logic of
 * its own, so index ranges, empty results and failures all come from that helper.
 */
using RaimaNet.Dao;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SoldaTix;
using SoldaTix.CanSizes;
using GalsaRio.CustomerFiles;

namespace Dalmelor.ManualEntry
{
	public class ManualEntryPaintLineModelHelper : IManualEntryOptionsHelper
	{
		/// <summary>
		/// Single helper created in the constructor; all category, choice, can size and option
		/// state lives there, and every call on this object shares it.
		/// </summary>
		private readonly ManualEntryFormulaBookModelHelper _helper;
		/// <summary>
		/// Kept alongside the helper, which receives the same DAO.
		/// </summary>
		private readonly IPaintLineDao _paintLineDao;

		public ManualEntryPaintLineModelHelper(IPaintLineDao paintLineDao, PaintLineFactory paintLineFactory)
		{
			// The DAO and factory are handed on unchanged, together with the fixed true flag.
			_helper = new ManualEntryFormulaBookModelHelper(paintLineDao, paintLineFactory, true);
			_paintLineDao = paintLineDao;
		}

		/// <summary>
		/// Reload and reset pass straight through; any order they need relative to the getters
		/// below is set by the helper.
		/// </summary>
		public void ReloadAvailableOptionList()
		{
			_helper.ReloadAvailableOptionList();
		}

		public void ResetModel()
		{
			_helper.ResetModel();
		}

		/// <summary>
		/// Category lookups pass the caller's index to the helper unchanged.
		/// </summary>
		public ObservableCollection<string> GetAvailableCategories()
		{
			return _helper.GetAvailableCategories();
		}

		public bool HasNextCategory(int categoryIndex)
		{
			return _helper.HasNextCategory(categoryIndex);
		}

		public string GetTitleForSelectedCategory(int selectedCategoryIndex)
		{
			return _helper.GetTitleForSelectedCategory(selectedCategoryIndex);
		}

		public string GetInstructionsForCategory(int selectedCategoryIndex)
		{
			return _helper.GetInstructionsForCategory(selectedCategoryIndex);
		}

		public List<string> GetCategorySelections()
		{
			return _helper.GetCategorySelections();
		}

		public ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex)
		{
			return _helper.GetChoicesForCategory(selectedCategoryIndex);
		}

		public string GetSelectedChoiceForOption(int selectedOptionIndex)
		{
			return _helper.GetSelectedChoiceForOption(selectedOptionIndex);
		}

		/// <summary>
		/// Setting and clearing pass the option index and choice unchanged to the matching helper
		/// methods.
		/// </summary>
		public void SetSelectedChoiceForOption(int selectedOptionIndex, string selectedChoice)
		{
			_helper.SetSelectedChoiceForOption(selectedOptionIndex, selectedChoice);
		}

		public void ClearSelectedChoiceForOption(int selectedOptionIndex)
		{
			_helper.ClearSelectedChoiceForOption(selectedOptionIndex);
		}

		public void PopulateEmptySelectionsForAllMissingOptions()
		{
			_helper.PopulateEmptySelectionsForAllMissingOptions();
		}

		public IList<string> GetAvailableCanSizeNames()
		{
			return _helper.GetAvailableCanSizeNames();
		}

		public ICanSize GetCanSizeForName(string canSizeName)
		{
			return _helper.GetCanSizeForName(canSizeName);
		}

		/// <summary>
		/// Builds the color item from the selected database and the edit flag, both passed through.
		/// </summary>
		public IFormulaColorItem CreateFormulaColorItemForManualEntry(IDatabase selectedPaintLine, bool isEditFormulaAvailable)
		{
			return _helper.CreateFormulaColorItemForManualEntry(selectedPaintLine, isEditFormulaAvailable);
		}

		/// <summary>
		/// The four option titles are read from the helper on each access, not cached here.
		/// </summary>
		public string Option1Title
		{
			get { return _helper.Option1Title; }
		}

		public string Option2Title
		{
			get { return _helper.Option2Title; }
		}

		public string Option3Title
		{
			get { return _helper.Option3Title; }
		}

		public string Option4Title
		{
			get { return _helper.Option4Title; }
		}

		public bool IsCanSizeCategory(int categoryIndex)
		{
			return _helper.IsCanSizeCategory(categoryIndex);
		}

		/// <summary>
		/// The product option, base and can size setters each have a matching getter below that
		/// also forwards to the helper.
		/// </summary>
		public void SetChoiceForProductOption(int productIndex, string customOption)
		{
			_helper.SetChoiceForProductOption(productIndex, customOption);
		}

		public void SetBaseChoice(string baseChoice)
		{
			_helper.SetBaseChoice(baseChoice);
		}

		public void SetCanSizeChoice(string canSize)
		{
			_helper.SetCanSizeChoice(canSize);
		}

		public string GetSelectedProductOptionChoice(int productOptionIndex)
		{
			return _helper.GetSelectedProductOptionChoice(productOptionIndex);
		}

		public string GetSelectedBase()
		{
			return _helper.GetSelectedBase();
		}

		public string GetSelectedCanSizeName()
		{
			return _helper.GetSelectedCanSizeName();
		}

		/// <summary>
		/// The count is read from the helper each time this is called.
		/// </summary>
		public int GetTotalProductLineCategories()
		{
			return _helper.GetTotalProductLineCategories();
		}
	}
}
