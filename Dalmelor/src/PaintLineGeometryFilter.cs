/*
 * Checks and filters IDatabase instances against the measuring geometry of a fixed instrument, a
 * portable instrument or a list of source geometries. The public checks take that geometry as an
 * EInstrumentSupportedGeometry, an EGeometry or an InstrumentType, and every InstrumentType
 * overload only converts through InstrumentGeometryType.GetSupportedGeometry before delegating to
 * a geometry overload. Each geometry case pairs a database-type test with one or two geometry
 * flags on IDatabase. IsFormulationCapableDatabase is the only member that uses the injected paint
 * line DAO. Most filters return lazy LINQ sequences, while the overloads that merge several
 * geometries or add a portable device build a list and use List.Contains to drop repeats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using RaimaNet.Dao;
using SoldaTix;

namespace Dalmelor
{
    /// <summary>
    /// Decides which databases suit an instrument's measuring geometry. The paint-database checks
    /// admit only formulation-capable databases whose geometry flag matches. The paint-line checks
    /// also admit every formula book and paint line, whatever its geometry.
    /// </summary>
    public class PaintLineGeometryFilter : IPaintLineGeometryFilter
    {
        /// <summary>
        /// Read only by IsFormulationCapableDatabase, and only for databases whose type is
        /// PaintLine.
        /// </summary>
        private readonly IPaintLineDao _paintLineDao;

        /// <summary>
        /// The DAO is stored without a check, so a null DAO goes unnoticed until a paint line
        /// database is tested for formulation support.
        /// </summary>
        public PaintLineGeometryFilter(IPaintLineDao paintLineDao)
        {
            _paintLineDao = paintLineDao;
        }

        /// <summary>
        /// The filter it calls is not an iterator, so an unlisted geometry throws as soon as the
        /// filter is called, before Any enumerates anything.
        /// </summary>
        public bool ArePaintDatabasesAvailable(IEnumerable<IDatabase> databases, EInstrumentSupportedGeometry supportedGeometry)
        {
            // Any stops at the first database that qualifies.
            return FilterAvailablePaintDatabases(databases, supportedGeometry).Any();
        }

        /// <summary>
        /// For a paint line database the DAO is asked on every call. For a formula book the
        /// geometry flags are never read, because the formulation test is false and &amp;&amp;
        /// stops there.
        /// </summary>
        public bool IsPaintDatabaseValid(IDatabase database, EInstrumentSupportedGeometry deviceGeometry)
        {
            // All places no geometry limit, so any formulation-capable database qualifies.
            switch (deviceGeometry)
            {
                case EInstrumentSupportedGeometry.All:
                    return IsFormulationCapableDatabase(database);
                case EInstrumentSupportedGeometry.AllSphere:
                    // The combined geometry accepts a database flagged for either sphere type.
                    return IsFormulationCapableDatabase(database) && (database.IsAlraLioSphereDatabase || database.IsColorgenSphereDatabase);
                // Example: a Standard database with only IsAlraLio045Database set passes Zero45
                // and All but fails AllSphere, XRiteSphere and ColorgenSphere.
                case EInstrumentSupportedGeometry.Zero45:
                    return IsFormulationCapableDatabase(database) && database.IsAlraLio045Database;
                case EInstrumentSupportedGeometry.XRiteSphere:
                    return IsFormulationCapableDatabase(database) && database.IsAlraLioSphereDatabase;
                case EInstrumentSupportedGeometry.ColorgenSphere:
                    return IsFormulationCapableDatabase(database) && database.IsColorgenSphereDatabase;
                default:
                    // An unmapped instrument geometry throws here. The EGeometry overloads instead
                    // return false or an empty result.
                    throw new ApplicationException(string.Format("The Instrument Geometry Type [{0}] is not supported.", deviceGeometry));

            }
        }

        /// <summary>
        /// The || stops early, so the portable geometry is examined only when the fixed one rejects
        /// the database. An unlisted portable geometry therefore throws only in that case, while an
        /// unlisted fixed geometry always throws.
        /// </summary>
        public bool IsPaintDatabaseValid(IDatabase database, EInstrumentSupportedGeometry deviceGeometry, EInstrumentSupportedGeometry portableDeviceGeometry)
        {
            // Valid if either the fixed or the portable geometry accepts the database. A portable
            // geometry of All therefore admits every formulation-capable database.
            return IsPaintDatabaseValid(database, deviceGeometry) || IsPaintDatabaseValid(database, portableDeviceGeometry);
        }

        /// <summary>
        /// Any stops at the first geometry that accepts, and an EGeometry outside the four handled
        /// values counts as rejecting rather than throwing.
        /// </summary>
        public bool IsPaintDatabaseValid(IDatabase database, IEnumerable<EGeometry> availableSourceGeometries)
        {
            // An empty geometry list gives false.
            return availableSourceGeometries.Any(geometry => IsPaintDatabaseValid(database, geometry));
        }

        /// <summary>
        /// Unlike the single-geometry overloads, this returns a finished list, so the filters and
        /// any DAO queries all run during this call, once per source geometry.
        /// </summary>
        public IEnumerable<IDatabase> FilterAvailablePaintDatabases(IEnumerable<IDatabase> databases, IEnumerable<EGeometry> availableSourceGeometries)
        {
            // Builds the union over all source geometries, keeping first-seen order. Contains
            // drops databases already added, using IDatabase equality.
            var allFilteredDatabases = new List<IDatabase>();

            // List.Contains scans the list, so the work grows with the number of candidates times
            // the number already collected.
            foreach (var geometry in availableSourceGeometries)
            {
                // Like the EInstrumentSupportedGeometry overload of the same name, this EGeometry
                // overload admits only formulation-capable databases.
                foreach (var filteredDatabase in FilterAvailablePaintDatabases(databases, geometry).Where(filteredDatabase => !allFilteredDatabases.Contains(filteredDatabase)))
                {
                    // Each Add is visible to the Contains test of the next candidate, so a
                    // database that appears twice in the input is also kept only once. Example:
                    // geometries [Geometry045, None] and a Standard 0/45 database yield it in the
                    // first pass and skip it in the second.
                    allFilteredDatabases.Add(filteredDatabase);
                }
            }

            // Order follows the geometry list first, then the input order within each geometry.
            return allFilteredDatabases;
        }

        /// <summary>
        /// No case here accepts both sphere types at once. Passing GeometrySphereIncluded and
        /// GeometrySphereColorgen to the list overload gives that union.
        /// </summary>
        public IEnumerable<IDatabase> FilterAvailablePaintDatabases(IEnumerable<IDatabase> databases, EGeometry availableSourceGeometry)
        {
            switch (availableSourceGeometry)
            {
                // Maps source geometry to database flag: Geometry045 to the X-Rite 0/45 flag,
                // GeometrySphereIncluded to the X-Rite sphere flag, GeometrySphereColorgen to the Colorgen sphere
                // flag.
                case EGeometry.None:
                    // None sets no geometry limit and so plays the role that
                    // EInstrumentSupportedGeometry.All plays in the instrument overloads.
                    return databases.Where(database => IsFormulationCapableDatabase(database));
                case EGeometry.Geometry045:
                    return databases.Where(database => IsFormulationCapableDatabase(database) && database.IsAlraLio045Database);
                case EGeometry.GeometrySphereIncluded:
                    return databases.Where(database => IsFormulationCapableDatabase(database) && database.IsAlraLioSphereDatabase);
                case EGeometry.GeometrySphereColorgen:
                    return databases.Where(database => IsFormulationCapableDatabase(database) && database.IsColorgenSphereDatabase);
                default:
                    // An unmapped source geometry yields nothing rather than throwing.
                    return new List<IDatabase>();
            }
        }

        /// <summary>
        /// Matches the EGeometry filter case for case, so a database passes here exactly when that
        /// filter would yield it for the same geometry.
        /// </summary>
        public bool IsPaintDatabaseValid(IDatabase database, EGeometry availableSourceGeometry)
        {
            switch (availableSourceGeometry)
            {
                case EGeometry.None:
                    return IsFormulationCapableDatabase(database);
                case EGeometry.Geometry045:
                    return IsFormulationCapableDatabase(database) && database.IsAlraLio045Database;
                case EGeometry.GeometrySphereIncluded:
                    return IsFormulationCapableDatabase(database) && database.IsAlraLioSphereDatabase;
                case EGeometry.GeometrySphereColorgen:
                    return IsFormulationCapableDatabase(database) && database.IsColorgenSphereDatabase;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The switch runs when the method is called, not when the result is enumerated, because
        /// the method has no yield. An unlisted geometry therefore throws at once, even if the
        /// result is never read.
        /// </summary>
        public IEnumerable<IDatabase> FilterAvailablePaintDatabases(IEnumerable<IDatabase> databases, EInstrumentSupportedGeometry deviceGeometry)
        {
            switch (deviceGeometry)
            {
                case EInstrumentSupportedGeometry.All:
                    // Where is lazy, so the filter, including the paint line query, runs again
                    // each time the result is enumerated.
                    return databases.Where(IsFormulationCapableDatabase);
                case EInstrumentSupportedGeometry.AllSphere:
                    return databases.Where(database => IsFormulationCapableDatabase(database) && (database.IsAlraLioSphereDatabase || database.IsColorgenSphereDatabase));
                case EInstrumentSupportedGeometry.Zero45:
                    return databases.Where(database => IsFormulationCapableDatabase(database) && database.IsAlraLio045Database);
                case EInstrumentSupportedGeometry.XRiteSphere:
                    return databases.Where(database => IsFormulationCapableDatabase(database) && database.IsAlraLioSphereDatabase);
                case EInstrumentSupportedGeometry.ColorgenSphere:
                    return databases.Where(database => IsFormulationCapableDatabase(database) && database.IsColorgenSphereDatabase);
                default:
                    throw new ApplicationException(string.Format("The Instrument Geometry Type [{0}] is not supported.", deviceGeometry));
            }
        }

        /// <summary>
        /// Under the paint-line rules, a single formula book or paint line in the input makes this
        /// true for any listed geometry.
        /// </summary>
        public bool ArePaintLinesAvailable(IEnumerable<IDatabase> databases, EInstrumentSupportedGeometry deviceGeometry)
        {
            return FilterAvailablePaintLines(databases, deviceGeometry).Any();
        }

        /// <summary>
        /// The DAO is never queried here. A paint line passes on IsPaintLine before
        /// IsFormulationCapableDatabase is reached, and for any other type that method comes down
        /// to the Standard check. Example: a paint line without formulation support fails
        /// IsPaintDatabaseValid for All but passes this method for every listed geometry.
        /// </summary>
        public bool IsPaintLineValid(IDatabase database, EInstrumentSupportedGeometry deviceGeometry)
        {
            switch (deviceGeometry)
            {
                case EInstrumentSupportedGeometry.All:
                    // Formula books and paint lines pass for every geometry. Only the remaining
                    // formulation-capable databases are checked against geometry.
                    return IsFormulaBook(database) || IsPaintLine(database) || IsFormulationCapableDatabase(database);
                case EInstrumentSupportedGeometry.AllSphere:
                    return IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && (database.IsAlraLioSphereDatabase || database.IsColorgenSphereDatabase));
                case EInstrumentSupportedGeometry.Zero45:
                    return IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsAlraLio045Database);
                case EInstrumentSupportedGeometry.XRiteSphere:
                    return IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsAlraLioSphereDatabase);
                case EInstrumentSupportedGeometry.ColorgenSphere:
                    return IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsColorgenSphereDatabase);
                default:
                    throw new ApplicationException(string.Format("The Instrument Geometry Type [{0}] is not supported.", deviceGeometry));
            }
        }

        /// <summary>
        /// Applies the same predicates as IsPaintLineValid lazily. The switch itself still runs at
        /// call time, so an unlisted geometry throws on the call.
        /// </summary>
        public IEnumerable<IDatabase> FilterAvailablePaintLines(IEnumerable<IDatabase> databases, EInstrumentSupportedGeometry deviceGeometry)
        {
            switch (deviceGeometry)
            {
                case EInstrumentSupportedGeometry.All:
                    return databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || IsFormulationCapableDatabase(database));
                case EInstrumentSupportedGeometry.AllSphere:
                    return databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && (database.IsAlraLioSphereDatabase || database.IsColorgenSphereDatabase)));
                case EInstrumentSupportedGeometry.Zero45:
                    return databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsAlraLio045Database));
                case EInstrumentSupportedGeometry.XRiteSphere:
                    return databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsAlraLioSphereDatabase));
                case EInstrumentSupportedGeometry.ColorgenSphere:
                    return databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsColorgenSphereDatabase));
                default:
                    throw new ApplicationException(string.Format("The Instrument Geometry Type [{0}] is not supported.", deviceGeometry));
            }
        }

        /// <summary>
        /// Combines the results for the fixed device with those for the portable device.
        /// </summary>
        private IEnumerable<IDatabase> FilterAvailablePaintLines(IEnumerable<IDatabase> databases, EInstrumentSupportedGeometry deviceGeometry, InstrumentType portableDevice)
        {
            IEnumerable<IDatabase> filteredDatabases;

            // The fixed geometry is switched on first, so an unlisted fixed geometry throws before
            // the portable device is mapped at all.
            switch (deviceGeometry)
            {
                case EInstrumentSupportedGeometry.All:
                    filteredDatabases = databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || IsFormulationCapableDatabase(database));
                    break;
                case EInstrumentSupportedGeometry.AllSphere:
                    filteredDatabases = databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && (database.IsAlraLioSphereDatabase || database.IsColorgenSphereDatabase)));
                    break;
                case EInstrumentSupportedGeometry.Zero45:
                    filteredDatabases = databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsAlraLio045Database));
                    break;
                case EInstrumentSupportedGeometry.XRiteSphere:
                    filteredDatabases = databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsAlraLioSphereDatabase));
                    break;
                case EInstrumentSupportedGeometry.ColorgenSphere:
                    filteredDatabases = databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsColorgenSphereDatabase));
                    break;
                default:
                    throw new ApplicationException(string.Format("The Instrument Geometry Type [{0}] is not supported.", deviceGeometry));
            }

            // An UNKNOWN portable device contributes nothing, so only the fixed device's result is
            // returned.
            var filteredPortableDatabases = FilterAvailablePaintLinesForPortableDevice(databases, portableDevice);

            // Materialised so Contains and Add work on one list. Fixed-device results come first,
            // and portable results are appended without duplicates.
            var filteredDatabaseList = filteredDatabases.ToList();
            // Contains is tested while the lazy portable sequence is enumerated, so a portable
            // result repeated in the input is added once. Repeats already inside the fixed results
            // stay, since ToList keeps them all.
            foreach (var portabledFilteredDatabase in filteredPortableDatabases.Where(portabledFilteredDatabase => !filteredDatabaseList.Contains(portabledFilteredDatabase)))
            {
                filteredDatabaseList.Add(portabledFilteredDatabase);
            }

            // Unlike the public single-device overload, this returns a finished list, so all
            // DAO-free predicates have already run.
            return filteredDatabaseList;
        }

        /// <summary>
        /// Returns either a lazy sequence or an empty list. An unlisted geometry for the portable
        /// device throws when this is called, not when the result is read.
        /// </summary>
        private IEnumerable<IDatabase> FilterAvailablePaintLinesForPortableDevice(IEnumerable<IDatabase> databases, InstrumentType portableDevice)
        {
            // The test is against InstrumentType.None. Any other type, whatever it is, is passed
            // to GetSupportedGeometry and then to the switch below.
            if (portableDevice == InstrumentType.None)
            {
                return new List<IDatabase>();
            }

            // The portable device's geometry goes through the same rules as the fixed device's.
            var deviceGeometry = InstrumentGeometryType.GetSupportedGeometry(portableDevice);

            switch (deviceGeometry)
            {
                case EInstrumentSupportedGeometry.All:
                    return databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || IsFormulationCapableDatabase(database));
                case EInstrumentSupportedGeometry.AllSphere:
                    return databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && (database.IsAlraLioSphereDatabase || database.IsColorgenSphereDatabase)));
                case EInstrumentSupportedGeometry.Zero45:
                    return databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsAlraLio045Database));
                case EInstrumentSupportedGeometry.XRiteSphere:
                    return databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsAlraLioSphereDatabase));
                case EInstrumentSupportedGeometry.ColorgenSphere:
                    return databases.Where(database => IsFormulaBook(database) || IsPaintLine(database) || (IsFormulationCapableDatabase(database) && database.IsColorgenSphereDatabase));
                default:
                    throw new ApplicationException(string.Format("The Instrument Geometry Type [{0}] is not supported.", deviceGeometry));
            }
        }

        // Instrument Type Implementations
        public bool ArePaintDatabasesAvailable(IEnumerable<IDatabase> databases, InstrumentType instrument)
        {
            // The instrument overloads below convert the instrument type to its supported geometry
            // and delegate to the geometry overloads.
            return ArePaintDatabasesAvailable(databases, InstrumentGeometryType.GetSupportedGeometry(instrument));
        }

        /// <summary>
        /// If GetSupportedGeometry returns a geometry outside the five handled cases, the exception
        /// is raised by the geometry overload, not here.
        /// </summary>
        public bool IsPaintDatabaseValid(IDatabase database, InstrumentType instrument)
        {
            return IsPaintDatabaseValid(database, InstrumentGeometryType.GetSupportedGeometry(instrument));
        }

        /// <summary>
        /// Both instruments are converted before the call, so the portable one is mapped even when
        /// the fixed geometry alone would accept the database. Unlike the paint-line overload
        /// below, InstrumentType.None gets no special case here.
        /// </summary>
        public bool IsPaintDatabaseValid(IDatabase database, InstrumentType instrument, InstrumentType portableInstrument)
        {
            return IsPaintDatabaseValid(database, InstrumentGeometryType.GetSupportedGeometry(instrument), InstrumentGeometryType.GetSupportedGeometry(portableInstrument));
        }

        public IEnumerable<IDatabase> FilterAvailablePaintDatabases(IEnumerable<IDatabase> databases, InstrumentType instrument)
        {
            return FilterAvailablePaintDatabases(databases, InstrumentGeometryType.GetSupportedGeometry(instrument));
        }

        public bool ArePaintLinesAvailable(IEnumerable<IDatabase> databases, InstrumentType instrument)
        {
            return ArePaintLinesAvailable(databases, InstrumentGeometryType.GetSupportedGeometry(instrument));
        }

        public bool IsPaintLineValid(IDatabase database, InstrumentType instrument)
        {
            return IsPaintLineValid(database, InstrumentGeometryType.GetSupportedGeometry(instrument));
        }

        public IEnumerable<IDatabase> FilterAvailablePaintLines(IEnumerable<IDatabase> databases, InstrumentType instrument)
        {
            return FilterAvailablePaintLines(databases, InstrumentGeometryType.GetSupportedGeometry(instrument));
        }

        public IEnumerable<IDatabase> FilterAvailablePaintLines(IEnumerable<IDatabase> databases, InstrumentType instrument, InstrumentType portableInstrument)
        {
            // The portable instrument stays an InstrumentType so that UNKNOWN can be caught before
            // it is mapped to a geometry.
            return FilterAvailablePaintLines(databases, InstrumentGeometryType.GetSupportedGeometry(instrument), portableInstrument);
        }

        /// <summary>
        /// Formula books pass every paint-line check for a listed geometry but no paint-database
        /// check, because those checks go through IsFormulationCapableDatabase.
        /// </summary>
        private static bool IsFormulaBook(IDatabase database)
        {
            return database.Type == EDatabaseType.Formula;
        }

        /// <summary>
        /// Tests only the type. Whether a paint line supports formulation is decided separately in
        /// IsFormulationCapableDatabase.
        /// </summary>
        private static bool IsPaintLine(IDatabase database)
        {
            return database.Type == EDatabaseType.PaintLine;
        }

        /// <summary>
        /// The type test comes first, so the DAO is called only for paint line databases and never
        /// for Standard or Formula ones. Being public, it lets callers apply the same rule that the
        /// paint-database checks use.
        /// </summary>
        public bool IsFormulationCapableDatabase(IDatabase database)
        {
            // Standard databases always qualify, and paint lines only when the DAO reports
            // formulation support. Formula books never qualify.
            return database.Type == EDatabaseType.Standard ||
                   (database.Type == EDatabaseType.PaintLine && _paintLineDao.SupportsFormulation(database));
        }
    }
}
