/*
 * Sits between the form and the instrument. It forwards test listing, loading, reports and
 * versions to one InstrumentManager, dispatches runs to TestRunner, and holds the language code
 * used for description and step lookups. The built-in Analytics and SelfTest tests are recognised
 * by their ETestType names and need no script loaded. It also downloads published scripts for
 * model "VS3" from a web service and pushes them to the device through TestPutter, writes JSON
 * reports to disk, and sends results through TestResultSender.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using diagnostics.Properties;
using Corporate.Diagnostics;
using SoldaTix.Utility;
using NLog;
using BELVINOR.Corporate.Diagnostics.WebServices;
using System;
using System.ServiceModel;

namespace diagnostics
{
    public class DiagsMain
    {
        private readonly InstrumentManager _instrumentManager;
        private readonly TestPutter _testPutter;
        private readonly TestResultSender _testResultSender;
        /// <summary>
        /// Null until SetLanguage is called, and passed as-is to every description and step lookup.
        /// </summary>
        private string _languageCode;
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
        public TestRunner TestRunner { get; private set; }

        public bool IsConnected
        {
            get
            {
                try
                {
                    // Every read of this property calls Connect. An exception of any type yields
                    // false instead of propagating.
                    _instrumentManager.Connect();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        public DiagsMain(InstrumentManager instrumentManager, TestRunner testRunner, TestPutter testPutter,
            TestResultSender testResultSender)
        {
            _instrumentManager = instrumentManager;
            TestRunner = testRunner;
            _testPutter = testPutter;
            _testResultSender = testResultSender;
        }

        public void AddTestsFromFile(string filePath)
        {
            _testPutter.PutTestOnDevice(filePath);
        }

        public List<string> GetTests()
        {
            return _instrumentManager.GetTestList(); 
        }

        public void LoadTest(string test)
        {
            // The built-in tests have nothing to load on the instrument, so they return here; any
            // other name is loaded by name.
            if (test.In(ETestType.Analytics.ToString(), ETestType.SelfTest.ToString()))
            {
                return;
            }
            _instrumentManager.LoadTest(test);
        }

        public void RunTest(string test)
        {
            // Names are compared exactly, so only "Analytics" and "SelfTest" take the built-in
            // paths; every other name is started as a diagnostics script.
            if (test == ETestType.Analytics.ToString())
            {
                TestRunner.StartAnalytics();
            }
            else if (test == ETestType.SelfTest.ToString())
            {
                TestRunner.StartSelfTest();
            }
            else
            {
                TestRunner.StartDiagnosticsTest(test);
            }
        }

        public void SetLanguage(string langCode)
        {
            _languageCode = langCode;
        }

        public List<string> GetTestDescriptions()
        {
            // This overload queries the device's list again. The form uses the overload that takes
            // names, so its descriptions match the list it already holds.
            return _instrumentManager.GetTestList().Select(
               testName => _instrumentManager.GetTestDescription(testName.Trim(), _languageCode)).ToList();
        }

        public List<string> GetTestDescriptions(IEnumerable<string> testNames)
        {
            // Each name is trimmed before lookup. The result keeps the input's order and count,
            // one description per name.
            return testNames.Select(
                testName => _instrumentManager.GetTestDescription(testName.Trim(), _languageCode)).ToList();
        }

        public List<string> GetTestVersions()
        {
            return _instrumentManager.GetTestList().Select(testName => _instrumentManager.GetTestVersion(testName.Trim())).ToList();
        }

        public List<string> GetTestVersions(IEnumerable<string> testNames)
        {
            return testNames.Select(testName => _instrumentManager.GetTestVersion(testName.Trim())).ToList();
        }

        public TestStepper GetTestStepperForTest(string testName)
        {
            // A new reader is made on each call, so it uses whatever language code is current.
            var tsr = new TestStepReader(_instrumentManager, _languageCode);
            return tsr.CreateTestStepper(testName);
        }

        public void CheckForNewTests()
        {
            try
            {
                // Downloaded scripts are staged in a "Diagnostics" folder under the temp path,
                // which is deleted recursively after every published script has been pushed.
                var scriptPath = Path.Combine(Path.GetTempPath(), "Diagnostics");
                // The receive limit is raised to just under int.MaxValue, so large script payloads
                // are not rejected by the binding's default limit.
                var diagToolSoapBinding = new BasicHttpsBinding { MaxReceivedMessageSize= 2147483646 };
                var diagClient = new DiagnosticsClient(diagToolSoapBinding, new EndpointAddress(Settings.Default.ReceiveNewTestsURL));
                var aes = new SimpleAES();
                var authenticationKey = aes.DecryptString("ENCRYPTED_AUTHENTICATION_KEY_PLACEHOLDER");
                var approvedModelNoKey = aes.DecryptString("ENCRYPTED_APPROVED_MODEL_KEY_PLACEHOLDER");
                var result = diagClient.GetListByModel(authenticationKey, approvedModelNoKey, "VS3");
                // ErrorNumber 0 means success. Any other value is logged with the service's
                // message, and nothing is downloaded.
                if (result.ErrorNumber == 0)
                {
                    // Only published scripts are fetched. A download with a null result or no
                    // ScriptData is skipped silently.
                    foreach (var script in result.ScriptListing.Where(script => script.IsPublished))
                    {
                        var downResult = diagClient.Download(authenticationKey, approvedModelNoKey, script.ScriptID);
                        if (downResult?.ScriptData != null)
                        {
                            _testPutter.PushBinaryData(scriptPath, script, downResult.ScriptData);
                        }
                    }
                    Directory.Delete(scriptPath, true);
                }
                else
                {
                    var errLog = string.Format("An error occurred attempting to query the web service for more tests. Error code: {0} | error message: {1}", result.ErrorNumber, result.ErrorMessage);
                    _logger.Error(errLog);
                }

            }
            catch (Exception ex)
            {
                // Every exception, whether from the web calls, the push or the folder deletion, is
                // logged here and swallowed, so callers never see it.
                _logger.Error(string.Format("An error occurred attempting to query the web service for more tests.{0}{1}", Environment.NewLine, ex));
            }
        }

        public string GetTestReport(string testName)
        {
            return _instrumentManager.GetTestReport(testName);
        }

        public string GetSelfTestReport()
        {
            return _instrumentManager.GetSelfTestReport();
        }

        public string GetAnalyticsReport()
        {
            return _instrumentManager.GetAnalyticsReport();
        }

        public void WriteTestReport(string testName, string report)
        {
            // Reports go to a fixed subfolder of the common application data folder, e.g. test
            // "SelfTest" writes SelfTestResults.json there, replacing any earlier file.
            var path = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "AlraLio", "Diagnostics");
            var fileName = Path.Combine(path, testName + "Results.json");
            if (!Directory.Exists(path))
            {
                // CreateDirectory also creates any missing parent folders along the path.
                Directory.CreateDirectory(path);
            }
            File.WriteAllText(fileName, report);
        }

        public string GetAnalyticsVersion()
        {
            return _instrumentManager.GetAnalyticsVersion();
        }

        public string GetAnalyticsDescription()
        {
            return _instrumentManager.GetAnalyticsDescription(_languageCode);
        }

        public string GetSelfTestVersion()
        {
            return _instrumentManager.GetSelfTestVersion();
        }

        public string GetSelfTestDescription()
        {
            return _instrumentManager.GetSelfTestDescription(_languageCode);
        }

        public bool SendTestResults(string testResults)
        {
            return _testResultSender.Send(testResults);
        }
    }
}
