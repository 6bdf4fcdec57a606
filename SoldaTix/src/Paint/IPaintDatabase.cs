/*
 * Declares a paint database with name, path, part number, version and product option categories.
 * Colorant files are looked up from category selections, optionally narrowed by can size and base;
 * can sizes and bases come for all or per selection, can size or colorant file, with Unsorted
 * variants for can sizes.
 */
namespace SoldaTix.Paint
{
    using System.Collections.Generic;
    using CanSizes;
    using ProductOptions;

    public interface IPaintDatabase
    {
        string DatabaseName { get; }

        string DatabasePath { get; }

        string DatabasePartNumber { get; }

        string DatabaseVersion { get; }

        List<CategorySelections> ProductOptions { get; }

        List<Category> GetOptionCategories();

        string GetColorantFileForCategorySelections(IEnumerable<string> selections);

        string GetColorantFileForCategorySelections(CategorySelections selections);

        string GetColorantFileFor(IList<string> selections);

        /// <summary>
        /// Overloads of GetColorantFileFor add a can size, a base, or both to the selections.
        /// </summary>
        string GetColorantFileFor(IList<string> selections, ICanSize canSize);

        string GetColorantFileFor(IList<string> selections, IBase canBase);

        string GetColorantFileFor(IList<string> selections, ICanSize canSize, IBase canBase);

        int GetNumberOfColorantFiles();

        List<ICanSize> GetAllCanSizes();

        List<ICanSize> GetAllCanSizesUnsorted();

        List<ICanSize> GetCanSizesForSelections(IList<string> selections);

        List<ICanSize> GetCanSizesForSelectionsUnsorted(IList<string> selections);

        Category GetProductLineCategory();

        List<IBase> GetAllBases();

        /// <summary>
        /// Base lookups by can size span all product lines, and by product they span all can sizes.
        /// </summary>
        List<IBase> GetBasesForCanSizeAndAllProductLines(ICanSize canSize);

        List<IBase> GetBasesForProductAndAllCanSizes(IList<string> selections);

        List<IBase> GetBasesFor(IList<string> selections, ICanSize canSize);

        List<IBase> GetBasesForColorantFile(string colorantFile);

        IList<IBase> GetBasesForColorantFileAndCanSize(string colorantFile, ICanSize canSize);

        List<Option> GetFilteredOptionsForCategorySelections(List<string> categorySelections);
    }
}
