/*
 * These tests drive instrument drivers on one scripted FakeXds4Driver, whose results, error codes
 * and replies each test sets before acting. Most tests build an InstrumentDriverManager whose only
 * working driver is VS3100, with every other slot a NoInstrumentDriver. They check which event is
 * raised and what message its error carries. Others build the CF57, MR552, SP52 and MimeNex
 * drivers directly on the same device. Manager events are caught with Awaited, whose Wait returns
 * the value a handler passed to Set. One test compiles and runs a small program to check that a
 * throwing queued callback leaves its exit code at 0.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ColorLibWrapper;
using InstrumentDrivers;
using InstrumentDrivers.Cf57;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.MimeNex;
using InstrumentDrivers.MR552;
using InstrumentDrivers.SP52;
using InstrumentDrivers.Utility;
using InstrumentDrivers.Virtual;
using InstrumentDrivers.VS3100;
using Microsoft.CSharp;
using SoldaTix;
using SoldaTix.Utility;
using Xunit;

namespace Enterprise.Tests.InstrumentDrivers
{
    /// <summary>
    /// The error paths of a spot driver (VS3100) behind the manager, and the calibration events of the
    /// CF57 and on-device calibrating drivers, on a scripted device; a queued call that throws.
    /// </summary>
    public class DriverErrorPathTests
    {
        /// <summary>
        /// One device per test instance, shared by whichever driver the test builds; tests change
        /// its fields to script failures.
        /// </summary>
        private readonly FakeXds4Driver _device = new FakeXds4Driver();

        private InstrumentDriverManager CreateManager()
        {
            // A single NoInstrumentDriver fills every slot except the one that takes the VS3100
            // driver.
            var none = new NoInstrumentDriver();
            var vs3100 = new VS3100Driver(_device, new ColorLib(), new ThreadSleep(), new SpectralWriter());
            return new InstrumentDriverManager(none, none, none, none, none, none, new VirtualInstrumentUtility(),
                none, none, none, none, none, none, none, none, none, none, none, vs3100, none,
                new DelegateHelper(), new TestInstrumentSettings());
        }

        [Fact]
        public void ConnectionThatFailsLeavesNoInstrumentSelected()
        {
            var manager = CreateManager();
            // Makes the connection attempt fail, which the manager reports by throwing
            // ConnectionFailedException.
            _device.ConnectResult = false;

            var error = Assert.Throws<ConnectionFailedException>(() => manager.GetSpotDeviceAutoConnection(InstrumentType.VS3100));

            // After the failed connection no instrument is selected, so a later spot connection
            // throws ApplicationException.
            Assert.Equal(InstrumentType.None, manager.CurrentInstrumentType);
            Assert.Equal("Instrument error driver create connection failure", error.GetInstrumentDriverMessage());
            Assert.Throws<ApplicationException>(() => manager.ConnectForSpotMeasurement());
        }

        [Fact]
        public void FailedCalibrationStepRaisesCalibrateFailWithTheDeviceError()
        {
            var manager = CreateManager();
            manager.GetSpotDeviceAutoConnection(InstrumentType.VS3100);
            _device.CalibrateStepResult = false;
            _device.LastErrorCode = 5;
            _device.LastErrorString = "INSTRUMENT_ERROR_PARSE_CALIBRATION_STATUS_ERROR";
            var failed = new Awaited<ECalibrationType>();
            // Set takes the calibration type, which is passed straight through from the event.
            manager.CalibrateFail += failed.Set;

            manager.PerformSpotCalibration(ECalibrationType.White);

            Assert.Equal(ECalibrationType.White, failed.Wait());
            Assert.Equal("Parsing the calibration status failed.", manager.GetLastInstrumentErrorCode().GetInstrumentDriverMessage());
        }

        [Fact]
        public void CalibrationTypeTheDeviceDoesNotListRaisesCalibrateError()
        {
            var manager = CreateManager();
            manager.GetSpotDeviceAutoConnection(InstrumentType.VS3100);
            var error = new Awaited<Exception>();
            // The handler keeps only the exception and drops the calibration type.
            manager.CalibrateError += (type, exception) => error.Set(exception);

            // The scripted device does not list Gray, so CalibrateError is raised instead of a
            // calibration step.
            manager.PerformSpotCalibration(ECalibrationType.Gray);

            Assert.Equal("Calibration type [Gray] not supported", error.Wait().Message);
        }

        [Fact]
        public void QueuedCallThatThrowsDoesNotEndTheProgram()
        {
            // The test host ignores an exception that ends a pool thread (its legacy policy), so the call
            // is queued in a program of its own, under the default policy.
            var folder = Path.Combine(Path.GetTempPath(), "queuedcall_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var program = Path.Combine(folder, "QueuedCall.exe");
                // The assembly is referenced when compiling and its folder goes on MONO_PATH, so
                // the child program can load DelegateHelper.
                var soldaTix = typeof(DelegateHelper).Assembly.Location;
                // The child queues a throwing delegate, then sleeps two seconds so the callback
                // runs before Main returns.
                var compiled = new CSharpCodeProvider().CompileAssemblyFromSource(
                    new CompilerParameters(new[] { soldaTix }, program) { GenerateExecutable = true },
                    "class QueuedCall { static void Main() { new SoldaTix.DelegateHelper().BeginInvoke(() => { " +
                    "throw new System.InvalidOperationException(\"The screen could not show the result\"); }); " +
                    "System.Threading.Thread.Sleep(2000); } }");
                // Any compile error would leave no executable to run.
                Assert.Empty(compiled.Errors);
                var start = new ProcessStartInfo("mono", "\"" + program + "\"") { UseShellExecute = false };
                start.EnvironmentVariables["MONO_PATH"] = Path.GetDirectoryName(soldaTix);
                using (var process = Process.Start(start))
                {
                    // Waits up to a minute; exit code 0 shows the thrown exception did not end the
                    // process.
                    Assert.True(process.WaitForExit(60000));
                    Assert.Equal(0, process.ExitCode);
                }
            }
            finally
            {
                // Runs even when an assertion fails, so the temp folder is always removed.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void GrayCalibrationWhoseReadingFailsIsNotReportedAsSuccessful()
        {
            // Built directly rather than through the manager, with no connection step before
            // calibration.
            var cf57 = new Cf57Driver(_device, new ColorLib(), new TestInstrumentSettings());
            // A failed reading during gray calibration must raise only MeasurementError, never
            // CalibrateSuccess.
            _device.MeasureResult = false;
            var events = new List<string>();
            cf57.MeasurementError += exception => events.Add("MeasurementError");
            cf57.CalibrateSuccess += type => events.Add("CalibrateSuccess");

            cf57.PerformSpotCalibration(ECalibrationType.Gray);

            Assert.Equal(new[] { "MeasurementError" }, events);
        }

        [Theory]
        [InlineData(InstrumentType.MR552)]
        [InlineData(InstrumentType.SP52)]
        [InlineData(InstrumentType.MimeNex)]
        public void CalibrationStepTheDeviceCompletesRaisesCalibrateSuccess(InstrumentType instrument)
        {
            var settings = new TestInstrumentSettings();
            // The version reply, whose second word the SP52 driver reads as the model on connecting.
            _device.Replies["SV"] = "V1 " + instrument;
            IWombatDriver driver;
            switch (instrument)
            {
                case InstrumentType.MR552: driver = new MR552Driver(_device, new ColorLib(), new ThreadSleep(), settings); break;
                case InstrumentType.SP52: driver = new SP52Driver(_device, new ColorLib(), new ThreadSleep(), settings); break;
                // MimeNex takes the device in two constructor arguments.
                default: driver = new MimeNexDriver(_device, _device, new ColorLib(), new ThreadSleep(), settings); break;
            }
            // Connects first; for SP52 this reads the "SV" reply set above.
            driver.CreateAutoConnection(instrument);
            var events = new List<string>();
            driver.CalibrateSuccess += type => events.Add("CalibrateSuccess " + type);
            driver.CalibrateException += (type, exception) => events.Add("CalibrateException " + exception.Message);

            driver.PerformSpotCalibration(ECalibrationType.White);

            // Exactly one event is expected; any CalibrateException would add a second entry.
            Assert.Equal(new[] { "CalibrateSuccess White" }, events);
        }

        [Fact]
        public void FailedMeasurementRaisesMeasurementErrorWithMessageAndHexCode()
        {
            var manager = CreateManager();
            manager.GetSpotDeviceAutoConnection(InstrumentType.VS3100);
            // The spot measurement connection is opened before the device is scripted to fail.
            manager.ConnectForSpotMeasurement();
            _device.MeasureResult = false;
            // 0x1A is 26; the error number is expected back as the text "0x1A".
            _device.LastErrorCode = 0x1A;
            _device.LastErrorString = "INSTRUMENT_ERROR_LAMP_WEAK";
            var error = new Awaited<Exception>();
            manager.MeasurementError += error.Set;

            manager.PerformSpotMeasurement();

            var exception = error.Wait();
            Assert.Equal("Lamp is weak and measurements may be inaccurate.", exception.GetInstrumentDriverMessage());
            Assert.Equal("0x1A", exception.GetInstrumentErrorNumber());
        }
    }
}
