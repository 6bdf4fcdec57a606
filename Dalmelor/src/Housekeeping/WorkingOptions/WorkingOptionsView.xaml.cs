/*
 * Code-behind for the working-options view; it only loads the XAML-defined content and holds no
 * logic.
 */
using System.Windows.Controls;

namespace Dalmelor.Housekeeping.WorkingOptions
{
    /// <summary>
    /// Interaction logic for WorkingOptionsView.xaml
    /// </summary>
    public partial class WorkingOptionsView : UserControl
    {
        public WorkingOptionsView()
        {
            InitializeComponent();
        }
    }
}
