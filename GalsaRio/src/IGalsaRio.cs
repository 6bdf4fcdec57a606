/*
 * Declares queries over paint line databases for products, can sizes, bases, colorants,
 * illuminants, color collections and formula designators. Most members take an IDatabase first, so
 * the caller chooses the database on each call instead of binding one to the object. Bases come in
 * linked and Unlinked variants, each filtered by product line, can size or both. Several lookups
 * accept a disabledProducts list. Every formula designator lookup also takes either a sender
 * object or a BackgroundWorker.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.BaseBarcode;
using SoldaTix.CanSizes;
using SoldaTix.Formulation;
using SoldaTix.Paint;
using GalsaRio.MelbeZa;


namespace GalsaRio
{
    /// <summary>
    /// I bet you're thinking that this interface describes stuff about the main Raima database.
    /// And you would be exactly right.
    /// </summary>
    public interface IGalsaRio
    {
        IList<string> GetListofProductsFor(IDatabase database);

        /// <summary>
        /// Overload that adds a disabledProducts list to the database-only version.
        /// </summary>
        IList<string> GetListofProductsFor(IDatabase database, IList<string> disabledProducts);

        IList<ICanSize> GetCanSizesFor(IDatabase database);

        /// <summary>
        /// Has its own name because an overload with the same single IDatabase parameter as
        /// GetCanSizesFor could not coexist.
        /// </summary>
        IList<ICanSize> GetUnsortedCanSizesFor(IDatabase database);



        IList<ICanSize> GetCanSizesFor(IDatabase database, string productName);

        /// <summary>
        /// Filters by a list of selections rather than a single product name;
        /// GetProductNameForSelections and GetSelectionsForProductName convert between the two
        /// forms.
        /// </summary>
        IList<ICanSize> GetCanSizesFor(IDatabase database, IList<string> selections);

        /// <summary>
        /// The only query here that takes no database argument.
        /// </summary>
        IList<EMelbezaIlluminant> GetAvailableIlluminants();

        List<IBase> GetBasesForDatabase(IDatabase database);

        List<IBase> GetBasesForDatabaseAndCanSize(IDatabase database, ICanSize canSize);

        List<IBase> GetBasesForDatabaseAndProductLine(IDatabase database, string productName);

        /// <summary>
        /// Combines both filters of the two preceding methods, product line and can size.
        /// </summary>
        List<IBase> GetBasesForDatabase(IDatabase database, string productLine, ICanSize canSize);

        /// <summary>
        /// Filters by a selections list rather than a product name, alongside a can size.
        /// </summary>
        List<IBase> GetBasesForColorMatchingDatabase(IDatabase database, IList<string> selections, ICanSize canSize);

        /// <summary>
        /// Unlinked counterparts of the four base queries above, matched one for one by their
        /// filters.
        /// </summary>
        List<IBase> GetBasesForDatabaseUnlinked(IDatabase database);

        List<IBase> GetBasesForDatabaseAndCanSizeUnlinked(IDatabase database, ICanSize canSize);

        List<IBase> GetBasesForDatabaseAndUnlinkedProductLine(IDatabase database, string unlinkedProductLine);

        List<IBase> GetBasesForDatabaseUnlinked(IDatabase database, string unlinkedProductLine, ICanSize canSize);

        List<IColorant> GetColorantsForDatabase(IDatabase database);

        /// <summary>
        /// colorCollection is optional and defaults to null.
        /// </summary>
        IList<IColorItem> GetColorsItemsForColorCollection(IDatabase colorCollectionDatabase, string searchFilter, string colorCollection = null);
        /// <summary>
        /// Takes both a color collection database and a paint database, plus a collection name and
        /// a sender object.
        /// </summary>
        IList<FormulaDesignator> LookupFormulaDesignatorsFor(IDatabase colorCollectionDatabase, IDatabase paintDatabase, string colorCollectionSearchFilter, string productLineSearchFilter, ICanSize canSizeSearchFilter, IBase baseSearchFilter, string collectionName, object sender, IList<string> disabledProducts);

        IList<FormulaDesignator> GetCustomColorFormulaDesignatorsFor(string colorName, string colorNumber, Color colorColor,
            IDatabase paintDatabase, string productLineSearchFilter, ICanSize canSizeSearchFilter,
            IBase baseSearchFilter, IDatabase linkedFormulaBookDatabase, BackgroundWorker worker, IList<string> disabledProducts );
        /// <summary>
        /// Same as the overload above except that it lacks the linkedFormulaBookDatabase argument.
        /// </summary>
        IList<FormulaDesignator> GetCustomColorFormulaDesignatorsFor(string colorName, string colorNumber, Color colorColor,
            IDatabase paintDatabase, string productLineSearchFilter, ICanSize canSizeSearchFilter,
            IBase baseSearchFilter, BackgroundWorker worker, IList<string> disabledProducts );

        string GetColorantFileFor(IDatabase database, string productName);

        /// <summary>
        /// Takes a concrete List here, while GetProductNameForSelections takes an IList, so an
        /// IList must be copied into a List before this call.
        /// </summary>
        string GetColorantFileFor(IDatabase database, List<string> selections);
        /// <summary>
        /// Looks up bases by colorant file; GetBasesForColorantFileAndCanSize adds a can size
        /// filter.
        /// </summary>
        IList<IBase> GetBasesForColorantFile(IDatabase database, string colorantFile);

        IPaintDatabaseDao PaintDatabaseDaoForDatabase(IDatabase database);
        IBaseBarcodeReader GetBaseBarcodeReader(IDatabase database);
        string GetProductNameForSelections(IDatabase database, IList<string> selections);

        IList<string> GetSelectionsForProductName(IDatabase database, string productName);

        string GetColorantSetNameForDatabase(IDatabase database);

        bool HasProductLine(IDatabase database, string productName);

        IDelimiters GetDelimiters(IDatabase database);
        IList<string> GetColorCollectionListForPaintLine(IDatabase database);
        IList<string> GetColorCollectionsForFandeck(IDatabase database);
        IList<FormulaDesignator> LookupFormulaDesignatorsForPaintLine(IDatabase colorCollectionDatabase,
            string colorCollectionName, IDatabase paintDatabase, string colorCollectionSearchFilter,
            string productLineSearchFilter, ICanSize canSizeSearchFilter, IBase baseSearchFilter, object sender,
            IList<string> disabledProducts);

        /// <summary>
        /// Same parameter list as LookupFormulaDesignatorsForPaintLine; callers choose the
        /// AsFandeck form by method name alone.
        /// </summary>
        IList<FormulaDesignator> LookupFormulaDesignatorsForPaintLineAsFandeck(IDatabase colorCollectionDatabase, string colorCollectionName, IDatabase paintDatabase, string colorCollectionSearchFilter, string productLineSearchFilter, ICanSize canSizeSearchFilter, IBase baseSearchFilter, object sender, IList<string> disabledProducts);
        bool PaintLineSupportsFormulation(IDatabase paintLine);

        /// <summary>
        /// Returns IEnumerable rather than IList, so callers that need Count or indexing must copy
        /// the result into a list; it also takes the full list of fandecks.
        /// </summary>
        IEnumerable<FormulaDesignator> LookupFormulaDesignatorsForFormulaBookAsFandeck(IDatabase database,
            IDatabase paintDatabase, string searchFilter, string productLineSearchFilter,
            ICanSize canSizeSearchFilter, IBase baseSearchFilter, object sender, IList<IDatabase> allFandecks,
            IList<string> disabledProducts);
        IList<IBase> GetBasesForColorantFileAndCanSize(IDatabase paintLineDatabase, string colorantFile, ICanSize selectedCanSize);
    }
}
