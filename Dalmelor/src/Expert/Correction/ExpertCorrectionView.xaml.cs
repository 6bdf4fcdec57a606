/*
 * Modal window for expert correction, owned by the main window and sized 4 units smaller than it
 * in each dimension. The constructor also turns three labels of the embedded measurement view
 * white. The close button closes the window.
 */
using System.Windows;

namespace Dalmelor.Expert.Correction
{
    public partial class ExpertCorrectionView : Window
    {
        public ExpertCorrectionView()
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
            // The size is taken from the owner's ActualWidth and ActualHeight once at construction
            // and does not follow later resizes of the owner.
            Width = Owner.ActualWidth - 4;
            Height = Owner.ActualHeight - 4;

            // Changing foreground colors of labels
            MeasureView.optionTitle.Foreground = System.Windows.Media.Brushes.White;
            MeasureView.measureInstructions.Foreground = System.Windows.Media.Brushes.White;
            MeasureView.AveragingInstructions.Foreground = System.Windows.Media.Brushes.White;
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
