using System.Windows.Controls;

namespace Dalmelor.Novice
{
    /// <summary>
    /// Interaction logic for NoviceView.xaml
    /// </summary>
    public partial class NoviceView
    {
        /// <summary>
        /// All layout is in the XAML.
        /// </summary>
        public NoviceView()
        {
            InitializeComponent();
        }
    }
}
