/*
 * A TextBox that selects all its text whenever it gets keyboard focus or is double-clicked, and
 * turns the first click into an unfocused box into a plain focus so that the selection survives.
 */
#region Using

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

#endregion

namespace SoldaTix
{
    public class ClickSelectTextBox : TextBox
    {
        public ClickSelectTextBox()
        {
            // The final true subscribes even to events already marked handled, so these handlers
            // still run when the base TextBox handles them first.
            AddHandler(PreviewMouseLeftButtonDownEvent,
                       new MouseButtonEventHandler(SelectivelyIgnoreMouseButton), true);
            AddHandler(GotKeyboardFocusEvent, new RoutedEventHandler(SelectAllText), true);
            AddHandler(MouseDoubleClickEvent, new RoutedEventHandler(SelectAllText), true);
        }

        private static void SelectivelyIgnoreMouseButton(object sender, MouseButtonEventArgs e)
        {
            // Find the TextBox
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (TextBox) parent;
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // If the text box is not yet focused, give it the focus and
                    // stop further processing of this click event.
                    textBox.Focus();
                    // Handling the click keeps the base TextBox from placing the caret, which
                    // would clear the selection just made on focus.
                    e.Handled = true;
                }
            }
        }

        private static void SelectAllText(object sender, RoutedEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
                textBox.SelectAll();
        }
    }
}
