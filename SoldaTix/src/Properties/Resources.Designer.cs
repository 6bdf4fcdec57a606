using System.Globalization;
using System.Resources;

namespace SoldaTix.Properties
{
    /// <summary>
    /// The strings of Resources.resx, for the current UI culture.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("SoldaTix.Properties.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string Confirm => ResourceManager.GetString("Confirm", Culture);

        internal static string NetworkConnVerifier_CredentialsDialogTitle =>
            ResourceManager.GetString("NetworkConnVerifier_CredentialsDialogTitle", Culture);

        internal static string NetworkConnVerifier_CredentialsDialogMessage =>
            ResourceManager.GetString("NetworkConnVerifier_CredentialsDialogMessage", Culture);

        internal static string NetworkConnVerifier_CredentialsDialogMessage_NoRealm =>
            ResourceManager.GetString("NetworkConnVerifier_CredentialsDialogMessage_NoRealm", Culture);
    }
}
