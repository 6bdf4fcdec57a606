/*
 * Code-behind for the measurement dialog: it owns itself to the main window and, once the border
 * loads, initializes the view model bound to the calibrate grid.
 */
using System.Windows;
using Dalmelor.Properties;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
    public partial class MeasureXYZLabView
    {
        public MeasureXYZLabView()
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
        }

        private void MainBorder_Loaded(object sender, RoutedEventArgs e)
        {
            MeasureXYZLabViewModel viewModel = InstrumentCalibrateGrid.DataContext as MeasureXYZLabViewModel;

            if (viewModel != null)
                viewModel.InitializeViewModel();
        }
    }
}
