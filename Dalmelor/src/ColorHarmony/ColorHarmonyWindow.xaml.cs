/*
 * Code-behind for a harmony window owned by MainWindow.Instance; a left-button press on the hooked
 * element drags the whole window through DragMove.
 */
using System.Windows;
using System.Windows.Input;

namespace Dalmelor.ColorHarmony
{
    /// <summary>
    /// Interaction logic for ColorHarmonyWindow.xaml
    /// </summary>
    public partial class ColorHarmonyWindow
    {
        public ColorHarmonyWindow()
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
