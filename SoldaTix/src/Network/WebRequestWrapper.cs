/*
 * Holds one WebRequest created from a URI string and forwards the asynchronous begin and end calls
 * to it; EndGetResponse must receive the IAsyncResult returned by this wrapper's BeginGetResponse.
 */
using System;
using System.Net;

namespace SoldaTix.Network
{
    public class WebRequestWrapper : IWebRequestWrapper
    {
        private readonly WebRequest _webRequest;

        public WebRequestWrapper(string requestUriString)
        {
            // WebRequest.Create picks the request type from the URI scheme and throws
            // NotSupportedException for a scheme it cannot handle.
            _webRequest = WebRequest.Create(requestUriString);
        }

        public IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            return _webRequest.BeginGetResponse(callback, state);
        }

        public WebResponse EndGetResponse(IAsyncResult asyncResult)
        {
            return _webRequest.EndGetResponse(asyncResult);
        }
    }
}
