/*
 * Simulates a colour instrument for both spot and portable use, serving measurements that
 * ISpectralReader reads from files instead of from hardware. Each curve is converted to XYZ,
 * CIELab and RGB through IColorLib under D50_2 and wrapped in an InstrumentMeasurement with fixed
 * serial, firmware and model strings. Connection state is two flags: CreateConnection sets the
 * created flag, the Connect methods set the connected flag after checking that a file path is
 * available, and the disconnect methods clear it. Calibration succeeds at once by raising
 * CalibrateSuccess, and PerformMeasurement delivers each spot measurement synchronously through
 * MeasurementSuccess.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Ci6x;
using InstrumentDrivers.Measurement;
using SoldaTix;
using SoldaTix.ProductOptions;

namespace InstrumentDrivers.Virtual
{
    public class VirtualDriver : IWombatDriver, IWombatPortableDriver, ISupportedDriver
    {
        /// <summary>
        /// Should match the geometry given to the reader. It decides the reported device types, the
        /// model string, gloss support and which file paths the connect checks ask for.
        /// </summary>
        private EGeometry _geometry;
        /// <summary>
        /// Set by CreateConnection and cleared by DestroyConnection, independently of _isConnected.
        /// </summary>
        private bool _isConnectionCreated;
        private bool _isConnected;

        private readonly IColorLib _colorLib;
        private readonly ISpectralReader _spectralReader;
        private readonly IVirtualInstrumentUtility _instrumentUtility;

        public VirtualDriver(EGeometry geometry) : this(geometry, new ColorLib(), new SpectralReader(geometry), new VirtualInstrumentUtility())
        {
        }

        public VirtualDriver(EGeometry geometry, IColorLib colorLib, ISpectralReader spectralReader, IVirtualInstrumentUtility instrumentUtility)
        {
            _geometry = geometry;
            _colorLib = colorLib;
            _spectralReader = spectralReader;
            _instrumentUtility = instrumentUtility;
        }

        /// <summary>
        /// Always null, since nothing in this driver records an error.
        /// </summary>
        public Exception LastInstrumentError
        {
            get { return null;}
        }

        /// <summary>
        /// The device type follows the geometry: 0/45 reports Virtual, sphere reports VirtualSP and
        /// anything else gives an empty list. The portable list below uses the same mapping, and
        /// GetModelNumber returns the matching strings.
        /// </summary>
        public IEnumerable<InstrumentType> GetSupportedSpotDevices()
        {
            switch (_geometry)
            {
                case EGeometry.Geometry045:
                    return new List<InstrumentType> { InstrumentType.Virtual };
                case EGeometry.GeometrySphereIncluded:
                    return new List<InstrumentType> { InstrumentType.VirtualSP };
                default:
                    return new List<InstrumentType>();
            }
        }

        public IEnumerable<InstrumentType> GetSupportedPortableDevices()
        {
            switch (_geometry)
            {
                case EGeometry.Geometry045:
                    return new List<InstrumentType> { InstrumentType.Virtual };
                case EGeometry.GeometrySphereIncluded:
                    return new List<InstrumentType> { InstrumentType.VirtualSP };
                default:
                    return new List<InstrumentType>();
            }
        }

        /// <summary>
        /// The same instance serves as both spot and portable driver, so the connection flags and
        /// the reader, including its last gloss, are shared between both roles.
        /// </summary>
        public IWombatDriver GetSpotMeasurementDriver()
        {
            return this;
        }

        public IWombatPortableDriver GetPortableDriver()
        {
            return this;
        }

        public bool IsConnectionCreated()
        {
            return _isConnectionCreated;
        }

        public void CreateAutoConnection(InstrumentType instrumentType)
        {
            CreateConnection(instrumentType);
        }

        public void CreateLastKnownConnectionFor(InstrumentType instrumentType)
        {
            CreateConnection(instrumentType);
        }

        public void DisconnectPortable()
        {
            this.Disconnect();
        }

        /// <summary>
        /// Counts by building every stored measurement, colour conversions included, so it costs as
        /// much as a full retrieval.
        /// </summary>
        public int GetNumberOfStoredMeasurements()
        {
            return RetrieveStoredMeasurements().Count();
        }

        /// <summary>
        /// Asks the reader for portable curves 0, 1, 2 and so on until it returns null, so a
        /// portable file of N lines gives N measurements, each stamped with the current time. The
        /// gloss is fetched right after its curve, because the reader overwrites it on every sphere
        /// parse.
        /// </summary>
        public IEnumerable<IMeasurement> RetrieveStoredMeasurements()
        {
            var measurements = new List<IMeasurement>();

            int curveIndex = 0;
            var currentCurve = _spectralReader.GetPortableSpectralCurve(curveIndex++);

            while (currentCurve != null)
            {
                List<ISpectralCurve> spectralCurves = new List<ISpectralCurve>();
                spectralCurves.Add(currentCurve);

                var xyz = CalculateXyz(currentCurve);
                var gloss = _spectralReader.GetLastGlossValue();
                var color = new InstrumentMeasurement(spectralCurves, DateTime.Now, gloss, 0f, CalculateLab(GetRepresentativeSpectralCurve(spectralCurves)),
                    xyz, GetModelNumber(), GetSerialNumber(), "0000", "BootVersion", GetFirmwareVersion(),
                    EIllumObs.D50_2, CalculateRGB(xyz), true, null, null);
                measurements.Add(color);

                currentCurve = _spectralReader.GetPortableSpectralCurve(curveIndex++);
            }

            return measurements;
        }

        /// <summary>
        /// sampleIndex is 1-based, so 1 maps to element 0. Values outside 1 to count make ElementAt
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public IMeasurement RetrieveStoredMeasurement(int sampleIndex)
        {
            return RetrieveStoredMeasurements().ElementAt(sampleIndex - 1);
        }

        /// <summary>
        /// A fixed cap of 50, independent of how many lines the portable file holds.
        /// </summary>
        public int MaximumSamplesToRetrieve
        {
            get { return 50; }
        }

        /// <summary>
        /// Numbers samples from 1 in file order and copies only the colour and date from each
        /// measurement.
        /// </summary>
        public IEnumerable<IStoredSample> RetrievedStoredSamples(int maxNumberValues = 4000)
        {
            var storedSamples = new List<IStoredSample>();
            var measurements = RetrieveStoredMeasurements();

            int index = 1;
            foreach (var measurement in measurements)
            {
                var sample = new StoredSample { Color = measurement.Color, DateOfMeasurement = measurement.DateOfMeasurement, SampleIndex = index++ };
                storedSamples.Add(sample);
            }

            return storedSamples;
        }

        /// <summary>
        /// Indexes here are zero-based and the range is inclusive. With start 2 and end 3, elements
        /// 0 and 1 are skipped, elements 2 and 3 become samples with SampleIndex 2 and 3, and the
        /// loop stops at element 4.
        /// </summary>
        public IEnumerable<IStoredSample> RetrievedStoredSamplesRanged(int startSampleIndex, int endSampleIndex)
        {
            var storedSamples = new List<IStoredSample>();
            var measurements = RetrieveStoredMeasurements();

            int index = 0;

            foreach (var measurement in measurements)
            {
                // index advances through the skipped elements until it reaches startSampleIndex;
                // after that it advances through SampleIndex = index++.
                if (index < startSampleIndex)
                {
                    ++index;
                    continue;
                }
                else if (index > endSampleIndex)
                {
                    break;
                }

                var sample = new StoredSample { Color = measurement.Color, DateOfMeasurement = measurement.DateOfMeasurement, SampleIndex = index++ };
                storedSamples.Add(sample);
            }

            return storedSamples;
        }

        /// <summary>
        /// Throws when the utility returns an empty spot file path, and the message shows both the
        /// spot and portable paths. Otherwise it marks the connection as created without touching
        /// _isConnected.
        /// </summary>
        private void CreateConnection(InstrumentType instrumentType)
        {
            if (_instrumentUtility.VirtualMeasurementsFile(_geometry) == "")
            {
                throw new ApplicationException(
                    string.Format("There is no available measurement data for the virtual instrument.  The file [{0}] or Portable file [{1}] must be present to make a virtual instrument connection.",
                        _instrumentUtility.VirtualMeasurementsFile(_geometry), _instrumentUtility.VirtualPortableMeasurementsFile(_geometry)));
            }

            _isConnectionCreated = true;
        }

        /// <summary>
        /// Throws when the utility returns an empty spot file path, before any caller sets
        /// _isConnected.
        /// </summary>
        private void VerifyVirtualFilesExist()
        {
            if (_instrumentUtility.VirtualMeasurementsFile(_geometry) == "")
            {
                throw new ApplicationException(
                    string.Format("There is no available measurement data for the virtual instrument.  The file [{0}] must be present to make a virtual instrument connection.", _instrumentUtility.VirtualMeasurementsFile(_geometry)));
            }
        }

        /// <summary>
        /// Portable counterpart of the check above, used only by ConnectPortable.
        /// </summary>
        private void VerifyVirtualPortableFilesExist()
        {
            if (_instrumentUtility.VirtualPortableMeasurementsFile(_geometry) == "")
            {
                throw new ApplicationException(
                    string.Format("There is no available portable measurement data for the virtual instrument.  The file [{0}] must be present to make a virtual instrument connection.", _instrumentUtility.VirtualPortableMeasurementsFile(_geometry)));
            }
        }

        public bool IsConnected()
        {
            return _isConnected;
        }

        public void DestroyConnection()
        {
            _isConnectionCreated = false;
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
            throw new NotSupportedException("Odometers are not supported for Virtual devices");
        }

        public bool IsOdometerSupported()
        {
            return false;
        }

        public void ConnectForCalibration()
        {
            Connect();
        }

        /// <summary>
        /// Shared by the measurement, calibration and instrument-information connect calls, so all
        /// three need the spot file path. Only ConnectPortable checks the portable path instead.
        /// </summary>
        private void Connect()
        {
            VerifyVirtualFilesExist();
            _isConnected = true;
        }

        private void Disconnect()
        {
            _isConnected = false;
        }

        public void ConnectPortable()
        {
            VerifyVirtualPortableFilesExist();
            _isConnected = true;
        }

        public void DisconnectCalibration()
        {
            Disconnect();
        }

        public void CancelCurrentCalibration()
        {
            // No-Op
        }

        /// <summary>
        /// No calibration takes place: CalibrateSuccess is raised at once on the calling thread
        /// with the requested type, whatever IsCalibrationSupported says about that type.
        /// </summary>
        public void PerformSpotCalibration(ECalibrationType calibrationType)
        {
            CalibrateSuccess(calibrationType);
            return;
        }

        public void PollForCalibration(ECalibrationType calibrationType)
        {
            // No-Op (never interrupted)
        }

        /// <summary>
        /// Only white calibration is reported as supported.
        /// </summary>
        public bool IsCalibrationSupported(ECalibrationType calibrationType)
        {
            switch (calibrationType)
            {
                case ECalibrationType.White:
                    return true;
                default:
                    return false;
            }
        }

        public bool IsCalibrationRequired()
        {
            return false;
        }

        public bool IsCalibrationRequiredAlreadyConnected()
        {
            return false;
        }

        public EInstrumentActivationType GetCalibrationActivationType()
        {
            return EInstrumentActivationType.Direct;
        }

        public event CalibrationComplete CalibrateSuccess;
        public event CalibrationComplete CalibrateFail;
        public event CalibrationError CalibrateException;

        public bool IsVerifyInstrumentCalibrationSupported()
        {
            return false;
        }

        /// <summary>
        /// Always throws, and IsVerifyInstrumentCalibrationSupported reports false to match.
        /// </summary>
        public void VerifyCalibration()
        {
            throw new ApplicationException("Verify Calibration is not supported for Virtual devices");
        }

        public event VerifyComplete VerifyComplete;

        public EInstrumentActivationType GetMeasurementActivationType()
        {
            return EInstrumentActivationType.Direct;
        }

        public void ConnectForMeasurement()
        {
            Connect();
        }

        public void DisconnectMeasurement()
        {
            Disconnect();
        }

        public void CancelCurrentMeasurement()
        {
        }

        /// <summary>
        /// Reads the next line of the spot file, cycling through it, computes XYZ and Lab from the
        /// first curve, and raises MeasurementSuccess before returning. The gloss is read after the
        /// curve so that it belongs to this line.
        /// </summary>
        public void PerformMeasurement()
        {
            IList<ISpectralCurve> spectralCurves = GetSpectralCurvesFromVirtualDirectory();

            var xyz = CalculateXyz(GetRepresentativeSpectralCurve(spectralCurves));
            var gloss = _spectralReader.GetLastGlossValue();

            MeasurementSuccess(new InstrumentMeasurement(spectralCurves, DateTime.Now, gloss, 0f, CalculateLab(GetRepresentativeSpectralCurve(spectralCurves)),
                xyz, GetModelNumber(), GetSerialNumber(), "0000", "BootVersion", GetFirmwareVersion(),
                EIllumObs.D50_2, CalculateRGB(xyz), false, null, null));
        }

        public void PollForMeasurement()
        {
            // No-Op (never interrupted)
        }

        /// <summary>
        /// Measurements built here hold exactly one curve, so the first curve supplies the colour
        /// values.
        /// </summary>
        private static ISpectralCurve GetRepresentativeSpectralCurve(IList<ISpectralCurve> spectralCurves)
        {
            return spectralCurves[0];
        }

        /// <summary>
        /// Converts the already computed XYZ rather than the curve, so the RGB stays consistent
        /// with the XYZ stored in the measurement.
        /// </summary>
        private Color CalculateRGB(XYZ xyz)
        {
            return _colorLib.XYZtoRGB(xyz);
        }

        private XYZ CalculateXyz(ISpectralCurve spectralCurve)
        {
            return _colorLib.ReflToXYZ(spectralCurve.Reflectance, EIllumObs.D50_2);
        }

        private Lab CalculateLab(ISpectralCurve spectralCurve)
        {
            return _colorLib.ReflToCIELab(spectralCurve.Reflectance, EIllumObs.D50_2);
        }

        /// <summary>
        /// Wraps a single curve in a list because InstrumentMeasurement and
        /// GetRepresentativeSpectralCurve take a list of curves.
        /// </summary>
        private IList<ISpectralCurve> GetSpectralCurvesFromVirtualDirectory()
        {
            return new List<ISpectralCurve> { _spectralReader.GetNextSpectralCurve() };
        }

        public void PerformMeasurementWithTextureVerify()
        {
            throw new ApplicationException("This aint supported");
        }

        public event MeasurementSuccess MeasurementSuccess;
        public event MeasurementError MeasurementError;
        public event Action MeasurementCancelled;

        public void ConnectForInstrumentInformation()
        {
            Connect();
        }

        public void DisconnectInstrumentInformation()
        {
            Disconnect();
        }

        public string GetSerialNumber()
        {
            return "1234";
        }

        public string GetFirmwareVersion()
        {
            return "v051112";
        }

        /// <summary>
        /// Returns the same strings as the device types from GetSupportedSpotDevices for the same
        /// geometry.
        /// </summary>
        public string GetModelNumber()
        {
            if (_geometry == EGeometry.Geometry045)
            {
                return "Virtual";
            }

            if (_geometry == EGeometry.GeometrySphereIncluded)
            {
                return "VirtualSP";
            }

            return "Unknown";
        }

        /// <summary>
        /// Thirty-one values, one for each wavelength from GetCalibrationWavelengths, covering 400
        /// to 700 nm in 10 nm steps like the reader's curves.
        /// </summary>
        public double[] GetCalibrationPlaqueValues()
        {
            return new double[]
            {
                95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95, 95
            };
        }

        public XYZLAB GetCalibrationPlaqueXYZLAB()
        {
            return new XYZLAB(81.9000, 86.9400, 92.1500, 94.7100, -1.0200, 0.7800);
        }

        public string[] GetCalibrationWavelengths()
        {
            return new[] { "400", "410", "420", "430", "440", "450", "460", "470", "480", "490", "500", "510", "520", "530", "540", "550", "560", "570", "580", "590", "600", "610", "620", "630", "640", "650", "660", "670", "680", "690", "700" };
        }

        public bool IsChangeSpotSizeSupported()
        {
            return false;
        }

        public void SetSmallSpotSize()
        {
        }

        public void SetLargeSpotSize()
        {
        }

        public ESpotSize GetCurrentSpotSize()
        {
            return ESpotSize.Large;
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

        /// <summary>
        /// True only for sphere geometry, the only case in which the reader parses a gloss field.
        /// </summary>
        public bool IsGlossSuppliedWithMeasurement()
        {
            return _geometry == EGeometry.GeometrySphereIncluded;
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

        #region Transformation
        /// <summary>
        /// Transforms are not offered: there are no transform names and no active transform, and
        /// setting one always reports failure.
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
            // Do Nothing
        }

        public void TurnTransformBackOnFromCache()
        {
            // Do Nothing
        }

        #endregion
    }
}
