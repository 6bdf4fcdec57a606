/*
 * Presents the expert menu. It copies the model's visibility flags, the count of visible external
 * applications and their button captions into bindable properties and raises change notifications
 * for them, repeating this whenever the model fires MenuActionPropertyChanged. Its four commands,
 * each created on first read, start an external application, the Capsure selection, Paint Tips or
 * Color Harmony. Any exception they throw is shown to the user through the message shower instead
 * of propagating. Color Harmony runs between a disconnect and a reconnect of the expert
 * measurement connection.
 */
using System;
using System.Windows.Input;
using log4net;
using Dalmelor.ColorHarmony;
using Dalmelor.Expert.Measurement;
using Dalmelor.PaintTips;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MVVM;

namespace Dalmelor.Expert.MenuActions
{
    public class MenuActionsViewModel : ViewModelBase
    {
        private readonly IMenuActionsModel _model;
        private readonly PaintTipsLauncher _paintTipsLauncher;
        private readonly IColorHarmonyLauncherWithGetSource _colorHarmonyLauncher;
        private readonly IExpertMeasurementConnection _expertMeasurementConnection;
        private readonly IMessageShower _shower;
        private static readonly ILog Log = LogManager.GetLogger(typeof(MenuActionsViewModel));
        /// <summary>
        /// These are the command parameters expected by ExternalAppButtonCommand;
        /// GetExternalApplicationIndex maps them to slot indexes 0 to 2.
        /// </summary>
        private const string ExternalApp1 = "ExternalApp1";
        private const string ExternalApp2 = "ExternalApp2";
        private const string ExternalApp3 = "ExternalApp3";
        private ICommand _externalApplicationCommand;
        private ICommand _capsureCommand;
        private ICommand _colorHarmonyCommand;
        private RelayCommand _paintTipsCommand;

        public bool PaintTipsVisible { get; private set; }
        public bool ColorHarmonyVisible { get; private set; }
        public bool CapsureVisible { get; private set; }

        public bool ExternalApp1ButtonVisible { get; private set; }
        public bool ExternalApp2ButtonVisible { get; private set; }
        public bool ExternalApp3ButtonVisible { get; private set; }
        public int NumberCustomApplications { get; private set; }
        public string ExternalApp1ButtonContent { get; private set; }
        public string ExternalApp2ButtonContent { get; private set; }
        public string ExternalApp3ButtonContent { get; private set; }

        public ICommand ExternalAppButtonCommand
        {
            get
            {
                // This is the only command that uses its parameter; the others ignore it.
                return _externalApplicationCommand ?? (_externalApplicationCommand = new RelayCommand(OnExternalApplicationCommand));
            }
        }

        public ICommand CapsureCommand
        {
            get
            {
                return _capsureCommand ?? (_capsureCommand = new RelayCommand(param => OnCapsureCommand()));
            }
        }

        public ICommand ColorHarmonyCommand
        {
            get
            {
                return _colorHarmonyCommand ?? (_colorHarmonyCommand = new RelayCommand(param => OnColorHarmony()));
            }
        }

        public ICommand PaintTipsCommand
        {
            get {return _paintTipsCommand ?? (_paintTipsCommand = new RelayCommand(param => OnPaintTips())); }
        }

        public MenuActionsViewModel(IMenuActionsModel model, PaintTipsLauncher paintTipsLauncher,
                                    IColorHarmonyLauncherWithGetSource colorHarmonyLauncher, IExpertMeasurementConnection expertMeasurementConnection, IMessageShower shower)
        {
            _model = model;
            _paintTipsLauncher = paintTipsLauncher;
            _colorHarmonyLauncher = colorHarmonyLauncher;
            _expertMeasurementConnection = expertMeasurementConnection;
            _shower = shower;
            // Every relevant settings change rebuilds all menu properties through InitializeView,
            // not just the one that changed.
            model.MenuActionPropertyChanged += OnPropertyChanged;

            // Loads the initial state so bindings see the current settings before any change event
            // arrives.
            InitializeView();
        }

        private void OnPropertyChanged()
        {
            InitializeView();
        }

        /// <summary>
        /// The properties have private setters that raise no notification themselves, so each
        /// assignment is followed by an explicit OnPropertyChanged with the matching name.
        /// </summary>
        private void InitializeView()
        {
            UpdateExternalApplications();

            PaintTipsVisible = _model.PaintTipsVisible;
            ColorHarmonyVisible = _model.ColorHarmonyVisible;
            CapsureVisible = _model.CapsureVisible;

            OnPropertyChanged("PaintTipsVisible");
            OnPropertyChanged("ColorHarmonyVisible");
            OnPropertyChanged("CapsureVisible");
        }

        /// <summary>
        /// Captions are refreshed only for visible slots, so a slot that becomes hidden keeps its
        /// last caption.
        /// </summary>
        private void UpdateExternalApplications()
        {
            NumberCustomApplications = _model.GetNumberOfVisibleExternalApplications();
            ExternalApp1ButtonVisible = _model.GetExternalApplicationVisibleForIndex(0);
            if (ExternalApp1ButtonVisible)
                ExternalApp1ButtonContent = _model.GetExternalApplicationNameForIndex(0);
            ExternalApp2ButtonVisible = _model.GetExternalApplicationVisibleForIndex(1);
            if (ExternalApp2ButtonVisible)
                ExternalApp2ButtonContent = _model.GetExternalApplicationNameForIndex(1);
            ExternalApp3ButtonVisible = _model.GetExternalApplicationVisibleForIndex(2);
            if (ExternalApp3ButtonVisible)
                ExternalApp3ButtonContent = _model.GetExternalApplicationNameForIndex(2);

            OnPropertyChanged("NumberCustomApplications");
            OnPropertyChanged("ExternalApp1ButtonVisible");
            OnPropertyChanged("ExternalApp1ButtonContent");
            OnPropertyChanged("ExternalApp2ButtonVisible");
            OnPropertyChanged("ExternalApp2ButtonContent");
            OnPropertyChanged("ExternalApp3ButtonVisible");
            OnPropertyChanged("ExternalApp3ButtonContent");
        }

        /// <summary>
        /// Example: the parameter "ExternalApp2" starts slot index 1. A non-string parameter fails
        /// the cast, and an unknown or null string fails GetExternalApplicationIndex. Both
        /// exceptions are caught here and shown with CouldNotStartExtApp, as are start failures
        /// from the model.
        /// </summary>
        private void OnExternalApplicationCommand(object param)
        {
            try
            {
                _model.StartExternalApplication(GetExternalApplicationIndex((string)param));
            }
            catch (Exception ex)
            {
                _shower.ShowError(Strings.CouldNotStartExtApp, ex.Message );
            }
        }

        private void OnCapsureCommand()
        {
            try
            {
                _model.LaunchCapsureColorSelection();
            }
            catch (Exception ex)
            {
                _shower.ShowError(Strings.CouldNotStartCapsureSelection, ex.Message );
            }
        }

        private void OnPaintTips()
        {
            try
            {
                _paintTipsLauncher.LaunchPaintTips();
            }
            catch (Exception ex)
            {
                _shower.ShowError(Strings.FailedToLaunchPaintTips, ex.Message);
            }
        }

        /// <summary>
        /// The connection is disconnected before the availability check, and the finally block
        /// reconnects in every case: after a launch, after the early return that follows the
        /// no-harmony warning, and after a failed disconnect. A failed disconnect is logged,
        /// rethrown and shown as ErrorLaunchingColorHarmony.
        /// </summary>
        private void OnColorHarmony()
        {
            try
            {
                TerminateExpertModeInstrumentConnection();

                if (!_model.IsHarmonyAvailable)
                {
                    _shower.ShowWarning(Strings.NoHarmonyAvailable);
                    return;
                }

                _colorHarmonyLauncher.LaunchColorHarmony();
            }
            catch (Exception ex)
            {
                _shower.ShowError(Strings.ErrorLaunchingColorHarmony, ex.Message);
            }
            finally
            {
                RestablishExpertModeInstrumentConnectionQuietly();
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive; null falls to the default branch and throws
        /// ApplicationException.
        /// </summary>
        private static int GetExternalApplicationIndex(string commandParameter)
        {
            switch (commandParameter)
            {
                case ExternalApp1:
                    return 0;
                case ExternalApp2:
                    return 1;
                case ExternalApp3:
                    return 2;
                default:
                    throw new ApplicationException(string.Format("ExternalAppButtonCommand parameter {0} is not recognized.", commandParameter));
            }
        }

        /// <summary>
        /// Logs the failure as an error and rethrows it, so OnColorHarmony skips the launch and
        /// reports the error.
        /// </summary>
        private void TerminateExpertModeInstrumentConnection()
        {
            try
            {
                _expertMeasurementConnection.DisconnectMeasurementAndWait();
            }
            catch (Exception ex)
            {
                Log.Error("Exception thrown while disconnecting the Expert Mode Measurement/Connection", ex);
                throw;
            }
        }

        /// <summary>
        /// Failures are only logged as warnings, so a failed reconnect cannot replace an exception
        /// already thrown in OnColorHarmony or show a second message.
        /// </summary>
        private void RestablishExpertModeInstrumentConnectionQuietly()
        {
            try
            {
                _expertMeasurementConnection.InitializeMeasurement();
            }
            catch (Exception ex)
            {
                Log.Warn("Exception thrown while reconnecting the Expert Mode Measurement/Connection", ex);
            }
        }
    }
}
