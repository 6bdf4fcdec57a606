/*
 * Checks how DatabaseFactory and Database interpret a part number and the files in a database
 * folder. Each test writes what it needs into its own TempFolder, removed in Dispose. The factory
 * returns Database803 for an 803 part and fills it from options.xml. Other parts become a plain
 * Database, whose geometry and kind flags follow from the part prefix and type number and whose
 * installed state and colorant set come from the folder.
 */
using System;
using System.Collections.Generic;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using Xunit;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// Database descriptors: the kind of database a part number names and what its folder holds.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public void An803PartIsReadFromItsOptionsFile()
        {
            _folder.Write("options.xml",
                "<Options><PaintDatabase><VelocisName>Velo</VelocisName><ShotSize>0.0026</ShotSize><SortCriteria>Name</SortCriteria></PaintDatabase></Options>");

            // An empty Guid list leaves the 803 database without linked databases.
            var database = DatabaseFactory.CreateDatabase("Paint 803", _folder.Path, "CF803-0001", "2.0", EDatabaseType.ColorMatchingDB,
                new List<string> { "CF705-0001" }, new List<Guid>());

            var database803 = Assert.IsType<Database803>(database);
            Assert.Equal("Velo", database803.VelocisName);
            Assert.Equal(0.0026, database803.ShotSize, 6);
            Assert.Equal("Name", database803.SortCriteria);
            Assert.False(database803.HasLinkedDatabases);
        }

        /// <summary>
        /// The prefix picks the geometry: CF is 0/45, CFH is sphere included and CFL is colorgen
        /// sphere, and a lowercase 'cfl' still matches.
        /// </summary>
        [Theory]
        [InlineData("CF703-0001", EGeometry.Geometry045, true, false, false)]
        [InlineData("CFH903-0001", EGeometry.GeometrySphereIncluded, false, true, false)]
        [InlineData("cfl903-0001", EGeometry.GeometrySphereColorgen, false, false, true)]
        public void ThePartNumberNamesTheMeasuringGeometry(string part, EGeometry geometry, bool is045, bool isSphere, bool isColorgen)
        {
            var database = DatabaseFactory.CreateDatabase("Paint", _folder.Path, part, "1.0", EDatabaseType.PaintLine);

            Assert.IsType<Database>(database);
            Assert.Equal(geometry, database.Geometry);
            Assert.Equal(new[] { is045, isSphere, isColorgen },
                new[] { database.IsAlraLio045Database, database.IsAlraLioSphereDatabase, database.IsColorgenSphereDatabase });
        }

        [Fact]
        public void OnlyPaintDatabasesHaveAGeometry()
        {
            var fandeck = DatabaseFactory.CreateDatabase("Fandeck", _folder.Path, "CF706-0001", "1.0", EDatabaseType.Fandeck);

            // A Fandeck throws ArgumentException when asked for a geometry flag, and the factory
            // refuses an 803 part typed as FormulaBook.
            Assert.Throws<ArgumentException>(() => fandeck.IsAlraLioSphereDatabase);
            Assert.Throws<ArgumentException>(() => DatabaseFactory.CreateDatabase("Book", _folder.Path, "CF803-0001", "1.0", EDatabaseType.FormulaBook));
        }

        [Theory]
        [InlineData("CFH705-0001", "705", true)]
        [InlineData("CFL706-0001", "706", true)]
        [InlineData("CF705-0001", "706", false)]
        public void APartIsOfATypeWhenItCarriesTheTypeNumber(string part, string type, bool expected)
        {
            // The type number is read after any letter prefix: CFH705 counts as a 705 part, and
            // CF705 is not a 706 part.
            Assert.Equal(expected, new Database("Db", _folder.Path, part, "1.0", EDatabaseType.FormulaBook).IsDatabaseTypeOfPart(type));
        }

        [Fact]
        public void ADatabaseIsInstalledWhileItsFolderExistsAndNamesItsColorantSet()
        {
            // The surrounding spaces of ColorantSetName are trimmed when read.
            _folder.Write("FormulaDisplay.xml", "<FormulaDisplay><ColorantSetName> Universal </ColorantSetName></FormulaDisplay>");
            var installed = new Database("Paint", _folder.Path, "CF703-0001", "1.0", EDatabaseType.ColorMatchingDB);
            // The 'gone' folder is never created, so this database counts as not installed.
            var removed = new Database("Paint", System.IO.Path.Combine(_folder.Path, "gone"), "CF703-0002", "1.0", EDatabaseType.ColorMatchingDB);

            Assert.True(installed.IsDatabaseInstalled);
            Assert.Equal("Universal", installed.ColorantSetName);
            Assert.False(removed.IsDatabaseInstalled);
            // With no folder, ColorantSetName is empty rather than an exception.
            Assert.Equal("", removed.ColorantSetName);
        }
    }
}
