using System.Globalization;
using System.Resources;

namespace ActivationLauncher.Properties {
    /// <summary>
    /// The program's texts (Strings.resx), looked up in the current UI culture.
    /// </summary>
    internal class Strings {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager {
            get { return _resourceManager ?? (_resourceManager = new ResourceManager("ActivationLauncher.Properties.Strings", typeof(Strings).Assembly)); }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string DefaultProductName { get { return ResourceManager.GetString("DefaultProductName", Culture); } }
        internal static string ActivateProductTitle { get { return ResourceManager.GetString("ActivateProductTitle", Culture); } }
        internal static string InvalidEmailAddress { get { return ResourceManager.GetString("InvalidEmailAddress", Culture); } }
        internal static string ActivationFailedNoWebService { get { return ResourceManager.GetString("ActivationFailedNoWebService", Culture); } }
        internal static string ActivationFailed { get { return ResourceManager.GetString("ActivationFailed", Culture); } }
        internal static string InvalidAUINumber { get { return ResourceManager.GetString("InvalidAUINumber", Culture); } }
        internal static string LicenseKeyOcxNotRegistered { get { return ResourceManager.GetString("LicenseKeyOcxNotRegistered", Culture); } }
        internal static string LicenseKeyTransferCode { get { return ResourceManager.GetString("LicenseKeyTransferCode", Culture); } }
        internal static string LicenseKeyBadUpgrade { get { return ResourceManager.GetString("LicenseKeyBadUpgrade", Culture); } }
        internal static string LicenseKeyInvalidLicenseKey { get { return ResourceManager.GetString("LicenseKeyInvalidLicenseKey", Culture); } }
        internal static string LicenseKeyAlreadyUsed { get { return ResourceManager.GetString("LicenseKeyAlreadyUsed", Culture); } }
        internal static string RequiredFieldsMissing { get { return ResourceManager.GetString("RequiredFieldsMissing", Culture); } }
    }
}
