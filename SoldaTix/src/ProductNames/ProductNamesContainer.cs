/*
 * Answers lookups in both directions between selection paths and product names, using the two
 * dictionaries it receives and stores by reference. The constructor checks only that the two
 * dictionaries have the same count. Lookups that find nothing return an empty string or an empty
 * list instead of throwing. The name listings are sorted copies of the keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoldaTix.ProductNames
{
    internal class ProductNamesContainer : IProductNames
    {
        private readonly Dictionary<string, string> _selectionKeysToProductNames;
        private readonly Dictionary<string, IList<string>> _productNamesToSelections;

        internal ProductNamesContainer( Dictionary<string, string> selectionKeysToProductNames, Dictionary<string, IList<string>> productNamesToSelections )
        {
            if (selectionKeysToProductNames.Count != productNamesToSelections.Count)
                throw new ApplicationException("The number of Selections To Product Names should match the number of Product Names to Selections");
            
            _selectionKeysToProductNames = selectionKeysToProductNames;
            _productNamesToSelections = productNamesToSelections;
        }

        public string GetProductNameFor(IList<string> optionSelections)
        {
            if (_selectionKeysToProductNames == null || _selectionKeysToProductNames.Count == 0)
                return string.Empty;

            // The key is built the same way ProductNameFactory built it, so the caller's list must
            // hold the non-empty options in the same order.
            var productNameKey = ProductNameUtility.GenerateSelectionKey(optionSelections);
            return _selectionKeysToProductNames.ContainsKey(productNameKey) ? _selectionKeysToProductNames[productNameKey] : string.Empty;
        }

        public IList<String> GetSelectionsForProductName(String productName)
        {
            if (_productNamesToSelections == null || _productNamesToSelections.Count == 0)
                return new List<String>();

            // A known name returns the stored list itself, so a caller that edits it changes the
            // container. An unknown name gets a new empty list.
            return _productNamesToSelections.ContainsKey(productName) ? _productNamesToSelections[productName] : new List<String>();
        }

        public int NumberProductNames
        {
            // Counts selection keys, which equals the number of product names because the
            // constructor required the two sizes to match.
            get { return _selectionKeysToProductNames.Keys.Count; }
        }

        public IList<string> GetAllProductNames()
        {
            var productNames = _productNamesToSelections.Select(productNamesToSelection => productNamesToSelection.Key).ToList();
            // Sorting strings this way uses the current culture's comparison.
            productNames.Sort();
            return productNames;
        }

        public IList<string> GetAllEnabledProductNames(IList<string> disabledProducts)
        {
            // Contains runs once for each name, and the result keeps the sorted order.
            return GetAllProductNames().Where(p => !disabledProducts.Contains(p)).ToList();
        }
    }
}
