// Stand-in for Microsoft SQL Server (every instance the project names: MELBEZA, MRDC, ...).
// A console program that speaks the part of TDS 7.4 that Mono's System.Data.SqlClient uses, keeps each
// database in an SQLite file of a data folder and translates the SQL Server syntax the project sends.
// It is not a security boundary: every SQL login is accepted.
//
//   mono SqlServer.exe --data <folder> [--port 1433]
//
// Prints "SqlServer stand-in ready on 127.0.0.1:<port>" on stdout once it accepts connections; stop it by
// ending the process.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = 1433;
            var dataFolder = "SqlServerData";
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length)
                    port = int.Parse(args[++i]);
                else if (args[i] == "--data" && i + 1 < args.Length)
                    dataFolder = args[++i];
                else
                {
                    Console.Error.WriteLine("usage: SqlServer.exe --data <folder> [--port N]");
                    return 2;
                }
            }

            var catalog = new Catalog(Path.GetFullPath(dataFolder));
            var listener = new TcpListener(IPAddress.Loopback, port);
            try
            {
                listener.Start();
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("cannot listen on 127.0.0.1:{0}: {1}", port, e.Message);
                return 1;
            }
            try
            {
                new BrowserResponder(port).Start();
            }
            catch (SocketException e)
            {
                Console.Error.WriteLine("SQL Server Browser port 1434 not available ({0}); named instances resolve only through another browser.", e.Message);
            }

            Console.WriteLine("SqlServer stand-in ready on 127.0.0.1:{0} (data: {1})", port, catalog.Folder);
            Console.Out.Flush();

            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                var session = new Session(client, catalog);
                new Thread(session.Run) { IsBackground = true }.Start();
            }
        }
    }
}
