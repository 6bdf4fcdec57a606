/*
 * Opens the expert manual entry dialog. It resets the shared model and colorant editor, builds one
 * view with four view models that share a message shower bound to that view, and shows the view
 * modally. Two handlers tied to this dialog are attached to the save model's CloseSaveFormula
 * event while the dialog is open and detached once ShowDialog returns.
 */
using System;
using ColorLibWrapper;
using Dalmelor.Expert.ManualEntry.Save;
using Dalmelor.Housekeeping.Dispenser;
using Dalmelor.LabelPrinter;
using SoldaTix;
using SoldaTix.MessageBox;
using Dalmelor.ManualEntry;
using Dalmelor.Tinter;
using Dalmelor.Tinter.TinterSelection;

namespace Dalmelor.Expert.ManualEntry
{
    public class ManualEntryExpertViewLauncher : IManualEntryExpertViewLauncher
    {
        private static readonly log4net.ILog Log =
            log4net.LogManager.GetLogger(typeof (ManualEntryExpertViewLauncher));

        private readonly IManualEntryExpertModel _model;
        private readonly IExpertEditColorantsModel _editColorantsModel;
        private readonly MessageBoxShowerFactory _messageShowerFactory;
        private readonly LabelPrinterLauncher _labelPrinterLauncher;
        private readonly ITinterSelection _tinterSelection;
        private readonly IDispenseModel _dispenseModel;
        private readonly SaveFormulaToCustomerFileModel _saveFormulaModel;
        private readonly IColorantSets _colorantSets;

        public ManualEntryExpertViewLauncher(IManualEntryExpertModel model, IExpertEditColorantsModel editColorantsModel, IDispenseModel dispenseModel,
            MessageBoxShowerFactory messageShowerFactory, LabelPrinterLauncher labelPrinterLauncher,
            ITinterSelection tinterSelection, SaveFormulaToCustomerFileModel saveFormulaModel,
            IColorantSets colorantSets)
        {
            _model = model;
            _labelPrinterLauncher = labelPrinterLauncher;
            _tinterSelection = tinterSelection;
            _saveFormulaModel = saveFormulaModel;
            _editColorantsModel = editColorantsModel;
            _dispenseModel = dispenseModel;
            _messageShowerFactory = messageShowerFactory;
            _colorantSets = colorantSets;
        }

        #region IManualEntryExpertViewLauncher Members

        /// <summary>
        /// Any exception raised while building or showing the dialog is logged and swallowed, so
        /// the caller gets no sign that the window failed.
        /// </summary>
        public void LaunchManualEntry()
        {
            try
            {
                // The resets run before the view models are created, so they start from the
                // sentinel selections and a freshly reset colorant editor.
                _model.ResetAllSelections();
                _editColorantsModel.Reset();

                var manualEntryExpertView = new ManualEntryExpertView();

                // All view models share one shower bound to this view, so their messages appear
                // over this dialog.
                IMessageShower messageShower =
                    _messageShowerFactory.CreateMessageBoxShower(manualEntryExpertView);

                var manualEntryExpertViewModel = new ManualEntryExpertViewModel(_model, _editColorantsModel,
                                                                                _saveFormulaModel, _labelPrinterLauncher,
                                                                                messageShower);

                var editFormulaViewModel = new ExpertEditColorantsViewModel(_editColorantsModel,
                                                                            new PigmentValuesViewModelFactory(
                                                                                messageShower),
                                                                            new FormulaComparer(),
                                                                            _colorantSets);

                var dispenseViewModel = new DispenseViewModel(_dispenseModel, _tinterSelection,
                                                              _labelPrinterLauncher, messageShower);

                // Hides the save panel when the save model signals close. The lambda captures this
                // launch's view model.
                Action onCloseSaveFormulaDelegate = () =>
                                                        {
                                                            manualEntryExpertViewModel.SaveFormulaViewVisible = false;
                                                        };
                _saveFormulaModel.CloseSaveFormula += onCloseSaveFormulaDelegate;

                var saveFormulaViewModel = new SaveFormulaToCustomerFileViewModel(_saveFormulaModel, messageShower);

                Action resetCustomerIndex = saveFormulaViewModel.ResetSelectedCustomerIndex;
                _saveFormulaModel.CloseSaveFormula += resetCustomerIndex;

                manualEntryExpertView.DataContext = manualEntryExpertViewModel;
                manualEntryExpertView.editFormulaControl1.DataContext = editFormulaViewModel;
                manualEntryExpertView.dispenseButton.DataContext = dispenseViewModel;
                manualEntryExpertView.SearchCustomerFilesView.DataContext = saveFormulaViewModel;

                // ShowDialog blocks until the window closes, and only then are both handlers
                // removed. After that the save model holds no reference to this dialog's view
                // models, and later launches do not run them.
                manualEntryExpertView.ShowDialog();

                _saveFormulaModel.CloseSaveFormula -= onCloseSaveFormulaDelegate;
                _saveFormulaModel.CloseSaveFormula -= resetCustomerIndex;
            }
            catch (Exception e)
            {
                Log.Error("Failed to launch Expert Manual Entry window", e);
            }
        }

        #endregion
    }
}
