/*
 * Callback signature that receives one IMeasurement and returns nothing.
 */
using InstrumentDrivers.Measurement;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
	public delegate void OnMeasurementCompleteDelegate(IMeasurement measurement);
}
