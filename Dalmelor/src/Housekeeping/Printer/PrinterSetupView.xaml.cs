/*
 * Code-behind for the printer setup view. Opening either drop-down reloads the view model's lists,
 * then makes that combo box re-read its ItemsSource binding.
 */
using System.Windows.Controls;
using Dalmelor.Properties;

namespace Dalmelor.Housekeeping.Printer
{
    public partial class PrinterSetupView
    {
        public PrinterSetupView()
        {
            InitializeComponent();
        }

        private void PrinterTypeComboBoxDropDownOpened(object sender, System.EventArgs e)
        {
            InitView();
            PrinterTypeComboBox.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
        }

        private void LabelTemplateDropDownOpen(object sender, System.EventArgs e)
        {
            InitView();
            LabelTemplateComboBox.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
        }

        private void InitView()
        {
            // Does nothing while DataContext is not a PrinterSetupViewModel, for example before it
            // is assigned.
            var viewModel = DataContext as PrinterSetupViewModel;
            if (viewModel != null)
            {
                viewModel.InitView();
            }
        }
    }
}
