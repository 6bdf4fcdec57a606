/*
 * Adapts an EyeOne spot instrument, reached through IEyeOneWrapper, to the IWombatDriver and
 * ISupportedDriver interfaces. ConnectForMeasurement sets single-reflectance mode and arms the
 * driver. PerformMeasurement then blocks, polling the device button every 200 ms until it is
 * pressed or CancelCurrentMeasurement sets the cancel flag, reports the outcome through
 * MeasurementSuccess or MeasurementError, and re-arms itself. A press triggers a reading whose raw
 * reflectances become one 400–700 nm spectral curve, which is converted to XYZ, Lab and RGB under
 * D50/2° and packed into an InstrumentMeasurement. White is the only calibration it runs, and
 * calibration counts as due once the device reports 86400 or more seconds since the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Measurement;
using InstrumentDrivers.Virtual;
using log4net;
using SoldaTix;
using SoldaTix.Utility;

namespace InstrumentDrivers.EyeOne
{
    /// <summary>
    /// Driver to communicate to the  i1, i1 PRO, i1 PRO+, SPECTROLINO, and SPECTROSCAN
    /// Please refer to the Instrument Drivers Guide (I1 Driver Specific) for all information related to this driver
    /// </summary>
    public class EyeOneDriver : IWombatDriver, ISupportedDriver
    {
        /// <summary>
        /// Every device operation in this class goes through this wrapper; the parameterless
        /// constructor supplies an EyeOneWrapper.
        /// </summary>
        private readonly IEyeOneWrapper _eyeOneWrapper;
        /// <summary>
        /// Armed flag. PrepareForMeasurement sets it, and DisconnectMeasurement and
        /// CancelCurrentMeasurement clear it. PerformMeasurement throws while it is false.
        /// </summary>
        private bool _enableSpotMeasurementCalled;
        /// <summary>
        /// Set by CancelCurrentMeasurement and checked by the PerformMeasurement wait loop before
        /// each poll. PerformMeasurement clears it when it starts.
        /// </summary>
        private bool _isMeasurementCancelled;

        /// <summary>
        /// Consulted once per reading; curves are written only while its RecordDataActive is true.
        /// </summary>
        private readonly SpectralWriter _spectralWriter;
        private readonly IColorLib _colorLib;
        private readonly SupportedEyeOneDevices _supportedEyeOneDevices;
        /// <summary>
        /// Supplies the 200 ms pauses in the button poll. An exception thrown by it ends the
        /// measurement as an error.
        /// </summary>
        private readonly ISleep _sleep;
        private static readonly ILog Log = LogManager.GetLogger(typeof(EyeOneDriver));

        //If over 24 hours since last calibrated need calibration
        private const int CalibrationTimeOut = 86400;

        //Use D50 Daylight standard observer
        private const EIllumObs IlluminantObserver = EIllumObs.D50_2;

        /// <summary>
        /// Production wiring: real wrapper, spectral writer, colour library, device list and thread
        /// sleep.
        /// </summary>
        internal EyeOneDriver() : this(new EyeOneWrapper(), new SpectralWriter(), new ColorLib(), new SupportedEyeOneDevices(), new ThreadSleep())
        {
        }

        /// <summary>
        /// The internal constructor.
        /// </summary>
        /// <param name="eyeOneWrapper"></param>
        /// <param name="spectralWriter"></param>
        /// <param name="colorLib"></param>
        /// <param name="supportedEyeOneDevices"></param>
        /// <param name="sleep"></param>
        internal EyeOneDriver(IEyeOneWrapper eyeOneWrapper, SpectralWriter spectralWriter, IColorLib colorLib, SupportedEyeOneDevices supportedEyeOneDevices, ISleep sleep)
        {
            _eyeOneWrapper = eyeOneWrapper;
            _spectralWriter = spectralWriter;
            _colorLib = colorLib;
            _supportedEyeOneDevices = supportedEyeOneDevices;
            _sleep = sleep;
        }

        /// <summary>
        /// Builds a new Exception from the device's LastError option text on every read, so the
        /// property is never null, whatever that text says.
        /// </summary>
        public Exception LastInstrumentError { get { return new Exception(_eyeOneWrapper.GetOption(EyeOneOption.LastError)); } }

        #region Supported devices
        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            // Delegates to SupportedEyeOneDevices, whose base implementation returns an empty list
            // unless a subclass overrides it.
            return _supportedEyeOneDevices.GetSupportedEyeOneDevices();
        }

        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType>();
        }

        public IWombatDriver GetSpotMeasurementDriver()
        {
            return this;
        }

        public IWombatPortableDriver GetPortableDriver()
        {
            // Consistent with the empty portable list above: any caller asking for a portable
            // driver gets this exception.
            throw new NotSupportedException("This driver does not support Portable devices");
        }
        #endregion

      #region IWombatDriver Implementation

        #region Driver Connection
        public bool IsConnectionCreated()
        {
            //No Dispose assume always created
            return true;
        }

        /// <summary>
        /// Only validates the type and opens nothing. EyeOne always succeeds; any other type
        /// throws.
        /// </summary>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            //Driver tied to single model
            if (instrumentType != InstrumentType.EyeOne)
            {
                throw new ApplicationException(String.Format("The EyeOneDriver does not support this device [{0}]", instrumentType));
            }
        }

        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            // Same check as CreateAutoConnection, because no previous connection is stored to
            // restore.
            CreateAutoConnection(instrumentType);
        }

        public bool IsConnected()
        {
            //No connect/disconnect
            return _eyeOneWrapper.IsConnected();
        }

        public void DestroyConnection()
        {
            // Sends the device Reset option and releases nothing; IsConnectionCreated still
            // returns true afterwards.
            _eyeOneWrapper.SetOption(EyeOneSetOption.Reset, "EyeOne");
        }

        public List<IDiagnosticResult> RunDiagnostics()
        {
            return new List<IDiagnosticResult>();
        }

        public bool IsDiagnosticsSupported()
        {
            return false;
        }

        public InstrumentOdometers GetOdometers()
        {
            throw new NotImplementedException();
        }

        public bool IsOdometerSupported()
        {
            return false;
        }
        #endregion

        #region Calibration
        public void ConnectForCalibration()
        {
        }

        public void DisconnectCalibration()
        {
        }

        public void CancelCurrentCalibration()
        {
        }

        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            try
            {
                // White is the only type handled. Any other type throws inside the try, so the
                // caller learns of it through CalibrateException and not as a thrown exception.
                if (calibrationType == ECalibrationType.White)
                {
                    // Puts the device in single-reflectance mode before calibrating, the same mode
                    // ConnectForMeasurement sets.
                    SetMeasurementModeToSingleReflectance();
                    _eyeOneWrapper.Calibrate();
                    CalibrateSuccess(calibrationType);
                }
                else
                {
                    throw new ApplicationException(String.Format("Calibration type [{0}] not supported", calibrationType));
                }
            }
            catch (Exception e)
            {
                // Every failure, from the device or from an unsupported type, is reported through
                // this event and not rethrown; CalibrateFail is not raised here.
                CalibrateException(calibrationType, e);
            }
        }

        public void PollForCalibration(ECalibrationType calibrationType)
        {
        }

        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            return calibrationType == ECalibrationType.White;
        }

        public bool IsCalibrationRequired()
        {
            // Due once the elapsed seconds reach the timeout. A reply of 90000 gives 90000 >=
            // 86400, so true; a reply of 3600 gives false. A missing or unparsable reply throws
            // from GetLastCalibrationTime instead of returning.
            return GetLastCalibrationTime() >= CalibrationTimeOut;
        }

        public bool IsCalibrationRequiredAlreadyConnected()
        {
            return IsCalibrationRequired();
        }

        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return EInstrumentActivationType.Direct;
        }

        public event CalibrationComplete CalibrateSuccess;
        public event CalibrationComplete CalibrateFail;
        public event CalibrationError CalibrateException;
        #endregion

        #region Verify Calibration
        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify Calibration is not supported for EyeOne devices");
        }

        public event VerifyComplete VerifyComplete;
        #endregion

        #region Measurement
        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.User;
        }

        public void ConnectForMeasurement()
        {
            // Mode first, then arm: PrepareForMeasurement reads and discards the key state, then
            // sets the flag that PerformMeasurement checks.
            SetMeasurementModeToSingleReflectance();
            PrepareForMeasurement();
        }

        public void DisconnectMeasurement()
        {
            // Only disarms the driver; no device option is changed.
            _enableSpotMeasurementCalled = false;
        }

        public void CancelCurrentMeasurement()
        {
            // A running PerformMeasurement loop sees the flag before its next poll and exits. The
            // disarm makes later calls throw, but a running PerformMeasurement re-arms in its
            // finally block anyway.
            _isMeasurementCancelled = true;
            _enableSpotMeasurementCalled = false;
        }

        public void PerformMeasurement()
        {
            // Enforces call order. Either ConnectForMeasurement or the finally block of a previous
            // PerformMeasurement must have armed the driver.
            if (!_enableSpotMeasurementCalled)
            {
                throw new ApplicationException("ConnectForMeasurement not called");
            }

            // Cleared for each run, so a cancel left over from an earlier run does not end this
            // one at once.
            _isMeasurementCancelled = false;

            try
            {
                //Wait for button press
                try
                {
                    // Blocks the calling thread until the device reports a key press or the cancel
                    // flag is set, checking every 200 ms.
                    while (!_eyeOneWrapper.IsKeyPressed() && !_isMeasurementCancelled)
                    {
                        try
                        {
                            _sleep.SleepMS(200);
                        }
                        catch (Exception systemException)
                        {
                            //Measurement stops when thread is interupted
                            Log.Debug("Thread was interupted", systemException);
                            // A sleep failure becomes a MeasurementError and the method returns;
                            // the finally block still re-arms the driver.
                            MeasurementError(systemException);
                            return;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Covers exceptions thrown by IsKeyPressed itself; they end the measurement
                    // the same way.
                    Log.Error("Exception getting keypressed", e);
                    MeasurementError(e);
                    return;
                }

                // Both loop exits arrive here: a key press leads to a reading, and a cancel falls
                // through to the null result below.
                if (!_isMeasurementCancelled)
                {
                    //Measure was triggered get results
                    try
                    {
                        // Reads and converts the spectrum. Any exception here, including one
                        // thrown by a MeasurementSuccess handler, is logged and reported as
                        // MeasurementError.
                        var measurementResults = GetMeasurementResultFromSpectrum();
                        MeasurementSuccess(measurementResults);
                        return;
                    }
                    catch (Exception e)
                    {
                        Log.Error("Error getting measurements results", e);
                        MeasurementError(e);
                        return;
                    }
                }

                //Operator cancelled the measurement
                Log.Info("Measurement operation was interrupted by user.");
                // Cancellation is signalled as success with a null measurement, not through
                // MeasurementCancelled, so subscribers must accept null.
                MeasurementSuccess(null);
            }
            finally
            {
                //Reset to take next reading
                PrepareForMeasurement();
            }
        }

        public void PollForMeasurement()
        {
            //Not supported inerface from Eye-One driver does not launch thread
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("Measurement with Texture Verify is not supported for EyeOneDriver devices");
        }

        public event MeasurementSuccess MeasurementSuccess;
        public event MeasurementError MeasurementError;
        public event Action MeasurementCancelled;
        #endregion

        #region Instrument Information
        public void ConnectForInstrumentInformation()
        {
        }

        public void DisconnectInstrumentInformation()
        {
        }

        public string GetSerialNumber()
        {
            return _eyeOneWrapper.GetOption(EyeOneOption.SerialNumber);
        }

        public string GetFirmwareVersion()
        {
            return _eyeOneWrapper.GetOption(EyeOneOption.Version);
        }

        public string GetModelNumber()
        {
            // Fixed text; the device is not queried.
            return "i1Pro";
        }
        #endregion

        #region Physical measurement devices specific settings
        public double[] GetCalibrationPlaqueValues()
        {
            // No plaque data is read from this device, so callers get an empty array and zeroed
            // XYZLAB.
            return new double[]{};
        }

        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            return new XYZLAB(0, 0, 0, 0, 0, 0);
        }

        public string[] GetCalibrationWavelengths()
        {
            return new string[] { };
        }

        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        public void SetSmallSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for EyeOneDriver devices");
        }

        public void SetLargeSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for EyeOneDriver devices");
        }

        public ESpotSize GetCurrentSpotSize()
        {
            throw new ApplicationException("Spot size adjustment is not supported for EyeOneDriver devices");
        }

        public bool IsInstrumentInNormalPosition()
        {
            return true;
        }

        public void EnableBackgroundLights()
        {
        }

        public void DisableBackgroundLights()
        {
        }

        public bool IsPerformMeasurementWithTextureVerifySupported()
        {
           return false;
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
        #endregion
      #endregion

        #region Internal helper functions
        /// <summary>
        /// Reads LastCalibrationTime as text holding seconds. Null or empty text becomes a
        /// communications-error exception; text Int32.Parse cannot read throws FormatException or
        /// OverflowException.
        /// </summary>
        private int GetLastCalibrationTime()
        {
            //Value is in seconds
            String timeSinceCalibration = _eyeOneWrapper.GetOption(EyeOneOption.LastCalibrationTime);
            if (String.IsNullOrEmpty(timeSinceCalibration))
            {
                throw new Exception(InstrumentErrors.ResourceManager.GetString("INSTRUMENT_ERROR_COMMUNICATIONS_ERROR"));
            }
            return Int32.Parse(timeSinceCalibration);
        }

        private void SetMeasurementModeToSingleReflectance()
        {
            // Shared by calibration and measurement setup, so both run in the same mode.
            _eyeOneWrapper.SetOption(EyeOneSetOption.MeasurementMode, "SingleReflectance");
        }

        /// <summary>
        /// The flag is set only after IsKeyPressed returns. If that call throws, a warning is
        /// logged and the flag keeps its previous value, so the next PerformMeasurement may reject
        /// the call.
        /// </summary>
        private void PrepareForMeasurement()
        {
            try
            {
                _eyeOneWrapper.IsKeyPressed(); //Perform and ignore operation to reset calculation
                _enableSpotMeasurementCalled = true;
            }
            catch (Exception e)
            {
                Log.Warn("Error resetting KeyPressed state (ignoring)", e);
            }
        }

        /// <summary>
        /// Triggers a reading, then fetches and checks its reflectances. The conversions use
        /// element 0, which CreateSpectralCurves always makes the only curve.
        /// </summary>
        private IMeasurement GetMeasurementResultFromSpectrum()
        {
            _eyeOneWrapper.TriggerMeasurement();
            //Gets a fresh measurement, single 10nm intervals.
            float[] results = _eyeOneWrapper.GetMeasurementResults();
            List<ISpectralCurve> spectralCurves = CreateSpectralCurves(results);
            // Recording is optional and happens before the colour conversions, so the raw curves
            // are written even if a later step throws.
            if (_spectralWriter.RecordDataActive)
            {
                _spectralWriter.WriteSpectralData(spectralCurves, null); //Transform type not known?
            }

            //Convert the reflectance data to XYZ colors
            XYZ xyz = _colorLib.ReflToXYZ(spectralCurves[0].Reflectance, IlluminantObserver);
            // Lab and RGB both come from the same XYZ; Lab uses the same D50/2° setting.
            Lab lab = _colorLib.XYZtoCIELab(xyz, IlluminantObserver);
            System.Drawing.Color rgb = _colorLib.XYZtoRGB(xyz);

            // The device serial fills both the instrument and transform serial fields, and the lot
            // id stays empty.
            string oneSerialNumber = GetSerialNumber();
            string transformSerialNumber = GetSerialNumber();
            string lotId = "";
            string firmwareVersion = GetFirmwareVersion();

            //Return all the relevant measurement data
            return new InstrumentMeasurement(spectralCurves, DateTime.Now, null, 0, lab, xyz, InstrumentType.EyeOne.ToString(),
                                                        oneSerialNumber, transformSerialNumber, lotId, firmwareVersion,
                                                         IlluminantObserver, rgb, false,
                                                         null, null);
        }

        /// <summary>
        /// Requires exactly EyeOneWrapper.SpectrumSize values; any other count is logged and thrown
        /// as an exception.
        /// </summary>
        private List<ISpectralCurve> CreateSpectralCurves(IList<float> rawRefls)
        {
            if (rawRefls.Count != EyeOneWrapper.SpectrumSize)
            {
                String errString = String.Format("Received an unexpected number of reflectances [{0}] from get measurement results command", rawRefls.Count);
                Log.Error(errString);
                throw new Exception(errString);
            }

            //Internally result is from 370->730 for resulting reflectance values, the lower wavelengths are cutoff
            int wavelength = 400;
            // Offset of 400 nm in the raw array at 10 nm per element. With the 370 start named
            // above, (400 - 370) / 10 = 3.
            int reflectanceIndex = (wavelength - EyeOneWrapper.StartingWavelength) / 10;
            var spectralValues = new List<ISpectralValue>();
            // Takes 31 values, 400 nm to 700 nm in 10 nm steps (400 + 30 * 10 = 700), each scaled
            // by 100. reflectanceIndex + 31 must not exceed SpectrumSize, or the indexing throws.
            for (int wavelengthCounter = reflectanceIndex; wavelengthCounter < 31 + reflectanceIndex; ++wavelengthCounter)
            {
                spectralValues.Add(new SpectralValue(wavelength, rawRefls[wavelengthCounter] * 100));
                wavelength += 10;
            }
            // One curve with 0/45 geometry; callers use index 0.
            return new List<ISpectralCurve>()
                       {
                           new SpectralCurve( SpectralGeometry.Zero45, spectralValues)
                       };
        }
        #endregion


        #region ISupportedDriver Implementation

        /// <summary>
        /// Returns if the driver supports measurement transforms.
        /// </summary>
        /// <returns></returns>
        public bool IsTransformSupported()
        {
            // All transform members are inert: unsupported, an empty name list, a null active
            // transform, a failed set, and no-op cache calls.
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
