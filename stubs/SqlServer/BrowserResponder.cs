// Stand-in for the SQL Server Browser service: answers the UDP instance query (SSRP, port 1434) for any
// instance name (localhost\MELBEZA, localhost\MRDC, ...) with the TCP port of this stand-in.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServer
{
    public class BrowserResponder
    {
        private const int BrowserPort = 1434;
        private readonly int _tcpPort;
        private UdpClient _udp;

        public BrowserResponder(int tcpPort)
        {
            _tcpPort = tcpPort;
        }

        public void Start()
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, BrowserPort));
            new Thread(Run) { IsBackground = true }.Start();
        }

        private void Run()
        {
            while (true)
            {
                var remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] request;
                try
                {
                    request = _udp.Receive(ref remote);
                }
                catch (SocketException)
                {
                    continue;
                }
                if (request.Length == 0)
                    continue;
                string text;
                switch (request[0])
                {
                    case 0x02: // CLNT_BCAST_EX
                    case 0x03: // CLNT_UCAST_EX
                        text = Describe("MSSQLSERVER");
                        break;
                    // Any instance name gets an answer with this one TCP port, where the SQL
                    // Server Browser service answers only for instances it knows; the broadcast
                    // queries report a single instance named MSSQLSERVER.
                    case 0x04: // CLNT_UCAST_INST: instance name, zero-terminated
                        text = Describe(Encoding.ASCII.GetString(request, 1, request.Length - 1).TrimEnd('\0'));
                        break;
                    default:
                        continue;
                }
                var body = Encoding.ASCII.GetBytes(text);
                var response = new byte[body.Length + 3];
                response[0] = 0x05; // SVR_RESP
                response[1] = (byte)(body.Length & 0xff);
                response[2] = (byte)(body.Length >> 8);
                Buffer.BlockCopy(body, 0, response, 3, body.Length);
                _udp.Send(response, response.Length, remote);
            }
        }

        private string Describe(string instance)
        {
            return string.Format("ServerName;{0};InstanceName;{1};IsClustered;No;Version;15.0.2000.5;tcp;{2};;",
                Environment.MachineName, instance, _tcpPort);
        }
    }
}
