/*
 * Keeps the latest mistint measurement. OnMeasurementCompleted stores it and then raises
 * MistintMeasurementCompleted, so handlers can fetch it from the getter. Reset clears it, and
 * after that the getter returns null.
 */
using InstrumentDrivers.Measurement;
using SoldaTix.Utility;

namespace Dalmelor.Correction.Formula
{
    public class MeasureMistintModel : ICorrectFormulaModel
    {
        private IMeasurement _mistintMeasurement;

        public event GenericEventHandler MistintMeasurementCompleted;

        public void OnMeasurementCompleted(IMeasurement mistintMeasurement)
        {
            // The measurement is stored before the event fires, so handlers that call the getter
            // see the new value.
            this._mistintMeasurement = mistintMeasurement;
            GenericEventHandlerHelper.FireEvent(this.MistintMeasurementCompleted);
        }

        public void Reset()
        {
            this._mistintMeasurement = null;
        }

        public IMeasurement GetMeasuredMistintReflectances()
        {
            return this._mistintMeasurement;
        }
    }
}
