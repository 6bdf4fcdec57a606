/*
 * Opens the Expert Correction dialog over a shared ExpertCorrectionModel, and later turns that
 * model's state into a CorrectionExpertSearchOptions. LaunchCorrection clears earlier data, builds
 * the window and its view models, binds them, shows the window modally, and then detaches the
 * listeners. Any exception is logged and swallowed. IsCorrectionReady and
 * GetSelectedCorrectionSearchOptions read the same model, so they reflect whatever the user left
 * in the dialog.
 */
using log4net;
using Dalmelor.Housekeeping.Instruments;
using Dalmelor.Measurement;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;

namespace Dalmelor.Expert.Correction
{
    public class ExpertCorrectionLauncher : IExpertCorrectionLauncher
    {
        private readonly ExpertCorrectionModel _model;
        private readonly MessageBoxShowerFactory _messageShowerFactory;
        private readonly CalibrationLauncher _calibrationLauncher;
        private static readonly ILog Log = LogManager.GetLogger(typeof (ExpertCorrectionLauncher));

        public ExpertCorrectionLauncher(ExpertCorrectionModel model, MessageBoxShowerFactory messageShowerFactory,
                                        CalibrationLauncher calibrationLauncher)
        {
            _model = model;
            _messageShowerFactory = messageShowerFactory;
            _calibrationLauncher = calibrationLauncher;
        }

        public void LaunchCorrection()
        {
            try
            {
                // Clears measurements, selection lists and indices, and switches the model back to
                // mistint mode, so nothing from an earlier session carries over.
                _model.ClearAllMeasurementData();

                var view = new ExpertCorrectionView();

                var messageShower = _messageShowerFactory.CreateMessageBoxShower(view);
                var busyIndicatorViewModel = new BusyIndicatorViewModel();
                // The measurement callback is empty. The model receives readings through the
                // MeasurementModel events it subscribed to in its own constructor.
                var measurementViewModel = new MeasurementViewModel(_model.MeasurementModel, messageShower,
                                                                    _calibrationLauncher, busyIndicatorViewModel,
                                                                    measurement => { });
                var viewModel = new ExpertCorrectionViewModel(_model, measurementViewModel, messageShower);

                measurementViewModel.InitializeOnFirstVisibility();
                measurementViewModel.WindowMode = true;
                view.TheView.DataContext = viewModel;
                view.MeasureView.DataContext = measurementViewModel;
                view.BusyIndicatorControl.DataContext = busyIndicatorViewModel;

                // ShowDialog blocks until the window closes, so the detach calls below run only
                // after the user is done.
                view.ShowDialog();

                // Detaching stops the long-lived model from calling into view models of a window
                // that is already closed.
                viewModel.DetachModelListeners();
                measurementViewModel.DetachModelListeners();
            }
            catch (System.Exception ex)
            {
                // The exception is logged and not rethrown, so the caller gets no sign that the
                // window never opened.
                Log.Error("Failed to launch Expert Correction window", ex);
            }
        }

        public bool IsCorrectionReady()
        {
            // A correction needs both sides completed. A color from a live reading alone does not
            // set either measurement.
            return _model.IsMistintMeasured() && _model.IsTargetMeasured();
        }

        public CorrectionExpertSearchOptions GetSelectedCorrectionSearchOptions()
        {
            // GetSelectedBase indexes the base list directly, so the base list must already be
            // built and non-empty when this runs.
            var options = new CorrectionExpertSearchOptions(_model.MistintMeasurement, _model.MistintColor, _model.TargetMeasurement, _model.TargetColor, _model.GetSelectedBase());

            // Each of the three checks follows the model's rule that index 0 is the "all" entry.
            // Example: SelectedPaintLineIndex 2 selects the second real paint line, which is
            // passed on as the selected database.
            if (_model.IsAllPaintLines())
            {
                options.SetAllPaintLines();
            }
            else
            {
                options.SetSelectedPaintLine(_model.GetSelectedPaintLine());
            }

            if (_model.IsAllProducts())
            {
                options.SetAllProductLines();
            }
            else
            {
                options.SetSelectedProductLine(_model.GetSelectedProduct());
            }

            if (_model.IsAllCanSizes())
            {
                options.SetAllCanSizes();
            }
            else
            {
                options.SetSelectedCanSize(_model.GetSelectedCanSize());
            }

            return options;
        }
    }
}
