/*
 * Exercises PackageInstaller on password-protected zips built with DotNetZip. MakePackage puts
 * each part's data under MTCHRITE/<part number>/data and can add a patchfiles.txt together with
 * the files it lists. Part gives every part number a tag and records its installation path,
 * because the installer writes outside this test's temporary root. The tests cover a database-only
 * install, an install with a software patch, and two packages that must install nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Ionic.Zip;
using SoldaTix;
using SoldaTix.Utility;
using VALNEVIKDatabasePackager;
using Xunit;

namespace Enterprise.Tests.VALNEVIKDatabasePackager
{
    /// <summary>
    /// Installs password-protected packages made here through PackageInstaller (unzip, then MrUpdate).
    /// </summary>
    [Collection(MachineStateCollection.Name)]
    public class PackageInstallerTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "autest_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// An eight-character random tag in each part number and data file name keeps these paths
        /// apart from other runs.
        /// </summary>
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly List<string> _cleanUp = new List<string>();

        public PackageInstallerTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // The temporary root is removed first, then every registered folder or file. After
            // that, the whole VALNEVIKAutoUpdates folder under the temp path is removed as well.
            Directory.Delete(_root, true);
            foreach (var path in _cleanUp)
            {
                if (Directory.Exists(path)) Directory.Delete(path, true);
                if (File.Exists(path)) File.Delete(path);
            }
            var extracted = Path.Combine(Path.GetTempPath(), "VALNEVIKAutoUpdates");
            if (Directory.Exists(extracted)) Directory.Delete(extracted, true);
        }

        private AuDeployablePart Part(string name, EDatabaseType type)
        {
            // Every part is version 2.1. For example, the name "paint" with tag 1a2b3c4d gives
            // part number T1a2b3c4d-paint and description "paint database".
            var part = new AuDeployablePart("T" + _tag + "-" + name, type, "2.1", name + " database");
            _cleanUp.Add(part.GetInstallationPath());
            return part;
        }

        private string MakePackage(string password, IEnumerable<AuDeployablePart> parts, string patchFiles = null, params string[] patchEntries)
        {
            var file = Path.Combine(_root, "package.zip");
            using (var zip = new ZipFile())
            {
                zip.Password = password;
                foreach (var part in parts)
                {
                    // There is one entry per part, and its text names the part, so a test can tell
                    // which copy landed in which folder.
                    zip.AddEntry("MTCHRITE/" + part.PartNumber + "/data/colors.dat", "colors of " + part.PartNumber);
                }
                // patchfiles.txt and its listed entries are added only when patch text is given.
                // Each entry's content is "new " followed by its name.
                if (patchFiles != null)
                {
                    zip.AddEntry("patchfiles.txt", patchFiles);
                    foreach (var entry in patchEntries)
                    {
                        zip.AddEntry(entry, "new " + entry);
                    }
                }
                zip.Save(file);
            }
            return file;
        }

        [Fact]
        public void InstallPackage_CopiesEachDatabaseToItsFolderAndReportsIt()
        {
            var parts = new List<AuDeployablePart> { Part("paint", EDatabaseType.Paint), Part("fandeck", EDatabaseType.FanDeck) };
            var package = MakePackage("secret", parts);
            var reported = new List<string>();
            using (var installer = new PackageInstaller())
            {
                installer.PackageUpdate += (sender, e) => reported.Add(e.PartNumber + " " + e.Version + " " + e.DatabaseType);

                var details = installer.InstallPackage("http://127.0.0.1/package.zip", package, parts, "secret", false, false);

                // An install without a software update returns no update details.
                Assert.Null(details);
            }
            // PackageUpdate must fire once per part, in list order, reporting part number, version
            // and database type.
            Assert.Equal(new[] { parts[0].PartNumber + " 2.1 " + EDatabaseType.Paint, parts[1].PartNumber + " 2.1 " + EDatabaseType.FanDeck }, reported);
            Assert.Equal("colors of " + parts[1].PartNumber, File.ReadAllText(Path.Combine(parts[1].GetInstallationPath(), "data", "colors.dat")));
        }

        [Fact]
        public void InstallPackage_WithSoftwareUpdate_PreparesThePatchForTheFileCopier()
        {
            var parts = new List<AuDeployablePart> { Part("paint", EDatabaseType.Paint) };
            var dataFile = "autest_" + _tag + ".ini";
            // The INSTALLPATH file lands in the real ColorDesigner data directory, so it is
            // registered for deletion.
            _cleanUp.Add(Path.Combine(new FileUtils().ColorDesignerDataDirectory, dataFile));
            // The sections run VERSION, then PATCH, then file lists under APPLICATIONPATH,
            // INSTALLPATH and LABELDESIGNERPATH, each list ended by a blank line and ;end.
            var patchFiles = "VERSION: 5.2\nPATCH: P4\nAPPLICATIONPATH:\nDalmelor.dll\n\n;end\nINSTALLPATH:\n" + dataFile + "\n\n;end\nLABELDESIGNERPATH:\nlabels.dll\n";
            var package = MakePackage("secret", parts, patchFiles, "Dalmelor.dll", dataFile, "labels.dll");
            using (var installer = new PackageInstaller())
            {
                var details = installer.InstallPackage("http://127.0.0.1/package.zip", package, parts, "secret", true, true);

                Assert.Equal("P4", details.Patch);
                Assert.Equal("5.2", details.Version);
                Assert.True(details.RequiresRestart);
                // Application and label designer files are queued as source/destination pairs, the
                // latter under LabelDesigner. The INSTALLPATH file is not queued; the last
                // assertion shows it has already been written.
                Assert.Equal(new[] { "Dalmelor.dll", Path.Combine("LabelDesigner", "labels.dll") }, details.SourceDestinationFiles);
                using (var stream = File.OpenRead(details.SerializedFile))
                {
                    // SerializedFile holds the same details as XML that XmlSerializer reads back.
                    Assert.Equal("P4", ((UpdateDetails)new XmlSerializer(typeof(UpdateDetails)).Deserialize(stream)).Patch);
                }
            }
            Assert.Equal("new " + dataFile, File.ReadAllText(Path.Combine(new FileUtils().ColorDesignerDataDirectory, dataFile)));
        }

        [Theory]
        [InlineData("wrong", true)]   // wrong package password
        [InlineData("secret", false)] // the package lacks the database
        public void InstallPackage_BadPackage_InstallsNothing(string password, bool packageHoldsDatabase)
        {
            var part = Part("paint", EDatabaseType.Paint);
            // Either the package is encrypted with a password other than the one passed in, or it
            // has no entry for the part at all.
            var package = MakePackage("secret", packageHoldsDatabase ? new[] { part } : new AuDeployablePart[0]);
            var reported = 0;
            using (var installer = new PackageInstaller())
            {
                installer.PackageUpdate += (sender, e) => reported++;

                // Both failures return null, just like a successful install without a patch. The
                // event count and the missing folder are what tell the cases apart.
                Assert.Null(installer.InstallPackage("http://127.0.0.1/package.zip", package, new List<AuDeployablePart> { part }, password, false, false));
            }
            Assert.Equal(0, reported);
            Assert.False(Directory.Exists(part.GetInstallationPath()));
        }
    }
}
