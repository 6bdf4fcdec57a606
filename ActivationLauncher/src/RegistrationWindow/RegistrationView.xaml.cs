using System.Windows;
using ActivationLauncher.Properties;

namespace ActivationLauncher.RegistrationWindow {
    /// <summary>
    /// Edits the registration details. OK saves them only when IsOKToSave allows it; the
    /// "do not ask again" box is shown only when settings are given, and hides the reminder.
    /// </summary>
    public partial class RegistrationView : Window {
        private readonly IUserRegistrationInfo _userRegistrationInfo;
        private readonly ISettingsWrapper _settingsWrapper;

        public RegistrationView(IUserRegistrationInfo userRegistrationInfo, ISettingsWrapper settingsWrapper) {
            InitializeComponent();
            _userRegistrationInfo = userRegistrationInfo;
            _settingsWrapper = settingsWrapper;
            DataContext = userRegistrationInfo;
            HideReminderCheckBox.Visibility = settingsWrapper == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void OkClick(object sender, RoutedEventArgs e) {
            if (!_userRegistrationInfo.IsOKToSave) {
                MessageBox.Show(this, Strings.RequiredFieldsMissing);
                return;
            }
            _userRegistrationInfo.Save();
            if (_settingsWrapper != null) {
                _settingsWrapper.HideRegisterReminder = HideReminderCheckBox.IsChecked == true;
            }
            DialogResult = true;
        }
    }
}
