/*
 * Opens a modal color harmony window for one collection item and loads that item's color into the
 * shared harmony model once the window has loaded. Each launch builds a fresh view model and busy
 * indicator for the window's two parts. Any exception raised during setup or while the dialog is
 * open is reported through the message shower rather than propagated.
 */
using System.Windows;
using SoldaTix;
using SoldaTix.BusyIndicator;
using Dalmelor.LabelPrinter;


namespace Dalmelor.ColorHarmony
{
    public class ColorHarmonyLauncher : IColorHarmonyLauncher
    {
        private readonly ColorHarmonyModel _model;
        private readonly IMessageShower _shower;
        private IColorCollectionItem _colorCollectionItem;
        private readonly HarmonyLabelPrinterLauncher _printerLauncher;


        public ColorHarmonyLauncher(ColorHarmonyModel model, IMessageShower shower, HarmonyLabelPrinterLauncher printerLauncher)
        {
            _model = model;
            _shower = shower;
            _printerLauncher = printerLauncher;
        }

        public void LaunchColorHarmony(IColorCollectionItem colorCollectionItem)
        {
            try
            {
                var busyIndicatorViewModel = new BusyIndicatorViewModel();
                var harmonyWindow = new ColorHarmonyWindow();

                var viewModel = new ColorHarmonyViewModel(_model, _shower, busyIndicatorViewModel, _printerLauncher);
                harmonyWindow.ColorHarmonyView.DataContext = viewModel;
                harmonyWindow.BusyIndicatorControl.DataContext = busyIndicatorViewModel;

                // Kept in a field because the Loaded handler receives only sender and event args;
                // each launch overwrites the previous item.
                _colorCollectionItem = colorCollectionItem;
                harmonyWindow.Loaded += LoadHarmonyColor;

                // Blocks until the window closes, so the Loaded handler fires while this call is
                // still running.
                harmonyWindow.ShowDialog();

                // Detached only after the dialog returns, so the handler runs once for this
                // window.
                harmonyWindow.Loaded -= LoadHarmonyColor;
            }
            catch (System.Exception ex)
            {
                _shower.ShowError(Dalmelor.Properties.Strings.ErrorLaunchingColorHarmonyForFormula, ex.Message);
            }
        }

        private void LoadHarmonyColor(object sender, RoutedEventArgs e)
        {
            // Passes both the item and its LCh value to the model.
            _model.LoadSourceHarmonyColor(_colorCollectionItem, _colorCollectionItem.LCh);
        }
      
    }
}
