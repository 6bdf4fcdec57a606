/*
 * Condenses up to four menu option strings into three slots and joins them into a product name.
 * Both condensing methods return exactly three entries, with null in a slot that has no option.
 * GetProductName indexes entries 0 to 2 of such a list and joins the non-empty ones with single
 * spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldaTix.Utility;

namespace GalsaRio.MelbeZa
{
    public static class MenuOptionUtils
    {
        public static List<string> GetCondensedOptionList(string option1, string option2, string option3, string option4)
        {
            // Options that StringUtils.IsEmpty rejects are dropped first, so later options slide
            // forward. For example, (A, empty, B, C) becomes [A, B, C] and is returned as it is.
            var theList = new List<string> { option1, option2, option3, option4 }.Where(s => !StringUtils.IsEmpty(s)).ToList();

            // option 1, option 2, option 3 + option 4
            if (theList.Count > 3)
                return new List<string> { theList[0], theList[1], theList[2] + " " + theList[3] };

            // option 1, option 2, option 3;
            if (theList.Count == 3)
                return theList;

            // With fewer than three options left, the list is padded with null. For example, (A,
            // B) becomes [A, B, null].
            while (theList.Count < 3)
                theList.Add(null);
            
            return theList;
        }

        public static List<string> GetCondensedOptionListCrf(string option1, string option2, string option3, string option4)
        {
            // Options 1 and 2 always share the first slot, with a space only when both are
            // non-empty. For example, (Red, empty, Base, Can) gives [Red, Base, Can].
            string option12 = StringUtils.EmptyStringIfNull(option1) +
                         (string.IsNullOrEmpty(option1) || string.IsNullOrEmpty(option2) ? "" : " ") +
                         StringUtils.EmptyStringIfNull(option2);

            bool packageAsOption = false;

            string option3New = null;

            if (!StringUtils.IsEmpty(option3))
                option3New = option3;

            else if (!StringUtils.IsEmpty(option4))
            {
                // When option 3 is empty, option 4 moves up to the second slot, and this flag
                // keeps it out of the third.
                packageAsOption = true;
                option3New = option4;
            }

            // this is used to form product name
            string option4New = null;

            if (!StringUtils.IsEmpty(option4) && !packageAsOption)
                option4New = option4;

            return new List<string>(3) { option12, option3New, option4New };

        }

        public static string GetOption1(IEnumerable<string> options)
        {
            // Returns the first option that is not empty, or an empty string when there is none.
            foreach (string theOption in options.Where(theOption => !StringUtils.IsEmpty(theOption)))
            {
                return theOption;
            }
            return "";
        }

        public static string GetProductName(IList<string> options)
        {
            string productName = "";
            if (!StringUtils.IsEmpty(options[0]))
                productName += options[0];

            if (!StringUtils.IsEmpty(options[1]))
            {
                if (!StringUtils.IsEmpty(productName)) productName += " ";
                productName += options[1];
            }
            if (!StringUtils.IsEmpty(options[2]))
            {
                if (!StringUtils.IsEmpty(productName)) productName += " ";
                productName += options[2];
            }
            return productName;
        }
    }
}
