/*
 * Code-behind for the manual activation view; it only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ActivationLauncher.ManualActivation {
    public partial class ManualActivationView : UserControl {
        public ManualActivationView() {
            InitializeComponent();
        }
    }
}
