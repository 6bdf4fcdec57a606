/*
 * Code-behind for a XAML view that only builds its declared layout.
 */
namespace Dalmelor.ManualEntry
{
    public partial class CustomItemsView
    {
        public CustomItemsView()
        {
            InitializeComponent();
        }
    }
}
