/*
 * Code-behind for the update configuration user control; the constructor only loads the
 * XAML-defined layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace Dalmelor.Housekeeping.Configuration
{
    /// <summary>
    /// Interaction logic for UpdateConfigurationView.xaml
    /// </summary>
    public partial class UpdateConfigurationView : UserControl
    {
        public UpdateConfigurationView()
        {
            InitializeComponent();
        }
    }
}
