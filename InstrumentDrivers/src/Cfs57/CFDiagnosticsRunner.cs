/*
 * Runs six fixed instrument self-tests through an IXDS4Driver and turns each reply into a
 * pass/fail diagnostic result. RunDiagnostics calls the test methods in a set order. Each test
 * sends a short command, either as text through Execute or as bytes through ExecuteLongCommand
 * with its own timeout, and passes the reply to CreateDiagnosticResult. A reply counts as a pass
 * only when, once trimmed and upper-cased, it equals PASSED. Driver failures are logged and
 * thrown, so one failing call stops the whole run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using InstrumentDrivers.InstrumentDriverService;
using log4net;
using SoldaTix.Utility;
using InstrumentDrivers.Ci5x;

namespace InstrumentDrivers.Cfs57
{
    internal class CFDiagnosticsRunner
    {
        /// <summary>
        /// Command strings are sent to the instrument as they are. The three slow tests (EPROM
        /// 4000, general optics 7500, RAM 4500) go through ExecuteLongCommand with those timeouts;
        /// the other tests go through Execute.
        /// </summary>
        private const string CommandEEPROMTest = "2Y";
        private const string CommandEPROMTest = "3Y";
        private const string CommandGeneralOpticsTest = "5Y";
        private const string CommandKeyboardTest = "4Y";
        private const string CommandPowerSupplyTest = "0Y";
        private const string CommandRAMTest = "1Y";
        /// <summary>
        /// Compared against the trimmed, invariant upper-cased reply, so "passed" or " PASSED\r\n"
        /// both count as a pass. It is also stored in extendedData as the expected value.
        /// </summary>
        private const string ExpectedResult = "PASSED";

        /// <summary>
        /// Ask instrument to run various diagnostic tests and return result
        /// </summary>
        public static List<IDiagnosticResult> RunDiagnostics(IXDS4Driver driver)
        {
            // Tests run one after another in list order. Because the list is built in a single
            // expression, an exception from any test propagates and the results of earlier tests
            // are not returned.
            return new List<IDiagnosticResult>
                       {
                           RunEEPROMDiagnostics(driver),
                           RunEPROMDiagnostics(driver),
                           RunGeneralOpticsDiagnostics(driver),
                           RunKeyboardDiagnostics(driver),
                           RunPowerSupplyDiagnostics(driver),
                           RunRAMDiagnostics(driver)
                       };
        }

        private static IDiagnosticResult RunEEPROMDiagnostics(IXDS4Driver driver)
        { 
            string response = Execute(driver, CommandEEPROMTest);
            return CreateDiagnosticResult("EEPROM_TEST", response);
        }

        private static IDiagnosticResult RunEPROMDiagnostics(IXDS4Driver driver)
        {
            string response = ExecuteLongCommand(driver, CommandEPROMTest, 4000);
            return CreateDiagnosticResult("EPROM_TEST", response);
        }

        private static IDiagnosticResult RunGeneralOpticsDiagnostics(IXDS4Driver driver)
        {
            string response = ExecuteLongCommand(driver, CommandGeneralOpticsTest, 7500);
            return CreateDiagnosticResult("GENERAL_OPTICS_TEST", response);
        }

        private static IDiagnosticResult RunKeyboardDiagnostics(IXDS4Driver driver)
        {
            string response = Execute(driver, CommandKeyboardTest);
            return CreateDiagnosticResult("KEYBOARD_TEST", response);
        }

        private static IDiagnosticResult RunPowerSupplyDiagnostics(IXDS4Driver driver)
        {
            string response = Execute(driver, CommandPowerSupplyTest);
            return CreateDiagnosticResult("POWER_SUPPLY_TEST", response);
        }

        private static IDiagnosticResult RunRAMDiagnostics(IXDS4Driver driver)
        { 
            string response = ExecuteLongCommand(driver, CommandRAMTest, 4500);
            return CreateDiagnosticResult("RAM_TEST", response);
        }

        private static string Execute(IXDS4Driver driver, String cmd)
        {
            String result = driver.Execute(cmd);
            // An empty reply is the only failure signal on this path. The driver's last error text
            // and code then go into the log and the exception.
            if (StringUtils.IsEmpty(result))
            {
                throw CreateAndLogException(
                    driver.GetLastErrorString(),
                    GetErrorCodeHex(driver),
                    "Execute : " + cmd);
            }
            return result;
        }

        private static string ExecuteLongCommand(IXDS4Driver driver, string cmd, uint timeout)
        {
            // The command goes out as ASCII bytes, and the length passed is the byte count, so no
            // terminator is added.
            byte[] cmdInBytes = System.Text.Encoding.ASCII.GetBytes(cmd);
            byte[] cmdReturnBuffer = new byte[100];

            // The driver is offered one byte less than the buffer size, so the last byte stays
            // zero. A return value of zero or less is treated as failure.
            if (driver.ExecuteBinary(cmdInBytes, (uint)cmdInBytes.Length, timeout, cmdReturnBuffer, (uint)(cmdReturnBuffer.Length - 1)) <= 0)
            {
                throw CreateAndLogException(
                    driver.GetLastErrorString(),
                    GetErrorCodeHex(driver),
                    "ExecuteBinary : " + cmd);
            }

            // The whole 100-byte buffer is decoded and trailing NUL bytes are trimmed, so a 6-byte
            // reply PASSED comes back as exactly that string.
            return System.Text.Encoding.ASCII.GetString(cmdReturnBuffer).TrimEnd('\0');
        }

        private static Exception CreateAndLogException(String msg, String statusCode, String cmd)
        {
            // Logs the error, then returns the exception rather than throwing it, so callers write
            // throw CreateAndLogException(...). The message is the driver's error text and the
            // inner exception carries the hex status code.
            Log.Error(String.Format("Error While Performing Command [{0}]: StatusCode[{1}]  Description[{2}]",
                cmd, statusCode, msg));

            return new Exception(msg, new Exception(statusCode));
        }

        private static string GetErrorCodeHex(IXDS4Driver driver)
        {
            // Formats the driver's last error code as uppercase hex; for example, 255 becomes
            // "0xFF".
            return "0x" + driver.GetLastErrorCode().ToString("X");
        }

        private static IDiagnosticResult CreateDiagnosticResult(string diagName, string cmdResult)
        {
            // Case and surrounding whitespace are ignored. Any other text, such as a failure
            // description, makes the test fail.
            var isTestPassed = cmdResult.Trim().ToUpper(CultureInfo.InvariantCulture).Equals(ExpectedResult);
            // extendedData holds the test name, the expected PASSED and the trimmed reply in its
            // original case.
            var results = new DiagnosticResultDTO
            {
                testPassed = isTestPassed,
                testPassedSpecified = true,
                extendedData = new[] { diagName, ExpectedResult, cmdResult.Trim() }
            };
            return new DiagnosticResult(diagName, results);
        }

        private static readonly ILog Log = LogManager.GetLogger(typeof (CFDiagnosticsRunner));
    }
}
