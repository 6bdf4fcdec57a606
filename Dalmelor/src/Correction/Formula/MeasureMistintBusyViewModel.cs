/*
 * Holds busy-indicator state for a view: a busy flag, a message and a visibility string derived
 * from the flag. Both SetBusyIndicatorVisible overloads set the flag and message, then raise
 * change notifications for all three properties so bound controls refresh together.
 */
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
namespace Dalmelor.Correction.Formula
{
    public class MeasureMistintBusyViewModel : ViewModelBase, IBusyIndicator
    {
        public bool IsBusy
        {
            get;
            private set;
        }

        public void SetBusyIndicatorVisible(bool isVisible)
        {
            this.IsBusy = isVisible;
            // The one-argument overload clears the message, so text from an earlier busy period is
            // not shown again.
            this.Description = "";

            this.OnPropertyChanged("IsBusy");
            this.OnPropertyChanged("Description");
            // BusyIndicatorVisible has no setter and is computed from IsBusy, so it needs its own
            // notification to be re-read.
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

        #region Properties

        /// <summary>
        /// Maps IsBusy to a visibility name for binding: false gives "Hidden" and true gives
        /// "Visible".
        /// </summary>
        public string BusyIndicatorVisible
        {
            get
            {
                if (!this.IsBusy)
                {
                    return "Hidden";
                }

                return "Visible";
            }
        }

        public string Description
        {
            get;
            private set;
        }

        #endregion
    }
}
