/*
 * Declares the driver for a portable instrument that keeps samples. A caller creates a connection,
 * opens it with ConnectPortable, reads stored data in full, by index or by range, and closes it
 * with DisconnectPortable.
 */
using System.Collections.Generic;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;

namespace InstrumentDrivers
{
    /// <summary>
    /// Portable instrument driver: connects and reads back the samples stored on the device.
    /// </summary>
    public interface IWombatPortableDriver
    {
        bool IsConnectionCreated();
        void CreateAutoConnection(InstrumentType instrumentType);
        void CreateLastKnownConnectionFor(InstrumentType instrumentType);
        void ConnectPortable();
        void DisconnectPortable();
        bool IsConnected();
        void DestroyConnection();

        IEnumerable<IMeasurement> RetrieveStoredMeasurements();
        IMeasurement RetrieveStoredMeasurement(int sampleIndex);
        int MaximumSamplesToRetrieve { get; }
        int GetNumberOfStoredMeasurements();
        /// <summary>
        /// The default of 4000 is compiled into each calling assembly, so changing it affects only
        /// callers that are rebuilt. MaximumSamplesToRetrieve is a separate value.
        /// </summary>
        IEnumerable<IStoredSample> RetrievedStoredSamples(int maxValues = 4000);
        IEnumerable<IStoredSample> RetrievedStoredSamplesRanged(int startSampleIndex, int endSampleIndex);

        void ConnectForInstrumentInformation();
        void DisconnectInstrumentInformation();
        string GetSerialNumber();
        string GetFirmwareVersion();
        string GetModelNumber();
        double[] GetCalibrationPlaqueValues();
        string[] GetCalibrationWavelengths();
        bool IsGlossSuppliedWithMeasurement();
    }
}
