using System.Windows;
using System.Windows.Controls;

namespace AutoUpdates
{
    /// <summary>
    /// Interaction logic for LastUpdateListView.xaml
    /// </summary>
    public partial class LastUpdateListView
    {
        public LastUpdateListView()
        {
            // Only loads the XAML; it has no update button, only close.
            InitializeComponent();
        }
    }
}
