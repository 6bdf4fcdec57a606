/*
 * Runs instrument manager calls against a simulated instrument and checks the name of the
 * exception type each one throws, and its message where one is given. Each case connects first.
 * The Connect case then sets XDS4_INSTRUMENT_DIR to an "absent" subfolder of the device folder
 * before connecting again.
 */
using System;
using System.IO;
using diagnostics;
using InstrumentDrivers.VS3100;
using Xunit;

namespace Enterprise.Tests.Diagnostics
{
    /// <summary>The instrument protocol's error branches, on the simulated instrument.</summary>
    [Collection("008 simulated instrument")]
    public class InstrumentManagerTests
    {
        [Theory]
        [InlineData("Connect", "InstrumentException", "connect:1:No instrument connected")]
        [InlineData("StepCount", "ApplicationException", "Could not retrieve number of steps for test Missing, query returned [<01>]")]
        [InlineData("SelfTestReport", "InstrumentException", "SelfTestReportCmd:6:The self test has not run")]
        [InlineData("AnalyticsReport", "InstrumentException", "AnalyticsReportCmd:6:Analytics has not run")]
        [InlineData("TestReport", "FileNotFoundException", null)]
        public void FailedCommand_Throws(string call, string exceptionType, string message)
        {
            // The using block disposes the simulated instrument at the end of each case.
            using (var device = new SimulatedInstrument())
            {
                var instrumentManager = new InstrumentManager(new VS3100XDS4Driver());
                // This connect runs before the environment variable changes, so only the second
                // Connect sees the altered path.
                instrumentManager.Connect();
                if (call == "Connect")
                    Environment.SetEnvironmentVariable("XDS4_INSTRUMENT_DIR", Path.Combine(device.Folder, "absent"));
                Action action;
                switch (call)
                {
                    case "Connect": action = instrumentManager.Connect; break;
                    case "StepCount": action = () => instrumentManager.GetStepCount("Missing"); break;
                    case "SelfTestReport": action = () => instrumentManager.GetSelfTestReport(); break;
                    case "AnalyticsReport": action = () => instrumentManager.GetAnalyticsReport(); break;
                    // The default branch serves the TestReport case, whose null message means only
                    // the exception type is checked.
                    default: action = () => instrumentManager.GetTestReport("Lamp"); break;
                }

                var exception = Record.Exception(action);

                // With exception?., a call that throws nothing fails this comparison against null
                // instead of raising NullReferenceException.
                Assert.Equal(exceptionType, exception?.GetType().Name);
                if (message != null)
                    Assert.Equal(message, exception.Message);
            }
        }
    }
}
