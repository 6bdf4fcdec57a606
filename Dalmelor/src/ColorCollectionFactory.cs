/*
 * Builds a list of color collections from the installed formula-book, fandeck and paint-line
 * databases once, at construction, and then filters, orders and labels that list for callers.
 * GetSortedColorCollections orders collections by the enabled entries in settings and drops
 * fandecks that have installed linked databases. The harmony-source and instrument-geometry
 * queries narrow that sorted list further. Every query returns the same item objects held in the
 * cached list, so flags set by GetUniqueDisplayNames stay on those shared items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InstrumentDrivers;
using RaimaNet.Dao;
using SoldaTix;
using GalsaRio;

namespace Dalmelor
{
    public class ColorCollectionFactory
    {
        private readonly IInstalledDatabasesDao _installedDatabasesDao;
        private readonly ISettingsWrapper _settings;
        private readonly IGalsaRio _galsaRio;
        /// <summary>
        /// Filled once by the public constructor and returned as the same instance by
        /// GetAllColorCollectionsUnfilteredUnSorted, so changes a caller makes to it or its items
        /// are seen by every later query.
        /// </summary>
        private readonly List<ColorCollectionListItem> _colorCollectionList;

        /// <summary>
        /// Leaves every field null, so on such an instance only overridden members and the static
        /// helpers can run.
        /// </summary>
        protected ColorCollectionFactory() { }

        public ColorCollectionFactory(IInstalledDatabasesDao installedDatabasesDao, 
                                      ISettingsWrapper settingsWrapper,
                                      IGalsaRio galsaRio)
        {
            _settings = settingsWrapper;
            _galsaRio = galsaRio;
            _installedDatabasesDao = installedDatabasesDao;
            // Runs last because it reads _installedDatabasesDao and _galsaRio, which must already
            // be assigned.
            _colorCollectionList = AllColorCollectionsUnfilteredUnSorted();
        }

        /// <summary>
        /// The result follows the order of the enabled-collections setting, not the installed
        /// order; a setting entry that matches nothing is skipped, and a repeated entry adds the
        /// same item again.
        /// </summary>
        public virtual List<ColorCollectionListItem> GetSortedColorCollections()
        {
            var allDatabases = GetAllColorCollectionsUnfilteredUnSorted();
            var valuesList = _settings.EnabledColorCollectionColors.Cast<string>().ToList();
            var tempList = new List<ColorCollectionListItem>();

            //When "Color Lookup" is set to "On", add all databases to the temporary list.
            if (_settings.ColorLookup)
            {
                tempList.AddRange(allDatabases);
            }

            var returnList = new List<ColorCollectionListItem>();

            foreach (var value in valuesList)
            {
                // An entry holds a part number, optionally followed by a newline and a collection
                // name, for example "P123\nReds" splits into part "P123" and collection "Reds".
                var indexOfSeparation = value.IndexOf('\n');

                // A newline at index 0 gives 0, not > 0, so such an entry falls to the else branch
                // and is matched as a whole part number.
                if (indexOfSeparation > 0)
                {
                    var partNum = value.Substring(0, indexOfSeparation);
                    var collectionName = value.Substring(indexOfSeparation + 1);

                    if (allDatabases.Any(colorCollection => colorCollection.Part.Equals(partNum) && colorCollection.CollectionName.Equals(collectionName)))
                    {
                        returnList.Add(allDatabases.First(colorCollection => colorCollection.Part.Equals(partNum) && colorCollection.CollectionName.Equals(collectionName)));
                    }
                }
                else
                {
                    if (allDatabases.Any(colorCollection => colorCollection.Part.Equals(value)))
                    {
                        // With no collection name given, only the first collection with that part
                        // is added, even when the part has several.
                        returnList.Add(allDatabases.First(colorCollection => colorCollection.Part.Equals(value)));
                    }
                }
            }

            // Removes fandeck items whose linked databases are installed; the linked databases'
            // own collections stay in the list when the settings enable them.
            return returnList.Where(filteredDatabase => !IsLinkedFandeck(filteredDatabase, allDatabases)).ToList();
        }

        public virtual IEnumerable<ColorCollectionListItem> GetAllColorHarmonySources()
        {
            var sortedColorHarmonySources = GetSortedColorCollections();
            var allInstalledColorCollections = GetAllColorCollectionsUnfilteredUnSorted();
            // Fandeck and instrument collections always pass; for the rest, see
            // IsValidColorHarmonySource.
            var filteredSortedColorHarmonySources = sortedColorHarmonySources.Where(colorCollection => IsValidColorHarmonySource(colorCollection, allInstalledColorCollections)).ToList();

            // Sets IsUniqueCollectionName on the filtered items in place; the method returns
            // nothing.
            GetUniqueDisplayNames(filteredSortedColorHarmonySources);

            return filteredSortedColorHarmonySources;
        }

        private static bool IsValidColorHarmonySource(ColorCollectionListItem colorCollection, IEnumerable<ColorCollectionListItem> allColorCollections)
        {
            var database = colorCollection.Database;

            if (database.Type == EDatabaseType.Fandeck)
            {
                return true;
            }

            if (database.Type == EDatabaseType.Instrument)
            {
                return true;
            }

            // Other types pass only when some installed fandeck lists this database's part among
            // its linked part numbers.
            var fandeckDatabases = allColorCollections.Where(collection => collection.Database.Type == EDatabaseType.Fandeck);

            return fandeckDatabases.Any(availableFandeck => availableFandeck.Database.HasLinkedDatabases && availableFandeck.Database.LinkedDatabasePartNumbers.Contains(database.Part));
        }

        private static bool IsLinkedFandeck(ColorCollectionListItem colorCollection, IEnumerable<ColorCollectionListItem> allInstalledColorCollections)
        {
            var database = colorCollection.Database;

            if (database.Type != EDatabaseType.Fandeck)
            {
                return false;
            }

            // A fandeck counts as linked only if at least one of its linked part numbers matches
            // an installed database's part; listing parts that are not installed does not hide it.
            if (database.HasLinkedDatabases && AreAnyLinkedDatabasesInstalled(database.LinkedDatabasePartNumbers, allInstalledColorCollections))
            {
                return true;
            }

            return false;
        }

        private static bool AreAnyLinkedDatabasesInstalled(IEnumerable<string> linkedDatabasePartNumbers, IEnumerable<ColorCollectionListItem> allInstalledColorCollections)
        {
            return linkedDatabasePartNumbers.Any(partNumber => allInstalledColorCollections.Any(colorCollection => colorCollection.Database.Part.Equals(partNumber)));
        }

        public virtual List <ColorCollectionListItem> GetAllColorCollectionsUnfilteredUnSorted()
        {
            return _colorCollectionList;
        }

        private List<ColorCollectionListItem> AllColorCollectionsUnfilteredUnSorted()
        {
            var tempList = new List<ColorCollectionListItem>();

            // Each formula book gives one item named after the database itself, while fandecks and
            // paint lines below give one item per collection name from _galsaRio.
            tempList.AddRange(_installedDatabasesDao.GetFormulaBookDatabases().Select(database => new ColorCollectionListItem { CollectionName = database.Name, Database = database }));

            foreach (IDatabase database in _installedDatabasesDao.GetFandeckDatabases())
            {
                IList<string> colorCollectionList = _galsaRio.GetColorCollectionsForFandeck(database);
                var localDatabase = database; //avoid 'access to modified closure' warning
                tempList.AddRange(colorCollectionList.Select(collectionName => new ColorCollectionListItem { CollectionName = collectionName, Database = localDatabase }));
            }

            foreach (IDatabase database in _installedDatabasesDao.GetPaintLineDatabases())
            {
                IList<string> colorCollectionList = _galsaRio.GetColorCollectionListForPaintLine(database);
                var localDatabase = database; //avoid 'access to modified closure' warning
                tempList.AddRange(colorCollectionList.Select(collectionName => new ColorCollectionListItem { CollectionName = collectionName, Database = localDatabase }));
            }

            return tempList;
        }

        public virtual List<IDatabase> GetAllFandecks()
        {
            // Each of these three getters copies the DAO result into a new list on every call, so
            // callers can change it without touching the DAO.
            return new List<IDatabase>(_installedDatabasesDao.GetFandeckDatabases());
        }

        public virtual List<IDatabase> GetAllFormulaBooks()
        {
            return new List<IDatabase>(_installedDatabasesDao.GetFormulaBookDatabases());
        }

        public virtual List<IDatabase> GetAllPaintLineDatabases()
        {
            return new List<IDatabase>(_installedDatabasesDao.GetPaintLineDatabases());
        }

        public static string GetUniqueDisplayName(IDatabase database, IEnumerable<IDatabase> allItems)
        {
            // Compares by reference, so only another database object with the same name counts;
            // two databases named "Base" with parts "A1" and "B2" become "Base (A1)" and "Base
            // (B2)".
            if (allItems.Any(item => item != database && (item.Name.Equals(database.Name))))
            {
                return $"{database.Name} ({database.Part})";
            }

            return database.Name;
        }

        public static string GetUniqueColorCollectionDisplayName(ColorCollectionListItem thisItem, IEnumerable<ColorCollectionListItem> colorCollections)
        {
            // Adds the database part only when another item shares the collection name, for
            // example "Reds (P123)".
            if (colorCollections.Any(item => item != thisItem && (item.CollectionName.Equals(thisItem.CollectionName))))
            {
                return $"{thisItem.CollectionName} ({thisItem.Database.Part})";
            }

            return thisItem.CollectionName;
        }

        public static void GetUniqueDisplayNames(IEnumerable<ColorCollectionListItem> colorCollections)
        {
            var uniqueNamesList = new List<string>();
            // The Where is lazy and reads uniqueNamesList while the loop adds to it, so after the
            // first item with a given name, later items with that name are skipped.
            var uniqueColorCollectionNames = colorCollections.Where(colorCollection => !uniqueNamesList.Contains(colorCollection.CollectionName));

            // find the unique ones first
            foreach(var colorCollection in uniqueColorCollectionNames)
            {
                colorCollection.IsUniqueCollectionName = true;
                var thisCollectionName = colorCollection.CollectionName;
                uniqueNamesList.Add(thisCollectionName);
                // Searches the whole input, so every item sharing the name, including skipped
                // ones, is marked false when there are two or more.
                var nonUniqueList = colorCollections.Where(collection => collection.CollectionName == thisCollectionName).ToList();

                if (nonUniqueList.Count > 1)
                {
                    foreach (var item in nonUniqueList)
                    {
                        item.IsUniqueCollectionName = false;
                    }
                }
            };
        }

        public virtual IList<ColorCollectionListItem> GetColorCollectionsForInstrumentGeometry(InstrumentType currentDevice)
        {
            // The instrument type is mapped to a supported geometry value, which decides which
            // instrument databases are kept below.
            var deviceGeometry = InstrumentGeometryType.GetSupportedGeometry(currentDevice);
            var filteredCollections = new List<ColorCollectionListItem>();
            var sortedAndFilteredCollections = GetSortedColorCollections();

            foreach (var collection in sortedAndFilteredCollections)
            {
                var databaseType = collection.Database.Type;

                // Only instrument databases are filtered by geometry; an instrument database
                // flagged neither sphere nor 045 is never added.
                if (EDatabaseType.Instrument == databaseType)
                {
                    if (collection.Database.IsAlraLioSphereDatabase)
                    {
                        // Sphere databases need a device geometry of All, AlraLioSphere or AllSphere.
                        if (deviceGeometry == EInstrumentSupportedGeometry.All || deviceGeometry ==
                            EInstrumentSupportedGeometry.AlraLioSphere || deviceGeometry == EInstrumentSupportedGeometry.AllSphere)
                        {
                            filteredCollections.Add(collection);
                        }
                    }

                    // This check is separate from the sphere check. A database flagged as both
                    // sphere and 045 can therefore be added twice when the device geometry is
                    // All.
                    if (collection.Database.IsAlraLio045Database &&
                        (deviceGeometry == EInstrumentSupportedGeometry.Zero45 || deviceGeometry == EInstrumentSupportedGeometry.All))
                    {
                        filteredCollections.Add(collection);
                    }
                }
                else
                {
                    // Formula books, fandecks, paint lines and any other non-instrument types are
                    // kept whatever the device geometry.
                    filteredCollections.Add(collection);
                }
            }

            return filteredCollections;
        }
    }
}
