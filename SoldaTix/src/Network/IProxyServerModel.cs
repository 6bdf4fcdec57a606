/*
 * Declares a single check of proxy configuration for a destination URL.
 */
namespace SoldaTix.Network
{
    public interface IProxyServerModel
    {
        void CheckProxyConfigurationForUrl(string destinationUrl);
    }
}
