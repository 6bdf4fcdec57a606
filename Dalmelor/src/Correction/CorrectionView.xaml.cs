/*
 * Code-behind for the correction user control, which only loads its XAML-defined components.
 */
using System.Windows.Controls;

namespace Dalmelor.Correction
{
    public partial class CorrectionView : UserControl
    {
        public CorrectionView()
        {
            InitializeComponent();
        }
    }
}
