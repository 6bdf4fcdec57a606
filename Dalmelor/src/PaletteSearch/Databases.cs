/*
 * Builds the list of color collections offered for palette search. That list holds every paint
 * line, plus each formula book that the linker reports as linked to the fandecks. The list and a
 * name-to-database map are rebuilt from the collection factory on every read of ColorCollections,
 * ColorCollectionListItems or FormulaBooks. GetFilteredLinkedDatabaseAtIndex reads the list as it
 * was last built, so its index refers to that order. Part-number lookups search all collections,
 * unfiltered.
 */
using System.Collections.Generic;
using System.Linq;
using SoldaTix;
using SoldaTix.Linking;

namespace Dalmelor.PaletteSearch
{
    internal class Databases : IDatabases
    {
        private readonly Dictionary<string, IDatabase> _partNumberToColorCollectionDatabases;
        private readonly List<ColorCollectionListItem> _colorCollections;
        private readonly ColorCollectionFactory _colorCollectionFactory;
        private readonly ILinker _linker;

        public Databases(ColorCollectionFactory colorCollectionFactory, ILinker linker)
        {
            _colorCollectionFactory = colorCollectionFactory;
            _linker = linker;
            _partNumberToColorCollectionDatabases = new Dictionary<string, IDatabase>();
            _colorCollections = new List<ColorCollectionListItem>();
        }

        /// <summary>
        /// Clears both caches and refills them in the order given by GetSortedColorCollections. The
        /// map is keyed by UniqueCollectionName, so Dictionary.Add throws ArgumentException if two
        /// kept collections share a name.
        /// </summary>
        private void UpdateLinkedDatabaseList()
        {
            _partNumberToColorCollectionDatabases.Clear();
            _colorCollections.Clear();
            var formulaBooks = _colorCollectionFactory.GetAllFormulaBooks();
            var fandecks = _colorCollectionFactory.GetAllFandecks();
            // A formula book survives only when the linker says the current fandecks are linked to
            // it.
            var linkedFormulaBooks = formulaBooks.Where(formulaBook => _linker.IsFandecksLinkedToFormulaBook(fandecks, formulaBook)).ToList();

            // A collection is kept if it is a paint line or if its database is one of the linked
            // formula books.
            foreach (var colorCollection in _colorCollectionFactory.GetSortedColorCollections().Where(colorCollection => IsPaintLine(colorCollection) || linkedFormulaBooks.Contains(colorCollection.Database)).ToList())
            {
                _partNumberToColorCollectionDatabases.Add(colorCollection.UniqueCollectionName, colorCollection.Database);
                _colorCollections.Add(colorCollection);
            }
        }

        private static bool IsPaintLine(ColorCollectionListItem colorCollection)
        {
            return colorCollection.Database.Type == EDatabaseType.PaintLine;
        }

        /// <summary>
        /// Gets the color collections.
        /// </summary>
        /// <value>The color collections.</value>
        public List<string> ColorCollections
        {
            get
            {
                UpdateLinkedDatabaseList();
                // Returns a new list of names, so a caller changing it leaves the cache untouched.
                return new List<string>(_colorCollections.Select(colorCollection => colorCollection.UniqueCollectionName));
            }
        }

        public List<ColorCollectionListItem> ColorCollectionListItems
        {
            get
            {
                UpdateLinkedDatabaseList();
                // Returns the internal list itself, which is cleared and refilled on the next read
                // of any of these properties.
                return _colorCollections;
            }
        }

        public List<IDatabase> GetLinkedFandecksForFormulaBook(IDatabase database)
        {
            var fandecks = _colorCollectionFactory.GetAllFandecks();
            return _linker.GetFandecksLinkedToFormulaBook(fandecks, database);
        }

        /// <summary>
        /// Gets the formula books.
        /// </summary>
        /// <value>The formula books.</value>
        public List<IDatabase> FormulaBooks
        {
            get
            {
                UpdateLinkedDatabaseList();
                // Dictionary does not define the order of Values, so this list should not be
                // matched position by position with ColorCollections.
                return new List<IDatabase>(_partNumberToColorCollectionDatabases.Values);
            }
        }

        /// <summary>
        /// Gets the database at the index.  This is the database for the ColorCollection list items 
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public IDatabase GetFilteredLinkedDatabaseAtIndex(int index)
        {
            // Uses the list from the last rebuild without rebuilding. An index outside it makes
            // ElementAt throw ArgumentOutOfRangeException.
            return _colorCollections.ElementAt(index).Database;
        }


        /// <summary>
        /// Gets the database for part number.
        /// </summary>
        /// <param name="partNumber">The part number.</param>
        /// <returns></returns>
        public IDatabase GetDatabaseForPartNumber(string partNumber)
        {
            // List.Find returns null when no database has a matching part number.
            return _colorCollectionFactory
                .GetAllColorCollectionsUnfilteredUnSorted()
                .Select(colorCollection => colorCollection.Database)
                .ToList()
                .Find
                (delegate(IDatabase c)
                     {
                         return c.Part.Equals(partNumber);
                     });
        }
    }
}
