/*
 * Serves the home menu screen. It reports the current navigation mode and the title, logo and
 * instrument image to show, switches modes through INavigationModel, and answers the checks a
 * caller makes before entering a mode: instrument selection and connection, calibration, available
 * databases and licensing. Up to three user-configured external programs can be launched or
 * brought to the front, with paths, names and visibility read from settings. All state comes from
 * the injected services. InitializeNavigationMode raises Reload, which signals listeners to
 * re-read this state.
 */
using System;
using System.Diagnostics;
using System.Linq;
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio.CustomerFiles;
using System.Collections.Generic;
using InstrumentDrivers;
using RaimaNet.Dao;
using Activation;
using Dalmelor.Navigation;
using Dalmelor.Activation;

namespace Dalmelor
{
    /// <summary>
    /// Most members are virtual so a subclass can replace them. The protected constructor leaves
    /// every field null, so such a subclass must override any member it reaches that uses a field.
    /// </summary>
    public class HomeMenuModel : INavigationModeInitializer
    {
        #region Constants

        private static readonly ILog Log = LogManager.GetLogger(typeof(HomeMenuModel));

        #endregion

        #region External Button constants

        /// <summary>
        /// These keys are matched against the string argument passed to
        /// GetExternalAppButtonCommand.
        /// </summary>
        private const string ExternalApp1 = "ExternalApp1";
        private const string ExternalApp2 = "ExternalApp2";
        private const string ExternalApp3 = "ExternalApp3";

        #endregion

        #region Private Fields

        private readonly ColorCollectionFactory _colorCollectionFactory;
        private readonly InstrumentDriverManager _instrumentDriverManager;
        private readonly INavigationModel _navigationModel;
        private readonly PaintLineFactory _paintLineFactory;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IInstalledDatabasesDao _installedDatabasesDao;
        private readonly IActivationStatus _activationStatus;
        private readonly ActivationChangedNotifier _activationChangedNotifier;
        private readonly IFileUtils _fileUtils;
        private readonly Dalmelor.MeasureColor.IMeasurementConditionsValidator _measurementConditionsValidator;
        #endregion

        #region CreateFileUtils

        /// <summary>
        /// A replaceable factory read once in each constructor call. Reassigning it affects only
        /// models constructed afterward.
        /// </summary>
        public static CreateFileUtilsDelegate CreateFileUtils = () => new FileUtils();

        #endregion

        #region Constructor

        public HomeMenuModel(INavigationModel navigationModel, InstrumentDriverManager instrumentDriverManager,
                             ISettingsWrapper settingsWrapper, ColorCollectionFactory colorCollectionFactory,
                             PaintLineFactory paintLineFactory, IInstalledDatabasesDao installedDatabasesDao,
                             IActivationStatus activationStatus, ActivationChangedNotifier activationChangedNotifier,
                             Dalmelor.MeasureColor.IMeasurementConditionsValidator measurementConditionsValidator)
        {
            _navigationModel = navigationModel;
            _instrumentDriverManager = instrumentDriverManager;
            _settingsWrapper = settingsWrapper;
            _colorCollectionFactory = colorCollectionFactory;
            _paintLineFactory = paintLineFactory;
            _installedDatabasesDao = installedDatabasesDao;
            _activationStatus = activationStatus;
            _activationChangedNotifier = activationChangedNotifier;
            _fileUtils = CreateFileUtils();
            _measurementConditionsValidator = measurementConditionsValidator;
        }

        protected HomeMenuModel()
        {
        }

        #endregion

        #region INavigationModeInitializer Implementation

        /// <summary>
        /// Raised only by InitializeNavigationMode.
        /// </summary>
        public virtual event GenericEventHandler Reload;

        public virtual ENavigationMode CurrentMode
        {
            get { return _navigationModel.CurrentMode; }
        }

        /// <summary>
        /// CustomTitleText value.
        /// </summary>
        public string CustomTitleText
        {
            get { return _settingsWrapper.CustomTitleText; }
        }

        /// <summary>
        /// Queries the DAO on every read. Only the last logo database is used. Paths C:\A and C:\B
        /// give C:\B\mainmenu.png. With no logo databases the result is an empty string.
        /// </summary>
        public virtual string CustomLogoImagePath
        {
            get
            {
                List<string> installedDatabasePaths = _installedDatabasesDao.GetLogoDatabases().Select(database => database.Path).ToList();
                if (!installedDatabasePaths.Any())
                {
                    return string.Empty;
                }
                return installedDatabasePaths.ElementAt(installedDatabasePaths.Count - 1) + @"\mainmenu.png";
            }
        }

        public string InstrumentImage
        {
            get
            {
                InstrumentType instrument = _settingsWrapper.CurrentlySelectedInstrument;
                // The image name comes from the enum member's name, so each instrument needs an
                // Images/<member>-ColorMatch.png resource. None yields an empty string.
                return instrument == InstrumentType.None ? string.Empty : string.Format("Images/{0}-ColorMatch.png", instrument);
            }
        }

        #region INavigationModeInitializer Implementation

        /// <summary>
        /// Called when this navigation mode is entered.
        /// </summary>
        public void InitializeNavigationMode()
        {
            GenericEventHandlerHelper.FireEvent(Reload);
        }

        #endregion
        #endregion

        #region Navigation Interactions

        /// <summary>
        /// These only change the mode. Any precondition checks below are the caller's to run first.
        /// </summary>
        public virtual void LaunchMeasureColor()
        {
            _navigationModel.SetCurrentMode(ENavigationMode.MeasureColor);
        }

        public virtual void LaunchCustomerFiles()
        {
            _navigationModel.SetCurrentMode(ENavigationMode.CustomerFiles);
        }

        public virtual void LaunchLookUpColor()
        {
            _navigationModel.SetCurrentMode(ENavigationMode.LookupColor);
        }

        public virtual void SetCurrentMode(ENavigationMode navigationMode)
        {
            _navigationModel.SetCurrentMode(navigationMode);
        }

        #endregion

        #region Preconditions

        public virtual bool IsCalibrationRequired()
        {
            return _instrumentDriverManager.IsCalibrationRequired();
        }

        public virtual bool IsInstrumentSelected()
        {
            return _settingsWrapper.CurrentlySelectedInstrument != InstrumentType.None;
        }

        /// <summary>
        /// The main instrument is reconnected first, and its failure propagates to the caller. A
        /// portable-device failure is only logged, so it never blocks the launch.
        /// </summary>
        public virtual void CreateConnection()
        {
            _instrumentDriverManager.RecreateInstrumentConnection(_settingsWrapper.CurrentlySelectedInstrument);
            try
            {
                _instrumentDriverManager.RecreatePortableDeviceConnection(_settingsWrapper.CurrentlySelectedPortableInstrument);
            }
            catch (Exception ex)
            {
                Log.Warn("Failed to recreate connection to portable device on launch", ex);
            }
        }

        /// <summary>
        /// Does nothing when a connection exists or when no instrument is selected.
        /// </summary>
        public virtual void VerifyConnectionCreated()
        {
            if (!_instrumentDriverManager.IsConnectionCreated())
            {
                var currentModel = _settingsWrapper.CurrentlySelectedInstrument;
                if (currentModel != InstrumentType.None)
                {
                    _instrumentDriverManager.RecreateInstrumentConnection(currentModel);
                }
            }
        }

        public virtual bool IsConnectionCreated()
        {
            return _instrumentDriverManager.IsConnectionCreated();
        }

        /// <summary>
        /// Both availability checks build the full sorted list from the factory just to test
        /// whether it is empty.
        /// </summary>
        public virtual bool AreColorCollectionsAvailable()
        {
            return _colorCollectionFactory.GetSortedColorCollections().Count > 0;
        }

        public virtual bool ArePaintDatabasesAvailable()
        {
            return _paintLineFactory.GetSortedPaintLines().Count > 0;
        }

        /// <summary>
        /// Spot calibration is enabled without being performed to test the connection. Any
        /// exception from that step reaches the caller, and the finally block disables spot
        /// calibration on both success and failure.
        /// </summary>
        public virtual void VerifyCanConnect()
        {
            try
            {
                _instrumentDriverManager.EnableSpotCalibrationNoPerform();
            }
            finally
            {
                _instrumentDriverManager.DisableSpotCalibration();
            }
        }

        #endregion

        /// <summary>
        /// The argument is cast to string, so a non-string throws InvalidCastException. Null or an
        /// unknown key matches no case and returns null.
        /// </summary>
        public virtual IExternalProcessInfo GetExternalAppButtonCommand(object whichExternalProcess)
        {
            IExternalProcessInfo externalProcess = null;
            switch ((string)whichExternalProcess)
            {
                case ExternalApp1:
                    externalProcess = new ExternalProcessInfo(_settingsWrapper.CustomButton1Path, _settingsWrapper.CustomButton1Name);
                    break;
                case ExternalApp2:
                    externalProcess = new ExternalProcessInfo(_settingsWrapper.CustomButton2Path, _settingsWrapper.CustomButton2Name);
                    break;
                case ExternalApp3:
                    externalProcess = new ExternalProcessInfo(_settingsWrapper.CustomButton3Path, _settingsWrapper.CustomButton3Name);
                    break;
            }
            return externalProcess;
        }

        /// <summary>
        /// Processes are found by process name, not by path. When none is running, the path must
        /// exist or an exception carrying the localized not-installed text is thrown. When one is
        /// running, the first match's main window is brought forward instead of starting another
        /// instance.
        /// </summary>
        public virtual void StartExternalExecutable(IExternalProcessInfo externalProcessInfo)
        {
            var processes = Process.GetProcessesByName(externalProcessInfo.ExternalProcessName);
            if (processes.Length == 0)
            {
                if (!_fileUtils.FileExist(externalProcessInfo.ExternalProcessPath))
                {
                    throw new Exception(externalProcessInfo.ExternalProcessName + " " + Dalmelor.Properties.Strings.ExtAppNotInstalled);
                }
                System.Diagnostics.Process.Start(externalProcessInfo.ExternalProcessPath);
            }
            else
            {
                // This brings it to the front if we find it, so user doesn't launch another instance
                DragDropListBox.Utilities.BringToForeground(processes[0].MainWindowHandle);
            }
        }

        /// <summary>
        /// These four flags read settings directly and are not cached.
        /// </summary>
        public virtual bool IsMeasureColorEnabled()
        {
            return _settingsWrapper.MeasureColor;
        }

        public virtual bool IsColorLookupEnabled()
        {
            return _settingsWrapper.ColorLookup;
        }

        public virtual bool IsFormulaCorrectionEnabled()
        {
            return _settingsWrapper.FormulaCorrection;
        }

        public virtual bool IsManualEntryEnabled()
        {
            return _settingsWrapper.ManualEntryEditing;
        }

        public virtual void VerifyValidColorMatchConfiguration()
        {
            _measurementConditionsValidator.VerifyValidColorMatchConfiguration(_settingsWrapper.CurrentlySelectedInstrument);
        }

        public virtual bool IsWombatLicensed()
        {
            return _activationStatus.IsWombatLicensed();
        }

        /// <summary>
        /// Zero or negative days remaining means no trial.
        /// </summary>
        public virtual bool IsWombatTrialAvailable()
        {
            return _activationStatus.GetTrialDaysRemaining() > 0;
        }

        public virtual void ReloadLicensingSpecificUI()
        {
            _activationChangedNotifier.OnActivationChanged();
        }

        #region External ButtonControl

        /// <summary>
        /// An empty name gives an empty string, and any other name is returned as is. A null name
        /// throws on Equals.
        /// </summary>
        public virtual string GetExternalApp1ButtonContent()
        {
            return _settingsWrapper.CustomButton1Name.Equals(string.Empty) ? string.Empty : _settingsWrapper.CustomButton1Name;
        }

        public virtual string GetExternalApp2ButtonContent()
        {
            return _settingsWrapper.CustomButton2Name.Equals(string.Empty) ? string.Empty : _settingsWrapper.CustomButton2Name;
        }

        public virtual string GetExternalApp3ButtonContent()
        {
            return _settingsWrapper.CustomButton3Name.Equals(string.Empty) ? string.Empty : _settingsWrapper.CustomButton3Name;
        }

        /// <summary>
        /// A button shows only when its checkbox is set and both its name and path are non-empty.
        /// These are the same settings GetExternalAppButtonCommand uses to build the launch info.
        /// </summary>
        public virtual bool IsExternalApp1ButtonVisible()
        {
            return _settingsWrapper.ExternalButton1Checked && (!_settingsWrapper.CustomButton1Name.IsEmpty()) && (!_settingsWrapper.CustomButton1Path.IsEmpty());
        }

        public virtual bool IsExternalApp2ButtonVisible()
        {
            return _settingsWrapper.ExternalButton2Checked && (!_settingsWrapper.CustomButton2Name.IsEmpty()) && (!_settingsWrapper.CustomButton2Path.IsEmpty());
        }

        public virtual bool IsExternalApp3ButtonVisible()
        {
            return _settingsWrapper.ExternalButton3Checked && (!_settingsWrapper.CustomButton3Name.IsEmpty()) && (!_settingsWrapper.CustomButton3Path.IsEmpty());
        }

        #endregion

        /// <summary>
        /// Depends only on the CapsureSyncChecked setting.
        /// </summary>
        public virtual bool IsImportColorsAvailable()
        {
            return _settingsWrapper.CapsureSyncChecked;
        }
    }
}
