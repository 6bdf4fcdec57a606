using System.Windows;
using System.Windows.Controls;

namespace AutoUpdates
{
    /// <summary>
    /// Interaction logic for AutoUpdateView.xaml
    /// </summary>
    public partial class AutoUpdateView 
    {
        /// <summary>
        /// Only loads the XAML; the window declares no content of its own.
        /// </summary>
        public AutoUpdateView()
        {
            InitializeComponent();
        }
    }
}
