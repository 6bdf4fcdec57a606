/*
 * Two events, MeasurementCompleted and MeasurementTaken, each passing one IMeasurement.
 */
namespace Dalmelor.Measurement
{
	public interface IMeasurementPerformedModel
	{
		event MeasurementDelegate MeasurementCompleted;
		event MeasurementDelegate MeasurementTaken;
	}
}
