/*
 * Shows a modal window for measuring a mistinted sample and returns the reflectances that the
 * correction model collected. The constructor connects the measurement view model to the busy
 * indicator and sets the measurement mode determiner. During a launch, completed measurements are
 * routed to the correction model. Its MistintMeasurementCompleted event closes the window, and
 * both subscriptions are removed in the finally block. If an error occurs, it is shown to the user
 * and null is returned.
 */
using System;
using SoldaTix;
using Dalmelor.Measurement;


namespace Dalmelor.Correction.Formula
{

    public class MeasureMistintLauncher
    {
        private readonly ICorrectFormulaModel _model;
        private readonly IMeasurementModel _measurementModel;
        private readonly MeasurementViewModel _measurementViewModel;
        private readonly MeasureMistintWindowFactory _windowFactory;
        private readonly MeasureMistintBusyViewModel _busyViewModel;
        private readonly IMessageShower _messageShower;


        public MeasureMistintLauncher(ICorrectFormulaModel model, IMeasurementModel measurementModel, MeasurementViewModel measurementViewModel,
                                      MeasureMistintBusyViewModel busyViewModel, MeasureMistintWindowFactory windowFactory, IMessageShower messageShower,
                                      IMeasurementModeDeterminer measurementMode)
        {
            _model = model;
            _measurementModel = measurementModel;
            _measurementViewModel = measurementViewModel;
            _busyViewModel = busyViewModel;
            _windowFactory = windowFactory;
            _messageShower = messageShower;

            _measurementViewModel.SetBusyIndicator(busyViewModel);
            _measurementViewModel.InitializeOnFirstVisibility();           // create busy indicator on the UI thread to prevent Index Out of Range Exceptions
            // Sets the mode determiner on the measurement model once, for every later launch
            // through this instance.
            _measurementModel.SetCurrentMeasurementModeDeterminer(measurementMode);
        }

        /// <summary>
        /// Required by derived class
        /// </summary>
        protected MeasureMistintLauncher()
        {
            
        }

        /// <summary>
        /// Supplies a default busy view model, window factory and correction mode determiner.
        /// </summary>
        public MeasureMistintLauncher(ICorrectFormulaModel model, IMeasurementModel measurementModel, MeasurementViewModel measurementViewModel, IMessageShower messageShower)
            : this(model, measurementModel, measurementViewModel, new MeasureMistintBusyViewModel(), new MeasureMistintWindowFactory(), messageShower, new CorrectFormulaMeasurementModeDeterminer())
        {
        }

        public virtual InstrumentDrivers.Measurement.IMeasurement LaunchMeasureMistintForCorrection()
        {
            var measureMistintWindow = _windowFactory.CreateWindow();

            // Close is sent through the window's dispatcher, so the completion event can be raised
            // from any thread. The delegate is kept in a local so that the same instance can be
            // unsubscribed in the finally block.
            SoldaTix.Utility.GenericEventHandler closeMeasureMistintView = () => measureMistintWindow.Dispatcher.Invoke(new Action(measureMistintWindow.Close));

            try
            {
                measureMistintWindow.SetDataContext(_measurementViewModel, _busyViewModel);

                //IMPORTANT: These handlers were de-subscribed in the finally block below.  Do not add any code after the window
                //           ShowModal() that would alter this behavior.  
                _model.Reset();
                // Reset runs before subscribing, so results from an earlier launch are cleared
                // before new measurements arrive.
                _model.MistintMeasurementCompleted += closeMeasureMistintView;
                _measurementModel.MeasurementCompleted += _model.OnMeasurementCompleted;

                measureMistintWindow.ShowDialog();

                // Reached when the dialog closes, whether the completion event or the user closed
                // it, and the finally block still runs before returning.
                return _model.GetMeasuredMistintReflectances();
            }
            catch (Exception ex)
            {
                _messageShower.ShowError(Properties.Strings.ErrorLaunchingCorrectFormula, ex.Message);
            }
            finally
            {
                //IMPORTANT: See note above.
                _measurementModel.MeasurementCompleted -= _model.OnMeasurementCompleted;
                _model.MistintMeasurementCompleted -= closeMeasureMistintView;
            }

            // Reached only after an exception has been shown to the user.
            return null;
        }


    }
}
