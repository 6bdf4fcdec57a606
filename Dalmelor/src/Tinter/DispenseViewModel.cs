/*
 * Runs the tint command for the UI: it chooses a tinter, optionally requires the base barcode to
 * be scanned, and then starts either an IDD dispense that reports back through callbacks or a
 * synchronous tint through the model. Canister states and exceptions are turned into messages
 * through the message shower. The _tinting flag keeps the command disabled while a job runs; the
 * synchronous path clears it in finally, whereas the IDD path leaves it set for IDDComplete or
 * IDDErrorMessage when the dispenser reports busy. Tinter numbers from selection are 1-based and
 * are converted to 0-based indexes before any model lookup.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Input;
using log4net;
using Dalmelor.Dispensers;
using Dalmelor.Tinter.BaseBarcodeScan;
using EvreRo.Printer;
using SoldaTix;
using SoldaTix.MessageBox;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Dalmelor.Formula;
using Dalmelor.LabelPrinter;
using Dalmelor.Properties;
using Dalmelor.Tinter.TinterSelection;

// ReSharper disable once CheckNamespace
namespace Dalmelor.Tinter
{
    public class DispenseViewModel : ViewModelBase
    {
        /// <summary>
        /// Public so another scanner can be assigned; OnTint calls it on each tint that needs a
        /// scan, passing the model's base barcode.
        /// </summary>
        public CreateBaseBarcodeScannerDelegate CreateBarcodeScanner = 
            (baseBarcode, messageShower) => new BaseBarcodeScanner(baseBarcode, messageShower);
        private static readonly ILog Log = LogManager.GetLogger(typeof(DispenseViewModel));
        private readonly IDispenseModel _model;
        private readonly IMessageShower _shower;
        private readonly ITinterSelection _tinterSelection;
        private readonly LabelPrinterLauncher _labelPrinterLauncher;

        private RelayCommand _tintCommand;
        /// <summary>
        /// True from just before a dispense starts until it finishes or fails; TintCommandEnabled
        /// is false while it is set, which blocks a second tint.
        /// </summary>
        private bool _tinting;

        public DispenseViewModel(IDispenseModel model, ITinterSelection tinterSelection, LabelPrinterLauncher labelPrinterLauncher, IMessageShower shower)
        {
            _model = model;
            _tinterSelection = tinterSelection;
            _labelPrinterLauncher = labelPrinterLauncher;
            _shower = shower;

            // The model raises this when the helper's selected color changes, so both enablement
            // properties are re-read.
            model.UpdateTinterVisibility += OnUpdateTinterVisibility;
        }

        private void OnUpdateTinterVisibility()
        {
            OnPropertyChanged("TintCommandEnabled");
            OnPropertyChanged("DispenseVisible");
        }        

        public ICommand TintCommand
        {
            // Created on first access and then reused; no CanExecute predicate is given, and
            // TintCommandEnabled is the property this class notifies for enablement.
            get { return _tintCommand ?? (_tintCommand = new RelayCommand(param => OnTint())); }
        }

        public bool DispenseVisible
        {
            get { return _model.IsTintingEnabled(); }
        }

        public bool TintCommandEnabled
        {
            get { return _model.IsTintingEnabled() && !_tinting; }
        }

        private void OnTint()
        {
            if (!_model.AreTintersAvailable()) { return; }

            // The returned number is 1-based, or negative when the user cancels the selection or
            // declines the confirmation.
            var selectedTinterIndex = GetTinterNumberForTinting();

            if (selectedTinterIndex < 0)
            {
                // User cancelled tinter selection
                return;
            }

            // The scan is required only when the setting is on, the base is not a custom base and
            // the formula has a barcode; a failed scan ends the tint before _tinting is set, so
            // the command stays enabled.
            if (_model.RequireBarcodeScanningWhenTinting && !_model.FormulaColorItem.IsCustomBase && _model.FormulaHasBarcode)
            {
                var barcodeScanner = CreateBarcodeScanner(_model.BaseBarcode, _shower);
                if (!barcodeScanner.IsBaseScanned())
                {
                    return;
                }
            }

            // Converts to the 0-based index used for the protocol, brand and name lookups: tinter
            // number 2 becomes index 1.
            var tinterIndex = selectedTinterIndex - 1;
            var protocol = _model.GetDispenserProtocolAt(tinterIndex);
            var brand = _model.GetDispenserBrandAt(tinterIndex);

            // The command is disabled before either dispense path starts, and each path below is
            // responsible for clearing the flag again.
            _tinting = true;
            OnPropertyChanged("TintCommandEnabled");

            if (brand.Equals("FAST&Fluid") && protocol.Equals("Direct (IDD)"))
            {
                // Stays false if TintFluidIDD throws, which lets finally re-enable the command.
                var iddStarted = false;
                try
                {
                    _model.TintFluidIDD(tinterIndex, IDDComplete, IDDErrorMessage, IDDErrorMessage, _shower);
                    // A job the dispenser refused without a callback (failed init, unreadable
                    // levels) leaves it idle, so only a busy dispenser counts as started.
                    iddStarted = IDDDispenser.Instance != null && IDDDispenser.Instance.DispenserBusy;
                }
                catch(COMException)
                {
                    _shower.ShowError(Strings.IDDDriverMissing);
                    Log.Error("IDD Driver not registered");
                }
                catch(Exception ex)
                {
                    Log.ErrorFormat("Exceptiion while tinting to FluidXML. Possible missing IDD driver {0}", ex.Message);
                    _shower.ShowError(string.Format(Strings.IDDTintError, ex.Message));
                }
                finally
                {
                    // Re-enables the command when the IDD call throws or the dispenser is idle;
                    // otherwise IDDComplete or IDDErrorMessage re-enables it.
                    if (!iddStarted)
                    {
                        _tinting = false;
                        OnPropertyChanged("TintCommandEnabled");
                    }
                }

                // Returning here keeps the synchronous path below from also running for IDD.
                return;
            }

            try
            {
                var shortagedPigments = _model.Tint(brand, protocol, tinterIndex);
                if(shortagedPigments.Count > 0)
                {
                    var canMessage = "";
                    // Each shortage entry adds one line, Warning as low and Empty as empty;
                    // entries in any other state add nothing, but the message is still shown.
                    foreach(var item in shortagedPigments)
                    {
                        if(item.CanisterState == ECanisterState.Warning)
                        {
                            canMessage = string.Format("{0}\nCanister {1} is low.", canMessage, item.PigmentID);
                        }
                        else if(item.CanisterState == ECanisterState.Empty)
                        {
                            canMessage = string.Format("{0}\nCanister {1} is empty. Fill the can, or choose a different formula.", canMessage, item.PigmentID);
                        }
                    }

                    _shower.ShowMessage(canMessage);
                }

                // Auto printing has its own try block, so a printer failure shows its message
                // without being reported as a dispenser error.
                try
                {
                    if (_model.IsAutoPrintWhenTintingEnabled)
                    { 
                        _labelPrinterLauncher.SendToPrinter(_model.FormulaColorItem); 
                    }
                }
                catch(Exception ex)
                {
                    _shower.ShowError(ex.Message);
                }
            }
            catch (UnauthorizedAccessException)
            {
                _shower.ShowError(string.Format(Strings.ErrorCommunicationgWithDispenser, _model.GetTinterName(tinterIndex))); 
            }
            catch (COMException ex)
            {
                // Two specific COM error codes are told apart: one shows the exception's own
                // message, the other the canister report from ShowItalTintoErrorMessage; any other
                // code goes to ShowTinterErrorMessage.
                if(ex.ErrorCode == -2147220095)
                {
                    _shower.ShowError(ex.Message);
                }
                else if(ex.ErrorCode == -2147220091)
                {
                    ShowItalTintoErrorMessage(tinterIndex);
                }
                else
                {
                    ShowTinterErrorMessage(tinterIndex, brand, ex);
                }
                // With the /italmsgtest command-line argument, the canister report is also shown
                // after every COM error.
                if (Environment.GetCommandLineArgs().Any(item => item.Equals("/italmsgtest")))
                {
                    ShowItalTintoErrorMessage(tinterIndex);
                }
            }
            catch (Exception ex)
            {
                ShowTinterErrorMessage(tinterIndex, brand, ex);
            }
            finally
            {
                if(!brand.Equals("FAST&Fluid") || !protocol.Equals("Direct (IDD)"))
                {
                    _tinting = false;
                    OnPropertyChanged("TintCommandEnabled");
                }
            }
        }

        /// <summary>
        /// Alert user to IT firmware problems sending empty or low canister colorants to dispenser.
        /// </summary>
        private void ShowItalTintoErrorMessage(int selectedTinterIndex)
        {
            var message = new System.Text.StringBuilder();
            var tmpEmptyList = new System.Text.StringBuilder();
            var tmpLowList = new System.Text.StringBuilder();
            string pigmentId;

            // Canister info for the 0-based tinter index; entries whose pigment id equals the
            // deselect text are ignored.
            var pigmentsInfoArray = _model.GetDispenserCanisterInfo(selectedTinterIndex);

            foreach (var pigmentInfo in pigmentsInfoArray)
            {
                pigmentId = pigmentInfo.PigmentID;
                if (!pigmentId.Equals(Strings.PigmentDeselect))
                {
                    float currentVol = pigmentInfo.CurrentVolume;
                    float warningLevel = pigmentInfo.WarningLevel;
                    float emptyLevel = pigmentInfo.EmptyLevel;

                    // Empty is tested before low, so a canister at or under its empty level is
                    // listed only as empty; e.g. current 50, empty 20 and warning 100 lists it as
                    // low.
                    if ( currentVol - emptyLevel <= 0 )
                    {
                        // The first id follows a line break and two spaces, and later ids follow a
                        // comma and a space.
                        tmpEmptyList.Append(string.Format("{0}{1}", tmpEmptyList.Length == 0 ? "\n  " : ", ", pigmentId));
                    }
                    else if ( currentVol - warningLevel <= 0 )
                    {
                        tmpLowList.Append(string.Format("{0}{1}", tmpLowList.Length == 0 ? "\n  " : ", ", pigmentId)); 
                    }
                }
            }
            // The header is the dispense validation text when anything is empty, and the refill
            // text when only low canisters exist.
            message.Append((tmpEmptyList.Length > 0  ? Strings.DISPENSEVALIDATION_HEADER_TEXT :
                                                       Strings.IT_REFILL));
            if (tmpEmptyList.Length > 0)
            {
                message.Append(string.Format("\n\n{0}{1}", Strings.IT_EMPTY_COLORANTS, tmpEmptyList));
            }
            if (tmpLowList.Length > 0)
            {
                message.Append(string.Format("\n\n{0}{1}", Strings.IT_LOW_COLORANTS, tmpLowList));
            }

            // Nothing is shown when no canister is empty or low.
            if (tmpEmptyList.Length > 0 || tmpLowList.Length > 0)
            {
                _shower.ShowMessage(message.ToString());
            }
        }

        /// <summary>
        /// Return the tinter number that is to be used for tinting. If the tinter selection
        /// screen was canceled, return -1.
        /// </summary>
        private int GetTinterNumberForTinting()
        {
            // Stays -1 when the single enabled tinter's confirmation is answered with anything but
            // Yes.
            var selectedTinterIndex = -1;
            if (_model.NumberOfEnabledTinters == 1)
            {
                if (_model.DisplayDispenserConfirmation)
                {
                    if (_shower.ShowYesNoMessage(Strings.QuestionSendToDispenser) ==
                        MessageBoxResult.Yes)
                    {
                        selectedTinterIndex = _model.GetFirstEnabledTinterNumber();
                    }
                }
                else
                {
                    return _model.GetFirstEnabledTinterNumber();
                }
            }
            else
            {
                // With zero or several enabled tinters the selection screen decides, and its
                // result is returned unchanged.
                selectedTinterIndex = _tinterSelection.SelectTinter();
            }
            return selectedTinterIndex;
        }

        /// <summary>
        /// IDD completion callback: re-enables the command and logs the error number, message and
        /// source; nothing is shown to the user.
        /// </summary>
        private void IDDComplete(int errorNumber, string errorMessage, string errorSource)
        {
            _tinting = false;
            OnPropertyChanged("TintCommandEnabled");
            Log.InfoFormat("IDDComplete with number: {0}, errorMessage: {1} errorSource: {2}", errorNumber, errorMessage, errorSource);
        }

        /// <summary>
        /// Serves as both the empty and the warning canister callback; it ends the disabled state
        /// and shows the text as a warning.
        /// </summary>
        private void IDDErrorMessage(string errorMessage)
        {
            Log.Error("IDD Error message " + errorMessage);
            _tinting = false;
            OnPropertyChanged("TintCommandEnabled");
            _shower.ShowWarning(errorMessage);
        }

        private void ShowTinterErrorMessage(int selectedTinterIndex, string dispenserBrand, Exception ex)
        {
            // Checks run in order and the first match wins: a brand that AllFound matches against
            // Fast and Fluid gets the communication error whatever the message, and "Could not
            // send command to HarbilC" reaches TinterTimeOut because it is tested before the
            // broader to/send/command check.
            if (StringUtils.AllFound(dispenserBrand, "Fast", "Fluid"))
            {
                _shower.ShowError(string.Format(Strings.ErrorCommunicationgWithDispenser, _model.GetTinterName(selectedTinterIndex)));
            }
            else if (StringUtils.AllFound(ex.Message, "DLE", "Timeout"))
            {
                _shower.ShowError(string.Format(Strings.NoResponseFromDispenser, _model.GetDispenserNameAt(selectedTinterIndex)));
            }
            else if (ex.Message.Equals("Could not send command to HarbilC"))
            {
                _shower.ShowError(Strings.TinterTimeOut);
            }
            else if (StringUtils.AllFound(ex.Message, "to", "send", "command"))
            {
                _shower.ShowError(string.Format(Strings.NoResponseFromDispenser, _model.GetDispenserNameAt(selectedTinterIndex)));
            }
            else if (dispenserBrand.Equals("Tint-A-Color/OneTint"))
            {
                _shower.ShowError(Strings.TintAColorError);
            }
            else
            {
                _shower.ShowError(string.Format(Strings.NoResponseFromDispenser, _model.GetDispenserNameAt(selectedTinterIndex)));
            }
        }
    }
}
