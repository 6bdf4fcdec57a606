/*
 * Builds a full harmony window whose measure, lookup and harmony views share one busy indicator,
 * with a novice view model over the window's top-level view. The busy indicator is created once in
 * the constructor and reused on every launch. Each launch first clears listeners on the search and
 * harmony models. It then creates a message shower bound to the new window, new view models and a
 * new novice model over the injected models. Navigation mode is initialized from the window's
 * Loaded event. Exceptions are not caught here and reach the caller.
 */
using System.Windows;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.LabelPrinter;
using Dalmelor.Measurement;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;
using ColorLibWrapper;


namespace Dalmelor.ColorHarmony
{
    public class ColorHarmonyLauncherWithGetSource : IColorHarmonyLauncherWithGetSource
    {
        private readonly ColorHarmonyModel _harmonyModel;
        private readonly MeasurementModel _measurementModel;
        private readonly HarmonySearchColorModel _harmonySearchColorModel;
        private readonly CalibrationLauncher _calibrationLauncher;
        private readonly MessageBoxShowerFactory _messageShowerFactory;
        /// <summary>
        /// Created once here rather than per launch, so all launches and all three sub-view models
        /// report busy state through this same instance.
        /// </summary>
        private readonly BusyIndicatorViewModel _busyIndicatorViewModel;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly ColorLib _colorLib;
        /// <summary>
        /// Reassigned on every launch; Initialize reads it, so it must be set before ShowDialog
        /// raises Loaded.
        /// </summary>
        private NoviceColorHarmonyModel _noviceModel;
        private readonly HarmonyLabelPrinterLauncher _printerLauncher;


        public ColorHarmonyLauncherWithGetSource(ColorHarmonyModel harmonyModel, MeasurementModel measurementModel, HarmonySearchColorModel harmonySearchColorModel, 
                                                 CalibrationLauncher calibrationLauncher, MessageBoxShowerFactory messageShowerFactory, ISettingsWrapper settingsWrapper, 
                                                 ColorLib colorLib, HarmonyLabelPrinterLauncher printerLauncher)
        {
            _harmonyModel = harmonyModel;
            _measurementModel = measurementModel;
            _busyIndicatorViewModel = new BusyIndicatorViewModel();
            _harmonySearchColorModel = harmonySearchColorModel;
            _calibrationLauncher = calibrationLauncher;
            _messageShowerFactory = messageShowerFactory;
            _settingsWrapper = settingsWrapper;
            _colorLib = colorLib;
            _printerLauncher = printerLauncher;
        }
     
        public void LaunchColorHarmony()
        {
            // Clears the two injected models before new view models are built over the same model
            // instances.
            _harmonySearchColorModel.ClearListeners();
            _harmonyModel.ClearListeners();

            var harmonyWindow = new FullColorHarmonyWindow();

            // The shower is created for this window, and all view models of this launch use it.
            var shower = _messageShowerFactory.CreateMessageBoxShower(harmonyWindow);
            var measureViewModel = new MeasurementViewModel(_measurementModel, shower, _calibrationLauncher, _busyIndicatorViewModel);
            var lookupViewModel = new HarmonySearchColorViewModel(_harmonySearchColorModel, shower, _busyIndicatorViewModel);
            var harmonyViewModel = new ColorHarmonyViewModel(_harmonyModel, shower, _busyIndicatorViewModel, _printerLauncher);
            
            // The novice model ties together the measurement, search and harmony models that the
            // other view models also use.
            _noviceModel = new NoviceColorHarmonyModel(_measurementModel, _harmonySearchColorModel, _harmonyModel, _settingsWrapper, _colorLib);
            var noviceViewModel = new NoviceColorHarmonyViewModel(_noviceModel, shower);

            harmonyWindow.ColorHarmonyView.MeasureColorView.DataContext = measureViewModel;
            harmonyWindow.ColorHarmonyView.LookupColorView.DataContext = lookupViewModel;
            harmonyWindow.ColorHarmonyView.HarmonyView.DataContext = harmonyViewModel;
            harmonyWindow.BusyIndicatorControl.DataContext = _busyIndicatorViewModel;
            // The parent view gets the novice view model, while its three child views keep the
            // contexts assigned just above.
            harmonyWindow.ColorHarmonyView.DataContext = noviceViewModel;
            
            harmonyWindow.Loaded += Initialize;

            harmonyWindow.ShowDialog();
      
            // Removed once the dialog closes, so this window's Loaded event no longer calls
            // Initialize.
            harmonyWindow.Loaded -= Initialize;
        }

        private void Initialize(object sender, RoutedEventArgs e)
        {
            _noviceModel.InitializeNavigationMode();
        }

    }
}
