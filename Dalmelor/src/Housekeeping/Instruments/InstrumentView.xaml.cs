/*
 * Code-behind that opens and closes the spot and portable calibration plaque panels by setting
 * visibility flags on the view model. It also passes the view's visibility changes on to that
 * model. Each handler does nothing when DataContext is not an InstrumentViewModel.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmelor.Housekeeping.Instruments
{
    public partial class InstrumentView : UserControl
    {
        public InstrumentView()
        {
            InitializeComponent();
            // Handlers are attached after InitializeComponent because the named buttons exist only
            // once it has run.
            ViewCalPlaqueValuesButton.Click += ViewCalPlaqueValuesButton_Click;
            CloseCalPlaqueValuesDialogButton.Click += CloseCalPlaqueValuesDialogButton_Click;
            PortableViewCalPlaqueValuesButton.Click += PortableViewCalPlaqueValuesButton_Click;
            PortableCloseCalPlaqueValuesDialogButton.Click += PortableCloseCalPlaqueValuesDialogButton_Click;
        }

        private void ViewCalPlaqueValuesButton_Click(object sender, RoutedEventArgs e)
        {
            // The as-cast yields null both for a missing DataContext and for one of another type,
            // so one check covers both.
            var viewModel = DataContext as InstrumentViewModel;

            if (viewModel == null)
                return;

            // The panel's visibility is driven only through the view model flag, so the view holds
            // no state of its own.
            viewModel.CalPlaqueBorderVisible = true;
        }

        private void CloseCalPlaqueValuesDialogButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as InstrumentViewModel;

            if (viewModel == null)
                return;

            viewModel.CalPlaqueBorderVisible = false;
        }

        private void PortableViewCalPlaqueValuesButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as InstrumentViewModel;

            if (viewModel == null)
                return;

            viewModel.PortableCalPlaqueBorderVisible = true;
        }

        private void PortableCloseCalPlaqueValuesDialogButton_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as InstrumentViewModel;

            if (viewModel == null)
                return;

            viewModel.PortableCalPlaqueBorderVisible = false;
        }

        /// <summary>
        /// Reports each visibility change of the grid to the view model.
        /// </summary>
        private void Grid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = DataContext as InstrumentViewModel;

            if (viewModel == null) return;

            // NewValue is unboxed to bool because IsVisible is a bool property; true means the
            // view has just become visible.
            viewModel.OnVisibilityChanged((bool)e.NewValue);
        }
    }
}
