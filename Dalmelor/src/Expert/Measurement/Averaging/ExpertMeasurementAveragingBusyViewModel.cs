/*
 * Tracks whether the averaging window's busy overlay is shown and what text it displays. Each
 * SetBusyIndicatorVisible call replaces both values and raises change notifications for IsBusy,
 * Description and BusyIndicatorVisible, so bindings refresh together.
 */
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;

namespace Dalmelor.Expert.Measurement.Averaging
{
    public class ExpertMeasurementAveragingBusyViewModel : ViewModelBase, IBusyIndicator
    {
        public ExpertMeasurementAveragingBusyViewModel()
        {
            Description = "";
            IsBusy = false;
        }

        #region IMessageBusyIndicator Members

        public bool IsBusy { get; private set; }

        /// <summary>
        /// Clears the description, so text set by the three-argument overload does not linger after
        /// this call.
        /// </summary>
        public void SetBusyIndicatorVisible(bool isVisible)
        {
            IsBusy = isVisible;
            Description = "";
            OnPropertyChanged("IsBusy");
            OnPropertyChanged("Description");
            OnPropertyChanged("BusyIndicatorVisible");
        }
        public void SetBusyIndicatorVisible(bool isVisible, string description, bool isCancelable = false)
        {
            IsBusy = isVisible;
            Description = description;
            OnPropertyChanged("IsBusy");
            OnPropertyChanged("Description");
            OnPropertyChanged("BusyIndicatorVisible");
        }

        public event CancelCommandEventHandler CancelClicked;

        /// <summary>
        /// Returns a Visibility name as a string, "Visible" while busy and "Hidden" otherwise, for
        /// bindings that convert it.
        /// </summary>
        public string BusyIndicatorVisible
        {
            get { return IsBusy ? "Visible" : "Hidden"; }
        }
        public string Description { get; private set; }
        #endregion
    }
}
