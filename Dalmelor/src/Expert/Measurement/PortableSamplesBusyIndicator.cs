/*
 * Busy indicator for the portable samples window, exposing busy state, a description and
 * visibility strings for data binding. Each call to either overload updates the state and raises
 * change notifications so bound controls refresh.
 */
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;

namespace Dalmelor.Expert.Measurement
{
    public class PortableSamplesBusyIndicator : ViewModelBase, IBusyIndicator
    {
        public PortableSamplesBusyIndicator()
        {
            this.Description = "";
            this.IsBusy = false;
        }

        public bool IsBusy { get; private set; }
        /// <summary>
        /// This overload clears any earlier description, so text set through the other overload
        /// does not linger after the indicator is hidden.
        /// </summary>
        public void SetBusyIndicatorVisible(bool isVisible)
        {
            this.IsBusy = isVisible;
            this.Description = "";
            this.OnPropertyChanged("IsBusy");
            this.OnPropertyChanged("Description");
            // BusyIndicatorVisible is derived from IsBusy and has no setter, so its change has to
            // be announced separately.
            this.OnPropertyChanged("BusyIndicatorVisible");
        }

        public void SetBusyIndicatorVisible(bool isVisible, string description, bool isCancelable = false)
        {
            this.IsBusy = isVisible;
            this.Description = description;
            this.OnPropertyChanged("IsBusy");
            this.OnPropertyChanged("Description");
            this.OnPropertyChanged("BusyIndicatorVisible");
        }

        public event CancelCommandEventHandler CancelClicked;
        public string CancelButtonVisible
        {
            get { return "Hidden"; }
        }
        public string BusyIndicatorVisible
        {
            get { return this.IsBusy ? "Visible" : "Hidden"; }
        }
        public string Description { get; private set; }
    }
}
