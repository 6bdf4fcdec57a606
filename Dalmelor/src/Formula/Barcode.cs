using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Dalmelor.Formula
{
    /// <summary>
    /// Shows the base barcode of the displayed formula (the view model's BarcodeNumber).
    /// </summary>
    public class Barcode : UserControl
    {
        public Barcode()
        {
            var barcodeText = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
            barcodeText.SetBinding(TextBlock.TextProperty, new Binding("BarcodeNumber"));
            Content = barcodeText;
        }
    }
}
