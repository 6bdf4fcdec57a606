namespace ActivationLauncher.RegistrationWindow {
    /// <summary>
    /// Shows the registration window over the main window, filled with the saved details; the
    /// window saves them when confirmed.
    /// </summary>
    public class RegistrationLauncher : IRegistrationLauncher {
        public IUserRegistrationInfo ShowRegistrationDialog(out bool isCanceled) {
            return Show(true, out isCanceled);
        }

        public IUserRegistrationInfo ShowRegistrationDialogOnly(out bool isCanceled) {
            return Show(false, out isCanceled);
        }

        private static IUserRegistrationInfo Show(bool offerHideReminder, out bool isCanceled) {
            var userRegistrationInfo = UserRegistrationInfo.Load();
            var window = new RegistrationView(userRegistrationInfo, offerHideReminder ? new SettingsWrapper() : null) {
                Owner = MainWindow.Instance
            };
            isCanceled = window.ShowDialog() != true;
            return userRegistrationInfo;
        }
    }
}
