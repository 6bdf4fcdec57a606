/*
 * Code-behind for a window owned by the main window that the user drags by pressing the left mouse
 * button.
 */
using System.Windows;
using System.Windows.Input;

namespace Dalmelor.Capsure
{
    public partial class AudioPlayer
    {
        public AudioPlayer()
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
