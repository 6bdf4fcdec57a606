/*
 * Wraps the process-wide WebRequest.DefaultWebProxy, so every change made here affects all later
 * requests that use the default proxy.
 */
using System;
using System.Net;

namespace SoldaTix.Network
{
    public class WebProxyWrapper : IWebProxyWrapper
    {
        /// <summary>
        /// Static and backed by a global setting, so every instance reads and replaces the same
        /// proxy.
        /// </summary>
        private static IWebProxy DefaultWebProxy
        {
            get { return WebRequest.DefaultWebProxy; }
            set { WebRequest.DefaultWebProxy = value; }
        }
        public void SetDefaultWebProxy(string proxyServerUri, bool useCurrentDefaultCredentials)
        {
            // The string constructor accepts a bare host:port such as the entries ProxyServerModel
            // passes in.
            WebProxy webProxy = new WebProxy(proxyServerUri);
            if (useCurrentDefaultCredentials)
            {
                // The credentials are read from the old default before it is replaced, which is
                // what carries them over.
                webProxy.Credentials = DefaultWebProxyCredentials;
            }
            DefaultWebProxy = webProxy;
        }

        public ICredentials DefaultWebProxyCredentials
        {
            get { return DefaultWebProxy.Credentials; }
            // Both accessors dereference the current default proxy, so they require it to be
            // non-null.
            set { DefaultWebProxy.Credentials = value; }
        }
        
        public Uri GetProxy(string destinationUrl)
        {
            // new Uri throws UriFormatException for a string that is not an absolute URI.
            return GetProxy(new Uri(destinationUrl));
        }

        public Uri GetProxy(Uri destination)
        {
            return DefaultWebProxy.GetProxy(destination);
        }
    }
}
