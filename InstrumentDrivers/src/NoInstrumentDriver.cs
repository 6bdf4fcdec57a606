namespace InstrumentDrivers
{
    using System;
    using System.Collections.Generic;
    using ColorLibWrapper.ColorSpace;
    using Measurement;
    using SoldaTix;

    /// <summary>
    /// Driver class representing no instrument.
    /// </summary>
    public class NoInstrumentDriver : IWombatDriver, IWombatPortableDriver, ISupportedDriver
    {
        #region Spot Measurement Driver Properties

        /// <summary>
        /// Gets the last exception received from the instrument driver. This is
        /// null if none occurred.
        /// </summary>
        public Exception LastInstrumentError { get; private set; }

        #endregion Spot Measurement Driver Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="NoInstrumentDriver"/> class.
        /// </summary>
        internal NoInstrumentDriver()
        {
            // Every connection, measurement and calibration action below throws. Only the query
            // methods give a safe answer, so callers should check the Is...Supported and
            // Is...Connected results before calling an action.
            LastInstrumentError = null;
        }

        #region Spot Measurement Driver - Methods

        /// <summary>
        /// Retrieves a list of supported spot measurement instruments
        /// </summary>
        /// <returns>List of supported instrument information</returns>
        public System.Collections.Generic.IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            // The none device reports itself as its only supported type, so the list is never
            // empty.
            return new List<InstrumentType>() { InstrumentType.None };
        }

        /// <summary>
        /// Retrieves a list of supported portable instruments
        /// </summary>
        /// <returns>List of supported instrument information</returns>
        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType>() { InstrumentType.None };
        }

        /// <summary>
        /// Get the Spot Measurement Driver.
        /// </summary>
        /// <returns>The Driver for Spot Measurement</returns>
        public IWombatDriver GetSpotMeasurementDriver()
        {
            // One object serves as both the spot driver and the portable driver.
            return this;
        }


        /// <summary>
        /// Get the Portable Driver.
        /// </summary>
        /// <returns>The Driver for Portable</returns>
        public IWombatPortableDriver GetPortableDriver()
        {
            return this;
        }

        /// <summary>
        /// Retrieves whether a connection object has been created.
        /// </summary>
        /// <returns>Whether a connection object has been created</returns>
        public bool IsConnectionCreated() { return false; }

        /// <summary>
        /// Automatically attempts to create a connection to an instrument given the instrument type.  If there is a
        /// connection done previously at that port, this will connect to that port.  Otherwise it will
        /// scan the serial ports.
        /// </summary>
        /// <param name="instrumentType">the instrument type we are looking for</param>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            // An ApplicationException is thrown rather than doing nothing, so a connection attempt
            // with no instrument chosen is reported to the caller instead of seeming to succeed.
            throw new ApplicationException("Connection action is not valid for the 'none' device");
        }

        /// <summary>
        /// Attempts to create a connection to an instrument, with the instrument type specified, and connect
        /// to the last known port attempted.
        /// </summary>
        /// <param name="instrumentType"></param>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            throw new ApplicationException("Connection action is not valid for the 'none' device");
        }

        /// <summary>
        /// Attempts to connect a portable
        /// </summary>
        public void ConnectPortable()
        {
            throw new ApplicationException("Connection action is not valid for the 'none' device");
        }

        /// <summary>
        /// Disconnects the portable
        /// </summary>
        public void DisconnectPortable()
        {
        }

        /// <summary>
        /// Retrieves all stored measurements from the instrument (XR only)
        /// </summary>
        /// <returns>list of measurements</returns>
        public IEnumerable<IMeasurement> RetrieveStoredMeasurements()
        {
            // The count-limit property below returns 0, but retrieving measurements still throws
            // rather than returning an empty list.
            throw new ApplicationException("Retrieve Stored Measurements action is not valid for the 'none' device");
        }

        /// <summary>
        /// Retrieves a single stored measurement from the instrument (XR only).
        /// </summary>
        /// <param name="sampleIndex">The index of the measurement to retrieve.</param>
        /// <returns>The full recalled measurement.</returns>
        public IMeasurement RetrieveStoredMeasurement(int sampleIndex)
        {
            throw new ApplicationException("Retrieve Stored Measurement action is not valid for the 'none' device");
        }

        /// <summary>
        /// Gets the maximum number of samples that can be retrieved from a spectrophotometer at a time.
        /// </summary>
        public int MaximumSamplesToRetrieve { get { return 0; } }

        /// <summary>
        /// Retrieves the number of stored measurements from the instrument.
        /// </summary>
        /// <returns>the number of stored measurements</returns>
        public int GetNumberOfStoredMeasurements()
        {
            // The count is not reported as zero; this call throws like the other stored-sample
            // actions.
            throw new ApplicationException("Get Number of Stored Samples action is not valid for the 'none' device");
        }

        /// <summary>
        /// Retrieves stored measurements from the instrument
        /// </summary>
        public IEnumerable<Ci6x.IStoredSample> RetrievedStoredSamples(int maxValues = 4000)
        {
            throw new ApplicationException("Retrieve Stored Samples action is not valid for the 'none' device");
        }

        /// <summary>
        /// Retrieves stored measurements from the instrument within a range. This is a one based value
        /// </summary>
        public IEnumerable<Ci6x.IStoredSample> RetrievedStoredSamplesRanged(int startSampleIndex, int endSampleIndex)
        {
            throw new ApplicationException("Retrieve Stored Samples Ranged action is not valid for the 'none' device");
        }

        /// <summary>
        /// Check if there is a connection
        /// </summary>
        /// <returns>whether there is a connection</returns>
        public bool IsConnected() { return false; }

        /// <summary>
        /// Destroys the existing connection
        /// </summary>
        public void DestroyConnection() { }

        /// <summary>
        /// Run diagnostics on the spectrophotometer.
        /// </summary>
        /// <returns>The diagnostic results.</returns>
        public List<IDiagnosticResult> RunDiagnostics()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Gets whether STP diagnostics is supported by the instrument or not.
        /// </summary>
        /// <returns>true if supported, false otherwise</returns>
        public bool IsDiagnosticsSupported()
        {
            // Returning false here, rather than throwing, lets callers probe support without a try
            // block.
            return false;
        }

        /// <summary>
        /// Returns the number of instrument measurements and lamp hours
        /// </summary>
        /// <returns>InstrumentOdometers</returns>
        public InstrumentOdometers GetOdometers()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Determines whether or not the instrument driver supports odometers
        /// </summary>
        /// <returns>True if odometers are supported</returns>
        public bool IsOdometerSupported() { return false; }

        /// <summary>
        /// Prepare the spot measurement driver for a calibration. This will include any connection actions needed to
        /// be performed before calibration occurs
        /// </summary>
        public void ConnectForCalibration()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Disconnects from the calibration resources
        /// </summary>
        public void DisconnectCalibration() { }

        /// <summary>
        /// Cancels the currently running calibration
        /// </summary>
        public void CancelCurrentCalibration() { }

        /// <summary>
        /// Performs an instrument calibration
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Updates the calibration to ensure that it is propper
        /// </summary>
        /// <param name="calibrationType">the type of calibration we are checking for</param>
        public void PollForCalibration(ECalibrationType calibrationType)
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Returns whether the given calibration type is supported by the driver
        /// </summary>
        /// <param name="calibrationType"></param>
        /// <returns></returns>
        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            return false;
        }

        /// <summary>
        /// Determine if a calibration is required for the const of connecting
        /// </summary>
        /// <returns>true if it requires a calibration, false if it does not</returns>
        public bool IsCalibrationRequired()
        {
            // No calibration is ever needed when there is no instrument. The already-connected
            // variant below throws instead, because no connection can exist.
            return false;
        }

        /// <summary>
        /// Assumes a connection has been made to the instrument.  This method is to 
        /// determine if a calibration is required
        /// </summary>
        /// <returns>true if it requires a calibration, false if it does not</returns>
        public bool IsCalibrationRequiredAlreadyConnected()
        {
            // A connection can never be made, so this method's assumed precondition is never met.
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Retrieves the activation type used for calibration.
        /// </summary>
        /// <returns>
        /// Returns the calibration activation type.
        /// </returns>
        public EInstrumentActivationType GetCalibrationActivationType()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Occurs when the instrument successfully calibrates
        /// </summary>
        public event CalibrationComplete CalibrateSuccess;

        /// <summary>
        /// Occurs when the instrument fails to calibrate
        /// </summary>
        public event CalibrationComplete CalibrateFail;

        /// <summary>
        /// Occurs when there is an error in calibration
        /// </summary>
        public event CalibrationError CalibrateException;

        /// <summary>
        /// Gets if calibration verification is supported
        /// </summary>
        /// <returns>If calibration is supported</returns>
        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        /// <summary>
        /// Verifies the calibration without needing to do a whole recalibration
        /// </summary>
        public void VerifyCalibration()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Occurs when the verify process is complete which will give the DeltaE for the verification
        /// </summary>
        public event VerifyComplete VerifyComplete;

        /// <summary>
        /// Retrieves the activation type used for measurement.
        /// </summary>
        /// <returns>
        /// Returns the measurement activation type.
        /// </returns>
        public EInstrumentActivationType GetMeasurementActivationType()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Prepare the spot measurement driver for a measurement. This will include any connection actions needed to
        /// be performed before a measurement occurs
        /// </summary>
        public void ConnectForMeasurement()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Disconnects from the measurement resources
        /// </summary>
        public void DisconnectMeasurement() { }

        /// <summary>
        /// Cancels the currently running measurement
        /// </summary>
        public void CancelCurrentMeasurement() { }

        /// <summary>
        /// Performs an instrument measurement
        /// </summary>
        public void PerformMeasurement()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Polls to see if there is a measurement result
        /// </summary>
        public void PollForMeasurement()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Performs a measurement establishing if the measurement is a texture or not.
        /// </summary>
        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Occurs when a measurement occurs
        /// </summary>
        public event MeasurementSuccess MeasurementSuccess;

        /// <summary>
        /// Occurs when an there is a measurement error
        /// </summary>
        public event MeasurementError MeasurementError;

        /// <summary>
        /// Occurs when a measurement has been cancelled.
        /// </summary>
        public event Action MeasurementCancelled;

        /// <summary>
        /// Attempts to connect to the spot measurement driver so as to get instrument information.
        /// </summary>
        public void ConnectForInstrumentInformation()
        { }

        /// <summary>
        /// Attempts to disconnect from the spot measurement driver after collection instrument information.
        /// </summary>
        public void DisconnectInstrumentInformation()
        { }

        /// <summary>
        /// Gets the physical instrument's serial number.
        /// </summary>
        /// <returns>string of serial number</returns>
        public string GetSerialNumber()
        {
            // An empty string, not null, is returned, so display code can use the value directly.
            return "";
        }

        /// <summary>
        /// Gets the physical instrument's firmware version.
        /// </summary>
        /// <returns>string of firmware version</returns>
        public string GetFirmwareVersion()
        {
            return "";
        }

        /// <summary>
        /// Retrieves the instrument's model number.
        /// </summary>
        /// <returns>The instrument's model number.</returns>
        public string GetModelNumber()
        {
            return "";
        }

        /// <summary>
        /// Gets the calibration plaque values for the spot measurement device
        /// </summary>
        /// <returns>the calibration plaque values</returns>
        public double[] GetCalibrationPlaqueValues()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Gets the calibration plaque values for the spot measurement device
        /// </summary>
        /// <returns>the calibration plaque values</returns>
        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Gets the calibration wavelengths for the spot measurement device
        /// </summary>
        /// <returns>the calibration wavelengths</returns>
        public string[] GetCalibrationWavelengths()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Get whether the spot size may be changed
        /// </summary>
        /// <returns>true if changeable, false otherwise</returns>
        public bool IsChangeSpotSizeSupported()
        {
            // This returns false, which keeps SpotSizeModel from calling the spot-size setters
            // below; those setters throw.
            return false;
        }

        /// <summary>
        /// Set the spot size small
        /// </summary>
        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Set the spot size large
        /// </summary>
        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Retrieve the current spot size
        /// </summary>
        /// <returns>small or large</returns>
        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Measurement device action is not valid for the 'none' device");
        }

        /// <summary>
        /// Get whether the instrument is sitting in its cradle in normal configuration
        /// </summary>
        /// <returns>true it its cradle, false otherwise</returns>
        public bool IsInstrumentInNormalPosition()
        {
            // Always return true which means its in the normal position
            return true;
        }
        
        /// <summary>
        /// Turns on the ambient lights in the sample area if supported.
        /// </summary>
        public void EnableBackgroundLights() { }

        /// <summary>
        /// Turns off the ambient lights in the sample area if supported.
        /// </summary>
        public void DisableBackgroundLights() { }

        /// <summary>
        /// Get whether "PerformMeasurementWithTextureVerify" is supported
        /// </summary>
        /// <returns>true if supported, false otherwise</returns>
        public bool IsPerformMeasurementWithTextureVerifySupported()
        {
            return false;
        }

        /// <summary>
        /// Gets whether gloss measurements are supplied with regular measurements.
        /// </summary>
        /// <returns>gloss supplied with regular measurements</returns>
        public bool IsGlossSuppliedWithMeasurement()
        {
            return false;
        }

        /// <summary>
        /// Gets whether or not Colori/Color is supported
        /// </summary>
        public bool IsLivePreviewSupported()
        {
            return false;
        }

        public bool IsDominantColorExtractionSupported()
        {
            return false;
        }

        public bool IsDASTDiagnosticsSupported()
        {
            return false;
        }

        public bool IsTransformSupported()
        {
            return false;
        }

        public IEnumerable<string> GetSupportedTransformations()
        {
            // A new empty list is returned rather than null, so callers can enumerate it without a
            // null check.
            return new List<string>();
        }

        public string GetActiveTransform()
        {
            // Unlike the list above, the active transform comes back as null, not as an empty
            // string.
            return null;
        }

        public bool SetActiveTransform(string transformName)
        {
            // Returning false signals that no transform was applied. Nothing throws here.
            return false;
        }

        public void CacheAndThenTurnOffTransform()
        {
            // nothing necessary
        }

        public void TurnTransformBackOnFromCache()
        {
            // nothing necessary
        }
        #endregion Spot Measurement Driver - Methods
    }
}
