/*
 * Reports whether a PAC file applies, giving its URI, and gets proxies for a URL.
 */
namespace SoldaTix.Network
{
    public interface IProxyPacParser
    {
        bool ShouldUseProxyPacFile(out string pacUri);

        string GetProxyListForUrlUsingPac(string destinationUrl, string pacUri);
    }
}
