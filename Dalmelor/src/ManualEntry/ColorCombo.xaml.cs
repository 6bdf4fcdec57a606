/*
 * Code-behind for a XAML control that only builds its declared layout.
 */
namespace Dalmelor.ManualEntry
{
    public partial class ColorCombo
    {
        public ColorCombo()
        {
            InitializeComponent();
        }
    }
}
