/*
 * Checks ProductNameFactory, which reads ProductNames.xml from a database folder into a two-way
 * lookup between product names and their ordered menu selections. When the file is absent, the
 * factory first asks an IProductNameGenerator to write it. ProductOptions, which splits a stored
 * option string into at most four selections, is checked as well. Each test instance gets its own
 * TempFolder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SoldaTix;
using SoldaTix.ProductNames;
using SoldaTix.ProductOptions;
using Xunit;

namespace Enterprise.Tests.SoldaTix
{
    /// <summary>
    /// A product's name follows from its menu selections, as a database's ProductNames.xml lists them.
    /// </summary>
    public class ProductNamesTests : IDisposable
    {
        /// <summary>
        /// Exterior Gloss lists its options out of ID order. Looking it up with Exterior then Gloss
        /// shows that selections follow the Option ID, not the document order.
        /// </summary>
        private const string TwoProducts =
            "<ProductNames>" +
            "<ProductName Name=\"Interior Flat\"><Option ID=\"1\">Interior</Option><Option ID=\"2\">Flat</Option></ProductName>" +
            "<ProductName Name=\"Exterior Gloss\"><Option ID=\"2\">Gloss</Option><Option ID=\"1\">Exterior</Option></ProductName>" +
            "</ProductNames>";

        private readonly TempFolder _folder = new TempFolder();
        private readonly IDatabase _database;

        public ProductNamesTests()
        {
            _database = new Database("Paint", _folder.Path, "CF703-1", "1.0", EDatabaseType.ColorMatchingDB);
        }

        public void Dispose()
        {
            _folder.Dispose();
        }

        /// <summary>
        /// Writes the given ProductNames.xml when asked to generate one.
        /// </summary>
        private class FileWritingGenerator : IProductNameGenerator
        {
            private readonly string _contents;

            /// <summary>
            /// Counts generator requests, so a test can tell whether the factory asked for a file.
            /// </summary>
            public int Calls { get; private set; }

            public FileWritingGenerator(string contents)
            {
                _contents = contents;
            }

            public void GenerateProductNamesFile(IDatabase database)
            {
                Calls++;
                // Null contents write nothing, so the factory finds no file even after asking.
                if (_contents != null)
                {
                    File.WriteAllText(Path.Combine(database.Path, "ProductNames.xml"), _contents);
                }
            }
        }

        [Fact]
        public void ProductNamesAndTheirSelectionsComeFromTheXml()
        {
            _folder.Write("ProductNames.xml", TwoProducts);
            var generator = new FileWritingGenerator(null);

            // The file already exists, so the generator must not be called.
            var productNames = new ProductNameFactory(generator).LoadProductNames(_database);

            Assert.Equal("Exterior Gloss", productNames.GetProductNameFor(new[] { "Exterior", "Gloss" }));
            Assert.Equal(new[] { "Interior", "Flat" }, productNames.GetSelectionsForProductName("Interior Flat"));
            // All names come back sorted rather than in file order. The enabled list is every name
            // except the ones passed in.
            Assert.Equal(new[] { "Exterior Gloss", "Interior Flat" }, productNames.GetAllProductNames());
            Assert.Equal(new[] { "Interior Flat" }, productNames.GetAllEnabledProductNames(new[] { "Exterior Gloss" }));
            // A combination that no product defines gives an empty string rather than null or an
            // exception.
            Assert.Equal("", productNames.GetProductNameFor(new[] { "Interior", "Gloss" }));
            Assert.Equal(0, generator.Calls);
        }

        [Theory]
        [InlineData(TwoProducts, "Interior Flat")]
        [InlineData(null, "")]
        public void AMissingFileIsGeneratedFirst(string generatedContents, string expectedName)
        {
            var generator = new FileWritingGenerator(generatedContents);

            // No file exists, so the factory calls the generator once and then reads whatever it
            // wrote. With null contents nothing was written, and the lookup gives an empty name.
            var productNames = new ProductNameFactory(generator).LoadProductNames(_database);

            Assert.Equal(1, generator.Calls);
            Assert.Equal(expectedName, productNames.GetProductNameFor(new[] { "Interior", "Flat" }));
        }

        /// <summary>
        /// In the first case, A and B both select X for option 1. In the second, the name A appears
        /// twice.
        /// </summary>
        [Theory]
        [InlineData("<ProductName Name=\"A\"><Option ID=\"1\">X</Option></ProductName><ProductName Name=\"B\"><Option ID=\"1\">X</Option></ProductName>")]
        [InlineData("<ProductName Name=\"A\"><Option ID=\"1\">X</Option></ProductName><ProductName Name=\"A\"><Option ID=\"1\">Y</Option></ProductName>")]
        public void ASelectionPathOrNameDefinedTwiceIsRejected(string products)
        {
            _folder.Write("ProductNames.xml", "<ProductNames>" + products + "</ProductNames>");

            var error = Assert.Throws<ApplicationException>(() => new ProductNameFactory(new FileWritingGenerator(null)).LoadProductNames(_database));
            Assert.Contains("multiple times", error.Message);
        }

        [Theory]
        [InlineData("Interior", new[] { "Interior" }, "Interior")]
        [InlineData("Interior$Flat", new[] { "Interior", "Flat" }, "Interior Flat")]
        [InlineData("Interior$Flat%White!Base", new[] { "Interior", "Flat", "White", "Base" }, "Interior Flat White Base")]
        public void StoredOptionStringsSplitIntoSelections(string stored, string[] expectedSelections, string expectedName)
        {
            // Stored strings use $, % and ! between selections, and the product name joins the
            // selections with single spaces.
            var options = new ProductOptions(stored);

            Assert.Equal(expectedSelections, options.GetSelections());
            Assert.Equal(expectedName, options.ProductName);
        }

        [Fact]
        public void MoreThanFourOptionsAreRejected()
        {
            // Five selections are rejected, while the four in the stored string above are
            // accepted.
            Assert.Throws<ApplicationException>(() => new ProductOptions(new List<string> { "1", "2", "3", "4", "5" }));
        }
    }
}
