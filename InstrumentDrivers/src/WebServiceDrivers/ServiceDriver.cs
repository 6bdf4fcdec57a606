/*
 * Adapts a spot colour instrument service, reached through a generated web service proxy, to the
 * driver interfaces the rest of the program uses. Most members forward a single call to the proxy.
 * Calibration and measurement report their outcome through events rather than return values, and
 * they turn exceptions into error events. The proxy's Timeout property is shared state:
 * long-running calls set it to a special value and restore the saved one afterwards. Many service
 * operations only work between a matching enable and disable call, and several methods make that
 * pair themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.InstrumentDriverService;
using log4net;
using SoldaTix;
using SoldaTix.Utility;

namespace InstrumentDrivers.WebServiceDrivers
{
    class ServiceDriver : IWombatDriver, ISupportedDriver
    {
        /// <summary>
        /// Records connection failures and problems starting the post-calibration wait timer.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof (ServiceDriver));

        /// <summary>
        /// This delegate is public, static and writable, and the one-argument constructor calls it.
        /// Replacing it changes the proxy that every driver built afterwards receives. By default
        /// it builds a proxy for a local endpoint.
        /// </summary>
        public static
            CreateWebServiceDelegate CreateWebService = () => new IInstrumentDriverManagerWebService
            {
                Url = "http://localhost:4041/IInstrumentDriverManagerWebService"
            };

        private readonly IInstrumentDriverManagerWebService _service;
        private readonly XMLToMeasurementConverter _measurementConverter;
        private readonly ICalibrationWaitTimer _calibrationWaitTimer;

        /// <summary>
        /// Builds its own proxy through CreateWebService and its own converter, then passes them to
        /// the injecting constructor.
        /// </summary>
        public ServiceDriver(ICalibrationWaitTimer calibrationWaitTimer)
            : this(CreateWebService(), new XMLToMeasurementConverter(), calibrationWaitTimer)
        {
        }

        /// <summary>
        /// Stores the collaborators without checking them, so a null service only fails at the
        /// first call that uses it.
        /// </summary>
        public ServiceDriver(IInstrumentDriverManagerWebService service,
            XMLToMeasurementConverter measurementConverter, ICalibrationWaitTimer calibrationWaitTimer)
        {
            _service = service;
            _measurementConverter = measurementConverter;
            _calibrationWaitTimer = calibrationWaitTimer;
        }

        public bool IsConnectionCreated()
        {
            return _service.isConnectionCreated();
        }

        /// <summary>
        /// Only the two calibration methods set this, inside their catch blocks. It is never
        /// cleared, so it keeps the most recent calibration error even after later successes.
        /// </summary>
        public Exception LastInstrumentError { get; private set; }

        /// <summary>
        /// Builds a new list on each call with the six spot instrument types that this driver
        /// accepts.
        /// </summary>
        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            return new List<InstrumentType>
                {
                    InstrumentType.CF57,
                    InstrumentType.CFS57,
                    InstrumentType.RM61,
                    InstrumentType.RM400,
                    InstrumentType.RM425,
                    InstrumentType.VS205,
                };
        }

        /// <summary>
        /// Empty because this driver has no portable support, which matches GetPortableDriver
        /// throwing.
        /// </summary>
        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            return new List<InstrumentType>();
        }

        /// <summary>
        /// The class implements IWombatDriver itself, so it serves as its own spot measurement
        /// driver.
        /// </summary>
        public IWombatDriver GetSpotMeasurementDriver()
        {
            return this;
        }

        /// <summary>
        /// Callers are expected to check GetSupportedPortableDevices, which is always empty, before
        /// calling this.
        /// </summary>
        public IWombatPortableDriver GetPortableDriver()
        {
            throw new NotSupportedException("This driver does not support Portable devices");
        }

        public bool IsOdometerSupported()
        {
            return false;
        }

        public void ConnectForCalibration()
        {
            _service.enableSpotCalibration();
        }

        public void DisconnectCalibration()
        {
            _service.disableSpotCalibration();
        }

        public void CancelCurrentCalibration()
        {
            _service.abortSpotCalibration();
        }

        /// <summary>
        /// Auto-connection can run far longer than an ordinary call. The timeout is raised to
        /// 300000 only for this call, and the finally block restores the saved value even when
        /// connecting throws.
        /// </summary>
        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            var originalTimeout = _service.Timeout;
            try
            {
                _service.Timeout = 300000;
                _service.createSpotDeviceAutoConnection(instrumentType.ToString());
            }
            finally
            {
                _service.Timeout = originalTimeout;
            }
        }

        /// <summary>
        /// Recreating a connection needs stored connection preferences for the type. Both failure
        /// paths throw ConnectionFailedException with the same message key. Only the path where
        /// recreating throws attaches the service exception as the inner exception.
        /// </summary>
        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            if (_service.isConnectionPreferencesAvailable(instrumentType.ToString()))
            {
                try
                {
                    _service.recreateSpotDeviceConnection(instrumentType.ToString());
                }
                catch (Exception e)
                {
                    Log.Error(string.Format("Failed to recreate spot device connection [{0}]", e.Message));
                    throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE", e);
                }
            }
            else
            {
                Log.Error(string.Format(
                    "User attempted to recreate a known connection for a device [{0}] that they had no connection settings for",
                    instrumentType));
                throw new ConnectionFailedException("INSTRUMENT_ERROR_DRIVER_CREATE_CONNECTION_FAILURE");
            }
        }

        public bool IsConnected()
        {
            return _service.isSpotDeviceConnected();
        }

        public void DestroyConnection()
        {
            _service.destroySpotDeviceConnection();
        }

        /// <summary>
        /// Diagnostics must be enabled before the service lists or runs its tests. The Select chain
        /// is lazy, but AddRange enumerates it inside the try, so every test runs in list order
        /// before disableDiagnostics runs in the finally. If any test throws, diagnostics are still
        /// disabled, the exception propagates, and the caller gets no list.
        /// </summary>
        public List<IDiagnosticResult> RunDiagnostics()
        {
            _service.enableDiagnostics();

            var diagnostics = new List<IDiagnosticResult>();
            try
            {
                var testNames = _service.getSupportedDiagnosticTestNames();
                diagnostics.AddRange(
                    testNames.Select((diagName) => new {diagName, result = _service.doDiagnosticTest(diagName)})
                        .Select((a) => new DiagnosticResult(a.diagName, a.result)));
            }
            finally
            {
                _service.disableDiagnostics();
            }

            return diagnostics;
        }

        public bool IsDiagnosticsSupported()
        {
            // Reports support only when the service says so and also lists at least one test,
            // because RunDiagnostics would otherwise return an empty list. The test names are read
            // here without enabling diagnostics first.
            return _service.isDiagnosticsSupported() && _service.getSupportedDiagnosticTestNames().Length != 0;
        }

        public InstrumentOdometers GetOdometers()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The outcome arrives through exactly one event: CalibrateSuccess, CalibrateFail or
        /// CalibrateException. A user-activated device raises NotImplementedException, and the
        /// outer catch turns it into CalibrateException. If no connection exists, calibrationPassed
        /// stays false and the caller gets CalibrateFail. The same happens for a calibration type
        /// outside the three handled cases, and in both of those cases the wait timer does not
        /// start.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType eCalibrationType)
        {
            try
            {
                var activationType = GetCalibrationActivationType();
                if (activationType == EInstrumentActivationType.User)
                {
                    throw new NotImplementedException("Tried to initiate software calibration on a user calibration device");
                }

                var calibrationPassed = false;
                var originalTimeout = _service.Timeout;
                // A calibration waits on the physical instrument, so the ordinary timeout is
                // replaced for the call's duration. The finally block restores the saved value.
                _service.Timeout = -1;
                var calibrationCompleted = false;
                try
                {
                    if (_service.isConnectionCreated())
                    {
                        _service.enableSpotCalibration();

                        switch (eCalibrationType)
                        {
                            case ECalibrationType.White:
                                // The flag is set before the service call, so the wait timer still
                                // starts when the calibration call itself throws.
                                calibrationCompleted = true;
                                calibrationPassed = _service.performWhiteSpotCalibration();
                                break;
                            case ECalibrationType.Black:
                                calibrationCompleted = true;
                                calibrationPassed = _service.performBlackSpotCalibration();
                                break;
                            case ECalibrationType.Gray: //aka Transmission white aka Transmission gray
                                calibrationCompleted = true;
                                calibrationPassed = _service.performGraySpotCalibration();
                                break;
                        }

                        _service.disableSpotCalibration();
                    }
                }
                catch (System.Net.WebException we)
                {
                    // Only a timeout aborts the calibration on the service and disables
                    // calibration mode. Other exceptions skip both calls and go straight to the
                    // error event.
                    if (we.Status == System.Net.WebExceptionStatus.Timeout)
                    {
                        _service.abortSpotCalibration();
                        _service.disableSpotCalibration();
                    }
                    LastInstrumentError = we;
                    CalibrateException(eCalibrationType, we);
                    // The return skips CalibrateSuccess and CalibrateFail, so the caller gets only
                    // the error event. The finally block still starts the timer and restores the
                    // timeout.
                    return;
                }
                catch (Exception e)
                {
                    LastInstrumentError = e;
                    CalibrateException(eCalibrationType, e);
                    return;
                }
                finally
                {
                    if (calibrationCompleted)
                    {
                        StartWaitForNextCalibrationTimer(eCalibrationType);
                    }

                    _service.Timeout = originalTimeout;
                }

                if (calibrationPassed)
                {
                    CalibrateSuccess(eCalibrationType);
                }
                else
                {
                    CalibrateFail(eCalibrationType);
                }
            }
            catch (Exception e)
            {
                CalibrateException(eCalibrationType, e);
            }
        }

        /// <summary>
        /// Mirrors PerformSpotCalibration but is for devices whose calibration the user triggers.
        /// Direct-activated devices return at once and raise no event. Unlike the perform variant,
        /// a caught exception is only stored in LastInstrumentError and then reported as
        /// CalibrateFail, because calibrationPassed stays false. CalibrateException is raised only
        /// when the activation type query or an event handler throws.
        /// </summary>
        public void PollForCalibration(ECalibrationType eCalibrationType)
        {
            try
            {
                var activationType = GetCalibrationActivationType();
                if (activationType == EInstrumentActivationType.Direct)
                {
                    return;
                }

                var calibrationPassed = false;
                var originalTimeout = _service.Timeout;
                _service.Timeout = -1;
                bool calibrationCompleted = false;
                try
                {
                    if (_service.isConnectionCreated())
                    {
                        _service.enableSpotCalibration();

                        switch (eCalibrationType)
                        {
                            case ECalibrationType.White:
                                calibrationCompleted = true;
                                calibrationPassed = _service.performWhiteSpotCalibration();
                                break;
                            case ECalibrationType.Black:
                                calibrationCompleted = true;
                                calibrationPassed = _service.performBlackSpotCalibration();
                                break;
                            case ECalibrationType.Gray: //aka Transmission white aka Transmission gray
                                calibrationCompleted = true;
                                calibrationPassed = _service.performGraySpotCalibration();
                                break;
                        }

                        _service.disableSpotCalibration();
                    }
                }
                catch (System.Net.WebException we)
                {
                    if (we.Status == System.Net.WebExceptionStatus.Timeout)
                    {
                        _service.abortSpotCalibration();
                        _service.disableSpotCalibration();
                    }
                    LastInstrumentError = we;
                }
                catch (Exception e)
                {
                    LastInstrumentError = e;
                }
                finally
                {
                    if (calibrationCompleted)
                    {
                        StartWaitForNextCalibrationTimer(eCalibrationType);
                    }
                }

                // Restored after the try rather than in the finally. The inner catches swallow
                // every exception, so this line is still reached on the error paths.
                _service.Timeout = originalTimeout;

                if (calibrationPassed)
                {
                    CalibrateSuccess(eCalibrationType);
                }
                else
                {
                    CalibrateFail(eCalibrationType);
                }
            }
            catch (Exception e)
            {
                CalibrateException(eCalibrationType, e);
            }
        }

        public event CalibrationError CalibrateException;

        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        /// <summary>
        /// Always throws; IsVerifyInstrumentCalibrationSupported returns false, so callers should
        /// not reach this.
        /// </summary>
        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify Calibration is not supported for WebService devices");
        }

        public event VerifyComplete VerifyComplete;

        /// <summary>
        /// Asks the service separately for each of the three calibration types; any other value is
        /// reported as unsupported.
        /// </summary>
        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            switch (calibrationType)
            {
                case ECalibrationType.White:
                    return _service.isWhiteSpotCalibrationSupported();
                case ECalibrationType.Black:
                    return _service.isBlackSpotCalibrationSupported();
                case ECalibrationType.Gray:
                    return _service.isGraySpotCalibrationSupported();
            }

            return false;
        }

        /// <summary>
        /// Brackets the query with enable and disable, for callers that have not entered
        /// calibration mode. IsCalibrationRequiredAlreadyConnected skips the bracket, for callers
        /// that have already enabled it.
        /// </summary>
        public bool IsCalibrationRequired()
        {
            _service.enableSpotCalibration();
            var calibrationRequired = _service.isCalibrationRequired();
            _service.disableSpotCalibration();

            return calibrationRequired;
        }
        
        public bool IsCalibrationRequiredAlreadyConnected()
        {
            return _service.isCalibrationRequired();
        }

        /// <summary>
        /// Converts the service's answer into an activation type. The calibration methods compare
        /// the result with User and Direct to decide whether software should start the calibration.
        /// </summary>
        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return InstrumentActivationTypeFactory.CreateActivationType(_service.getCalibrationActivationType());
        }

        public event CalibrationComplete CalibrateSuccess;
        public event CalibrationComplete CalibrateFail;

        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return InstrumentActivationTypeFactory.CreateActivationType(_service.getMeasurementActivationType());
        }

        public void ConnectForMeasurement()
        {
            _service.enableSpotMeasurement();
        }

        public void DisconnectMeasurement()
        {
            _service.disableSpotMeasurement();
        }

        public void CancelCurrentMeasurement()
        {
            _service.abortSpotMeasurement();
        }

        /// <summary>
        /// Software-triggered measurement, so user-activated devices are rejected and that
        /// rejection reaches MeasurementError. A user cancellation is reported as
        /// MeasurementSuccess with null, so subscribers must treat a null measurement as cancelled.
        /// Any other failure is rethrown to the outer catch and becomes MeasurementError. That
        /// includes a failure in the XML conversion or in a success handler.
        /// </summary>
        public void PerformMeasurement()
        {
            try
            {
                var activationType = GetMeasurementActivationType();
                if (activationType == EInstrumentActivationType.User)
                {
                    throw new NotImplementedException("Tried to initiate software measurement on a user measurement device");
                }

                var originalTimeout = _service.Timeout;
                try
                {
                    _service.Timeout = -1;
                    var measurementXml = _service.performSpotMeasurement();
                    MeasurementSuccess(_measurementConverter.ToMeasurement(measurementXml));

                }
                catch (Exception e)
                {
                    if (WasMeasurementCancelled(e))
                    {
                        MeasurementSuccess(null);
                        return;
                    }

                    throw;
                }
                finally
                {
                    _service.Timeout = originalTimeout;
                }
            }
            catch (Exception e)
            {
                MeasurementError(e);
            }
        }

        /// <summary>
        /// Counterpart for user-activated devices: the service call blocks until the user triggers
        /// the instrument. Errors are raised directly from the inner catch instead of being
        /// rethrown, but they reach the same MeasurementError event.
        /// </summary>
        public void PollForMeasurement()
        {
            try
            {
                var activationType = GetMeasurementActivationType();

                if (activationType == EInstrumentActivationType.Direct)
                {
                    // Return so that the next call will do the measurement
                    return;
                }

                var originalTimeout = _service.Timeout;
                try
                {
                    _service.Timeout = -1;
                    var measurementXml = _service.performSpotMeasurement();
                    MeasurementSuccess(_measurementConverter.ToMeasurement(measurementXml));
                }
                catch (Exception e)
                {
                    if (WasMeasurementCancelled(e))
                    {
                        MeasurementSuccess(null);
                        return;
                    }

                    MeasurementError(e);
                }
                finally
                {
                    _service.Timeout = originalTimeout;
                }

            }
            catch (Exception e)
            {
                MeasurementError(e);
            }
        }

        /// <summary>
        /// Performs no activation type check and has no outer catch. Cancellation and errors are
        /// mapped the same way as in PerformMeasurement, and the saved timeout is restored in the
        /// finally.
        /// </summary>
        public void PerformMeasurementWithTextureVerify()
        {
            var originalTimeout = _service.Timeout;
            try
            {
                _service.Timeout = -1;
                var measurementXml = _service.performSpotMeasurementWithTextureVerify();
                MeasurementSuccess(_measurementConverter.ToMeasurement(measurementXml));
            }
            catch (Exception e)
            {
                if (WasMeasurementCancelled(e))
                {
                    MeasurementSuccess(null);
                    return;
                }
                MeasurementError(e);
            }
            finally
            {
                _service.Timeout = originalTimeout;
            }
        }

        public event MeasurementSuccess MeasurementSuccess;

        public event MeasurementError MeasurementError;

        public event Action MeasurementCancelled;

        public void ConnectForInstrumentInformation()
        {
            _service.enableInstrumentConnectionInformation();
        }

        public void DisconnectInstrumentInformation()
        {
            _service.disableInstrumentConnectionInformation();
        }

        public string GetSerialNumber()
        {
            return _service.getInstrumentSerialNumber();
        }

        public string GetFirmwareVersion()
        {
            return _service.getInstrumentFirmwareVersion();
        }

        public string GetModelNumber()
        {
            return _service.getSpotDeviceInstrumentModel();
        }

        /// <summary>
        /// Opens instrument connection information around the single read. The values pass through
        /// unchanged.
        /// </summary>
        public double[] GetCalibrationPlaqueValues()
        {
            _service.enableInstrumentConnectionInformation();
            var originalXYZ = _service.getCalibrationPlaqueValues();
            _service.disableInstrumentConnectionInformation();

            return originalXYZ;
        }

        /// <summary>
        /// Measurement mode is enabled around reading the plaque data. The finally disables it even
        /// when parsing fails. The service returns XML whose root has an XYZ_Lab element. Each Data
        /// child inside it carries a Type attribute: X, Y, Z, L*, a* or b*. The code picks the
        /// child for each Type with First, which throws InvalidOperationException if a type is
        /// absent. A missing XYZ_Lab element causes a NullReferenceException instead.
        /// </summary>
        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            _service.enableSpotMeasurement();
            try
            {
                var xmlString = _service.getCalibrationPlaqueDataAsMeasurement();
                var doc = System.Xml.Linq.XDocument.Parse(xmlString);
                // Elements is lazy, so each of the six lookups below walks the Data children
                // again.
                var xElements = doc.Root.Element("XYZ_Lab").Elements("Data");
                var x = xElements.Where((e) => (string) e.Attribute("Type") == "X").First();
                var y = xElements.Where((e) => (string) e.Attribute("Type") == "Y").First();
                var z = xElements.Where((e) => (string) e.Attribute("Type") == "Z").First();
                var l = xElements.Where((e) => (string) e.Attribute("Type") == "L*").First();
                var a = xElements.Where((e) => (string) e.Attribute("Type") == "a*").First();
                var b = xElements.Where((e) => (string) e.Attribute("Type") == "b*").First();

                // Values are read with DoubleValueEnglish and grouped in order: three for XYZ,
                // then three for Lab.
                var xyz = new XYZ(x.DoubleValueEnglish(), y.DoubleValueEnglish(), z.DoubleValueEnglish());
                var lab = new Lab(l.DoubleValueEnglish(), a.DoubleValueEnglish(), b.DoubleValueEnglish());
                return new XYZLAB(xyz, lab);
            }
            finally
            {
                _service.disableSpotMeasurement();
            }
        }

        public string[] GetCalibrationWavelengths()
        {
            return _service.getCalibrationWavelengths();
        }

        public bool IsChangeSpotSizeSupported()
        {
            return _service.isSmallMeasurementSpotSizeSupported();
        }

        public void SetSmallSpotSize()
        {
            _service.useSmallMeasurementSpotSize();
        }

        public void SetLargeSpotSize()
        {
            _service.useDefaultMeasurementSpotSize();
        }

        /// <summary>
        /// Any answer other than small is reported as Large.
        /// </summary>
        public ESpotSize GetCurrentSpotSize()
        {
            return _service.isInstrumentUsingSmallMeasurementSpotSize() ? ESpotSize.Small : ESpotSize.Large;
        }

        public bool IsInstrumentInNormalPosition()
        {
            return _service.isInstrumentPositionNormal();
        }

        /// <summary>
        /// The instrument behind this service has no background lights to control, so both calls do
        /// nothing.
        /// </summary>
        public void EnableBackgroundLights()
        {
            // do nothing
        }

        public void DisableBackgroundLights()
        {
            // do nothing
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

        /// <summary>
        /// Starts the wait timer only after a White calibration and only when verification is
        /// unsupported. Here verification is never supported, so every White calibration that
        /// reached the service call starts the timer. Failures are logged as warnings so that the
        /// timer cannot change the calibration outcome the caller sees.
        /// </summary>
        private void StartWaitForNextCalibrationTimer(ECalibrationType eCalibrationType)
        {
            try
            {
                var isCalibrationVerification = IsVerifyInstrumentCalibrationSupported();
                if (eCalibrationType == ECalibrationType.White && !isCalibrationVerification)
                {
                    _calibrationWaitTimer.StartWaitTimer();
                }
            }
            catch (Exception e)
            {
                Log.Warn(string.Format("Exception [{0}] while starting wait timer following a calibration", e.Message));
            }
        }

        /// <summary>
        /// Matches the whole message exactly and is case-sensitive. Any other wording counts as a
        /// normal error, not a cancellation.
        /// </summary>
        private static bool WasMeasurementCancelled(Exception e)
        {
            return e.Message.Equals("Measurement operation was interrupted by user.");
        }

        /// <summary>
        /// Transforms are not supported: the query returns false, the lists are empty, there is no
        /// active transform, setting one fails, and the cache calls do nothing.
        /// </summary>
        public bool IsTransformSupported()
        {
            return false;
        }

        public IEnumerable<string> GetSupportedTransformations()
        {
            return new List<string>();
        }

        public string GetActiveTransform()
        {
            return null;
        }

        public bool SetActiveTransform(string transformName)
        {
            return false;
        }

        public void CacheAndThenTurnOffTransform()
        {            
        }

        public void TurnTransformBackOnFromCache()
        {
        }
    }
}
