using System.Windows.Controls;

namespace Dalmelor.Housekeeping
{
    /// <summary>
    /// The colour-match setup page of Housekeeping; bindings come from the assigned DataContext.
    /// </summary>
    public partial class ColorMatchSetupView : UserControl
    {
        public ColorMatchSetupView()
        {
            InitializeComponent();
        }
    }
}
