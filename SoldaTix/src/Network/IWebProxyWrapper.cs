/*
 * Wraps a default web proxy, set by URI with an option for current default credentials, and
 * resolves proxies for a string or Uri.
 */
namespace SoldaTix.Network
{
    using System;
    using System.Net;

    public interface IWebProxyWrapper
    {
        void SetDefaultWebProxy(string proxyServerUri, bool useCurrentDefaultCredentials);

        ICredentials DefaultWebProxyCredentials { get; set; }

        Uri GetProxy(string destinationUrl);

        Uri GetProxy(Uri destination);
    }
}
