/*
 * Describes a deployable database part through its fixed type, its settable part number, version
 * and name, and two ways to locate its installation: a relative path and an absolute path on the
 * machine.
 */
using SoldaTix;

namespace VALNEVIKDatabasePackager
{
    /// <summary>
    /// Only the database type has no setter, so callers can change a part's number, version and
    /// name but never its type through this interface.
    /// </summary>
    public interface IAuDeployablePart
    {
        /// <summary>
        /// Target database type.
        /// </summary>
        EDatabaseType DatabaseType { get; }

        /// <summary>
        /// Database partnumber.
        /// </summary>
        string PartNumber { get; set; }

        /// <summary>
        /// Database version.
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// Name of the database.
        /// </summary>
        string DatabaseName { get; set; }

        /// <summary>
        /// Relative path to the database.
        /// </summary>
        string GetRelativeInstallationPath();

        /// <summary>
        /// Absolute path to the database on the machine.
        /// </summary>
        string GetInstallationPath();
    }    


}
