/*
 * Makes one left click on an editable cell both start editing and flip the first CheckBox inside
 * it. A class handler registered once for DataGridCell climbs the visual tree to the nearest
 * DataGrid and hands the click on only when that grid is a CheckBoxCustomDataGrid. That grid then
 * selects the row, sets the current cell, begins the edit and toggles the box.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SoldaTix.Utility
{
    public class CheckBoxCustomDataGrid : DataGrid
    {
        static CheckBoxCustomDataGrid()
        {
            // Class handlers apply to every DataGridCell in the application and cannot be removed,
            // so one handler is registered for the type and routes each click to the owning grid.
            EventManager.RegisterClassHandler(typeof(DataGridCell), PreviewMouseLeftButtonDownEvent,
                new RoutedEventHandler(OnCellPreviewMouseLeftButtonDown));
        }

        public CheckBoxCustomDataGrid()
        {
        }

        private static void OnCellPreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            var parent = sender as DependencyObject;
            // Stops at the first DataGrid of any type, so a cell in a plain grid nested inside
            // this one is left to that plain grid.
            while (parent != null && !(parent is DataGrid))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            var grid = parent as CheckBoxCustomDataGrid;
            if (grid != null)
            {
                grid.OnPreviewMouseLeftButtonDown(sender, e);
            }
        }

        private void OnPreviewMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            var dataGridCell = sender as DataGridCell;

            // Cells already being edited or marked read-only are left alone here.
            if (dataGridCell != null && !dataGridCell.IsEditing && !dataGridCell.IsReadOnly)
            {
                var dataGridRow = dataGridCell.Parent as DataGridRow;
                if (dataGridRow != null)
                {
                    this.SelectedIndex = dataGridRow.GetIndex();
                    
                }
                this.CurrentCell = new DataGridCellInfo(dataGridCell);
                BeginEdit(e);

                var childOfType = FindVisualChild<CheckBox>(dataGridCell);
                if (childOfType != null)
                {
                    var checkBox = childOfType;
                    checkBox.Focus();
                    // A three-state box whose value is null stays null, since negating a null
                    // bool? yields null.
                    checkBox.IsChecked = !checkBox.IsChecked;                                        
                }

            }
        }

        /// <summary>
        /// Depth-first search that tests each child before its descendants and returns the first
        /// match, or null when the subtree has none.
        /// </summary>
        public static TChild FindVisualChild<TChild>(DependencyObject obj)
            where TChild : DependencyObject

        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is TChild)
                {
                    return (TChild)child;
                }

                var childOfChild = FindVisualChild<TChild>(child);
                if (childOfChild != null)
                {
                    return childOfChild;
                }
            }
            return null;
        }

    }
}
