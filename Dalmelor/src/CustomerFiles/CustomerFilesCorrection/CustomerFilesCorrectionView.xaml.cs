/*
 * Builds the correction window and restyles its embedded measurement view for a dark background:
 * three text elements turn white, and the measure, calibrate and accept-averaged buttons take the
 * DarkButtonStyle template.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalmelor.CustomerFiles.CustomerFilesCorrection
{
    /// <summary>
    /// Interaction logic for CustomerFilesCorrectionView.xaml
    /// </summary>
    public partial class CustomerFilesCorrectionView
    {
        public CustomerFilesCorrectionView()
        {
            InitializeComponent();
            
			MeasurementView.optionTitle.Foreground=Brushes.White;
            MeasurementView.measureInstructions.Foreground = Brushes.White;
            MeasurementView.AveragingInstructions.Foreground = Brushes.White;

            // The as-cast gives null if the resource is missing or is not a ControlTemplate; the
            // buttons then keep their default look.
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
    }
}
