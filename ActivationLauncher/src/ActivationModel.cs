/*
 * Drives activation and online registration for one product. It asks a web registration service
 * for a license key, hands that key to the native licensing wrapper, and turns the service's or
 * wrapper's result codes into exceptions with localized messages. Every web path goes through
 * RegisterProductAndGetLicenseKey, which takes its version from GetProductVersion. Local
 * activation results go through CheckForErrors. When the connected instrument is an MA_T6, the
 * instrument is then registered with the same service. Product code, name, CBO number and
 * application type are set at construction and never change.
 */
using System;
using System.Globalization;
using Activation;
using ActivationLauncher.Properties;
using log4net;
using SoldaTix;
using InstrumentDrivers;

namespace ActivationLauncher {
    public class ActivationModel : IActivationModel {
        private readonly ElevatedXdbmgrWrapper _softlocxWrapper;
        private readonly ProductRegistration _productRegistration;
        private readonly BrowserLauncher _browserLauncher;
        /// <summary>
        /// Product code used for local activation and for the registration-code lookup; the web
        /// calls may receive a different code from their caller.
        /// </summary>
        private readonly string _productCode;
        private readonly string _productName;
        /// <summary>
        /// Sent as the CBO number for product registration; instrument registration sends the
        /// instrument serial number in that slot instead.
        /// </summary>
        private readonly string _cboNumber;
        private readonly EApplicationType _applicationType;

        private const string AlraLioProductRegistrationUrl = "https://www.registration.example/registration.aspx";

        private static readonly ILog Log = LogManager.GetLogger(typeof(ActivationModel));

        /// <summary>
        /// Builds the real wrapper, web registration client and browser launcher; the chained
        /// constructor also logs, so this path writes the info line twice.
        /// </summary>
        public ActivationModel(string productCode, string productName, string cboNumber, EApplicationType applicationType) : 
            this(new ElevatedXdbmgrWrapper(), new ProductRegistration(), new BrowserLauncher(), productCode, productName, cboNumber, applicationType) {
            Log.Info(@"Activation - ActivationModel");
        }

        /// <summary>
        /// Takes its collaborators as arguments, so derived wrapper or registration objects can be
        /// supplied in place of the real ones.
        /// </summary>
        public ActivationModel(ElevatedXdbmgrWrapper softlocxWrapper, ProductRegistration productRegistration, BrowserLauncher browserLauncher, string productCode, string productName, string cboNumber, EApplicationType applicationType) {
            Log.Info(@"Activation - ActivationModel");
            _softlocxWrapper = softlocxWrapper;
            _productRegistration = productRegistration;
            _browserLauncher = browserLauncher;
            _productCode = productCode;
            _productName = productName;
            _cboNumber = cboNumber;
            _applicationType = applicationType;
        }

        public string GetProductCode() {
            return _productCode;
        }

        public string GetRegistrationCode() {
            return _softlocxWrapper.GetRegistrationCode(_productCode);
        }

        public string GetCBONumber() {
            return _cboNumber;
        }

        /// <summary>
        /// Gets a license key from the web service, then activates locally with it. Local
        /// activation uses the stored product code; the productCode argument only goes to the
        /// service. A service or activation failure throws before the instrument step, and an
        /// instrument registration failure throws after the product is already activated.
        /// </summary>
        public void ActivateUsingWebService(string productCode, string registrationCode, string auiNumber, IUserRegistrationInfo userRegistrationInfo, IInstrumentDriverManager instrumentDriverManager) {
            var licensekey = RegisterProductAndGetLicenseKey(productCode, auiNumber, _cboNumber, registrationCode, userRegistrationInfo);
            CheckForErrors(_softlocxWrapper.ActivateProduct(_productCode, licensekey));
            if (instrumentDriverManager.CurrentInstrumentType == InstrumentType.MA_T6) {
                RegisterInstrument(instrumentDriverManager, userRegistrationInfo);
            }
        }

        /// <summary>
        /// Makes the same service call as ActivateUsingWebService, but drops the returned license
        /// key and activates nothing locally; service errors still throw.
        /// </summary>
        public void RegisterUsingWebService(string productCode, string registrationCode, string auiNumber, IUserRegistrationInfo userRegistrationInfo, IInstrumentDriverManager instrumentDriverManager) {
            RegisterProductAndGetLicenseKey(productCode, auiNumber, _cboNumber, registrationCode, userRegistrationInfo);
            if (instrumentDriverManager.CurrentInstrumentType == InstrumentType.MA_T6) {
                RegisterInstrument(instrumentDriverManager, userRegistrationInfo);
            }
        }

        /// <summary>
        /// Reads the instrument's part number and serial number over a spot-measurement connection
        /// and closes it before the web call. It then registers the instrument as its own product,
        /// with the part number as product code, the serial as CBO number, and empty AUI and
        /// registration code. The part number needs at least four characters, because only its
        /// first four are sent.
        /// </summary>
        private void RegisterInstrument(IInstrumentDriverManager instrumentDriverManager, IUserRegistrationInfo userRegistrationInfo) {
            instrumentDriverManager.ConnectForSpotMeasurement();
            var instrumentProductCode = instrumentDriverManager.GetInstrumentPartNumber();
            var instrumentSerialNumber = instrumentDriverManager.GetInstrumentInformationSerialNumber();
            instrumentDriverManager.DisconnectSpotMeasurement();
            RegisterProductAndGetLicenseKey(instrumentProductCode, "", instrumentSerialNumber, "", userRegistrationInfo);
        }

        /// <summary>
        /// Activates with a key the user typed in; the result goes through the same checks as web
        /// activation.
        /// </summary>
        public void ActivateManually(string licenseKey) {
            CheckForErrors(_softlocxWrapper.ActivateProduct(_productCode, licenseKey));
        }

        public void LaunchRegisterOnlineUrl() {
            _browserLauncher.LaunchUrlInDefaultBrowser(AlraLioProductRegistrationUrl);
        }

        public string ProductName { get { return _productName; }}

        /// <summary>
        /// Returns quietly for Licensed, AlreadyUsed and Extended, so an already used key counts as
        /// success locally. The other named results each throw with their own message, and any
        /// unlisted value throws the invalid license key message.
        /// </summary>
        private static void CheckForErrors(ElevatedXdbmgrWrapper.ERegistrationResult result) {
            Log.Info(@"Activation - CheckForErrors");
            switch (result) {
                case ElevatedXdbmgrWrapper.ERegistrationResult.Licensed:
                case ElevatedXdbmgrWrapper.ERegistrationResult.AlreadyUsed:
                case ElevatedXdbmgrWrapper.ERegistrationResult.Extended:
                    break;
                default:
                    switch (result) {
                        case ElevatedXdbmgrWrapper.ERegistrationResult.OcxNotRegistered:
                            throw new Exception(Strings.LicenseKeyOcxNotRegistered);
                        case ElevatedXdbmgrWrapper.ERegistrationResult.TransferCodeError:
                            throw new Exception(Strings.LicenseKeyTransferCode);
                        case ElevatedXdbmgrWrapper.ERegistrationResult.BadUpgrade:
                            throw new Exception(Strings.LicenseKeyBadUpgrade);
                        case ElevatedXdbmgrWrapper.ERegistrationResult.InvalidLicenseKey:
                            throw new Exception(Strings.LicenseKeyInvalidLicenseKey);
                        default:
                            if (result == ElevatedXdbmgrWrapper.ERegistrationResult.AlreadyUsed) {
                                throw new Exception(Strings.LicenseKeyAlreadyUsed);
                            }
                            throw new Exception(Strings.LicenseKeyInvalidLicenseKey);
                    }
            }
        }

        private string RegisterProductAndGetLicenseKey(string productCode, string auiNumber, string cboNumber, string registrationCode, IUserRegistrationInfo userRegistrationInfo) {
            // The int version is printed with one decimal under en-US so the separator is always a
            // dot: a version of 3 is sent as 3.0.
            string version = string.Format(CultureInfo.CreateSpecificCulture("en-US"), "{0:0.0}",GetProductVersion());
            // Only the first four characters of the product code go to the service; a shorter code
            // throws ArgumentOutOfRangeException.
            var results = _productRegistration.RegisterProduct(productCode.Substring(0, 4), version, auiNumber, cboNumber, registrationCode, userRegistrationInfo);
            
            // The reply must hold exactly three strings, and only the first two are read: the
            // return code and the license key. Codes 99 and 98 are raised here for a wrong length
            // and an unparsable return code.
            if (results.Length != 3) {
                throw new Exception(string.Format(Strings.ActivationFailed, 99));
            }

            int returnCode;
            if (!int.TryParse(results[0], out returnCode)) {
                throw new Exception(string.Format(Strings.ActivationFailed, 98));
            }

            // Code 0 yields the license key from the second entry. 13 maps to the already used
            // message, and 11, 14 and 15 to the invalid AUI message with the code. Every other
            // code gets the generic failure message with the code.
            switch (returnCode) {
                case 0:
                    Log.Info("Activation ok.");
                    return results[1];
                case 13:
                    Log.ErrorFormat("[8] Activation failed: {0}.", Strings.LicenseKeyAlreadyUsed);
                    throw new Exception(Strings.LicenseKeyAlreadyUsed);
                case 11:
                case 14:
                case 15:
                    Log.ErrorFormat(Strings.InvalidAUINumber, returnCode);
                    throw new Exception(string.Format(Strings.InvalidAUINumber, returnCode));
                default:
                    Log.ErrorFormat(Strings.ActivationFailed, returnCode);
                    throw new Exception(string.Format(Strings.ActivationFailed, returnCode));
            }
        }

        /// <summary>
        /// Maps the application type to the wrapper's version constant. Other types throw
        /// ApplicationException, which also stops every web registration, since each one calls this
        /// first.
        /// </summary>
        public int GetProductVersion() {
            switch (_applicationType) {
                case EApplicationType.ColorPortal:
                    return ElevatedXdbmgrWrapper.WombatProductVersion;
                case EApplicationType.ColorPortalLab:
                    return ElevatedXdbmgrWrapper.WombatLabProductVersion;
                default:
                    throw new ApplicationException(string.Format("The Application Type {0} is not supported by this License Activation Engine", _applicationType));
            }
        }

        public int GetAUIProductVersion() {
            switch (_applicationType) {
                case EApplicationType.ColorPortal:
                    return ElevatedXdbmgrWrapper.WombatAUIProductVersion;
                case EApplicationType.ColorPortalLab:
                    return ElevatedXdbmgrWrapper.WombatLabAUIProductVersion;
                default:
                    throw new ApplicationException(string.Format("The Application Type {0} is not supported by this License Activation Engine", _applicationType));
            }
        }

        public string GetProductCodeNoVersion() {
            switch (_applicationType) {
                case EApplicationType.ColorPortal:
                    return ActivationStatus.WombatProductCodeNoVersion;
                case EApplicationType.ColorPortalLab:
                    return ActivationStatus.WombatLabProductCodeNoVersion;
                default:
                    throw new ApplicationException(string.Format("The Application Type {0} is not supported by this License Activation Engine", _applicationType));
            }
        }
    }
}
