/*
 * Code-behind for the window that lists samples stored on a portable device.
 */
using System.Windows;

namespace Dalmelor.Expert.Measurement
{
    public partial class PortableSamplesListWindow : Window
    {
        public PortableSamplesListWindow()
        {
            this.InitializeComponent();
        }
    }
}
