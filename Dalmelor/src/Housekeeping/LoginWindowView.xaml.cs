/*
 * Code-behind for the housekeeping login dialog. It sizes the window to the main window, selects
 * the password text on focus, and passes entered passwords to the LoginWindowViewModel found in
 * DataContext. Setting DialogResult to true ends the dialog after a successful unlock or password
 * change.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Dalmelor.Housekeeping
{
    public partial class LoginWindowView
    {
        public LoginWindowView()
        {
            InitializeComponent();

            HKPasswordBox.GotFocus += PasswordBoxGotFocus;

            Owner = MainWindow.Instance;
            Width = Owner.ActualWidth;
            Height = Owner.ActualHeight;

            HKPasswordBox.Focus();
        }
        public LoginWindowView(Boolean isKioskMode)
        {
            InitializeComponent();

            HKPasswordBox.GotFocus += PasswordBoxGotFocus;

            Owner = MainWindow.Instance;
            // Kiosk mode maximizes the window, but the width and height are still copied from the
            // owner.
            WindowState = (isKioskMode) ? WindowState.Maximized : WindowState.Normal;
            Width = Owner.ActualWidth;
            Height = Owner.ActualHeight;

            HKPasswordBox.Focus();
        }

        void PasswordBoxGotFocus(Object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender != null)
            {
                // Selecting everything lets a new entry replace an earlier one instead of being
                // appended to it.
                HKPasswordBox.SelectAll();
            }
        }

        void UnlockHousekeepingBtn_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as LoginWindowViewModel;
            if (viewModel != null)
                viewModel.EnteredPassword = HKPasswordBox.Password;
            // DialogResult stays unset on a wrong password, so the dialog remains open after the
            // view model shows its error message.
            if (viewModel != null && viewModel.IsEnteredPasswordValid())
            {
                DialogResult = true;
            }
        }

        void ChangePasswordBtn_Click(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as LoginWindowViewModel;
            if (viewModel != null)
            {
                // The first click only switches to change mode. A later click submits the three
                // boxes, and a failed change leaves the dialog open.
                if (viewModel.IsPasswordChangeMode)
                {
                    if (viewModel.ChangePassword(OldPasswordBox.Password, NewPasswordBox1.Password, NewPasswordBox2.Password))
                    {
                        DialogResult = true;
                    }
                }
                else
                {
                    viewModel.ChangeMode();
                    OldPasswordBox.Focus();
                    // Making this the default button lets Enter submit the change form.
                    ChangePasswordBtn.IsDefault = true;
                }
            }
        }
    }
}
