/*
 * Shows the license status dialog modally and confirms a successful activation afterwards. One
 * view model is built in the constructor and reused for every launch. Each Launch creates a fresh
 * window sized for kiosk mode, refreshes the view model, blocks until the window closes, and shows
 * the message only when the view model reports success.
 */
using System.Windows;
using Activation;
using SoldaTix;
using Properties = Dalmelor.Properties;

namespace Dalmelor.Activation
{
    public class LicenseStatusLauncher
    {
        private readonly IMessageShower _shower;
        private readonly LicenseStatusViewModel _licenseStatusViewModel;
        private readonly ISettingsWrapper _settingsWrapper;

        public LicenseStatusLauncher(IActivationStatus activationStatus, IMessageShower shower, RaimaNet.Dao.IRaimaDao raimaDao, ISettingsWrapper settingsWrapper)
        {
            _shower = shower;
            _settingsWrapper = settingsWrapper;
            _licenseStatusViewModel = new LicenseStatusViewModel(new LicenseStatusModel(activationStatus, raimaDao, settingsWrapper), shower);
        }

        protected LicenseStatusLauncher()
        {
        }

        public virtual void Launch()
        {
            var licenseStatusView = new LicenseStatusView(_settingsWrapper.KioskMode) {DataContext = _licenseStatusViewModel};
            // Resets Success and the instruction text, so a success from an earlier launch cannot
            // trigger the message again.
            _licenseStatusViewModel.InitView();
            licenseStatusView.ShowDialog();

            if (_licenseStatusViewModel.Success)
                _shower.ShowMessage(Properties.Strings.ActivationSuccessful, Properties.Strings.YourCopyIsNowLicensed);
        }
    }
}
