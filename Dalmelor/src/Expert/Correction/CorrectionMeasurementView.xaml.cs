/*
 * Code-behind for the measurement panel that forwards visibility changes and aperture toggle
 * changes to a MeasurementViewModel taken from the DataContext. Every handler returns without
 * acting when the DataContext is not that type. A checked toggle runs the small spot command and
 * an unchecked toggle runs the large spot command.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmelor.Expert.Correction
{
    public partial class CorrectionMeasurementView : UserControl
    {
        public CorrectionMeasurementView()
        {
            InitializeComponent();
        }

        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = DataContext as Dalmelor.Measurement.MeasurementViewModel;
            if (viewModel == null) return;

            // For IsVisibleChanged the new value is a boxed bool, so the cast does not fail.
            viewModel.OnVisibilityChanged((bool) e.NewValue);
        }

        private void ChangeApertureSizeToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as Dalmelor.Measurement.MeasurementViewModel;
            if (viewModel != null)
            {
                // The toggle button itself is passed as the command parameter.
                viewModel.SmallSpotSizeCommand.Execute(sender);
            }
        }

        private void ChangeApertureSizeToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as Dalmelor.Measurement.MeasurementViewModel;
            if (viewModel != null)
            {
                viewModel.LargeSpotSizeCommand.Execute(sender);
            }
        }
    }
}
