using System.IO;
using SoldaTix;
using SoldaTix.Utility;

namespace VALNEVIKDatabasePackager
{
    /// <summary>
    /// A database that an update package installs or removes. It lives in the MTCHRITE folder of the
    /// ColorDesigner data directory, one folder per part number, and the package holds it under the
    /// same relative path.
    /// </summary>
    public class AuDeployablePart : IAuDeployablePart
    {
        public AuDeployablePart(string partNumber, EDatabaseType databaseType, string version, string databaseName)
        {
            PartNumber = partNumber;
            DatabaseType = databaseType;
            Version = version;
            DatabaseName = databaseName;
        }

        public EDatabaseType DatabaseType { get; }

        public string PartNumber { get; set; }

        public string Version { get; set; }

        public string DatabaseName { get; set; }

        public string GetRelativeInstallationPath()
        {
            return Path.Combine("MTCHRITE", PartNumber);
        }

        public string GetInstallationPath()
        {
            return Path.Combine(new FileUtils().ColorDesignerDataDirectory, GetRelativeInstallationPath());
        }
    }
}
