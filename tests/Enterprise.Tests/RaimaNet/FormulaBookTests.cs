/*
 * Builds formula books and fandecks on disk in a per-test folder and reads them back through
 * RaimaDao, FormulaBookDaoRaima and FandeckDao. CreateBook writes the name file, opens a
 * FormulaBookDatabase, adds two formulas through AddRecord and closes it. It then writes the
 * lowercase name.dat that also carries the unit titles and divisors, and returns a Database
 * descriptor that the DAOs open by path. Later tests convert to other can sizes, add a record with
 * an extra colorant slot, create a book from converter data, open a missing book, build a fandeck
 * and check the static product line and can size helpers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using Enterprise.Tests.EvreRo;
using global::RaimaNet;
using EvreRo.Dao;
using RaimaNet.Dao;
using SoldaTix;
using SoldaTix.CanSizes;
using SoldaTix.Fandeck;
using SoldaTix.Linking;
using SoldaTix.MVVM;
using Xunit;

namespace Enterprise.Tests.RaimaNet
{
    /// <summary>Creates formula books and fandecks through the DAOs and reads them back from their folders.</summary>
    public class FormulaBookTests : IDisposable
    {
        /// <summary>
        /// Removed in Dispose, so every book and fandeck a test creates disappears with it.
        /// </summary>
        private readonly TestFolder _folder = new TestFolder();
        private readonly MRConfigDao _installed = new MRConfigDao();

        public void Dispose() => _folder.Dispose();

        /// <summary>Writes one formula as RaimaDao.AddRaimaFormulaBookColors writes it: a record per colour and product.</summary>
        private static void AddRecord(FormulaBookDatabase book, string name, string number, string use, string sheen, string baseName, int canIndex, int miscFlags, params int[][] colorants)
        {
            using (var record = new CUniversalRecord())
            {
                // Starts from an empty record before any field is set.
                record.ClearDataRecord();
                record.SetColorName(name);
                record.SetColorNumber(number);
                record.SetFormulaBookName("Test Book");
                record.SetUse(use);
                // A null sheen leaves the field unset, which reads back later as an empty second
                // menu option ('EXT|').
                if (sheen != null) record.SetSheen(sheen);
                // Spare 2 is what later reads back as the formula's MessageID of 2.
                record.SetSpare(2);
                record.SetCanSize(canIndex);
                record.SetMiscFlag(miscFlags);
                record.SetBaseName(baseName);
                // Each inner array is major, minor and sub-minor quantity. Slot 0 is named R and
                // every later slot B, which is why a three-slot formula reads back R, B, B.
                for (var i = 0; i < colorants.Length; i++)
                {
                    record.SetColorantName(i, i == 0 ? "R" : "B");
                    record.SetMajorQuantity(i, colorants[i][0]);
                    record.SetMinorQuantity(i, colorants[i][1]);
                    record.SetSubMinorQuantity(i, colorants[i][2]);
                    record.SetSubSubMinorQuantity(i, 0);
                }
                Assert.True(book.AddRecord(record));
            }
        }

        private IDatabase CreateBook()
        {
            var path = Path.Combine(_folder.Path, "book");
            new NameDatBuilder().BuildNameDatFile(path, "Test Book", "705-9001", "1.0");
            using (var book = new FormulaBookDatabase(path))
            {
                // Initialize creates the empty database before the first open; the extra-slot test
                // later reopens this existing book without it.
                Assert.True(book.Initialize());
                Assert.True(book.OpenDatabase());
                AddRecord(book, "Sea", "S-2", "EXT", null, "Base 2", 0, 1, new[] { 2, 0, 0 });
                AddRecord(book, "Sky", "S-1", "INT", "FLAT", "Base 1", 1, 0, new[] { 1, 24, 0 }, new[] { 0, 8, 0 });
                book.CloseDatabase();
            }
            // NameDat reads name.dat (NameDatBuilder wrote NAME.DAT); this one also gives the book's units.
            File.WriteAllText(Path.Combine(path, "name.dat"), "705-9001\r\n1.0\r\nTest Book\r\nmajor title=Ounces\r\nmajor unit=1\r\n" +
                                                                "minor title=Shots\r\nminor unit=48\r\nsub-minor title=Half\r\nsub-minor unit=2\r\n");
            // The descriptor repeats the name, part number and version written into the name
            // files.
            return new Database("Test Book", path, "705-9001", "1.0", EDatabaseType.FormulaBookDB);
        }

        [Fact]
        public void CreatesFormulaBookAndReadsItBack()
        {
            var book = CreateBook();
            var raimaDao = new RaimaDao(new Linker(), _installed);

            Assert.Equal(new[] { "Sea", "Sky" }, raimaDao.GetColorsItemsForFormulaBook(book, "").Select(c => c.Name));
            // Menu entries pair Use with Sheen; Sea has no sheen, so its Option2 is empty.
            Assert.Equal(new[] { "EXT|", "INT|FLAT" }, new FormulaBookDaoRaima(raimaDao, null, _installed).GetMenuSelectionsForDatabase(book).Select(m => m.Option1 + "|" + m.Option2));

            // A lowercase name and number still find Sky.
            var sky = raimaDao.GetFormulasForFormulaBookColorAndNumber(book, "sky", "s-1", false).Single();
            // The product line joins use and sheen as '#' use '$' sheen.
            Assert.Equal("#INT$FLAT", sky.ProductLine);
            Assert.Equal("Base 1", sky.BaseName);
            Assert.Equal("Gallon", sky.CanSize.Name);
            Assert.Equal(2, sky.MessageID);
            Assert.Equal(new[] { "R", "B" }, sky.PigmentQuantities.Select(p => p.PigmentName));
            Assert.Equal(new[] { 0f, 8f, 0f }, new[] { sky.PigmentQuantities[1].MajorAmount, sky.PigmentQuantities[1].MinorAmount, sky.PigmentQuantities[1].SubMinorAmount });
            // Amount folds in the units from name.dat: 1 ounce plus 24 of 48 shots gives 1.5.
            Assert.Equal(1.5, sky.PigmentQuantities[0].Amount, 6);

            // Only Sky carries the INT and FLAT options, so exactly one designator comes back.
            var designator = raimaDao.GetFormulaDesignatorsForFormulaBook(book, "", new List<string> { "INT", "FLAT" }, "Interior Flat", null).Single();
            Assert.Equal("Sky", designator.Name);
            Assert.Equal("Gallon", designator.CanSize.Name);
        }

        [Theory]
        [InlineData("Sky", "INT|FLAT", "Gallon", "1|24")]
        [InlineData("Sky", "INT|FLAT", "Quart", "0|18")]
        [InlineData("Sky", "INT|FLAT", "5 Gallon", "7|24")]
        [InlineData("Sea", "EXT", "Gallon", null)]
        [InlineData("Sky", "EXT", "Gallon", null)]
        public void ConvertsFormulasToTheAskedCanSize(string color, string options, string canSize, string firstColorant)
        {
            var book = CreateBook();
            var number = color == "Sky" ? "S-1" : "S-2";

            var formula = new RaimaDao(new Linker(), _installed).GetFormulaBookFormulaFor(book, color, number, options.Split('|'), canSize);

            // Quantities scale with the asked can. A quart is a quarter of Sky's 1.5 gallon
            // ounces, 0.375, which is 0 ounces and 18 shots. Five gallons give 7.5, which is 7
            // ounces and 24 shots. A combination that finds no formula returns null rather than
            // throwing.
            Assert.Equal(firstColorant, formula == null ? null : formula.PigmentQuantities[0].MajorAmount + "|" + formula.PigmentQuantities[0].MinorAmount);
        }

        [Fact]
        public void ReadsAFormulaWithMoreSlotsThanTheBookHasColorants()
        {
            var book = CreateBook();
            using (var formulaBook = new FormulaBookDatabase(book.Path))
            {
                Assert.True(formulaBook.OpenDatabase());
                // Adds a third colorant slot to a book whose other formulas use at most two; all
                // three must still be read back.
                AddRecord(formulaBook, "Fog", "S-3", "INT", "FLAT", "Base 1", 1, 0, new[] { 1, 0, 0 }, new[] { 0, 8, 0 }, new[] { 0, 4, 0 });
                formulaBook.CloseDatabase();
            }

            var fog = new RaimaDao(new Linker(), _installed).GetFormulasForFormulaBookColorAndNumber(book, "Fog", "S-3", false).Single();

            Assert.Equal(new[] { "R", "B", "B" }, fog.PigmentQuantities.Select(p => p.PigmentName));
        }

        [Fact]
        public void CreatesFormulaBookFromConverterData()
        {
            var path = Path.Combine(_folder.Path, "converted");
            // The units match those CreateBook writes into name.dat: 48 shots per ounce and 2
            // halves per shot.
            var delimiters = new NameDat
            {
                NameDatDirectory = path, PartNumber = "705-9003", Version = "1.0",
                MajorTitle = "Ounces", MajorUnit = 1, MinorTitle = "Shots", MinorUnit = 48, SubMinorTitle = "Half", SubMinorUnit = 2
            };
            var sky = new FormulaColorItem
            {
                ColorCollectionItem = new ColorCollectionItem { Name = "Sky", Number = "S-1" },
                Option1Value = "INT", Option2Value = "FLAT", BaseDisplayName = "Base 1", CanSize = "Gallon", PopupMessage = "2",
                PigmentQuantityList = new List<IPigmentQuantity> { new PigmentQuantity { PigmentName = "R", MajorAmount = 1, MinorAmount = 24 } }
            };
            // MinorUnit and SubMinorUnit repeat the delimiter units, and the can list maps each
            // can name to a volume for the formula's CanSize text.
            var data = new MelbezaDatabaseConverterData
            {
                MelbezaDatabaseColors = new List<MelbezaDatabaseConverterDataItem> { new MelbezaDatabaseConverterDataItem { FormulaColorItem = sky } },
                MinorUnit = 48, SubMinorUnit = 2,
                CanNameVolumeList = new SmartObservableCollection<CanNameVolume> { new CanNameVolume("Quart", 32), new CanNameVolume("Gallon", 128) }
            };
            var raimaDao = new RaimaDao(new Linker(), _installed);

            new FormulaBookDaoRaima(raimaDao, null, _installed).CreateFormulaBook("Converted", data, delimiters, new RecordingLogger(), true, true);
            // CreateFormulaBook writes NAME.DAT, while reading opens name.dat, so a lowercase copy
            // is made here as in CreateBook.
            File.Copy(Path.Combine(path, "NAME.DAT"), Path.Combine(path, "name.dat"));

            var formula = raimaDao.GetFormulasForFormulaBookColorAndNumber(new Database("Converted", path, "705-9003", "1.0", EDatabaseType.FormulaBookDB), "Sky", "S-1", false).Single();
            Assert.Equal("#INT$FLAT", formula.ProductLine);
            Assert.Equal(24f, formula.PigmentQuantities.Single().MinorAmount);
        }

        [Fact]
        public void UnknownFormulaBookCannotBeOpened()
        {
            var missing = new Database("Missing", Path.Combine(_folder.Path, "missing"), "705-0000", "1.0", EDatabaseType.FormulaBookDB);
            Directory.CreateDirectory(missing.Path);
            File.WriteAllText(Path.Combine(missing.Path, "name.dat"), "705-0000\n1.0\nMissing\n");
            // The folder and name.dat exist but no database files, so opening fails with
            // RaimaDbException instead of returning nothing.
            Assert.Throws<RaimaDbException>(() => new RaimaDao(new Linker(), _installed).GetFormulasForFormulaBookColorAndNumber(missing, "Sky", "S-1"));
        }

        private class ProgressCounter : IProgressReporter
        {
            /// <summary>
            /// Counts IncrementProgress calls, letting the test check one report per added colour.
            /// </summary>
            public int Count;
            public void IncrementProgress() => Count++;
        }

        [Fact]
        public void CreatesFandeckAndReadsItsColorsBack()
        {
            var path = Path.Combine(_folder.Path, "deck");
            var raimaDao = new RaimaDao(new Linker(), _installed);
            var fandeckDao = new FandeckDao(raimaDao, new FandeckColorFactory(new global::ColorLibWrapper.ColorLib(), new global::ColorLibWrapper.ColorMath16.ColorMath(), global::ColorLibWrapper.ColorMath16.EColorMath16Illuminant.Daylight));
            // Sixteen reflectances, 0.10 up to 0.85 in steps of 0.05.
            var refls = Enumerable.Range(0, 16).Select(i => 0.1f + i * 0.05f).ToArray();
            var progress = new ProgressCounter();

            fandeckDao.CreateFandeck(path, "Test Deck", "706-9002", "2.0");
            // Sea stores the same values reversed in its first array, so the read-back can tell
            // the two colours apart.
            fandeckDao.AddFandeckColors(path, new List<FandeckColor>
            {
                new FandeckColor("Sky", "S-1", 0, EGeometry.Geometry045, refls, refls, refls, null, null, Color.White),
                new FandeckColor("Sea", "S-2", 0, EGeometry.Geometry045, Enumerable.Reverse(refls).ToArray(), refls, refls, null, null, Color.White)
            }, progress);
            var colors = fandeckDao.GetFandeckColorsForFandeck(new Database("Test Deck", path, "706-9002", "2.0", EDatabaseType.FandeckDB)).ToList();

            Assert.True(File.Exists(Path.Combine(path, "formbook.dbd")));
            Assert.Equal(2, progress.Count);
            Assert.Equal(new[] { "Sky", "Sea" }, colors.Select(c => c.Name));
            // Indexes follow insertion order, 0 for Sky and 1 for Sea.
            Assert.Equal(new[] { 0, 1 }, colors.Select(c => c.Index));
            Assert.Equal(Enumerable.Reverse(refls), colors[1].GetReflectances16(EGeometry.Geometry045));
        }

        [Theory]
        [InlineData("#INT$FLAT%PRO", "INT|FLAT|PRO", "PRO")]
        [InlineData("#INT$FLAT", "INT|FLAT", "FLAT")]
        [InlineData("#INT%PRO", "INT%PRO", "PRO")]
        [InlineData("$FLAT", "", "FLAT")]
        [InlineData("Plain", "", "Plain")]
        public void SplitsFormulaBookProductLines(string productLine, string options, string lastOption)
        {
            // '#' starts the first option and '$' the second, and '%' adds a third only after '$'.
            // In '#INT%PRO', 'INT%PRO' stays one option, and a line that does not start with '#'
            // has no options. The last product line is the final segment, or the whole string when
            // there is no marker.
            Assert.Equal(options, string.Join("|", FormulaBookProductLineParser.GetProductOptions(productLine)));
            Assert.Equal(lastOption, FormulaBookProductLineParser.GetLastProductLine(productLine));
        }

        [Theory]
        [InlineData(0, (short)0, true)]
        [InlineData(1, (short)5, false)]
        [InlineData(2, (short)5, true)]
        public void CanSizesFollowTheMiscFlags(int canIndex, short miscFlags, bool allowed)
        {
            // Flags 0 allow index 0, while flags 5 refuse index 1 and allow index 2.
            Assert.Equal(allowed, FormulaBookCanSizeValidator.IsCanSizeAllowed(canIndex, miscFlags));
        }
    }
}
