using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Enterprise.Tests.Shared
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) with a temporary data folder for every test
    /// collection that uses it ("SqlServer" and the main program's), shared while any of them runs,
    /// and stops it by its process id when the last one ends. When a stand-in that these fixtures did
    /// not start already listens on 127.0.0.1:1433, that one is used.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private const string ReadyLine = "SqlServer stand-in ready";
        private static readonly object Lock = new object();
        private static int _users;
        private static Process _process;
        private static string _dataFolder;

        public SqlServerFixture()
        {
            lock (Lock)
            {
                if (_users++ == 0)
                {
                    Start();
                }
                DataFolder = _dataFolder;
            }
        }

        /// <summary>
        /// The folder of the databases created without a file name.
        /// </summary>
        public string DataFolder { get; }

        public void Dispose()
        {
            lock (Lock)
            {
                if (--_users == 0)
                {
                    Stop();
                }
            }
        }

        private static void Start()
        {
            _dataFolder = Path.Combine(Path.GetTempPath(), "sqlserver-stand-in-" + Guid.NewGuid().ToString("N"));
            if (IsListening())
            {
                return;
            }
            Directory.CreateDirectory(_dataFolder);
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{FindStandIn()}\" --data \"{_dataFolder}\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            var ready = Task.Run(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null && !line.StartsWith(ReadyLine))
                {
                }
                return line != null;
            });
            if (!ready.Wait(TimeSpan.FromSeconds(60)) || !ready.Result)
            {
                var process = _process;
                Stop();
                _users--;
                throw new InvalidOperationException("The SQL Server stand-in did not start: " + process.StandardError.ReadToEnd());
            }
            _process.StandardOutput.ReadToEndAsync();
            _process.StandardError.ReadToEndAsync();
        }

        private static void Stop()
        {
            if (_process == null)
            {
                return;
            }
            try
            {
                Process.GetProcessById(_process.Id).Kill();
                _process.WaitForExit(10000);
            }
            catch (ArgumentException)
            {
                // already ended
            }
            _process = null;
            Directory.Delete(_dataFolder, true);
            // Pooled connections lead to the stopped server; the next one starts with none.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
        }

        private static bool IsListening()
        {
            using (var client = new TcpClient())
            {
                try
                {
                    client.Connect("127.0.0.1", 1433);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// stubs/SqlServer/bin/Debug/net48/SqlServer.exe of the checkout the tests run from.
        /// </summary>
        private static string FindStandIn()
        {
            for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent)
            {
                var exe = Path.Combine(folder.FullName, "stubs", "SqlServer", "bin", "Debug", "net48", "SqlServer.exe");
                if (File.Exists(exe))
                {
                    return exe;
                }
            }
            throw new FileNotFoundException("stubs/SqlServer/bin/Debug/net48/SqlServer.exe not found; build Enterprise.sln first");
        }
    }

    [CollectionDefinition("SqlServer")]
    public class SqlServerCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
