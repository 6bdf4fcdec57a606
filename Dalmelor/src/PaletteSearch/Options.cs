/*
 * Holds the current options category index in a settable property and keeps the lookup model
 * helper given at construction.
 */
using Dalmelor.LookupColor;

namespace Dalmelor.PaletteSearch
{
    internal class Options : IOptions
    {
        private ILookupColorModelHelper _formulaBookModelHelper;

        public Options(ILookupColorModelHelper formulaBookModelHelper)
        {
            _formulaBookModelHelper = formulaBookModelHelper;
        }


        public int CurrentCategoryIndex { get; set; }
    }
}
