using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using InstrumentDrivers;
using InstrumentDrivers.Utility;
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles;
using Dalmelor.CustomerFiles;
using Dalmelor.Expert.Correction;
using Dalmelor.Expert.ManualEntry;
using Dalmelor.Properties;
using Dalmelor.Novice;
using RaimaNet.Dao;

namespace Dalmelor.Navigation
{
    /// <summary>
    /// Class used to house the business logic of changing navigation modes and 
    /// launching new navigation modes.
    /// </summary>
    public class NavigationModel : INavigationModel, ICustomerFileNoviceLoader, IExpertCorrectionCompletedModel
    {
        #region Private Variables
        /// <summary>
        /// Holds at most one initializer per mode; Dictionary.Add throws on a second registration
        /// for the same mode.
        /// </summary>
        private readonly Dictionary<ENavigationMode, INavigationModeInitializer> _navigationInitializers;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IExpertCorrectionLauncher _expertCorrectionLauncher;
        private readonly InstrumentDriverManager _instrumentDriverManager;
        private readonly IPaintLineFactory _paintLineFactory;
        private readonly IManualEntryExpertViewLauncher _manualEntryLauncher;
        private readonly IPaintLineGeometryFilter _paintLineGeometryFilter;
        private readonly IInstalledDatabasesDao _installedDatabasesDao;
        /// <summary>
        /// One consumer per mode; a mode with no entry simply ignores loaded customer files.
        /// </summary>
        private readonly Dictionary<ENavigationMode, ICustomerFileConsumer> _customerFileConsumers;
        private ENavigationMode _previousMode;
        private ENavigationMode _currentMode;
        private bool _returnToHomeOnClose;

        private static readonly ILog Log = LogManager.GetLogger(typeof(NavigationModel));
        #endregion
        #region Event Variables
        /// <summary>
        /// Event to fire when current mode changes
        /// </summary>
        public event GenericEventWithArgumentHandler<ENavigationMode> CurrentModeChanged;

        #endregion
        #region Constructors
        /// <summary>
        /// Main constructor.  Initialize basic parameters.
        /// </summary>
        public NavigationModel(ISettingsWrapper settingsWrapper, 
            IExpertCorrectionLauncher expertCorrectionLauncher, 
            InstrumentDriverManager instrumentDriverManager,
            IPaintLineFactory paintLineFactory, 
            IManualEntryExpertViewLauncher manualEntryLauncher, 
            IPaintLineGeometryFilter paintLineGeometryFilter,
            IInstalledDatabasesDao installedDatabasesDao)
        {
            // The property setter runs here, so _previousMode also starts as HomeMenu; closing
            // customer files before any other switch returns home.
            CurrentMode                = ENavigationMode.HomeMenu;
            _navigationInitializers    = new Dictionary<ENavigationMode, INavigationModeInitializer>();
            _customerFileConsumers     = new Dictionary<ENavigationMode, ICustomerFileConsumer>();
            _settingsWrapper           = settingsWrapper;
            _expertCorrectionLauncher  = expertCorrectionLauncher;
            _instrumentDriverManager   = instrumentDriverManager;
            _paintLineFactory          = paintLineFactory;
            _manualEntryLauncher       = manualEntryLauncher;
            _paintLineGeometryFilter   = paintLineGeometryFilter;
            _installedDatabasesDao     = installedDatabasesDao;
        }
        #endregion
        #region Properties
        /// <summary>
        /// The current navigation mode.
        /// </summary>
        public ENavigationMode CurrentMode
        {
            get
            {
                return _currentMode;
            }
            private set
            {
                // _previousMode is where OnCustomerFilesClosed returns to, so it must never hold
                // CustomerFiles itself or closing would leave the user in the same mode.
                if (value != ENavigationMode.CustomerFiles)
                {
                    // Don't record the previous mode if we are transitioning to Customer Files
                    _previousMode = value;
                }

                _currentMode = value;
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Add a navigation mode initializer to the initialization dictionary
        /// </summary>
        /// <param name="navigationMode">The navigation mode for this initializer</param>
        /// <param name="initializer">The initializer</param>
        public void AddNavigationModeInitializer(ENavigationMode navigationMode, INavigationModeInitializer initializer)
        {
            // Throws ArgumentException if this mode already has an initializer, so each mode must
            // be registered once.
            _navigationInitializers.Add(navigationMode, initializer);
        }

        /// <summary>
        /// Add a customer file consumer to the customer file consumer map
        /// </summary>
        /// <param name="navigationMode">The navigation mode for this consumer</param>
        /// <param name="consumer">The Customer File Consumer</param>
        public void AddCustomerFileConsumer(ENavigationMode navigationMode, ICustomerFileConsumer consumer)
        {
            // Throws ArgumentException on a duplicate mode, as with initializers.
            _customerFileConsumers.Add(navigationMode, consumer);
        }

        /// <summary>
        /// Called when a Customer File is loaded by a Customer File Navigator bar "send" button.
        /// This call will update all the applicable customer file controls for the current navigation mode
        /// This should only be called by Novice navigation modes
        /// </summary>
        /// <param name="customerFileFormulaColorItem"></param>
        public void OnCustomerFileLoaded(IFormulaColorItem customerFileFormulaColorItem)
        {
            // Uses the current mode, so a file sent while in a mode without a consumer is dropped
            // silently.
            if (_customerFileConsumers.ContainsKey(CurrentMode))
            {
                _customerFileConsumers[CurrentMode].LoadCustomerFile(customerFileFormulaColorItem);
            }
        }

        /// <summary>
        /// All customer file have been closed, return to the previous navigation mode
        /// This should only be called by CustomerFilesViewModel
        /// </summary>
        public void OnCustomerFilesClosed()
        {
            // Guard keeps a late close notification from yanking the user out of a mode they have
            // since moved to.
            if (CurrentMode == ENavigationMode.CustomerFiles)
            {
                SetCurrentMode(_previousMode);
            }
        }

        /// <summary>
        /// Flag that the new formula should go to home mode when customer files are being closed
        /// This should be called back by Novice modes that open because of a new formula in Customer Files
        /// </summary>
        public void OnCustomerFilesFormulaChanged()
        {
            // Stays set until CheckForReturnToHomeOnClose clears it; repeated calls have the same
            // effect as one.
            _returnToHomeOnClose = true;
        }

        /// <summary>
        /// Return to Home mode if the flag is on.  Clean up the flag
        /// This is called by Customer File listeners when they close all customer files
        /// There is a chance that the Novice that was horking all of the Customer File listener attention is closing.
        /// This check will stop it from continually opening things if the Control Bar was not pressed
        /// </summary>
        public void CheckForReturnToHomeOnClose()
        {
            if (_returnToHomeOnClose)
            {
                // Expert and CustomerFiles are left alone so an explicit user choice of those
                // screens is not overridden.
                if ((CurrentMode != ENavigationMode.Expert) && (CurrentMode != ENavigationMode.CustomerFiles))
                {
                    SetCurrentMode(ENavigationMode.HomeMenu);
                }

                // Cleared even when no switch happened, so one formula change causes at most one
                // return home.
                _returnToHomeOnClose = false;
            }
        }

        /// <summary>
        /// Accomplish all the necessary steps to change to a new navigation view.  
        /// Includes setting view flags to show new view and possibly initializing
        /// the new navigation mode's view.
        /// </summary>
        /// <param name="navigationMode">The mode to switch the application to</param>
        public void SetCurrentMode(ENavigationMode navigationMode)
        {
            // Mode is set before the initializer runs, so initializers and listeners see the new
            // CurrentMode.
            CurrentMode = navigationMode;

            if (_navigationInitializers.ContainsKey(navigationMode))
            {
                _navigationInitializers[navigationMode].InitializeNavigationMode();
            }

            // Fired after initialization so view visibility changes only once the mode's data is
            // ready.
            CurrentModeChanged.FireEvent(CurrentMode);
        }

        /// <summary>
        /// Accomplish all the necessary steps to change to a new navigation view, without performing initializer business logic. 
        /// Includes setting view flags to show new view.
        /// </summary>
        /// <param name="navigationMode">The mode to switch the application to</param>
        public void SetCurrentModeDontRunInitializationCode(ENavigationMode navigationMode)
        {
            // Same as SetCurrentMode minus the initializer; still updates _previousMode through
            // the setter.
            CurrentMode = navigationMode;
            CurrentModeChanged.FireEvent(CurrentMode);
        }

        /// <summary>
        /// The close button is available only when we are in KIOSK mode
        /// </summary>
        public bool CloseAvailable
        {
            get
            {
                return _settingsWrapper.KioskMode;
            }
        }

        /// <summary>
        /// Get the settings interface
        /// </summary>
        /// <returns></returns>
        public ISettingsWrapper GetSettingsWrapper()
        {
            return _settingsWrapper;
        }

        /// <summary>
        /// Launch the formula correction in a separate thread.  This process will choose a correction source for you.
        /// </summary>
        public void LaunchFormulaCorrection()
        {
            // LaunchCorrection may end without a ready correction (for example if cancelled);
            // subscribers are only notified when one is ready.
            _expertCorrectionLauncher.LaunchCorrection();

            if (_expertCorrectionLauncher.IsCorrectionReady())
            {
                ExpertCorrectionCompleted.FireAction(_expertCorrectionLauncher.GetSelectedCorrectionSearchOptions());
            }
        }

        /// <summary>
        /// Check to find out if a formula correction instrument was chosen
        /// </summary>
        /// <returns>True if an instrument model was chosen</returns>
        public bool IsInstrumentSelected()
        {
            // None marks that no correction instrument is chosen.
            return (_settingsWrapper.CurrentlySelectedInstrument != InstrumentType.None);
        }

        /// <summary>
        /// Check to see if the current selected instrument needs calibration
        /// </summary>
        /// <returns>True if the instrument needs to be calibrated</returns>
        public bool IsCalibrationRequired()
        {
            return _instrumentDriverManager.IsCalibrationRequired();
        }

        /// <summary>
        /// If there is not a connection created the recreate an instrument connection
        /// </summary>
        public void VerifyConnectionCreated()
        {
            // Only rebuilds when no connection exists, so calling this repeatedly does not
            // reconnect each time.
            if (!_instrumentDriverManager.IsConnectionCreated())
            {
                var instrumentModel = _settingsWrapper.CurrentlySelectedInstrument;

                // With no instrument chosen there is nothing to connect, so the call does nothing.
                if (instrumentModel != InstrumentType.None)
                {
                    _instrumentDriverManager.RecreateInstrumentConnection(instrumentModel);
                }
            }
        }

        /// <summary>
        /// Check the available database geometries in the system and locate available databases.
        /// If all geometries are filled, then this will return true, otherwise it will return false.
        /// </summary>
        /// <returns></returns>
        public bool AreValidPaintDatabasesAvailable()
        {
            var databases = _paintLineFactory.GetSortedPaintLines();

            return _paintLineGeometryFilter.ArePaintDatabasesAvailable(databases, _settingsWrapper.CurrentlySelectedInstrument);
        }

        public void LaunchManualEntry()
        {
            _manualEntryLauncher.LaunchManualEntry();
        }

        /// <summary>
        /// Check to see if there are any valid paint lines 
        /// </summary>
        /// <returns></returns>
        public bool AreAnyPaintLinesAvailable()
        {
           var databases = _paintLineFactory.GetSortedPaintLines();

           // Only BasePaint and TintBase lines count; other database types alone do not enable
           // manual entry.
           return databases.Any(database => database.Type == EDatabaseType.BasePaint || database.Type == EDatabaseType.TintBase);
        }

        /// <summary>
        /// Return path to the background picture from the installed Logo kit.
        /// If none are installed, this will return an empty string
        /// </summary>
        /// <returns></returns>
        public string GetBackgroundImageFromLogoKit()
        {
            var logoDatabases = _installedDatabasesDao.GetLogoDatabases();

            // Empty string tells the caller no logo kit is installed; the view model then falls
            // back to other images.
            if ((logoDatabases == null) || (logoDatabases.Count < 1))
                return "";

            // With N kits the last one wins, e.g. 3 kits gives index 2; more than one is only
            // logged, not rejected.
            var index = logoDatabases.Count - 1; // Need to return the last part number in the list

            if (index != 0)
                Log.Warn(string.Format("Somehow you have '{0}' Logo database kits installed.  You should only ever have '0' or '1'.  Using Logo information from Logo database [{1}]", logoDatabases.Count, logoDatabases[index].Part));

            return Path.Combine(logoDatabases[index].Path, @"background.png");
        }

        /// <summary>
        /// Correction is complete, call any subscribers that are listening..
        /// </summary>
        public event Action<CorrectionExpertSearchOptions> ExpertCorrectionCompleted;
        #endregion
    }
}
