/*
 * Describes a set of measurement conditions: geometry, illuminant and observer, illuminant method,
 * spectral start wavelength and increment, and the instrument model and serial number.
 */
using ColorLibWrapper.ColorSpace;


namespace EvreRo.Cxf3
{
    public class Cxf3ColorSpecification
    {
        public EGeometry Geometry { get; private set; }
        public EIllumObs IlluminantObserver { get; private set; }
        public string IlluminantMethod { get; private set; }
        public short StartWavelength { get; private set; }
        public short WavelengthIncrement { get; private set; }
        public string InstrumentModel { get; private set; }
        /// <summary>
        /// This is the only property that can change after construction; it and the instrument
        /// model default to an empty string when omitted.
        /// </summary>
        public string SerialNumber { get; set; }

        public Cxf3ColorSpecification(EGeometry geometry, EIllumObs illumObs,
            short startWavelength, short wavelengthIncrement,
            string illuminantMethod, string instrumentModel = "", string serialNumber = "")
        {
            IlluminantMethod = illuminantMethod;

            Geometry = geometry;
            IlluminantObserver = illumObs;
            StartWavelength = startWavelength;
            WavelengthIncrement = wavelengthIncrement;
            InstrumentModel = instrumentModel;
            SerialNumber = serialNumber;
        }
    }
}
