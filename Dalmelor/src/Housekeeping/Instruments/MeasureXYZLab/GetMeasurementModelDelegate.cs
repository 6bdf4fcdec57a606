/*
 * Parameterless delegate that returns an IMeasurementModel on demand.
 */
using Dalmelor.Measurement;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
	public delegate IMeasurementModel GetMeasurementModelDelegate();
}
