/*
 * Declares credential helpers: the Windows identity user name, the default proxy credentials user
 * name and setter, and a realm read from web headers.
 */
namespace SoldaTix.Network
{
    using System.Net;

    public interface INetworkCredentialsModel
    {
        string WindowsIdentityUserName { get; }

        string GetWindowsIdentityUserName(string windowsIdentityName);

        string DefaultProxyCredentialsUserName { get; }

        void SetDefaultWebProxyCredentials(string userName, string password);

        string GetRealm(WebHeaderCollection headers);
    }
}
