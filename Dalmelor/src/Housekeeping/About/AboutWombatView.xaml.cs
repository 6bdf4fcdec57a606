/*
 * Code-behind for the About window, which is owned by the main window and sized 4 pixels smaller
 * in each direction.
 */
using System.Windows;

namespace Dalmelor.Housekeeping.About
{
    public partial class AboutWombatView
    {
        public AboutWombatView()
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
            // An owner of 1024 by 768 gives 1020 by 764.
            Width = Owner.ActualWidth - 4;
            Height = Owner.ActualHeight - 4;
        }

        public AboutWombatView(bool isKioskMode)
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
            // Kiosk mode opens the window maximized.
            WindowState = isKioskMode ? WindowState.Maximized : WindowState.Normal;
            Width = Owner.ActualWidth - 4;
            Height = Owner.ActualHeight - 4;
        }

    }
}
