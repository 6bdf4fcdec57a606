using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VALNEVIKDatabasePackager;
using Microsoft.Win32;
using SoldaTix;
using SoldaTix.Utility;

namespace AutoUpdates
{
    /// <summary>
    /// Holds the data about an auto update sent from the server.
    /// </summary>
    public class AutoUpdateInfo
    {
        /// <summary>
        /// Base constructor
        /// </summary>
        public AutoUpdateInfo()
        {
            // Both lists are created here and their properties have no setters, so callers add to
            // them but never replace them.
            DatabaseList = new List<AutoUpdateDBEntry>();
            ExistingDatabaseList = new List<AuDeployablePart>();
        }

        /// <summary>
        /// The customer code for this customer
        /// </summary>
        public string CustomerCBO { get; set; }

        /// <summary>
        /// The cbo increment that's currently installed.
        /// </summary>
        public string CustomerCBOIncrement { get; set; }

        /// <summary>
        /// The email of the customer.
        /// </summary>
        public string CustomerEmail { get; set; }

        /// <summary>
        /// The name of the customer.
        /// </summary>
        public string CustomerName { get; set; }

        /// <summary>
        /// The password that's used to authenticate with the server.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The version of the software that is currently Installed.
        /// </summary>
        public string InstalledVersion { get; set; }

        /// <summary>
        /// The Patch number of the software currently installed
        /// </summary>
        public string InstalledPatch { get; set; }

        /// <summary>
        /// List of databases that are defined in Auto Updates for the customer.
        /// </summary>
        public IList<AutoUpdateDBEntry> DatabaseList { get; }

        /// <summary>
        /// List of databases that are defined in Auto Updates for the customer marked for removal.
        /// </summary>
        public IList<AutoUpdateDBEntry> RemoveDatabaseList => DatabaseList.Where(db => !db.InstalledState).ToList();

        /// <summary>
        /// List of databases that currently exist on the machine.
        /// </summary>
        public List<AuDeployablePart> ExistingDatabaseList { get; }

        /// <summary>
        /// Add the list of existing databases.
        /// </summary>
        /// <param name="dbList">list of databases to add into our list of existing databases</param>
        public void AddExistingDatabases(IList<IDatabase> dbList)
        {
            // Copies part, type, version and name of each installed database; a null list throws.
            ExistingDatabaseList.AddRange(dbList.Select(part => new AuDeployablePart(part.Part, part.Type, part.Version, part.Name)).ToList());
        }

        /// <summary>
        /// Are there any databases marked to add?
        /// </summary>
        public bool AreThereDatabasesToAdd => DatabaseList.Any(db => !db.AlreadyInstalled && db.InstalledState);

        /// <summary>
        /// Whether or not we have a partial update (patch) waiting to come down
        /// </summary>
        public bool HasPatchUpdate
        {
            get
            {
                // A patch can only apply when the registry version and InstalledVersion name the
                // same release, so check that first.
                var softVersion = GetVersion();
                if (!IsForSameVersionOfSoftware(softVersion, InstalledVersion))
                {
                    return false;
                }

                var crypt1 = new SimpleAES();
                var patchDir = Path.Combine(WombatConstants.ValnevikPersistDirectory, "patch.txt");
                var isVersionAvailable = File.Exists(patchDir);
                // Only the first two characters of the decrypted marker are used; a marker shorter
                // than two characters throws here.
                var serverPatch = isVersionAvailable ? crypt1.DecryptString(File.ReadAllText(patchDir)).Substring(0, 2) : string.Empty;
                if (!string.IsNullOrWhiteSpace(serverPatch) && !string.IsNullOrWhiteSpace(InstalledPatch))
                {
                    // Only the second character of each patch string is compared, as a single
                    // digit; a non-digit there makes int.Parse throw.
                    var installedPatch = InstalledPatch[1].ToString();
                    var serverPatchNum = serverPatch[1].ToString();
                    int instPatch = int.Parse(installedPatch);
                    int srvPatch = int.Parse(serverPatchNum);
                    if ( instPatch == srvPatch ) return false;
                    // A patch is reported as waiting when the stored server marker is lower than
                    // the installed patch.
                    if (srvPatch < instPatch) return true;
                    if (instPatch < srvPatch) return false;
                }
                // With no marker file but a known installed patch, a patch is treated as waiting.
                if (!string.IsNullOrWhiteSpace(InstalledPatch) && string.IsNullOrWhiteSpace(serverPatch))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Are there any databases marked to remove?
        /// </summary>
        public bool AreThereDatabasesToRemove => RemoveDatabaseList.Any();

        /// <summary>
        /// Adds a new database to the List
        /// </summary>
        /// <param name="db">database to add</param>
        public void AddDbEntry(AutoUpdateDBEntry db)
        {
            DatabaseList.Add(db);
        }

        /// <summary>
        /// Sets Already installed property of the database
        /// </summary>
        /// <param name="dbType">the DB Type we are dealing with</param>
        /// <param name="iDb">the installed db tracking information</param>
        /// <param name="forceUpdate">force updating the database</param>
        public void SetAlreadyInstalled(EDatabaseType dbType, IDatabase iDb, bool forceUpdate)
        {
            // Matches on part number only; if several entries share a part number, only the first
            // is checked.
            var updateDb = DatabaseList.FirstOrDefault(uDb => uDb.PartNumber == iDb.Part);
            if (updateDb == null) return;
            
            if (InstalledVersionNewerThanUpdate(updateDb.Version, iDb.Version))
            {
                updateDb.AlreadyInstalled = true;

                // Without forceUpdate the entry is dropped, so it is neither added nor removed;
                // with it, the entry stays flagged as already installed.
                if (!forceUpdate)
                    DatabaseList.Remove(updateDb);
            }
        }

        /// <summary>
        /// Allows us to not update the DB if the installed DB is a newer version than the update we are about to send.  This allows us to NOT force
        /// update every time with an update from the dealer menu.
        /// </summary>
        /// <param name="updateVersion">The update's version</param>
        /// <param name="installedVerison">The currently installed version</param>
        /// <returns></returns>
        private bool InstalledVersionNewerThanUpdate(string updateVersion, string installedVerison)
        {
            // A version that fails to parse counts as not newer, so the update still goes ahead.
            try
            {
                var updateVer = AlphaNumericVersion.Parse(updateVersion);
                var installedVer = AlphaNumericVersion.Parse(installedVerison);
                return updateVer <= installedVer;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the version from the registry
        /// </summary>
        /// <returns>version</returns>
        private string GetVersion()
        {
            try
            {
                var version = "";
                // OpenSubKey opens the key read-only and returns null when it is missing; any
                // failure gives an empty version.
                var regKey = Registry.LocalMachine.OpenSubKey("Software\\AlraLio\\MelbeZa ColorDesigner");
                if (regKey != null)
                {
                    var ver = regKey.GetValue("Version");
                    if (ver != null)
                    {
                        version = ver.ToString();
                    }
                    regKey.Close();
                }
                return version;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Whether or not the installed version matches the server version, ignoring the patch number
        /// </summary>
        /// <param name="installedVersion">installed version with the patch number</param>
        /// <param name="serverVersion">server version without the patch number</param>
        /// <returns></returns>
        private bool IsForSameVersionOfSoftware(string installedVersion, string serverVersion)
        {
            // An empty version on either side means no match, so HasPatchUpdate returns false
            // without reading the patch file.
            if (string.IsNullOrWhiteSpace(installedVersion)) return false;
            if (string.IsNullOrWhiteSpace(serverVersion)) return false;

            // Remove the patch number for the comparison of it's for the same software version.
            var installed = installedVersion.Substring(0, installedVersion.LastIndexOf(".", StringComparison.OrdinalIgnoreCase));

            // The server version has no dot, so one is put after its third character, e.g. "1234"
            // becomes "123.4"; fewer than three characters throws.
            var server = serverVersion.Substring(0, 3) + "." + serverVersion.Substring(3);
            return installed == server;
        }
    }
}
