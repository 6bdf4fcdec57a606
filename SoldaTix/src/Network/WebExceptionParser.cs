/*
 * Exposes the HTTP response carried by a WebException; the cast requires an HTTP response or null,
 * and every member except HasResponse reads it directly, so callers check HasResponse first.
 */
using System.Net;

namespace SoldaTix.Network
{
    public class WebExceptionParser : IWebExceptionParser
    {
        private readonly HttpWebResponse _excResponse;

        public WebExceptionParser(WebException exc)
        {
            _excResponse = (HttpWebResponse)exc.Response;
        }

        public bool HasResponse
        {
            get { return _excResponse != null; }
        }

        public string ResponseServer
        {
            get { return _excResponse.Server; }
        }

        public HttpStatusCode ResponseStatusCode
        {
            get { return _excResponse.StatusCode; }
        }

        public WebHeaderCollection ResponseHeaders
        {
            get
            {
                return _excResponse.Headers;
            }
        }
    }
}
