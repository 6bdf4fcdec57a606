using System.Windows.Controls;
using System.Windows.Interactivity;
using Dalmelor.Properties;

namespace Dalmelor.UIUtils
{
    /// <summary>
    /// Since we receive barcode insert from the scanner, we need to strip out the '?' characters that are used 
    /// to identify the barcode.  We need to retain them if the settings say we are not scanning barcodes.
    /// </summary>
    public class BarcodeTextBehavior : Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.TextChanged += TextChanged;
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            // Text shorter than three characters cannot be a marker pair around content and is
            // left alone.
            if (AssociatedObject.Text.Length < 3)
            {
                return;
            }

            // Only text both starting and ending with '?' counts as scanner input, and only while
            // scanning is enabled.
            if ((AssociatedObject.Text.StartsWith("?") && AssociatedObject.Text.EndsWith("?")) &&
                (Settings.Default.ENABLE_BARCODE_SCANNING))
            {
                // Removes every '?', including any inside the code. Setting Text fires TextChanged
                // again, but the result no longer has both markers, so it stops there.
                AssociatedObject.Text = AssociatedObject.Text.Replace("?", "");
            }
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unsubscribing keeps the TextBox from holding this behavior after it is detached.
            AssociatedObject.TextChanged -= TextChanged;
        }
    }
}
