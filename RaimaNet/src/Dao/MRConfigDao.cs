/*
 * Answers queries about installed databases by kind: fandeck, formula book, color matching paint,
 * screen saver, logo and paint line, each kept in its own dictionary keyed by part number. A
 * private property guards each dictionary and runs the matching loader whenever the dictionary is
 * empty. Each loader opens MRConfig and a vectordbwrap, has the config fill the wrapper, and turns
 * every entry into a database object, adding link data from the shared Linker for some kinds. Once
 * filled, a dictionary is not reloaded, but a kind with nothing installed is queried again on
 * every access. Lookups by part number throw ApplicationException for parts that are not
 * installed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Linking;

namespace RaimaNet.Dao
{
    public class MRConfigDao : IInstalledDatabasesDao
    {
        /// <summary>
        /// Opens and disposes a fresh MRConfig on every read, so the value is never cached.
        /// </summary>
        public uint CboNumber
        {
            get
            {
                using (MRConfig config = new MRConfig())
                {
                    return config.GetCBO();
                }
            }
        }

        /// <summary>
        /// The six caches start empty and are filled lazily through the properties below; reading a
        /// field directly bypasses that loading.
        /// </summary>
        readonly IDictionary<string, IDatabase> _fandeckDatabases = new Dictionary<string, IDatabase>();
        readonly IDictionary<string, IDatabase> _formulaBookDatabases = new Dictionary<string, IDatabase>();
        readonly IDictionary<string, IDatabase> _paintDatabases = new Dictionary<string, IDatabase>();
        readonly IDictionary<string, IDatabase> _screenSaverDatabases = new Dictionary<string, IDatabase>();
        readonly IDictionary<string, IDatabase> _logoDatabases = new Dictionary<string, IDatabase>();
        readonly IDictionary<string, IDatabase> _paintLineDatabases = new Dictionary<string, IDatabase>();

        /// <summary>
        /// One Linker serves every loader, looking up formula-book, paint-database and Capsure
        /// fandeck links by database path.
        /// </summary>
        readonly ILinker _linker = new Linker();
      
        /// <summary>
        /// Searches the color matching, fandeck, formula book and paint line databases in that
        /// order, so a part number present in several kinds returns the name from the first. Screen
        /// saver and logo databases are not searched, and an unknown part yields an empty string.
        /// Each check may trigger the first load of that kind.
        /// </summary>
        public string GetNameForPartNumber(string partNumber) {
            if (ColorMatchingDatabasePartNumbersToDatabases.ContainsKey(partNumber)) {
                return ColorMatchingDatabasePartNumbersToDatabases[partNumber].Name;
            }

            if (FandeckPartsToDatabases.ContainsKey(partNumber)) {
                return FandeckPartsToDatabases[partNumber].Name;
            }

            if (FormulaBookPartsToDatabases.ContainsKey(partNumber)) {
                return FormulaBookPartsToDatabases[partNumber].Name;
            }

            if (PaintLinePartNumbersToDatabases.ContainsKey(partNumber)) {
                return  PaintLinePartNumbersToDatabases[partNumber].Name;
            }

            return "";

        }

        private IDictionary<string, IDatabase> FandeckPartsToDatabases
        {
            get
            {
                if (_fandeckDatabases.Count == 0) {

                    LoadFandeckDatabases();
                }

                return _fandeckDatabases;
            }
        }

        private IDictionary<string, IDatabase> FormulaBookPartsToDatabases
        {
            get
            {
                if (_formulaBookDatabases.Count == 0) {
                    LoadFormulaBookDatabases();
                }

                return _formulaBookDatabases;
            }
        }

        private IDictionary<string, IDatabase> ColorMatchingDatabasePartNumbersToDatabases
        {
            get
            {
                if (_paintDatabases.Count == 0) {
                    LoadPaintDatabases();
                }

                return _paintDatabases;
            }
        }

        private IDictionary<string, IDatabase> ScreenSaverPartsToDatabases
        {
            get
            {
                if (_screenSaverDatabases.Count == 0) {
                    LoadScreenSaverDatabases();
                }

                return _screenSaverDatabases;
            }
        }

        private IDictionary<string, IDatabase> LogoPartsToDatabases
        {
            get
            {
                if (_logoDatabases.Count == 0) {
                    LoadLogoDatabases();
                }

                return _logoDatabases;
            }
        }

        private IDictionary<string, IDatabase> PaintLinePartNumbersToDatabases
        {
            get {
                if(_paintLineDatabases.Count == 0) {
                    LoadPaintLineDatabases();
                }
                return _paintLineDatabases;
            }
        }


        /// <summary>
        /// Paint line entries get an empty linked list plus the Capsure fandeck GUIDs linked to
        /// their path. The Select is lazy, so each Database is built inside the foreach while dbs
        /// has not yet been disposed.
        /// </summary>
        private void LoadPaintLineDatabases() {
            using (MRConfig config = new MRConfig()) {
                using(vectordbwrap dbs = new vectordbwrap()) {
                    config.GetInstalledPaintLineDatabases(dbs); 
                    foreach(var db in dbs.Select(db => new Database(db.getName(), db.getPath(), db.getPart(), db.getVersion(), EDatabaseType.ProductLineDatabase,
                        new List<string>(), _linker.GetLinkedCapsureFandeckGuids(db.getPath())))) {
                        // When two installed entries share a part number, the first one listed is
                        // kept and later ones are dropped; every loader follows the same rule.
                        if (!_paintLineDatabases.ContainsKey(db.Part)) {
                            _paintLineDatabases.Add(db.Part, db);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logo and screen saver entries carry no link data, only name, path, part, version and
        /// type.
        /// </summary>
        private void LoadLogoDatabases() {
            using (MRConfig config = new MRConfig()) {
                using (vectordbwrap dbs = new vectordbwrap()) {
                    config.GetInstalledLogoDatabases(dbs); 
                    foreach (var db in dbs) {
                        var myDb = new Database(db.getName(), db.getPath(), db.getPart(), db.getVersion(),
                            EDatabaseType.LogoDatabase);

                        if (!_logoDatabases.ContainsKey(myDb.Part)) {
                            _logoDatabases.Add(myDb.Part, myDb);
                        }
                    }
                }
            }
        }

        private void LoadScreenSaverDatabases() {
            using (MRConfig config = new MRConfig()) {
                using (vectordbwrap dbs = new vectordbwrap()) {
                    config.GetInstalledScreenSaverDatabases(dbs);                    
                    foreach (var db in dbs) {
                        var myDb = new Database(db.getName(), db.getPath(), db.getPart(), db.getVersion(),
                            EDatabaseType.ScreenSaverDatabase);

                        if (!_screenSaverDatabases.ContainsKey(myDb.Part)) {
                            _screenSaverDatabases.Add(myDb.Part, myDb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Paint databases are built by DatabaseFactory.CreateDatabase rather than the Database
        /// constructor, so the factory decides their concrete type.
        /// </summary>
        private void LoadPaintDatabases() {
            using (MRConfig config = new MRConfig()) {
                using (vectordbwrap dbs = new vectordbwrap()) {
                    config.GetInstalledPaintDatabases(dbs);                    
                    foreach (var db in dbs.Select(db => DatabaseFactory.CreateDatabase(db.getName(), db.getPath(), db.getPart(), db.getVersion(), EDatabaseType.ColorMatchingDatabase))) {
                        if (!_paintDatabases.ContainsKey(db.Part)) {
                            _paintDatabases.Add(db.Part, db);
                        }
                    }
                }
            }
        }

        private void LoadFandeckDatabases() {
            // Clearing first means a rerun rebuilds this cache from scratch rather than merging;
            // when reached through FandeckPartsToDatabases, the dictionary is already empty.
            _fandeckDatabases.Clear();

            using (MRConfig config = new MRConfig()) {
                using (vectordbwrap dbs = new vectordbwrap()) {
                    config.GetInstalledFandeckDatabases(dbs);
                    // Each fandeck records the formula books linked to its path and its linked
                    // Capsure fandeck GUIDs, both resolved through the Linker during enumeration.
                    foreach (var db in dbs.Select(db => new Database(db.getName(), db.getPath(), db.getPart(), db.getVersion(), EDatabaseType.ColorFandeck,
                                                                    _linker.GetFormulaBooksForFandeck(db.getPath()), _linker.GetLinkedCapsureFandeckGuids(db.getPath())))) {
                        if (!_fandeckDatabases.ContainsKey(db.Part)) {
                            _fandeckDatabases.Add(db.Part, db);
                        }
                    }
                }
            }
        }

        private void LoadFormulaBookDatabases() {
            using (MRConfig config = new MRConfig()) {
                using (vectordbwrap dbs = new vectordbwrap()) {
                    config.GetInstalledFormulaBookDatabases(dbs);
                    foreach (var db in dbs) {

                        // Formula books record the part numbers of the paint databases linked to
                        // them, along with their linked Capsure fandeck GUIDs.
                        var myDb = new Database(db.getName(), db.getPath(), db.getPart(), db.getVersion(),
                            EDatabaseType.ColorFormulaBook, _linker.GetLinkedPaintDatabasePartNumbersForFormulaBook(db.getPath()), _linker.GetLinkedCapsureFandeckGuids(db.getPath()));

                        if (!_formulaBookDatabases.ContainsKey(myDb.Part)) {
                            _formulaBookDatabases.Add(myDb.Part, myDb);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list built from the cached values, so callers can change the list without
        /// touching the cache.
        /// </summary>
        public IList<IDatabase> GetFandeckDatabases()
        {
            return FandeckPartsToDatabases.Values.ToList();
        }

        public IList<IDatabase> GetFormulaBookDatabases()
        {
            return FormulaBookPartsToDatabases.Values.ToList();
        }

        public IList<IDatabase> GetColorMatchingDatabases()
        {
            return ColorMatchingDatabasePartNumbersToDatabases.Values.ToList();
        }

        public IList<IDatabase> GetScreenSaverDatabases()
        {
            return ScreenSaverPartsToDatabases.Values.ToList();
        }

        public IList<IDatabase> GetLogoDatabases() {
            return LogoPartsToDatabases.Values.ToList();
        }

        public IList<IDatabase> GetPaintLineDatabases() {
            return PaintLinePartNumbersToDatabases.Values.ToList();
        }

        /// <summary>
        /// Checks installation first, so an unknown part raises an ApplicationException naming the
        /// part rather than the dictionary's KeyNotFoundException.
        /// </summary>
        public IDatabase GetFandeckDatabaseForPartNumber(string partNumber)
        {
            if (!FandeckPartsToDatabases.ContainsKey(partNumber))
            {
                throw new ApplicationException($"Database Part Number[{partNumber}] is not installed on this system.");
            }

            return FandeckPartsToDatabases[partNumber];
        }

        public IDatabase GetFormulaBookDatabaseForPartNumber(string partNumber)
        {
            if (!FormulaBookPartsToDatabases.ContainsKey(partNumber))
            {
                throw new ApplicationException($"Database Part Number[{partNumber}] is not installed on this system.");
            }

            return FormulaBookPartsToDatabases[partNumber];
        }

        /// <summary>
        /// Uses the same membership test as HasPaintDatabaseForPartNumber, which callers can
        /// consult to avoid the exception.
        /// </summary>
        public IDatabase GetPaintDatabaseForPartNumber(string partNumber)
        {
            if (!HasPaintDatabaseForPartNumber(partNumber))
            {
                throw new ApplicationException($"Database Part Number[{partNumber}] is not installed on this system.");
            }

            return ColorMatchingDatabasePartNumbersToDatabases[partNumber];
        }

        /// <summary>
        /// Follows the same check-then-index pattern for paint lines; the message is built with
        /// string.Format but reads the same as the others.
        /// </summary>
        public IDatabase GetPaintLineDatabasesForPartNumber(string partNumber) {
            if(!PaintLinePartNumbersToDatabases.ContainsKey(partNumber)) {
                throw new ApplicationException(string.Format("Database Part Number[{0}] is not installed on this system.", partNumber));
            }
            return PaintLinePartNumbersToDatabases[partNumber];
        }

        /// <summary>
        /// Reads the same cache as GetPaintDatabaseForPartNumber, loading it on first use, and
        /// returns false for a part that is not installed.
        /// </summary>
        public bool HasPaintDatabaseForPartNumber(string partNumber)
        {
            return ColorMatchingDatabasePartNumbersToDatabases.ContainsKey(partNumber);
        }

        public IDatabase GetScreenSaverDatabaseForPartNumber(string partNumber)
        {
            if (!ScreenSaverPartsToDatabases.ContainsKey(partNumber))
            {
                throw new ApplicationException($"Database Part Number[{partNumber}] is not installed on this system.");
            }

            return ScreenSaverPartsToDatabases[partNumber];
        }

        public IDatabase GetLogoDatabaseForPartNumber(string partNumber) {
            if (!LogoPartsToDatabases.ContainsKey(partNumber)) {
                throw new ApplicationException($"Database Part Number[{partNumber}] is not installed on this system.");
            }

            return LogoPartsToDatabases[partNumber];
        }
    }
}
