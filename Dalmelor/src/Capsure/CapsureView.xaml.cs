/*
 * Code-behind for the Capsure window, which is owned by the main window. Pressing the left mouse
 * button drags the window, and when a list box's selection changes, the selected item is scrolled
 * into view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using SoldaTix.MVVM;

namespace Dalmelor.Capsure 
{
    /// <summary>
    /// Interaction logic for CapsureView.xaml
    /// </summary>
    public partial class CapsureView : IWindow 
    {
       
        public CapsureView()
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void BringSelectionIntoView(object sender, SelectionChangedEventArgs e)
        {
            var selector = sender as Selector;
            // Selectors other than ListBox are ignored.
            if (selector is ListBox)
                ((ListBox)selector).ScrollIntoView(selector.SelectedItem);
        }
    }
}
