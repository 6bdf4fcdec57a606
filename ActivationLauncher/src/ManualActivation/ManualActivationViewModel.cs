using System;
using System.Windows.Input;
using log4net;
using SoldaTix;
using SoldaTix.MVVM;

namespace ActivationLauncher.ManualActivation {
    /// <summary>
    /// Manual activation: shows the product and registration codes the user needs to get a
    /// licence key elsewhere (the registration page opens in the browser), and activates with the
    /// key typed in. A refused key is shown as an error and the window stays open.
    /// </summary>
    public class ManualActivationViewModel : ViewModelBase {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ManualActivationViewModel));
        private readonly IActivationModel _model;
        private readonly IMessageShower _shower;
        private ICommand _activateCommand;
        private ICommand _registerOnlineCommand;

        public ManualActivationViewModel(IActivationModel model, IMessageShower shower) {
            _model = model;
            _shower = shower;
            ProductCode = model.GetProductCode();
            RegistrationCode = model.GetRegistrationCode();
        }

        public string ProductCode { get; private set; }

        public string RegistrationCode { get; private set; }

        public string LicenseKey { get; set; }

        public ICommand ActivateCommand {
            get { return _activateCommand ?? (_activateCommand = new RelayCommand(param => Activate())); }
        }

        public ICommand RegisterOnlineCommand {
            get { return _registerOnlineCommand ?? (_registerOnlineCommand = new RelayCommand(param => _model.LaunchRegisterOnlineUrl())); }
        }

        private void Activate() {
            try {
                _model.ActivateManually(LicenseKey);
                FireRequestClose();
            }
            catch (Exception ex) {
                Log.Error("Manual activation failed " + ex.Message, ex);
                _shower.ShowError(ex.Message);
            }
        }
    }
}
