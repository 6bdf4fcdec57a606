using System.Windows.Controls;

namespace Dalmelor.FormulaResults
{
    /// <summary>
    /// Interaction logic for FormulaResultsView.xaml
    /// </summary>
    public partial class FormulaResultsView : UserControl
    {
        public FormulaResultsView()
        {
            InitializeComponent();
        }
    }
}
