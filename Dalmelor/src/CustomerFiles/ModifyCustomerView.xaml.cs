/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Dalmelor.CustomerFiles
{
    /// <summary>
    /// Interaction logic for ModifyCustomerView.xaml
    /// </summary>
    public partial class ModifyCustomerView : UserControl
    {
        public ModifyCustomerView()
        {
            InitializeComponent();
        }
    }
}
