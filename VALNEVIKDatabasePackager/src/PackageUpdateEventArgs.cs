using System;
using SoldaTix;

namespace VALNEVIKDatabasePackager
{
  /// <summary>
  /// Invoked when AU finishes updating a database.
  /// </summary>
  public class PackageUpdateEventArgs : EventArgs
  {
    /// <summary>
    /// Name of the database that was updated or is being updated.
    /// </summary>
    public string DatabaseName { get; set; }

    /// <summary>
    /// Database type.
    /// </summary>
    public EDatabaseType DatabaseType { get; set; }

    /// <summary>
    /// Database partnumber.
    /// </summary>
    public string PartNumber { get; set;}

    /// <summary>
    /// Database version.
    /// </summary>
    public string Version { get; set; }
  }
}
