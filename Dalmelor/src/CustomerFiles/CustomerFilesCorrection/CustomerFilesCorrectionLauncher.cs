/*
 * Runs a modal correction dialog for a customer file. It clears stored measurements, builds a
 * fresh correction model, view model and window, and wires measurement events so that a completed
 * mistint measurement runs a formula correction on the window's dispatcher. The measurement model,
 * measurement view model and correct-formula model come in through the constructor and are reused
 * on every call; the correction model, view model and window are created anew each time. Choosing
 * a formula from the results records it, sets WasCorrectionCompleted and closes the window. Every
 * subscription is removed and the measurement disconnected when the dialog returns, even if it
 * throws.
 */
using System;
using System.Windows;
using RaimaNet.Dao;
using Dalmelor.Correction;
using Dalmelor.Correction.Formula;
using Dalmelor.Measurement;
using SoldaTix;
using SoldaTix.Utility;
using GalsaRio.MelbeZa;

namespace Dalmelor.CustomerFiles.CustomerFilesCorrection
{
    public class CustomerFilesCorrectionLauncher : ICustomerFilesCorrectionLauncher
    {
        private readonly Window _parentWindow;
        private readonly IMessageShower _messageShower;
        private readonly IMeasurementModel _measurementModel;
        private readonly MeasurementViewModel _measurementViewModel;
        private readonly ICorrectFormulaModel _model;
        private readonly ICustomerFilesModel _customerFilesModel;
        private readonly Formulation.FormulatorFactory _formulatorFactory;
        private readonly IInstalledDatabasesDao _databases;
        private readonly IFormulaCostCalc _formulaCostCalc;
        private readonly string _quart;
        private readonly string _cost;
        private readonly string _priceBand;
        private readonly Properties.Settings _settings;

        /// <summary>
        /// Static and reassignable: ShowDialog calls it once per dialog to install the mode
        /// determiner, so replacing it changes the mode for every later launch of any instance.
        /// </summary>
        public static CreateMeasurementDeterminerHandler CreateMeasurementDeterminer =
            () => new CorrectFormulaMeasurementModeDeterminer();

        public CustomerFilesCorrectionLauncher(
            Window parentWindow,
            IMessageShower messageShower,
            IMeasurementModel measurementModel,
            MeasurementViewModel measurementViewModel,
            ICorrectFormulaModel model,
            ICustomerFilesModel customerFilesModel,
            Formulation.FormulatorFactory formulator,
            IInstalledDatabasesDao databases,
            IFormulaCostCalc formulaCostCalc,
            string quart,
            string cost,
            string priceBand,
            Properties.Settings settings)
        {
            _parentWindow = parentWindow;
            _messageShower = messageShower;
            _measurementModel = measurementModel;
            _measurementViewModel = measurementViewModel;
            _model = model;
            _customerFilesModel = customerFilesModel;

            _formulatorFactory = formulator;
            _databases = databases;
            _formulaCostCalc = formulaCostCalc;
            _quart = quart;
            _cost = cost;
            _priceBand = priceBand;
            _settings = settings;
        }

        /// <summary>
        /// Reset to false at the start of each ShowDialog and set true only when a formula is
        /// selected, so callers read it after ShowDialog returns.
        /// </summary>
        public bool WasCorrectionCompleted { get; private set; }

        public void ShowDialog()
        {
            // Clears readings left from an earlier session so they cannot feed this correction.
            _measurementModel.ClearStoredMeasurements();
            WasCorrectionCompleted = false;
            var view = new CustomerFilesCorrectionView
            {
                Owner = _parentWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            var model = new CustomerFilesCorrectionModel(
                _customerFilesModel,
                _formulatorFactory,
                _databases,
                _formulaCostCalc,
                _quart,
                _cost,
                _priceBand);
            var viewModel = new CustomerFilesCorrectionViewModel(_measurementViewModel);
            // The shared measurement view model reports busy state through this dialog's view
            // model, which implements IBusyIndicator.
            _measurementViewModel.SetBusyIndicator(viewModel);
            _measurementViewModel.InitializeOnFirstVisibility();
            _measurementModel.SetCurrentMeasurementModeDeterminer(CreateMeasurementDeterminer());
            view.DataContext = viewModel;
            view.MeasurementView.DataContext = _measurementViewModel;
            // Event chain: MeasurementCompleted on the measurement model goes to
            // _model.OnMeasurementCompleted, which raises MistintMeasurementCompleted and reaches
            // this handler; Invoke runs the body on the window's thread whichever thread raises
            // it.
            GenericEventHandler handler = () =>
            {
                view.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        viewModel.CorrectionResults = model.Correct(_model.GetMeasuredMistintReflectances(),
                            _settings.SelectedPriceBandUnit);
                    }
                    catch (Exception e)
                    {
                        // On failure the message is shown, the measurement panel stays visible for
                        // another attempt and the results panel stays hidden.
                        _messageShower.ShowError(e.Message);
                        viewModel.OnMeasureVisibilityChanged(true);
                        return;
                    }

                    // On success the measurement panel is hidden and the results list shown in its
                    // place.
                    viewModel.OnMeasureVisibilityChanged(false);
                    viewModel.MeasurementVisible = false;
                    viewModel.FormulaResultsVisible = true;
                }));
            };
            // Runs on every SelectedFormulaItem assignment; the flag is set before the formula is
            // passed to AddSelectedFormula and the window closes.
            SelectedFormulaItemHandler selected = selectedFormula =>
            {
                WasCorrectionCompleted = true;
                model.AddSelectedFormula(selectedFormula);
                view.Close();
            };
            // Reset before subscribing so the correct-formula model starts this session from a
            // clean state.
            _model.Reset();
            _model.MistintMeasurementCompleted += handler;
            _measurementModel.MeasurementCompleted += _model.OnMeasurementCompleted;
            viewModel.SelectedFormulaChanged += selected;

            try
            {
                viewModel.MeasurementVisible = true;
                view.ShowDialog();
            }
            finally
            {
                // The shared models outlive this dialog, so without these removals the handlers
                // would run on measurements taken after it closes.
                _measurementModel.MeasurementCompleted -= _model.OnMeasurementCompleted;
                _model.MistintMeasurementCompleted -= handler;
                viewModel.SelectedFormulaChanged -= selected;

                _measurementModel.DisconnectMeasurement();
            }
        }
    }
}
