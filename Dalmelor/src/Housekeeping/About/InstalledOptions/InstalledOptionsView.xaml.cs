/*
 * Code-behind for the installed-options view; it only loads the XAML-defined content and has no
 * logic of its own.
 */
using System.Windows.Controls;

namespace Dalmelor.Housekeeping.About.InstalledOptions
{
    /// <summary>
    /// Interaction logic for InstalledOptionsView.xaml
    /// </summary>
    public partial class InstalledOptionsView : UserControl
    {
        public InstalledOptionsView()
        {
            InitializeComponent();
        }
    }
}
