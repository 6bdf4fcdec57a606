/*
 * Checks Linker against two temporary folders that the constructor fills: a fandeck folder with
 * the colour link file and a formula book folder with the product link file. Colour lookups go
 * from a fandeck colour's number and name to the linked formula book colour number, and back.
 * Product lookups go between formula book and paint database product names. Every test gets new
 * folders, and Dispose deletes both.
 */
using System;
using System.Linq;
using SoldaTix;
using SoldaTix.Linking;
using Xunit;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// Colour links from a fandeck's ColorLinks.xml and product links from a formula book's
    /// ProductLinks.xml.
    /// </summary>
    public class LinkerTests : IDisposable
    {
        /// <summary>
        /// These part numbers are shared by the XML and the Database objects. Sand links to a
        /// different part number and is expected to find nothing.
        /// </summary>
        private const string FormulaBookPart = "CF705-0001";
        private const string PaintPart = "CF703-0001";

        private readonly TempFolder _fandeckFolder = new TempFolder();
        private readonly TempFolder _formulaBookFolder = new TempFolder();
        private readonly IDatabase _fandeck;
        private readonly IDatabase _formulaBook;
        private readonly IDatabase _paint;
        private readonly Linker _linker = new Linker();

        public LinkerTests()
        {
            // Sky and Sea both link to B-7 in this formula book. Sand links to CF705-0009, so it
            // has no link into _formulaBook.
            _fandeckFolder.Write(Linker.ColorLinkFileName,
                "<ColorDesignerIndex><Fandecks><Fandeck part_number=\"CF706-0001\">" +
                "<FormulaBookIndex><FormulaBook part_number=\"" + FormulaBookPart + "\" /></FormulaBookIndex>" +
                "<ColorsIndex>" +
                "<Color name=\"Sky\" number=\"100\"><Link ID=\"" + FormulaBookPart + "\" LinkToName=\"Blue Sky\" LinkToNumber=\"B-7\" /></Color>" +
                "<Color name=\"Sea\" number=\"101\"><Link ID=\"" + FormulaBookPart + "\" LinkToName=\"Blue Sky\" LinkToNumber=\"B-7\" /></Color>" +
                "<Color name=\"Sand\" number=\"102\"><Link ID=\"CF705-0009\" LinkToName=\"Beige\" LinkToNumber=\"E-1\" /></Color>" +
                "</ColorsIndex></Fandeck></Fandecks></ColorDesignerIndex>");
            // Holds one product link: the formula book's Wall Matt links to Interior Flat in the
            // paint database PaintPart.
            _formulaBookFolder.Write(Linker.ProductLinkFileName,
                "<ProductLinks><FormulaBooks><FormulaBook><PaintDBIndex><PaintDB part_number=\"" + PaintPart + "\" /></PaintDBIndex>" +
                "<Products><Product name=\"Wall Matt\"><ProductLink ID=\"" + PaintPart + "\" LinkToName=\"Interior Flat\" /></Product></Products>" +
                "</FormulaBook></FormulaBooks></ProductLinks>");
            _fandeck = new Database("Fandeck", _fandeckFolder.Path, "CF706-0001", "1.0", EDatabaseType.Fandeck);
            _formulaBook = new Database("Book", _formulaBookFolder.Path, FormulaBookPart, "1.0", EDatabaseType.FormulaBook);
            // The paint database is identified by PaintPart, and its path reuses the fandeck
            // folder.
            _paint = new Database("Paint", _fandeckFolder.Path, PaintPart, "1.0", EDatabaseType.ColorMatchingDB);
        }

        public void Dispose()
        {
            _fandeckFolder.Dispose();
            _formulaBookFolder.Dispose();
        }

        [Fact]
        public void AFandeckColourLeadsToItsFormulaBookColourAndBack()
        {
            Assert.Equal("B-7", _linker.GetFormulaBookColorIDForFandeckColor(_fandeck, _formulaBook, "100", "Sky"));

            string fandeckNumber, fandeckName;
            // B-7 is linked from both Sky and Sea, and the reverse lookup is expected to give the
            // first of them, 100 Sky.
            _linker.GetFandeckLinkToNumberForFormulaBookNumber(_fandeck, _formulaBook, "Blue Sky", "B-7", out fandeckNumber, out fandeckName);

            Assert.Equal("100", fandeckNumber);
            Assert.Equal("Sky", fandeckName);
            // GetFormulaBooksForFandeck takes a folder path, not a database, and reads the part
            // numbers from the FormulaBookIndex.
            Assert.Equal(new[] { FormulaBookPart }, _linker.GetFormulaBooksForFandeck(_fandeck.Path));
        }

        [Fact]
        public void ColoursWithoutALinkGiveNothing()
        {
            // Sand links only to another book and 999 is not in the file, so both give null.
            Assert.Null(_linker.GetFormulaBookColorIDForFandeckColor(_fandeck, _formulaBook, "102", "Sand"));
            Assert.Null(_linker.GetFormulaBookColorIDForFandeckColor(_fandeck, _formulaBook, "999", "None"));

            string fandeckNumber, fandeckName;
            // When the reverse lookup fails, the number is an empty string, not null.
            _linker.GetFandeckLinkToNumberForFormulaBookNumber(_fandeck, _formulaBook, "Beige", "E-1", out fandeckNumber, out fandeckName);
            Assert.Equal("", fandeckNumber);
        }

        [Fact]
        public void OnlyFandecksHaveColourLinks()
        {
            // Passing the formula book where a fandeck is expected throws, while
            // GetLinkedFormulaBookColorsFromFandeck returns null for it.
            Assert.Throws<ArgumentException>(() => _linker.GetFormulaBookColorIDForFandeckColor(_formulaBook, _fandeck, "100", "Sky"));
            Assert.Null(_linker.GetLinkedFormulaBookColorsFromFandeck(_formulaBook, new ColorItem("Sky", "100", "", "", EDatabaseType.Fandeck)));
        }

        [Fact]
        public void AColourIsLinkedWhenItsFandeckLinksItToTheFormulaBook()
        {
            var allFandecks = new System.Collections.Generic.List<IDatabase> { _fandeck };

            // A colour counts as linked when some fandeck in allFandecks links it to this formula
            // book. Sky is linked; Sand links elsewhere.
            Assert.True(_linker.IsColorLinkedInLinkedColorCollection(_formulaBook, new ColorItem("Sky", "100", "Fandeck", "CF706-0001", EDatabaseType.Fandeck), allFandecks));
            Assert.False(_linker.IsColorLinkedInLinkedColorCollection(_formulaBook, new ColorItem("Sand", "102", "Fandeck", "CF706-0001", EDatabaseType.Fandeck), allFandecks));
            Assert.Equal(new[] { "B-7" }, _linker.GetLinkedFormulaBookColorsFromFandeck(_fandeck, new ColorItem("Sky", "100", "", "", EDatabaseType.Fandeck)).Select(link => link.LinkToNumber));
        }

        [Fact]
        public void FormulaBookProductsLinkToPaintDatabaseProducts()
        {
            // GetLinkedFormulaBookProduct maps the paint product Interior Flat back to Wall Matt
            // and returns an unlinked name such as Exterior unchanged.
            // IsPaintDatabaseProductLinked is true only for the linked name.
            Assert.Equal(new[] { PaintPart }, _linker.GetLinkedPaintDatabasePartNumbersForFormulaBook(_formulaBook.Path));
            Assert.Equal("Wall Matt", _linker.GetLinkedFormulaBookProduct(_formulaBook, "Interior Flat"));
            Assert.Equal("Exterior", _linker.GetLinkedFormulaBookProduct(_formulaBook, "Exterior"));
            Assert.Equal("Interior Flat", _linker.GetLinkedProductsFromFormulaBook(_formulaBook, "Wall Matt").Single().LinkedProductName);
            Assert.True(_linker.IsPaintDatabaseProductLinked(new[] { _formulaBook }, _paint, "Interior Flat"));
            Assert.False(_linker.IsPaintDatabaseProductLinked(new[] { _formulaBook }, _paint, "Exterior"));
        }
    }
}
