namespace SoldaTix.BusyIndicator
{
    /// <summary>
    /// Shows its content, covered while busy by the description, a progress bar and (when
    /// cancelable) a Cancel button; its DataContext is a BusyIndicatorViewModel.
    /// </summary>
    public partial class BusyUserControl
    {
        public BusyUserControl()
        {
            InitializeComponent();
        }
    }
}
