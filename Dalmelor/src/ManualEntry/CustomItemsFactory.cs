/*
 * Builds a CustomItems from the given values in one call. The initializer overwrites the
 * constructor's empty defaults, so null arguments stay null in the result. The method is virtual,
 * so a derived factory can override it.
 */
using SoldaTix.CanSizes;

namespace Dalmelor.ManualEntry
{
    public class CustomItemsFactory
    {
        public virtual ICustomItems CreateCustomItems(string option1, string option2, string option3, string option4, string customBase, CanSize canSize)
        {
            return new CustomItems
                       {
                           Option1 = option1,
                           Option2 = option2,
                           Option3 = option3,
                           Option4 = option4,
                           Base = customBase,
                           SelectedCanSize = canSize
                       };
        }
    }
}
