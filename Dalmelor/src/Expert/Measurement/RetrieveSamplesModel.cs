/*
 * Wraps the instrument driver manager for reading samples stored on a portable device. Each
 * operation uses the existing portable connection when there is one. Otherwise it connects to the
 * portable instrument currently selected in settings, does its work and disconnects again. Loaded
 * samples and the user's chosen sample are kept here, so the picker window's view model and its
 * launcher share them.
 */
using System;
using System.Collections.Generic;
using InstrumentDrivers;
using InstrumentDrivers.Ci6x;
using Dalmelor.Measurement;
using SoldaTix.Utility;

namespace Dalmelor.Expert.Measurement
{
    public class RetrieveSamplesModel : IRetrieveSamplesModel
    {
        private readonly IInstrumentDriverManager _driverManager;
        private readonly ISettingsWrapper _settingsWrapper;
        public event RetrieveSamplesDelegate GetRemainingSamplesCompleted;
        public event Action<Exception> GetRemainingSamplesError;

        public RetrieveSamplesModel(IInstrumentDriverManager driverManager, ISettingsWrapper settingsWrapper)
        {
            _driverManager = driverManager;
            _settingsWrapper = settingsWrapper;
            PortableSamples = new List<IStoredSample>();
        }

        /// <summary>
        /// Compares the device's stored count with the count already held; for example, 50 stored
        /// against 20 held returns true, and 50 against 50 returns false.
        /// </summary>
        public bool AreMorePortableSamplesAvailable(int numberOfCurrentSamples)
        {
            bool areMorePortableSamplesAvailable;

            if (_driverManager.IsPortableConnected())
            {
                areMorePortableSamplesAvailable = _driverManager.GetNumberOfStoredMeasurements() > numberOfCurrentSamples;
            }
            else
            {
                _driverManager.ConnectToPortableDevice(_settingsWrapper.CurrentlySelectedPortableInstrument);
                areMorePortableSamplesAvailable = _driverManager.GetNumberOfStoredMeasurements() > numberOfCurrentSamples;
                _driverManager.DisconnectPortableDevice();
            }

            return areMorePortableSamplesAvailable;
        }

        private void FireGetRemainingSamplesCompleted(IEnumerable<IStoredSample> samples)
        {
            // With no subscriber, the fetched samples are dropped.
            if (GetRemainingSamplesCompleted != null)
            {
                GetRemainingSamplesCompleted(samples);
            }
        }

        /// <summary>
        /// The result is raised through events on the calling thread instead of being returned. Any
        /// exception, including one from a completed handler, is caught and raised as
        /// GetRemainingSamplesError.
        /// </summary>
        public void StartGetRemainingSamples(int numberOfCurrentSamples)
        {
            try
            {
                IEnumerable<IStoredSample> samples;
                if (_driverManager.IsPortableConnected())
                {
                    // Passes 1 and the difference between stored and held samples; with 50 stored
                    // and 20 held, the arguments are 1 and 30.
                    samples = _driverManager.RetrievedStoredSamplesRanged(
                        1, _driverManager.GetNumberOfStoredMeasurements() - numberOfCurrentSamples);
                }
                else
                {
                    _driverManager.ConnectToPortableDevice(_settingsWrapper.CurrentlySelectedPortableInstrument);
                    samples = _driverManager.RetrievedStoredSamplesRanged(
                        1, _driverManager.GetNumberOfStoredMeasurements() - numberOfCurrentSamples);
                    _driverManager.DisconnectPortableDevice();
                }

                FireGetRemainingSamplesCompleted(samples);
            }
            catch (Exception exception)
            {
                ActionHelper.FireAction(GetRemainingSamplesError, exception);
            }
        }

        /// <summary>
        /// This replaces PortableSamples with everything stored on the device, so it has to run
        /// before a view model copies the list.
        /// </summary>
        public void RetrieveSamplesFromDevice()
        {
            if (_driverManager.IsPortableConnected())
            {
                PortableSamples = _driverManager.RetrieveStoredSamplesFromPortableDevice();
            }
            else
            {
                _driverManager.ConnectToPortableDevice(_settingsWrapper.CurrentlySelectedPortableInstrument);
                PortableSamples = _driverManager.RetrieveStoredSamplesFromPortableDevice();
                _driverManager.DisconnectPortableDevice();
            }
        }

        /// <summary>
        /// Set by the samples view model when the user picks a sample, and read back by the
        /// launcher.
        /// </summary>
        public IStoredSample SelectedPortableSample { get; set; }
        public IEnumerable<IStoredSample> PortableSamples { get; private set; }
    }
}
