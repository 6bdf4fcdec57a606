/*
 * Wraps a PriceBand for editing in a view, exposing its band number, id and maximum price as
 * bindable properties that write straight through to the wrapped object. PriceBandVal must be set
 * before any of these properties is read or written.
 */
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.FormulaCost
{

    public class PriceBandValue : ViewModelBase
    {
        #region Data Changed event that can be fired from the data changed methods in the following properties

        /// <summary>
        /// Raised after BandId or MaximumPrice changes, but never for BandNum.
        /// </summary>
        public event GenericEventHandler DataChanged;

        #endregion

        public PriceBand PriceBandVal { get; set; }

        public int BandNum 
        {
            get { return PriceBandVal.BandNum; }
            set
            {
                PriceBandVal.BandNum = value;
                OnPropertyChanged("BandNum");
            }
        }

        public string BandId
        {
            get { return PriceBandVal.BandId; }
            set
            {
                PriceBandVal.BandId = value;
                OnPropertyChanged("BandId");
                GenericEventHandlerHelper.FireEvent(DataChanged);
            }
        }

        public string MaximumPrice
        {
            // A maximum price of zero is shown as an empty box.
            get { return PriceBandVal.MaximumPrice == 0.0 ? "" : PriceBandVal.MaximumPrice.ToString(); }
            set
            {
                double d;
                // Text that fails to parse, e.g. "abc", leaves d at 0, so 0 is stored and then
                // reads back as an empty string.
                double.TryParse(value, out d);
                PriceBandVal.MaximumPrice = d;
                OnPropertyChanged("MaximumPrice");
                GenericEventHandlerHelper.FireEvent(DataChanged);
            }
        }

        public bool MaxPriceVisible { get; set; }

        public bool InfinitePriceVisible { get; set; }
    }
}
