/*
 * Holds one instrument reading: its spectral curves, its colorimetric values (Lab, XYZ, gloss,
 * texture, display color), data identifying the device, and optional images. All properties are
 * set once, by the constructor, and have private setters. Equality and hashing use the same chosen
 * subset of fields, and HexColor is computed lazily from Color and then cached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using ColorLibWrapper.ColorSpace;
using SoldaTix.ProductOptions;
using ColorTranslator = System.Drawing.ColorTranslator;

namespace InstrumentDrivers.Measurement
{
    public class InstrumentMeasurement : IMeasurement
    {
        /// <summary>
        /// This field may hold null. The Gloss property substitutes a new GlossValue(0,0) on each
        /// read, so callers of Gloss never see null.
        /// </summary>
        private readonly GlossValue _gloss;
        /// <summary>
        /// Filled on the first read of HexColor. Color is set only by the constructor, so the
        /// cached text stays in step with Color.
        /// </summary>
        private string _hexColor;

        public IList<ISpectralCurve> SpectralCurves { get; private set; }
        public DateTime DateOfMeasurement { get; private set; }

        public GlossValue Gloss => _gloss ?? new GlossValue(0,0);

        public float TextureDE { get; private set; }
        public EIllumObs IlluminantObserver { get; private set; }
        public Lab Lab { get; private set; }
        public XYZ Xyz { get; private set; }
        public string InstrumentType { get; private set; }
        public string SerialNumber { get; private set; }
        public string CalPlaqueSerialNumber { get; private set; }
        public string BootVersion { get; private set; }
        public string SoftwareVersion { get; private set; }
        public bool IsFromPortable { get; private set; }
        public byte[] SampleImage { get; private set; }
        public byte[] ColorAccurateImage { get; private set; }
        public Color Color { get; private set; }

        public string ReadableDateTime
        {
            // The "g" pattern is the short date plus short time of the current culture, so the
            // text varies with the locale.
            get { return DateOfMeasurement.ToString("g"); }
        }

        /// <summary>
        /// ColorTranslator.ToHtml gives, for example, "#FF0080" for an unnamed color with R=255,
        /// G=0, B=128.
        /// </summary>
        public string HexColor => _hexColor ?? (_hexColor = ColorTranslator.ToHtml(Color));

        /// <summary>
        /// Stores every argument exactly as given. gloss may be null, the images default to null,
        /// and isFromPortable defaults to false.
        /// </summary>
        public InstrumentMeasurement(IList<ISpectralCurve> spectralCurves, DateTime dateOfMeasurement, GlossValue gloss, float textureDE, Lab lab, XYZ xyz, string instrumentType, string serialNumber, string cAlPlaqueSerialNumber, string bootVersion, string softwareVersion, EIllumObs illumObs, Color color, bool isFromPortable = false, byte[] sampleImage = null, byte[] colorAccurateImage = null)
        {
            IlluminantObserver = illumObs;
            SpectralCurves = spectralCurves;
            DateOfMeasurement = dateOfMeasurement;
            _gloss = gloss;
            IsFromPortable = isFromPortable;
            SampleImage = sampleImage;
            TextureDE = textureDE;
            Lab = lab;
            Xyz = xyz;
            InstrumentType = instrumentType;
            SerialNumber = serialNumber;
            CalPlaqueSerialNumber = cAlPlaqueSerialNumber;
            BootVersion = bootVersion;
            SoftwareVersion = softwareVersion;
            Color = color;
            ColorAccurateImage = colorAccurateImage;
        }

        /// <summary>
        /// Leaves every property at its default, for use by derived types.
        /// </summary>
        protected InstrumentMeasurement()
        {
            
        }

        public override string ToString()
        {
            return string.Format("SpectralCurves: {0}, DateOfMeasurement: {1}, Gloss: {2}, TextureDE: {3}, Lab: {4}, Xyz: {5}, InstrumentType: {6}, SerialNumber: {7}, CalPlaqueSerialNumber: {8}, BootVersion: {9}, SoftwareVersion: {10}, Illuminant/Observer: {11}", SpectralCurves, DateOfMeasurement, GetGlossValue(), TextureDE, Lab, Xyz, InstrumentType, SerialNumber, CalPlaqueSerialNumber, BootVersion, SoftwareVersion, IlluminantObserver);
        }

	    private double GetGlossValue() {
	        // Because Gloss substitutes a zero GlossValue, a null gloss reports that substitute's
	        // value here.
	        return Gloss != null ? Gloss.Value : 0;
	    }

	    /// <summary>
	    /// IsFromPortable, Color and both images are not compared. SpectralCurves is compared
	    /// through object.Equals, so for a list type that does not override Equals, only the same
	    /// list instance matches.
	    /// </summary>
	    public bool Equals(InstrumentMeasurement other) {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.SpectralCurves, SpectralCurves) && other.DateOfMeasurement.Equals(DateOfMeasurement) && Equals(other.Gloss, Gloss) && other.TextureDE.Equals(TextureDE) && Equals(other.Lab, Lab) && Equals(other.Xyz, Xyz) && Equals(other.InstrumentType, InstrumentType) && Equals(other.SerialNumber, SerialNumber) && Equals(other.CalPlaqueSerialNumber, CalPlaqueSerialNumber) && Equals(other.BootVersion, BootVersion) && Equals(other.SoftwareVersion, SoftwareVersion) && other.IlluminantObserver == IlluminantObserver;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // This check requires the exact type, so an instance of a derived class never equals a
            // base instance. That keeps the comparison symmetric.
            if (obj.GetType() != typeof (InstrumentMeasurement)) return false;
            return Equals((InstrumentMeasurement) obj);
        }

        /// <summary>
        /// Combines the same fields that Equals compares, so equal instances hash alike. Each step
        /// multiplies by 397 and XORs in the next field's hash; for example, with a current result
        /// of 1, the next step gives 397 ^ h. The unchecked block lets the multiplication wrap on
        /// overflow instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyFieldInGetHashCode
            // ReSharper disable CompareOfFloatsByEqualityOperator
            unchecked
            {
                int result = (SpectralCurves != null ? SpectralCurves.GetHashCode() : 0);
                result = (result*397) ^ DateOfMeasurement.GetHashCode();
                result = (result*397) ^ (Gloss != null ? Gloss.GetHashCode() : 0);
                result = (result*397) ^ TextureDE.GetHashCode();
                result = (result*397) ^ (Lab != null ? Lab.GetHashCode() : 0);
                result = (result*397) ^ (Xyz != null ? Xyz.GetHashCode() : 0);
                result = (result*397) ^ (InstrumentType != null ? InstrumentType.GetHashCode() : 0);
                result = (result*397) ^ (SerialNumber != null ? SerialNumber.GetHashCode() : 0);
                result = (result*397) ^ (CalPlaqueSerialNumber != null ? CalPlaqueSerialNumber.GetHashCode() : 0);
                result = (result*397) ^ (BootVersion != null ? BootVersion.GetHashCode() : 0);
                result = (result*397) ^ (SoftwareVersion != null ? SoftwareVersion.GetHashCode() : 0);
                result = (result*397) ^ IlluminantObserver.GetHashCode();
                return result;
            }
            // ReSharper restore CompareOfFloatsByEqualityOperator
            // ReSharper restore NonReadonlyFieldInGetHashCode
        }
    }
}
