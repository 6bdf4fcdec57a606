/*
 * Creates the request and exception-parser objects, so NetworkConnVerifier obtains them only
 * through INetworkFactory and they can be replaced there.
 */
using System.Net;

namespace SoldaTix.Network
{
    public class NetworkFactory : INetworkFactory
    {
        public IWebRequestWrapper CreateWebRequestWrapper(string requestUriString)
        {
            return new WebRequestWrapper(requestUriString);
        }

        public IWebExceptionParser CreateWebExceptionParser(WebException exc)
        {
            return new WebExceptionParser(exc);
        }
    }
}
