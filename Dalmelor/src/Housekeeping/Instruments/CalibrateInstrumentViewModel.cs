/*
 * Drives the instrument calibration screen: it exposes bindable state and commands, while an
 * ICalibrateInstrumentModel does the verification, polling and measuring. A Measure command picks
 * a step, may first verify the white plaque on a background thread, and then asks the model to
 * calibrate. The model answers through success, failure, error and verify-complete events, which
 * are subscribed in the constructor and removed on close. A successful step unlocks the next
 * supported one (white, then black or gray; black, then gray) and starts polling for it. The
 * current step, the cancel, close and dirty flags, and two one-second dispatcher timers (wait
 * countdown and progress bar) tie these handlers together.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using InstrumentDrivers;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MessageBox;
using SoldaTix.MessageDialogs;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.Instruments
{
   class CalibrateInstrumentViewModel : ViewModelBase
   {
      #region Fields

      private ICommand _calMeasureCommand;
      /// <summary>
      /// These three flags back the *CalShadeVisible properties: true covers a step with its shade,
      /// false exposes it for use.
      /// </summary>
      private bool _whiteCalVisibility;
      private bool _grayCalVisibility;
      private bool _blackCalVisibility;

      private string _grayButtonContent;
      private string _blackButtonContent;
      private string _whiteButtonContent;
      private int _whiteCalInstructionsFontSize = 12;

      private readonly ICalibrateInstrumentModel _model;
      private Cursor _cursor;

      private bool _isWhiteCalButtonVisible;
      private bool _isBlackCalButtonVisible;
      private bool _isGrayCalButtonVisible;

      private bool _whiteCalButtonEnabled;
      private bool _blackCalButtonEnabled;
      private bool _grayCalButtonEnabled;
      private readonly DispatcherTimer _uiUpdateTimer;
      private ICommand _calCloseCommand;
      private ICommand _cleaningInstructionsCommand;

      /// <summary>
      /// Set only by the close command; once true, failure and error events no longer show dialogs
      /// or touch the connection state.
      /// </summary>
      private bool _userClose;

      private bool _whiteCalInstructionVisible;
      private string _whiteCalInstructions;
      private bool _calibrationStatusVisible;

      private string _calStatusText;

      private readonly EInstrumentActivationType _calibrationActivationType;
      /// <summary>
      /// The step that HandleCalShade, UpdateWaitMessage and the readiness checks act on; it is
      /// only assigned by a Measure click or a white success, so before either it holds the enum's
      /// default value.
      /// </summary>
      private ECalibrationType _currentCal;

      private bool _blackCalInstructionVisible;
      private string _blackCalInstructions;

      private string _blackCalStepHeader;

      private int _blackCalInstructionsFontSize;
      private readonly string _continueString = Strings.Continue;

      private bool _grayCalibrationSuccess;

      private bool _blackCalibrationSuccess;

      private bool _whiteCalibrationSuccess;

      /// <summary>
      /// True from a Measure click until a success, a non-waiting error path or a completed wait
      /// resets it; CleaningInstructionsButtonVisible hides the cleaning button while it is true.
      /// </summary>
      private bool _calibrationStarted;

      // Calibration progress fields
      private readonly DispatcherTimer _calibrationProgressTimer;
      private DateTime _calibrationStartTime;
      private int _calibrationProgress;
      private bool _isCalibrationProgressVisible;

      private readonly string _calibrationStepDoneString;
      private readonly string _verifyInstrumentConnectionString;
      private readonly string _calWhiteUserMeasureString;
      private readonly string _calBlackUserMeasureString;
      private readonly string _failedCreateConnectionString;
      private readonly string _calibrationPlaqueNotDetectedString;
      private readonly string _tryAgainString;
      private readonly string _forceCalibrationString;
      private readonly string _cancelString;
      private readonly string _storePlaqueRemainderString;
      private readonly string _unknownCalibrationErrorString;
      private readonly string _calibrationPlaqueNotPositionDirtyString;
      private readonly string _areYouSureForceCalString;
      private readonly string _pleaseWaitXSecondsString;

      /// <summary>
      /// Remembers that the last white verification reported a dirty plaque, so the next
      /// VerifyComplete calibrates anyway instead of asking about dirt again.
      /// </summary>
      private bool _wasDirty;

      /// <summary>
      /// Button indices of the missing-plaque dialog, in the order
      /// ShowMissingCalPlaqueMessageWithButtons passes its labels: try again, force calibration,
      /// cancel.
      /// </summary>
      const int TryAgain = 0;
      const int ForceCal = 1;
      const int Cancel = 2;

      #endregion

      /// <summary>
      /// Starts with only the white step exposed: its shade hidden and button enabled, black and
      /// gray shaded and their buttons left at false. Model events and timers must exist before
      /// InitializeView runs, because that method can start calibrating or polling at once.
      /// </summary>
      public CalibrateInstrumentViewModel(ICalibrateInstrumentModel model, IMessageShower shower) : base(null, shower)
      {
         _model = model;

         //initializes the UI handling so that each calibration
         //will be disabled until it is tested
         WhiteCalShadeVisible = false;
         WhiteCalButtonEnabled = true;
         BlackCalShadeVisible = true;
         GrayCalShadeVisible = true;

         GrayButtonContent = Strings.Measure;
         BlackButtonContent = Strings.Measure;
         WhiteButtonContent = Strings.Measure;

         _failedCreateConnectionString = Strings.FailedCreateConnect;
         _calibrationStepDoneString = Strings.CalibrationStepDone;
         _verifyInstrumentConnectionString = Strings.VerifyInstrumentConnection;
         _calWhiteUserMeasureString = Strings.CalWhiteUserMeasure;
         _calBlackUserMeasureString = Strings.CalBlackUserMeasure;
         _calibrationPlaqueNotDetectedString = Strings.CalibrationPlaqueNotDetected;
         _tryAgainString = Strings.TryAgain;
         _forceCalibrationString = Strings.ForceCalibration;
         _cancelString = Strings.Cancel;
         _storePlaqueRemainderString = Strings.StoreCalPlaqueReminder;
         _unknownCalibrationErrorString = Strings.UnknownCalibrationError;
         _calibrationPlaqueNotPositionDirtyString = Strings.CalibrationPlaqueNotPositionDirty;
         _continueString = Strings.Continue;
         _areYouSureForceCalString = Strings.AreYouSureForceCalibration;
         _pleaseWaitXSecondsString = Strings.PleaseWaitXSeconds;

         // These handlers stay attached until OnCloseCommand calls DisconnectModelListeners;
         // without that, the model would keep a reference to this view model and drive a closed
         // view.
         _model.CalibrationSuccess += OnCalibrationSuccess;
         _model.CalibrationError += OnCalibrationError;
         _model.CalibrationFailure += OnCalibrationFailure;
         _model.VerifyComplete += OnVerifyComplete;

         // ContextIdle priority lets each countdown tick run only after input and rendering work
         // has been processed.
         _uiUpdateTimer = new DispatcherTimer(DispatcherPriority.ContextIdle) { Interval = new TimeSpan(0, 0, 0, 1) };
         _uiUpdateTimer.Tick += UpdateWaitMessage;

         _calibrationProgressTimer = new DispatcherTimer();
         _calibrationProgressTimer.Tick += OnUpdateCalibrationProgress;
         _calibrationProgressTimer.Interval = new TimeSpan(0, 0, 1);  // polling interval is 1 second

         // Read once and kept, because InitializeView, UpdateWaitMessage and OnCalibrationSuccess
         // all branch on it; it must be set before InitializeView is called.
         _calibrationActivationType = _model.GetCalibrationActivationType();

         // Enable the white balance
         _model.EnableBackgroundLights();

         _wasDirty = false;

         InitializeView();

         // If wait time is non-zero, then start timer and update wait message
         if (_model.GetRemainingWaitSeconds() > 0)
         {
            StartUIUpdateTimer();
            // Called directly so the countdown text appears right away instead of after the first
            // one-second tick.
            UpdateWaitMessage(null, null);
         }
      }

      #region Private methods

      /// <summary>
      /// Shows the status line and starts the one-second countdown; the timer stops itself in
      /// UpdateWaitMessage once the model reports the current step ready.
      /// </summary>
      private void StartUIUpdateTimer()
      {
         CalibrationStatusVisible = true;
         _uiUpdateTimer.Start();
      }

      /// <summary>
      /// Failure and error share one path: restore the failed step's controls first, then decide
      /// which dialog to show.
      /// </summary>
      private void OnCalibrationFailure(ECalibrationType calibrationtype)
      {
         UpdateCalibrationUIAfterError(calibrationtype);
         ShowCalErrorMessage(calibrationtype);
      }

      private void OnCalibrationError(ECalibrationType calibrationtype, Exception exception)
      {
         UpdateCalibrationUIAfterError(calibrationtype);
         ShowCalErrorMessage(calibrationtype, exception);
      }

      /// <summary>
      /// Use when calibration results in failure or error.
      /// Shows a standard dialog depending on instrument error or exception
      /// Updates the UI to support white or device calibration reminder
      /// </summary>
      /// <param name="calibrationType">Calibration (might apply)</param>
      /// <param name="exception">Exception (might be null)</param>
      private void ShowCalErrorMessage(ECalibrationType calibrationType, Exception exception = null)
      {
         // If the user closed the dialog, just return.
         if (_userClose)
         {
            return;
         }

         // Be careful, if there are additional connection errors after the user hit cancel (maybe the instrument 
         // turned off) it must not cause us to think there was an error.
         if (_model.UserCancelled)
         {
            return;
         }

         // Make sure we still have the instrument connection, if not switch back to white/black screen and 
         try
         {
            // A false result and an exception both lead to the same outcome: a connection error
            // dialog, the current step shaded and a verify-connection status line, with no
            // calibration message afterwards.
            if (!_model.CanConnect())
            {
               ShowErrorMessage(_failedCreateConnectionString);
               HandleCalShade(true);
               CalStatusText = _verifyInstrumentConnectionString;
               CalibrationStatusVisible = true;
               return;
            }
         }
         catch (Exception)
         {
            // If we can't connect at all, give a good clear message to restart stuff.
            ShowErrorMessage(_failedCreateConnectionString);
            HandleCalShade(true);
            CalStatusText = _verifyInstrumentConnectionString;
            CalibrationStatusVisible = true;
            return;
         }

         // Check for whether or not we're waiting for calibration ready (RM CFR)
         if (_model.IsWaitForCalibrationReadySupported())
         {
            StartUIUpdateTimer();

            // show the calibration shade for the current calibration control
            HandleCalShade(true);
            CalibrationStatusVisible = true;
         }
         else
         {
            // Hide the calibration shade for the current calibration control
            HandleCalShade(false);

            // Without a readiness wait, the failed step is exposed again and polling restarts for
            // the same type so the user can retry at once; for example, a Black failure polls
            // "Black" again.
            CalibrationStatusVisible = false;
            _calibrationStarted = false;

            StartPolling(calibrationType.ToString());
         }

         // Instrument-reported errors take priority over the exception argument; with neither, the
         // generic unknown-error text is used.
         if (_model.GetInstrumentError() != null)
         {
            // A gray step with an instrument error shows only the reminder to store the plaque,
            // not the instrument's error details.
            if (calibrationType == ECalibrationType.Gray)
            {
               ShowMessage(_storePlaqueRemainderString);
            }
            else
            {
               ShowErrorMessage(_model.GetErrorMessage(), _model.GetErrorDetails(), _model.GetErrorNumber());
            }
         }
         else
         {
            if (exception != null)
            {
               ShowErrorMessage(exception.Message);
            }
            else
            {
               ShowErrorMessage(_unknownCalibrationErrorString);
            }
         }
      }

      /// <summary>
      /// Stops and hides the progress bar, then re-enables the button and removes the shade for the
      /// failed step. DeviceDisplay shares the white controls, and any other type only affects the
      /// progress bar.
      /// </summary>
      private void UpdateCalibrationUIAfterError(ECalibrationType calibrationType)
      {
         StopCalibrationProgress();

         switch (calibrationType)
         {
            case ECalibrationType.White:
            case ECalibrationType.DeviceDisplay:
               WhiteCalButtonEnabled = true;
               WhiteCalShadeVisible = false;
               break;

            case ECalibrationType.Black:
               BlackCalShadeVisible = false;
               BlackCalButtonEnabled = true;
               break;

            case ECalibrationType.Gray:
               GrayCalShadeVisible = false;
               GrayCalButtonEnabled = true;
               break;
         }
      }

      private void StopCalibrationProgressTimer()
      {
         if (_calibrationProgressTimer.IsEnabled)
            _calibrationProgressTimer.Stop();
      }

      /// <summary>
      /// Marks the finished step done and works out which later step to unlock. buttonClick names
      /// that step for StartPolling, and stays null when nothing follows, such as after gray or
      /// after white on an instrument without black or gray.
      /// </summary>
      private void OnCalibrationSuccess(ECalibrationType calibrationtype)
      {
         StopCalibrationProgress();

         string buttonClick = null;

         switch (calibrationtype)
         {
            case ECalibrationType.White:
            case ECalibrationType.DeviceDisplay:
               WhiteCalButtonEnabled = false;
               WhiteCalShadeVisible = true;
               WhiteButtonContent = _calibrationStepDoneString;
               WhiteCalInstructions = _calibrationStepDoneString;
               WhiteCalInstructionsFontSize = 20;
               WhiteCalibrationSuccess = true;

               // Black takes priority over gray after white. For example, if both are supported,
               // _currentCal becomes Black, the black controls and instructions are filled in, and
               // polling starts for "Black"; gray waits for the black success.
               if (_model.IsCalibrationSupported(ECalibrationType.Black))
               {
                  BlackCalShadeVisible = false;
                  BlackCalButtonEnabled = true;
                  BlackCalInstructions = _model.GetBlackCalibrationInstructionsForInstrument();
                  BlackCalibrationStepHeader = _model.GetBlackCalibrationHeaderForInstrument();
                  CalStatusText = _model.GetBlackCalibrationHeaderForInstrument();
                  _currentCal = ECalibrationType.Black;
                  buttonClick = "Black";
               }
               else if (_model.IsCalibrationSupported(ECalibrationType.Gray))
               {
                  GrayCalShadeVisible = false;
                  GrayCalButtonEnabled = true;
                  _currentCal = ECalibrationType.Gray;
                  buttonClick = "Gray";
               }
               break;

            case ECalibrationType.Black:
               BlackCalButtonEnabled = false;
               BlackCalShadeVisible = true;
               BlackButtonContent = _calibrationStepDoneString;
               BlackCalInstructions = _calibrationStepDoneString;
               BlackCalInstructionsFontSize = 20;
               BlackCalibrationSuccess = true;

               if (_model.IsCalibrationSupported(ECalibrationType.Gray))
               {
                  GrayCalShadeVisible = false;
                  GrayCalButtonEnabled = true;
                  buttonClick = "Gray";
               }
               break;

            case ECalibrationType.Gray:
               GrayCalButtonEnabled = false;
               GrayCalShadeVisible = true;
               GrayButtonContent = _calibrationStepDoneString;
               GrayCalibrationSuccess = true;
               break;
         }

         // Clearing _calibrationStarted lets the cleaning-instructions button reappear once a step
         // has finished.
         CalibrationStatusVisible = false;
         _calibrationStarted = false;



         // If not ready, show the calibration shade for the next calibration to happen
         if (!_model.IsCalibrationReady(_currentCal))
         {
            HandleCalShade(true);
         }

         // Polling for the next step starts only when one was unlocked. The status line stays
         // visible only for user-activated modes, where the user triggers the measurement.
         if (buttonClick != null)
         {
            CalibrationStatusVisible = _calibrationActivationType == EInstrumentActivationType.User ||
                                   _calibrationActivationType == EInstrumentActivationType.UserAndDirect;

            if (_calibrationActivationType == EInstrumentActivationType.User && calibrationtype == ECalibrationType.White)
            {
               // The black instructions appear only after a white success in User mode.
               BlackCalInstructionsVisible = true;
            }

            StartPolling(buttonClick);
         }
      }

      /// <summary>
      /// Used on both success and error so the progress bar never keeps ticking after the model has
      /// reported a result.
      /// </summary>
      private void StopCalibrationProgress()
      {
         StopCalibrationProgressTimer();
         CalibrationProgressVisible = false;
      }

      /// <summary>
      /// Callback to complete the calibprocess after doing verify on the white
      /// </summary>
      /// <param name="result">whether the white plaque was dirty or not</param>
      private void OnVerifyComplete(EVerifyCalResult result)
      {

         // Second verification after the user chose Continue on the dirty warning: only a missing
         // plaque asks again, and every other result, including dirty again, goes straight to
         // white calibration.
         if (_wasDirty)
         {
            _wasDirty = false;
            switch (result)
            {
               case EVerifyCalResult.MissingCalPlaque:
                  HandleMissingCalPlaque(ShowMissingCalPlaqueMessageWithButtons());
                  break;

               default:
                  CalibrationStatusVisible = true;

                  StartCalibrating("White");
                  break;
            }

         }
         else
         {
            _wasDirty = false;
            // First verification: Pass calibrates, Dirty sets _wasDirty and asks Continue or
            // Cancel, Missing shows the three-button dialog, and any other value throws.
            switch (result)
            {
               case EVerifyCalResult.Pass:

                  CalibrationStatusVisible = true;

                  StartCalibrating("White");

                  break;
               case EVerifyCalResult.DirtyCalPlaque:

                  _wasDirty = true;

                  HandleDirtyCalPlaque(ShowMessageWithButtons(_calibrationPlaqueNotPositionDirtyString, _continueString, _cancelString, EMessageBoxType.Question));

                  break;
               case EVerifyCalResult.MissingCalPlaque:

                  HandleMissingCalPlaque(ShowMissingCalPlaqueMessageWithButtons());

                  break;
               default:
                  throw new ArgumentOutOfRangeException("result");
            }
         }
      }

      /// <summary>
      /// Returns the clicked button's index (0 try again, 1 force, 2 cancel), which
      /// HandleMissingCalPlaque matches against the TryAgain, ForceCal and Cancel constants.
      /// </summary>
      private int ShowMissingCalPlaqueMessageWithButtons()
      {
         return ShowMessageWithButtons(_calibrationPlaqueNotDetectedString, _tryAgainString, _forceCalibrationString, 
            _cancelString, EMessageBoxType.Question);
      }

      /// <summary>
      /// The dirty dialog has two buttons, so index 0 is Continue and restarts verification with
      /// _wasDirty still set, while index 1 is Cancel. Any other index throws.
      /// </summary>
      private void HandleDirtyCalPlaque(int messageBoxResult)
      {
         switch (messageBoxResult)
         {
            case TryAgain:
               // CalPlaque detected, continue with calibration
               StartVerifyWhite();
               break;

            case 1:
               // User cancelled, so go back open background to white

               _wasDirty = false;
               // Setting UserCancelled makes ShowCalErrorMessage ignore errors that arrive after
               // the cancel, until StartPolling or StartCalibrating clears it again.
               _model.UserCancelled = true;

               WhiteCalButtonEnabled = true;
               WhiteCalShadeVisible = false;

               break;

            default:
               throw new ArgumentOutOfRangeException(messageBoxResult.ToString(CultureInfo.InvariantCulture));
         }
      }

      /// <summary>
      /// Handle Missing Cal Plaque. 
      /// </summary>
      /// <param name="messageBoxResult">Index of the button the user clicked</param>
      private void HandleMissingCalPlaque(int messageBoxResult)
      {
         // Try again verifies the plaque again; force asks for a Yes/No confirmation before
         // calibrating white without the plaque; cancel, or a No answer, marks the model cancelled
         // and re-exposes the white step.
         switch (messageBoxResult)
         {
            case TryAgain:
               // CalPlaque detected, continue with calibration
               StartVerifyWhite();
               break;

            case ForceCal:
               // User clicked Force Calibration.  Are you sure?
               if (ShowYesNoMessage(_areYouSureForceCalString) == MessageBoxResult.Yes)
               {
                  // go ahead with force calibration
                  // CalPlaque not detected, but user has chosen to force
                  StartCalibrating("White");
               }
               else
               {
                  // User cancelled, cancel force calibrating
                  _model.UserCancelled = true;
                  WhiteCalButtonEnabled = true;
                  WhiteCalShadeVisible = false;
               }
               break;

            case Cancel:
               // User cancelled, so go back open background to white
               _model.UserCancelled = true;
               WhiteCalButtonEnabled = true;
               WhiteCalShadeVisible = false;
               break;

            default:
               throw new ArgumentOutOfRangeException(messageBoxResult.ToString(CultureInfo.InvariantCulture));
         }
      }

      /// <summary>
      /// Set only by OnCalibrationSuccess and never reset here, so each stays true for the rest of
      /// the dialog once its step passes.
      /// </summary>
      public bool GrayCalibrationSuccess
      {
         get { return _grayCalibrationSuccess; }
         set
         {
            _grayCalibrationSuccess = value;
            OnPropertyChanged(() => GrayCalibrationSuccess);
         }
      }

      public bool BlackCalibrationSuccess
      {
         get { return _blackCalibrationSuccess; }
         set
         {
            _blackCalibrationSuccess = value;
            OnPropertyChanged(() => BlackCalibrationSuccess);
         }
      }

      public bool WhiteCalibrationSuccess
      {
         get { return _whiteCalibrationSuccess; }
         set
         {
            _whiteCalibrationSuccess = value;
            OnPropertyChanged(() => WhiteCalibrationSuccess);
         }
      }

      /// <summary>
      /// Handles whether to enable or disable the calibration shade for main white or black
      /// </summary>
      /// <param name="isVisible">Whether the shade of the current calibration step is visible</param>
      private void HandleCalShade(bool isVisible)
      {
         // Only the shade for _currentCal changes; White and DeviceDisplay share the white shade,
         // and any other value changes nothing.
         switch (_currentCal)
         {
            case ECalibrationType.White:
            case ECalibrationType.DeviceDisplay:
               WhiteCalShadeVisible = isVisible;
               break;

            case ECalibrationType.Black:
               BlackCalShadeVisible = isVisible;
               break;

            case ECalibrationType.Gray:
               GrayCalShadeVisible = isVisible;
               break;

            default:
               break;
         }
      }

      /// <summary>
      /// Updates the wait message until the instrument is ready for calibration
      /// </summary>
      private void UpdateWaitMessage(object sender, EventArgs e)
      {
         // Runs on each countdown tick. Once ready, it stops the timer, sets the prompt and
         // polling for user-activated modes or clears the status line otherwise, then exposes the
         // step.
         if (_model.IsCalibrationReady(_currentCal))
         {
            _uiUpdateTimer.Stop();
            _uiUpdateTimer.IsEnabled = false;

            if (_calibrationActivationType == EInstrumentActivationType.User ||
                _calibrationActivationType == EInstrumentActivationType.UserAndDirect)
            {
               // Only White gets the white prompt and "White" polling; any other current step gets
               // the black prompt and "Black" polling.
               if (_currentCal == ECalibrationType.White)
               {
                  CalStatusText = _calWhiteUserMeasureString;
                  StartPolling("White");
               }
               else
               {
                  CalStatusText = _calBlackUserMeasureString;
                  StartPolling("Black");
               }
            }
            else
            {
               CalStatusText = "";
               CalibrationStatusVisible = false;
               _calibrationStarted = false;
            }

            HandleCalShade(false);
            return;
         }

         // Not ready yet, so the remaining seconds fill the format string; for example, 45 seconds
         // left gives the please-wait text with 45 inserted, updated again one second later.
         CalStatusText = string.Format(_pleaseWaitXSecondsString, _model.GetRemainingWaitSeconds());
      }

      public int WhiteCalInstructionsFontSize
      {
         get { return _whiteCalInstructionsFontSize; }
         set
         {
            _whiteCalInstructionsFontSize = value;
            OnPropertyChanged(() => WhiteCalInstructionsFontSize);
         }
      }

      public int BlackCalInstructionsFontSize
      {
         get { return _blackCalInstructionsFontSize; }
         set
         {
            _blackCalInstructionsFontSize = value;
            OnPropertyChanged(() => BlackCalInstructionsFontSize);
         }
      }

      /// <summary>
      /// Sets button and instruction visibility by activation type. Direct and UserOrDirect show
      /// all three buttons, while User and InstrumentDisplay hide them and show instructions. An
      /// activation type not listed leaves only the status reset.
      /// </summary>
      private void InitializeView()
      {
         CalibrationStatusVisible = false;
         _calibrationStarted = false;
         switch (_calibrationActivationType)
         {
            case EInstrumentActivationType.UserAndDirect:
               WhiteCalButtonVisible = true;
               BlackCalButtonVisible = true;
               GrayCalButtonVisible = true;
               WhiteCalInstructionsVisible = false;

               CalibrationStatusVisible = true;
               CalStatusText = _calWhiteUserMeasureString;
               break;

            case EInstrumentActivationType.Direct:
            case EInstrumentActivationType.UserOrDirect:
               WhiteCalButtonVisible = true;
               BlackCalButtonVisible = true;
               GrayCalButtonVisible = true;
               WhiteCalInstructionsVisible = false;
               break;
            case EInstrumentActivationType.InstrumentDisplay:
               WhiteCalButtonVisible = false;
               BlackCalButtonVisible = false;
               GrayCalButtonVisible = false;
               WhiteCalInstructionsVisible = true;
               WhiteCalInstructions = Strings.CalibrateOnDeviceInstructions;
               CalibrationStatusVisible = true;
               CalStatusText = _calWhiteUserMeasureString;
               // On-device activation has no Measure button, so calibration starts immediately
               // with the DeviceDisplay type.
               StartCalibrating(ECalibrationType.DeviceDisplay.ToString());
               break;
            case EInstrumentActivationType.User:
               WhiteCalButtonVisible = false;
               BlackCalButtonVisible = false;
               GrayCalButtonVisible = false;

               // Use special message if using RM InstrumentCase
               WhiteCalInstructions = _model.DoesCalPlaqueHaveCover()
                                         ? Strings.UserCalibrationInstructions
                                         : Strings.UserCalibrationInstructionsNoCover;

               WhiteCalInstructionsVisible = true;

               CalibrationStatusVisible = true;
               CalStatusText = _calWhiteUserMeasureString;
               break;
         }

         // Check if instrument is already ready. This is used if the user backs out of calPlaque on existing 
         // instrument and goes back into calPlaque after a cooldown period has completed
         if (_model.IsCalibrationReady(_currentCal))
         {
            // Readiness is checked for _currentCal, which has not been set by a click yet; a ready
            // instrument starts white polling at once, otherwise the shade covers that step.
            StartPolling("White");
         }
         else
         {
            HandleCalShade(true);
         }

         // Always populate the Black Background Calibration Instructions Header
         BlackCalibrationStepHeader = _model.GetBlackCalibrationHeaderForInstrument();
      }

      /// <summary>
      /// Maps a step name to the enum and asks the model to poll for it. "Full" counts as White,
      /// and any unknown name, null included, becomes Null.
      /// </summary>
      private void StartPolling(string calibrationType)
      {
         // Cleared first so that errors reported during this new poll are shown again instead of
         // being treated as leftovers from a cancel.
         _model.UserCancelled = false;

         // A name not listed below leaves the type as Null (no calibration).
         var type = ECalibrationType.Null;
         switch (calibrationType)
         {
            case "DeviceDisplay":
               type = ECalibrationType.DeviceDisplay;
               break;
            case "White":
            case "Full":
               type = ECalibrationType.White;
               break;
            case "Black":
               type = ECalibrationType.Black;
               break;
            case "Gray":
               type = ECalibrationType.Gray;
               break;
         }

         _model.StartPollingForCalibration(type);
      }

      #endregion

      #region Properties

      /// <summary>
      /// Field for White Calibration Instructions
      /// </summary>
      public string WhiteCalInstructions
      {
         get { return _whiteCalInstructions; }
         set
         {
            _whiteCalInstructions = value;
            OnPropertyChanged(() => WhiteCalInstructions);
         }
      }

      /// <summary>
      /// Field for Black Calibration Instructions
      /// </summary>
      public string BlackCalInstructions
      {
         get { return _blackCalInstructions; }
         set
         {
            _blackCalInstructions = value;
            OnPropertyChanged(() => BlackCalInstructions);
         }
      }

      public string BlackCalibrationStepHeader
      {
         get { return _blackCalStepHeader; }
         set
         {
            _blackCalStepHeader = value;
            OnPropertyChanged(() => BlackCalibrationStepHeader);
         }
      }

      #endregion

      #region Commands

      /// <summary>
      /// Commands for all ICommand that will be executed from the View (xaml)
      /// </summary>
      public ICommand CalClose
      {
         get
         {
            // Each command is created on first access and cached, so bindings always receive the
            // same instance.
            return _calCloseCommand ?? (_calCloseCommand = new RelayCommand(param => this.OnCloseCommand()));
         }
      }

      public ICommand CleaningInstructionsCommand
      {
         get
         {
            return _cleaningInstructionsCommand ?? (_cleaningInstructionsCommand = new RelayCommand(param => this.OnLaunchCleaningInstructions()));
         }
      }

      /// <summary>
      /// Turns off the white on the instrument and the background lights and shuts down the view
      /// </summary>
      void OnCloseCommand()
      {
         // Set before aborting, so any failure or error the abort triggers is ignored by
         // ShowCalErrorMessage instead of opening dialogs while the view closes.
         _userClose = true;
         _model.AbortSpotCalibration();
         _model.DisableSpotCalibration();
         if (_uiUpdateTimer.IsEnabled)
         {
            _uiUpdateTimer.Stop();
            _uiUpdateTimer.IsEnabled = false;
         }
         // Undoes the EnableBackgroundLights call made in the constructor; the listeners are
         // removed last so events raised during shutdown still reach handlers that check
         // _userClose.
         _model.DisableBackgroundLights();

         // Disconnect attached event handlers
         DisconnectModelListeners();
      }

      private void OnLaunchCleaningInstructions()
      {
         try
         {
            // Any exception from the video launch becomes an error dialog that includes the
            // exception message, so the command never throws to the view.
            _model.ShowiVueCleaningVideo();
         }
         catch (Exception ex)
         {
            // Inform the user that the Cleaning Videos are not available and to contact Technical Support
            ShowError(Strings.IVueCalibrationVideoError, ex.Message);            
         }
      }

      private void DisconnectModelListeners()
      {
         // Remove registered callbacks
         _model.CalibrationSuccess -= OnCalibrationSuccess;
         _model.CalibrationError -= OnCalibrationError;
         _model.CalibrationFailure -= OnCalibrationFailure;
         _model.VerifyComplete -= OnVerifyComplete;
      }

      /// <summary>
      /// Used to handle when UI clicks on Calibration Measure button
      /// </summary>
      public ICommand CalMeasure
      {
         // The command parameter comes from the view and is expected to be a step name such as
         // "White", "Black" or "Gray".
         get { return _calMeasureCommand ?? (_calMeasureCommand = new RelayCommand(OnMeasureCommand)); }
      }

      private string GetWhiteCalibrationWaitMessage()
      {
         // Picks the white waiting text for the instrument kind; iVue instruments get their own
         // wording.
         if (!_model.IsCurrentInstrumentiVue())
         {
            return Strings.CalWhiteMeasure;
         }
         return Strings.CalWhiteMeasureiVue;
      }

      /// <summary>
      /// Checks if the wait message should be shown
      /// </summary>
      /// <returns>True if the wait message was shown, or false otherwise</returns>
      private bool CheckForNeedToWaitForCalibrationReady()
      {
         // Returns true and shows the countdown text when the model still reports a wait. The
         // seconds are read again for the message, so the text can differ from the value that was
         // tested.
         if (_model.GetRemainingWaitSeconds() > 0)
         {
            CalStatusText = string.Format(Strings.PleaseWaitXSeconds, _model.GetRemainingWaitSeconds());
            CalibrationStatusVisible = true;
            return true;
         }

         return false;
      }

      /// <summary>
      /// Starts the clicked step: it shades and disables that step's controls, sets its status
      /// text, then calibrates. The wait cursor and cleaning-button refresh are undone in finally,
      /// which also runs on every early return.
      /// </summary>
      private void OnMeasureCommand(object whichCalib)
      {
         try
         {
            CurrentCursor = Cursors.Wait;
            // Set before the switch so the cleaning button hides for the whole attempt; later
            // success or wait handling clears it again.
            _calibrationStarted = true;
            OnPropertyChanged(() => CleaningInstructionsButtonVisible);
            // A null parameter matches no case and falls through to StartCalibrating with a null
            // name, which maps to Null; a parameter of another type throws on the cast.
            switch ((string)whichCalib)
            {
               case "White":
               case "Full":
                  // Check for whether or not we're waiting for calibration ready
                  if (CheckForNeedToWaitForCalibrationReady())
                  {
                     // Leaves the white controls untouched, so the user can press Measure again
                     // once the countdown ends.
                     return;
                  }

                  CalStatusText = GetWhiteCalibrationWaitMessage();
                  _currentCal = ECalibrationType.White;

                  WhiteCalButtonEnabled = false;
                  WhiteCalShadeVisible = true;

                  if (_model.IsVerifyWhiteCalibrationSupported())
                  {
                     // With verification supported, calibration is deferred to OnVerifyComplete,
                     // which calls StartCalibrating("White") on a pass or forced run, so the abort
                     // and delay below are skipped.
                     StartVerifyWhite();
                     return;
                  }

                  break;

               case "Black":
                  CalStatusText = Strings.CalBlackMeasure;
                  _currentCal = ECalibrationType.Black;
                  BlackCalShadeVisible = true;
                  BlackCalButtonEnabled = false;
                  break;

               case "Gray":
                  CalStatusText = Strings.CalGrayMeasure;
                  _currentCal = ECalibrationType.Gray;
                  GrayCalShadeVisible = true;
                  GrayCalButtonEnabled = false;
                  break;
            }

            // Shown only for steps that reach calibration; a verification path or a pending wait
            // has already returned.
            CalibrationStatusVisible = true;

            // RM device sometimes stays in infinite loop after spot calibration, so force stop spot cal.
            if (_model.IsConnected())
            {
               _model.AbortSpotCalibration();
               var threadSleep = new ThreadSleep();
               threadSleep.SleepMS(250);
            }

            // The raw command string is passed on, so "Full" is still mapped to White by
            // StartCalibrating.
            StartCalibrating((string)whichCalib);
         }
         finally
         {
            CurrentCursor = Cursors.Arrow;
            OnPropertyChanged(() => CleaningInstructionsButtonVisible);
         }
      }

      /// <summary>
      /// Verification runs on a separate thread and reports back only through the model's
      /// VerifyComplete event; this method does not wait for it.
      /// </summary>
      private void StartVerifyWhite()
      {
         var calThread = new Thread(() =>
         {
            _model.VerifyWhiteCalibration();
         });
         calThread.Start();
      }

      private void StartCalibrating(string calType)
      {
         _model.UserCancelled = false;
         // Unknown names fall through as Null, the same mapping StartPolling uses.
         var type = ECalibrationType.Null;
         switch (calType)
         {
            case "White":
            case "Full":
               type = ECalibrationType.White;
               break;
            case "Black":
               type = ECalibrationType.Black;
               break;
            case "Gray":
               type = ECalibrationType.Gray;
               break;
            case "DeviceDisplay":
               type = ECalibrationType.DeviceDisplay;
               break;
         }

         // The progress bar is reset to 0 and started only when the model can estimate progress
         // for this type; otherwise it stays hidden.
         if (_model.IsUpdateCalibrationProgressAvailable(type))
         {
            CalibrationProgress = 0;
            CalibrationProgressVisible = true;
            StartCalibrationProgress();
         }

         // The outcome arrives later through the CalibrationSuccess, CalibrationFailure or
         // CalibrationError events subscribed in the constructor.
         _model.PerformCalibration(type);
      }

      #endregion

      #region Visibility properties

      public string GrayButtonContent
      {
         get { return _grayButtonContent; }
         set { _grayButtonContent = value; OnPropertyChanged(() => GrayButtonContent); }
      }

      public string BlackButtonContent
      {
         get { return _blackButtonContent; }
         set { _blackButtonContent = value; OnPropertyChanged(() => BlackButtonContent); }
      }

      public string WhiteButtonContent
      {
         get { return _whiteButtonContent; }
         set { _whiteButtonContent = value; OnPropertyChanged(() => WhiteButtonContent); }
      }

      /// <summary>
      /// If the white is enabled or not
      /// </summary>
      public bool WhiteCalButtonEnabled
      {
         get
         {
            return _whiteCalButtonEnabled;
         }
         set
         {
            _whiteCalButtonEnabled = value;
            OnPropertyChanged(() => WhiteCalButtonEnabled);
         }
      }

      public bool BlackCalButtonEnabled
      {
         get
         {
            return _blackCalButtonEnabled;
         }
         set
         {
            _blackCalButtonEnabled = value;
            OnPropertyChanged(() => BlackCalButtonEnabled);
         }
      }

      public bool GrayCalButtonEnabled
      {
         get
         {
            return _grayCalButtonEnabled;
         }
         set
         {
            _grayCalButtonEnabled = value;
            OnPropertyChanged(() => GrayCalButtonEnabled);
         }
      }

      /// <summary>
      /// Gets the background cal is visible if loading page is not visible
      /// </summary>
      public bool WhiteCalShadeVisible
      {
         // True shades the white step, as set during a measurement or after success; false exposes
         // it for a new attempt.
         get { return _whiteCalVisibility; }
         set
         {
            _whiteCalVisibility = value;
            OnPropertyChanged(() => WhiteCalShadeVisible);
         }
      }

      /// <summary>
      /// Gets the background cal is visible if loading page is not visible
      /// </summary>
      public bool BlackCalShadeVisible
      {
         get { return _blackCalVisibility; }
         set
         {
            _blackCalVisibility = value;
            OnPropertyChanged(() => BlackCalShadeVisible);
         }
      }

      /// <summary>
      /// Gets the background cal is visible if loading page is not visible
      /// </summary>
      public bool GrayCalShadeVisible
      {
         get { return _grayCalVisibility; }
         set
         {
            _grayCalVisibility = value;
            OnPropertyChanged(() => GrayCalShadeVisible);
         }
      }

      /// <summary>
      /// Gets the cursor shown by the view
      /// </summary>
      public Cursor CurrentCursor
      {
         get
         {
            return _cursor;

         }
         // Only this class changes the cursor, around a Measure click: wait while it runs, arrow
         // in finally.
         private set
         {
            _cursor = value;
            OnPropertyChanged(() => CurrentCursor);
         }
      }

      /// <summary>
      /// Gets the path to the white calibration plaque image
      /// </summary>
      public string WhiteCalImage
      {
         get
         {
            // The instrument name fills both placeholders, so the image is looked up in a folder
            // and file named after it; with no instrument the name is empty in both places.
            var instrument = _model.CurrentlyConnectedInstrument ?? "";
            return string.Format("pack://application:,,,/Dalmelor;component/Images/Calibration/{0}/CalWhite{0}Still.png", instrument);
         }
      }

      /// <summary>
      /// Gets the path to the black calibration plaque image
      /// </summary>
      public string BlackCalImage
      {
         get
         {
            var instrument = _model.CurrentlyConnectedInstrument ?? "";
            return string.Format("pack://application:,,,/Dalmelor;component/Images/Calibration/{0}/CalBlack{0}Still.png", instrument);
         }
      }

      /// <summary>
      /// Gets the path to the gray calibration plaque image
      /// </summary>
      public string GrayCalImage
      {
         get
         {
            var instrument = _model.CurrentlyConnectedInstrument ?? "";
            return string.Format("pack://application:,,,/Dalmelor;component/Images/Calibration/{0}/CalGray{0}Still.png", instrument);
         }
      }

      /// <summary>
      /// Gets if the white plaque step should be visible
      /// </summary>
      public bool WhiteCalVisible
      {
         get
         {
            // The white step is shown for either white plaque or on-device calibration, matching
            // how both types share the white controls.
            return _model.IsCalibrationSupported(ECalibrationType.White) || _model.IsCalibrationSupported(ECalibrationType.DeviceDisplay);
         }
      }

      /// <summary>
      /// Gets if the black plaque step should be visible
      /// </summary>
      public bool BlackCalVisible
      {
         get
         {
            return _model.IsCalibrationSupported(ECalibrationType.Black);
         }
      }

      /// <summary>
      /// Gets if the gray plaque step should be visible
      /// </summary>
      public bool GrayCalVisible
      {
         get
         {
            return _model.IsCalibrationSupported(ECalibrationType.Gray);
         }
      }

      public bool WhiteCalButtonVisible
      {
         get
         {
            return _isWhiteCalButtonVisible;
         }
         set
         {
            _isWhiteCalButtonVisible = value;
            OnPropertyChanged(() => WhiteCalButtonVisible);
         }
      }

      public bool BlackCalButtonVisible
      {
         get
         {
            return _isBlackCalButtonVisible;
         }
         set
         {
            _isBlackCalButtonVisible = value;
            OnPropertyChanged(() => BlackCalButtonVisible);
         }
      }

      public bool GrayCalButtonVisible
      {
         get
         {
            return _isGrayCalButtonVisible;
         }
         set
         {
            _isGrayCalButtonVisible = value;
            OnPropertyChanged(() => GrayCalButtonVisible);
         }
      }

      public bool WhiteCalInstructionsVisible
      {
         get
         {
            return _whiteCalInstructionVisible;
         }
         set
         {
            _whiteCalInstructionVisible = value;
            OnPropertyChanged(() => WhiteCalInstructionsVisible);
         }
      }

      public bool BlackCalInstructionsVisible
      {
         get
         {
            return _blackCalInstructionVisible;
         }
         set
         {
            _blackCalInstructionVisible = value;
            OnPropertyChanged(() => BlackCalInstructionsVisible);
         }
      }

      public bool CalibrationStatusVisible
      {
         get
         {
            return _calibrationStatusVisible;
         }
         set
         {
            _calibrationStatusVisible = value;
            OnPropertyChanged(() => CalibrationStatusVisible);
            // CleaningInstructionsButtonVisible is computed rather than stored, so it is re-raised
            // here to make the view re-read it whenever status visibility changes.
            OnPropertyChanged(() => CleaningInstructionsButtonVisible);
         }
      }

      public string CalStatusText
      {
         get { return _calStatusText; }
         set
         {
            _calStatusText = value;
            OnPropertyChanged(() => CalStatusText);
         }
      }


      /// <summary>
      /// Returns Gray Cal step content, depending on if black cal is supported
      /// </summary>
      public string GrayCalStepContent
      {
         get
         {
            // The gray instructions are numbered as step 3, or step 2 when black calibration is
            // not supported; for example, a white-and-gray instrument gets 2.
            int grayCalStepNumber = 3;
            if (!_model.IsCalibrationSupported(ECalibrationType.Black))
            {
               grayCalStepNumber = 2;
            }

            return string.Format(Strings.CoverAndStorePlaque, grayCalStepNumber);
         }
      }

      /// <summary>
      /// Field for CalibrationProgress
      /// </summary>
      public int CalibrationProgress
      {
         get { return _calibrationProgress; }
         set
         {
            _calibrationProgress = value;
            OnPropertyChanged(() => CalibrationProgress);
         }
      }

      public bool CleaningInstructionsButtonVisible
      {
         get
         {
            // Shown only for iVue instruments and only while no Measure attempt is in progress.
            return _model.IsCurrentInstrumentiVue() && !_calibrationStarted;
         }
      }

      public bool CalibrationProgressVisible
      {
         get
         {
            return _isCalibrationProgressVisible;
         }
         set
         {
            _isCalibrationProgressVisible = value;
            OnPropertyChanged(() => CalibrationProgressVisible);
         }
      }

      #endregion Visibility Properties

      #region Private members

      private void StartCalibrationProgress()
      {
         // The start time is the reference for every progress tick until StopCalibrationProgress
         // stops the timer.
         _calibrationStartTime = DateTime.Now;
         _calibrationProgressTimer.Start();
      }

      private void OnUpdateCalibrationProgress(object sender, EventArgs e)
      {
         // Progress is elapsed time as a percentage of the model's expected duration, truncated to
         // an integer; for example, 12 of 40 seconds gives 30. Nothing limits it to 100, so a run
         // longer than expected passes values above 100 to the view.
         var elapsed = (DateTime.Now - _calibrationStartTime).TotalSeconds;
         var calibrationTime = _model.GetExpectedCalibrationTimeSeconds();
         var progressValue = (elapsed / calibrationTime) * 100.0;

         CalibrationProgress = (int)progressValue;
      }

      #endregion Private members
   }
}
