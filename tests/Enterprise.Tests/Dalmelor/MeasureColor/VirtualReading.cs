/*
 * Takes one reading of the Virtual instrument through a MeasurementModel. It overwrites the
 * instrument's 0/45 readings file with one flat curve, connects if needed, triggers the
 * measurement and blocks until the model raises MeasurementCompleted. A finally block then
 * unsubscribes, disconnects and writes the saved file contents back.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Dalmelor.Measurement;
using InstrumentDrivers.Virtual;
using Xunit;
using EGeometry = ColorLibWrapper.ColorSpace.EGeometry;

namespace Enterprise.Tests.Dalmelor
{
    /// <summary>
    /// The Measure button of the measurement panel (MeasurementViewModel) on the model beneath it,
    /// with the Virtual instrument's readings file holding one flat reading for the measurement;
    /// the fixture's readings come back afterwards.
    /// </summary>
    internal static class VirtualReading
    {
        public static void Measure(MeasurementModel measurement, double reflectancePercent)
        {
            var file = new VirtualInstrumentUtility().VirtualMeasurementsFile(EGeometry.Geometry045);
            // Read before the overwrite so the finally block can restore the fixture's readings.
            var readings = File.ReadAllText(file);
            var completed = new ManualResetEvent(false);
            // Kept in a variable so the same delegate can be removed in the finally block.
            MeasurementDelegate onCompleted = m => completed.Set();
            measurement.MeasurementCompleted += onCompleted;
            try
            {
                // For example, 58 becomes "58.00" written 31 times, comma-separated, in invariant
                // culture.
                File.WriteAllText(file, string.Join(",", Enumerable.Repeat(reflectancePercent.ToString("0.00", CultureInfo.InvariantCulture), 31)));
                measurement.VerifyConnectionCreated();
                if (!measurement.IsInstrumentConnected())
                {
                    measurement.ConnectForMeasurement();
                }
                Assert.False(measurement.IsCalibrationRequired());
                measurement.TriggerMeasurement();
                // A timeout after 30 seconds fails the assertion, and the finally block still
                // restores everything.
                Assert.True(completed.WaitOne(TimeSpan.FromSeconds(30)), "the Virtual instrument did not complete the measurement");
            }
            finally
            {
                measurement.MeasurementCompleted -= onCompleted;
                measurement.DisconnectMeasurement();
                File.WriteAllText(file, readings);
            }
        }
    }
}
