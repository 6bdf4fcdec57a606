/*
 * Splits a product-line string on the markers '#', '$' and '%', which open the first, second and
 * third option segments. GetProductOptions chains the per-option readers, so each option is read
 * only after the one before it was found. GetLastProductLine simply takes whatever follows the
 * final marker.
 */
using System.Collections.Generic;

namespace RaimaNet.Dao
{
    public static class FormulaBookProductLineParser
    {

        /// <summary>
        /// Takes the text after the last marker of any kind, so "A#B$C" gives "C"; with no marker
        /// the input comes back whole.
        /// </summary>
        public static string GetLastProductLine( string productLine)
        {
            var indexof = productLine.LastIndexOfAny(new [] {'#', '$', '%'});
            if(indexof >= 0)
            {
                return productLine.Substring(indexof + 1, productLine.Length - (indexof+1));
            }
            return productLine;
        }

        /// <summary>
        /// Returns zero to three entries in option order; without a '#' the list stays empty even
        /// if '$' or '%' are present.
        /// </summary>
        public static IList<string> GetProductOptions(string raimaProductLine)
        {
            var productLines = new List<string>();

			var option1 = GetOption1(raimaProductLine);
			if (option1 != null)
			{
				productLines.Add(option1);
			    var option2 = GetOption2(raimaProductLine);
			    if(option2 != null) {
			        productLines.Add(option2);
			        var option3 = GetOption3(raimaProductLine);
                    if (option3 != null){
                        productLines.Add(option3);
                    }
                }
			}
            return productLines;
        }

        /// <summary>
        /// Reads from just after the first '#' up to the first '$' when that '$' lies later, and
        /// otherwise to the end, so "X#A$B" gives "A" and "X$B#A" gives "A". Returns null when
        /// there is no '#'.
        /// </summary>
        public static string GetOption1(string productLine)
        {
            var option1Start = productLine.IndexOf('#');
            var option2Start = productLine.IndexOf('$');
            if (option1Start > -1)
            {
                if (option2Start > -1 && option2Start > option1Start)
                {
                    return productLine.Substring(option1Start + 1, option2Start - option1Start - 1);
                }
                return productLine.Substring(option1Start + 1, productLine.Length - option1Start - 1);
            }
            return null;
        }

        public static string GetOption2(string productLine)
        {
            var option2Start = productLine.IndexOf('$');
            var option3Start = productLine.IndexOf('%');
            if (option2Start > -1)
            {
                if (option3Start > -1 && option3Start > option2Start)
                {
                    return productLine.Substring(option2Start + 1, option3Start - option2Start - 1);
                }
                return productLine.Substring(option2Start + 1, productLine.Length - option2Start - 1);
            }
            return null;
        }

        static bool HasOption2(string productLine)
        {
            return productLine.IndexOf('$') > -1;
        }

        /// <summary>
        /// Gives null unless a '$' exists; otherwise returns everything after the first '%', which
        /// is empty when '%' ends the string.
        /// </summary>
        public static string GetOption3(string productLine)
        {
            if(!HasOption2(productLine))
            {
                return null;
            }
            var option3Start = productLine.IndexOf('%');
            if (option3Start > -1 && productLine.Length > option3Start)
            {
                return productLine.Substring(option3Start + 1, productLine.Length - option3Start-1);
            }
            return null;
        }
    }
}
