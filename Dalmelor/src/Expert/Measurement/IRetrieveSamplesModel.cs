/*
 * Reads stored samples from a portable instrument. After the first batch, the current sample count
 * decides whether more remain and starts fetching them, with completion or an exception reported
 * through events.
 */
using System;
using System.Collections.Generic;
using InstrumentDrivers.Ci6x;
using Dalmelor.Measurement;

namespace Dalmelor.Expert.Measurement
{
    public interface IRetrieveSamplesModel
    {
        void RetrieveSamplesFromDevice();

        IStoredSample SelectedPortableSample { get; set; }

        IEnumerable<IStoredSample> PortableSamples { get; }

        bool AreMorePortableSamplesAvailable(int numberOfCurrentSamples);

        void StartGetRemainingSamples(int numberOfCurrentSamples);

        event RetrieveSamplesDelegate GetRemainingSamplesCompleted;

        event Action<Exception> GetRemainingSamplesError;
    }
}
