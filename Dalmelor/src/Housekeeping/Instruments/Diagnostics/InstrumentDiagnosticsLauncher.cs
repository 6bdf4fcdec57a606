/*
 * Opens the instrument diagnostics window as a modal dialog owned by the main window. It binds a
 * new view model built from the driver manager, the message shower and the instrument currently
 * selected in settings. The view model closes the window through its ViewClose event, which is
 * unhooked once the dialog returns.
 */
using System.ComponentModel;
using System.Windows;
using InstrumentDrivers;
using Dalmelor.Tinter;
using SoldaTix;

namespace Dalmelor.Housekeeping.Instruments.Diagnostics
{
    public class InstrumentDiagnosticsLauncher
    {
        // Dependencies
        private readonly InstrumentDriverManager _driverManager;
		private readonly IMessageShower _messageShower;
        private readonly SettingsWrapper _settingsWrapper;

        public InstrumentDiagnosticsLauncher(InstrumentDriverManager driverManager, IMessageShower messageShower, SettingsWrapper settingsWrapper)
        {
            _driverManager = driverManager;
			_messageShower = messageShower;
            _settingsWrapper = settingsWrapper;
        }

        /// <summary>
        /// Leaves every dependency null, so a subclass built this way must override ShowDialog,
        /// which reads them.
        /// </summary>
        protected InstrumentDiagnosticsLauncher() { }

        public virtual void ShowDialog()
        {
            var window = new InstrumentDiagnostics
                         {  
                            Owner = MainWindow.Instance
                         };

            var viewModel = new InstrumentDiagnosticsViewModel(_driverManager, new BackgroundWorker(), _messageShower, _settingsWrapper.CurrentlySelectedInstrument);
            window.DataContext = viewModel;
            Tinter.TinterSelection.NoArgs viewCloseDelegate = window.Close;
            viewModel.ViewClose += viewCloseDelegate;
            // Blocks until the window closes, so the cleanup below runs only after the dialog is
            // gone.
            window.ShowDialog();
            viewModel.ViewClose -= viewCloseDelegate;
            window.DataContext = null;
        }
    }
}
