using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;

namespace Enterprise.Tests.Shared
{
    /// <summary>
    /// What the tests that start a web-service stand-in share: a free port on 127.0.0.1 and the
    /// update catalog's database entries.
    /// </summary>
    internal static class TestServers
    {
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A Database element of the update service's catalog.xml.</summary>
        public static XElement Database(string type, string part, string version)
        {
            return new XElement("Database", new XElement("DatabaseType", type), new XElement("PartNumber", part),
                new XElement("Version", version), new XElement("PartDescription", type + " " + part));
        }
    }
}
