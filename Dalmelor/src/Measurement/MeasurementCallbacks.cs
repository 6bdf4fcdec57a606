/*
 * Four measurement delegates: factories for an IInstrumentDriverManager and a BackgroundWorker, a
 * callback taking a sequence of IStoredSample values, and a callback taking one IMeasurement.
 */
using System.Collections.Generic;
using System.ComponentModel;
using InstrumentDrivers;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;

namespace Dalmelor.Measurement
{
    public delegate InstrumentDrivers.IInstrumentDriverManager CreateDriverManagerDelegate();

    public delegate void RetrieveSamplesDelegate(IEnumerable<IStoredSample> samples); 

	public delegate BackgroundWorker CreateBackgroundworkerDelegate();

	public delegate void MeasurementDelegate(IMeasurement measurement);
}
