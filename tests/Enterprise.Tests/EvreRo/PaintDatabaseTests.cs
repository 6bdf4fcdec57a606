/*
 * Checks that the 703 and 803 paint database readers turn small hand-written folders into bases,
 * can sizes, colorant files, option categories, illuminants and delimiters. xUnit builds a new
 * class instance for each test, so each test gets its own TestFolder, which Dispose deletes.
 * Create703 and Create803 write every file first and only then wrap the folder in a database
 * object. The DAO calls use that object to find the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EvreRo.Dao;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.ProductNames;
using Xunit;

namespace Enterprise.Tests.EvreRo
{
    /// <summary>Opens 703 (NAME.DAT, OPTIONS.DAT, BASE_TBL.DAT) and 803 (options.xml, delimiter.xml) paint database folders.</summary>
    public class PaintDatabaseTests : IDisposable
    {
        private readonly TestFolder _folder = new TestFolder();

        public void Dispose() => _folder.Dispose();

        /// <summary>
        /// Long-form name file: part number, version and name lines, then one key=value line per
        /// delimiter field. It supplies the minor title Shots, minor unit 48 and sub-minor unit 2
        /// that the 703 test expects.
        /// </summary>
        private const string LongNameDat = "703-0001\n1.0\nTest Paint\nmajor title=Ounces\nmajor unit=1\nmajor prefix=\nmajor suffix=Y\n" +
                                           "minor title=Shots\nminor unit=48\nminor prefix=\nminor suffix=\nsub-minor title=Half\nsub-minor unit=2\n" +
                                           "termination string=\n";

        /// <summary>The factory reads NAME.DAT and NameDat reads name.dat; on a case-sensitive file system both are written.</summary>
        private void WriteNameDat(string text)
        {
            _folder.Write("NAME.DAT", text);
            _folder.Write("name.dat", text);
        }

        private IDatabase Create703()
        {
            WriteNameDat(LongNameDat);
            // Defines the categories Use (INT, EXT) and Sheen (FL, GL), then one row per choice
            // combination naming its colorant file. The asserts need the Use choice as the first
            // digit and Sheen as the second: INT with GL is row 01, so A.XC, and EXT with FL is
            // row 10, so B.XC.
            _folder.Write("OPTIONS.DAT", "OPTIONS\n2\n0,2,0,0,Use,INT,Interior,EXT,Exterior\n1,2,0,0,Sheen,FL,Flat,GL,Gloss\n" +
                                         "00,A.XC\n01,A.XC\n10,B.XC\n11,B.XC\nA.XC,11,0,Base 1,Base 2\nB.XC,010,0,Base 3\n");
            // Each base row has two more columns, where n/a marks one that doesn't apply: Base 2
            // is n/a in the second column and Base 3 in the first.
            _folder.Write("BASE_TBL.DAT", "[A.XC]\nBASE=Base 1,Ultra White,Ultra White\nBASE=Base 2,Deep,n/a\n[B.XC]\nBASE=Base 3,n/a,Neutral\n");
            return new Database("Test Paint", _folder.Path, "703-0001", "1.0");
        }

        [Fact]
        public void Opens703DatabaseAndReadsBasesCansColorantFilesAndDelimiters()
        {
            var database = Create703();
            // The cast picks the IProductNameGenerator constructor for a null argument; none of
            // these reads needs a generator.
            var dao = new PaintDatabaseDao703((IProductNameGenerator)null);

            // Display names come out alphabetical and without duplicates. Ultra White fills both
            // columns of Base 1 yet appears once, and Neutral comes from Base 3 although its first
            // column is n/a.
            Assert.Equal(new[] { "Deep", "Neutral", "Ultra White" }, dao.GetBasesForDatabase(database).Select(b => b.DisplayName));
            Assert.Equal(new[] { "Quart", "Gallon" }, dao.GetCanSizesFor(database).Select(c => c.Name));
            Assert.Equal("A.XC", dao.GetColorantFileFor(database, new List<string> { "INT", "GL" }));
            Assert.Equal("B.XC", dao.GetColorantFileFor(database, new List<string> { "EXT", "FL" }));
            Assert.Equal(new[] { "Neutral" }, dao.GetBasesForColorantFile(database, "B.XC").Select(b => b.DisplayName));
            var delimiters = dao.GetDelimiters(database);
            Assert.Equal("Shots", delimiters.MinorTitle);
            Assert.Equal(48f, delimiters.MinorUnit);
            Assert.Equal(2f, delimiters.SubMinorUnit);
        }

        [Fact]
        public void NotApplicableBasesAreNumberedFromTheSectionsFirstBase()
        {
            Create703();
            // The last argument picks the column. A.XC, column 1: Base 2 is n/a there, giving 2.
            // B.XC, column 0: Base 3 is n/a and, as its section's first base, counts as 1.
            Assert.Equal(new List<int> { 2 }, BaseTblParser.LoadNABaseNumbers(_folder.Path, "A.XC", 1));
            Assert.Equal(new List<int> { 1 }, BaseTblParser.LoadNABaseNumbers(_folder.Path, "B.XC", 0));
        }

        [Fact]
        public void MissingOptionsFileOrFolderFailsToLoad()
        {
            _folder.Write("NAME.DAT", LongNameDat);
            var factory = new PaintDatabaseFactory(new CanSizeIniFactory(), new BaseTblFactory());
            // With NAME.DAT present but OPTIONS.DAT absent, and likewise for a folder that doesn't
            // exist, the expected failure is FileNotFoundException rather than a directory error.
            Assert.Throws<FileNotFoundException>(() => factory.LoadDatabase(_folder.Path));
            Assert.Throws<FileNotFoundException>(() => factory.LoadDatabase(Path.Combine(_folder.Path, "missing")));
        }

        /// <summary>
        /// In the short form, shot size becomes the minor unit under the title Shots, and half
        /// shot=1 gives sub-minor unit 2 while 0 gives none. In the long form, a non-numeric minor
        /// unit reads as 0.
        /// </summary>
        [Theory]
        [InlineData("shot size=96\nhalf shot=1\n", "Shots", 96f, 2f)]
        [InlineData("shot size=48\nhalf shot=0\n", "Shots", 48f, 0f)]
        [InlineData("minor title=Drops\nminor unit=none\n", "Drops", 0f, 0f)]
        public void NameDatReadsShortAndLongForms(string delimiterLines, string minorTitle, float minorUnit, float subMinorUnit)
        {
            WriteNameDat("705-0002\n2.1\nBasic Paint\n" + delimiterLines);
            var nameDat = new NameDat(_folder.Path);
            Assert.Equal(EDatabaseType.Basic, nameDat.DatabaseType);
            Assert.Equal("Basic Paint", nameDat.Name);
            Assert.Equal(minorTitle, nameDat.MinorTitle);
            Assert.Equal(minorUnit, nameDat.MinorUnit);
            Assert.Equal(subMinorUnit, nameDat.SubMinorUnit);
        }

        [Fact]
        public void NameDatRejectsMissingFileAndUnknownKey()
        {
            Assert.Throws<FileNotFoundException>(() => new NameDat(_folder.Path));
            WriteNameDat("703-0001\n1.0\nTest Paint\ncolour depth=3\n");
            // A key outside the known short and long forms is rejected rather than skipped.
            Assert.Throws<NotImplementedException>(() => new NameDat(_folder.Path));
        }

        private IDatabase Create803()
        {
            const string baseIds = "<CalSetID>1</CalSetID><WhiteColorantID>2</WhiteColorantID><TopoffColorantID>3</TopoffColorantID><OverfillPercent>0</OverfillPercent><PrefillPercent>0</PrefillPercent>";
            Func<string, string, string> base803 = (value, retail) => $"<Option><value>{value}</value><RetailName>{retail}</RetailName>{baseIds}</Option>";
            // Menus nest: Product Line (ID 4) holds a Can Size menu (ID 5) per line, and each can
            // holds a Base menu (ID 6). Interior has Quart and Gallon; Exterior has 5 Gallon.
            _folder.Write("options.xml",
                "<Options><SourceData><PartNumber>803-0001</PartNumber><ShotSize>0.5</ShotSize></SourceData><PaintDatabase><VelocisName>V803</VelocisName><ShotSize>0.5</ShotSize>" +
                "<MenuOption ID=\"4\"><Name>Product Line</Name>" +
                "<Option><value>Interior</value><AutoIlluminant>Daylight</AutoIlluminant><MenuOption ID=\"5\"><Name>Can Size</Name>" +
                $"<Option><value>Quart</value><Volume>32</Volume><MenuOption ID=\"6\"><Name>Base</Name>{base803("B1", "Pastel")}</MenuOption></Option>" +
                $"<Option><value>Gallon</value><Volume>128</Volume><MenuOption ID=\"6\"><Name>Base</Name>{base803("B1", "Pastel")}{base803("B2", "Deep")}</MenuOption></Option>" +
                "</MenuOption></Option>" +
                "<Option><value>Exterior</value><AutoIlluminant>Incandescent</AutoIlluminant><MenuOption ID=\"5\"><Name>Can Size</Name>" +
                $"<Option><value>5 Gallon</value><Volume>640</Volume><MenuOption ID=\"6\"><Name>Base</Name>{base803("B3", "Neutral")}</MenuOption></Option>" +
                "</MenuOption></Option></MenuOption></PaintDatabase></Options>");
            _folder.Write("delimiter.xml",
                "<Delimiters><Major><Title>Ounces</Title><unit>1</unit><prefix></prefix><suffix>Y</suffix></Major>" +
                "<Minor><Title>Shots</Title><unit>384</unit><prefix></prefix><suffix></suffix></Minor>" +
                "<SubMinor><Title></Title><unit>0</unit><prefix></prefix><suffix></suffix></SubMinor>" +
                "<SubSubMinor><Title></Title><unit>0</unit><prefix></prefix><suffix></suffix></SubSubMinor>" +
                "<TerminationString>;</TerminationString></Delimiters>");
            return new Database803("Test 803", _folder.Path, "803-0001", "1.0");
        }

        [Fact]
        public void Opens803DatabaseAndReadsBasesCansIlluminantsAndDelimiters()
        {
            var database = Create803();
            var dao = new PaintDatabasedao803((IProductNameGenerator)null);

            // Bases keep first-seen document order with Pastel listed once, unlike the
            // alphabetical 703 list.
            Assert.Equal(new[] { "Pastel", "Deep", "Neutral" }, dao.GetBasesForDatabase(database).Select(b => b.DisplayName));
            Assert.Equal(new[] { "Quart", "Gallon", "5 Gallon" }, dao.GetCanSizesFor(database).Select(c => c.Name));
            var interiorCans = dao.GetCanSizesFor(database, new List<string> { "Interior" });
            Assert.Equal(new[] { 32f, 128f }, interiorCans.Select(c => c.Volume));
            Assert.Equal(new[] { "Pastel" }, dao.GetBasesFor(database, new List<string> { "Interior" }, interiorCans[0]).Select(b => b.DisplayName));
            // Only the outer menu counts as an option category; the nested Can Size and Base menus
            // don't.
            Assert.Equal("Product Line", dao.GetOptionCategoriesForDatabase(database).Single().Name);
            Assert.Equal("Incandescent", dao.GetAutoIlluminantFor(database, "Exterior"));
            var delimiters = dao.GetDelimiters(database);
            Assert.Equal(384f, delimiters.MinorUnit);
            Assert.Equal(";", delimiters.TerminationString);
        }

        [Fact]
        public void UnknownProductLineHasNoAutoIlluminant()
        {
            var database = Create803();
            // A product line absent from options.xml throws ApplicationException instead of
            // yielding a default illuminant.
            Assert.Throws<ApplicationException>(() => new PaintDatabasedao803((IProductNameGenerator)null).GetAutoIlluminantFor(database, "Marine"));
        }
    }
}
