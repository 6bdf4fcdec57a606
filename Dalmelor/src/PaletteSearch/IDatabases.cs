/*
 * Contract for looking up databases: color collection names and list items, formula books, a
 * database by part number or by filtered linked index, and the fandecks linked to a formula book.
 */
using System.Collections.Generic;
using SoldaTix;

namespace Dalmelor.PaletteSearch
{
    public interface IDatabases
    {
        List<string> ColorCollections { get; }

        IDatabase GetFilteredLinkedDatabaseAtIndex(int index);

        IDatabase GetDatabaseForPartNumber(string partNumber);

        List<IDatabase> FormulaBooks { get; }

        List<ColorCollectionListItem> ColorCollectionListItems { get; }

        List<IDatabase> GetLinkedFandecksForFormulaBook(IDatabase database);
    }
}
