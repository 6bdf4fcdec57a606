using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;

using InstrumentDrivers.EyeOne;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Virtual;

using log4net;

using SoldaTix;
using SoldaTix.Utility;

namespace InstrumentDrivers.EyeOnePro
{
    /// <summary>
    /// Driver to communicate to the i1 PRO REV D.
    /// See wiki for documentation on implementation specific device information.
    /// Patterned after EyeOneDriver.
    /// </summary>
    public class EyeOneProDriver : IWombatDriver, ISupportedDriver
    {
        #region Constants

        private static readonly ILog _log = LogManager.GetLogger(typeof(EyeOneProDriver));

        // Use D50 Daylight standard observer.
        public const EIllumObs IlluminantObserver = EIllumObs.D50_2;

        #endregion Constants

        private readonly ColorLibWrapper.IColorLib _colorLib;

        private readonly IEyeOneProWrapper _eyeOneProWrapper;

        private bool _isMeasurementCancelled;

        /// <summary>
        /// Last button state read from the device; only PollForMeasurement reads or writes it.
        /// </summary>
        private EyeOneProButtonStatus _status = EyeOneProButtonStatus.eButtonNotPressed;

        private readonly SupportedEyeOneDevices _supportedDevices;

        private readonly SpectralWriter _spectralWriter;

        /// <summary>
        /// Default constructor. Initializes required members with production classes.
        /// </summary>
        public EyeOneProDriver() : this(new EyeOneProWrapper(), new ColorLib(), new SupportedEyeOneDevices(), new SpectralWriter())
        {
        }

        /// <summary>
        /// Mock constructor. This should only be called during unit tests.
        /// </summary>
        /// <param name="deviceWrapper">Mock device wrapper</param>
        /// <param name="colorLib">Mock colorlib</param>
        public EyeOneProDriver(
            IEyeOneProWrapper deviceWrapper,
            IColorLib colorLib,
            SupportedEyeOneDevices supportedDevices,
            SpectralWriter spectralWriter)
        {
            _colorLib = colorLib;
            _eyeOneProWrapper = deviceWrapper;
            _supportedDevices = supportedDevices;
            _spectralWriter = spectralWriter;
        }

        #region Events

        public event CalibrationError CalibrateException;

        public event CalibrationComplete CalibrateFail;

        public event CalibrationComplete CalibrateSuccess;

        public event Action MeasurementCancelled;

        public event MeasurementError MeasurementError;

        public event MeasurementSuccess MeasurementSuccess;

        public event VerifyComplete VerifyComplete;

        #endregion Events

        /// <summary>
        /// Gets the last error string, or null if none exist.
        /// </summary>
        public Exception LastInstrumentError
        {
            get
            {
                // Unlike EyeOneDriver, this returns null when the device error text is "0".
                return GetLastError();
            }
        }

        public IEnumerable<EyeOneProMeasurementModeType> MeasurementModes { get; private set; }

        public EyeOneProMeasurementModeType MeasurementMode { get; private set; }

        /// <summary>
        /// Closes the device and clears the measurement mode parameters.
        /// </summary>
        private void DisconnectDevice()
        {
            _eyeOneProWrapper.CloseDevice();
            MeasurementModes = null;
            // With the modes cleared, a later CreateAutoConnection finds IsOpen false and reads
            // the modes again.
            MeasurementMode = EyeOneProMeasurementModeType.Undefined;
        }

        private Exception GetLastError()
        {
            var errorMessage = _eyeOneProWrapper.GetOption(EyeOneProGetOption.LastError);

            // The device reports "0" when there is no error; any other text becomes the exception
            // message.
            if (errorMessage != "0")
            {
                return new Exception(errorMessage);
            }

            return null;
        }

        #region IWombatDriver Implementation

        public void CancelCurrentCalibration()
        {
        }

        public void CancelCurrentMeasurement()
        {
            // Only this flag is set; the polling loop sees it within about 250 ms and raises
            // MeasurementCancelled.
            _isMeasurementCancelled = true;
        }

        public bool IsOdometerSupported()
        {
            return false;
        }

        public void ConnectForCalibration()
        {
            CreateAutoConnection(InstrumentType.EyeOne);
        }

        public void ConnectForInstrumentInformation()
        {
            CreateAutoConnection(InstrumentType.EyeOne);
        }

        public void ConnectForMeasurement()
        {
            CreateAutoConnection(InstrumentType.EyeOne);
        }

        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            if (instrumentType != InstrumentType.EyeOne)
            {
                throw new ApplicationException(string.Format("The EyeOneProDriver does not support this device {0}.",
                                                             instrumentType));
            }

            //We do not need to recreate the connection if we already have one.
            //However, if we have no connection, and the device has not been initialized
            //(no power based on dipswitch settings)  
            //we'll return BUSY for each and every call to this function.
            if (_eyeOneProWrapper.IsOpen) 
            {
                return;
            }
            
            //No open device. Create the connection.
            _eyeOneProWrapper.OpenDevice();

            //Check to see whether the connected device is supported.
            if (!IsSupportedEyeOneProTwo())
            {
                // The device is closed before throwing so that the next connection attempt starts
                // fresh with OpenDevice.
                DisconnectDevice();
                throw new ConnectionFailedException("The EyeOneProDriver does not support this model of i1.");
            }
            var results = _eyeOneProWrapper.GetOption(EyeOneProGetOption.AvailableMeasurementModes);
            var measureModes = results.Split(EyeOneProConstants.Delimiter);
            var modes =
                measureModes.Select(m => (EyeOneProMeasurementModeType) Enum.Parse(typeof (EyeOneProMeasurementModeType), m)).
                    ToList();

            MeasurementModes = modes;

            //Set to a known state.
            MeasurementMode = EyeOneProMeasurementModeType.ReflectanceSpot;
            // ReflectanceSpot is always set as the mode, whether or not it appears in the reported
            // mode list.
            _eyeOneProWrapper.SetOption(EyeOneProSetOption.MeasurementMode, MeasurementMode.ToString());
        }

        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            CreateAutoConnection(instrumentType);
        }

        public void DestroyConnection()
        {
            // Resets every option on the device globally; the device is not closed and the cached
            // mode properties are kept.
            _eyeOneProWrapper.SetGlobalOption(EyeOneProSetOption.Reset, EyeOneProSetOption.All.ToString());
        }

        public void DisableBackgroundLights()
        {
        }

        public void DisconnectCalibration()
        {
        }

        public void DisconnectInstrumentInformation()
        {
        }

        public void DisconnectMeasurement()
        {
        }

        public void EnableBackgroundLights()
        {
        }

        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return EInstrumentActivationType.Direct;
        }

        public double[] GetCalibrationPlaqueValues()
        {
            return new double[0];
        }

        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            return new XYZLAB(0, 0, 0, 0, 0, 0);
        }

        public string[] GetCalibrationWavelengths()
        {
            return new string[] { };
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for EyeOneDriver devices");
        }

        public string GetFirmwareVersion()
        {
            return _eyeOneProWrapper.DriverVersion;
        }

        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.User;
        }

        public IMeasurement GetMeasurementResultFromSpectrum()
        {
            // Connecting again here is cheap when the device is open, and reopens it when an
            // earlier failure closed it.
            CreateAutoConnection(InstrumentType.EyeOne); //Ensure We have a connection.  Could be in bad state.
            _eyeOneProWrapper.TriggerMeasurement();
            var rawResults = new float[EyeOneProConstants.SpectrumSize];
            const int firstInnerSanpflowStdTile = 0;
            // Fills rawResults in place; CreateSpectralCurves then uses 31 of its 36 slots, from
            // index 2 onward.
            _eyeOneProWrapper.GetMeasurement(rawResults, firstInnerSanpflowStdTile);


            IList<ISpectralCurve> spectralCurves = CreateSpectralCurves(rawResults);
            if (_spectralWriter.RecordDataActive)
            {
                _spectralWriter.WriteSpectralData(spectralCurves, null); //Transform type not known?
            }

            //Convert the reflectance data to XYZ colors
            XYZ xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, IlluminantObserver);
            Lab lab = _colorLib.XYZtoCIELab(xyz, IlluminantObserver);
            Color rgb = _colorLib.XYZtoRGB(xyz);

            string oneSerialNumber = GetSerialNumber();
            string transformSerialNumber = GetSerialNumber();
            string lotId = "";
            string firmwareVersion = GetFirmwareVersion();

            //Return all the relevant measurement data
            return new InstrumentMeasurement(spectralCurves,
                                             DateTime.Now,
                                             null,
                                             0,
                                             lab,
                                             xyz,
                                             InstrumentType.EyeOne.ToString(),
                                             oneSerialNumber,
                                             transformSerialNumber,
                                             lotId,
                                             firmwareVersion,
                                             IlluminantObserver,
                                             rgb,
                                             false,
                                             null,
                                             null);
        }

        public string GetModelNumber()
        {
            return "i1Pro";
        }

        public IWombatPortableDriver GetPortableDriver()
        {
            throw new NotSupportedException("This device does not support portable devices.");
        }

        public string GetSerialNumber()
        {
            return _eyeOneProWrapper.SerialNumber;
        }

        public IWombatDriver GetSpotMeasurementDriver()
        {
            return this;
        }

        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType>();
        }

        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return _supportedDevices.GetSupportedEyeOneDevices();
        }

        private bool IsSupportedEyeOneProTwo()
        {
            try
            {
                CreateAutoConnection(InstrumentType.EyeOne);
                var conversionFlag = _eyeOneProWrapper.GetOption(EyeOneProGetOption.HasLowResolution);
                // Only a "0" low-resolution flag counts as supported; a device exception also
                // counts as unsupported, while other exceptions pass up to the caller.
                return conversionFlag == "0";
            }
            catch (EyeOneProDeviceException)
            {
                return false;
            }
        }

        public bool IsCalibrationRequired()
        {
            if (!IsConnectionCreated())
            {
                CreateAutoConnection(InstrumentType.EyeOne);
            }

            //Get the value returned as a conversion flag, which returns the white tile expiration time.
            var flag = int.Parse(_eyeOneProWrapper.GetOption(EyeOneProGetOption.TimeUntilCalibrationExpire));
            return flag == -1;
        }

        public bool IsCalibrationRequiredAlreadyConnected()
        {
            return IsCalibrationRequired();
        }

        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            return (calibrationType == ECalibrationType.White);
        }

        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        public bool IsConnected()
        {
            return _eyeOneProWrapper.IsOpen;
        }

        public bool IsConnectionCreated()
        {
            // Needs both a non-zero handle and an open device, which is stricter than IsConnected.
            return _eyeOneProWrapper.Handle != IntPtr.Zero && _eyeOneProWrapper.IsOpen;
        }

        public bool IsDiagnosticsSupported()
        {
            return false;
        }

        public InstrumentOdometers GetOdometers()
        {
            throw new NotImplementedException();
        }

        public bool IsGlossSuppliedWithMeasurement()
        {
            return false;
        }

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

        public bool IsInstrumentInNormalPosition()
        {
            return true;
        }

        public bool IsPerformMeasurementWithTextureVerifySupported()
        {
            return false;
        }

        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return true;
        }

        /// <summary>
        /// Meant to wait for the operator to press the i1 Pro's trigger switch.
        /// PollForMeasurement() is used in this device in which this method is a non-op.
        /// </summary>
        public void PerformMeasurement()
        {
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new NotSupportedException("Measure with texture verify is not supported on the i1 Pro devices.");
        }

        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            try
            {
                if (calibrationType == ECalibrationType.White)
                {
                    CreateAutoConnection(InstrumentType.EyeOne); //Ensure we have a connection.  Could be in bad state.
                    _eyeOneProWrapper.Calibrate();

                    // The null-conditional call skips raising the event when nobody has
                    // subscribed, unlike EyeOneDriver, which raises its events directly.
                    CalibrateSuccess?.Invoke(calibrationType);
                }
                else
                {
                    throw new ApplicationException(string.Format("Calibration type {0} not supported.",
                                                                 calibrationType));
                }
            }
            catch (Exception e)
            {
                CalibrateException?.Invoke(calibrationType, e);
            }
        }

        public void PollForCalibration(ECalibrationType calibrationType)
        {
        }

        /// <summary>
        /// Wait for the operator to press the i1 Pro measurement button.
        /// When the i1 Pro's button is pressed, the device waits until the operator releasesthe button
        /// and then returns the measurement data.
        /// We are using PollForMeasuremnt as this does not block and uses a thread to wait for events.
        /// </summary>
        public void PollForMeasurement()
        {
            //Getting into a bootstrapping loop:
            //if the UI calls us before we get shit up and running, we'll start another loop here.
            _isMeasurementCancelled = false;

            try
            {
                //Make sure wheel is rotated away from pressing the button #625
                _status = _eyeOneProWrapper.GetButtonStatus();
                
                //Make sure wheel is rotated away from pressing the button #625
                _status = _eyeOneProWrapper.GetButtonStatus();
                // Lets a cancel that arrives while the first status read is running end the call
                // without waiting on the button.
                if (_isMeasurementCancelled)
                {
                    //User decided to exit before the device is even operational.
                    MeasurementCancelled?.Invoke();
                    return;
                }

                // Blocks the calling thread and polls every 250 ms; anything other than NotPressed
                // ends the wait and starts a measurement.
                while ((_status == EyeOneProButtonStatus.eButtonNotPressed) && !_isMeasurementCancelled)
                {
                    Thread.Sleep(250);
                _status = _eyeOneProWrapper.GetButtonStatus();
                }
                //Measuring.
                if (_isMeasurementCancelled)
                {
                    MeasurementCancelled?.Invoke();
                    return;
                }
                // Runs once per call; the caller has to call PollForMeasurement again for the next
                // reading.
                var measurementResults = GetMeasurementResultFromSpectrum();
                MeasurementSuccess?.Invoke(measurementResults);
            }
            catch (Exception ex)
            {
              _log.Error($"Error getting measurement results.{Environment.NewLine}{ex}");
                // Any failure, including a failed reconnect inside
                // GetMeasurementResultFromSpectrum, is reported through MeasurementError and never
                // thrown.
                MeasurementError?.Invoke(ex);
            }
        }

        public List<IDiagnosticResult> RunDiagnostics()
        {
            return new List<IDiagnosticResult>();
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for EyeOneDriver devices");
        }

        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for EyeOneDriver devices");
        }

        public void VerifyCalibration()
        {
        } //there is a cal set tile serial param  the factory sets that reads VR= #### 

        #endregion IWombatDriver Implementation

        #region Helpers

        private IList<ISpectralCurve> CreateSpectralCurves(IList<float> rawReflectances)
        {
            //Ensure we're getting the reflectance values we expect from device.
            if (rawReflectances.Count() != EyeOneProConstants.SpectrumSize)
            {
                var errString = string.Format("Received an unexpected number of reflectances [{0}] from get measurement results command", rawReflectances.Count());
                _log.Error(errString);
                throw new Exception(errString);
            }

            //Internally result is from 380->730 for resulting reflectance values, the lower wavelengths are cutoff
            var wavelength = 400;
            // The start index is (400 - 380) / 10 = 2, so indices 2 through 32 give 400 to 700 nm
            // and the last three values are dropped.
            var reflectanceIndex = (wavelength - EyeOneProConstants.StartingWaveLength) / 10;
            var spectralValues = new List<ISpectralValue>();
            for (var wavelengthCounter = reflectanceIndex; wavelengthCounter < 31 + reflectanceIndex; ++wavelengthCounter)
            {
                // Percent reflectance: a device value of 0.5 is stored as 50.
                spectralValues.Add(new SpectralValue(wavelength, rawReflectances[wavelengthCounter] * 100));
                wavelength += 10;
            }
            return new List<ISpectralCurve>()
                       {
                           new SpectralCurve( SpectralGeometry.Zero45, spectralValues)
                       };
        }
        #endregion Helpers

        #region ISupportedDriver Implementation

        /// <summary>
        /// Returns if the driver supports measurement transforms.
        /// </summary>
        /// <returns></returns>
        public bool IsTransformSupported()
        {
            return false;
        }

        /// <summary>
        /// Return the all transform measurement names that this instrument supports.
        /// There is NO NONE transform field added
        /// </summary>
        /// <returns>list of strings of the measurement transform names</returns>
        public IEnumerable<string> GetSupportedTransformations()
        {
            return new List<string>();
        }

        /// <summary>
        /// Get the name of the currently active transform. If there is no active transform return null.
        /// </summary>
        /// <returns>the currently active transform name on the instrument or null</returns>
        public string GetActiveTransform()
        {
            return null;
        }

        /// <summary>
        /// This will set the active transform on the instrument.
        /// If transformName is null, will set no active transform.
        /// </summary>
        /// <param name="transformName">Transform name to apply, use null for no transform</param>
        /// <returns>true if the transform is able to be set, false if it can't be set</returns>
        public bool SetActiveTransform(string transformName)
        {
            return false;
        }


        /// <summary>
        /// Caches the instruments currently active transform and then turns it off.
        /// </summary>
        public void CacheAndThenTurnOffTransform()
        {
        }

        /// <summary>
        /// If a transform was previously disabled, it will turn it back on.
        /// Does nothing if no cache action was previously performed.
        /// </summary>
        public void TurnTransformBackOnFromCache()
        {
        }

        #endregion
    }
}
