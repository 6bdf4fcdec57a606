/*
 * Drives one spot measurement through the instrument driver manager and compares it with the
 * instrument's calibration plaque. Measure and Poll connect, subscribe to the manager's three
 * outcome events, then start the operation. Whichever outcome arrives unsubscribes all three and
 * re-raises itself as this model's own event. DE compares the cached plaque reading with the
 * measured value the caller stores.
 */
using System;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Utility;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.Instruments.MeasureXYZLab
{
    public class MeasureXYZLabModel : IMeasureXYZLabModel
    {
        private readonly ColorLib _colorLib;
        private readonly IInstrumentDriverManager _instrumentDriverManager;
        /// <summary>
        /// Non-null from construction, so DE can read its LAB before any measurement has been
        /// stored; only the setter replaces it.
        /// </summary>
        private XYZLAB _measuredXYZLAB = new XYZLAB();
        /// <summary>
        /// Null until ReferenceXYZLAB first reads the plaque from the driver manager, then reused
        /// on later reads.
        /// </summary>
        private XYZLAB _referenceCalibratedXYZLAB;

        public MeasureXYZLabModel(IInstrumentDriverManager instrumentDriverManager, ColorLib colorLib)
        {
            _instrumentDriverManager = instrumentDriverManager;
            _colorLib = colorLib;
        }

        /// <summary>
        /// Called after connecting and before starting, so an outcome raised during the start call
        /// is still handled.
        /// </summary>
        private void SubscribeListeners()
        {
            _instrumentDriverManager.MeasurementCompleted += InstrumentDriverManagerOnMeasurementCompleted;
            _instrumentDriverManager.MeasurementError += InstrumentDriverManagerOnMeasurementError;
            _instrumentDriverManager.MeasurementCancelled += InstrumentDriverManagerOnMeasurementCancelled;
        }

        private void UnsubscribeListeners()
        {
            _instrumentDriverManager.MeasurementCompleted -= InstrumentDriverManagerOnMeasurementCompleted;
            _instrumentDriverManager.MeasurementError -= InstrumentDriverManagerOnMeasurementError;
            _instrumentDriverManager.MeasurementCancelled -= InstrumentDriverManagerOnMeasurementCancelled;
        }

        /// <summary>
        /// True for activation types where the user starts the measurement at the instrument;
        /// UserAndDirect and UserOrDirect count as both user and software activated.
        /// </summary>
        public bool IsUserActivated
        {
            get
            {
                EInstrumentActivationType activationType = _instrumentDriverManager.GetMeasurementActivationType();

                switch (activationType)
                {
                    case EInstrumentActivationType.User:
                    case EInstrumentActivationType.UserAndDirect:
                    case EInstrumentActivationType.UserOrDirect:
                    {
                        return true;
                    }
                    default:
                    {
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// True for Direct and the two combined types; plain User activation gives false here.
        /// </summary>
        public bool IsSoftwareActivated
        {
            get
            {
                EInstrumentActivationType activationType = _instrumentDriverManager.GetMeasurementActivationType();

                switch (activationType)
                {
                    case EInstrumentActivationType.Direct:
                    case EInstrumentActivationType.UserAndDirect:
                    case EInstrumentActivationType.UserOrDirect:
                    {
                        return true;
                    }
                    default:
                    {
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Only UserAndDirect counts; UserOrDirect gives false here even though it is both user and
        /// software activated.
        /// </summary>
        public bool IsUserDirect
        {
            get { return (_instrumentDriverManager.GetMeasurementActivationType() == EInstrumentActivationType.UserAndDirect); }
        }

        public event Action<IMeasurement> MeasurementComplete;
        public event Action<Exception> MeasurementError;
        public event Action MeasurementCancelled;

        public void Measure()
        {
            _instrumentDriverManager.ConnectForSpotMeasurement();
            SubscribeListeners();
            _instrumentDriverManager.PerformSpotMeasurement();
        }

        public void Poll()
        {
            _instrumentDriverManager.ConnectForSpotMeasurement();
            SubscribeListeners();
            _instrumentDriverManager.PollForSpotMeasurement();
        }

        /// <summary>
        /// Each outcome handler unsubscribes first, so later manager events reach none of the three
        /// handlers until Measure or Poll subscribes again.
        /// </summary>
        private void InstrumentDriverManagerOnMeasurementCancelled()
        {
            UnsubscribeListeners();
            if (MeasurementCancelled != null)
                MeasurementCancelled();
        }

        private void InstrumentDriverManagerOnMeasurementError(Exception exception)
        {
            UnsubscribeListeners();
            if (MeasurementError != null)
                MeasurementError(exception);
        }

        private void InstrumentDriverManagerOnMeasurementCompleted(IMeasurement measurement)
        {
            UnsubscribeListeners();
            if (MeasurementComplete != null)
                MeasurementComplete(measurement);
        }

        /// <summary>
        /// Unsubscribes last, so if cancelling raises MeasurementCancelled synchronously, the
        /// handler still runs and forwards it; the second unsubscribe then removes nothing.
        /// </summary>
        public void AbortMeasurement()
        {
            _instrumentDriverManager.CancelSpotMeasurement();
            _instrumentDriverManager.DisconnectSpotMeasurement();
            UnsubscribeListeners();
        }

        public double DE
        {
            // Recomputed on every read from the cached plaque LAB and the current measured LAB
            // with DE2000; reading it takes no new measurement.
            get { return _colorLib.CalculateDE(ReferenceXYZLAB.LAB, MeasuredXYZLAB.LAB, EDeltaEType.DE2000, 0, 0); }
        }

        public XYZLAB ReferenceXYZLAB
        {
            get
            {
                // If the manager returns null, the cache stays null and the plaque is asked for
                // again on the next read.
                return _referenceCalibratedXYZLAB ?? (_referenceCalibratedXYZLAB = _instrumentDriverManager.GetCalibrationPlaqueXYZLAB());
            }
        }

        public XYZLAB MeasuredXYZLAB
        {
            get
            {
                return _measuredXYZLAB;
            }
            set
            {
                _measuredXYZLAB = value;
            }
        }
    }
}
