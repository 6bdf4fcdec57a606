/*
 * Checks how PigmentQuantity.FormulaString writes major, minor and sub-minor amounts with a
 * database's Delimiters. It also checks how FormulaDisplayParser reads colorants, the colorant set
 * name and out-of-stock colorants from a FormulaDisplay.xml in a temporary folder. Each test
 * instance owns its TempFolder and deletes it in Dispose, so file tests never share files.
 */
using System;
using System.Linq;
using EvreRo.Formulation;
using SoldaTix;
using Xunit;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// The text of a colorant amount as the paint database's delimiters write it, and the colorant
    /// list of its FormulaDisplay.xml.
    /// </summary>
    public class FormulaDisplayTests : IDisposable
    {
        private readonly TempFolder _folder = new TempFolder();

        public void Dispose()
        {
            _folder.Dispose();
        }

        /// <summary>
        /// Sets only the delimiters and the three amounts, so FormulaString depends on nothing
        /// else.
        /// </summary>
        private static string FormulaText(Delimiters delimiters, float major, float minor, float subMinor)
        {
            var colorant = new PigmentQuantity { Delimiters = delimiters, MajorAmount = major, MinorAmount = minor, SubMinorAmount = subMinor };
            return colorant.FormulaString;
        }

        /// <summary>
        /// Units of 1, 48 and 2 give 96 of the smallest parts per major unit. Both spellings of the
        /// none prefix are expected to print nothing. Suffixes and the termination string come out
        /// upper-cased.
        /// </summary>
        private static Delimiters YShotDelimiters()
        {
            return new Delimiters
            {
                MajorUnit = 1f, MinorUnit = 48f, SubMinorUnit = 2f,
                MajorPrefix = "NONE", MajorSuffix = "y", MinorPrefix = "none", MinorSuffix = "-", SubMinorPrefix = "", SubMinorSuffix = "+",
                TerminationString = "oz"
            };
        }

        [Fact]
        public void AColorantAmountIsWrittenWithTheDatabaseDelimiters()
        {
            // Major 1 gives 1Y, minor 24 gives 24-, sub-minor 1 gives 1+, and then come a space
            // and the termination string.
            Assert.Equal("1Y24-1+ OZ", FormulaText(YShotDelimiters(), 1, 24, 1));
        }

        [Fact]
        public void EmptyPartsAreLeftOutWithTheirDelimiters()
        {
            // Major and sub-minor are 0, so only 3- and the termination remain.
            Assert.Equal("3- OZ", FormulaText(YShotDelimiters(), 0, 3, 0));
        }

        [Fact]
        public void AMultiplierSuffixScalesThePartAndShowsTheTextAfterIt()
        {
            // The <*10> in the minor suffix multiplies the minor amount by 10, so 2.5 becomes 25.
            // Only the text after it is written, upper-cased to G.
            var delimiters = new Delimiters { MajorUnit = 1f, MinorUnit = 48f, MajorSuffix = "Y", MinorSuffix = "<*10>g" };

            Assert.Equal("2Y25G", FormulaText(delimiters, 2, 2.5f, 0));
        }

        [Fact]
        public void TheSlashLayoutWritesEveryDefinedSlotEvenWhenZero()
        {
            // Here zeros are not dropped: major 0, minor 5 and sub-minor 0 are joined by the major
            // suffix and the sub-minor prefix.
            var delimiters = new Delimiters { MajorUnit = 1f, MinorUnit = 48f, SubMinorUnit = 2f, MajorSuffix = "/", SubMinorPrefix = "/" };

            Assert.Equal("0/5/0", FormulaText(delimiters, 0, 5, 0));
        }

        [Fact]
        public void OunceDatabasesShowTheMinorPartAsHundredths()
        {
            // Minor unit 4 makes one minor part a quarter of a major part. After the dot suffix it
            // is written as 25, so 1 major and 1 minor read 1.25.
            var delimiters = new Delimiters { MajorUnit = 0.033814f, MinorUnit = 4f, MajorSuffix = ".", MinorSuffix = "" };

            Assert.Equal("1.25", FormulaText(delimiters, 1, 1, 0));
        }

        [Fact]
        public void ColorantsComeFromTheDatabaseFormulaDisplayFile()
        {
            // The spaces around the set name are trimmed, each RGB channel is read as hex, and
            // InStock false marks WH as out of stock. Colorants keep their file order.
            _folder.Write("FormulaDisplay.xml",
                "<FormulaDisplay><ColorantSetName> Set A </ColorantSetName><AvailablePigments>" +
                "<Pigment ID=\"KX\"><RGB>#102030</RGB><InStock>true</InStock></Pigment>" +
                "<Pigment ID=\"WH\"><RGB>#FFFFFF</RGB><InStock>false</InStock></Pigment>" +
                "</AvailablePigments></FormulaDisplay>");
            var database = new Database("Paint", _folder.Path, "CF703-1", "1.0", EDatabaseType.ColorMatchingDB);
            var parser = new FormulaDisplayParser();

            var colorants = parser.GetColorantsFromFile(database);

            Assert.Equal(new[] { "KX", "WH" }, colorants.Select(colorant => colorant.ID));
            Assert.Equal(new[] { 0x10, 0x20, 0x30 }, new int[] { colorants[0].Color.R, colorants[0].Color.G, colorants[0].Color.B });
            Assert.Equal("Set A", parser.GetColorantSetName(database));
            Assert.Equal(new[] { "WH" }, FormulaDisplayParser.GetOutOfStockColorants(_folder.Path));
        }

        [Fact]
        public void WithoutAFormulaDisplayFileTheSetIsNamedAfterTheDatabase()
        {
            // No FormulaDisplay.xml is written, so the parser returns no colorants and names the
            // set as database name followed by the part number in brackets.
            var database = new Database("Paint", _folder.Path, "CF703-1", "1.0", EDatabaseType.ColorMatchingDB);
            var parser = new FormulaDisplayParser();

            Assert.Empty(parser.GetColorantsFromFile(database));
            Assert.Equal("Paint (CF703-1)", parser.GetColorantSetName(database));
        }
    }
}
