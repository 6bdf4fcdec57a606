using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Enterprise.Tests.Shared
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) once for every test of the "SqlServer"
    /// collection, with a temporary data folder, and stops it by its process id at the end. When a
    /// stand-in already listens on 127.0.0.1:1433 (started by .ci/run), that one is used.
    /// </summary>
    public sealed class SqlServerFixture : IDisposable
    {
        private const string ReadyLine = "SqlServer stand-in ready";
        private readonly Process _process;

        public SqlServerFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "sqlserver-stand-in-" + Guid.NewGuid().ToString("N"));
            if (IsListening())
            {
                return;
            }
            Directory.CreateDirectory(DataFolder);
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{FindStandIn()}\" --data \"{DataFolder}\"")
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
                Dispose();
                throw new InvalidOperationException("The SQL Server stand-in did not start: " + _process.StandardError.ReadToEnd());
            }
            _process.StandardOutput.ReadToEndAsync();
            _process.StandardError.ReadToEndAsync();
        }

        /// <summary>
        /// The folder of the databases created without a file name.
        /// </summary>
        public string DataFolder { get; }

        public void Dispose()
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
            Directory.Delete(DataFolder, true);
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
