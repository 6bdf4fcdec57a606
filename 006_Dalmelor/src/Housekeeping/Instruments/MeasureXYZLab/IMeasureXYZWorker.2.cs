using System;
using InstrumentDrivers.Measurement;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
	/// <summary>
	/// Runs a measurement and reports through events instead of return values.
	/// </summary>
	public interface IMeasureXYZWorker
	{
		event OnMeasurementCompleteDelegate MeasurementComplete;

		event Action MeasurementCancelled;

		event OnErrorDelegate ErrorEncountered;

		void Measure();

		void Poll();
	}
}
