/*
 * Drives the diagnostics tool end to end. It lists tests, switches language, adds tests from a
 * .dast file, runs tests step by step into JSON reports, uploads a report and fetches new tests
 * from the test service. Each test opens a SimulatedInstrument, DiagnosticsWebServices or both in
 * using blocks, and gets a joined DiagsMain from SimulatedInstrument.Join, optionally aimed at an
 * upload URL. Test runs finish asynchronously, so TestRunner events set AutoResetEvents that the
 * test waits on for at most ten seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Corporate.Diagnostics;
using diagnostics;
using InstrumentDrivers.VS3100;
using Xunit;

namespace Enterprise.Tests.Diagnostics
{
    /// <summary>
    /// The diagnostics tool's jobs on the simulated instrument and the web service stand-ins, through
    /// DiagsMain, InstrumentManager, TestRunner and TestResultSender joined as the main form joins them.
    /// The instrument is one per process, so every test that uses it is in this collection.
    /// </summary>
    [Collection("008 simulated instrument")]
    public class DiagnosticsJobTests
    {
        [Fact]
        public void OpenTool_ListsBuiltInAndDeviceTests()
        {
            using (new SimulatedInstrument())
            {
                var diagsMain = SimulatedInstrument.Join();
                var tests = diagsMain.GetTests();

                // The instrument starts with Lamp and WhiteTile. Descriptions and versions come
                // back in the same order as the names passed in.
                Assert.Equal(new[] { "Lamp", "WhiteTile" }, tests);
                Assert.Equal(new[] { "Lamp intensity check", "White tile reading" }, diagsMain.GetTestDescriptions(tests));
                Assert.Equal(new[] { "2.1", "1.0" }, diagsMain.GetTestVersions(tests));
                Assert.Equal("1.0", diagsMain.GetAnalyticsVersion());
                Assert.Equal("1.0", diagsMain.GetSelfTestVersion());
            }
        }

        [Fact]
        public void Language_ListedFromSatelliteFoldersAndUsedForTheDeviceTexts()
        {
            // The language list comes from the form. Each code's CultureInfo native name must
            // appear in it.
            using (var form = new DiagsFrm())
            {
                var languages = form.GetSupportedLanguages().ToList();
                foreach (var code in new[] { "en", "fr", "de", "it", "es", "pt", "ru", "zh-CN", "zh-TW", "ko" })
                    Assert.Contains(System.Globalization.CultureInfo.GetCultureInfo(code).NativeName, languages);
            }
            using (new SimulatedInstrument())
            {
                var diagsMain = SimulatedInstrument.Join();
                diagsMain.SetLanguage("fr");
                var tests = diagsMain.GetTests();

                // A text the test has no French for falls back to English.
                Assert.Equal(new[] { "Contrôle de la lampe", "White tile reading" }, diagsMain.GetTestDescriptions(tests));
                // The French step instruction shows that SetLanguage also reaches a test's steps,
                // not only its descriptions.
                Assert.Equal("Posez l'instrument sur la céramique blanche.", diagsMain.GetTestStepperForTest("WhiteTile").CurrentTestStep.StepInstructions);
            }
        }

        [Fact]
        public void AddTestsFromDastFile_PutsThemOnTheDevice()
        {
            using (var device = new SimulatedInstrument())
            {
                var source = Path.Combine(Path.GetTempPath(), "dast_" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(source);
                try
                {
                    // A .dast file has a bracketed test name followed by key=value lines. Texts
                    // carry a language suffix such as .en, and step1.image names a file in the
                    // same folder.
                    File.WriteAllText(Path.Combine(source, "Green.dast"),
                        "[GreenTile]\nversion=3.0\ndescription.en=Green tile\nstep1.en=Measure the green tile.\nstep1.image=green.bmp\n");
                    File.WriteAllBytes(Path.Combine(source, "green.bmp"), new byte[] { 66, 77, 1, 2 });
                    var diagsMain = SimulatedInstrument.Join();

                    diagsMain.AddTestsFromFile(Path.Combine(source, "Green.dast"));

                    Assert.Equal(new[] { "GreenTile", "Lamp", "WhiteTile" }, diagsMain.GetTests());
                    var step = diagsMain.GetTestStepperForTest("GreenTile").CurrentTestStep;
                    // StepImage is a path whose file must hold green.bmp's bytes. The test deletes
                    // that file itself; the source folder is removed in finally.
                    Assert.Equal(new byte[] { 66, 77, 1, 2 }, File.ReadAllBytes(step.StepImage));
                    File.Delete(step.StepImage);
                }
                finally
                {
                    Directory.Delete(source, true);
                }
            }
        }

        [Fact]
        public void RunSelectedTestsStepByStep_SavesJsonReports()
        {
            using (new SimulatedInstrument())
            {
                var diagsMain = SimulatedInstrument.Join();
                // Each event has its own AutoResetEvent. A successful WaitOne consumes the signal,
                // so every later step or test needs a new Set.
                var stepFinished = new AutoResetEvent(false);
                var testFinished = new AutoResetEvent(false);
                var selfTestFinished = new AutoResetEvent(false);
                diagsMain.TestRunner.StepFinished += () => stepFinished.Set();
                diagsMain.TestRunner.TestFinished += name => testFinished.Set();
                diagsMain.TestRunner.SelfTestFinished += () => selfTestFinished.Set();
                Assert.True(diagsMain.IsConnected);

                // As StepInstructionsDlg runs a queue of tests: load, read the steps, run one step per Next.
                diagsMain.LoadTest("SelfTest");
                // SelfTest has one step, and one RunTest raises SelfTestFinished. It must not also
                // raise TestFinished, or the non-blocking check after WhiteTile's first step would
                // find that event already set.
                Assert.Single(diagsMain.GetTestStepperForTest("SelfTest").TestSteps);
                diagsMain.RunTest("SelfTest");
                Assert.True(selfTestFinished.WaitOne(10000));
                var selfTestReport = diagsMain.GetSelfTestReport();

                diagsMain.LoadTest("WhiteTile");
                var stepper = diagsMain.GetTestStepperForTest("WhiteTile");
                Assert.Equal(new[] { "Place the instrument on the white tile.", "Lift the instrument." },
                    stepper.TestSteps.Select(s => s.StepInstructions));
                Assert.NotNull(stepper.TestSteps[0].StepImage);
                Assert.Null(stepper.TestSteps[1].StepImage);
                // WhiteTile has two steps. The first RunTest ends step one and raises only
                // StepFinished. The second RunTest runs step two and raises TestFinished.
                diagsMain.RunTest("WhiteTile");
                Assert.True(stepFinished.WaitOne(10000));
                Assert.False(testFinished.WaitOne(0));
                diagsMain.RunTest("WhiteTile");
                Assert.True(testFinished.WaitOne(10000));
                var report = diagsMain.GetTestReport("WhiteTile");

                var name = "Enterprise008_" + Guid.NewGuid().ToString("N");
                // The report is saved under the common application data folder as
                // <name>Results.json. The unique name lets finally delete exactly this file.
                var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "AlraLio", "Diagnostics", name + "Results.json");
                try
                {
                    diagsMain.WriteTestReport(name, report);
                    var saved = File.ReadAllText(file);
                    Assert.Contains("\"Test\": \"WhiteTile\"", saved);
                    // The saved report must mention step 2, so the second RunTest's step is
                    // recorded.
                    Assert.Contains("\"Step\": 2", saved);
                    Assert.Contains("\"Result\": \"Passed\"", saved);
                    Assert.Contains("\"Test\": \"SelfTest\"", selfTestReport);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        [Fact]
        public void UploadReport_TheUploadServiceHoldsIt()
        {
            using (var services = new DiagnosticsWebServices())
            {
                // Joined with the upload URL, the upload service keeps each report as a file under
                // services.Reports.
                var diagsMain = SimulatedInstrument.Join(services.UploadUrl);
                const string report = "{ \"Test\": \"WhiteTile\", \"Result\": \"Passed\" }";

                Assert.True(diagsMain.SendTestResults(report));

                // Exactly one file must be stored, its name ending in testResult.json and its text
                // equal to the report sent.
                var stored = Directory.GetFiles(services.Reports).Single();
                Assert.EndsWith("testResult.json", stored);
                Assert.Equal(report, File.ReadAllText(stored));
            }
        }

        /// <summary>
        /// CheckForNewTests' own calls with its own binding (the service credentials in the code are
        /// placeholders that SimpleAES cannot decrypt, so the method itself stops before the service).
        /// </summary>
        [Fact]
        public void NewTests_DownloadedFromTheTestServiceAndPushedToTheDevice()
        {
            using (var services = new DiagnosticsWebServices())
            using (var device = new SimulatedInstrument())
            {
                // Scripts sit in one folder per model. Only the VS3 folder's script should be
                // listed, so OtherModel never reaches the device.
                Directory.CreateDirectory(Path.Combine(services.Tests, "VS3"));
                Directory.CreateDirectory(Path.Combine(services.Tests, "CF57"));
                File.WriteAllText(Path.Combine(services.Tests, "VS3", "Black.dast"), "[BlackTrap]\nversion=1.1\nstep1.en=Measure the black trap.\n");
                File.WriteAllText(Path.Combine(services.Tests, "CF57", "Other.dast"), "[OtherModel]\nstep1.en=x\n");
                var diagsMain = SimulatedInstrument.Join();
                // A second InstrumentManager over a new VS3100XDS4Driver feeds TestPutter. Its
                // pushes appear in diagsMain's list because the instrument is shared within the
                // process.
                var instrumentManager = new InstrumentManager(new VS3100XDS4Driver());
                var testPutter = new TestPutter(instrumentManager);
                var scriptPath = Path.Combine(Path.GetTempPath(), "Diagnostics_" + Guid.NewGuid().ToString("N"));
                var diagClient = new DiagnosticsClient(new BasicHttpsBinding { MaxReceivedMessageSize = 2147483646 }, new EndpointAddress(services.TestsUrl));

                var result = diagClient.GetListByModel("user", "password", "VS3");
                Assert.Equal(0, result.ErrorNumber);
                // Only published scripts are downloaded. Each one's data is pushed through the
                // temporary scriptPath folder, which is removed after all pushes.
                foreach (var script in result.ScriptListing.Where(script => script.IsPublished))
                    testPutter.PushBinaryData(scriptPath, script, diagClient.Download("user", "password", script.ScriptID).ScriptData);
                Directory.Delete(scriptPath, true);

                Assert.Equal(new[] { "BlackTrap", "Lamp", "WhiteTile" }, diagsMain.GetTests());
                // The version comes from the downloaded script's version=1.1 line.
                Assert.Equal("1.1", diagsMain.GetTestVersions(new[] { "BlackTrap" }).Single());
            }
        }
    }
}
