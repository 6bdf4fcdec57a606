/*
 * Fixed step layout for manual entry lookups: paint database at step 0, first paint option at step
 * 1, one category before the paint line options and two after them, no preceding color-selection
 * step and no automatic base selection.
 */
using Dalmelor.LookupColor;

namespace  Dalmelor.ManualEntry
{
    public class ManualEntryLookupModelConstants : IFormulateOptionsModelConstants
    {
        public int LastSelectColorStepIndex
        {
            get
            {
                // -1 places the last color step before step 0.
                return -1;
            }
        }

        public int PaintDatabaseStepIndex
        {
            get
            {
                return 0;
            }
        }

        public int SelectFirstPaintOptionStepIndex
        {
            get
            {
                return 1;
            }
        }

        public int NumberPrePaintLineCategories
        {
            get
            {
				return 1;
            }
        }

        public int NumberCanBaseLightCategories
        {
            get
            {
                return 2;
            }
        }

        public bool AutoBaseSelectAvailable
        {
            get { return false; }
        }

        public bool ManualEntry
        {
            get { return true; }
        }
    }
}
