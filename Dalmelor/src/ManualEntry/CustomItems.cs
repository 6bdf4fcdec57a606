/*
 * Holds one custom item's four option strings, its base and its can size. Every string starts
 * empty and the size starts null. GetLastOption reports the deepest option that has a value.
 */
using SoldaTix.CanSizes;

namespace Dalmelor.ManualEntry
{
    public class CustomItems : ICustomItems
    {
        public string Option1 { get; set; }
        public string Option2 { get; set; }
        public string Option3 { get; set; }
        public string Option4 { get; set; }
        public string Base { get; set; }
        public CanSize SelectedCanSize { get; set; }

        public CustomItems()
        {
            Option1 = "";
            Option2 = "";
            Option3 = "";
            Option4 = "";
            Base = "";
            SelectedCanSize = null;
        }

        /// <summary>
        /// Checks Option4, then Option3, then Option2 for the first one that is not empty. If all
        /// three are empty, it returns Option1 even when that is empty or null. For example,
        /// Option2 "X" with Option3 and Option4 empty gives "X".
        /// </summary>
        public virtual string GetLastOption()
        {
            if (!string.IsNullOrEmpty(Option4)) return Option4;
            if (!string.IsNullOrEmpty(Option3)) return Option3;
            if (!string.IsNullOrEmpty(Option2)) return Option2;
            return Option1;
        }
    }
}
