namespace SoldaTix.Network
{
    using System;
    using System.Net;

    /// <summary>
    /// Interface used for wrapping HttpWebRequest.BeginGetResponse and HttpWebRequest.EndGetResponse so unit tests can mock.
    /// </summary>
    public interface IWebRequestWrapper
    {
        /// <summary>
        /// Begins an asynchronous request for an Internet resource.
        /// </summary>
        /// <param name="callback">The System.AsyncCallback delegate.</param>
        /// <param name="state">An object containing state information for this request.</param>
        /// <returns>An System.IAsyncResult that references the asynchronous request for a response.</returns>
        IAsyncResult BeginGetResponse(AsyncCallback callback, object state);

        /// <summary>
        /// Ends an asynchronous request for an Internet resource.
        /// </summary>
        /// <param name="asyncResult">An System.IAsyncResult object obtained from a previous call to System.Net.HttpWebRequest.BeginGetResponse(System.AsyncCallback,System.Object).</param>
        /// <returns>A System.Net.WebResponse that contains a response to the Internet request.</returns>
        WebResponse EndGetResponse(IAsyncResult asyncResult);
    }
}
