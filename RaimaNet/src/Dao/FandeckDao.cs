/*
 * Serves fandeck colors read from a Raima database through IRaimaDao, and builds new Raima
 * fandecks. Colors are loaded once per database into an in-memory dictionary. Every lookup method
 * goes through GetFandeckColorsForFandeck, which fills that cache on first use and then serves the
 * same list. Creating a fandeck writes name data, the source DBD files and the Raima database into
 * one folder, in that order. Adding colors is handed straight to IRaimaDao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.Utility;
using EvreRo.Dao;

namespace RaimaNet.Dao
{
    public class FandeckDao : IFandeckDao
    {
        private readonly IRaimaDao _raimaDao;
        private readonly IFandeckColorFactory _fandeckColorFactory;
        private readonly INameDatBuilder _nameDatBuilder;
        private readonly RaimaFandeckResources _raimaFandeckResources;
        /// <summary>
        /// Cache of loaded colors, keyed by database using the key's own equality. Entries are
        /// added on first load and never removed, so this instance does not see later changes to
        /// the database.
        /// </summary>
        private readonly Dictionary<IDatabase, List<FandeckColor>> _fandeckColorsForDatabase;

        public FandeckDao(IRaimaDao raimaDao, IFandeckColorFactory fandeckColorFactory, INameDatBuilder nameDatBuilder,
            RaimaFandeckResources raimaFandeckResources)
        {
            _raimaDao = raimaDao;
            _fandeckColorFactory = fandeckColorFactory;
            _nameDatBuilder = nameDatBuilder;
            _raimaFandeckResources = raimaFandeckResources;
            _fandeckColorsForDatabase = new Dictionary<IDatabase, List<FandeckColor>>();
        }
        /// <summary>
        /// Uses a new NameDatBuilder and RaimaFandeckResources for callers that supply only the DAO
        /// and the color factory.
        /// </summary>
        public FandeckDao(IRaimaDao raimaDao, IFandeckColorFactory fandeckColorFactory) : this(raimaDao, fandeckColorFactory, new NameDatBuilder(), new RaimaFandeckResources()) { }

        public IEnumerable<FandeckColor> GetFandeckColorsForFandeck(IDatabase database, string colorCollection = null,
            GenericEventWithIntHandler onSaveProgressPercentChanged = null,
            GenericEventWithStringHandler onBusyTextChanged = null,
            string analyzingDatabaseStatus = null, string preparingToConvertStatus = null, string readingRecordStatus = null)
        {
            // On a cache miss the colors are loaded and stored. The progress handlers and status
            // strings are used only on this first load, so a later call with new handlers reports
            // nothing.
            if (!HasFandeckColors(database))
            {
                LoadFandeckColors(database, onSaveProgressPercentChanged, onBusyTextChanged, analyzingDatabaseStatus, preparingToConvertStatus, readingRecordStatus);
            }
            // If the key is still absent afterwards, an empty list is returned instead of reading
            // the dictionary indexer.
            if (!HasFandeckColors(database))
            {
                return new List<FandeckColor>();
            }
            return _fandeckColorsForDatabase[database];
        }

        public IList<IColorItem> GetColorItemsForFandeckBook(IDatabase database, string colorCollection)
        {
            return GetFandeckColorsForFandeck(database).Select(fandeckColor => new ColorItem(fandeckColor.Name, fandeckColor.Number, fandeckColor.RGBColor, fandeckColor.LCh, database.Name, database.Part, database.Type)).Cast<IColorItem>().ToList();
        }

        public IList<IColorItem> GetColorItemsForFandeckBook(IDatabase database, string searchFilter, string colorCollection, object sender)
        {
            // The filter is lowercased once here, and each name and number is lowercased in
            // FandeckColorMatches, so matching ignores case. A null filter throws here, before
            // reaching the empty check there.
            searchFilter = searchFilter.ToLower();
            return GetFandeckColorsForFandeck(database).Where(fandeckColor => FandeckColorMatches(searchFilter, fandeckColor)).Select(fandeckColor => new ColorItem(fandeckColor.Name, fandeckColor.Number, fandeckColor.RGBColor, fandeckColor.LCh, database.Name, database.Part, database.Type)).Cast<IColorItem>().ToList();
        }

        public FandeckColor GetColorItem(IDatabase database, string name, string number)
        {
            // Both name and number must match exactly, with case sensitivity. Returns null when no
            // color matches.
            return GetFandeckColorsForFandeck(database).FirstOrDefault(fandeckColor => fandeckColor.Name.Equals(name) && fandeckColor.Number.Equals(number));
        }

        public void CreateFandeck(string fandeckOutputFolder, string fandeckName, string fandeckPartNumber, string fandeckVersion)
        {
            if (!System.IO.Directory.Exists(fandeckOutputFolder))
            {
                System.IO.Directory.CreateDirectory(fandeckOutputFolder);
            }

            // Steps run in this order into the same folder: the name data file, then the source
            // DBD files, then the Raima fandeck itself.
            _nameDatBuilder.BuildNameDatFile(fandeckOutputFolder, fandeckName, fandeckPartNumber, fandeckVersion);
            _raimaFandeckResources.CreateSourceDbdFiles(fandeckOutputFolder);
            _raimaDao.CreateRaimaFandeck(fandeckOutputFolder);
        }

        public void AddFandeckColors(string fandeckPath, IList<FandeckColor> fandeckColors, IProgressReporter progressReporter, GenericEventWithIntHandler onSaveProgressPercentChanged = null,
            GenericEventWithStringHandler onBusyTextChanged = null)
        {
            _raimaDao.AddRaimaFandeckColors(fandeckPath, fandeckColors, progressReporter);
        }

        private static bool FandeckColorMatches(string searchFilter, FandeckColor fandeckColor)
        {
            // An empty filter matches every color. Otherwise a substring of the name or the number
            // is enough: for example, filter "blu" matches a color named "Sky Blue".
            return string.IsNullOrEmpty(searchFilter) || fandeckColor.Name.ToLower().Contains(searchFilter) || fandeckColor.Number.ToLower().Contains(searchFilter);
        }

        private void LoadFandeckColors(IDatabase database, GenericEventWithIntHandler onSaveProgressPercentChanged,
            GenericEventWithStringHandler onBusyTextChanged, string analyzingDatabaseStatus, string preparingToConvertStatus, string readingRecordStatus)
        {
            // Dictionary.Add throws if the database is already cached, so this is only called
            // after HasFandeckColors returned false.
            _fandeckColorsForDatabase.Add(database, _raimaDao.LoadFandeckColors(_fandeckColorFactory, database,
                onSaveProgressPercentChanged, onBusyTextChanged, analyzingDatabaseStatus, preparingToConvertStatus, readingRecordStatus));
        }

        private bool HasFandeckColors(IDatabase database)
        {
            return _fandeckColorsForDatabase.ContainsKey(database);
        } 

        public FandeckColor GetFandeckColor(string name, string number, int index, EGeometry geometry, float[] refls045, float[] reflsSphereIncluded, float[] reflsSphereColorgen)
        {
            return _fandeckColorFactory.CreateFandeckColor(name, number, index, geometry, refls045, reflsSphereIncluded, reflsSphereColorgen);
        }
        
        public void DetatchSQLDatabase(string fandeckPath)
        {
            // Always throws NotImplementedException; this DAO has no SQL database to detach.
            throw new NotImplementedException("Cannot Detach a SQL Database without the database being a SQL database...");
        }

        public List<EGeometry> GetAvailableGeometriesForFandeck(IDatabase database)
        {
            // Reports only the native geometry of the first cached color. First throws
            // InvalidOperationException when the fandeck has no colors.
            return new List<EGeometry>() { GetFandeckColorsForFandeck(database).First().NativeGeometry };
        }

        public IEnumerable<string> GetColorCollectionsForFandeck(IDatabase colorCollectionDatabase)
        {
            // Each database is treated as a single color collection named after the database.
            return new List<string>() { colorCollectionDatabase.Name };
        }
    }
}
