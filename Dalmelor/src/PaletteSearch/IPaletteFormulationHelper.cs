/*
 * Contract for a helper that steps through option categories and produces formulas. Loading goes
 * through GetValidLinkedProductResults, whose ILinkProductResult values are the type
 * LoadFormulationHelper accepts, together with product line selections, gloss, measured geometries
 * and a can size. Per-category members are keyed by an int category index: title, instructions,
 * choices, the selected choice, next and last checks, and the auto-increment tests for base and
 * illuminant selection. Output comes from GenerateFormulas, given a reflectance set and a selected
 * item, then GetGeneratedFormulas for an item. ResetFormulationHelper and
 * ReloadAvailableOptionList act on the helper's own state.
 */
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using SoldaTix;
using SoldaTix.CanSizes;
using System.Collections.ObjectModel;
using SoldaTix.ProductLinks;
using SoldaTix.ProductOptions;

namespace Dalmelor.PaletteSearch
{
    public interface IPaletteFormulationHelper
    {
        bool IsFormulationAvailable();

        bool HasNextCategory(int currentIndex);

        void ResetFormulationHelper();

        bool IsLastCategory(int currentCategoryIndex);

        bool AutoIncrementForAutoBaseSelection(int currentIndex);

        bool AutoIncrementForAutoIlluminantSelection(int currentIndex);

        void ReloadAvailableOptionList();

        IEnumerable<string> GetAdditionalAvailableCategories();

        IList<ILinkProductResult> GetValidLinkedProductResults(IDatabase selectedFormulaBook, 
                                             IList<string> formulaBookProductLineSelections, 
                                             IEnumerable<EGeometry> measuredGeometry,
                                             ICanSize selectedCanSize);

        void LoadFormulationHelper(ILinkProductResult linkProductResult,
                                   IList<string> formulaBookProductLineSelections,
                                   GlossValue measuredGloss,
                                   IEnumerable<EGeometry> measuredGeometry,
                                   ICanSize formulaBookCanSize);
        
        string GetTitleForCategory(int selectedCategoryIndex);
        
        string GetInstructionsForCategory(int selectedCategoryIndex);
        
        ObservableCollection<string> GetChoicesForCategory(int selectedCategoryIndex);
        
        void SetSelectedChoiceForOption(int selectedCategoryIndex, string selectedChoice);

        string GetSelectedChoiceForOption(int selectedCategoryIndex);

        void GenerateFormulas(ReflectanceSet measuredReflectanceSet, IColorCollectionItem selectedItem);

        List<IFormulaColorItem> GetGeneratedFormulas(IColorCollectionItem selectedItem);

        IDatabase GetSelectedPaintLine();

        string GetSelectedProduct();
    }
}
