/*
 * Opens the instrument calibration dialog, but only after the model confirms a connection to the
 * selected instrument; otherwise it reports why through the injected message shower. The busy
 * indicator covers the connection check. On every path, including a thrown exception, the model's
 * spot calibration is then aborted and disabled.
 */
using System;
using System.Windows;
using SoldaTix;
using SoldaTix.BusyIndicator;
using SoldaTix.MessageBox;
using Dalmelor.Properties;

namespace Dalmelor.Housekeeping.Instruments {

    public class CalibrationLauncher {
        private readonly ICalibrateInstrumentModel _calibrateInstrumentModel;
        private readonly IBusyIndicator _busyIndicator;
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IMessageShower _shower;

        public CalibrationLauncher(ICalibrateInstrumentModel calibrateInstrumentModel, IBusyIndicator busyIndicator, ISettingsWrapper settingsWrapper, IMessageShower shower) {
            _calibrateInstrumentModel = calibrateInstrumentModel;
            _busyIndicator = busyIndicator;
            _settingsWrapper = settingsWrapper;
            _shower = shower;
        }

        /// <summary>
        /// Leaves every dependency null, so the base LaunchCalibrationDialog cannot run on an
        /// instance built this way.
        /// </summary>
        protected CalibrationLauncher() {
        }

        public virtual void LaunchCalibrationDialog() {
            try {
                _busyIndicator.SetBusyIndicatorVisible(true);

                // The view is built before the connection check, so it exists even on the error
                // paths that never show it.
                var dialog = new CalibrateInstrumentView(_settingsWrapper.KioskMode);

                try {
                    if (_calibrateInstrumentModel.ValidateConnectionToCurrentlySelectedInstrument()) {
                        // Hidden before ShowDialog, which blocks until the dialog closes, so the
                        // indicator is not left up over the open dialog.
                        _busyIndicator.SetBusyIndicatorVisible(false);
                        // The view model reports errors through a shower owned by the dialog, not
                        // the injected one.
                        dialog.DataContext = new CalibrateInstrumentViewModel(_calibrateInstrumentModel, new MessageBoxShower(dialog));
                        dialog.ShowDialog();
                    }
                    else if (_calibrateInstrumentModel.GetInstrumentError() != null) {
                        // A reported instrument error takes precedence over the generic
                        // no-selection message below.
                        _shower.ShowError(_calibrateInstrumentModel.GetErrorMessage(), _calibrateInstrumentModel.GetErrorDetails(), _calibrateInstrumentModel.GetErrorNumber());
                    }
                    else {
                        _shower.ShowError(Dalmelor.Properties.Strings.YouMustSelectAnInstrumentToCalibrate);
                    }
                }
                catch (Exception) {
                    // Any exception from the check or the dialog is reported with the model's own
                    // error message and number as details.
                    _shower.ShowError(Dalmelor.Properties.Strings.ErrorConnectingToInstrument, _calibrateInstrumentModel.GetErrorMessage(), _calibrateInstrumentModel.GetErrorNumber());
                }
            }
            finally {
                // Runs after every outcome; the inner catch swallows cleanup failures so the
                // indicator is still hidden at the end.
                try {
                    _calibrateInstrumentModel.AbortSpotCalibration();
                    _calibrateInstrumentModel.DisableSpotCalibration();
                }
                catch {
                    //nothing we can do about it at this point
                }

                _busyIndicator.SetBusyIndicatorVisible(false);
            }
        }
    }
}
