/*
 * Writes formula books in both SQL schemas with the program's writers, reads them back through the
 * DAOs, the lookup facade and the product name files, and converts schema 1 to schema 2 with
 * SqlSchemaUpdater. xUnit builds a new instance for each test, so every test gets a random part
 * number and its own SQL database. The constructor saves the current CD.DAT and replaces it with
 * one listing only this book, and Dispose drops the database, deletes the book folder and restores
 * CD.DAT, or deletes it if there was none before. WriteSchema1Book and WriteSchema2Book both write
 * the same two colors and three formulas from BookContents, so the read-back expectations hold for
 * either schema.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using EvreRo.Dao;
using EvreRo.Formulation;
using GalsaRio;
using GalsaRio.MelbeZa;
using GalsaRio.PaintLine;
using GalsaRio.ProductNames;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.DatabaseUtils;
using SoldaTix.Formulation;
using SoldaTix.MVVM;
using SoldaTix.ProductNames;
using SoldaTix.ProductOptions;
using SoldaTix.Utility;
using VALNEVIKDatabasePackager;
using Xunit;

namespace Enterprise.Tests.GalsaRio
{
    /// <summary>
    /// Formula books of both SQL layouts, written by the program's writers (from a book's color
    /// items and formulas, as a Raima book is converted), installed (in its folder under MTCHRITE,
    /// the only line of CD.DAT while the test runs) and read back through the DAOs that DaoFactory
    /// makes.
    /// </summary>
    [Collection("SqlServer")]
    public class FormulaBookTests : IDisposable
    {
        /// <summary>
        /// Names, short names and volumes match the two entries that WriteSchema1Book writes into
        /// Cansizes.ini.
        /// </summary>
        private static readonly ICanSize Quart = new CanSize("Quart", "QT", 32, 0);
        private static readonly ICanSize Gallon = new CanSize("Gallon", "GAL", 128, 1);
        /// <summary>
        /// An eight-character GUID suffix gives each test instance a unique part number, and so a
        /// unique SQL database name and installation folder.
        /// </summary>
        private readonly string _part = "705-" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string _folder;
        /// <summary>
        /// CD.DAT is a file shared by the whole machine, so its bytes are kept in _installed and
        /// put back by Dispose.
        /// </summary>
        private readonly string _cdDat = Path.Combine(new FileUtils().ColorDesignerDatabaseDirectory, "CD.DAT");
        /// <summary>
        /// Null means CD.DAT did not exist before the test, so Dispose deletes the file rather than
        /// rewriting it.
        /// </summary>
        private readonly byte[] _installed;

        public FormulaBookTests()
        {
            TestDatabases.UseServer();
            var book = new AuDeployablePart(_part, EDatabaseType.FormulaBook, "1.0", "Book " + _part);
            // The book folder comes from the part number; the writers, Cansizes.ini and product
            // name files all use this folder.
            _folder = book.GetInstallationPath();
            _installed = File.Exists(_cdDat) ? File.ReadAllBytes(_cdDat) : null;
            new MrUpdate().BuildNewCdDatFile(new List<AuDeployablePart> { book }, 0);
        }

        public void Dispose()
        {
            // IF EXISTS lets Dispose succeed for a test that never created the database.
            TestDatabases.Execute(SqlConnectionProvider.GetConnectionString(TestDatabases.Application), $"DROP DATABASE IF EXISTS [{DatabaseUtility.GetDatabaseNameFromPartNumber(_part)}]");
            Directory.Delete(_folder, true);
            if (_installed == null) File.Delete(_cdDat);
            else File.WriteAllBytes(_cdDat, _installed);
        }

        /// <summary>
        /// Every colorant gets 12 minor units (shots of 48 per oz) and the same RGB; the formula is
        /// made for a gallon, and option2 doubles as its product line.
        /// </summary>
        private static Formula NewFormula(string option1, string option2, string baseName, params (string Colorant, int Major)[] colorants)
        {
            var delimiters = new Delimiters(new DelimiterUnit("oz", 1, "", "Y"), new DelimiterUnit("shot", 48, "", ""), null, null, "", "", "", "");
            var pigments = colorants.Select(c => (IPigmentQuantity)new PigmentQuantity { PigmentName = c.Colorant, MajorAmount = c.Major, MinorAmount = 12, RGB = Color.FromArgb(10, 20, 30), IsColorSquareVisible = true, Delimiters = delimiters }).ToList();
            return new Formula(option2, new float[0], 3, pigments, Gallon, baseName, delimiters, 0, option1, option2, null);
        }

        /// <summary>
        /// Two colors: Ocean Blue in Flat and Gloss, Sand in Flat; each formula made for a gallon and
        /// allowed in quarts and gallons.
        /// </summary>
        private static (IList<IColorItem>, IDictionary<IColorItem, IList<Formula>>) BookContents(IDatabase database)
        {
            var ocean = new ColorItem("Ocean Blue", "OB-1", database.Name, database.Part, EDatabaseType.FormulaBook);
            var sand = new ColorItem("Sand", "SA-2", database.Name, database.Part, EDatabaseType.FormulaBook);
            // Ocean Blue gets Flat (KX 2, YE 1, Base A) and Gloss (KX 3, Base B); Sand gets only
            // Flat (YE 4, Base A). These give the two bases, two colorants and two product lines
            // the facade test expects.
            var formulas = new Dictionary<IColorItem, IList<Formula>>
            {
                [ocean] = new List<Formula> { NewFormula("Interior", "Flat", "Base A", ("KX", 2), ("YE", 1)), NewFormula("Interior", "Gloss", "Base B", ("KX", 3)) },
                [sand] = new List<Formula> { NewFormula("Interior", "Flat", "Base A", ("YE", 4)) }
            };
            // List order is Ocean Blue then Sand, the order the read-back tests expect.
            return (new List<IColorItem> { ocean, sand }, formulas);
        }

        /// <summary>
        /// The schema 2 writer is called in this sequence: database row, can sizes, ID reset, then
        /// formulas for the can sizes just added.
        /// </summary>
        private IDatabase WriteSchema2Book()
        {
            var database = TestDatabases.CreateFormulaBook(_folder, "Book " + _part, _part, EFormulaBookSchema.Version2);
            var writer = new MelbezaDatabaseWriterFactory().CreateVersion2DatabaseWriter(database.GetSqlServerConnectionString(TestDatabases.Application));
            var (colors, formulas) = BookContents(database);
            writer.AddDatabase(database);
            writer.AddCansizes(new List<ICanSize> { Quart, Gallon }, 1);
            writer.ResetDatabaseIDs();
            writer.AddFormulas(colors, formulas, new List<ProductOptions>(), new ProductNameFactory(null).CreateEmptyProductNames(), database, 3);
            return database;
        }

        /// <summary>
        /// Cansizes.ini is written into the book folder before the schema 1 writer runs; index 0 is
        /// Quart (32) and index 1 is Gallon (128).
        /// </summary>
        private IDatabase WriteSchema1Book()
        {
            var database = TestDatabases.CreateFormulaBook(_folder, "Book " + _part, _part, EFormulaBookSchema.Version1);
            File.WriteAllText(Path.Combine(_folder, "Cansizes.ini"), "[Can Names]\r\n0=Quart\r\n1=Gallon\r\n[Can Volumes]\r\n0=32\r\n1=128\r\n[Short Can Names]\r\n0=QT\r\n1=GAL\r\n[Settings]\r\ndefault can sizes=1\r\n");
            var writer = new MelbezaDatabaseWriterFactory().CreateVersion1DatabaseWriter(database.GetSqlServerConnectionString(TestDatabases.Application));
            var (colors, formulas) = BookContents(database);
            // The returned id ties the can sizes, formulas and delimiters written next to this
            // book.
            var formulaBookId = writer.AddFormulaBook(database);
            writer.AddCansizesForDatabase(database, formulaBookId);
            writer.AddFormulas(formulaBookId, colors, formulas, new List<ProductOptions>(), new ProductNameFactory(null).CreateEmptyProductNames());
            // MajorTitle "oz" is what the read-back test later checks through GetDelimiters.
            writer.AddDelimitersToFormulaBook(formulaBookId, new FormulaDisplaySettings { MajorValue = "1", MajorTitle = "oz", MinorValue = "48", MinorTitle = "shot" });
            return database;
        }

        [Theory]
        [InlineData(EFormulaBookSchema.Version1)]
        [InlineData(EFormulaBookSchema.Version2)]
        public void WrittenBookReadsBackItsColorsFormulasProductsAndCanSizes(EFormulaBookSchema schema)
        {
            var database = schema == EFormulaBookSchema.Version1 ? WriteSchema1Book() : WriteSchema2Book();
            var dao = TestDatabases.CreateDaoFactory(schema).CreateFormulaBookDao();

            // With an empty string as filter, both colors are expected, in the order they were
            // written.
            Assert.Equal(new[] { "Ocean Blue", "Sand" }, dao.GetColorsItemsForFormulaBook(database, "").Select(c => c.Name));
            var formulas = dao.GetFormulasForFormulaBookColorAndNumber(database, "Ocean Blue", "OB-1");
            // Each formula is expected once per allowed can, product line first: Ocean Blue's two
            // formulas in Quart and Gallon give four rows, so index 1 is Flat Gallon.
            Assert.Equal(new[] { "Flat Quart", "Flat Gallon", "Gloss Quart", "Gloss Gallon" }, formulas.Select(f => f.ProductLine + " " + f.CanSize.Name));
            var flatGallon = formulas[1];
            // The text joins each colorant's major and minor amounts, so KX 2 with 12 shots reads
            // "KX 2 12".
            Assert.Equal(("Base A", "KX 2 12, YE 1 12"), (flatGallon.BaseName, string.Join(", ", flatGallon.PigmentQuantities.Select(p => $"{p.PigmentName} {p.MajorAmount} {p.MinorAmount}"))));
            Assert.Equal(new[] { "Quart", "Gallon" }, dao.GetCanSizesForFormulaBook(database).Select(c => c.Name));
            Assert.Equal(new[] { "Flat", "Gloss" }, dao.GetProductLinesForFormulaBook(database).GetAllProductNames());
            // The selections for Flat are the two options NewFormula stored, option1 then option2.
            Assert.Equal(new[] { "Interior", "Flat" }, dao.GetSelectionsForProductName(database, "Flat"));
            Assert.Equal("oz", dao.GetDelimiters(database).MajorTitle);
        }

        /// <summary>
        /// A base-only formula (no colorant rows) of a schema 1 book is found with its base and the
        /// can sizes it allows.
        /// </summary>
        [Fact]
        public void Schema1BaseOnlyFormulaIsFoundWithItsBaseAndCanSizes()
        {
            var database = WriteSchema1Book();
            // Deleting Sand's colorant rows leaves its Flat formula with a base and allowed cans
            // but no colorants.
            TestDatabases.Execute(database.GetSqlServerConnectionString(TestDatabases.Application),
                "DELETE FROM COLORANTQUANTITIES WHERE FormulaId IN (SELECT FORMULAS.FormulaId FROM FORMULAS INNER JOIN COLORS ON FORMULAS.ColorId = COLORS.ColorId WHERE COLORS.ColorName = 'Sand')");

            var formula = TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version1).CreateFormulaBookDao().GetFormulaFor(_part, "Sand", "SA-2", "Flat", "Gallon");

            // The lookup by part, color, number, product and can must still find the formula: Base
            // A, MisFlags 3 and zero colorants.
            Assert.Equal(("Base A", (short)3, 0), (formula.BaseName, formula.MisFlags, formula.PigmentQuantities.Count));
        }

        [Fact]
        public void Schema1BookGivesTheProductNameForItsOptions()
        {
            var database = WriteSchema1Book();

            var productNames = TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version1).CreateFormulaBookDao().GetProductLinesForFormulaBook(database);

            // Each product name is looked up from its option pair, Interior plus Flat or Gloss.
            Assert.Equal(("Flat", "Gloss"), (productNames.GetProductNameFor(new[] { "Interior", "Flat" }), productNames.GetProductNameFor(new[] { "Interior", "Gloss" })));
        }

        [Fact]
        public void Schema2BookAnswersTheLookupFacade()
        {
            var database = WriteSchema2Book();
            var galsaRio = TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version2).CreateGalsaRio(false);

            Assert.Equal(new[] { "Flat", "Gloss" }, galsaRio.GetListofProductsFor(database));
            // Passing Flat as the second argument leaves only Gloss in the expected list.
            Assert.Equal(new[] { "Gloss" }, galsaRio.GetListofProductsFor(database, new[] { "Flat" }));
            Assert.Equal(new[] { "Quart", "Gallon" }, galsaRio.GetCanSizesFor(database, "Gloss").Select(c => c.Name));
            Assert.Equal(new[] { "Base A", "Base B" }, galsaRio.GetBasesForDatabase(database).Select(b => b.Name));
            Assert.Equal(new[] { "KX", "YE" }, galsaRio.GetColorantsForDatabase(database).Select(c => c.ID));
            // Filtered to number SA-2, only Sand should remain.
            Assert.Equal(new[] { "Sand" }, galsaRio.GetColorsItemsForColorCollection(database, "").Where(c => c.Number == "SA-2").Select(c => c.Name));
            Assert.Equal("Gloss", galsaRio.GetProductNameForSelections(database, new[] { "Interior", "Gloss" }));
            Assert.True(galsaRio.HasProductLine(database, "Flat"));
            // Lowercase "ocean" is expected to find Ocean Blue; limited to Gloss, that gives one
            // designator for each allowed can.
            Assert.Equal(new[] { "Ocean Blue Gloss Quart", "Ocean Blue Gloss Gallon" },
                galsaRio.LookupFormulaDesignatorsFor(database, null, "ocean", "Gloss", null, null, null, null, new List<string>()).Select(d => $"{d.Name} {d.ProductLine} {d.CanSize.Name}"));
        }

        /// <summary>
        /// A schema 2 database filled as a paint line is, with colorant data whose two formulas of no
        /// color (linking rows) are made in cans its can list lacks (Pint and Liter): each can is
        /// added with a number of its own.
        /// </summary>
        [Fact]
        public void PaintLineLinkingRowsInTwoCansMissingFromTheCanListAreBothWritten()
        {
            var database = TestDatabases.CreateFormulaBook(_folder, "Book " + _part, _part, EFormulaBookSchema.Version2);
            var data = TestDatabases.SkyBook();
            // Adds the first color of a second SkyBook() call, so the data holds two color entries
            // that each get a can below.
            data.MelbezaDatabaseColors.Add(TestDatabases.SkyBook().MelbezaDatabaseColors[0]);
            data.MelbezaDatabaseColors[0].FormulaColorItem.CanSize = "Pint";
            data.MelbezaDatabaseColors[1].FormulaColorItem.CanSize = "Liter";
            // Clearing ColorCollectionItem on every entry makes both formulas rows without a
            // color.
            data.MelbezaDatabaseColors.ForEach(item => item.FormulaColorItem.ColorCollectionItem = null);
            // The can list holds only Quart and Gallon, so Pint and Liter must be added while the
            // formulas are written.
            data.CanNameVolumeList = new SmartObservableCollection<CanNameVolume> { new CanNameVolume("Quart", 32), new CanNameVolume("Gallon", 128) };
            data.CanSizesList = new List<ICanSize> { Quart, Gallon };
            data.DefaultCanSize = 1;
            data.ColorantValueList = new SmartObservableCollection<ColorantValue>();
            data.IFSFiles = new List<Cxf3FormulationInfo>();

            new PaintLineFactory(new NameDatBuilder(), TestDatabases.Application, new MelbezaDatabaseWriterFactory()).PopulateDatabase(database, data, true, false);

            var connectionString = database.GetSqlServerConnectionString(TestDatabases.Application);
            // Two formulas and four distinct CanIndex values (Quart, Gallon, Pint, Liter) show
            // that each missing can got its own index instead of sharing one. Scalar returns
            // object, hence the casts.
            Assert.Equal((2, 4), ((int)TestDatabases.Scalar(connectionString, "SELECT COUNT(*) FROM FORMULAS"), (int)TestDatabases.Scalar(connectionString, "SELECT COUNT(DISTINCT CanIndex) FROM CANSIZES")));
        }

        [Fact]
        public void ProductNamesFileIsMadeFromTheBooksProductLines()
        {
            var database = WriteSchema2Book();

            // Loading product names for this book is expected to create the ProductNames XML file
            // in its folder as well as return the names.
            var productNames = new ProductNameFactory(new ProductNameGenerator(EFormulaBookSchema.Version2, TestDatabases.Application)).LoadProductNames(database);

            Assert.True(File.Exists(Path.Combine(_folder, ProductNamesIO.ProductNamesXML)));
            Assert.Equal("Gloss", productNames.GetProductNameFor(new[] { "Interior", "Gloss" }));
        }

        /// <summary>
        /// The start's schema check and conversion as VerifyVersion2Schema runs them (SqlSchemaUpdater,
        /// through SMO): a schema 1 book without Raima files is converted in its own SQL database, which
        /// is then shrunk, re-indexed and detached; attached again, it holds the book's colors.
        /// </summary>
        [Fact]
        public void Schema1BookIsConvertedToSchema2InItsDatabase()
        {
            var database = WriteSchema1Book();
            var updater = new SqlSchemaUpdater(new FormulaBookProductNamesIOFactory(EFormulaBookSchema.Version2, TestDatabases.Application),
                TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version2), new ProductNameFactory(new ProductNameGenerator(EFormulaBookSchema.Version2, TestDatabases.Application)));
            // A book just written in schema 1 must report itself as not current before the update.
            Assert.False(updater.IsSqlSchemaCurrent(database, TestDatabases.Application));

            Assert.True(updater.UpdateSqlDatabase(database, TestDatabases.Application));

            Assert.True(updater.IsSqlSchemaCurrent(database, TestDatabases.Application));
            // The conversion leaves the database detached, so it is attached again before the DAO
            // reads it.
            database.Attach(TestDatabases.Application);
            Assert.Equal(new[] { "Ocean Blue", "Sand" },
                TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version2).CreateFormulaBookDao().GetColorsItemsForFormulaBook(database, "").Select(c => c.Name));
        }

        /// <summary>A schema 1 formula without allowed can size rows does not stop the conversion.</summary>
        [Fact]
        public void Schema1BookWithAFormulaWithoutAllowedCanSizesIsConverted()
        {
            var database = WriteSchema1Book();
            // Removing Sand's ALLOWEDCANSIZES rows leaves one formula with no allowed cans for the
            // conversion to handle.
            TestDatabases.Execute(database.GetSqlServerConnectionString(TestDatabases.Application),
                "DELETE FROM ALLOWEDCANSIZES WHERE FormulaId IN (SELECT FORMULAS.FormulaId FROM FORMULAS INNER JOIN COLORS ON FORMULAS.ColorId = COLORS.ColorId WHERE COLORS.ColorName = 'Sand')");
            var updater = new SqlSchemaUpdater(new FormulaBookProductNamesIOFactory(EFormulaBookSchema.Version2, TestDatabases.Application),
                TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version2), new ProductNameFactory(new ProductNameGenerator(EFormulaBookSchema.Version2, TestDatabases.Application)));

            // The update must still report success, and afterwards both colors must read back.
            Assert.True(updater.UpdateSqlDatabase(database, TestDatabases.Application));

            database.Attach(TestDatabases.Application);
            Assert.Equal(new[] { "Ocean Blue", "Sand" },
                TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version2).CreateFormulaBookDao().GetColorsItemsForFormulaBook(database, "").Select(c => c.Name));
        }

        [Fact]
        public void UnknownColorHasNoFormulas()
        {
            var database = WriteSchema2Book();

            // An unknown color and number are expected to give an empty collection rather than
            // null or an exception.
            Assert.Empty(TestDatabases.CreateDaoFactory(EFormulaBookSchema.Version2).CreateFormulaBookDao().GetFormulasForFormulaBookColorAndNumber(database, "Nope", "0"));
        }
    }
}
