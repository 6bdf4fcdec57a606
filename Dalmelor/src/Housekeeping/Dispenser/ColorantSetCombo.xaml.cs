/*
 * Code-behind for a user control that only loads its XAML layout.
 */
namespace Dalmelor.Housekeeping.Dispenser
{
    using System.Windows.Controls;

    public partial class ColorantSetCombo : UserControl
    {
        public ColorantSetCombo()
        {
            InitializeComponent();
        }
    }
}
