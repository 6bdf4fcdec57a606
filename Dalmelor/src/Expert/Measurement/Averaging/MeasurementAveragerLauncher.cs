/*
 * Opens a modal averaging window seeded with a first measurement. Each call builds a fresh
 * MeasurementModel and binds a MeasurementViewModel to the window. It subscribes the caller's
 * completion delegate and a close handler to the model, blocks in ShowDialog, then unsubscribes
 * both. The busy indicator is shared between the view model and the window's busy control, so busy
 * calls made during averaging appear in that window.
 */
using System;
using System.Windows;
using InstrumentDrivers.Measurement;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.MeasureColor;
using Dalmelor.Measurement;
using InstrumentDrivers;

namespace Dalmelor.Expert.Measurement.Averaging
{
    public class MeasurementAveragerLauncher
    {
        private readonly IInstrumentDriverManager _instrumentDriverManager;
        private readonly MeasurementDelegate _measurementCompletedDelegate;
        private readonly SpotSizeModel _spotSizeModel;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly CalibrationLauncher _calibrationLauncher;
        private readonly IBusyIndicator _busyIndicator;
        private readonly Window _mainWindow;
        private readonly MessageBoxShowerFactory _showerFactory;
        private readonly IMeasurementConditionsValidator _measurementConditionsValidator;

        /// <summary>
        /// Supplies a new busy view model and message box factory, then sets the driver manager.
        /// The eight-argument constructor does not assign _instrumentDriverManager, so it stays
        /// null when that constructor is called directly.
        /// </summary>
        public MeasurementAveragerLauncher(SpotSizeModel spotSizeModel,
                                           ISettingsWrapper settingsWrapper,
                                           CalibrationLauncher calibrationLauncher,
                                           Window mainWindow,
                                           MeasurementDelegate measurementCompletedDelegate,
                                           IInstrumentDriverManager instrumentDriverManager,
                                           IMeasurementConditionsValidator measurementConditionsValidator)
            : this(spotSizeModel, settingsWrapper, calibrationLauncher, new ExpertMeasurementAveragingBusyViewModel(), mainWindow, measurementCompletedDelegate, new MessageBoxShowerFactory(), measurementConditionsValidator)
        {
            _instrumentDriverManager = instrumentDriverManager;
        }

        public MeasurementAveragerLauncher(SpotSizeModel spotSizeModel,
                                           ISettingsWrapper settingsWrapper,
                                           CalibrationLauncher calibrationLauncher,
                                           IBusyIndicator busyIndicator,
                                           Window mainWindow,
                                           MeasurementDelegate measurementCompletedDelegate,
                                           MessageBoxShowerFactory showerFactory,
                                           IMeasurementConditionsValidator measurementConditionsValidator)
        {
            _spotSizeModel = spotSizeModel;
            _settingsWrapper = settingsWrapper;
            _calibrationLauncher = calibrationLauncher;
            _busyIndicator = busyIndicator;
            _mainWindow = mainWindow;
            _measurementCompletedDelegate = measurementCompletedDelegate;
            _showerFactory = showerFactory;
            _measurementConditionsValidator = measurementConditionsValidator;
        }

        /// <summary>
        /// Leaves every field null and is reachable only from derived types, which must not rely on
        /// the base DisplayExpertMeasurement.
        /// </summary>
        protected MeasurementAveragerLauncher() {}

        /// <summary>
        /// Blocks until the averaging window closes, whether it is closed by the user or after the
        /// model reports completion.
        /// </summary>
        public virtual void DisplayExpertMeasurement(IMeasurement firstMeasurement, bool isConditionalTriggered)
        {
            var measurementModel = new MeasurementModel(_spotSizeModel, _settingsWrapper, _instrumentDriverManager, _measurementConditionsValidator);
            // Subscribed before the close handler, so the caller's delegate runs first when
            // MeasurementCompleted fires, while the window is still open.
            measurementModel.MeasurementCompleted += _measurementCompletedDelegate;
            measurementModel.SetInitialMeasurement(firstMeasurement, isConditionalTriggered);

            var view = new MeasurementAveragingWindow { Owner = _mainWindow };
            // The message shower is created for the new window, so its messages belong to that
            // window and not to the main window. The final action does nothing.
            var measurementViewModel = new MeasurementViewModel(measurementModel, _showerFactory.CreateMessageBoxShower(view), _calibrationLauncher, _busyIndicator, a => { })
                {
                    WindowMode = true
                };
            // Runs the first-visibility setup by hand, because the view model is bound to a window
            // and not to a panel that becomes visible.
            measurementViewModel.InitializeOnFirstVisibility();
            
            view.MeasurementView.DataContext = measurementViewModel;
            // Binds the busy overlay to the same indicator passed to the view model above.
            view.BusyUserControl.DataContext = _busyIndicator;

            // Dispatcher.Invoke puts Close on the window's thread, so the event may be raised from
            // any thread.
            MeasurementDelegate closeWindow = msr => view.Dispatcher.Invoke(new Action(view.Close));
            measurementModel.MeasurementCompleted += closeWindow;
            // ShowDialog returns only after Close, so the unsubscribes below run after averaging
            // has ended.
            view.ShowDialog();
            // Detaches both handlers, so later events from this model reach neither the closed
            // window nor the caller's delegate.
            measurementModel.MeasurementCompleted -= closeWindow;
            measurementModel.MeasurementCompleted -= _measurementCompletedDelegate;
        }
    }
}
