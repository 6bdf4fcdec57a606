/*
 * Opens the portable samples window as a modal dialog and returns the sample the user picked, or
 * null if the window closed without a pick. The model first loads the device's stored samples so
 * the new view model can list them. Selecting a sample raises PortableSampleSelected, which marks
 * the pick and closes the window.
 */
using System;
using System.Windows;
using InstrumentDrivers.Ci6x;
using SoldaTix;

namespace Dalmelor.Expert.Measurement
{
    public class RetrieveSamplesLauncher : IRetrieveSamplesLauncher
    {
        private readonly Window _parentWindow;
        private readonly IRetrieveSamplesModel _model;
        private readonly IMessageShower _shower;

        public RetrieveSamplesLauncher(Window parentWindow, IRetrieveSamplesModel model, IMessageShower shower)
        {
            _parentWindow = parentWindow;
            _model = model;
            _shower = shower;
        }
        
        public IStoredSample Launch()
        {
            _model.RetrieveSamplesFromDevice();
            var portableSamplesListWindow = new PortableSamplesListWindow
            {
                Owner = _parentWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            var busyIndicator = new PortableSamplesBusyIndicator();
            var viewModel = new PortableSamplesViewModel(_model, _shower, busyIndicator);
            Action closeAction = portableSamplesListWindow.Close;
            var picked = false;
            // The flag records the pick before the close handler runs, because handlers fire in
            // the order they were added.
            Action pickedAction = () => picked = true;
            viewModel.PortableSampleSelected += pickedAction;
            viewModel.PortableSampleSelected += closeAction;
            portableSamplesListWindow.BusyIndicatorControl.DataContext = busyIndicator;
            portableSamplesListWindow.MainGrid.DataContext = viewModel;
            try
            {
                // This call blocks until the window closes; the finally block detaches both
                // handlers even if the dialog throws.
                portableSamplesListWindow.ShowDialog();
            }
            finally
            {
                viewModel.PortableSampleSelected -= closeAction;
                viewModel.PortableSampleSelected -= pickedAction;
            }
            // Reads the model only when a sample was picked in this launch.
            return picked ? _model.SelectedPortableSample : null;
        }
    }
}
