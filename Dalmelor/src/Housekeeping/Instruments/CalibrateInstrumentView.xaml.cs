using System.Windows;
using System.Windows.Controls;

namespace Dalmelor.Housekeeping.Instruments
{
    /// <summary>
    /// Interaction logic for CalibrateInstrumentView.xaml
    /// </summary>
    public partial class CalibrateInstrumentView
    {
        /// <summary>
        /// Size is taken from the owner's current ActualWidth and ActualHeight, so the main window
        /// must already be laid out; the 4-pixel inset keeps the wizard inside the owner's bounds.
        /// </summary>
        public CalibrateInstrumentView()
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
            Width = Owner.ActualWidth - 4;
            Height = Owner.ActualHeight - 4;
            whiteCalMeasureButton.Focus();
        }

        /// <summary>
        /// Same as the default constructor, but kiosk mode opens maximised.
        /// </summary>
        public CalibrateInstrumentView(bool isKioskMode)
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
            WindowState = isKioskMode ? WindowState.Maximized : WindowState.Normal;
            Width = Owner.ActualWidth - 4;
            Height = Owner.ActualHeight - 4;
            whiteCalMeasureButton.Focus();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs when the black step's cover rectangle hides, which means the step has become
        /// active.
        /// </summary>
        private void OnBlackScreenVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus goes to the panel first so that keyboard focus leaves a button that is now
            // hidden before it moves into this step.
            if (!(bool)e.NewValue)
            {
                // Remove focus from measure button that is hidden
                CalibrationStepsStackPanel.Focus();

                // set focus so that spacebar can trigger measure
                blackCalScreen.Focus();
                
                // Trigger measure on enter/return keystroke
                blackCalMeasureButton.IsDefault = true;
                blackCalMeasureButton.Focus();
            }
        }

        /// <summary>
        /// Same focus hand-off as the black step, for white.
        /// </summary>
        private void OnWhiteScreenVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                // Remove focus from measure button that is hidden
                CalibrationStepsStackPanel.Focus();

                // set focus so that spacebar can trigger measure
                whiteCalScreen.Focus();
                
                // Trigger measure on enter/return keystroke
                whiteCalMeasureButton.IsDefault = true;
                whiteCalMeasureButton.Focus();
            }
        }

        /// <summary>
        /// Same focus hand-off as the black step, for gray.
        /// </summary>
        private void OnGrayScreenVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
            {
                // Remove focus from measure button that is hidden
                CalibrationStepsStackPanel.Focus();

                // set focus so that spacebar can trigger measure
                grayCalScreen.Focus();
                
                // Trigger measure on enter/return keystroke
                grayCalMeasureButton.IsDefault = true;
                grayCalMeasureButton.Focus();
            }
        }
    }
}
