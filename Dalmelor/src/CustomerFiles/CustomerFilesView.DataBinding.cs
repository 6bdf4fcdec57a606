/*
 * A radio button whose clicks never toggle it and whose checking raises no Checked event.
 */
namespace Dalmelor.CustomerFiles
{
    using System.Windows;
    using System.Windows.Controls;

    public class DataBoundRadioButton : RadioButton
    {
        protected override void OnChecked(RoutedEventArgs e)
        {
        }

        protected override void OnToggle()
        {
        }
    }
}
