/*
 * Code-behind for the customer-file maintenance screen. It forwards the inspect, repair and
 * compress button clicks to the view model held in the DataContext, and releases mouse capture
 * left with a calendar after a mouse-up. Each click handler does nothing when the DataContext is
 * missing or of another type.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Dalmelor.Housekeeping.CustomerFiles
{
    /// <summary>
    /// Interaction logic for CustomerFilesMaintenanceView.xaml
    /// </summary>
    public partial class CustomerFilesMaintenanceView : UserControl
    {
        public CustomerFilesMaintenanceView()
        {
            InitializeComponent();
        }

        private void InspectButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CustomerFilesMaintenanceViewModel;
            if (viewModel != null)
            {
                viewModel.DisplayCustomersFormulas();
            }
        }

        private void RepairButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CustomerFilesMaintenanceViewModel;
            if (viewModel != null)
            {
                viewModel.RepairDatabase();
            }
        }

        private void CompressButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CustomerFilesMaintenanceViewModel;
            if (viewModel != null)
            {
                viewModel.CompressDatabase();
            }
        }
		
		protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseUp(e);
			// A WPF calendar can keep mouse capture after a date is picked, so the next click
			// elsewhere is taken by the calendar; releasing capture here lets that click reach the
			// control it lands on.
			if (Mouse.Captured is CalendarItem)
			{
				Mouse.Capture(null);
			}
		}
    }
}
