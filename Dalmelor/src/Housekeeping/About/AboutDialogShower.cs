/*
 * Builds the About window and shows it modally. ShowAboutDialog creates the view with the kiosk
 * flag read from settings. It then sets the about model as the window's data context, and the
 * installed-options model with the message shower as the data context of its nested
 * installed-options view.
 */
using Dalmelor.Housekeeping.About.InstalledOptions;
using Dalmelor.Properties;
using SoldaTix;

namespace Dalmelor.Housekeeping.About
{
    public class AboutDialogShower
    {
        #region Implementation

        private readonly IAboutWombatModel _aboutModel;
        private readonly IInstalledOptionsModel _installedOptionsModel;
        private readonly IMessageShower _shower;
        private readonly ISettingsWrapper _settingsWrapper;

        public AboutDialogShower(IAboutWombatModel aboutModel, IInstalledOptionsModel installedOptionsModel, IMessageShower shower, ISettingsWrapper settingsWrapper)
        {
            _aboutModel = aboutModel;
            _installedOptionsModel = installedOptionsModel;
            _shower = shower;
            _settingsWrapper = settingsWrapper;
        }

        /// <summary>
        /// Leaves every field null; ShowAboutDialog is virtual, so a subclass can replace it.
        /// </summary>
        protected AboutDialogShower()
        {
        }

        #endregion

        public virtual void ShowAboutDialog()
        {
            // The nested initializers assign into child views that already exist after the view's
            // constructor runs rather than creating new ones, so the window must be constructed
            // first.
            var dialog = new AboutWombatView(_settingsWrapper.KioskMode)
            {
                DataContext = new AboutWombatViewModel(_aboutModel),
                AboutWombatDetailsView =
                {
                    InstalledOptionsView =
                      {
                        DataContext = new InstalledOptions.InstalledOptionsViewModel(_installedOptionsModel, _shower)
                      }
                }
            };
            
            // Blocks until the user closes the window.
            dialog.ShowDialog();
        }
    }
}
