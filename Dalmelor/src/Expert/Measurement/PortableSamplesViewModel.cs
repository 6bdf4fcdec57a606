/*
 * Backs the portable samples list window, starting from a copy of the samples already held by the
 * retrieve-samples model. The retrieve-all command shows the busy indicator and runs the model's
 * fetch on a background worker. The model answers through its completed or error event, and
 * completed results are appended on the dispatcher thread. Choosing a sample stores it in the
 * model and raises PortableSampleSelected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using InstrumentDrivers.Ci6x;
using log4net;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;
using Strings = Dalmelor.Properties.Strings;

namespace Dalmelor.Expert.Measurement
{
    public class PortableSamplesViewModel : ViewModelBase
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PortableSamplesViewModel));

        private readonly IRetrieveSamplesModel _model;
        private readonly SoldaTix.BusyIndicator.IBusyIndicator _busyIndicator;
        private readonly BackgroundWorker _retrieveSamplesWorker;
        private bool _isUpdatingPortableSamples;
        private RelayCommand _retrieveAllSamplesCommand;

        public PortableSamplesViewModel(IRetrieveSamplesModel model, IMessageShower shower,
            SoldaTix.BusyIndicator.IBusyIndicator busyIndicator)
            : this(model, shower, busyIndicator, new BackgroundWorker())
        {
        }

        /// <summary>
        /// This constructor takes the background worker as a parameter so a caller can supply one;
        /// the other constructor creates a new worker.
        /// </summary>
        public PortableSamplesViewModel(IRetrieveSamplesModel model, IMessageShower shower,
            SoldaTix.BusyIndicator.IBusyIndicator busyIndicator,
            BackgroundWorker retrieveSamplesWorker)
            : base(busyIndicator, shower)
        {
            this._model = model;
            this._busyIndicator = busyIndicator;
            this._retrieveSamplesWorker = retrieveSamplesWorker;
            // Events are wired before the first list fill, and nothing here detaches them
            // afterwards.
            WireEvents();
            this.PortableSamplesList = new SmartObservableCollection<IStoredSample>();
            UpdatePortableSamples();
        }

        private void WireEvents()
        {
            _retrieveSamplesWorker.DoWork += PerformRetrieveAllSamples;
            _model.GetRemainingSamplesCompleted += OnRetrieveAllSamplesCompleted;
            _model.GetRemainingSamplesError += OnRetrieveAllSamplesFailed;
        }

        public SmartObservableCollection<IStoredSample> PortableSamplesList { get; private set; }
        public bool RetrieveAllSamplesVisible { get; set; }

        public event Action PortableSampleSelected;

        public ICommand RetrieveAllSamplesCommand
        {
            get { return _retrieveAllSamplesCommand ?? (_retrieveAllSamplesCommand = new RelayCommand(param => OnRetrieveAllSamples())); }
        }

        /// <summary>
        /// The getter always returns null, and only the setter acts. Null values, and values set
        /// while the list is being refilled, are ignored.
        /// </summary>
        public IStoredSample SelectedPortableSample
        {
            get { return null; }
            set
            {
                if (value != null && !_isUpdatingPortableSamples)
                {
                    try
                    {
                        _model.SelectedPortableSample = value;
                        ActionHelper.FireAction(PortableSampleSelected);

                    }
                    catch (Exception e)
                    {
                        // If storing the sample in the model throws, PortableSampleSelected is not
                        // raised, and the error is logged and shown instead.
                        string message = String.Format(Strings.ErrorSelectingSampleMeasurement, e.Message);
                        Log.Error(message, e);
                        this.ShowErrorMessage(message);
                    }
                }
            }
        }

        private void OnRetrieveAllSamples()
        {
            try
            {
                _busyIndicator.SetBusyIndicatorVisible(true, Strings.RetrievingSamples);
                // If the worker is still running an earlier fetch, RunWorkerAsync throws and the
                // error is shown here.
                _retrieveSamplesWorker.RunWorkerAsync();
            }
            catch (Exception e)
            {
                Log.Error(e.Message, e);
                this.ShowErrorMessage(e.Message);
            }
        }

        private void PerformRetrieveAllSamples(object sender, DoWorkEventArgs e)
        {
            // This runs on the worker thread. Passing the current count asks the model only for
            // samples not yet listed, for example with 20 listed and 50 stored.
            _model.StartGetRemainingSamples(this.PortableSamplesList.Count);
        }

        private void OnRetrieveAllSamplesCompleted(IEnumerable<IStoredSample> samples)
        {
            try
            {
                // The completed event arrives on the worker thread, so the list changes and the
                // busy indicator update are moved onto the dispatcher thread.
                RunOnDispatcherThread(() =>
                {
                    this.PortableSamplesList.AddRange(samples);
                    UpdateRetrieveAllSamplesVisible();
                    _busyIndicator.SetBusyIndicatorVisible(false);
                });
            }
            catch (Exception e)
            {
                _busyIndicator.SetBusyIndicatorVisible(false);
                Log.Error(e.Message, e);
                this.ShowErrorMessage(e.Message);
            }
        }

        private void OnRetrieveAllSamplesFailed(Exception e)
        {
            _busyIndicator.SetBusyIndicatorVisible(false);
            Log.Error(e.Message, e);
            this.ShowErrorMessage(e.Message);
        }

        private void UpdateRetrieveAllSamplesVisible()
        {
            // The option is offered only while the device stores more samples than are listed;
            // with 50 of 50 listed it is hidden.
            this.RetrieveAllSamplesVisible = _model.AreMorePortableSamplesAvailable(PortableSamplesList.Count);
            OnPropertyChanged("RetrieveAllSamplesVisible");
        }

        private void UpdatePortableSamples()
        {
            // The flag brackets the refill so the selection setter ignores any selection changes
            // raised while the list is cleared and refilled.
            _isUpdatingPortableSamples = true;
            this.PortableSamplesList.Clear();
            this.PortableSamplesList.AddRange(_model.PortableSamples);
            UpdateRetrieveAllSamplesVisible();
            _isUpdatingPortableSamples = false;
        }
    }
}
