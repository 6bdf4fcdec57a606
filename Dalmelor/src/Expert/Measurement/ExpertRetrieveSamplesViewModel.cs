/*
 * View model for the expert screen's retrieve-samples action. When the view becomes visible, it
 * refreshes whether the action is offered, based on whether the measurement model has portable
 * measurements enabled. The command first checks the portable connection. It then opens the sample
 * picker through the launcher and hands any picked sample to the measurement model. Errors from
 * either step are logged and shown to the user rather than thrown.
 */
using System;
using System.Windows.Input;
using InstrumentDrivers.Ci6x;
using log4net;
using Dalmelor.Measurement;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MVVM;

namespace Dalmelor.Expert.Measurement
{
    public class ExpertRetrieveSamplesViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExpertRetrieveSamplesViewModel));

        private readonly IMeasurementModel _model;
        private readonly IRetrieveSamplesLauncher _retrieveSamplesLauncher;
        private RelayCommand _retrieveSamplesCommand;

        public ExpertRetrieveSamplesViewModel(IMeasurementModel model,
            IRetrieveSamplesLauncher retrieveSamplesLauncher, IMessageShower shower,
            SoldaTix.BusyIndicator.IBusyIndicator busyIndicator)
            : base(busyIndicator, shower)
        {
            _model = model;
            _retrieveSamplesLauncher = retrieveSamplesLauncher;
            RetrieveSamplesVisible = false;
        }

        public bool RetrieveSamplesVisible { get; private set; }

        public ICommand RetrieveSamplesCommand
        {
            // The command is created on the first read and reused afterwards, so every binding
            // gets the same instance.
            get { return _retrieveSamplesCommand ?? (_retrieveSamplesCommand = new RelayCommand(param => OnRetrieveSamples())); }
        }

        public void OnVisibilityChanged(bool isVisible)
        {
            // Only a change to visible re-reads the model; hiding keeps the last value, so the
            // flag is current each time the view is shown.
            if (isVisible)
            {
                RetrieveSamplesVisible = _model.ArePortableMeasurementsEnabled();
                OnPropertyChanged("RetrieveSamplesVisible");
            }
        }

        private void OnRetrieveSamples()
        {
            try
            {
                if (VerifyConnection())
                {
                    IStoredSample sample = _retrieveSamplesLauncher.Launch();
                    // A null result means the picker closed without a selection, and the current
                    // measurement is then left unchanged.
                    if (sample != null)
                    {
                        _model.SelectPortableMeasurement(sample);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                ShowError(e.Message);
            }
        }

        /// <summary>
        /// Failure is reported by returning false after this method shows its own message, so the
        /// caller shows no second error.
        /// </summary>
        private bool VerifyConnection()
        {
            bool connected = false;
            try
            {
                _model.VerifyPortableConnection();
                connected = true;
            }
            catch (Exception e)
            {
                string failureMessage = Strings.FailedToConnectToPortableDevice;
                Log.Error(failureMessage, e);
                ShowErrorMessage(failureMessage, e.Message);
            }

            return connected;
        }
    }
}
