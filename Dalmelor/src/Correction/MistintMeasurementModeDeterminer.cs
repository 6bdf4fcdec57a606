/*
 * Supplies a measurement mode determiner whose current mode is always Mistint, with no state or
 * inputs.
 */
using Dalmelor.Measurement;

namespace Dalmelor.Correction
{
    public class MistintMeasurementModeDeterminer : IMeasurementModeDeterminer
    {
        public EMeasurementMode CurrentMeasurementMode
        {
            get { return EMeasurementMode.Mistint; }
        }
    }
}
