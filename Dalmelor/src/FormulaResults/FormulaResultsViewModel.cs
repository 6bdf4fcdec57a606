/*
 * Exposes the generated and optional formula lists for binding, and forwards each selection to the
 * model; setting either selection clears the other. When the model raises FormulaResultsUpdated,
 * both lists are refilled on the dispatcher, the first item is selected, and the button flags,
 * title, instructions and warnings are refreshed. Edit opens the formula editor dialog and listens
 * for FormulaUpdated only while the call runs. Correct releases the expert instrument connection,
 * checks the connection and calibration, and measures a mistint. It then corrects the selected
 * formula on a BackgroundWorker, whose completion triggers the same refresh. The
 * _isUpdatingFormulaColorItems flag turns off the selection side effects while the collections are
 * refilled.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using Dalmelor.Correction.Formula;
using Dalmelor.Formula;
using Dalmelor.ManualEntry;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Dalmelor.Housekeeping.Instruments;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Utility;
using Dalmelor.Correction;
using System.Threading;
using Dalmelor.Expert.Measurement;
using Dalmelor.ColorHarmony;
using log4net;

namespace Dalmelor.FormulaResults
{
    public class FormulaResultsViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FormulaResultsViewModel));

        private readonly IFormulaResultsModel _model;
        private readonly FormulaEditorLauncher _formulaEditorLauncher;
        private readonly MeasureMistintLauncher _measureMistintLauncher;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IMessageShower _shower;
        private readonly IBusyIndicator _busyIndicatorViewModel;
        private readonly CalibrationLauncher _calibrationLauncher;
        /// <summary>
        /// Runs CorrectFormulasWork off the UI thread; AttachListeners wires both of its handlers,
        /// and the shorter constructor supplies a new BackgroundWorker.
        /// </summary>
        private readonly BackgroundWorker _correctFormulasThread;
        /// <summary>
        /// Visibility state shared through FormulaResultsVisible, which writes every assignment
        /// here.
        /// </summary>
        private readonly IFormulaResultsVisiblityHolder _formulaResultsVisibilityHolder;
        private readonly IFormulaModel _formulaModel;
        private readonly IExpertMeasurementConnection _expertMeasurementConnection;
        private readonly IColorHarmonyLauncher _colorHarmonyLauncher;

        /// <summary>
        /// Digit count passed to GreaterThanSigDigits when DeltaE is compared with
        /// DalmelorConstants.FormulaDEWarning.
        /// </summary>
        private const int NumberVisibleDigitsToUser = 2;

        private bool _formulaResultsVisible;

        private RelayCommand _moreCommand;
        private RelayCommand _editFormulaCommand;
        private RelayCommand _correctFormulaCommand;
        private RelayCommand _harmonyCommand;

        /// <summary>
        /// True while a bound collection is cleared and refilled. During that time both selection
        /// setters skip the model calls, notifications and warnings, and SelectedFormulaItem
        /// ignores null.
        /// </summary>
        private bool _isUpdatingFormulaColorItems;
        private IGeneratedFormulaItem _selectedFormulaItem;
        private IGeneratedFormulaItem _selectedOptionalFormulaItem;


        /// <summary>
        /// InitDataBindingObjects must run before AttachListeners. A FormulaResultsUpdated callback
        /// calls Clear on both collections, so they have to exist before any event can arrive.
        /// </summary>
        public FormulaResultsViewModel(
            IFormulaResultsModel model,
            FormulaEditorLauncher formulaEditorLauncher,
            MeasureMistintLauncher measureMistintLauncher,
            ISettingsWrapper settingsWrapper,
            IMessageShower shower,
            IBusyIndicator busyIndicatorViewModel,
            CalibrationLauncher calibrationLauncher,
            BackgroundWorker correctFormulasThread,
            IFormulaResultsVisiblityHolder formulaResultsVisibilityHolder,
            IFormulaModel formulaModel,
            IExpertMeasurementConnection expertMeasurementConnection,
            IColorHarmonyLauncher colorHarmonyLauncher)
        {
            _model = model;
            _formulaEditorLauncher = formulaEditorLauncher;
            _measureMistintLauncher = measureMistintLauncher;
            _settingsWrapper = settingsWrapper;
            _shower = shower;
            _busyIndicatorViewModel = busyIndicatorViewModel;
            _calibrationLauncher = calibrationLauncher;
            _correctFormulasThread = correctFormulasThread;
            _formulaResultsVisibilityHolder = formulaResultsVisibilityHolder;
            _formulaModel = formulaModel;
            _expertMeasurementConnection = expertMeasurementConnection;
            _colorHarmonyLauncher = colorHarmonyLauncher;
            InitDataBindingObjects();
            AttachListeners();
        }

        /// <summary>
        /// Uses a fresh BackgroundWorker and the shared FormulaResultsVisiblityHolder.Instance for
        /// the two dependencies it omits.
        /// </summary>
        public FormulaResultsViewModel(
            IFormulaResultsModel model,
            FormulaEditorLauncher formulaEditorLauncher,
            MeasureMistintLauncher measureMistintLauncher,
            ISettingsWrapper settingsWrapper,
            IMessageShower shower,
            IBusyIndicator busyIndicatorViewModel,
            CalibrationLauncher calibrationLauncher,
            IFormulaModel formulaModel,
            IExpertMeasurementConnection expertMeasurementConnection,
            IColorHarmonyLauncher colorHarmonyLauncher)
            : this(model, formulaEditorLauncher, measureMistintLauncher, settingsWrapper, shower, busyIndicatorViewModel, calibrationLauncher, new BackgroundWorker(), FormulaResultsVisiblityHolder.Instance, formulaModel, expertMeasurementConnection, colorHarmonyLauncher)
        {
        }

        /// <summary>
        /// Each command is created on first get and then reused, so every binding receives the same
        /// instance.
        /// </summary>
        public ICommand MoreCommand
        {
            get
            {
                if (_moreCommand == null)
                    _moreCommand = new RelayCommand(param => OnMoreFormulas());
                return _moreCommand;
            }
        }

        public ICommand EditCommand
        {
            get
            {
                if (_editFormulaCommand == null)
                    _editFormulaCommand = new RelayCommand(param => OnEdit());
                return _editFormulaCommand;
            }
        }

        public ICommand CorrectCommand
        {
            get
            {
                if (_correctFormulaCommand == null)
                    _correctFormulaCommand = new RelayCommand(param => OnCorrect());
                return _correctFormulaCommand;
            }
        }

        public ICommand HarmonyCommand
        {
            get
            {
                if (_harmonyCommand == null)
                    _harmonyCommand = new RelayCommand(param => OnHarmony());
                return _harmonyCommand;
            }
        }


        public bool EditVisible { get; private set; }
        public bool CorrectVisible { get; private set; }
        
        public bool CorrectEnabled { get; private set; }
        
        public bool HarmonyVisible { get; private set; }

        public string FormulaResultsTitle { get; set; }
        public string FormulaResultsInstructions { get; set; }

        /// <summary>
        /// Recomputed by UpdateMoreButtonVisible and cleared by OnMoreFormulas once the extended
        /// list is loaded.
        /// </summary>
        public bool MoreButtonVisible { get; private set; }
        
        /// <summary>
        /// The setter forwards even an unchanged value and always raises a change. The holder fires
        /// its own VisibilityChanged only when the stored flag actually differs.
        /// </summary>
        public bool FormulaResultsVisible
        {
            get { return _formulaResultsVisible; } 
            set 
            {
                _formulaResultsVisible = value;
                _formulaResultsVisibilityHolder.SetFormulaResultsVisible(_formulaResultsVisible);
                OnPropertyChanged("FormulaResultsVisible");
            }
        }

        private void OnVisibilityChanged(bool isVisible)
        {
            FormulaResultsVisible = isVisible;
        }

        public SmartObservableCollection<IGeneratedFormulaItem> OptionalFormulaItems { get; private set; }
        public IGeneratedFormulaItem SelectedOptionalFormulaItem 
        {
            get
            {
                return _selectedOptionalFormulaItem;
            } 
            set 
            {
                _selectedOptionalFormulaItem = value;

                // Clearing the generated selection keeps the two lists' selections exclusive.
                _selectedFormulaItem = null;
                try
                {
                    // During a refill the value is only stored; the model is not told and no
                    // warnings appear.
                    if (!_isUpdatingFormulaColorItems)
                    {
                        _model.SelectOptionalFormulaItem(_selectedOptionalFormulaItem);
                        OnPropertyChanged("SelectedFormulaItem");
                        OnPropertyChanged("SelectedOptionalFormulaItem");
                        UpdatedEditAndCorrectVisibility();
                        UpdateTitleAndInstructions();
                        CheckForSelectedFormulaNotifications();
                    }
                }
                catch (Exception e)
                {
                    // Model failures are shown to the user rather than rethrown out of the binding
                    // setter.
                    _shower.ShowError(string.Format(Strings.ErrorLoadingFormula, e.Message));
                }
            }
        }
        /// <summary>
        /// Read from the model on every get; OnGeneratedFormulasUpdated raises the change after
        /// each refresh.
        /// </summary>
        public bool OptionalFormulasVisible
        {
            get { return _model.IsOptionalFormulaAvailable(); }
        }
        
        public SmartObservableCollection<IGeneratedFormulaItem> GeneratedFormulaItems { get; private set; }
        public IGeneratedFormulaItem SelectedFormulaItem 
        {
            get
            {
                return _selectedFormulaItem;
            } 
            set
            {
                // A list control bound here can write null when its items are removed. Ignoring
                // that during a refill keeps the old selection until SelectFirstGeneratedFormula
                // chooses one.
                if (_isUpdatingFormulaColorItems && value == null)
                {
                    return; // don't let Collection.CopyTo() clear out the selection
                }

                _selectedFormulaItem = value;

                // Mirrors the optional setter: a generated selection clears the optional one.
                _selectedOptionalFormulaItem = null;
                try
                {
                    if (!_isUpdatingFormulaColorItems)
                    {
                        OnSelectGeneratedFormulaItem();
                        OnPropertyChanged("SelectedOptionalFormulaItem");
                        OnPropertyChanged("SelectedFormulaItem");
                        UpdatedEditAndCorrectVisibility();
                        UpdateTitleAndInstructions();
                        CheckForSelectedFormulaNotifications();
                    }
                }
                catch (Exception e)
                {
                    _shower.ShowError(string.Format(Strings.ErrorLoadingFormula, e.Message));
                }
            }
        }

        /// <summary>
        /// Runs through RunOnDispatcherThread because it refills bound collections. It is also
        /// reached from OnCorrectFormulasCompleted after a correction.
        /// </summary>
        private void OnGeneratedFormulasUpdated()
        {

            RunOnDispatcherThread(() =>
                                        {
                                            try
                                            {
                                                // Reloads both lists at the normal count, then picks
                                                // the first optional item, or else the first
                                                // generated one. Those picks write the fields
                                                // directly, so the notifications and model selection
                                                // that follow are needed.
                                                UpdateAllFormulaItems(false);
                                                SelectFirstGeneratedFormula();
                                                OnPropertyChanged("SelectedFormulaItem");
                                                OnPropertyChanged("SelectedOptionalFormulaItem");
                                                OnPropertyChanged("OptionalFormulasVisible");
                                                OnSelectCurrentlySelectedFormulaItem();
                                                UpdateTitleAndInstructions();
                                                UpdatedEditAndCorrectVisibility();
                                                CheckForSelectedFormulaNotifications();
                                            }
                                            catch (Exception e)
                                            {
                                                _shower.ShowError(Strings.ErrorLoadingFormulas, e.Message);
                                            }

                                            // Placed outside the try so the More button state is
                                            // refreshed even when loading fails.
                                            UpdateMoreButtonVisible();
                                        },
                                  null);
        }

        /// <summary>
        /// Copies the model's permission flags into bound auto-properties, which raise nothing
        /// themselves, hence the explicit notifications.
        /// </summary>
        private void UpdatedEditAndCorrectVisibility()
        {
            EditVisible = _model.IsEditFormulaAllowed;
            CorrectVisible = _model.IsCorrectFormulaVisible;
            CorrectEnabled = _model.IsCorrectFormulaAllowed;
            HarmonyVisible = _model.IsHarmonizeFormulaAllowed;

            OnPropertyChanged("EditVisible");
            OnPropertyChanged("CorrectVisible");
            OnPropertyChanged("CorrectEnabled");
            OnPropertyChanged("HarmonyVisible");
        }

        private void UpdateTitleAndInstructions()
        {
            FormulaResultsTitle = _model.GetFormulaResultsTitle();
            FormulaResultsInstructions = _model.GetFormulaResultsInstructions();
            OnPropertyChanged("FormulaResultsTitle");
            OnPropertyChanged("FormulaResultsInstructions");
        }

        /// <summary>
        /// Reloads only the generated list with moreItems set and hides the button. The optional
        /// list is kept, so the first optional item is still preferred when one exists. Unlike the
        /// other refresh paths, this one shows no DeltaE or popup warnings.
        /// </summary>
        private void OnMoreFormulas()
        {
            try
            {
                _selectedFormulaItem = null;
                OnPropertyChanged("SelectedFormulaItem");
                UpdateGeneratedFormulaItems(true);
                MoreButtonVisible = false;
                SelectFirstGeneratedFormula();
                OnPropertyChanged("MoreButtonVisible");
                OnPropertyChanged("SelectedFormulaItem");
                OnPropertyChanged("SelectedOptionalFormulaItem");
                OnSelectCurrentlySelectedFormulaItem();
                UpdateTitleAndInstructions();
                UpdatedEditAndCorrectVisibility();
            }
            catch (Exception e)
            {
                _shower.ShowError(Strings.ErrorLoadingMoreFormulas, e.Message);
            }
        }

        /// <summary>
        /// Re-sends whichever selection survived to the model, with the generated one taking
        /// precedence; with neither set, the model is not called.
        /// </summary>
        private void OnSelectCurrentlySelectedFormulaItem()
        {
            if(SelectedFormulaItem != null)
            {
                OnSelectGeneratedFormulaItem();
            }
            else if(_selectedOptionalFormulaItem != null)
            {
                _model.SelectOptionalFormulaItem(_selectedOptionalFormulaItem);
            }
        }

        private void OnSelectGeneratedFormulaItem()
        {
            if (SelectedFormulaItem != null)
            {
                _model.SelectGeneratedFormulaItem(SelectedFormulaItem);
            }
        }

        /// <summary>
        /// Warns when the selected generated formula's DeltaE exceeds FormulaDEWarning at the
        /// visible precision. It also shows the popup message of either selection, and a null or
        /// empty message shows nothing. A single formula can raise both warnings.
        /// </summary>
        private void CheckForSelectedFormulaNotifications()
        {
            if(SelectedFormulaItem != null)
            {
                if(SelectedFormulaItem.DeltaE.GreaterThanSigDigits(DalmelorConstants.FormulaDEWarning, NumberVisibleDigitsToUser))
                {
                    _shower.ShowWarning(Strings.Warning, Strings.FormulaOverDEWarning);
                }

                if (!string.IsNullOrEmpty(SelectedFormulaItem.PopupMessage))
                {
                    _shower.ShowWarning("", SelectedFormulaItem.PopupMessage);
                }
            }

            if (SelectedOptionalFormulaItem != null && !string.IsNullOrEmpty(SelectedOptionalFormulaItem.PopupMessage))
            {
                _shower.ShowWarning("", SelectedOptionalFormulaItem.PopupMessage);
            }
        }

        /// <summary>
        /// Drops the optional selection and refills the optional list with the flag raised. The
        /// generated selection is not cleared here; its setter's null guard holds it across the
        /// refill.
        /// </summary>
        private void UpdateAllFormulaItems(bool moreItems = false)
        {
            _selectedOptionalFormulaItem = null;
            _isUpdatingFormulaColorItems = true;
            OptionalFormulaItems.Clear();
            OptionalFormulaItems.AddRange(_model.GetOptionalFormulas());
            _isUpdatingFormulaColorItems = false;

            UpdateGeneratedFormulaItems(moreItems);
        }

        private void UpdateGeneratedFormulaItems(bool moreItems = false)
        {
            _isUpdatingFormulaColorItems = true;
            GeneratedFormulaItems.Clear();
            GeneratedFormulaItems.AddRange(_model.GetGeneratedFormulas(moreItems));
            _isUpdatingFormulaColorItems = false;
        }

        /// <summary>
        /// Writes the fields directly, so callers must raise the notifications. Example: with 2
        /// optional and 5 generated items, the first optional item is chosen and the generated
        /// selection becomes null. With 0 optional and 5 generated items, GeneratedFormulaItems[0]
        /// is chosen. With both lists empty, both selections are null.
        /// </summary>
        private void SelectFirstGeneratedFormula()
        {
            if (OptionalFormulaItems.Count > 0)
            {
                _selectedOptionalFormulaItem = OptionalFormulaItems[0];
                _selectedFormulaItem = null;
            }
            else if (GeneratedFormulaItems.Count > 0)
            {
                _selectedOptionalFormulaItem = null;
                _selectedFormulaItem = GeneratedFormulaItems[0];
            }
            else
            {
                _selectedOptionalFormulaItem = null;
                _selectedFormulaItem = null;
            }
        }

        private void OnEdit()
        {
            // The handler is attached only for the dialog call and removed in finally. Edits
            // reported after the call returns are not handled, and repeated edits never stack
            // handlers.
            _formulaEditorLauncher.FormulaUpdated += OnFormulaEdited;
            try
            {
                // For an optional selection, the model's original formula for that item is edited.
                // Otherwise the formula model's formula for the current can size is edited.
                if (IsOptionFormulaItemSelected())
                {
                    _formulaEditorLauncher.LaunchFormulaEditorDialog(_model.OptionalSelectedFormulaColorItemOriginalFormula, _formulaModel.DisplayedFormulaColorItem);
                }
                else
                {

                    _formulaEditorLauncher.LaunchFormulaEditorDialog(_formulaModel.SelectedFormulaForCurrentCanSize, _formulaModel.DisplayedFormulaColorItem);
                }

                UpdatedEditAndCorrectVisibility();
            }
            catch (Exception e)
            {
                _shower.ShowError(Strings.ErrorLaunchingEditFormula, e.Message);
            }
            finally
            {
                _formulaEditorLauncher.FormulaUpdated -= OnFormulaEdited;
            }
        }

        private bool IsOptionFormulaItemSelected()
        {
            return _selectedOptionalFormulaItem != null;
        }

        /// <summary>
        /// Does nothing without a connection. Failures are logged and rethrown, so OnCorrect's
        /// outer catch reports them and its finally still tries to reconnect.
        /// </summary>
        private void TerminateExpertModeInstrumentConnection()
        {
            try
            {
                if(_expertMeasurementConnection != null)
                {
                    _expertMeasurementConnection.DisconnectMeasurementAndWait();
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception thrown while disconnecting the Expert Mode Measurement/Connection", e);
                throw;
            }
        }

        /// <summary>
        /// Failures are only logged as warnings. Because this runs from a finally, an exception
        /// here would otherwise replace the outcome already being handled.
        /// </summary>
        private void RestablishExpertModeInstrumentConnectionQuietly()
        {
            try
            {
                if (_expertMeasurementConnection != null)
                {
                    _expertMeasurementConnection.InitializeMeasurement();
                }
            }
            catch (Exception e)
            {
                Log.Warn("Exception thrown while reconnecting the Expert Mode Measurement/Connection", e);
            }
        }

        private void OnCorrect()
        {
            // Order matters: release the expert connection, verify the connection and calibration,
            // then measure. Every path, including both early returns, passes through the finally
            // that reconnects.
            RunOnDispatcherThread(() =>
                            {
                                try
                                {
                                    // Special processing required since this is coming from the expert mode Formulation Results
                                    TerminateExpertModeInstrumentConnection();
                                    try
                                    {
                                        // False means calibration was still required after the
                                        // calibration dialog, so correction stops without a
                                        // message.
                                        if(!VerifyConnectionAndCalibration())
                                        {
                                            return;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Connection or calibration failures are reported with the
                                        // instrument driver's message instead of the generic
                                        // correction error.
                                        _shower.ShowError(e.GetInstrumentDriverMessage());
                                        return;
                                    }

                                    Thread.Sleep(250); // Allow the Expert UI to update the Instrument Connect/Disconnect buttons

                                    // A null result means no mistint was measured, so no
                                    // correction is started.
                                    IMeasurement mistintRefls = _measureMistintLauncher.LaunchMeasureMistintForCorrection();

                                    if (mistintRefls != null)
                                    {
                                        // Only starts the worker and returns at once. The
                                        // reconnect in finally therefore runs while the correction
                                        // may still be in progress, and results arrive in
                                        // OnCorrectFormulasCompleted.
                                        CorrectFormulas(mistintRefls);
                                    }
                                }
                                catch (Exception e)
                                {
                                    _shower.ShowError(Strings.ErrorLaunchingCorrectFormula, e.Message);
                                }
                                finally
                                {
                                    RestablishExpertModeInstrumentConnectionQuietly();
                                }
                            },
                            null);
        }

        private void OnHarmony()
        {
            RunOnDispatcherThread(() =>
                                {
                                    try
                                    {
                                        // Launches harmony for the model's selected colour
                                        // collection item only when the model reports one is
                                        // available; otherwise it warns.
                                        if(_model.IsHarmonyColorAvailable)
                                        {
                                            _colorHarmonyLauncher.LaunchColorHarmony(_model.SelectedFormulaColorItem.ColorCollectionItem);
                                        }
                                        else
                                        {
                                            _shower.ShowWarning(Strings.NoHarmonyAvailable);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        _shower.ShowError(Strings.ErrorLaunchingColorHarmonyForFormula, e.Message);
                                    }
                                },
                                   null);
        }

        /// <summary>
        /// VerifyConnectionCreated may throw, which OnCorrect reports as a driver message. The
        /// method returns false only when calibration was required both before and after the
        /// dialog. If calibration was not required, or the dialog satisfied it, it returns true.
        /// </summary>
        private bool VerifyConnectionAndCalibration()
        {
            _model.VerifyConnectionCreated();

            bool calNeeded = _model.IsCalibrationRequired();
            if (calNeeded)
            {
                _calibrationLauncher.LaunchCalibrationDialog();
            }

            // Verify that calibration is not required
            if (calNeeded && _model.IsCalibrationRequired()) 
            {
                return false;
            }

            return true;
        }

        private void CorrectFormulas(IMeasurement mistintRefls)
        {
            // BackgroundWorker throws InvalidOperationException when it is still busy. A second
            // correction started before the first completes is therefore reported by OnCorrect's
            // catch.
            _correctFormulasThread.RunWorkerAsync(mistintRefls);
        }

        /// <summary>
        /// Runs on the worker thread and takes the measurement from args.Argument. Any exception
        /// here is captured by BackgroundWorker and delivered in args.Error of the completed event.
        /// </summary>
        private void CorrectFormulasWork(object sender, DoWorkEventArgs args)
        {
            _busyIndicatorViewModel.SetBusyIndicatorVisible(true, Strings.CorrectingFormula, false);
            _model.CorrectSelectedFormula((IMeasurement)args.Argument);
        }

        private void OnCorrectFormulasCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // The busy indicator is hidden first, so it disappears whether the correction failed
            // or succeeded.
            _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
            try
            {
                if (args.Error != null)
                {
                    _shower.ShowError(args.Error.Message);
                }
                else
                {
                    OnGeneratedFormulasUpdated();
                }
            }
            catch (Exception e)
            {
                _busyIndicatorViewModel.SetBusyIndicatorVisible(false);
                _shower.ShowError(e.Message);
            }
        }

        private void InitDataBindingObjects()
        {
            GeneratedFormulaItems = new SmartObservableCollection<IGeneratedFormulaItem>();
            OptionalFormulaItems = new SmartObservableCollection<IGeneratedFormulaItem>();
            FormulaResultsTitle = ""; 
            FormulaResultsInstructions = "";
            _selectedFormulaItem = null;
            _selectedOptionalFormulaItem = null;
        }

        private void UpdateMoreButtonVisible()
        {
            // Example: with more formulas enabled, not loaded automatically, and 3 generated
            // formulas, the button shows. With only 1 formula, or automatic loading on, it stays
            // hidden.
            MoreButtonVisible = _settingsWrapper.MenuShowMoreFormulas &&
                !_settingsWrapper.MenuShowMoreFormulasAutomatically &&
                _model.GetNumberGeneratedFormulas() > 1;
            OnPropertyChanged("MoreButtonVisible");
        }

        private void AttachListeners()
        {
            _model.FormulaResultsUpdated += OnGeneratedFormulasUpdated;
            // Model visibility changes go through FormulaResultsVisible, which also updates the
            // shared holder.
            _model.FormulaResultsVisibilityChanged += OnVisibilityChanged;

            _correctFormulasThread.DoWork += CorrectFormulasWork;
            _correctFormulasThread.RunWorkerCompleted += OnCorrectFormulasCompleted;
        }

        /// <summary>
        /// Called only while OnEdit's dialog is running, through the temporary subscription.
        /// </summary>
        public void OnFormulaEdited(FormulaColorItemEditedArgs modifiedFormula)
        {
            _model.UpdateSelectedFormulaColorItem(modifiedFormula.FormulaColorItem);

            // !MoreButtonVisible is true both after More was pressed and when settings or the
            // formula count hide the button. In either case the extended list is requested. The
            // selection is then re-read from the model, because the refill keeps the previously
            // bound item.
            UpdateGeneratedFormulaItems(!MoreButtonVisible);
            _selectedFormulaItem = _model.SelectedGeneratedFormulaItem;
            OnPropertyChanged("SelectedFormulaItem");
        }
    }
}
