/*
 * Collects IMeasurement values, which can be cleared, counted and combined into one averaged
 * IMeasurement.
 */
using InstrumentDrivers.Measurement;

namespace Dalmelor.Measurement
{
	public interface IMeasurementAverager
	{
		void AddMeasurement(IMeasurement measurement);

		void ClearMeasurements();

		int GetNumberofMeasurements();

		IMeasurement GetAveragedMeasurement();
	}
}
