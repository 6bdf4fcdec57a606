/*
 * Client-side SOAP proxy for the instrument driver service. Each method sends one document/literal
 * request through SoapHttpClientProtocol.Invoke and blocks the calling thread until the reply
 * arrives or the timeout expires. Invoke returns an object array whose element 0 is the return
 * value, which is cast to the declared type. The operations cover the spot connection,
 * diagnostics, calibration, measurement, instrument information and spot size. The proxy holds
 * only its Url and transport settings, and all instrument state lives in the service.
 * DiagnosticResultDTO is the one structured reply.
 */
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace InstrumentDrivers.InstrumentDriverService
{
    /// <summary>
    /// Factory signature that gives code a way to build a proxy rather than an instance of one.
    /// </summary>
    public delegate IInstrumentDriverManagerWebService CreateWebServiceDelegate();

    /// <summary>
    /// Client proxy of the local instrument driver web service (document/literal SOAP), with the
    /// operations ServiceDriver calls.
    /// </summary>
    [WebServiceBinding(Name = "IInstrumentDriverManagerWebServiceSoapBinding", Namespace = Ns)]
    public class IInstrumentDriverManagerWebService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Used as the request, response and type namespace. Elements are matched by name and
        /// namespace, so it must equal the namespace the service uses.
        /// </summary>
        private const string Ns = "http://webservice.instrumentdrivers/";

        /// <summary>
        /// The endpoint is read from application settings once, at construction. Url can be
        /// reassigned afterwards to target another endpoint.
        /// </summary>
        public IInstrumentDriverManagerWebService()
        {
            Url = Properties.Settings.Default.InstrumentDrivers_InstrumentDriverService_IInstrumentDriverManagerWebService;
        }

        /// <summary>
        /// Invoke looks up this method's SOAP metadata by the name string, so the string must equal
        /// the C# method name, and renaming one without the other breaks the call. The reply
        /// element is named "return"; without the XmlElement attribute the serializer would expect
        /// isConnectionCreatedResult.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isConnectionCreated()
        {
            // The argument array is empty because the operation takes no parameters, but the reply
            // array still carries the result at index 0.
            return (bool)(Invoke("isConnectionCreated", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void enableSpotCalibration()
        {
            // Void operations discard Invoke's result. A fault from the service is still thrown
            // from here as a SoapException.
            Invoke("enableSpotCalibration", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void disableSpotCalibration()
        {
            Invoke("disableSpotCalibration", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void abortSpotCalibration()
        {
            Invoke("abortSpotCalibration", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void createSpotDeviceAutoConnection(string instrumentType)
        {
            // The instrument type is sent as text. In a wrapped request the parameter name becomes
            // the element name, so renaming instrumentType changes what the service receives.
            Invoke("createSpotDeviceAutoConnection", new object[] { instrumentType });
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isConnectionPreferencesAvailable(string instrumentType)
        {
            // Uses the same single-string argument as createSpotDeviceAutoConnection, with the
            // bool answer in element 0.
            return (bool)(Invoke("isConnectionPreferencesAvailable", new object[] { instrumentType })[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void recreateSpotDeviceConnection(string instrumentType)
        {
            Invoke("recreateSpotDeviceConnection", new object[] { instrumentType });
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isSpotDeviceConnected()
        {
            return (bool)(Invoke("isSpotDeviceConnected", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void destroySpotDeviceConnection()
        {
            Invoke("destroySpotDeviceConnection", new object[0]);
        }

        /// <summary>
        /// Paired with disableDiagnostics below.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void enableDiagnostics()
        {
            Invoke("enableDiagnostics", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void disableDiagnostics()
        {
            Invoke("disableDiagnostics", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isDiagnosticsSupported()
        {
            return (bool)(Invoke("isDiagnosticsSupported", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public string[] getSupportedDiagnosticTestNames()
        {
            // Lists diagnostic test names as strings, the kind of value doDiagnosticTest takes as
            // its argument.
            return (string[])(Invoke("getSupportedDiagnosticTestNames", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public DiagnosticResultDTO doDiagnosticTest(string diagnosticName)
        {
            // The reply is deserialized into DiagnosticResultDTO by its XmlType namespace, and
            // each call runs one named test.
            return (DiagnosticResultDTO)(Invoke("doDiagnosticTest", new object[] { diagnosticName })[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isCalibrationRequired()
        {
            return (bool)(Invoke("isCalibrationRequired", new object[0])[0]);
        }

        /// <summary>
        /// Support is queried separately for white, black and gray calibration, and each query is
        /// its own round trip.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isWhiteSpotCalibrationSupported()
        {
            return (bool)(Invoke("isWhiteSpotCalibrationSupported", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isBlackSpotCalibrationSupported()
        {
            return (bool)(Invoke("isBlackSpotCalibrationSupported", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isGraySpotCalibrationSupported()
        {
            return (bool)(Invoke("isGraySpotCalibrationSupported", new object[0])[0]);
        }

        /// <summary>
        /// Each perform call returns its outcome as a bool in the reply, unlike the void enable,
        /// disable and abort calls.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool performWhiteSpotCalibration()
        {
            return (bool)(Invoke("performWhiteSpotCalibration", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool performBlackSpotCalibration()
        {
            return (bool)(Invoke("performBlackSpotCalibration", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool performGraySpotCalibration()
        {
            return (bool)(Invoke("performGraySpotCalibration", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public string getCalibrationActivationType()
        {
            // The activation type arrives as a plain string. Converting it to an enum is up to the
            // caller, so an unexpected value has to be handled there.
            return (string)(Invoke("getCalibrationActivationType", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public string getMeasurementActivationType()
        {
            return (string)(Invoke("getMeasurementActivationType", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void enableSpotMeasurement()
        {
            Invoke("enableSpotMeasurement", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void disableSpotMeasurement()
        {
            Invoke("disableSpotMeasurement", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void abortSpotMeasurement()
        {
            Invoke("abortSpotMeasurement", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public string performSpotMeasurement()
        {
            // The measurement comes back as a single string in a format the service defines, and
            // the caller parses it.
            return (string)(Invoke("performSpotMeasurement", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public string performSpotMeasurementWithTextureVerify()
        {
            // Same reply shape as performSpotMeasurement, a measurement as one string.
            return (string)(Invoke("performSpotMeasurementWithTextureVerify", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void enableInstrumentConnectionInformation()
        {
            Invoke("enableInstrumentConnectionInformation", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void disableInstrumentConnectionInformation()
        {
            Invoke("disableInstrumentConnectionInformation", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public string getInstrumentSerialNumber()
        {
            return (string)(Invoke("getInstrumentSerialNumber", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public string getInstrumentFirmwareVersion()
        {
            return (string)(Invoke("getInstrumentFirmwareVersion", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public string getSpotDeviceInstrumentModel()
        {
            return (string)(Invoke("getSpotDeviceInstrumentModel", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public double[] getCalibrationPlaqueValues()
        {
            // The plaque values are returned as a double array taken from element 0.
            return (double[])(Invoke("getCalibrationPlaqueValues", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public string getCalibrationPlaqueDataAsMeasurement()
        {
            // Plaque data in measurement form, returned as a string like the measurement calls.
            return (string)(Invoke("getCalibrationPlaqueDataAsMeasurement", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public string[] getCalibrationWavelengths()
        {
            return (string[])(Invoke("getCalibrationWavelengths", new object[0])[0]);
        }

        /// <summary>
        /// Spot size is handled as small versus default. The two use calls switch between them, and
        /// isInstrumentUsingSmallMeasurementSpotSize reads back which one is set.
        /// </summary>
        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isSmallMeasurementSpotSizeSupported()
        {
            return (bool)(Invoke("isSmallMeasurementSpotSizeSupported", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void useSmallMeasurementSpotSize()
        {
            Invoke("useSmallMeasurementSpotSize", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void useDefaultMeasurementSpotSize()
        {
            Invoke("useDefaultMeasurementSpotSize", new object[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isInstrumentUsingSmallMeasurementSpotSize()
        {
            return (bool)(Invoke("isInstrumentUsingSmallMeasurementSpotSize", new object[0])[0]);
        }

        [SoapDocumentMethod("", RequestNamespace = Ns, ResponseNamespace = Ns, Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("return")]
        public bool isInstrumentPositionNormal()
        {
            return (bool)(Invoke("isInstrumentPositionNormal", new object[0])[0]);
        }
    }

    /// <summary>
    /// Result of one diagnostic test: pass flag and the test's readings as text.
    /// </summary>
    [XmlType(Namespace = "http://webservice.instrumentdrivers/")]
    public class DiagnosticResultDTO
    {
        /// <summary>
        /// Unqualified form writes and reads the element without the namespace, so a
        /// namespace-qualified element from the service would not bind to this field.
        /// </summary>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool testPassed;

        /// <summary>
        /// XmlSerializer pairs this flag with testPassed by name, and it is never itself sent. When
        /// the reply lacks testPassed, this stays false and testPassed keeps its default false, so
        /// a missing result reads as a failure unless this flag is checked.
        /// </summary>
        [XmlIgnore]
        public bool testPassedSpecified;

        /// <summary>
        /// XmlElement on an array means each string is its own repeated extendedData element, with
        /// no wrapping element around them.
        /// </summary>
        [XmlElement("extendedData", Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = true)]
        public string[] extendedData;
    }

    /// <summary>
    /// Result type of the service's calibration step image operation.
    /// </summary>
    [XmlType(Namespace = "http://webservice.instrumentdrivers/")]
    public class CalibrationStepImageDTO
    {
    }
}
