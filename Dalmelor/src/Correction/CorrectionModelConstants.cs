/*
 * Supplies fixed step indices and category counts for the correction workflow: color selection
 * ends at step 1, the paint database is step 2 and paint options start at step 3, while automatic
 * base selection and manual entry are both switched off.
 */
namespace Dalmelor.Correction
{
    public class CorrectionModelConstants : LookupColor.IFormulateOptionsModelConstants
    {
        /// <summary>
        /// This matches CorrectionViewModel, which treats steps 0 and 1 as the color measurement
        /// steps.
        /// </summary>
        public int LastSelectColorStepIndex
        {
            get
            {
                return 1;
            }
        }

        public int PaintDatabaseStepIndex
        {
            get
            {
                return 2;
            }
        }

        public int SelectFirstPaintOptionStepIndex
        {
            get
            {
                return 3;
            }
        }

        public int NumberPrePaintLineCategories
        {
            get
            {
                return 3;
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
            get { return false; }
        }

        public bool ManualEntry
        {
            get { return false; }
        }
    }
}
