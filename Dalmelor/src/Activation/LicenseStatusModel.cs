/*
 * Answers the license status dialog's questions from the activation status and starts the external
 * activation flow. Trial availability comes from the remaining trial days, activation from the
 * licensed check, and the instruction text is chosen from the same trial days.
 */
using Dalmelor.Properties;
using SoldaTix;
using log4net;
using Properties = Dalmelor.Properties;

namespace Dalmelor.Activation
{
    public class LicenseStatusModel : ILicenseStatusModel
    {
        private readonly global::Activation.IActivationStatus _activationStatus;
        private readonly global::Activation.ActivationLauncherModel _activationLauncherModel;
        private readonly RaimaNet.Dao.IRaimaDao _raimaDao;
        private readonly ISettingsWrapper _settingsWrapper;

        public LicenseStatusModel(global::Activation.IActivationStatus activationStatus, global::Activation.ActivationLauncherModel activationLauncherModel, RaimaNet.Dao.IRaimaDao raimaDao, ISettingsWrapper settingsWrapper)
        {
            _activationStatus = activationStatus;
            _activationLauncherModel = activationLauncherModel;
            _raimaDao = raimaDao;
            _settingsWrapper = settingsWrapper;
        }

        /// <summary>
        /// Creates its own ActivationLauncherModel; the four-argument constructor lets a caller
        /// supply one instead.
        /// </summary>
        public LicenseStatusModel(global::Activation.IActivationStatus activationStatus, RaimaNet.Dao.IRaimaDao raimaDao, ISettingsWrapper settingsWrapper) : this(activationStatus, new global::Activation.ActivationLauncherModel(), raimaDao, settingsWrapper)
        {
        }

        public string GetInstructions()
        {
            // With 5 days left, the 5 is formatted into the trial text; at 0 or below, the expired
            // text is returned.
            if (IsTrialAvailable())
                return string.Format(Properties.Strings.TrialRemainingInstructions, _activationStatus.GetTrialDaysRemaining());

            return Properties.Strings.LicenseExpiredInstructions;
        }

        public bool IsTrialAvailable()
        {
            // Strictly greater than zero, so a count of 0 or a negative count means no trial.
            return (_activationStatus.GetTrialDaysRemaining() > 0);
        }

        public bool IsActivated()
        {
            return _activationStatus.IsWombatLicensed();
        }

        public void LaunchActivation()
        {
            // Passes the product code, the product name, the database's CboNumber as text and the
            // current culture; exceptions are not caught here and reach the caller.
            _activationLauncherModel.LaunchActivationLauncher(global::Activation.ActivationStatus.WombatProductCode, Properties.Strings.ProductName, _raimaDao.CboNumber.ToString(), _settingsWrapper.CurrentCulture);
        }
    }
}
