using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorMath16;
using Enterprise.Tests.GalsaRio;
using Enterprise.Tests.Shared;
using GalsaRio;
using Newtonsoft.Json;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.DatabaseUtils;
using SoldaTix.Fandeck;
using SoldaTix.Utility;
using VALNEVIKDatabasePackager;
using Xunit;
using EGeometry = ColorLibWrapper.ColorSpace.EGeometry;

namespace Enterprise.Tests.SqlUpdate
{
    /// <summary>
    /// SqlUpdate's modes that read the installed formula books,
    /// each started as its README command in a process of its own, on a formula book that an
    /// earlier run installed: a Raima book made by the program's creator
    /// (TestDatabases.CreateRaimaFormulaBook) in its folder under MTCHRITE and listed in CD.DAT.
    /// What they make is looked at on the SQL Server stand-in.
    /// </summary>
    [Collection(MachineStateCollection.Name)]
    public class InstalledFormulaBooksTests : IDisposable
    {
        private readonly SqlServerFixture _server = new SqlServerFixture();
        private readonly AuDeployablePart _book = new AuDeployablePart("705-" + Guid.NewGuid().ToString("N").Substring(0, 6), EDatabaseType.FormulaBook, "1.0", "Sync Book");
        private readonly string _cdDat = Path.Combine(new FileUtils().ColorDesignerDatabaseDirectory, "CD.DAT");
        private readonly byte[] _installed;
        private readonly SqlUpdateProgram _program = new SqlUpdateProgram();

        public InstalledFormulaBooksTests()
        {
            _installed = File.Exists(_cdDat) ? File.ReadAllBytes(_cdDat) : null;
            TestDatabases.UseServer();
            FreshDomain.Run<object>(typeof(TestDatabases), nameof(TestDatabases.CreateRaimaFormulaBook), _book.GetInstallationPath(), _book.PartNumber, _book.DatabaseName);
            new MrUpdate().BuildNewCdDatFile(new List<AuDeployablePart> { _book }, 0);
        }

        private string Database => DatabaseUtility.GetDatabaseNameFromPartNumber(_book.PartNumber);

        private object Scalar(string database, string sql) =>
            TestDatabases.Scalar(SqlConnectionProvider.GetConnectionStringForDatabase(TestDatabases.Application, database), sql);

        public void Dispose()
        {
            try
            {
                _program.Dispose();
                if (_installed == null) File.Delete(_cdDat);
                else File.WriteAllBytes(_cdDat, _installed);
                TestDatabases.Execute(SqlConnectionProvider.GetConnectionString(TestDatabases.Application), $"DROP DATABASE IF EXISTS [{Database}]");
                Directory.Delete(_book.GetInstallationPath(), true);
            }
            finally
            {
                _server.Dispose();
            }
        }

        /// <summary>
        /// No arguments: the sync converts each installed book that has no SQL database from its
        /// Raima files (UpdateDb.UpdateDatabase → DatabaseSync.Sync); /rebuild converts it again
        /// though it has one.
        /// </summary>
        [Fact]
        public void SyncConvertsTheInstalledFormulaBooksAndRebuildConvertsThemAgain()
        {
            Assert.Equal(0, _program.Run());
            Assert.Equal("Sky", Scalar(Database, "SELECT ColorName FROM COLORS"));

            TestDatabases.Execute(SqlConnectionProvider.GetConnectionStringForDatabase(TestDatabases.Application, Database), "UPDATE COLORS SET ColorName = N'Changed'");
            Assert.Equal(0, _program.Run("/rebuild"));
            Assert.Equal("Sky", Scalar(Database, "SELECT ColorName FROM COLORS"));
        }

        /// <summary>
        /// /path:&lt;formula book folder&gt; converts that book (SqlCreate) and detaches its database:
        /// formulabook.mdf stays in the folder and, attached, holds the book.
        /// </summary>
        [Fact]
        public void PathConvertsTheBookInTheFolderIntoItsDetachedDatabase()
        {
            Assert.Equal(0, _program.Run($"/path:{_book.GetInstallationPath().Replace('\\', '/')}"));

            Assert.Null(Scalar("master", $"SELECT name FROM sys.databases WHERE name = '{Database}'"));
            TestDatabases.Execute(SqlConnectionProvider.GetConnectionString(TestDatabases.Application),
                $"CREATE DATABASE [{Database}] ON (FILENAME = N'{Path.Combine(_book.GetInstallationPath(), "formulabook.mdf")}') FOR ATTACH");
            Assert.Equal("Sky", Scalar(Database, "SELECT ColorName FROM COLORS"));
        }

        /// <summary>
        /// /json imports the JSON databases in the installed databases' folders
        /// (UpdateDb.AttachJSONDatabases → JsonDbImport): a formula book's fb.json.zip, a fandeck's
        /// fd.json.zip and a paint line's pl.json.zip each become its SQL database, and the zip goes
        /// (leaving no JSON copy behind).
        /// </summary>
        [Fact]
        public void JsonImportsTheJsonDatabasesOfTheInstalledDatabases()
        {
            var suffix = _book.PartNumber.Substring(4);
            var fandeck = new AuDeployablePart("706-" + suffix, EDatabaseType.Fandeck, "1.0", "Json Fandeck");
            var paintLine = new AuDeployablePart("CF903-" + suffix, EDatabaseType.PaintLine, "1.0", "Json Paint Line");
            FreshDomain.Run<object>(GetType(), nameof(WriteJsonDatabases), _book.GetInstallationPath(), fandeck.GetInstallationPath(), fandeck.PartNumber, paintLine.GetInstallationPath());
            new MrUpdate().BuildNewCdDatFile(new List<AuDeployablePart> { _book, fandeck, paintLine }, 0);
            try
            {
                Assert.Equal(0, _program.Run("/json"));

                Assert.Equal(new object[] { "Lake", "Lake", "Lake" }, new[] { _book, fandeck, paintLine }.Select(d =>
                    Scalar(DatabaseUtility.GetDatabaseNameFromPartNumber(d.PartNumber), "SELECT ColorName FROM COLORS")));
                Assert.Empty(new[] { _book, fandeck, paintLine }.SelectMany(d => Directory.GetFiles(d.GetInstallationPath(), "*.json*")));
            }
            finally
            {
                foreach (var database in new[] { fandeck, paintLine })
                {
                    TestDatabases.Execute(SqlConnectionProvider.GetConnectionString(TestDatabases.Application),
                        $"DROP DATABASE IF EXISTS [{DatabaseUtility.GetDatabaseNameFromPartNumber(database.PartNumber)}]");
                    Directory.Delete(database.GetInstallationPath(), true);
                }
            }
        }

        /// <summary>
        /// The JSON databases as JsonDbImport reads them: a zip holding one JSON entry, the converter
        /// data of a formula book or paint line (Lake: TestDatabases.SkyBook renamed) or a fandeck's
        /// colours, with type names where the declared type is an interface (TypeNameHandling.Auto);
        /// the fandeck's folder holds its name.dat, as an installed fandeck's does.
        /// </summary>
        private static object WriteJsonDatabases(string bookFolder, string fandeckFolder, string fandeckPart, string paintLineFolder)
        {
            var book = TestDatabases.SkyBook();
            book.MelbezaDatabaseColors[0].FormulaColorItem.ColorCollectionItem.Name = "Lake";
            book.CanSizesList = new List<ICanSize> { new CanSize("Gallon", "GAL", 128, 0) };
            book.IncludeFormulasForLookup = true;
            var reflectances = Enumerable.Repeat(0.5f, 16).ToArray();
            var lake = new FandeckColorFactory(new ColorLib(), new ColorMath(), EColorMath16Illuminant.Daylight)
                .CreateFandeckColor("Lake", "S-1", 0, EGeometry.Geometry045, reflectances, reflectances, reflectances);
            Zip(bookFolder, "fb.json.zip", book);
            Zip(fandeckFolder, "fd.json.zip", new List<FandeckColor> { lake });
            File.WriteAllLines(Path.Combine(fandeckFolder, "name.dat"), new[] { fandeckPart, "1.0", "Json Fandeck" });
            Zip(paintLineFolder, "pl.json.zip", book);
            return null;
        }

        private static void Zip(string folder, string name, object content)
        {
            Directory.CreateDirectory(folder);
            using (var zip = new Ionic.Zip.ZipFile())
            {
                zip.AddEntry(Path.GetFileNameWithoutExtension(name), JsonConvert.SerializeObject(content, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto }));
                zip.Save(Path.Combine(folder, name));
            }
        }
    }
}
