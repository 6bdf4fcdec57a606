/*
 * Restyles the averaging window's embedded measurement view after InitializeComponent. The
 * instructions text turns white, and the "DarkButtonStyle" resource is applied as a template to
 * the measure, calibrate and accept buttons.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalmelor.Expert.Measurement.Averaging
{
    public partial class MeasurementAveragingWindow
    {
        #region Constructors

        public MeasurementAveragingWindow()
        {
            InitializeComponent();

            MeasurementView.AveragingInstructions.Foreground = Brushes.White;
            // The "as" cast yields null when the resource is missing or is not a ControlTemplate.
            // In that case the null check below skips the block and the buttons keep their
            // existing templates.
            var style = Application.Current.Resources["DarkButtonStyle"] as ControlTemplate;

            if (style != null)
            {
                if (MeasurementView.buttonMeasure != null)
                {
                    MeasurementView.buttonMeasure.Template = style;
                }
                if (MeasurementView.CalibrateButton != null)
                {
                    MeasurementView.CalibrateButton.Template = style;
                }
                if (MeasurementView.AcceptAveragedResultsButton != null)
                {
                    MeasurementView.AcceptAveragedResultsButton.Template = style;
                }
            }
        }

        #endregion
    }
}
