using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;

namespace Dalmelor.Housekeeping 
{
    public partial class ColorCollectionSetupView : UserControl
    {
        /// <summary>
        /// Both ListViews' Items collections are watched, so any change to either list, not just a
        /// drag and drop, writes the whole list back to the view model.
        /// </summary>
        public ColorCollectionSetupView()
        {
            InitializeComponent();
            ((INotifyCollectionChanged)DisabledColorCollectionListView.Items).CollectionChanged += OnDisabledListChanged;
            ((INotifyCollectionChanged)EnabledColorCollectionListView.Items).CollectionChanged += OnEnabledListChanged;
        }

        //fires when items have been dragged and dropped in the enabled list
        void OnEnabledListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Nothing is saved until DataContext is a ColorCollectionSetupViewModel; changes made
            // before the binding is set are ignored.
            var viewModel = DataContext as ColorCollectionSetupViewModel;
            if (viewModel != null)
            {
                viewModel.SaveLists(EnabledColorCollectionListView.Items, true);
            }
        }

        //fires when items have been dragged and dropped in the disabled list
        void OnDisabledListChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var viewModel = DataContext as ColorCollectionSetupViewModel;
            if (viewModel != null)
            {
                viewModel.SaveLists(DisabledColorCollectionListView.Items, false);
            }
        }

        //fires when column header is clicked, for sorting column property
        void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            var headerClicked = e.OriginalSource as GridViewColumnHeader;
            // The padding header fills the space right of the last column and has no Column, so
            // clicking it must not sort.
            if (headerClicked != null && headerClicked.Role != GridViewColumnHeaderRole.Padding)
            {
                // The header text, "Name" or "Number", is the sort key the view model matches on.
                var columnBinding = headerClicked.Column.Header as string;
                var listView = (ListView)sender;
                // The ListView's x:Name tells the view model which list to sort, so renaming
                // either ListView changes which branch SortLists takes.
                Sort(listView.Name, columnBinding);
            }
        }

        //calls the sort method in the viewmodel
        void Sort(string listName, string sortBy)
        {
            var viewModel = DataContext as ColorCollectionSetupViewModel;
            if (viewModel != null)
            {
                viewModel.SortLists(listName, sortBy);
            }
        }
    }
}
