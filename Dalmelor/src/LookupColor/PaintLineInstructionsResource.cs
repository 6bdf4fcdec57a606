/*
 * Turns a category name into the title and instruction text shown for an option step. Known names
 * are matched case-insensitively after ToLower and map to fixed resource strings. Any other title
 * name is checked against the option resource strings, and otherwise the name is formatted into a
 * generic template. Both methods are virtual, so a subclass can replace the text.
 */
using Dalmelor.Properties;

namespace Dalmelor.LookupColor
{
    public class PaintLineInstructionsResource
    {
        public virtual string GetCategoryTitle(string categoryName)
        {
            // A null name throws NullReferenceException at ToLower.
            switch (categoryName.ToLower())
            {
                case "use":
                    return Strings.SelectUseTitle;
                case "type":
                    return Strings.SelectTypeTitle;
                case "sheen":
                    return Strings.SelectSheenTitle;
                case "productline":
                    return Strings.SelectProductLineTitle;
                default:
                    // Here the comparison is exact and case-sensitive, unlike the lowered switch
                    // above.
                    if (categoryName.Equals(Strings.Option1))
                    {
                        return Strings.SelectOption1;
                    }
                    if (categoryName.Equals(Strings.Option2))
                    {
                        return Strings.SelectOption2;
                    }
                    return categoryName.Equals(Strings.Option3) ? Strings.SelectOption3 : string.Format(Strings.SelectGenericTitle, categoryName);
            }
        }

        public virtual string GetCategoryInstructions(string categoryName)
        {
            switch (categoryName.ToLower())
            {
                case "use":
                    return Strings.SelectUseInstructions;
                case "type":
                    return Strings.SelectTypeInstructions;
                case "sheen":
                    return Strings.SelectSheenInstructions;
                case "productline":
                // Instructions also accept "product line" with a space, which the title switch
                // does not, so that name gets the generic title but the product line instructions.
                case "product line":
                    return Strings.SelectProductLineInstructions;
                default:
                    return string.Format(Strings.SelectGenericInstructions, categoryName);
            }
        }
    }
}
