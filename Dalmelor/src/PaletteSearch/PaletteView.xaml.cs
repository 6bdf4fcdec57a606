using System.Windows.Controls;

namespace Dalmelor.PaletteSearch
{
    /// <summary>
    /// Interaction logic for PaletteView.xaml
    /// </summary>
    public partial class PaletteView : UserControl
    {
        public PaletteView()
        {
            InitializeComponent();
        }
    }
}
