using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using NLog;
using SoldaTix.Utility;

namespace VALNEVIKDatabasePackager
{
    /// <summary>
    /// Installs the contents of an extracted update package: each database folder goes to its
    /// installation path, and a software patch (patchfiles.txt) is prepared for the file copier.
    /// </summary>
    public class MrUpdate
    {
        private const string PatchFilesName = "patchfiles.txt";
        private const string UpdateDetailsName = "UpdateDetails.xml";
        private const string CdDatName = "CD.DAT";

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Raised after each database has been installed.
        /// </summary>
        public event EventHandler<PackageUpdateEventArgs> PackageUpdate;

        /// <summary>
        /// Copies each part from the extracted package into its installation path. With a software
        /// update, the program-data files of patchfiles.txt are copied too and the application files
        /// are described in a serialized UpdateDetails for the elevated file copier.
        /// </summary>
        /// <param name="packageDirectory">Folder the package was extracted into</param>
        /// <param name="availableUpdates">The databases the package holds</param>
        /// <param name="requiresSoftwareUpdate">The package holds a software patch</param>
        /// <param name="valnevikRequiresRestart">The application must be started again after the copy</param>
        /// <returns>The patch details, or null when the package holds no software update</returns>
        public UpdateDetails InstallUpdates(string packageDirectory, IList<AuDeployablePart> availableUpdates, bool requiresSoftwareUpdate, bool valnevikRequiresRestart)
        {
            foreach (var part in availableUpdates)
            {
                var source = Path.Combine(packageDirectory, part.GetRelativeInstallationPath());
                if (!Directory.Exists(source))
                {
                    throw new InvalidDataException($"The package holds no database {part.PartNumber} ({source}).");
                }
                CopyDirectory(source, part.GetInstallationPath());
                Log.Info($"Installed {part.PartNumber} version {part.Version}");
                PackageUpdate?.Invoke(this, new PackageUpdateEventArgs
                {
                    DatabaseName = part.DatabaseName,
                    DatabaseType = part.DatabaseType,
                    PartNumber = part.PartNumber,
                    Version = part.Version
                });
            }

            if (!requiresSoftwareUpdate)
            {
                return null;
            }

            var patchData = PatchFilesData.InitializePatchInformationObject(File.ReadAllLines(Path.Combine(packageDirectory, PatchFilesName)));
            var dataDirectory = new FileUtils().ColorDesignerDataDirectory;
            foreach (var file in patchData.ProgramDataResources)
            {
                var destination = Path.Combine(dataDirectory, file);
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(Path.Combine(packageDirectory, file), destination, true);
            }

            var updateDetails = new UpdateDetails
            {
                Patch = patchData.Patch,
                Version = patchData.VersionOfValnevikToPatch,
                RequiresRestart = valnevikRequiresRestart,
                SerializedFile = Path.Combine(packageDirectory, UpdateDetailsName)
            };
            updateDetails.SourceDestinationFiles.AddRange(patchData.ApplicationResources);
            updateDetails.SourceDestinationFiles.AddRange(patchData.LabelDesignerResources.Select(file => Path.Combine("LabelDesigner", file)));
            using (var stream = File.Create(updateDetails.SerializedFile))
            {
                new XmlSerializer(typeof(UpdateDetails)).Serialize(stream, updateDetails);
            }
            return updateDetails;
        }

        /// <summary>
        /// Writes CD.DAT, the list of databases installed for the customer, into the MTCHRITE folder:
        /// the CBO number on the first line, then one line per database
        /// (type|part number|version|name|relative path).
        /// </summary>
        public void BuildNewCdDatFile(List<AuDeployablePart> allInstalledDbList, int cbo)
        {
            var databaseDirectory = new FileUtils().ColorDesignerDatabaseDirectory;
            Directory.CreateDirectory(databaseDirectory);
            var lines = new[] { cbo.ToString() }.Concat(allInstalledDbList.Select(part =>
                string.Join("|", part.DatabaseType, part.PartNumber, part.Version, part.DatabaseName, part.GetRelativeInstallationPath())));
            File.WriteAllLines(Path.Combine(databaseDirectory, CdDatName), lines);
        }

        /// <summary>
        /// Deletes the installation folder of each database.
        /// </summary>
        public void RemoveDatabses(List<AuDeployablePart> deleteList)
        {
            foreach (var path in deleteList.Select(part => part.GetInstallationPath()).Where(Directory.Exists))
            {
                Directory.Delete(path, true);
                Log.Info($"Removed {path}");
            }
        }

        private static void CopyDirectory(string source, string destination)
        {
            foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(destination, file.Substring(source.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }
    }
}
