/*
 * Wraps an instrument driver that takes text commands and returns text replies, turning each
 * public method into one or two formatted commands. Diagnostics commands carry a test name.
 * Analytics and SelfTest are chosen by comparing the test name with ETestType names, and they use
 * their own command sets. TestRunner calls the run and Done-status methods here and polls the
 * status replies. Reports and step images travel as files in the temp folder: the device is given
 * a path to write to, and this class then reads the file. Where a reply is checked, a failure
 * becomes an InstrumentException built from the driver's last error code and text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using InstrumentDrivers;
using NLog;

namespace diagnostics
{
    public class InstrumentManager
    {
        private readonly ILogger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Command templates for string.Format, whose placeholders take a test name, language code,
        /// step number, file path or query key. For example, DiagnosticsTranslateCmd with "en",
        /// "TestA" and 2 becomes "Diagnostics Translate en TestA 2".
        /// </summary>
        private const string DiagnosticsListCmd = "Diagnostics List";
        private const string DiagnosticsPutCmd = "DiagnosticsPut {0}";
        private const string DiagnosticsLoadCmd = "DiagnosticsLoad {0}";
        private const string DiagnosticsRunCmd = "DiagnosticsRun {0}";
        private const string DiagnosticsReportCmd = "DiagnosticsReport {0} {1}";
        private const string DiagnosticsDoneCmd = "DiagnosticsDone";
        private const string DiagnosticsTranslateCmd = "Diagnostics Translate {0} {1} {2}";
        private const string DiagnosticsImageCmd = "DiagnosticsImage {0} {1} {2}";
        private const string DiagnosticsQueryCmd = "Diagnostics Query {0} {1}";

        private const string SelfTestPutCmd = "SelfTestPut {0}";
        private const string SelfTestRunCmd = "SelfTestRun";
        private const string SelfTestReportCmd = "SelfTestReport {0}";
        private const string SelfTestDoneCmd = "SelfTestDone";
        private const string SelfTestQueryCmd = "SelfTest Query {0}";
        private const string SelfTestTranslateCmd = "SelfTest Translate {0}";
        private const string SelfTestImageCmd = "SelfTestImage {0}";

        private const string AnalyticsPutCmd = "AnalyticsPut {0}";
        private const string AnalyticsRunCmd = "AnalyticsRun";
        private const string AnalyticsReportCmd = "AnalyticsReport {0}";
        private const string AnalyticsDoneCmd = "AnalyticsDone";
        private const string AnalyticsQueryCmd = "Analytics Query {0}";
        private const string AnalyticsTranslateCmd = "Analytics Translate {0}";
        private const string AnalyticsImageCmd = "AnalyticsImage {0}";

        private const string DastPutCmd = "DastPut {0}";

        /// <summary>
        /// All device traffic goes through this driver: Execute sends one command string and
        /// returns the reply text.
        /// </summary>
        private readonly IXDS4Driver _driver;

        public InstrumentManager(IXDS4Driver driver)
        {
            _driver = driver;
        }

        /// <summary>
        /// On success nothing happens. When the driver reports failure, CreateAndLogException
        /// throws an InstrumentException.
        /// </summary>
        public void Connect()
        {
            if (!_driver.Connect())
                CreateAndLogException("connect");
        }

        public void Disconnect()
        {
            if( !_driver.Disconnect() )
                CreateAndLogException( "connect" );
        }

        /// <summary>
        /// Never returns normally. It reads the driver's last error code and text, logs them with
        /// the command, and throws an InstrumentException whose message is "cmd:code:text".
        /// </summary>
        private Exception CreateAndLogException(string cmd)
        {
            var errorCode = _driver.GetLastErrorCode();
            var errorString = _driver.GetLastErrorString();
            _logger.Error($"Error While Performing Command [{cmd}]: StatusCode[{errorCode}]  Description[{errorString}]");
            throw new InstrumentException($"{cmd}:{errorCode}:{errorString}");
        }

        /// <summary>
        /// Connects, asks for the test list and splits the reply on newlines, dropping empty lines
        /// and trimming each name. For example, "TestA\r\nTestB\n" gives TestA and TestB, because
        /// Trim also removes the '\r'.
        /// </summary>
        public List<string> GetTestList()
        {
            try
            {
                Connect();
                return _driver.Execute( DiagnosticsListCmd )
                    .Split( new[] {'\n'}, StringSplitOptions.RemoveEmptyEntries )
                    .Select( testName => testName.Trim() ).ToList();
            }
            catch ( InstrumentException e )
            {
                // Every failure is logged, shown in a message box and turned into an empty list,
                // so callers cannot tell an error apart from a device with no tests.
                _logger.Error( $"An connection error occurred attempting to GetTestLists. {e.Message}" );
                MessageBox.Show( Strings.ConnectionError + ": "  + e.Message );
                return new List<string>();
            }
            catch ( Exception e )
            {
                _logger.Error( $"An general error occurred attempting to GetTestList. {e.Message}" );
                MessageBox.Show( Strings.GeneralError + ": " + e.Message );
                return new List<string>();
            }
        }
        
        public void LoadTest( string test )
        {
            try
            {
                Connect();

                // Only the exact reply "DIAGNOSTICS 0x00" counts as loaded, and any other reply
                // throws. The throw is caught below, so a load failure reaches the log and a
                // message box rather than the caller.
                if ( _driver.Execute( string.Format( DiagnosticsLoadCmd, test ) ) != "DIAGNOSTICS 0x00" )
                    CreateAndLogException( DiagnosticsLoadCmd );
            }
            catch ( InstrumentException e )
            {
                _logger.Error( $"An connection error occurred attempting to LoadTest. {e.Message}" );
                MessageBox.Show( Strings.ConnectionError + ": " + e.Message );
            }
            catch ( Exception e )
            {
                _logger.Error( $"An general error occurred attempting to LoadTest. {e.Message}" );
                MessageBox.Show( Strings.GeneralError + ": " + e.Message );
            }
        }

        public void RunTest( string test )
        {
            try
            {
                // Only sends the run command. Completion is found later by TestRunner polling
                // CheckDiagnosticsTestStatus.
                _driver.Execute(string.Format(DiagnosticsRunCmd, test));
            }
            catch (InstrumentException e)
            {
                _logger.Error($"An connection error occurred attempting to RunTest. {e.Message}");
                MessageBox.Show(Strings.ConnectionError + ": " + e.Message);
            }
            catch (Exception e)
            {
                _logger.Error($"An general error occurred attempting to RunTest. {e.Message}");
                MessageBox.Show(Strings.GeneralError + ": " + e.Message);
            }
        }

        /// <summary>
        /// Returns the raw Done reply unchanged, and TestRunner matches its text.
        /// </summary>
        public string CheckDiagnosticsTestStatus()
        {
            return _driver.Execute(DiagnosticsDoneCmd);
        }

        public string CheckAnalyticsTestStatus()
        {
            return _driver.Execute(AnalyticsDoneCmd);
        }

        public string CheckSelfTestStatus()
        {
            return _driver.Execute(SelfTestDoneCmd);
        }

        /// <summary>
        /// Analytics and SelfTest are matched by their ETestType names and ignore the step. Any
        /// other name is treated as a diagnostics test and gets the step number appended.
        /// </summary>
        public string GetStepInstructions( string testName, string languageCode, int step )
        {
            if ( testName == ETestType.Analytics.ToString() )
                return _driver.Execute( string.Format( AnalyticsTranslateCmd, languageCode ) );

            if ( testName == ETestType.SelfTest.ToString() )
                return _driver.Execute( string.Format( SelfTestTranslateCmd, languageCode ) );

            return _driver.Execute( string.Format( DiagnosticsTranslateCmd, languageCode, testName, step ) );
        }

        public string GetTestDescription( string testName, string languageCode )
        {
            // The empty third argument leaves a trailing space, e.g. "Diagnostics Translate en
            // TestA ".
            return _driver.Execute( string.Format( DiagnosticsTranslateCmd, languageCode, testName, "" ) );
        }

        /// <summary>
        /// Sends the same image commands as RetrieveImageFile, but with "!" where that method sends
        /// a file path. GetStepImage uses this reply as the image file's extension.
        /// </summary>
        public string GetStepImageType( string testName, int stepNumber )
        {
            if ( testName == ETestType.Analytics.ToString() )
                return _driver.Execute( string.Format( AnalyticsImageCmd, "!" ) );

            if ( testName == ETestType.SelfTest.ToString() )
                return _driver.Execute( string.Format( SelfTestImageCmd, "!" ) );

            return _driver.Execute( string.Format( DiagnosticsImageCmd, testName, stepNumber, "!" ) );
        }

        public string GetStepImage( string testName, int stepNumber )
        {
            // The two round trips must run in this order, because the type reply forms the file
            // name that the device is then told to write to. For example, TestA, step 2 and reply
            // "png" give <temp>\TestAstepimg2.png.
            var imageType = GetStepImageType( testName, stepNumber );
            var filePath = Path.Combine( Path.GetTempPath(), testName + "stepimg" + stepNumber + "." + imageType );
            RetrieveImageFile( testName, stepNumber, filePath );

            // Null when no file appeared. The dialog's StepImage setter then leaves the previous
            // image in place.
            return File.Exists( filePath ) ? filePath : null;
        }

        void RetrieveImageFile( string testName, int stepNumber, string filePath )
        {
            if ( testName == ETestType.Analytics.ToString() )
                _driver.Execute( string.Format( AnalyticsImageCmd, filePath ) );
            else if ( testName == ETestType.SelfTest.ToString() )
                _driver.Execute( string.Format( SelfTestImageCmd, filePath ) );
            else
                _driver.Execute( string.Format( DiagnosticsImageCmd, testName, stepNumber, filePath ) );
        }

        public string GetTestReport( string testName )
        {
            // The device is told to write the report to <temp>\<testName>.json, which is read and
            // then deleted. The reply is only logged; if no file was written, ReadAllText throws
            // FileNotFoundException.
            var text = Path.Combine( Path.GetTempPath(), testName + ".json" );
            
            var result = _driver.Execute( string.Format( DiagnosticsReportCmd, testName, text ) );

            _logger.Info( "DiagnosticsReport returned: [" + result + "]" );

            var reportText = File.ReadAllText( text );
            File.Delete( text );
            return reportText;
        }

        public string GetAnalyticsReport()
        {
            const string fileName = "analytics.json";
            var text = Path.Combine( Path.GetTempPath(), fileName );
            var result = _driver.Execute( string.Format( AnalyticsReportCmd, text ) );

            _logger.Info( "AnalyticsReport returned: [" + result + "]" );
            // Any reply other than "<00>" throws an InstrumentException before the file is read,
            // and nothing in this method catches it.
            if (result != "<00>")
                CreateAndLogException("AnalyticsReportCmd");

            var reportText = File.ReadAllText( text );
            File.Delete( text );

            return reportText;
        }

        public string GetSelfTestReport()
        {
            const string testName = "SelfTest";
            var text = Path.Combine( Path.GetTempPath(), testName + ".json" );
            var result = _driver.Execute( string.Format( SelfTestReportCmd, text ) );

            _logger.Info( "SelfTestReport returned: [" + result + "]" );
            // Same check as in GetAnalyticsReport, with the report written to
            // <temp>\SelfTest.json.
            if (result != "<00>")
                CreateAndLogException("SelfTestReportCmd");

            var reportText = File.ReadAllText( text );
            File.Delete( text );

            return reportText;
        }

        public string GetTestVersion( string testName )
        {
            // The reply is returned as is, neither trimmed nor parsed.
            var version = _driver.Execute(string.Format(DiagnosticsQueryCmd, testName, "version"));
            _logger.Info("DiagnosticsQuery version returned: [" + version + "]");

            return version;
        }

        public int GetStepCount( string testName )
        {
            if (testName.In(new[] { ETestType.Analytics.ToString(), ETestType.SelfTest.ToString() }))
                return 1;

            // int.TryParse accepts surrounding whitespace, so "5\r\n" gives 5. A non-numeric reply
            // throws an ApplicationException that quotes the reply.
            var stepNumberString = _driver.Execute( string.Format( DiagnosticsQueryCmd, testName, "numberofsteps" ) );

            int stepNumber;

            if ( !int.TryParse( stepNumberString, out stepNumber ) )
                throw new ApplicationException( $"Could not retrieve number of steps for test {testName}, query returned [{stepNumberString}]" );

            return stepNumber;
        }

        /// <summary>
        /// Like the Analytics and Send methods below, this sends one command and discards the
        /// reply.
        /// </summary>
        public void RunSelftest()
        {
            _driver.Execute( SelfTestRunCmd );
        }

        public void Analytics()
        {
            _driver.Execute( AnalyticsRunCmd );
        }

        public void SendDiagnosticsTestToDevice( string testPath )
        {
            _driver.Execute( string.Format( DiagnosticsPutCmd, testPath ) );
        }

        public void SendAnalyticsToDevice( string testPath )
        {
            _driver.Execute( string.Format( AnalyticsPutCmd, testPath ) );
        }

        public void SendSelfTestToDevice( string testPath )
        {
            _driver.Execute( string.Format( SelfTestPutCmd, testPath ) );
        }

        public void SendDastPutCommand( string testPath )
        {
            _driver.Execute( string.Format( DastPutCmd, testPath ) );
        }

        public string GetAnalyticsVersion()
        {
            var version = _driver.Execute(string.Format(AnalyticsQueryCmd, "version"));
            _logger.Info("Analytics Query version returned: [" + version + "]");
            return version;
        }

        public string GetAnalyticsDescription(string languageCode)
        {
            var description = _driver.Execute(string.Format(AnalyticsTranslateCmd, languageCode));
            _logger.Info("Analytics Translate returned: [" + description + "]");
            return description;
        }

        public string GetSelfTestVersion()
        {
            var version = _driver.Execute(string.Format(SelfTestQueryCmd, "version"));
            _logger.Info("SelfTest Query version returned: [" + version + "]");
            
            return version;
        }

        public string GetSelfTestDescription( string languageCode )
        {
            var description = _driver.Execute( string.Format( SelfTestTranslateCmd, languageCode ) );
            _logger.Info( "SelfTest Translate returned: [" + description + "]" );
            return description;
        }
    }
}
