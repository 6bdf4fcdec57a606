/*
 * Code-behind of the shared label printer window, which works with either label printer view model
 * through ILabelPrinterViewModel. It sizes itself to the main window and copies the spinner's
 * count into the view model when a print button is clicked. The custom print button is enabled
 * only while the custom text box holds text.
 */
using System.Windows;
using System.Windows.Controls;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.LabelPrinter
{
    /// <summary>
    /// Interaction logic for LabelPrinterView.xaml
    /// </summary>
    public partial class LabelPrinterView : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public LabelPrinterView()
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
            // so x button works and we are still modal.
			Width = Owner.ActualWidth - 4;
            // Both sizes come from the owner's rendered size, so the owner must already have been
            // laid out for them to be meaningful.
            Height = Owner.ActualHeight - 4;
        }

        private void PrintButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ILabelPrinterViewModel;
            if (viewModel != null)
            {
                // The spinner holds a decimal from 1 to 100, and the cast keeps only the whole
                // part; for example, 2.5 becomes 2.
                viewModel.NumLabels = (short)numericUpDown1.Value;
            }
        }

        private void PrintCustomButtonClick(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as ILabelPrinterViewModel;
            if (viewModel != null)
            {
                viewModel.NumLabels = (short)numericUpDown1.Value;
            }
        }

        private void CustomLabelTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            printCustomButton.IsEnabled = !StringUtils.IsEmpty(CustomLabelTextBox.Text);
        }

        private void NumericUpDown1Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
