/*
 * Builds the product-name lookup for a database from ProductNames.xml in the database folder,
 * asking IProductNameGenerator to create the file first if it is missing. Each ProductName element
 * gives up to four Option values, picked by ID 1 to 4, plus a name attribute. The non-empty
 * options form a selection list, and its concatenation becomes the key of one dictionary, while
 * the name keys the other. Both dictionaries go to ProductNamesContainer. File checks and XML
 * loading run through public static delegates, so replacing them affects every instance or load
 * that follows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using SoldaTix.Utility;

namespace SoldaTix.ProductNames
{
    public class ProductNameFactory : IProductNameFactory
    {
        /// <summary>
        /// Called once per constructor, so reassigning it affects only factories created later.
        /// </summary>
        public static CreateFileUtilsDelegate CreateFileUtilsDelegate = () => new FileUtils();

        /// <summary>
        /// Called on every load; it defaults to XDocument.Load.
        /// </summary>
        public static LoadXMLDocumentDelegate LoadXmlDocumentDelegate = XDocument.Load;

        private readonly IProductNameGenerator _productNameGenerator;
        private readonly IFileUtils _fileUtils;
        private const string ProductNamesFileName = "ProductNames.xml";

        public ProductNameFactory(IProductNameGenerator productNameGenerator)
        {
            _productNameGenerator = productNameGenerator;
            _fileUtils = CreateFileUtilsDelegate();
        }

        /// <summary>
        /// Leaves _productNameGenerator and _fileUtils null.
        /// </summary>
        protected ProductNameFactory() { }  // for testing please don't use!

        public virtual IProductNames LoadProductNames(IDatabase database)
        {
            var selectionKeysToProductNames = new Dictionary<string, string>();
            var productNamesToSelections = new Dictionary<string, IList<string>>();

            string pathForProductNamesFile = Path.Combine(database.Path, ProductNamesFileName);
            CreateProductNamesFileIfNecessary(database, pathForProductNamesFile);

            // If the file still does not exist after generation, the container is returned with
            // both dictionaries empty.
            if (_fileUtils.FileExist(pathForProductNamesFile))
            {
                LoadProductNames(pathForProductNamesFile, selectionKeysToProductNames, productNamesToSelections);
            }
            return new ProductNamesContainer(selectionKeysToProductNames, productNamesToSelections);
        }

        private void CreateProductNamesFileIfNecessary(IDatabase database, string fileNamePath)
        {
            if (! _fileUtils.FileExist(fileNamePath))
            {
                _productNameGenerator.GenerateProductNamesFile(database);
            }
        }

        private static void LoadProductNames( string fileNamePath, IDictionary<string, string> selectionKeysToProductNames, Dictionary<string, IList<string>> productNamesToSelections )
        {
            var xDoc = LoadXmlDocumentDelegate(fileNamePath);
            foreach (XElement productNameXElement in SoldaTix.Utility.Extensions.Root(xDoc).Elements("ProductName"))
            {
                string option1 = GetOptionElement(productNameXElement, 1);
                string option2 = GetOptionElement(productNameXElement, 2);
                string option3 = GetOptionElement(productNameXElement, 3);
                string option4 = GetOptionElement(productNameXElement, 4);
                string productName = productNameXElement.NameAttribute().Value;

                IList<string> selections = CreateSelectionList( option1, option2, option3, option4 );
				
				// Keys are concatenated without a separator, so ["AB","C"] and ["A","BC"] both
				// give "ABC" and the second one throws as a duplicate.
				string selectionKey = ProductNameUtility.GenerateSelectionKey(selections);
                // A repeated selection path or product name throws and abandons the whole load.
                // Every element that succeeds adds one entry to each dictionary, which keeps the
                // counts equal as ProductNamesContainer requires.
                if (selectionKeysToProductNames.ContainsKey(selectionKey))
                    throw new ApplicationException(string.Format("The database {0} is invalid because it defines the same menu selection path [{1}] multiple times.", fileNamePath, selectionKey));
                selectionKeysToProductNames.Add(selectionKey, productName);

                if (productNamesToSelections.ContainsKey(productName))
                    throw new ApplicationException(string.Format("The database {0} is invalid because it defines the ProductName [{1}] multiple times.", fileNamePath, productName));
                productNamesToSelections.Add(productName, selections);
            }
        }

        public virtual IProductNames CreateEmptyProductNames()
        {
            return new ProductNamesContainer(new Dictionary<string, string>(), new Dictionary<string, IList<string>>());
        }

        /// <summary>
        /// Skips null or empty options without leaving gaps: o1 and o3 set with o2 empty gives the
        /// two-item list [o1, o3].
        /// </summary>
        private static IList<string> CreateSelectionList( string o1, string o2, string o3, string o4 )
        {
            var selections = new List<string>();
            if( !string.IsNullOrEmpty( o1 ) )
            {
                selections.Add( o1 );
            }
            if( !string.IsNullOrEmpty( o2 ) )
            {
                selections.Add( o2 );
            }
            if( !string.IsNullOrEmpty( o3 ) )
            {
                selections.Add( o3 );
            }
            if( !string.IsNullOrEmpty( o4 ) )
            {
                selections.Add( o4 );
            }
            return selections;
        }

        //returns the content of the option element for the given element
        private static string GetOptionElement( XContainer productNameElement, int id )
        {
            // Matches Option children whose ID text equals the invariant form of id, such as "2".
            // If several match, the first in document order wins. If none match, an empty string
            // is returned, which CreateSelectionList then drops.
            var optionElements = from o in productNameElement.Elements("Option") where o.IDAttribute().Value == id.ToString(System.Globalization.CultureInfo.InvariantCulture) select o;
            return optionElements.Any() ? optionElements.First().Value : string.Empty;
        }
    }
}
