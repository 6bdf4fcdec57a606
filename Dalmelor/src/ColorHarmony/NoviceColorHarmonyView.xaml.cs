/*
 * Code-behind for the novice harmony view; it only loads the XAML.
 */
#region Using

using System.Windows.Controls;

#endregion

namespace Dalmelor.ColorHarmony
{
    public partial class NoviceColorHarmonyView : UserControl
    {
        public NoviceColorHarmonyView()
        {
            InitializeComponent();
        }
    }
}
