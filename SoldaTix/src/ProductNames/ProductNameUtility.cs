/*
 * Turns a selection list into a lookup key by joining the entries with no separator: ["Red",
 * "Gloss"] gives "RedGloss", and an empty list gives an empty key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SoldaTix.ProductNames
{
    public static class ProductNameUtility
    {
        public static string GenerateSelectionKey(IList<string> selections)
        {
            StringBuilder selectionKeyBuilder = new StringBuilder();
            foreach (var selection in selections)
            {
                selectionKeyBuilder.Append(selection);
            }
            return selectionKeyBuilder.ToString();
        }
    }
}
