/*
 * Turns an XML measurement document into an InstrumentMeasurement. ToMeasurement reads, in order,
 * the root's Spectral curves, an optional Gloss reading, a Texture_DE value, an optional XYZ_Lab
 * block and the Information block's instrument details. When the SpectralWriter has recording
 * active, the parsed curves and gloss are handed to it before the remaining sections are read. XYZ
 * values become an RGB Color through a ColorLib instance owned by the converter, and
 * GetIlluminantObserver maps the illuminant/observer text to an enum.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml.Linq;
using InstrumentDrivers.Measurement;
using SoldaTix.Utility;
using ColorLibWrapper;
using SoldaTix.ProductOptions;
using InstrumentDrivers.Virtual;

namespace InstrumentDrivers
{
    public class XMLToMeasurementConverter
    {
        private readonly SpectralWriter _spectralWriter;
        private readonly ColorLib _colorLib;

        /// <summary>
        /// The parameterless form builds its own SpectralWriter; the other overload takes a writer
        /// created elsewhere.
        /// </summary>
        public XMLToMeasurementConverter()
            : this(new SpectralWriter())
        {
        }

        /// <summary>
        /// Each converter creates its own ColorLib, which CalculateRGB uses for every conversion.
        /// </summary>
        public XMLToMeasurementConverter(SpectralWriter spectralWriter)
        {
            _spectralWriter = spectralWriter;
            _colorLib = new ColorLib();
        }

        /// <summary>
        /// Malformed XML makes XDocument.Parse throw, a missing XYZ_Lab entry makes First throw,
        /// and an unknown illuminant throws ApplicationException, so a failure never yields a
        /// partial measurement.
        /// </summary>
        public virtual InstrumentMeasurement ToMeasurement(String xmlStr)
        {
            var im = XDocument.Parse(xmlStr);
            if( im.Root == null ) { throw new NullReferenceException("Document doesn't contain a root element. Invalid measurement data"); }

            // For each Spectral element under the root, every child element becomes one
            // SpectralValue, kept in document order. The wavelength is read from the child's name
            // after "R" via StringUtils.After and ToInt, and the value from its text via
            // ToFloatEnglish. The curve type comes from the Type attribute through
            // SpectralCurve.SpectralTypeFromString.
            var allSpectrals = from spectralElement in im.Root.Elements("Spectral")
                               select
                                   new
                                   {
                                       spectralElement,
                                       Type = spectralElement.GetAttributeValue("Type")
                                   } into A
                               select new
                               {
                                   A.spectralElement,
                                   spectralValues = (from waveNode in A.spectralElement.Elements()
                                                     select new
                                                     {
                                                         waveNode,
                                                         waveLength = StringUtils.ToInt(StringUtils.After(waveNode.Name.ToString(), "R"))
                                                     } into B
                                                     select new
                                                     {
                                                         B,
                                                         waveValue = StringUtils.ToFloatEnglish(B.waveNode.Value)
                                                     } into C
                                                     select new SpectralValue(C.B.waveLength, C.waveValue)).Cast<ISpectralValue>().ToList()
                               } into A
                               select new SpectralCurve(SpectralCurve.SpectralTypeFromString(A.spectralElement.GetAttributeValue("Type")), A.spectralValues);

            // The query is deferred until this ToList, which runs it once so the writer and the
            // measurement get the same curve objects instead of re-parsing on each enumeration.
            var spectralCurves = allSpectrals.Cast<ISpectralCurve>().ToList();

            #region Gloss Reading
            
            var gloss = im.Root.Element("Gloss");
            GlossValue g = null;

            // Gloss is optional; without it g stays null and is passed as null to both the writer
            // and the measurement.
            if( gloss != null ) 
            {
                var gloss_Angle = StringUtils.ToFloatEnglish(gloss.GetAttributeValue("Angle"));
                var gloss_Value = StringUtils.ToFloatEnglish(gloss.Value);
                g = new GlossValue(gloss_Angle, gloss_Value);
            }    
    
            // Recording happens before DE, XYZ/Lab and Information are read, so data is written
            // even when a later section makes this method throw.
            if (_spectralWriter.RecordDataActive)
            {
                _spectralWriter.WriteSpectralData(spectralCurves, g);
            }

            #endregion
            #region DE Reading

            var de = StringUtils.ToFloatEnglish(im.Root.GetChildValue("Texture_DE"));

            #endregion
            #region XYZ and Lab Reading

            var xyz_Lab = im.Root.Element("XYZ_Lab");
            // The illuminant/observer is resolved only when XYZ_Lab is present; otherwise it keeps
            // the enum default.
            var illum = default(ColorLibWrapper.ColorSpace.EIllumObs);
            ColorLibWrapper.ColorSpace.Lab lab = null;
            ColorLibWrapper.ColorSpace.XYZ xyz = null;
            
            var color = Color.Empty;

            if( xyz_Lab != null )
            {
                illum = GetIlluminantObserver(xyz_Lab.GetAttributeValue("IlluminantObserver"));
                // Each component is the first Data element whose Type attribute equals the label
                // exactly. The string cast yields null for a Data element without Type, so that
                // element never matches. Duplicates after the first are ignored, and a missing
                // label makes First throw InvalidOperationException.
                var xyz_X = xyz_Lab.Elements("Data").Where(d => (String) d.Attribute("Type") == "X").First().FloatValueEnglish();
                var xyz_Y = xyz_Lab.Elements("Data").Where(d => (String) d.Attribute("Type") == "Y").First().FloatValueEnglish();
                var xyz_Z = xyz_Lab.Elements("Data").Where(d => (String) d.Attribute("Type") == "Z").First().FloatValueEnglish();
                var xyz_L = xyz_Lab.Elements("Data").Where(d => (String) d.Attribute("Type") == "L*").First().FloatValueEnglish();
                var xyz_A = xyz_Lab.Elements("Data").Where(d => (String) d.Attribute("Type") == "a*").First().FloatValueEnglish();
                var xyz_B = xyz_Lab.Elements("Data").Where(d => (String) d.Attribute("Type") == "b*").First().FloatValueEnglish();
                xyz = new ColorLibWrapper.ColorSpace.XYZ(xyz_X, xyz_Y, xyz_Z);
                lab = new ColorLibWrapper.ColorSpace.Lab(xyz_L, xyz_A, xyz_B);

                // RGB is derived only from XYZ; without an XYZ_Lab block, color stays Color.Empty
                // and lab and xyz stay null.
                color = CalculateRGB(xyz);
            }

            #endregion
            #region Information Reading

            var info = im.Root.Element("Information");

            #endregion

            #region SerialNumber Change
            string spec_type  = info.GetChildValue("InstrumentType");
            string serialNum  = info.GetChildValue("SerialNumber");   
            string platenum   = info.GetChildValue("CalPlaqueSerialNum");
            string bootVer    = info.GetChildValue("BOOTVersion");
            string softwareVer    = info.GetChildValue("SoftwareVersion");
            #endregion SerialNumber Change
            
            // The curve list is copied into a new List, so changes to the measurement's list don't
            // reach the list given to the writer; the time stamp is default(DateTime), that is
            // DateTime.MinValue.
            var measurement = new InstrumentMeasurement(new List<ISpectralCurve>(spectralCurves), default(DateTime), g, de, lab, xyz, spec_type , serialNum , platenum , bootVer, softwareVer, illum, color, false, null, null);

            return measurement;
        }

        private Color CalculateRGB(ColorLibWrapper.ColorSpace.XYZ xyz)
        {
            return _colorLib.XYZtoRGB(xyz);
        }
        
        /// <summary>
        /// Matches the text exactly and case-sensitively in Illuminant/Observer form. For example
        /// "D65/10" gives D65_10, while "d65/10", an unlisted pair such as "D55/2", or null all
        /// fall to default and throw ApplicationException.
        /// </summary>
        public static ColorLibWrapper.ColorSpace.EIllumObs GetIlluminantObserver(string illuminantString)
        {
            switch (illuminantString)
            {
                case "A/2":
                    return ColorLibWrapper.ColorSpace.EIllumObs.A2;
                case "A/10":
                    return ColorLibWrapper.ColorSpace.EIllumObs.A10;
                case "C/2":
                    return ColorLibWrapper.ColorSpace.EIllumObs.C2;
                case "C/10":
                    return ColorLibWrapper.ColorSpace.EIllumObs.C10;
                case "D50/2":
                    return ColorLibWrapper.ColorSpace.EIllumObs.D50_2;
                case "D50/10":
                    return ColorLibWrapper.ColorSpace.EIllumObs.D50_10;
                case "D65/2":
                    return ColorLibWrapper.ColorSpace.EIllumObs.D65_2;
                case "D65/10":
                    return ColorLibWrapper.ColorSpace.EIllumObs.D65_10;
                case "F2/2":
                    return ColorLibWrapper.ColorSpace.EIllumObs.F2_2;
                case "F2/10":
                    return ColorLibWrapper.ColorSpace.EIllumObs.F2_10;
                case "F7/2":
                    return ColorLibWrapper.ColorSpace.EIllumObs.F7_2;
                case "F7/10":
                    return ColorLibWrapper.ColorSpace.EIllumObs.F7_10;
                case "F11/2":
                    return ColorLibWrapper.ColorSpace.EIllumObs.F11_2;
                case "F11/10":
                    return ColorLibWrapper.ColorSpace.EIllumObs.F11_10;
                case "F12/2":
                    return ColorLibWrapper.ColorSpace.EIllumObs.F12_2;
                case "F12/10":
                    return ColorLibWrapper.ColorSpace.EIllumObs.F12_10;
                case "D75/2":
                    return ColorLibWrapper.ColorSpace.EIllumObs.D75_2;
                case "D75/10":
                    return ColorLibWrapper.ColorSpace.EIllumObs.D75_10;
                default:
                    throw new ApplicationException(string.Format("The Illuminant/Observer {0} is not supported by this software.", illuminantString));
            }
        }
    }
}
