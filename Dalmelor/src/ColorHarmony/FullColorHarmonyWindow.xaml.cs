/*
 * Code-behind for the full harmony window. It is owned by MainWindow.Instance and dragged through
 * DragMove, and construction sets IgnoreVisibleChangedWhenInitializingWindow on the embedded
 * MeasureColorView.
 */
using System.Windows;
using System.Windows.Input;

namespace Dalmelor.ColorHarmony
{
    /// <summary>
    /// Interaction logic for FullColorHarmonyWindow.xaml
    /// </summary>
    public partial class FullColorHarmonyWindow
    {
        public FullColorHarmonyWindow()
        {
            InitializeComponent();
            Owner = MainWindow.Instance;

            this.ColorHarmonyView.MeasureColorView.IgnoreVisibleChangedWhenInitializingWindow = true;
        }

        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
