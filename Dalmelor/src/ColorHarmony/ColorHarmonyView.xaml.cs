/*
 * Code-behind for the color harmony user control, which only loads its XAML layout.
 */
using System.Windows.Controls;
using ColorLibWrapper.ColorSpace;
using log4net;

namespace Dalmelor.ColorHarmony
{
    public partial class ColorHarmonyView : UserControl
    {
        public ColorHarmonyView()
        {
            InitializeComponent();
        }
    }
}
