// Stand-in for the auto-update web service and its key web service, which can't be had here.
// Usage: mono AutoUpdateService.exe <data folder> [port]   (default port 8765; Ctrl+C stops it)
using System;
using System.Threading;

namespace AutoUpdateService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: AutoUpdateService <data folder> [port]");
                return;
            }
            using (var server = new AutoUpdateServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 8765))
            {
                server.Start();
                Console.WriteLine("Auto-update service at " + server.WebServiceUrl + ", key service at " + server.KeyWebServiceUrl);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
