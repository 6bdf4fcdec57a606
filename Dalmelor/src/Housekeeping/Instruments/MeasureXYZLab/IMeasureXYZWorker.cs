/*
 * Declares the poll and measure calls and the complete, cancel and error events that a measurement
 * worker exposes.
 */
using System;
using InstrumentDrivers.Measurement;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
    // Always poll when calibrating
    public interface IMeasureXYZWorker
    {
        event OnMeasurementCompleteDelegate MeasurementComplete;
        event Action MeasurementCancelled;
        event OnErrorDelegate ErrorEncountered;

        void Poll();
        void Measure();
    }
}
