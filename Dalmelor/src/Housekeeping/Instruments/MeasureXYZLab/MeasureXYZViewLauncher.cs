/*
 * Builds and shows the XYZ/LAB measurement dialog modally. The model wraps the driver manager with
 * a new ColorLib, and the worker and view model share that model. A busy-indicator view model is
 * shared with the view's BusyIndicator. ViewClose closes the window; afterwards owner and data
 * context are cleared.
 */
using System.Windows;
using InstrumentDrivers;
using ColorLibWrapper;
using Dalmelor.Tinter;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
    public class MeasureXYZViewLauncher
    {
        // Dependencies
        private readonly InstrumentDriverManager _driverManager;
        private readonly MessageBoxShower _shower;

        public MeasureXYZViewLauncher(InstrumentDriverManager driverManager, MessageBoxShower shower)
        {
            _shower = shower;
            _driverManager = driverManager;
        }

        protected MeasureXYZViewLauncher() { }

        public virtual void ShowDialog()
        {
            var busyIndicatorViewModel = new BusyIndicatorViewModel();
            var view = new MeasureXYZLabView();
            IMeasureXYZLabModel model = new MeasureXYZLabModel(_driverManager, new ColorLib());
            var viewModel = new MeasureXYZLabViewModel(model, _shower, new MeasureXYZWorker(model), busyIndicatorViewModel);
            view.BusyIndicator.DataContext = busyIndicatorViewModel;
            // The view model is set on the grid, not the window, because the view's load handler
            // looks for it there.
            view.InstrumentCalibrateGrid.DataContext = viewModel;
            Tinter.TinterSelection.NoArgs viewCloseDelegate = view.Close;
            viewModel.ViewClose += viewCloseDelegate;
            view.ShowDialog();
            viewModel.ViewClose -= viewCloseDelegate;
            view.Owner = null;
            view.DataContext = null;
        }
    }
}
