/*
 * Code-behind for the color search panel that passes user input to the view model and keeps the
 * result list in order. Pressing Return in the search box or clicking the search button runs the
 * view model's search and then asks it to resort FilteredColorCollectionItemList. The sort radio
 * buttons ask for a resort alone. Selecting a result by mouse-up or Return notifies the view
 * model, and visibility changes either re-focus the search box or scroll listBox1 back to the top.
 */
namespace Dalmelor.Novice
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using LookupColor;
    using SoldaTix.MVVM;
    using Sorting;

    /// <summary>
    /// Interaction logic for SearchColorView.xaml
    /// </summary>
    public partial class SearchColorView
    {
        public SearchColorView()
        {
            InitializeComponent();
        }

        public void SetSearchTextBoxFocus()
        {
            searchTextBox.Focus();
        }

        private void SearchTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            var vm = DataContext as ISearchColorViewModel;
            if (vm == null) return;

            // The text is copied into SearchFilter before OnSearch so the search uses exactly what
            // was typed; the button path below skips this step and searches with whatever
            // SearchFilter already holds.
            vm.SearchFilter = searchTextBox.Text;
            vm.OnSearch();
            vm.OnColorListResort(FilteredColorCollectionItemList);
        }

        private void FilteredColorCollectionItemListMouseUp(object sender, MouseButtonEventArgs e)
        {
            SelectColor();
        }

        private void SelectColor()
        {
            var vm = DataContext as ISearchColorViewModel;
            if (vm != null)
            {
                vm.OnSelectedColorItemChanged();
            }            
        }

        private void FilteredColorCollectionItemListKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                SelectColor();
            }              
        }

        /// <summary>
        /// Runs on every visibility change, hiding included; selecting all the text lets the next
        /// thing typed replace the previous search.
        /// </summary>
        private void SearchTextBoxIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            searchTextBox.SelectAll();
            searchTextBox.Focus();
        }

        private void SortNameRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as IViewModelWithSort;
            if (vm == null) return;

            // Unlike the other sort handlers, this one asks for a resort only when the list has
            // items.
            if (FilteredColorCollectionItemList.HasItems)
            {
                vm.OnColorListResort(FilteredColorCollectionItemList);
            }
        }

        private void SortNumberRadioButtonChecked(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as IViewModelWithSort;
            if (vm == null) return;

            vm.OnColorListResort(FilteredColorCollectionItemList);
        }

        private void SortColorCollectionChecked(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as IViewModelWithSort;
            if (vm == null) return;

            vm.OnColorListResort(FilteredColorCollectionItemList);
        }

        private void SearchButtonClick(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as ISearchColorViewModel;
            if (vm == null) return;

            vm.OnSearch();
            vm.OnColorListResort(FilteredColorCollectionItemList);
        }

        private void ListBox1IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ScrollToTop();
        }

        private void ScrollToTop()
       {
            var scrollviewer = FindVisualChild<ScrollViewer>(listBox1);

            if (scrollviewer != null)
           {
                scrollviewer.ScrollToHome();
           }
        }

        /// <summary>
        /// Searches obj's visual descendants depth-first, not including obj itself, and returns the
        /// first T found in child order, or null when there is none.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                    return (T)child;
                var childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }
    }
}
