using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using Corporate.Diagnostics;
using diagnostics;
using InstrumentDrivers.VS3100;
using Enterprise.Tests.Shared;

namespace Enterprise.Tests.Diagnostics
{
    /// <summary>
    /// The simulated instrument of stubs/Instruments (loaded through diagnostics.exe.config's dllmap):
    /// a fresh data folder of its own, named by XDS4_INSTRUMENT_DIR while the test runs.
    /// </summary>
    public sealed class SimulatedInstrument : IDisposable
    {
        public const string LampAndWhiteTile =
            "[Lamp]\nversion=2.1\ndescription.en=Lamp intensity check\ndescription.fr=Contrôle de la lampe\n" +
            "step1.en=Close the port and press Next.\n\n" +
            "[WhiteTile]\nversion=1.0\ndescription.en=White tile reading\n" +
            "step1.en=Place the instrument on the white tile.\nstep1.fr=Posez l'instrument sur la céramique blanche.\nstep1.image=tile.png\n" +
            "step2.en=Lift the instrument.\nstep2.ms=100\n";

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "xds4test_" + Guid.NewGuid().ToString("N"));

        public SimulatedInstrument(string dast = LampAndWhiteTile)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, "Stored.dast"), dast);
            File.WriteAllBytes(Path.Combine(Folder, "tile.png"), new byte[] { 137, 80, 78, 71 });
            Environment.SetEnvironmentVariable("XDS4_INSTRUMENT_DIR", Folder);
            try
            {
                // Fails here if the library does not load, before a caller's error branch opens a message box.
                new InstrumentManager(new VS3100XDS4Driver()).Connect();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>The classes joined as DiagsFrm_Load joins them; the upload client points at <paramref name="uploadUrl"/>.</summary>
        public static DiagsMain Join(string uploadUrl = "http://127.0.0.1:1/diagtool.asmx")
        {
            var instrumentManager = new InstrumentManager(new VS3100XDS4Driver());
            var testResultSender = new TestResultSender(new diagToolSoapClient(new BasicHttpBinding(), new EndpointAddress(uploadUrl)));
            var diagsMain = new DiagsMain(instrumentManager, new TestRunner(instrumentManager), new TestPutter(instrumentManager), testResultSender);
            diagsMain.SetLanguage("en");
            return diagsMain;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDS4_INSTRUMENT_DIR", null);
            Directory.Delete(Folder, true);
            File.Delete(Path.Combine(Path.GetTempPath(), "WhiteTilestepimg1.png"));   // InstrumentManager.GetStepImage's copy
        }
    }

    /// <summary>
    /// stubs/DiagnosticsWebServices on two free local ports: the report upload (http) and the new-test
    /// service (https), with a reports folder and a tests folder of its own.
    /// </summary>
    public sealed class DiagnosticsWebServices : IDisposable
    {
        private readonly Process _process;
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "diagsvc_" + Guid.NewGuid().ToString("N"));
        public string Reports => Path.Combine(Root, "reports");
        public string Tests => Path.Combine(Root, "tests");
        public string UploadUrl { get; }
        public string TestsUrl { get; }

        public DiagnosticsWebServices()
        {
            int uploadPort = TestServers.FreePort(), testsPort = TestServers.FreePort();
            UploadUrl = $"http://127.0.0.1:{uploadPort}/diagtool.asmx";
            TestsUrl = $"https://127.0.0.1:{testsPort}/Diagnostics.svc";
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DiagnosticsWebServices.exe");
            var args = $"\"{Reports}\" \"{Tests}\" http://127.0.0.1:{uploadPort}/ https://127.0.0.1:{testsPort}/";
            _process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {args}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            if (_process.StandardOutput.ReadLine() != "listening")
                throw new InvalidOperationException("The web service stand-in did not start");
        }

        public void Dispose()
        {
            _process.StandardInput.WriteLine("quit");
            _process.WaitForExit(10000);
            Directory.Delete(Root, true);
        }
    }
}
