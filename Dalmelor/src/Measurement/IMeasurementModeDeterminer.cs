/*
 * Read-only source of the current EMeasurementMode, the type accepted by
 * SetCurrentMeasurementModeDeterminer.
 */
namespace Dalmelor.Measurement
{
	public interface IMeasurementModeDeterminer
	{
		EMeasurementMode CurrentMeasurementMode { get; }
	}
}
