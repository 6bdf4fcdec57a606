/*
 * Adapts the instrument driver manager, the settings wrapper and a calibration wait timer into the
 * model that a calibration screen uses. The constructor relays the driver manager's calibrate and
 * verify events through this class's own events. The success, fail and error handlers also record
 * the last outcome in a flag, which CheckForCalibrationError reads back. Choices that depend on
 * the instrument, such as plaque cover, instruction and header text, are made from the currently
 * selected instrument type. Connection, calibration and light calls pass straight to the driver
 * manager, and the error accessors read its last instrument error.
 */
using System;
using InstrumentDrivers;
using InstrumentDrivers.Utility;
using EvreRo;

namespace Dalmelor.Housekeeping.Instruments
{
    public class CalibrateInstrumentModel : ICalibrateInstrumentModel
    {
        #region Private Fields
        private readonly InstrumentDriverManager _driverManager;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly ICalibrationWaitTimer _calibrationWaitTimer;
        /// <summary>
        /// Outcome of the most recent calibration: CalibrateSuccess sets it true, and CalibrateFail
        /// or CalibrateError set it false. It starts false, so CheckForCalibrationError returns
        /// false before any calibration has reported.
        /// </summary>
        private bool _calibrationOk;
        #endregion

        #region Public Properties
        public bool UserCancelled { get; set; }
        #endregion

        #region Constructor
        public CalibrateInstrumentModel(InstrumentDriverManager driverManager, ISettingsWrapper settingsWrapper, ICalibrationWaitTimer calibrationWaitTimer)
        {
            _driverManager = driverManager;
            _settingsWrapper = settingsWrapper;
            _calibrationWaitTimer = calibrationWaitTimer;

            // These subscriptions tie the manager's events to this instance. Each handler passes
            // its arguments on to the matching event of this class, and the null check skips
            // raising the event when no one has subscribed.
            _driverManager.CalibrateSuccess += type =>
            {
                // The flag is set before subscribers are raised, so a CalibrationSuccess handler
                // that calls CheckForCalibrationError already sees true.
                _calibrationOk = true;
                if (CalibrationSuccess != null)
                    CalibrationSuccess(type);
            };

            _driverManager.CalibrateFail += type =>
            {
                _calibrationOk = false;
                if (CalibrationFailure != null)
                    CalibrationFailure(type);
            };

            _driverManager.CalibrateError += (type, ex) =>
            {
                _calibrationOk = false;
                if (CalibrationError != null)
                    CalibrationError(type, ex);
            };

            // Verify completion leaves the outcome flag alone; only the three calibrate events
            // change it.
            _driverManager.VerifyComplete += type =>
            {
                if (VerifyComplete != null)
                    VerifyComplete(type);
            };
        }
        #endregion

        #region Public Functions

        public bool IsConnected()
        {
            return _driverManager.IsConnected();
        }
        /// <summary>
        /// True for every selected type except None and the four listed. For example, with MiniScan
        /// selected it returns false, and GetBlackCalibrationInstructionsForInstrument then picks
        /// the open-port text.
        /// </summary>
        public bool DoesCalPlaqueHaveCover()
        {
            return _settingsWrapper.CurrentlySelectedInstrument != InstrumentType.None && 
                   _settingsWrapper.CurrentlySelectedInstrument != InstrumentType.MiniScan &&
                   _settingsWrapper.CurrentlySelectedInstrument != InstrumentType.Ci5x &&
                   _settingsWrapper.CurrentlySelectedInstrument != InstrumentType.CiStyle &&
                   _settingsWrapper.CurrentlySelectedInstrument != InstrumentType.Colorimeter;
        }

        /// <summary>
        /// Compares against the settings' selection, whereas IsUpdateCalibrationProgressAvailable
        /// makes the same VS205 check against the driver manager's current instrument type.
        /// </summary>
        public bool IsCurrentInstrumentiVue()
        {
            return _settingsWrapper.CurrentlySelectedInstrument == InstrumentType.VS205;
        }
        /// <summary>
        /// Returns true for any known instrument whether or not the auto-connect succeeds; only
        /// None gives false. An existing connection is left as it is.
        /// </summary>
        public bool ValidateConnectionToCurrentlySelectedInstrument()
        {
            var retVal = false;

            var driver = _settingsWrapper.CurrentlySelectedInstrument;
            if (driver != InstrumentType.None)
            {
                if (!_driverManager.IsConnectionCreated())
                    _driverManager.GetSpotDeviceAutoConnection(driver);
                retVal = true;
            }
            return retVal;
        }

        public void PerformCalibration(ECalibrationType calibrationType)
        {
            _driverManager.PerformSpotCalibration(calibrationType);
        }

        /// <summary>
        /// Reads the selection from settings, boxed as object, rather than querying the live
        /// connection.
        /// </summary>
        public object CurrentlyConnectedInstrument
        {
            get { return _settingsWrapper.CurrentlySelectedInstrument; }
        }

        public bool IsCalibrationReady(ECalibrationType calibrationType)
        {
            return _calibrationWaitTimer.IsCalibrationReady(calibrationType);
        }

        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            return _driverManager.IsCalibrationSupported(calibrationType);
        }

        /// <summary>
        /// Short-circuits: with no instrument selected, the validation returns false and
        /// calibration counts as required without asking the driver manager. Otherwise an
        /// auto-connect may be attempted before the manager is asked.
        /// </summary>
        public bool IsCalibrationRequired()
        {
            return !ValidateConnectionToCurrentlySelectedInstrument() || _driverManager.IsCalibrationRequired();
        }

        public InstrumentDrivers.EInstrumentActivationType GetCalibrationActivationType()
        {
            return _driverManager.GetCalibrationActivationType();
        }

        /// <summary>
        /// True means the last reported calibration succeeded. False covers failure, error, and the
        /// case where no calibration has reported yet.
        /// </summary>
        public bool CheckForCalibrationError()
        {
            return _calibrationOk;
        }

        public void DisableSpotCalibration()
        {
            _driverManager.DisableSpotCalibration();
        }

        public void AbortSpotCalibration()
        {
            _driverManager.AbortSpotCalibration();
        }

        /// <summary>
        /// This is the negation of IsVerifyWhiteCalibrationSupported, so an instrument supports
        /// either waiting for readiness or white verification, never both.
        /// </summary>
        public bool IsWaitForCalibrationReadySupported()
        {
            return !_driverManager.IsVerifyInstrumentCalibration();
        }

        public string GetBlackCalibrationInstructionsForInstrument()
        {
            // Order matters: Ci5x also makes DoesCalPlaqueHaveCover false, so checking it second
            // would give Ci5x the open-port text. For example, MiniScan gets the open-port
            // instructions and VS205 gets the generic ones.
            if (_settingsWrapper.CurrentlySelectedInstrument == InstrumentType.Ci5x)
                return Properties.Strings.UserBlackCalibrationInstructionsCi5x;
            else if(!DoesCalPlaqueHaveCover())
                return Properties.Strings.UserCalibrationInstructionsOpenPort;

            return Properties.Strings.UserCalibrationInstructions;
        }

        public string GetBlackCalibrationHeaderForInstrument()
        {
            return _settingsWrapper.CurrentlySelectedInstrument == InstrumentType.Ci5x ? 
                                    Properties.Strings.BlackCalibrationStepHeaderCi5x :
                                    Properties.Strings.BlackCalibrationStepHeader;
        }

        public bool IsVerifyWhiteCalibrationSupported()
        {
            return _driverManager.IsVerifyInstrumentCalibration();
        }

        public void VerifyWhiteCalibration()
        {
            _driverManager.PerformVerifyCalibration();
        }

        public void EnableBackgroundLights()
        {
           _driverManager.EnableBackgroundLights();
        }

        public void DisableBackgroundLights()
        {
            _driverManager.DisableBackgroundLights();
        }

        public void StartPollingForCalibration(ECalibrationType calType)
        {
            _driverManager.PollForCalibration(calType);
        }
        #endregion Public Functions

        #region ICalibrateInstrumentModel Implementation

        #region Public Events
        public event CalibrationComplete CalibrationSuccess;
        public event CalibrationComplete CalibrationFailure;
        public event CalibrationError CalibrationError;
        public event VerifyComplete VerifyComplete;

        #endregion Public Events

        #region Public Functions
        public bool CanConnect()
        {
            return _driverManager.CanConnect();
        }

        /// <summary>
        /// Returns true only for a VS205 current instrument with White calibration; every other
        /// combination, such as VS205 with Black, gives false.
        /// </summary>
        public bool IsUpdateCalibrationProgressAvailable(ECalibrationType calibrationType)
        {
            if (_driverManager.CurrentInstrumentType == InstrumentType.VS205 && ECalibrationType.White == calibrationType)
                return true;

            return false;
        }

        /// <summary>
        /// A fixed 120 seconds, whatever the instrument or calibration type.
        /// </summary>
        public double GetExpectedCalibrationTimeSeconds()
        {
            return 120.0;
        }

        public void ShowiVueCleaningVideo()
        {
            // The path is built from the install directory and handed to Process.Start; the file's
            // existence is not checked before the call.
            var file = System.IO.Path.Combine(WombatConfig.GetInstallDirectory(), "iVue_Cleaning.avi");
            System.Diagnostics.Process.Start(file);
        }

        public int GetRemainingWaitSeconds()
        {
            return _calibrationWaitTimer.GetRemainingWaitSeconds();
        }
        #endregion Public Functions
        #endregion ICalibrateInstrumentModel Implementation

        #region ICalibrationSpectrophotometerErrorState Implementation

        public Exception GetInstrumentError()
        {
            return _driverManager.GetLastInstrumentErrorCode();
        }

        /// <summary>
        /// GetErrorMessage and GetErrorNumber each fetch the last instrument error again at call
        /// time, so they reflect whatever error the driver manager holds at that moment.
        /// </summary>
        public string GetErrorMessage()
        {
            return _driverManager.GetLastInstrumentErrorCode().GetInstrumentDriverMessage();
        }

        public string GetErrorDetails()
        {
            // Always empty; this model supplies a message and number but no further details.
            return string.Empty;
        }

        public string GetErrorNumber()
        {
            return _driverManager.GetLastInstrumentErrorCode().GetInstrumentErrorNumber();
        }
        #endregion
    }
}
