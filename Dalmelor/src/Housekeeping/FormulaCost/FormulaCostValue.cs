/*
 * Wraps one DisplayPigment as a list row: reads come straight from the pigment, and cost or
 * availability edits change that same object and then send it to the dao's UpdateColorant. The two
 * availability properties are opposite views of one flag, meant for a pair of radio buttons, and
 * they share the _isUpdate toggle.
 */
namespace Dalmelor.Housekeeping.FormulaCost
{
    using Dispenser;
    using SoldaTix;
    using SoldaTix.MVVM;
    using GalsaRio.MelbeZa;

    /// <summary>
    /// View model for one colorant row, shared by the cost list and the stock radio buttons; every
    /// edit is written straight through to the MelbeZa store.
    /// </summary>
    public class FormulaCostValue : ViewModelBase
    {
        #region Private members

        private readonly IMelbeZaDao _melbeZaDao;
        private readonly DisplayPigment _colorantValue;
        private readonly ColorantSets _colorantSet;
        /// <summary>
        /// Alternates on each availability set: the first call while it is false sends the update
        /// and sets it, and the next call, from either property, only clears it. So a click that
        /// sets one button and clears the other writes to the store once.
        /// </summary>
        private bool _isUpdate;
        #endregion

        #region constructor
        public FormulaCostValue(IMelbeZaDao melbeZaDao, DisplayPigment colorantValue, ColorantSets colorantSet)
        {
            _melbeZaDao = melbeZaDao;
            _colorantValue = colorantValue;
            _colorantSet = colorantSet;
        }
        #endregion

        #region Properties
        public string ARGB
        {
            get
            {
                // A null or empty colour falls back to the named colour "White".
                if (!string.IsNullOrEmpty(_colorantValue.ARGB))
                {
                    return _colorantValue.ARGB;
                }
                return "White";
            }
        }

        public string PigmentName
        {
            get { return _colorantValue.PigmentName; }
        }

        public double PigmentCost
        {
            get { return _colorantValue.PigmentCost; }

            set
            {
                _colorantValue.PigmentCost = value;
                OnPropertyChanged("PigmentCost");
                // Every assignment is written to the store at once, with no batching.
                UpdateTheCostInfo();
            }
        }
        #endregion

        #region checkboxes

        public bool IsAvailableChecked
        {
            get
            {
                return _colorantValue.IsAvailableForFormulation;
            }
            set
            {
                _colorantValue.IsAvailableForFormulation = value;
                OnPropertyChanged("IsAvailableChecked");
                if (!_isUpdate)
                {
                    _isUpdate = true;
                    // Passes the availability implied by the value that arrived, so the flag
                    // sent is the same whichever button fired first.
                    _colorantSet.UpdateColorantAvailability(_colorantValue.PigmentName, value);
                    UpdateTheCostInfo();
                }
                else
                {
                    _isUpdate = false;
                }
            }
        }

        public bool IsNotAvailableChecked
        {
            get
            {
                return !_colorantValue.IsAvailableForFormulation;
            }

            set
            {
                _colorantValue.IsAvailableForFormulation = !value;
                OnPropertyChanged("IsNotAvailableChecked");
                if (!_isUpdate)
                {
                    _isUpdate = true;
                    // Here true means not available, so the availability flag sent is the negation
                    // of value.
                    _colorantSet.UpdateColorantAvailability(_colorantValue.PigmentName, !value);
                    UpdateTheCostInfo();
                }
                else
                {
                    _isUpdate = false; 
                }
            }
        }

        #endregion

        private void UpdateTheCostInfo()
        {
            _melbeZaDao.UpdateColorant(_colorantValue);
        }
    }
}
