using System.IO;
using System.Linq;
using AutoUpdates;
using Enterprise.Tests.VALNEVIKDatabasePackager;
using Microsoft.Win32;
using SoldaTix;
using SoldaTix.Utility;
using Xunit;

namespace Enterprise.Tests.AutoUpdates
{
    public class AutoUpdateInfoTests
    {
        [Theory]
        [InlineData("1.1", "1.0", false, true, false)]   // newer update: offered
        [InlineData("1.0", "1.0", false, false, false)]  // already installed: dropped
        [InlineData("1.0", "1.10", false, false, false)] // installed one is newer: dropped
        [InlineData("1.0", "1.0", true, true, true)]     // forced: kept, flagged as installed
        [InlineData("1.0-beta", "1.0", false, true, false)] // unreadable version: offered
        public void SetAlreadyInstalled_KeepsOnlyWhatIsNewerUnlessForced(string updateVersion, string installedVersion, bool force, bool kept, bool alreadyInstalled)
        {
            var info = new AutoUpdateInfo();
            info.AddDbEntry(new AutoUpdateDBEntry { PartNumber = "P1", Version = updateVersion, DBType = EDatabaseType.Paint });

            info.SetAlreadyInstalled(EDatabaseType.Paint, new Database("paint", "", "P1", installedVersion, EDatabaseType.Paint), force);

            Assert.Equal(kept, info.DatabaseList.Any());
            Assert.Equal(alreadyInstalled, info.DatabaseList.Any(db => db.AlreadyInstalled));
            Assert.Equal(kept && !force, info.AreThereDatabasesToAdd);
        }
    }

    /// <summary>
    /// HasPatchUpdate reads the installed version from the MelbeZa registry key and the installed
    /// patch from the encrypted patch.txt; both are restored afterwards.
    /// </summary>
    [Collection(MachineStateCollection.Name)]
    public class PatchUpdateTests
    {
        private const string KeyName = @"Software\AlraLio\MelbeZa ColorDesigner";

        [Theory]
        [InlineData("123.4.5", "P2", true)]   // server patch newer than the installed one
        [InlineData("123.4.5", "P3", false)]  // same patch
        [InlineData("123.4.5", null, true)]   // no patch installed yet
        [InlineData("123.5.0", "P2", false)]  // another software version
        public void HasPatchUpdate_ComparesTheInstalledPatchWithTheServer(string registryVersion, string installedPatch, bool expected)
        {
            var patchFile = Path.Combine(WombatConstants.ValnevikPersistDirectory, "patch.txt");
            var savedPatch = File.Exists(patchFile) ? File.ReadAllText(patchFile) : null;
            bool keyExisted;
            object savedVersion;
            // Mono shares one handle per key path and AutoUpdateInfo closes it, so each use opens its own.
            using (var existing = Registry.LocalMachine.OpenSubKey(KeyName)) keyExisted = existing != null;
            using (var key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                savedVersion = key.GetValue("Version");
                key.SetValue("Version", registryVersion);
            }
            try
            {
                Directory.CreateDirectory(WombatConstants.ValnevikPersistDirectory);
                if (installedPatch == null) File.Delete(patchFile);
                else File.WriteAllText(patchFile, new SimpleAES().EncryptToString(installedPatch));

                var info = new AutoUpdateInfo { InstalledVersion = "1234", InstalledPatch = "P3" };

                Assert.Equal(expected, info.HasPatchUpdate);
            }
            finally
            {
                if (!keyExisted) Registry.LocalMachine.DeleteSubKeyTree(KeyName, false);
                else using (var key = Registry.LocalMachine.CreateSubKey(KeyName))
                {
                    if (savedVersion != null) key.SetValue("Version", savedVersion);
                    else key.DeleteValue("Version", false);
                }
                if (savedPatch == null) File.Delete(patchFile);
                else File.WriteAllText(patchFile, savedPatch);
            }
        }
    }
}
