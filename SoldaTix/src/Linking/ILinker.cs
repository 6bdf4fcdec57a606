namespace SoldaTix.Linking
{
    using System.Collections.Generic;
    using System.Xml.Linq;
    using ProductLinks;

    /// <summary>
    /// Interface ILinker
    /// </summary>
    public interface ILinker
    {
        /// <summary>
        /// Gets the fandeck link number and id for the formula color with a matching name.
        /// </summary>
        /// <param name="fandeck">The fandeck.</param>
        /// <param name="formulaBook">The formula database.</param>
        /// <param name="colorItem">The color item.</param>
        /// <param name="fandeckColorID">The fandeck color unique identifier.</param>
        /// <param name="fandeckColorName">Name of the fandeck color.</param>
        void GetFandeckLinkToNumberForFormulaBookNumber(IDatabase fandeck, IDatabase formulaBook, IColorItem colorItem, out string fandeckColorID, out string fandeckColorName);

        /// <summary>
        /// Gets the fandeck link number and id for the formula color with a matching name.
        /// </summary>
        /// <param name="fandeck">The fandeck.</param>
        /// <param name="formulaBook">Name of the formula set.</param>
        /// <param name="colorName">Name of the color.</param>
        /// <param name="colorNumber">Number of the color.</param>
        /// <param name="fandeckColorID">The color UUID.</param>
        /// <param name="fandeckColorName">Name of the color.</param>
        void GetFandeckLinkToNumberForFormulaBookNumber(IDatabase fandeck, IDatabase formulaBook, string colorName, string colorNumber, out string fandeckColorID, out string fandeckColorName);

        /// <summary>
        /// Gets a list of linked Fandecks contained in the passed in set of all fandecks.
        /// </summary>
        /// <param name="allFandecks">All fandecks.</param>
        /// <param name="formulaBook">The formula book.</param>
        /// <returns>IList&lt;IDatabase&gt;.</returns>
        List<IDatabase> GetFandecksLinkedToFormulaBook(IList<IDatabase> allFandecks, IDatabase formulaBook);

        /// <summary>
        ///     Gets a linked formula book product, based on the linked paint database product passed in.
        /// </summary>
        /// <param name="formulaBookDatabase">The formula book database containing the product to link to.</param>
        /// <param name="paintDatabase">The paint database containing the product to link from.</param>
        /// <param name="paintDatabaseProductLine">The paint database product line.</param>
        /// <returns>The name of the linked formula book product line.</returns>
        string GetFormulaBookProductLineNameForPaintDatabaseProductLine(IDatabase formulaBookDatabase, IDatabase paintDatabase, string paintDatabaseProductLine);

        /// <summary>
        /// Takes a fandeck path rather than an IDatabase, and returns the book names as strings.
        /// </summary>
        List<string> GetFormulaBooksForFandeck(string fandeckPath);

        /// <summary>
        /// Takes the candidate books as an IList of IDatabase and returns an IList. The fandeck
        /// lookup above works from a path instead.
        /// </summary>
        IList<IDatabase> GetFormulaBooksLinkedToPaintDatabase(IList<IDatabase> allFormulaBooks, IDatabase paintDatabase);

        /// <summary>
        /// Works from a database path and yields Guids, not IDatabase objects.
        /// </summary>
        IEnumerable<System.Guid> GetLinkedCapsureFandeckGuids(string databasePath);

        /// <summary>
        /// Each result carries an ID, a Name and a LinkToNumber through ILinkColorResult.
        /// </summary>
        List<ILinkColorResult> GetLinkedFormulaBookColorsFromFandeck(IDatabase fandeck, IColorItem fandeckColorItem);

        /// <summary>
        /// The paint database product and the returned formula book product are both plain strings.
        /// </summary>
        string GetLinkedFormulaBookProduct(IDatabase formulaBook, string paintDatabaseProduct);

        /// <summary>
        /// Works from a path and returns part numbers as strings, not databases.
        /// </summary>
        List<string> GetLinkedPaintDatabasePartNumbersForFormulaBook(string formulaBookPath);

        /// <summary>
        /// The argument order is the source formula book, then the linked paint database. This is
        /// the reverse of GetFormulaBookProductLineNameForPaintDatabaseProductLine, so check the
        /// order when switching between them.
        /// </summary>
        string GetLinkedProductLineName(IDatabase sourceFormulaBook, IDatabase linkedPaintDatabase, string formulaBookProductLine);

        /// <summary>
        /// Gets the linked products for the given formula set product.
        /// </summary>
        /// <param name="formulabook">The formula set product parent.</param>
        /// <param name="productName">Name of the product.</param>
        /// <returns>List{SoldaTix.ProductLinks.ILinkProductResult}.</returns>
        List<ILinkProductResult> GetLinkedProductsFromFormulaBook(IDatabase formulabook, string productName);

        /// <summary>
        ///     Determines whether any of the given fandecks is linked to the formula book.
        /// </summary>
        /// <param name="allFandecks">The fandecks.</param>
        /// <param name="formulaBook">The formula book.</param>
        /// <returns><c>true</c> if [is fandeck linked to formula book] the specified fandecks; otherwise, <c>false</c>.</returns>
        bool IsFandecksLinkedToFormulaBook(List<IDatabase> allFandecks, IDatabase formulaBook);

        /// <summary>
        /// Determines whether the paint database product is linked.
        /// </summary>
        /// <param name="formulaBooks">The formula books.</param>
        /// <param name="paintDatabase">The paint database.</param>
        /// <param name="paintProduct">The paint product.</param>
        /// <returns><c>true</c> if [is paint database product linked] [the specified paint database]; otherwise, <c>false</c>.</returns>
        bool IsPaintDatabaseProductLinked(IList<IDatabase> formulaBooks, IDatabase paintDatabase, string paintProduct);

        /// <summary>
        /// The two overloads differ only in the colour argument, IColorCollectionItem or
        /// IColorItem. Here allFandecks is a List, while GetFandecksLinkedToFormulaBook accepts an
        /// IList.
        /// </summary>
        bool IsColorLinkedInLinkedColorCollection(IDatabase database, IColorCollectionItem colorCollectionItem, List<IDatabase> allFandecks);

        bool IsColorLinkedInLinkedColorCollection(IDatabase database, IColorItem colorItem, List<IDatabase> allFandecks);
    }

    /// <summary>
    /// Any method matching this signature can supply the XDocument for a given file path.
    /// </summary>
    public delegate XDocument OpenLinkDocumentDelegate(string fileNamePath);
}
