/*
 * Exposes the response of a web exception: whether one exists, its server, HTTP status code and
 * headers.
 */
namespace SoldaTix.Network
{
    using System.Net;

    public interface IWebExceptionParser
    {
        bool HasResponse { get; }

        string ResponseServer { get; }

        HttpStatusCode ResponseStatusCode { get; }

        WebHeaderCollection ResponseHeaders { get; }
    }
}
