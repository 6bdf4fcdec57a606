/*
 * Coordinates spot measurements from the selected instrument through IInstrumentDriverManager,
 * averages repeated readings when asked to, and reads stored samples from a portable device.
 * ConnectForMeasurement subscribes to the driver's completed, error and cancelled events, and
 * TriggerMeasurement starts a reading. The handlers add each result to the averager, raise
 * MeasurementTaken with the running average and raise MeasurementCompleted with the final value.
 * The averager, the conditional-averaging flag and the accepted average are shared state;
 * FireMeasurementCompleted, ClearStoredMeasurements and SetInitialMeasurement reset them together.
 * Portable-device reads open a temporary connection when none is open and close it afterwards.
 */
using System;
using System.Collections.Generic;
using InstrumentDrivers;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;
using log4net;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.MeasureColor;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.Utility;

namespace Dalmelor.Measurement
{
    public class MeasurementModel : IMeasurementModel, IMeasurementPerformedModel
    {
        /// <summary>
        /// Raised once per finished measurement; by the time subscribers run, the averager, the
        /// accepted average and the conditional flag have already been reset, so they must use the
        /// argument rather than query this model's counts.
        /// </summary>
        public event MeasurementDelegate MeasurementCompleted;
        /// <summary>
        /// Raised after each non-null reading with the averager's running result, not the raw
        /// reading; SelectPortableMeasurement raises it with a retrieved stored measurement
        /// instead.
        /// </summary>
        public event MeasurementDelegate MeasurementTaken;
        public event GenericEventWithStringHandler MeasurementFailed;
        public event Action MeasurementCancelled;
        public event Action ReloadText;
        public event Action ReloadAveragingStatus;

        /// <summary>
        /// Every other constructor chains here; no driver events are subscribed until
        /// ConnectForMeasurement is called.
        /// </summary>
        public MeasurementModel(SpotSizeModel spotSizeModel, ISettingsWrapper settingsWrapper, IMeasurementAverager measurementAverager, IInstrumentDriverManager instrumentDriverManager, IMeasurementConditionsValidator measurementConditionsValidator)
        {
            _spotSizeModel = spotSizeModel;
            _settingsWrapper = settingsWrapper;
            _measurementAverager = measurementAverager;
            _instrumentDriverManager = instrumentDriverManager;
            _measurementConditionsValidator = measurementConditionsValidator;
            _measurementInProgress = false;
            _totalNumberOfStoredSamples = 0;
        }

        /// <summary>
        /// Uses +=, so calling this a second time without an unsubscribe in between adds the
        /// handlers again, and each driver event would then be handled twice.
        /// </summary>
        private void SubscribeInstrumentMeasurementListeners()
        {
            _instrumentDriverManager.MeasurementCompleted += OnInstrumentMeasurementCompleted;
            _instrumentDriverManager.MeasurementError += OnInstrumentMeasurementError;
            _instrumentDriverManager.MeasurementCancelled += OnInstrumentMeasurementCancelled;
        }

        /// <summary>
        /// Runs on every DisconnectMeasurement, whether or not the instrument was connected.
        /// </summary>
        private void UnsubscribeInstrumentMeasurementListeners()
        {
            _instrumentDriverManager.MeasurementCompleted -= OnInstrumentMeasurementCompleted;
            _instrumentDriverManager.MeasurementError -= OnInstrumentMeasurementError;
            _instrumentDriverManager.MeasurementCancelled -= OnInstrumentMeasurementCancelled;
        }

        /// <summary>
        /// Supplies a fresh MeasurementAverager, so averaging starts with no readings.
        /// </summary>
        public MeasurementModel(SpotSizeModel spotSizeModel, ISettingsWrapper settingsWrapper, IInstrumentDriverManager instrumentDriverManager, IMeasurementConditionsValidator measurementConditionsValidator) :
            this(spotSizeModel, settingsWrapper, new MeasurementAverager(), instrumentDriverManager, measurementConditionsValidator)
        { }

        public MeasurementModel(SpotSizeModel spotSizeModel, ISettingsWrapper settingsWrapper, IMeasurement initialMeasurement, IInstrumentDriverManager instrumentDriverManager, IMeasurementConditionsValidator measurementConditionsValidator) :
            this(spotSizeModel, settingsWrapper, new MeasurementAverager(), instrumentDriverManager, measurementConditionsValidator)
        {
            // Seeding the averager makes GetNumberOfMeasurementsTaken start at 1, so the next
            // TriggerMeasurement takes the plain path and skips texture verification.
            _measurementAverager.AddMeasurement(initialMeasurement);
        }

        public void SetCurrentMeasurementModeDeterminer(IMeasurementModeDeterminer measurementMode)
        {
            _measurementMode = measurementMode;
            // The title and instruction texts depend on the mode, so listeners are told to read
            // them again.
            ActionHelper.FireAction(ReloadText);
        }

        public bool IsMeasurementInProgress()
        {
            return _measurementInProgress;
        }

        public bool IsActivateMeasurementAvailable()
        {
            // Only this one instrument type offers activation.
            return _settingsWrapper.CurrentlySelectedInstrument == InstrumentType.MetaSensePlus_Serial;
        }

        public bool IsMeasurementActivated()
        {
            return _instrumentDriverManager.IsConnected();
        }

        public void StartMeasurementPolling()
        {
            Instrument.PollForSpotMeasurement();
        }

        public void SetAlreadyConnected(bool alreadyConnected)
        {
            _alreadyConnected = alreadyConnected;
        }

        public bool IsAlreadyConnected()
        {
            return _alreadyConnected;
        }

        /// <summary>
        /// Rebuilds the connection only when the driver reports none created and an instrument is
        /// selected; with InstrumentType.None nothing happens.
        /// </summary>
        public void VerifyConnectionCreated()
        {
            if (!Instrument.IsConnectionCreated())
            {
                InstrumentType instrumentSelected = _settingsWrapper.CurrentlySelectedInstrument;

                if (instrumentSelected != InstrumentType.None)
                {
                    Instrument.RecreateInstrumentConnection(instrumentSelected);
                }
            }
        }

        /// <summary>
        /// Reports the instrument chosen in settings, not one the driver has confirmed.
        /// </summary>
        public InstrumentType CurrentlyConnectedInstrument
        {
            get { return _settingsWrapper.CurrentlySelectedInstrument; }
        }

        public InstrumentType CurrentlyConnectedPortableInstrument
        {
            get { return _settingsWrapper.CurrentlySelectedPortableInstrument; }
        }

        public EInstrumentActivationType GetDeviceActivationType()
        {
            return Instrument.GetMeasurementActivationType();
        }

        /// <summary>
        /// Must come before TriggerMeasurement; without the subscription the result, error and
        /// cancel callbacks are not received and _measurementInProgress stays true.
        /// </summary>
        public void ConnectForMeasurement()
        {
			Instrument.ConnectForSpotMeasurement();
            SubscribeInstrumentMeasurementListeners();
        }

        public void TriggerMeasurement()
        {
            // The flag is cleared again by whichever driver callback arrives.
            _measurementInProgress = true;
            // The first reading of a series (empty averager) uses texture verification when
            // conditional averaging applies, so its TextureDE can decide whether averaging starts;
            // later readings use the plain measurement.
            if (GetNumberOfMeasurementsTaken() < 1 && ConditionalAveragingEnabled())
            {
				Instrument.PerformSpotMeasurementWithTextureVerify();
            }
            else
            {
				Instrument.PerformSpotMeasurement();
            }

        }

        private Boolean ConditionalAveragingEnabled()
        {
            // True only when the settings ask for conditional averaging and the driver supports
            // it.
            if (_settingsWrapper.AveragingSetting == EAveragingSetting.Conditional && _instrumentDriverManager.IsConditionalAveragingSupported())
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        private void OnInstrumentMeasurementCompleted(IMeasurement measurement)
        {
            _measurementInProgress = false;
            // Example: conditional mode, empty averager, TextureDE above
            // WombatConstants.TextureDEThreshold, so the flag is set, IsAveragingEnabled turns
            // true and this reading starts an average instead of completing alone. At or below the
            // threshold, or with a null reading, the reading completes directly.
            if (GetNumberOfMeasurementsTaken() < 1 && ConditionalAveragingEnabled() && measurement != null && measurement.TextureDE > WombatConstants.TextureDEThreshold)
            {
                _isConditionalAveragingTriggered = true;
            }
            // Read after the flag may have been set but before MeasurementTaken subscribers run,
            // so the first branch depends on the state when the reading arrived.
            var averagingEnabled = IsAveragingEnabled();
            FireMeasurementTaken(measurement);
            // Without averaging, the raw reading completes at once, which also empties the
            // averager it was just added to.
            if (!averagingEnabled && measurement != null)
            {
                FireMeasurementCompleted(measurement);
            }
            else if (IsAveragingEnabled() && IsAveragedMeasurementAccepted())
            {
                // An average was accepted earlier: listeners first get MeasurementCancelled, then
                // a completion carrying that stored average rather than this reading.
                ActionHelper.FireAction(MeasurementCancelled);
                FireMeasurementCompleted(_completedAveragedMeasurement);
            }
        }

        private void OnInstrumentMeasurementError(Exception error)
        {
            // Only clears the in-progress flag and forwards the message; the averager and any
            // accepted average are kept.
            _measurementInProgress = false;
            GenericEventWithStringHandlerHelper.FireEvent(MeasurementFailed, error.Message);
        }

        private void OnInstrumentMeasurementCancelled()
        {
            _measurementInProgress = false;
            // MeasurementCancelled is always forwarded. Completion follows only when averaging is
            // on and an average has been accepted, so this path can deliver the average that
            // AcceptAveragedMeasurements stores when it cancels the instrument.
            ActionHelper.FireAction(MeasurementCancelled);
            if (IsAveragingEnabled() && IsAveragedMeasurementAccepted())
            {
                FireMeasurementCompleted(_completedAveragedMeasurement);
            }
        }

        private bool IsAveragedMeasurementAccepted()
        {
            // A non-null stored average means it is accepted and waiting to be delivered;
            // FireMeasurementCompleted and the reset methods set it back to null.
            return _completedAveragedMeasurement != null;
        }
    

        private void FireMeasurementTaken(IMeasurement measurement)
        { 
            // Null readings are ignored entirely: nothing is added and no event is raised.
            if (measurement != null)
            {
                _measurementAverager.AddMeasurement(measurement);
                if (MeasurementTaken != null)
                {
                    // Subscribers receive the averager's combined result over every reading added
                    // so far, not just this one.
                    MeasurementTaken(_measurementAverager.GetAveragedMeasurement());
                }
            }
        }

        private void FireMeasurementCompleted(IMeasurement measurement)
        {
            // The series is reset before notifying, so a handler that starts a new measurement
            // begins a fresh series with the conditional flag cleared.
            _completedAveragedMeasurement = null;
            _isConditionalAveragingTriggered = false;
            _measurementAverager.ClearMeasurements();
            if (MeasurementCompleted != null)
            {
                MeasurementCompleted(measurement);
            }
        }

        /// <summary>
        /// This disconnects the measurement device
        /// </summary>
        public void DisconnectMeasurement()
        {
            // Cancel and disconnect are sent only when a connection exists and is live;
            // unsubscribing happens in every case.
            if (IsInstrumentEnabled() && IsInstrumentConnected())
            {
                Instrument.CancelSpotMeasurement();
                Instrument.DisconnectSpotMeasurement();
            }
            UnsubscribeInstrumentMeasurementListeners();
        }

        public bool ArePortableMeasurementsEnabled()
        {
            // True only in CustomMatch mode (also the mode assumed when no determiner is set),
            // with a portable instrument selected and a configuration the validator accepts for
            // it.
            if (CurrentMeasurementMode == EMeasurementMode.CustomMatch  && _settingsWrapper.CurrentlySelectedPortableInstrument != InstrumentType.None && _measurementConditionsValidator.IsColorMatchConfigurationValid(_settingsWrapper.CurrentlySelectedPortableInstrument))
            {
                return true;
            }
            return false;
        }

        public bool IsPortableDeviceConnected()
        {
            // The device counts as connected when it already is, or when a trial connect and
            // disconnect succeed; any exception is logged as a warning and yields false.
            try
            {
                VerifyPortableConnection();
                return true;
            }
            catch (Exception error)
            {
                Log.Warn(string.Format("Failed to Connect to Portable device with error[{0}]", error.Message));

                return false;
            }
        }

        /// <summary>
        /// Results and failures of StartGetRemainingSamples are reported through these events
        /// rather than returned or thrown.
        /// </summary>
        public event RetrieveSamplesDelegate GetRemainingSamplesCompleted;
        public event Action<Exception> GetRemainingSamplesError; 

        private void FireGetRemainingSamplesCompleted(IEnumerable<IStoredSample> samples)
        {
            if (GetRemainingSamplesCompleted != null)
            {
                GetRemainingSamplesCompleted(samples);
            }
        }

        public void StartGetRemainingSamples(int numberOfCurrentSamples)
        {
            try
            {
                IEnumerable<IStoredSample> samples;
                if (_instrumentDriverManager.IsPortableConnected())
                {
                    // The second argument is the device's stored count minus what the caller
                    // already holds: 12 stored and 5 held gives (1, 7). This branch leaves
                    // _totalNumberOfStoredSamples unchanged.
                    samples = _instrumentDriverManager.RetrievedStoredSamplesRanged(1, _instrumentDriverManager.GetNumberOfStoredMeasurements() - numberOfCurrentSamples);
                }
                else
                {
                    // With no open connection, the device is connected only for this read, and the
                    // total is recorded before it is disconnected.
                    _instrumentDriverManager.ConnectToPortableDevice(_settingsWrapper.CurrentlySelectedPortableInstrument);
                    _totalNumberOfStoredSamples = _instrumentDriverManager.GetNumberOfStoredMeasurements();
                    samples = _instrumentDriverManager.RetrievedStoredSamplesRanged(1,_totalNumberOfStoredSamples - numberOfCurrentSamples);
                    _instrumentDriverManager.DisconnectPortableDevice();
                }
                FireGetRemainingSamplesCompleted(samples);
            }
            catch (Exception exception)
            {
                ActionHelper.FireAction(GetRemainingSamplesError, exception);
            }
        }

        public IEnumerable<IStoredSample> GetPortableSamples()
        {
            // Both paths record the device's stored count, which AreMorePortableSamplesAvailable
            // compares against later; a connection opened here is closed before returning.
            if (_instrumentDriverManager.IsPortableConnected())
            {
                IEnumerable<IStoredSample> retrieved = _instrumentDriverManager.RetrieveStoredSamplesFromPortableDevice();
                _totalNumberOfStoredSamples = _instrumentDriverManager.GetNumberOfStoredMeasurements();
                return retrieved;
            }
            _instrumentDriverManager.ConnectToPortableDevice(_settingsWrapper.CurrentlySelectedPortableInstrument);
            IEnumerable<IStoredSample> samples = _instrumentDriverManager.RetrieveStoredSamplesFromPortableDevice();
            _totalNumberOfStoredSamples = _instrumentDriverManager.GetNumberOfStoredMeasurements();
            _instrumentDriverManager.DisconnectPortableDevice();
            return samples;
        }

        public bool AreMorePortableSamplesAvailable(int currentNumberSamples)
        {
            // Compares against the count recorded by the last portable read; before any read it is
            // 0, so the result is false for any count of zero or more.
            return _totalNumberOfStoredSamples > currentNumberSamples;
        }

        public void SelectPortableMeasurement(IStoredSample sample)
        {
            // Bypasses the averager: the stored measurement is raised as MeasurementTaken and then
            // completed, which also discards any readings and accepted average in progress.
            _measurementInProgress = false;

            IMeasurement measurement;
            if (_instrumentDriverManager.IsPortableConnected())
            {
                // The measurement is looked up on the device by the sample's SampleIndex.
                measurement = _instrumentDriverManager.RetrieveStoredMeasurementFromPortableDevice(sample.SampleIndex);
            }
            else
            {
                _instrumentDriverManager.ConnectToPortableDevice(_settingsWrapper.CurrentlySelectedPortableInstrument);
                measurement = _instrumentDriverManager.RetrieveStoredMeasurementFromPortableDevice(sample.SampleIndex);
                _instrumentDriverManager.DisconnectPortableDevice();
            }

            if (MeasurementTaken != null)
            {
                MeasurementTaken(measurement);
            }

            FireMeasurementCompleted(measurement);
        }

        public void VerifyPortableConnection()
        {
            // Any exception from connect or disconnect propagates; IsPortableDeviceConnected
            // relies on that to report failure.
            if(!_instrumentDriverManager.IsPortableConnected())
            {
                _instrumentDriverManager.ConnectToPortableDevice(_settingsWrapper.CurrentlySelectedPortableInstrument);
                _instrumentDriverManager.DisconnectPortableDevice();
            }
        }

        public bool IsInstrumentEnabled()
        {
            // "Enabled" here means the driver reports a created connection; IsInstrumentConnected
            // checks whether that connection is live.
            return Instrument.IsConnectionCreated();
        }

        public bool IsInstrumentConnected()
        {
            return Instrument.IsConnected();
        }

        public bool IsInstrumentSelected()
        {
            return _settingsWrapper.CurrentlySelectedInstrument != InstrumentType.None;
        }

        public void ConnectForCalibration()
        {
            Instrument.EnableSpotCalibrationNoPerform();
        }
        public bool IsCalibrationRequired()
        {
            return Instrument.IsCalibrationRequiredNoConnect();
        }

        public void DisconnectCalibration()
        {
            Instrument.DisableSpotCalibration();
        }

        public bool IsSpotSizeChangingAvailable()
        {
            return _spotSizeModel.IsChangeSpotSizeSupported();
        }

        public ESpotSize GetCurrentSpotSize()
        {
            return _spotSizeModel.GetCurrentSpotSize();
        }

        public void SetSpotSize(ESpotSize spotSize)
        {
            _spotSizeModel.SetSpotSize(spotSize);
        }

        public bool IsAveragingEnabled()
        {
            // On when the settings always average, or when the first reading of a conditional
            // series exceeded the texture threshold.
            return _settingsWrapper.AveragingSetting == EAveragingSetting.On || IsConditionalAveragingTriggered();
        }

        public int GetNumberOfMeasurementsTaken()
        {
            return _measurementAverager.GetNumberofMeasurements();
        }

        public void AcceptAveragedMeasurements()
        {
            // Accepts the averager's current running result.
            AcceptAveragedMeasurements(_measurementAverager.GetAveragedMeasurement());
        }

        /// <summary>
        /// Stores the average, then delivers it by activation type. Direct and UserAndDirect
        /// complete at once. User and UserOrDirect cancel the running instrument measurement and
        /// leave delivery to the cancelled or completed callback, which finds the stored average.
        /// Any other value stores it and does nothing more.
        /// </summary>
        private void AcceptAveragedMeasurements(IMeasurement averagedMeasurement)
        {
            _completedAveragedMeasurement = averagedMeasurement;
            switch (GetDeviceActivationType())
            {
                case EInstrumentActivationType.Direct:
                        FireMeasurementCompleted(_completedAveragedMeasurement);
                    break;
                 case EInstrumentActivationType.User:
                 case EInstrumentActivationType.UserOrDirect:
					    Instrument.CancelSpotMeasurement();
                     break;
                case EInstrumentActivationType.UserAndDirect:
                    FireMeasurementCompleted(_completedAveragedMeasurement);
                    break;
            }
        }

        public void ClearStoredMeasurements()
        {
            // The same reset a completion performs, but no MeasurementCompleted is raised;
            // ReloadAveragingStatus lets listeners show the cleared state.
            _isConditionalAveragingTriggered = false;
            _measurementAverager.ClearMeasurements();
            _completedAveragedMeasurement = null;
            ActionHelper.FireAction(ReloadAveragingStatus);
        }

        public bool IsConditionalAveragingTriggered()
        {
            return _isConditionalAveragingTriggered;
        }

        /// <summary>
        /// Alias for the driver manager, used by the instrument-side calls.
        /// </summary>
        private IInstrumentDriverManager Instrument { get { return _instrumentDriverManager; } }

        /// <summary>
        /// With no determiner set, CustomMatch is assumed.
        /// </summary>
        private EMeasurementMode CurrentMeasurementMode { get { return _measurementMode != null ? _measurementMode.CurrentMeasurementMode : EMeasurementMode.CustomMatch; } }

        public string GetMeasurementTitle()
        {
            // CustomMatch and every other unlisted mode get the generic sample title.
            switch (CurrentMeasurementMode)
            {
                case EMeasurementMode.Mistint:
                    return Strings.MeasureMistintedColor;
                case EMeasurementMode.Target:
                    return Strings.MeasureTargetColor;
                default:
                    return Strings.MeasureSample;
            }
        }


        public string GetMeasurementInstructions(EInstrumentActivationType eInstrumentActivationType)
        {
            // Mistint and Target choose their text by activation type. Every other mode uses the
            // generic texts, switched to the conditional-averaging texts while that averaging is
            // triggered. UserAndDirect gets retrieve wording; the other types get measure wording.
            switch (CurrentMeasurementMode)
            {
                case EMeasurementMode.Mistint:
                    switch (eInstrumentActivationType)
                    {
                        case EInstrumentActivationType.Direct:
                        case EInstrumentActivationType.User:
                        case EInstrumentActivationType.UserOrDirect:
                            return Strings.MeasureMistintInstructions;
                        case EInstrumentActivationType.UserAndDirect:
                            return Strings.RetrieveMistintInstructions;
                    }
                    break;
                case EMeasurementMode.Target:
                    switch (eInstrumentActivationType)
                    {
                        case EInstrumentActivationType.Direct:
                        case EInstrumentActivationType.User:
                        case EInstrumentActivationType.UserOrDirect:
                            return Strings.MeasureTargetInstructions;
                        case EInstrumentActivationType.UserAndDirect:
                            return Strings.RetrieveTargetInstructions;
                    }
                    break;
                default:
                    if (IsConditionalAveragingTriggered())
                    {
                        switch (eInstrumentActivationType)
                        {
                            case EInstrumentActivationType.Direct:
                            case EInstrumentActivationType.User:
                            case EInstrumentActivationType.UserOrDirect:
                                return Strings.ConditionalAveragingAlert;
                            case EInstrumentActivationType.UserAndDirect:
                                return Strings.RetrieveSampleInstructionsConditionalAveraging;
                        }
                    }
                    switch (eInstrumentActivationType)
                    {
                        case EInstrumentActivationType.Direct:
                        case EInstrumentActivationType.User:
                        case EInstrumentActivationType.UserOrDirect:
                            return Strings.MeasureInstructions;
                        case EInstrumentActivationType.UserAndDirect:
                            return Strings.RetrieveSampleInstructions;
                    }
                    break;
            }
            // Reached only for an activation type that none of the cases list.
            return "";
        }

        public string GetMeasurementButtonInstructions(EInstrumentActivationType type)
        {
            // User activation gets an empty label in every mode; unlisted activation types also
            // fall through to an empty string.
            switch (CurrentMeasurementMode)
            {
                case EMeasurementMode.Mistint:
                    switch (type)
                    {
                        case EInstrumentActivationType.Direct:
                        case EInstrumentActivationType.UserOrDirect:
                            return Strings.MeasureMistint;
                        case EInstrumentActivationType.User:
                            return "";
                        case EInstrumentActivationType.UserAndDirect:
                            return Strings.RetrieveMistint;
                    }
                    break;
                case EMeasurementMode.Target:
                    switch (type)
                    {
                        case EInstrumentActivationType.Direct:
                        case EInstrumentActivationType.UserOrDirect:
                            return Strings.MeasureTarget;
                        case EInstrumentActivationType.User:
                            return "";
                        case EInstrumentActivationType.UserAndDirect:
                            return Strings.RetrieveTarget;
                    }
                    break;
                default:
                    switch (type)
                    {
                        case EInstrumentActivationType.Direct:
                        case EInstrumentActivationType.UserOrDirect:
                            return Strings.MeasureSample;
                        case EInstrumentActivationType.User:
                            return "";
                        case EInstrumentActivationType.UserAndDirect:
                            return Strings.RetrieveSample;
                    }
                    break;
            }
            return "";
        }

        public void SetInitialMeasurement(IMeasurement firstMeasurement, bool isConditionalAveragingTriggered)
        {
            // Replaces the series with one reading and the given conditional-averaging state;
            // unlike ClearStoredMeasurements, it raises no event.
            _measurementAverager.ClearMeasurements();
            _completedAveragedMeasurement = null;
            _isConditionalAveragingTriggered = isConditionalAveragingTriggered;
            _measurementAverager.AddMeasurement(firstMeasurement);
        }

        private readonly IMeasurementAverager _measurementAverager;
        private readonly SpotSizeModel _spotSizeModel;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IInstrumentDriverManager _instrumentDriverManager;
        private readonly IMeasurementConditionsValidator _measurementConditionsValidator;
        /// <summary>
        /// Set when the first conditional reading's texture is above the threshold; cleared by
        /// every completion or reset.
        /// </summary>
        private bool _isConditionalAveragingTriggered;
        private bool _alreadyConnected;
        private IMeasurementModeDeterminer _measurementMode;
        private IMeasurement _completedAveragedMeasurement;
        /// <summary>
        /// Set by TriggerMeasurement and cleared by each driver callback and by
        /// SelectPortableMeasurement; a completion started by AcceptAveragedMeasurements leaves it
        /// unchanged.
        /// </summary>
        private bool _measurementInProgress;
        /// <summary>
        /// The last stored-sample count read from the portable device; 0 until the first read.
        /// </summary>
        private int _totalNumberOfStoredSamples;
        private static readonly ILog Log = LogManager.GetLogger(typeof (MeasurementModel));
    }
}
