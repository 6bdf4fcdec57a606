/*
 * Declares what the activation windows need from one product's activation: codes to show, two web
 * service paths that take the same codes, customer details and driver manager, and a manual path
 * that needs only a license key.
 */
using InstrumentDrivers;

namespace ActivationLauncher {
    /// <summary>
    /// Activation and registration of one product, as the activation windows use it.
    /// </summary>
    public interface IActivationModel {
        string ProductName { get; }
        string GetProductCode();
        string GetRegistrationCode();
        string GetCBONumber();
        /// <summary>
        /// Activation and registration share one parameter list, so a caller can collect the inputs
        /// once and pass them to either call.
        /// </summary>
        void ActivateUsingWebService(string productCode, string registrationCode, string auiNumber, IUserRegistrationInfo userRegistrationInfo, IInstrumentDriverManager instrumentDriverManager);
        void RegisterUsingWebService(string productCode, string registrationCode, string auiNumber, IUserRegistrationInfo userRegistrationInfo, IInstrumentDriverManager instrumentDriverManager);
        void ActivateManually(string licenseKey);
        void LaunchRegisterOnlineUrl();
        string GetProductCodeNoVersion();
        int GetAUIProductVersion();
    }
}
