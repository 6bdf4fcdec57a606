/*
 * Loads can sizes through CanSizeIniFactory, which takes a Database descriptor and reads
 * Cansizes.ini from its folder, and also calls INIReader directly on small files. Every test
 * writes its files into a TempFolder that Dispose removes. The cases cover parsing and sorting a
 * can list, the built-in list when no ini exists, value truncation and defaults for missing keys,
 * and culture-dependent number parsing.
 */
using System;
using System.Globalization;
using System.Linq;
using SoldaTix;
using SoldaTix.CanSizes;
using Xunit;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// Can sizes come from a database's Cansizes.ini through INIReader, whose kernel32 calls run on
    /// the stubs/Win32 stand-in under Mono.
    /// </summary>
    public class CanSizeIniTests : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();

        public void Dispose()
        {
            _folder.Dispose();
        }

        [Fact]
        public void CanSizesOfADatabaseComeFromItsIniSortedByVolume()
        {
            // Values are trimmed (' 1 = Quart ' gives Quart). Cans come back sorted by ascending
            // volume while Number keeps the ini key. Pint, having no short name, gets an empty
            // string, and the Settings key becomes DefaultCanSizeIndex.
            _folder.Write("Cansizes.ini",
                "; can sizes\r\n[Can Names]\r\n0=Gallon\r\n1 = Quart \r\n2=Pint\r\n" +
                "[Can Volumes]\r\n0=128\r\n1=32\r\n2=16.5\r\n" +
                "[Short Can Names]\r\n0=GAL\r\n1=QT\r\n[Settings]\r\ndefault can sizes=1\r\n");
            var database = new Database("Paint", _folder.Path, "CF703-1", "1.0", EDatabaseType.ColorMatchingDB);

            var canSizes = new CanSizeIniFactory().CreateCanSizeIni(database);

            Assert.Equal(new[] { "Pint", "Quart", "Gallon" }, canSizes.Cans.Select(can => can.Name));
            Assert.Equal(new[] { 16.5f, 32f, 128f }, canSizes.Cans.Select(can => can.Volume));
            Assert.Equal(new[] { 2, 1, 0 }, canSizes.Cans.Select(can => can.Number));
            Assert.Equal(new[] { "", "QT", "GAL" }, canSizes.Cans.Select(can => can.ShortName));
            Assert.Equal(1, canSizes.DefaultCanSizeIndex);
        }

        [Fact]
        public void WithoutAnIniTheBuiltInSizesAreUsed()
        {
            var database = new Database("Paint", _folder.Path, "CF703-1", "1.0", EDatabaseType.ColorMatchingDB);

            var canSizes = new CanSizeIniFactory().CreateCanSizeIni(database);

            // With no ini in the folder, ten built-in sizes come back starting with Quart, and the
            // default index is -1.
            Assert.Equal(10, canSizes.Cans.Count);
            Assert.Equal("Quart", canSizes.Cans[0].Name);
            Assert.Equal(-1, canSizes.DefaultCanSizeIndex);
        }

        [Fact]
        public void ReaderCutsLongValuesAndReportsMissingOrBadOnes()
        {
            var path = _folder.Write("rules.ini",
                "[First]\r\nKey=one\r\n[Long]\r\nText=" + new string('x', 200) + "\r\nNumber=12x\r\n");
            var reader = new INIReader(path);

            Assert.Equal(new[] { "First", "Long" }, reader.GetSectionNames());
            // A 200-character value is cut to 126 characters.
            Assert.Equal(126, reader.ReadString("Long", "Text").Length);
            // A missing string key gives an empty string and a missing float gives -1, but an
            // unparsable integer throws FormatException instead of returning a default.
            Assert.Equal("", reader.ReadString("First", "Missing"));
            Assert.Equal(-1.0f, reader.ReadFloat("Long", "Missing"));
            Assert.Throws<FormatException>(() => reader.ReadInt("Long", "Number"));
        }

        [Fact]
        public void NumbersAreReadInTheCultureGiven()
        {
            var path = _folder.Write("numbers.ini", "[Values]\r\ncomma=2,5\r\npoint=2.5\r\n");
            var reader = new INIReader(path);

            // The culture decides the decimal separator: de-DE reads '2,5' as 2.5, and en-US and
            // ReadDoubleEnglish read '2.5'.
            Assert.Equal(2.5, reader.ReadDouble("Values", "comma", CultureInfo.GetCultureInfo("de-DE")));
            Assert.Equal(2.5, reader.ReadDouble("Values", "point", CultureInfo.GetCultureInfo("en-US")));
            Assert.Equal(2.5, reader.ReadDoubleEnglish("Values", "point"));
        }
    }
}
