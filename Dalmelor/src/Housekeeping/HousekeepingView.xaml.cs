/*
 * Code-behind for the housekeeping user control; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace Dalmelor.Housekeeping
{
    public partial class HousekeepingView : UserControl
    {
        public HousekeepingView()
        {
            InitializeComponent();
        }
    }
}
