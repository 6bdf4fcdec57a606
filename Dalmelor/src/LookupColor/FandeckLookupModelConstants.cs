/*
 * Supplies fixed answers for the fandeck lookup flow through IFormulateOptionsModelConstants. The
 * step positions run in order from the last color selection, through the paint database, to the
 * first paint option. The flags allow automatic base selection but not manual entry. Every value
 * is a constant, so each instance behaves the same.
 */
using Dalmelor.Activation;

namespace Dalmelor.LookupColor
{
    public class FandeckLookupModelConstants : IFormulateOptionsModelConstants
    {
        /// <summary>
        /// Index 0 puts color selection first, ahead of the paint database at 1.
        /// </summary>
        public int LastSelectColorStepIndex
        {
            get
            {
                return 0;
            }
        }

        public int PaintDatabaseStepIndex
        {
            get
            {
                return 1;
            }
        }

        public int SelectFirstPaintOptionStepIndex
        {
            get
            {
                return 2;
            }
        }

        public int NumberPrePaintLineCategories
        {
            get
            {
                return 2;
            }
        }

        public int NumberCanBaseLightCategories
        {
            get
            {
                return 3;
            }
        }

        public bool AutoBaseSelectAvailable
        {
            get
            {
                return true;
            }
        }

        public bool ManualEntry
        {
            get
            {
                return false;
            }
        }
    }
}
