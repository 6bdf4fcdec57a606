/*
 * Answers the installed-options screen's licensing questions by forwarding them to the activation
 * status, and launches the external activation tool. It listens to the navigation model and raises
 * Reload whenever the navigation mode changes. This lets the view model check again whether the
 * update-license action should be visible. The CBO number and current culture passed to the
 * launcher come from the Raima DAO and the settings wrapper.
 */
using RaimaNet.Dao;
using Activation;
using SoldaTix.Utility;
using Dalmelor.Navigation;
using Dalmelor.Properties;

namespace Dalmelor.Housekeeping.About.InstalledOptions
{
    public class InstalledOptionsModel : IInstalledOptionsModel
    {
        public event GenericEventHandler Reload;

        private readonly IActivationStatus _activationStatus;
        private readonly INavigationModel _navigationModel;
        private readonly ActivationLauncherModel _activationLauncherModel;
        private readonly Activation.ActivationChangedNotifier _activationChangedNotifier;
        private readonly IRaimaDao _raimaDao;
        private readonly ISettingsWrapper _settingsWrapper;

        public InstalledOptionsModel(IActivationStatus activationStatus, INavigationModel navigationModel
            , ActivationLauncherModel activationLauncherModel, Activation.ActivationChangedNotifier activationChangedNotifier, IRaimaDao raimaDao, ISettingsWrapper settingsWrapper)
        {
            _activationStatus = activationStatus;
            _navigationModel = navigationModel;
            _activationLauncherModel = activationLauncherModel;
            _activationChangedNotifier = activationChangedNotifier;
            _raimaDao = raimaDao;
            _settingsWrapper = settingsWrapper;
            // Because the subscription happens here, Reload can fire as soon as the model exists,
            // on every mode change, whatever the new mode is.
            _navigationModel.CurrentModeChanged += OnCurrentModeChanged;
        }

        /// <summary>
        /// Convenience constructor that builds its own ActivationLauncherModel and delegates to the
        /// main constructor.
        /// </summary>
        public InstalledOptionsModel(IActivationStatus activationStatus, INavigationModel navigationModel, Activation.ActivationChangedNotifier activationChangedNotifier, IRaimaDao raimaDao, ISettingsWrapper settingsWrapper) : this(activationStatus, navigationModel, new ActivationLauncherModel(), activationChangedNotifier, raimaDao, settingsWrapper)
        {
            //Empty
        }

        public EInstalledPackageLevel GetInstalledPackageLevel()
        {
            return _activationStatus.GetInstalledPackageLevel();
        }

        public bool IsSoftwareActivated()
        {
            return _activationStatus.IsWombatLicensed();
        }

        public bool IsCompetitiveInstrumentOptionsPurchased()
        {
            return _activationStatus.IsCompetitiveInstrumentsOptionEnabled();
        }

        public bool IsCapsureConnectionOptionsPurchased()
        {
            return _activationStatus.IsCapsureConnectionOptionEnabled();
        }

        public bool IsUpdateLicenseVisible()
        {
            return _navigationModel.CurrentMode == ENavigationMode.Housekeeping;
        }

        public void LaunchActivation()
        {
            // The CBO number is passed as its plain ToString value, without the dash formatting
            // used on the About screen.
            _activationLauncherModel.LaunchActivationLauncher(ActivationStatus.WombatProductCode, Strings.ProductName, _raimaDao.CboNumber.ToString(), _settingsWrapper.CurrentCulture);
            // Runs only after the launcher call returns without throwing. If that call throws, the
            // exception reaches the caller and no activation change is announced.
            _activationChangedNotifier.OnActivationChanged();
        }

        private void OnCurrentModeChanged(ENavigationMode arg)
        {
            GenericEventHandlerHelper.FireEvent(Reload);
        }
    }
}
