/*
 * Window for manual formula entry that takes the main application window as its owner and opens 4
 * units narrower and shorter than it.
 */
using System.Windows;
using System.Windows.Controls;
using Dalmelor.Properties;

namespace Dalmelor.Expert.ManualEntry
{
    public partial class ManualEntryExpertView : Window
    {
        private const double STARTUP_DIMENSION_DECREMENT = 4d;

        public ManualEntryExpertView()
        {
            InitializeComponent();

            Owner = MainWindow.Instance;
            Width = Owner.ActualWidth - STARTUP_DIMENSION_DECREMENT;
            Height = Owner.ActualHeight - STARTUP_DIMENSION_DECREMENT;
        }
    }
}
