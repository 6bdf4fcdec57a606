/*
 * Reads, checks and changes the housekeeping password kept in the settings wrapper. The password
 * typed into the login dialog is held in EnteredPassword, which starts as an empty string, and is
 * compared with the stored value. Every change to the stored password is saved to settings
 * straight away.
 */
using SoldaTix;

namespace Dalmelor.Housekeeping
{
    internal class LoginWindowModel
    {
        private ISettingsWrapper _settings;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="settings"></param>
        public LoginWindowModel(ISettingsWrapper settings)
        {
            _settings = settings;
            EnteredPassword = "";
        }

        /// <summary>
        /// Gets and sets the housekeeping password
        /// </summary>
        public string HousekeepingPassword
        {
            get { return _settings.HousekeepingPassword; }
            set 
            { 
                _settings.HousekeepingPassword = value;
                _settings.Save();
                
            }
        }

        /// <summary>
        /// Is password valid
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool IsPasswordValid(string password)
        {
            // Both sides must be non-null, so a null argument or a missing stored password always
            // gives false.
            return password != null && _settings.HousekeepingPassword != null && _settings.HousekeepingPassword.Equals(password);
        }

        /// <summary>
        /// Is password valid
        /// </summary>
        /// <returns></returns>
        public bool IsEnteredPasswordValid()
        {
            // EnteredPassword is the receiver here, so it must not be null; a null stored password
            // gives false.
            return EnteredPassword.Equals(_settings.HousekeepingPassword);
        }

        /// <summary>
        /// Gets and sets the Entered Password
        /// </summary>
        public string EnteredPassword { get; set; }

        /// <summary>
        /// Save the new password
        /// </summary>
        public void SaveNewPassword(string newPassword)
        {
            // EnteredPassword is updated too, so IsEnteredPasswordValid returns true right after a
            // password change.
            EnteredPassword = newPassword;
            _settings.HousekeepingPassword = newPassword;
            _settings.Save();
        }

    }
}
