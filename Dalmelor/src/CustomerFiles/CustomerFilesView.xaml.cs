/*
 * Code-behind for a view whose history list box lets the user drag its selected item out, and
 * keeps the selection scrolled into view when the view model re-sorts the list. A left press
 * records a start point, and the move handler measures the drag distance from it. The sort handler
 * is subscribed lazily on the first selection change. The view takes focus when it becomes
 * visible.
 */
namespace Dalmelor.CustomerFiles
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using SoldaTix.Utility;

    public partial class CustomerFilesView
    {
        public CustomerFilesView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Position of the last left press relative to the window root; the move handler compares
        /// against it.
        /// </summary>
        private Point _startPoint;

        private void CustomerFilesHistorylistBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _startPoint = e.GetPosition(null);
        }

        private void CustomerFilesHistorylistBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = _startPoint - mousePos;

            // A drag starts only while the left button is held and the pointer has moved past the
            // system drag distance on either axis, so ordinary clicks still select.
            if (e.LeftButton != MouseButtonState.Pressed ||
                (System.Math.Abs(diff.X) <= SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(diff.Y) <= SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }

            var syste = sender as Selector;
            if (syste != null && syste.SelectedItem != null)
            {
                // The drop target must query the payload by this same "formulaItem" format name.
                var data = new DataObject("formulaItem", syste.SelectedItem);
                DragDrop.DoDragDrop(CustomerFilesHistorylistBox, data, DragDropEffects.Move);
            }
        }

        public void OnSort()
        {
            // Runs on FormulaListSorted; with no selection nothing scrolls.
            var sel = CustomerFilesHistorylistBox.SelectedItem;
            if (sel != null)
            {
                CustomerFilesHistorylistBox.ScrollIntoView(sel);
            }
        }

        private bool _eventAdded;

        private void CustomerFilesHistorylistBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = this.DataContext as CustomerFilesViewModel;
            // Subscribes once, on the first selection change that finds a view model; a
            // DataContext replaced later is not re-subscribed.
            if (vm != null && !_eventAdded)
            {
                vm.FormulaListSorted += new GenericEventHandler(OnSort);
                _eventAdded = true;
            }
        }

        private void CustomerFilesGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus is taken only on becoming visible; hiding leaves focus unchanged.
            if (!IsVisible)
            {
                return;
            }
            Focus();
        }
    }
}
