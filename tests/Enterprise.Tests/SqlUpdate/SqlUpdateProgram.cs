/*
 * Runs the built SqlUpdate.exe under Mono as a child process, from a temporary folder that belongs
 * to one instance. A test fills that folder with WriteFile or WriteZip, calls Run, and then reads
 * the exit code, Error or LogText; Dispose deletes the folder. The executable is found by
 * searching upward from the test assembly's folder, so the solution has to be built first.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Enterprise.Tests.SqlUpdate
{
    /// <summary>
    /// A working folder of its own in which SqlUpdate/bin/Debug/net48/SqlUpdate.exe is started
    /// under Mono as its README command does; removed at the end.
    /// </summary>
    internal sealed class SqlUpdateProgram : IDisposable
    {
        public SqlUpdateProgram()
        {
            // A new GUID in "N" form, which is 32 hex digits with no dashes, keeps folders from
            // parallel or earlier runs apart.
            Folder = Path.Combine(Path.GetTempPath(), "sqlupdate_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; }

        public string PathOf(string relativePath)
        {
            return Path.Combine(Folder, relativePath);
        }

        public void WriteFile(string relativePath, string text)
        {
            // Parent folders are created first, so a nested path such as "in/a/b.txt" works in an
            // empty working folder.
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(relativePath)));
            File.WriteAllText(PathOf(relativePath), text);
        }

        /// <summary>A zip at relativePath holding the given files (name, then text).</summary>
        public void WriteZip(string relativePath, params string[] namesAndTexts)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(relativePath)));
            using (var zip = ZipFile.Open(PathOf(relativePath), ZipArchiveMode.Create))
            {
                // The arguments are read two at a time, an entry name followed by its text. An odd
                // count fails when namesAndTexts[i + 1] is read.
                for (var i = 0; i < namesAndTexts.Length; i += 2)
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(namesAndTexts[i]).Open(), Encoding.ASCII))
                    {
                        writer.Write(namesAndTexts[i + 1]);
                    }
                }
            }
        }

        /// <summary>Runs the program with the arguments in the working folder; returns its exit code.</summary>
        public int Run(params string[] arguments)
        {
            // Only the program path is quoted; the arguments are joined with spaces exactly as
            // given.
            var start = new ProcessStartInfo("mono", $"\"{FindProgram()}\" {string.Join(" ", arguments)}")
            {
                UseShellExecute = false,
                WorkingDirectory = Folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all makes Mono match paths without regard to case and accept backslashes.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(start))
            {
                // Standard output is drained asynchronously while standard error is read to the
                // end here. This keeps a full pipe from stalling the child while the other pipe is
                // being read.
                var output = process.StandardOutput.ReadToEndAsync();
                Error = process.StandardError.ReadToEnd();
                // The limit is 120000 ms, which is two minutes. On timeout the process is killed,
                // and everything it printed goes into the exception message.
                if (!process.WaitForExit(120000))
                {
                    process.Kill();
                    throw new TimeoutException("SqlUpdate did not end: " + output.Result + Error);
                }
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Set by Run to the program's whole standard error; it is null until Run has been called.
        /// </summary>
        public string Error { get; private set; }

        /// <summary>The program's log; log4net keeps it beside the program.</summary>
        public string LogText => File.ReadAllText(Path.Combine(Path.GetDirectoryName(FindProgram()), "ColorDesignerPlusSQLUpdate.log"));

        private static string FindProgram()
        {
            // Climbs one parent folder at a time until SqlUpdate/bin/Debug/net48/SqlUpdate.exe
            // exists below it, or until the drive root has been passed.
            for (var folder = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); folder != null; folder = folder.Parent)
            {
                var exe = Path.Combine(folder.FullName, "SqlUpdate", "bin", "Debug", "net48", "SqlUpdate.exe");
                if (File.Exists(exe))
                {
                    return exe;
                }
            }
            throw new FileNotFoundException("SqlUpdate/bin/Debug/net48/SqlUpdate.exe not found; build Enterprise.sln first");
        }

        public void Dispose()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }
}
