/*
 * Supplies a measurement mode determiner whose current mode is always Target, with no state or
 * inputs.
 */
using Dalmelor.Measurement;

namespace Dalmelor.Correction
{
    public class TargetMeasurementModeDeterminer : IMeasurementModeDeterminer
    {
        public EMeasurementMode CurrentMeasurementMode
        {
            get { return EMeasurementMode.Target; }
        }
    }
}
