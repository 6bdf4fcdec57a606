/*
 * Backs the login dialog. It forwards the entered and stored housekeeping passwords to
 * LoginWindowModel, has the model check them, and reports failures through IMessageShower. A
 * single flag switches between password entry and password change. The visibility and button-text
 * properties are derived from that flag, so ChangeMode raises their change notifications.
 */
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MVVM;

namespace Dalmelor.Housekeeping
{
    class LoginWindowViewModel : ViewModelBase
    {
        readonly LoginWindowModel _model;
        bool _isPasswordChangeMode;
        bool _isExitWombatMode;
        readonly IMessageShower _messageBoxShower;

        public LoginWindowViewModel(LoginWindowModel model, IMessageShower messageBoxShower)
        {
            _model = model;
            _isPasswordChangeMode = false;
            _messageBoxShower = messageBoxShower;
        }

        public string HousekeepingPassword
        {
            get { return _model.HousekeepingPassword; }
            set { _model.HousekeepingPassword = value; }
        }

        public bool IsExitWombatMode
        {
            get { return _isExitWombatMode; }
            set 
            { 
                _isExitWombatMode = value;
                OnPropertyChanged("IsExitWombatMode");
            }
        }

        public string PromptText
        {
            get
            {
                if (IsExitWombatMode)
                {
                    return Strings.ExistWombatLoginMessage;
                }
                return Strings.HousekeepingLoginMessage;
            }
        }

        public string EnteredPassword
        {
            get { return _model.EnteredPassword; }
            set
            {
                _model.EnteredPassword = value;
                OnPropertyChanged("EnteredPassword");
            }
        }

        /// <summary>
        /// PasswordEntryVisibility and PasswordChangeVisibility are always opposites, so exactly
        /// one of the two forms is shown.
        /// </summary>
        public bool PasswordEntryVisibility
        {
            get { return !_isPasswordChangeMode; }
        }

        public bool PasswordChangeVisibility
        {
            get { return _isPasswordChangeMode; }
        }

        public bool IsPasswordChangeMode
        {
            get { return _isPasswordChangeMode; }
        }

        public bool IsEnteredPasswordValid()
        {
            if (!_model.IsEnteredPasswordValid())
            {
                _messageBoxShower.ShowMessage(Strings.PasswordInvalidTitle,
                        Strings.PasswordInvalidMessage);

                // The focus flags are driven false and then true, with a notification at each
                // step. Bindings therefore see a change even when a flag was already true, and the
                // password box gets focus again.
                IsPasswordFocused = false;
                OnPropertyChanged("IsPasswordFocused");

                IsUnlockButtonFocused = true;
                OnPropertyChanged("IsUnlockButtonFocused");
                IsUnlockButtonFocused = false;
                OnPropertyChanged("IsUnlockButtonFocused");

                //set focus on the password textbox
                IsPasswordFocused = true;
                OnPropertyChanged("IsPasswordFocused");
                return false;
            }
            return true;
        }

        public bool IsUnlockButtonFocused { get; set; }
        public bool IsPasswordFocused { get; set; }

        public bool ChangePassword(string oldPassword, string newPassword1, string newPassword2)
        {
            if (!_model.IsPasswordValid(oldPassword))
            {
                _messageBoxShower.ShowMessage(Strings.InvalidPassword, Strings.InvalidPasswordEntered);
                return false;
            }
            // The checks run in order: old password, then length, then match, so only the first
            // failure is reported. Both new entries need at least 3 characters. For example, "ab"
            // fails here, while "abc" with "abd" passes this check but fails the match below.
            if (string.IsNullOrEmpty(newPassword1) || string.IsNullOrEmpty(newPassword2) || newPassword1.Length < 3 || newPassword2.Length < 3)
            {
                _messageBoxShower.ShowMessage(Strings.PasswordChangeMessageBoxTitle, Strings.PasswordLengthTooShortMessasge);
                return false;
            }
            else if (!newPassword1.Equals(newPassword2))
            {
                _messageBoxShower.ShowMessage(Strings.PasswordChangeMessageBoxTitle, Strings.PasswordsDontMatchMessage);
                return false;
            }
            // The success message is shown before SaveNewPassword is called.
            _messageBoxShower.ShowMessage(Strings.PasswordChangeSuccessTitle, Strings.PasswordChangeSuccessMessage);
            _model.SaveNewPassword(newPassword1);
            return true;
        }

        /// <summary>
        /// Toggles rather than sets, so calling it twice returns to password entry.
        /// </summary>
        public void ChangeMode()
        {
            _isPasswordChangeMode = !_isPasswordChangeMode;
            OnPropertyChanged("PasswordEntryVisibility");
            OnPropertyChanged("PasswordChangeVisibility");
            OnPropertyChanged("ChangeText");
        }

        public string ChangeText
        {
            get
            {
                if (!_isPasswordChangeMode)
                {
                    return Strings.ChangePasswordButtonText1;
                }
                return Strings.ChangePasswordButtonText2;
            }
        }
    }
}
