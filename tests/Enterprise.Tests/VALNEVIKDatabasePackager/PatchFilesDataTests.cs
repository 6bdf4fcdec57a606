/*
 * Checks that PatchFilesData turns patchfiles lines into version, patch and three resource lists.
 * Blank lines and lines starting with ; are left out, and each section header decides which list
 * the following lines join.
 */
using VALNEVIKDatabasePackager;
using Xunit;

namespace Enterprise.Tests.VALNEVIKDatabasePackager
{
    public class PatchFilesDataTests
    {
        [Fact]
        public void InitializePatchInformationObject_SplitsTheSections()
        {
            var lines = new[]
            {
                "VERSION: 5.2", "PATCH: P4",
                "APPLICATIONPATH:", "Dalmelor.exe", "", "SoldaTix.dll", "", "; program data",
                "INSTALLPATH:", "persist/options.xml", "", "; label designer",
                "LABELDESIGNERPATH:", "labels.dll", ""
            };

            var data = PatchFilesData.InitializePatchInformationObject(lines);

            Assert.Equal("5.2", data.VersionOfValnevikToPatch);
            Assert.Equal("P4", data.Patch);
            // Files keep their order within a section, and the two application files stay in the
            // given order.
            Assert.Equal(new[] { "Dalmelor.exe", "SoldaTix.dll" }, data.ApplicationResources);
            Assert.Equal(new[] { "persist/options.xml" }, data.ProgramDataResources);
            Assert.Equal(new[] { "labels.dll" }, data.LabelDesignerResources);
        }
    }
}
