/*
 * Adapts a measurement model to the worker interface by forwarding Poll and Measure and re-raising
 * the model's events as the worker's own. A completed event with a null measurement is reported as
 * a cancellation, and a null error is dropped.
 */
using System;
using InstrumentDrivers.Measurement;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
    public class MeasureXYZWorker : IMeasureXYZWorker
    {
        private readonly IMeasureXYZLabModel _model;

        public MeasureXYZWorker(IMeasureXYZLabModel model)
        {
            _model = model;
            _model.MeasurementComplete += ModelOnMeasurementComplete;
            _model.MeasurementError += ModelOnMeasurementError;
            _model.MeasurementCancelled += ModelOnMeasurementCancelled;
        }

        ~MeasureXYZWorker()
        {
            _model.MeasurementComplete -= ModelOnMeasurementComplete;
            _model.MeasurementError -= ModelOnMeasurementError;
            _model.MeasurementCancelled -= ModelOnMeasurementCancelled;
        }

        public event OnMeasurementCompleteDelegate MeasurementComplete;
        public event Action MeasurementCancelled;
        public event OnErrorDelegate ErrorEncountered;

        public void Poll()
        {
            _model.Poll();
        }

        public void Measure()
        {
            _model.Measure();
        }

        private void ModelOnMeasurementCancelled()
        {
            ActionHelper.FireAction(MeasurementCancelled);
        }

        private void ModelOnMeasurementError(Exception exception)
        {
            // Both an exception and a subscriber must be present; otherwise nothing is raised.
            if (exception != null && ErrorEncountered != null)
                ErrorEncountered(exception);
        }

        private void ModelOnMeasurementComplete(IMeasurement measurement)
        {
            // A null measurement reaches MeasurementCancelled subscribers instead of
            // MeasurementComplete subscribers.
            if (measurement != null)
            {
                if (MeasurementComplete != null)
                    MeasurementComplete(measurement);
            }
            else
            {
                ActionHelper.FireAction(MeasurementCancelled);
            }
        }
    }
}
