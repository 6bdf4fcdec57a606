/*
 * Holds up to four option strings and a product name. They are set directly, from a list, or by
 * parsing one string whose parts are separated by '$', '%' and '!' in that order. The two parsers
 * build ProductName differently: the string form joins parts with a space, the list form with " -
 * ". GetSelections and ToCommaSeperatedString read the current property values, so they reflect
 * whatever was last set.
 */
using System.Collections.Generic;
using System.Linq;
using SoldaTix.Utility;

namespace SoldaTix.ProductOptions
{
    public class ProductOptions
    {
        public ProductOptions(string inputString)
        {
            ParseOptions(inputString);
        }

        /// <summary>
        /// Leaves every option and ProductName null.
        /// </summary>
        public ProductOptions()
        {

        }

        public ProductOptions(string option1, string option2, string option3, string option4, string productName)
        {
            Option1 = option1;
            Option2 = option2;
            Option3 = option3;
            Option4 = option4;
            ProductName = productName;
        }

        /// <summary>
        /// Throws unless the list has 1 to 4 entries.
        /// </summary>
        public ProductOptions(IList<string> options)
        {
            ParseOptions(options);
        }

        public string Option1 { get; set; }

        public string Option2 { get; set; }

        public string Option3 { get; set; }

        public string Option4 { get; set; }

        public bool HasOption4 {
            get { return !StringUtils.IsEmpty(Option4); }
        }

        /// <summary>
        /// Options that StringUtils.IsEmpty rejects are skipped without leaving gaps, so (A, "", C)
        /// gives [A, C].
        /// </summary>
        public IList<string> GetSelections()
        {
            IList<string> selections = new List<string>();

            if (!StringUtils.IsEmpty(Option1))
                selections.Add(Option1);

            if (!StringUtils.IsEmpty(Option2))
                selections.Add(Option2);

            if (!StringUtils.IsEmpty(Option3))
                selections.Add(Option3);

            if (!StringUtils.IsEmpty(Option4))
                selections.Add(Option4);

            return selections;
        }

        public string ProductName { get; set; }

        public string ToCommaSeperatedString()
        {
            // A null value prints as an empty field, so all five fields are always written. For
            // example, options A and B with ProductName "A B" give "A,B,,,A B".
            return string.Format("{0},{1},{2},{3},{4}",Option1,Option2,Option3,Option4,ProductName);
        }

        private void ParseOptions(string optionString)
        {
            // A string of length 0 or 1 leaves every property as it was, which is null when called
            // from the constructor. A null string throws.
            if (optionString.Length <= 1) return;

            // Only the first occurrence of each separator is used. A separator at index 0 counts
            // as absent, because the checks below require a position above 0.
            int seperator1Pos = optionString.IndexOf('$');
            int seperator2Pos = optionString.IndexOf('%');
            int seperator3Pos = optionString.IndexOf('!');

            // For "Red$Gloss%Large", '$' is at 3 and '%' at 9, giving three options. '%' counts
            // only when '$' is also present, while '!' on its own sets four.
            int numOptions = 1;

            if (seperator1Pos > 0)
                numOptions = 2;

            if ((seperator1Pos > 0) && (seperator2Pos > 0))
                numOptions = 3;

            if (seperator3Pos > 0)
                numOptions = 4;

            Option1 = "";
            Option2 = "";
            Option3 = "";
            Option4 = "";
            ProductName = "";

            if (numOptions == 1)
            {
                // With no separator, the whole string is the one option and also the product name.
                Option1 = optionString.Substring(0);
                ProductName = Option1;
            }
            else if (numOptions == 2)
            {
                // "Red$Gloss" gives Option1 "Red", Option2 "Gloss" and ProductName "Red Gloss".
                Option1 = optionString.Substring(0, seperator1Pos);
                Option2 = optionString.Substring(seperator1Pos + 1);

                ProductName = Option1 + " " + Option2;
            }
            else if (numOptions == 3)
            {
                Option1 = optionString.Substring(0, seperator1Pos);
                // The length is the gap between the separators: '$' at 3 and '%' at 9 give
                // Substring(4, 5), which is "Gloss".
                Option2 = optionString.Substring(seperator1Pos + 1, seperator2Pos - seperator1Pos - 1);
                Option3 = optionString.Substring(seperator2Pos + 1);

                ProductName = Option1 + " " + Option2 + " " + Option3;
            }
            else if (numOptions == 4)
            {
                // This branch expects '$', '%' and '!' in that order: "Red$Gloss%Large!Qt" gives
                // Option4 "Qt" and ProductName "Red Gloss Large Qt".
                Option1 = optionString.Substring(0, seperator1Pos);
                Option2 = optionString.Substring(seperator1Pos + 1, seperator2Pos - seperator1Pos - 1);
                Option3 = optionString.Substring(seperator2Pos + 1, seperator3Pos - seperator2Pos - 1);
                Option4 = optionString.Substring(seperator3Pos + 1);

                ProductName = Option1 + " " + Option2 + " " + Option3 + " " + Option4;
            }
        }

        /// <summary>
        /// ["Red", "Gloss"] gives ProductName "Red - Gloss", whereas the string parser gives "Red
        /// Gloss". The options are cleared before the count is checked.
        /// </summary>
        private void ParseOptions(IList<string> options)
        {
            Option1 = "";
            Option2 = "";
            Option3 = "";
            Option4 = "";

            switch (options.Count)
            {
                case 1:
                    Option1 = options[0];
                    ProductName = Option1;
                    break;
                case 2:
                    Option1 = options[0];
                    Option2 = options[1];
                    ProductName = Option1 + " - " + Option2;
                    break;
                case 3:
                    Option1 = options[0];
                    Option2 = options[1];
                    Option3 = options[2];
                    ProductName = Option1 + " - " + Option2 + " - " + Option3;
                    break;
                case 4:
                    Option1 = options[0];
                    Option2 = options[1];
                    Option3 = options[2];
                    Option4 = options[3];
                    ProductName = Option1 + " - " + Option2 + " - " + Option3 + " - " + Option4;
                    break;
                default:
                    // Reached for an empty list or for more than four entries.
                    throw new System.ApplicationException(string.Format("Cannot create ProductOptions with {0} options. The number of valid product options are 1-4.", options.Count));
            }
        }
    }
}
