/*
 * Code-behind for the expert menu view; its constructor only loads the XAML-defined components,
 * with no further logic.
 */
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace Dalmelor.Expert.MenuActions
{
    /// <summary>
    /// Interaction logic for ExpertMenuView.xaml
    /// </summary>
    public partial class ExpertMenuView : UserControl
    {
        public ExpertMenuView()
        {
            InitializeComponent();
        }
    }
}
