/*
 * Opens the housekeeping login dialog and reports whether the password typed into it matches the
 * stored one. Login builds a fresh view, model and view model on every call. DialogVisible is true
 * only while the dialog is up. The login counts as successful only when the dialog closes with a
 * true result and LoginWindowModel confirms the entered password.
 */
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping
{
    public class LoginLauncher
    {
        private readonly ISettingsWrapper _settings;
        private readonly IMessageShower _messageShower;

        public LoginLauncher(ISettingsWrapper settings, IMessageShower messageShower)
        {
            _settings = settings;
            _messageShower = messageShower;
        }

        /// <summary>
        /// Leaves both fields null, and the base Login reads _settings, so this constructor suits
        /// only subclasses that override Login.
        /// </summary>
        protected LoginLauncher()
        {
        }

        public bool DialogVisible { get; private set; }

        public virtual bool Login(bool exitMode = false)
        {
            bool loginSuccessful;
            DialogVisible = true;

            try
            {
                LoginWindowView loginView = new LoginWindowView(_settings.KioskMode);
                LoginWindowModel loginWindowModel = new LoginWindowModel(_settings);
                LoginWindowViewModel loginWindowViewModel = new LoginWindowViewModel(loginWindowModel, _messageShower) { IsExitWombatMode = exitMode };

                loginView.DataContext = loginWindowViewModel;

                bool? retVal = loginView.ShowDialog();

                if (retVal.HasValue && retVal.Value)
                {
                    DialogVisible = false;
                    loginSuccessful = loginWindowModel.IsEnteredPasswordValid();
                }
                else
                {
                    loginSuccessful = false;
                }
            }
            finally
            {
                DialogVisible = false;
            }

            return loginSuccessful;
        }
    }
}
