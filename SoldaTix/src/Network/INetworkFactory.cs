namespace SoldaTix.Network
{
    using System.Net;

    /// <summary>
    /// Interface used to create WebRequestWrapper and WebExceptionParser instances.
    /// </summary>
    public interface INetworkFactory
    {
        /// <summary>
        /// Creates an instance of WebRequestWrapper using given a URI as a string.
        /// </summary>
        /// <param name="requestUriString">URI for which to create request.</param>
        /// <returns>WebRequestWrapper instance wrapping the HttpWebRequest created.</returns>
        IWebRequestWrapper CreateWebRequestWrapper(string requestUriString);

        /// <summary>
        /// Wraps an existing WebException, so its response details are read through
        /// IWebExceptionParser.
        /// </summary>
        IWebExceptionParser CreateWebExceptionParser(WebException exc);
    }
}
