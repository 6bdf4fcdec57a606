/*
 * Code-behind for the modal license status window. The window attaches to the main window, takes
 * its current size, and closes itself when a view model implementing IRequestCloseViewModel raises
 * RequestClose. The view model must be assigned as DataContext after construction so that the
 * handler can subscribe.
 */
using System;
using System.Windows;
using log4net;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.Activation
{
    /// <summary>
    /// Interaction logic for LicenseStatusView.xaml
    /// </summary>
    public partial class LicenseStatusView 
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(App));

        public LicenseStatusView()
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
            // Reads the owner's laid-out size, so the main window must already be shown; before
            // layout these values are zero.
            this.Width = Owner.ActualWidth;
            this.Height = Owner.ActualHeight;
            DataContextChanged += this.OnDataContextChanged;
        }

        public LicenseStatusView(bool isKioskMode)
        {
            InitializeComponent();
            Owner = MainWindow.Instance;
            // Kiosk mode maximizes the window; otherwise it stays normal at the owner's size.
            this.WindowState = isKioskMode ? WindowState.Maximized : WindowState.Normal;
            this.Width = Owner.ActualWidth;
            this.Height = Owner.ActualHeight;
            DataContextChanged += this.OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //register generic close event with view model
            if (e.NewValue is IRequestCloseViewModel)
            {
                ((IRequestCloseViewModel)e.NewValue).RequestClose += CloseWindow;
            }
        }

        private void CloseWindow()
        {
            try
            {
                // Failures while closing are logged as warnings and swallowed, so they never reach
                // the view model's command.
                Close();
            }
            catch (Exception e)
            {
                Log.Warn("Error while closing LicenseStatusView window", e);
            }
        }
    }
}
