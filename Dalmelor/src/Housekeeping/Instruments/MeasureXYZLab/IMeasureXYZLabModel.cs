using System;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Measurement;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
    /// <summary>
    /// Measurement access for the XYZ/Lab check dialog. Each Measure or Poll raises at most one of
    /// the three outcome events.
    /// </summary>
    public interface IMeasureXYZLabModel
    {
        /// <summary>
        /// Fires when a measurement completes
        /// </summary>
        event Action<IMeasurement> MeasurementComplete;
        /// <summary>
        /// Fires if we encounter an error when measuring
        /// </summary>
        event Action<Exception> MeasurementError;
        /// <summary>
        /// Fires when the measurement is cancelled
        /// </summary>
        event Action MeasurementCancelled;

        /// <summary>
        /// Connects to the instrument and takes a measurement
        /// </summary>
        void Measure();
        /// <summary>
        /// Connects to the instrument and performs a poll
        /// </summary>
        void Poll();
        /// <summary>
        /// Aborts any measurements
        /// </summary>
        void AbortMeasurement();

        /// <summary>
        /// Whether it is a user activated (Xrite iO, EyeOne) instrument
        /// </summary>
        bool IsUserActivated { get; }
        /// <summary>
        /// Whether it is a software activated instrument
        /// </summary>
        bool IsSoftwareActivated { get; }
        /// <summary>
        /// Whether it is user direct activated
        /// </summary>
        bool IsUserDirect { get; }

        /// <summary>
        /// The calculated DE
        /// </summary>
        double DE { get; }
        /// <summary>
        /// The XYZLAB values of the instrument's calibration reference
        /// </summary>
        XYZLAB ReferenceXYZLAB { get; }
        /// <summary>
        /// The measured XYZLAB values
        /// </summary>
        XYZLAB MeasuredXYZLAB { get; set; }
    }
}
