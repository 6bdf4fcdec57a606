/*
 * Runs VALNEVIKPatch.exe as a child process against the 32-bit local-machine key it reads. That
 * key is set to point at this test's app and install folders, with version 5.2 and patch P3. Each
 * test writes a patch zip whose patchfiles.txt drives the program. It then checks the copied
 * files, PatchHistory.log in the install folder's log folder, and the PatchName value read afresh.
 * Dispose deletes the key tree and the root folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace Enterprise.Tests.VALNEVIKPatch
{
    /// <summary>
    /// Runs VALNEVIKPatch's own Main on patch zips made here, against the (Mono-emulated) registry key
    /// the program reads. The tests share that key and the temp folder, so they stay in one class.
    /// </summary>
    [Collection(MachineStateCollection.Name)]
    public class PatchTests : IDisposable
    {
        private const string KeyName = @"Software\AlraLio\MelbeZa ColorDesigner";
        private readonly string _root = Path.Combine(Path.GetTempPath(), "patchtest_" + Guid.NewGuid().ToString("N"));
        private readonly string _appPath;
        private readonly string _installPath;
        private readonly string _tag = Guid.NewGuid().ToString("N").Substring(0, 8);

        public PatchTests()
        {
            _appPath = Path.Combine(_root, "app");
            _installPath = Path.Combine(_root, "install");
            Directory.CreateDirectory(_appPath);
            // The log folder exists up front, which is where Log reads PatchHistory.log.
            Directory.CreateDirectory(Path.Combine(_installPath, "log"));
            using (var key = OpenKey())
            {
                key.SetValue("InstallPath", _installPath);
                key.SetValue("ApplicationPath", _appPath);
                key.SetValue("Version", "5.2");
                key.SetValue("PatchName", "P3");
                // The values are flushed so the separate patch process sees them.
                key.Flush();
            }
        }

        public void Dispose()
        {
            // Uses the same 32-bit view as OpenKey. Passing false means a key that is already gone
            // throws nothing.
            RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).DeleteSubKeyTree(KeyName, false);
            Directory.Delete(_root, true);
        }

        private static RegistryKey OpenKey()
        {
            return RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(KeyName);
        }

        /// <summary>Starts VALNEVIKPatch.exe as its own process (under Mono here), as an installer would.</summary>
        private static string RunMain(string args, string input = "")
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VALNEVIKPatch.exe");
            // The Mono.Runtime type exists only under Mono. There the exe is handed to the mono
            // command; elsewhere it is started directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\" " + args : args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var process = Process.Start(info))
            {
                // Input is written and stdin is closed before output is read, so any wait for
                // Enter is answered and reading from stdin cannot block.
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                // Only a 60-second exit is asserted, not the exit code; the tests judge by log,
                // files and registry.
                Assert.True(process.WaitForExit(60000));
                return output;
            }
        }

        private string MakeZip(string patchFiles, params string[] entries)
        {
            // Create mode will not overwrite an existing file, so MakeZip can run only once per
            // test.
            var zipPath = Path.Combine(_root, "patch.zip");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                Add(zip, "patchfiles.txt", patchFiles);
                foreach (var entry in entries)
                    Add(zip, entry, "new " + entry);
            }
            return zipPath;
        }

        private static void Add(ZipArchive zip, string name, string text)
        {
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), Encoding.ASCII))
                writer.Write(text);
        }

        private string Log()
        {
            return File.ReadAllText(Path.Combine(_installPath, "log", "PatchHistory.log"));
        }

        /// <summary>
        /// The patch name as a later process reads it. Read in an application domain of its own: Mono keeps
        /// a key's values, loaded once, for as long as any code of this process holds the key open, and so
        /// would not see what the patch process wrote.
        /// </summary>
        private static string PatchName()
        {
            // The domain gets this domain's setup so the callback can load this assembly.
            // DoCallBack returns nothing, so the value travels back through SetData and GetData.
            var domain = AppDomain.CreateDomain("registry", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(() =>
                {
                    using (var key = OpenKey())
                        AppDomain.CurrentDomain.SetData("PatchName", key.GetValue("PatchName"));
                });
                return (string)domain.GetData("PatchName");
            }
            finally
            {
                // Unloading releases that domain's key, so the next call reads the registry again.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void HelpPrintsTheArgumentsAndWaitsForEnter()
        {
            // A newline is piped in to answer the help text's wait for Enter.
            var output = RunMain("-help", Environment.NewLine);

            Assert.Contains("Supported arguments:  -Silent", output);
            // Printing the help must not start a patch log.
            Assert.False(File.Exists(Path.Combine(_installPath, "log", "PatchHistory.log")));
        }

        [Fact]
        public void SilentPatchCopiesListedFilesAndWritesPatchName()
        {
            string app = "app_" + _tag + ".dll", inst = "inst_" + _tag + ".dat";
            File.WriteAllText(Path.Combine(_appPath, app), "old");
            // The comment and blank line are skipped. The file listed before any header goes to
            // the application folder; the one after INSTALLPATH: goes to the install folder.
            var zip = MakeZip("; comment\r\n\r\nVERSION: 5.2\r\nPATCH: P4\r\n" + app + "\r\nINSTALLPATH:\r\n" + inst + "\r\n", app, inst);

            RunMain("-Silent \"-ZipFile:" + zip + "\"");

            Assert.Equal("new " + app, File.ReadAllText(Path.Combine(_appPath, app)));
            Assert.Equal("new " + inst, File.ReadAllText(Path.Combine(_installPath, inst)));
            Assert.Equal("P4", PatchName());
            Assert.Contains("Successfully patched to: P4", Log());
        }

        /// <summary>
        /// One refusal per case: a version other than 5.2, a missing VERSION or PATCH, a patch
        /// older than P3, a listed file the zip lacks, and a path that climbs out of the target
        /// folder.
        /// </summary>
        [Theory]
        [InlineData("VERSION: 5.1\r\nPATCH: P4\r\n", "does not match patch version: '5.1'")]
        [InlineData("PATCH: P4\r\n", "Software version not specified.")]
        [InlineData("VERSION: 5.2\r\n", "Patch name not specified.")]
        [InlineData("VERSION: 5.2\r\nPATCH: P2\r\n", "Current patch version: 'P3' is newer than attempted patch install: 'P2'")]
        [InlineData("VERSION: 5.2\r\nPATCH: P4\r\nmissing.dll\r\n", "File 'missing.dll' not found or is currently in use.")]
        [InlineData("VERSION: 5.2\r\nPATCH: P4\r\n../escape.dll\r\n", "File '../escape.dll' is outside of the target folder.")]
        public void RefusedPatchLogsTheReasonAndKeepsPatchName(string patchFiles, string message)
        {
            RunMain("-Silent \"-ZipFile:" + MakeZip(patchFiles) + "\"");

            Assert.Contains(message, Log());
            // P3 must remain, so no refused patch changes PatchName.
            Assert.Equal("P3", PatchName());
        }

        [Fact]
        public void ArchiveNameLeavingTheTempFolderIsRefusedBeforeExtracting()
        {
            // The entry name starts with ../ and therefore points one level up. It must be logged
            // as invalid and never written at that spot under the temp path.
            var escaping = "../escaped_" + _tag + ".txt";
            RunMain("-Silent \"-ZipFile:" + MakeZip("VERSION: 5.2\r\nPATCH: P4\r\n", escaping) + "\"");

            Assert.Contains("Invalid file name in patch archive: '" + escaping + "'.", Log());
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), escaping)));
            Assert.Equal("P3", PatchName());
        }
    }
}
