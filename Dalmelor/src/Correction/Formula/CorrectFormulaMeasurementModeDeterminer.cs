/*
 * Reports Mistint as the measurement mode whenever it is asked, whatever else has happened.
 */
using Dalmelor.Measurement;

namespace Dalmelor.Correction.Formula
{
    public class CorrectFormulaMeasurementModeDeterminer : IMeasurementModeDeterminer
    {
        public EMeasurementMode CurrentMeasurementMode
        {
            get { return EMeasurementMode.Mistint; }
        }
    }
}
