/*
 * Code-behind for a customer search view that pushes the chosen search mode into its view model;
 * each time it becomes visible, it scrolls results to the top and moves focus to the last-name
 * box.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmelor.CustomerFiles
{
    /// <summary>
    /// Interaction logic for SearchCustomerFilesView.xaml
    /// </summary>
    public partial class SearchCustomerFilesView : UserControl
    {
        public SearchCustomerFilesView()
        {
            InitializeComponent();
        }

        private void SearchRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            ISearchCustomerFilesViewModel viewModel =
                this.DataContext as ISearchCustomerFilesViewModel;

            if(viewModel != null)
            {
                // IsChecked is a nullable bool, so an indeterminate (null) state counts as false.
                viewModel.CustomerNameSearchMode = CustomerSearchRadioButton.IsChecked == true;
            }
        }

        private void MoveScrollToTop()
        {
            // An empty list has no first item to scroll to.
            if(this.CustomerResultsListbox.Items.Count == 0)
            {
                return;
            }
            object firstItem = this.CustomerResultsListbox.Items[0];
            this.CustomerResultsListbox.ScrollIntoView(firstItem);
        }

        private void CustomerFilesGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // This also fires when the control is hidden; only showing it does any work.
            if(this.IsVisible == false)
            {
                return;
            }

            this.MoveScrollToTop();
            this.Focus();
            SetFocusHandler handler = new SetFocusHandler(this.SetFocusToAccountLastName);
            // Queued on the dispatcher, so the text box gets focus after the current event
            // finishes.
            this.Dispatcher.BeginInvoke(handler);
        }

        private void SetFocusToAccountLastName()
        {
            this.AccountLastNameTextBox.Focus();
        }
        
        private delegate void SetFocusHandler();
    }
}
