using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using SoldaTix;

namespace Dalmelor
{
/// <summary>
/// Interface to satisfy methods required for filtering out paint databases for their set of source geometries.
/// </summary>
public interface IPaintLineGeometryFilter
    {
    /// <summary>
    /// Determines whether there are any valid paint databases available (returning true) or no paint databases available, false.
    /// The database list is determined by those which have a valid geometry lookup library and an associated spectral data
    /// library table.
    /// </summary>
    /// <param name="databases">The databases to check if they are available from those supported.</param>
    /// <param name="deviceGeometry">The geometry of the current spectrophotometer being used. (i.e.: Colorimter/Spectro45, or Spectro0).</param>
    /// <returns>True if there are any matching paint databases supported from the databases given the deviceGeometry given, false otherwise.</returns>
    bool ArePaintDatabasesAvailable(IEnumerable<IDatabase> databases, EInstrumentSupportedGeometry deviceGeometry);

    /// <summary>
    /// determines whether the given paint database is valid or invalid with respect to the geometry we have.
    /// </summary>
    /// <param name="database">The database to check.</param>
    /// <param name="deviceGeometry">The geometry of the current spectrophotometer being used. (i.e. Colorimeter/Spectro45, or Spectro0)</param>
    /// <returns>True if the database is valid with respect to the geometry list given, false otherwise.</returns>
    bool IsPaintDatabaseValid(IDatabase database, EInstrumentSupportedGeometry deviceGeometry);

    /// <summary>
    /// determines whether the given paint database is valid or invalid with respect to the geometry we have.
    /// </summary>
    /// <param name="database">The database to check.</param>
    /// <param name="availableSourceGeometries">The list of source geometries which are available to be used.</param>
    /// <returns>True if the database is valid with respect to the geometry list given, false otherwise.</returns>
    bool IsPaintDatabaseValid(IDatabase database, IEnumerable<EGeometry> availableSourceGeometries);

    /// <summary>
    /// Determines which of the given databases are the available paint databases given the device geometry. 
    /// The database list is determined by those which have a valid geometry lookup library and an associated 
    /// spectral data library table.
    /// </summary>
    /// <param name="databases">The databases to check is they are available from those supported.</param>
    /// <param name="deviceGeometry">The geometry of the current spectrophotometer being used. (i.e. Colorimeter/Spectro45, Spectro0).</param>
    /// <returns>The sublist of paint databases from the given set of databases, which have the required source geometry 
    /// available matching the device geometry.</returns>
    IEnumerable<IDatabase> FilterAvailablePaintDatabases(IEnumerable<IDatabase> databases, EInstrumentSupportedGeometry deviceGeometry);

    /// <summary>
    /// Determines whether there are any valid paint lines available (returning true) or no paint lines available, false.
    /// The database list is determined by those which have a valid geometry lookup library and an associated spectral data
    /// library table and which match the given device geomtetry.
    /// A paint line is also required this same thing and also be configured to be included in the current image.
    /// </summary>
    /// <param name="databases">The databases to check if they are available from those supported.</param>
    /// <param name="deviceGeometry">The geometry of the current spectrophotometer being used. (i.e.: Colorimter/Spectro45, or Spectro0).</param>
    /// <returns>True if there are any matching paint lines supported from the databases given the deviceGeometry given, false otherwise.</returns>
    bool ArePaintLinesAvailable(IEnumerable<IDatabase> databases, EInstrumentSupportedGeometry deviceGeometry);

    /// <summary>
    /// determines whether the given database is a valid paint line or is invalid with respect to the geometry we
    /// have and is configured to be available in my current image.
    /// </summary>
    /// <param name="database">The database to check.</param>
    /// <param name="deviceGeometry">The geometry of the current spectrophotometer being used. (i.e. Colorimeter/Spectro45, or Spectro0)</param>
    /// <returns>True if the database is valid with respect to the geometry given and is included in my current image,
    /// false otherwise.</returns>
    bool IsPaintLineValid(IDatabase database, EInstrumentSupportedGeometry deviceGeometry);

    /// <summary>
    /// Determines which of the given databases are the available paint lines given the device geometry. 
    /// The database list is determined by those which have a valid geometry lookup library and an associated 
    /// spectral data library table which match the given device geometry and are enabled in my current image.
    /// </summary>
    /// <param name="databases">The databases to check is they are available from those supported.</param>
    /// <param name="deviceGeometry">The geometry of the current spectrophotometer being used. (i.e. Colorimeter/Spectro45, Spectro0).</param>
    /// <returns>The sublist of paint databases from the given set of databases, which have the required source geometry 
    /// available matching the device geometry and configured to be in my image.</returns>
    IEnumerable<IDatabase> FilterAvailablePaintLines(IEnumerable<IDatabase> databases, EInstrumentSupportedGeometry deviceGeometry);

    /// <summary>
    /// Determines whether there are any valid paint databases available (returning true) or no paint databases available, false.
    /// The database list is determined by those which have a valid geometry lookup library and an associated spectral data
    /// library table.
    /// 
    /// NOTE: The instrument type is the source of the measurement geometry for paint databases.
    /// </summary>
    /// <param name="databases">The databases to check if they are available from those supported.</param>
    /// <param name="instrument">The instrument which will be used to measure a color.</param>
    /// <returns>True if there are any matching paint databases supported from the databases given the type of instrument used, false otherwise.</returns>
    bool ArePaintDatabasesAvailable(IEnumerable<IDatabase> databases, InstrumentType instrument);

    /// <summary>
    /// Determines whether the given paint database is valid or invalid with respect to the geometry we have.
    /// </summary>
    /// <param name="database">The database to check.</param>
    /// <param name="instrument">The instrument which will be used to measure a color.</param>
    /// <returns>True if the database is valid with respect to the geometry list given, false otherwise.</returns>
    bool IsPaintDatabaseValid(IDatabase database, InstrumentType instrument);

    /// <summary>
    /// Determines whether the given instrument can be used with the given paint database.
    /// </summary>
    /// <param name="database">The database to check.</param>
    /// <param name="instrument">The instrument which could be used to measure a color.</param>
    /// <param name="portableInstrument">The portableinstrument which could be used to measure a color.</param>
    /// <returns>True if the database is valid with respect to the geometry list given, false otherwise.</returns>
    bool IsPaintDatabaseValid(IDatabase database, InstrumentType instrument, InstrumentType portableInstrument);

    /// <summary>
    /// Determines, using <see cref="IDatabase.DataSource"/>, whether 
    /// a database can be used for formulation.  Only certain database 
    /// types are able to be used in MyColorDesigner.
    /// </summary>
    /// <param name="database">the database to check</param>
    /// <returns>true if database is ok to use for formulas</returns>
    bool IsFormulationCapableDatabase(IDatabase database);

    /// <summary>
    /// Determines which of the given databases are the available paint databases given the device geometry. 
    /// The database list is determined by those which have a valid geometry lookup library and an associated 
    /// spectral data library table.
    /// </summary>
    /// <param name="databases">The databases to check is they are available from those supported.</param>
    /// <param name="instrument">The instrument which will be used to measure a color.</param>
    /// <returns>The sublist of paint databases from the given set of databases, which have the required source geometry 
    /// available matching the device geometry.</returns>
    IEnumerable<IDatabase> FilterAvailablePaintDatabases(IEnumerable<IDatabase> databases, InstrumentType instrument);

    /// <summary>
    /// Determines which of the given databases are the available paint databases given the device geometry. 
    /// The database list is determined by those which have a valid geometry lookup library and an associated 
    /// spectral data library table.
    /// </summary>
    /// <param name="databases">The databases to check is they are available from those supported.</param>
    /// <param name="availableSourceGeometries">The list of source geometries which are available to be used.</param>
    /// <returns>The sublist of paint databases from the given set of databases, which have the required source geometry 
    /// available matching the device geometry.</returns>
    IEnumerable<IDatabase> FilterAvailablePaintDatabases(IEnumerable<IDatabase> databases, IEnumerable<EGeometry> availableSourceGeometries);

    /// <summary>
    /// Determines whether there are any valid paint lines available (returning true) or no paint lines available, false.
    /// The database list is determined by those which have a valid geometry lookup library and an associated spectral data
    /// library table and which match the given device geomtetry.
    /// A paint line is also required this same thing and also be configured to be included in the current image configuration.
    /// </summary>
    /// <param name="databases">The databases to check if they are available from those supported.</param>
    /// <param name="instrument">The instrument which will be used to measure a color.</param>
    /// <returns>True if there are any matching paint lines supported from the databases given the deviceGeometry given, false otherwise.</returns>
    bool ArePaintLinesAvailable(IEnumerable<IDatabase> databases, InstrumentType instrument);

    /// <summary>
    /// determines whether the given database is a valid paint line or is invalid with respect to the geometry we
    /// have and is configured to be available in my current image.
    /// </summary>
    /// <param name="database">The database to check.</param>
    /// <param name="instrument">The instrument which will be used to measure a color.</param>
    /// <returns>True if the database is valid with respect to the geometry given and is included in my current image,
    /// false otherwise.</returns>
    bool IsPaintLineValid(IDatabase database, InstrumentType instrument);

    /// <summary>
    /// Determines which of the given databases are the available paint lines given the device geometry. 
    /// The database list is determined by those which have a valid geometry lookup library and an associated 
    /// spectral data library table which match the given device geometry and are enabled in my current image configuration.
    /// </summary>
    /// <param name="databases">The databases to check is they are available from those supported.</param>
    /// <param name="instrument">The instrument which will be used to measure a color.</param>
    /// <returns>The sublist of paint databases from the given set of databases, which have the required source geometry 
    /// available matching the device geometry and configured to be in my image.</returns>
    IEnumerable<IDatabase> FilterAvailablePaintLines(IEnumerable<IDatabase> databases, InstrumentType instrument);

    /// <summary>
    /// Determines which of the given databases are the available paint lines given the device geometry. 
    /// The database list is determined by those which have a valid geometry lookup library and an associated 
    /// spectral data library table which match the given device geometry and are enabled in my current image configuration.
    /// </summary>
    /// <param name="databases">The databases to check is they are available from those supported.</param>
    /// <param name="instrument">The instrument which will be used to measure a color.</param>
    /// <param name="portableInstrument">The portableinstrument which could be used to measure a color.</param>
    /// <returns>The sublist of paint databases from the given set of databases, which have the required source geometry 
    /// available matching the device geometry and configured to be in my image.</returns>
    IEnumerable<IDatabase> FilterAvailablePaintLines(IEnumerable<IDatabase> databases, InstrumentType instrument, InstrumentType portableInstrument);
    }
}
