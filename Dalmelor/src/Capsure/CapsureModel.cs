/*
 * Reads the latest measurements from a CxF XML file under the common application data folder and
 * exposes them as CapsureMeasurement objects. Reading HasMeasurements parses the file anew,
 * replaces the list that CapsureMeasurements returns, and reports whether parsing succeeded, so
 * that list is null until the property has been read once. Parsing collects match entries from an
 * embedded custom document, joins each to its color object and fandeck by id, and converts its Lab
 * values to an RGB hex string.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ColorLibWrapper;
using ColorLibWrapper.ColorSpace;
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using Dalmelor.PaletteSearch;

namespace Dalmelor.Capsure
{
    public class CapsureModel : ICapsureModel
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(CapsureModel));

        private readonly ISettingsWrapper _settingsWrapper;
        private readonly IDatabases _linkedColorCollections;
        private readonly String _capsureMeasurementsFilename;
        /// <summary>
        /// Replaced on every ReadMeasurementsCxF call; null before the first.
        /// </summary>
        private System.Collections.Generic.List<CapsureMeasurement> _measurementList;
        private readonly ColorLib _colorLib;
        private readonly FileUtils _fileUtils;

        public CapsureModel(ISettingsWrapper settingsWrapper, IDatabases linkedColorCollections)
        {
            _settingsWrapper = settingsWrapper;
            _linkedColorCollections = linkedColorCollections;
            _colorLib = new ColorLib();
            _fileUtils = new FileUtils();
            _capsureMeasurementsFilename = string.Format(@"{0}\X-Rite\CAPSURE Sync\LastMeasurements.cxf", _fileUtils.CommonAppDataPath);
        }

        public Boolean CxFFileInUse
        {
            get { return _fileUtils.FileInUse(_capsureMeasurementsFilename); }
        }

        /// <summary>
        /// Not a cached value: each read re-parses the file and rebuilds the list.
        /// </summary>
        public Boolean HasMeasurements
        {
            get { return ReadMeasurementsCxF(); }
        }

        public System.Collections.Generic.List<CapsureMeasurement> CapsureMeasurements
        {
            get { return _measurementList; }
        }

        private Boolean ReadMeasurementsCxF()
        {
            try
            {
                // A new list is made before parsing starts; a file with no Match elements leaves
                // it empty, yet the method still returns true.
                _measurementList = new System.Collections.Generic.List<CapsureMeasurement>();

                var docCxF = XDocument.Parse(File.ReadAllText(_capsureMeasurementsFilename));
                XNamespace ns = "http://colorexchangeformat.com/CxF3-core";

                // The first node of the first CustomResources element is parsed as a document of
                // its own with its default namespace declaration removed, so the Fandecks and
                // Matches lookups below can use unqualified names.
                var docBeta = XDocument.Parse(docCxF.Root.Elements(ns + "CustomResources").First().FirstNode.ToString().Replace("xmlns=\"http://colorexchangeformat.com/CxF-RM200-Matches-1.0\"", ""));
                var fandeckCxF = docBeta.Root.Element("Fandecks").Elements("Fandeck");
                var capsureMeasurementsCxF = docBeta.Root.Element("Matches").Elements("Match");
                _measurementList.AddRange(from match in capsureMeasurementsCxF
                                          let id = match.Element("Color").GetAttributeValue("ObjectId")
                                          let fandeckId = match.Element("Color").GetAttributeValue("FandeckId")
                                          let date = match.GetChildValue("Date")
                                          let text = match.GetChildValue("Text")
                                          let audio = match.Element("Audio")
                                          select new CapsureMeasurement
                                          {
                                              Id = id,
                                              FandeckId = fandeckId,
                                              MeasureDate = GetDateTimeFromString(date),
                                              DisplayedDate = GetFormattedDate(date),
                                              TextTag = text,
                                              AudioFile = audio != null ? audio.GetAttributeValue("Source") : ""
                                          });
                // Color objects sit in the core namespace of the outer document, not in the
                // embedded one, so they are looked up there and joined to each match by Id.
                var colorCxF = docCxF.Root.Elements(ns + "Resources").Elements(ns + "ObjectCollection").Elements(ns + "Object");

                foreach (var meas in _measurementList)
                {
                    var currentMeas = meas;
                    // A match whose ObjectId or FandeckId finds no element keeps null names and
                    // Lab values and an empty fandeck Guid.
                    var colorEle = colorCxF.Where(c => ((String)c.Attribute("Id")) == currentMeas.Id).FirstOrDefault();
                    var fandeckEle = fandeckCxF.Where(c => ((String)c.Attribute("Id")) == currentMeas.FandeckId).FirstOrDefault();
                    if (fandeckEle != null)
                    {
                        meas.FandeckName = fandeckEle.GetChildValue("Name");
                        meas.FandeckGuid = GetFandeckGuid(fandeckEle);
                    }
                    if (colorEle != null)
                    {
                        meas.ColorName = colorEle.GetAttributeValue("Name");
                        meas.CreationDate = colorEle.GetChildValue(ns + "CreationDate");
                        var cieCxF = colorEle.Elements(ns + "ColorValues").Elements(ns + "ColorCIELab").FirstOrDefault();
                        if (cieCxF != null)
                        {
                            meas.L = cieCxF.GetChildValue(ns + "L");
                            meas.A = cieCxF.GetChildValue(ns + "A");
                            meas.B = cieCxF.GetChildValue(ns + "B");

                            // Lab is converted to XYZ under D65 with the 10 degree observer, then
                            // to RGB, and written as two hex digits per channel, so channels 255,
                            // 128 and 0 give #FF8000.
                            var lab = new Lab(meas.L.ToDouble(), meas.A.ToDouble(), meas.B.ToDouble());
                            var rgb = _colorLib.XYZtoRGB(_colorLib.LabToXYZ(lab, EIllumObs.D65_10));
                            meas.ARGB = string.Format("#{0:X2}{1:X2}{2:X2}", rgb.R, rgb.G, rgb.B);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, from a missing file to absent elements or an unparsable date, is
                // logged and reported as false rather than thrown.
                Log.Error("Can't read CAPSURE CxF", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns Guid.Empty when the fandeck has no GUID attribute; a malformed value throws and
        /// fails the whole read.
        /// </summary>
        private static Guid GetFandeckGuid(XElement fandeckEle)
        {
            var guidAttr = fandeckEle.Attribute("GUID");
            return null == guidAttr ? Guid.Empty : new Guid(guidAttr.Value);
        }

        /// <summary>
        /// Drops the last character of the date, parses the rest with the given pattern, and
        /// renders it as month/day/two-digit year with a 12-hour time and the current culture's
        /// AM/PM designator; an empty string makes Substring throw, which fails the whole read.
        /// </summary>
        private static String GetFormattedDate(String date)
        {
            date = date.Substring(0, date.Count() - 1);
            var dtfi = new DateTimeFormatInfo
            {
                ShortDatePattern = "yyyy-MM-ddThh:mm:ss"
            };
            var dt = DateTime.Parse(date, dtfi);
            return String.Format("{0:MM/dd/yy hh:mm:ss tt}", dt);
        }

        /// <summary>
        /// Same trimming and parsing as GetFormattedDate, but returns the DateTime itself for
        /// MeasureDate.
        /// </summary>
        private static DateTime GetDateTimeFromString(String date)
        {
            date = date.Substring(0, date.Count() - 1);
            var dtfi = new DateTimeFormatInfo
            {
                ShortDatePattern = "yyyy-MM-ddThh:mm:ss"
            };
            return DateTime.Parse(date, dtfi);
        }

        /// <summary>
        /// The folder that holds the measurements file read above.
        /// </summary>
        public String CapsureAppDataPath
        {
            get
            {
                return string.Format(@"{0}\X-Rite\CAPSURE Sync", _fileUtils.CommonAppDataPath);
            }
        }

        /// <summary>
        /// True only when the search option is not FormulaOnly and at least one linked color
        /// collection exists.
        /// </summary>
        public bool IsFindCloseColorsAvailable()
        {
            return (_settingsWrapper.FormulaSearchOption != EFormulaSearchOptions.FormulaOnly && HasAtleastOneLinkedColorCollection());
        }

        private bool HasAtleastOneLinkedColorCollection()
        {
            // A null collection list counts as none.
            return (_linkedColorCollections.ColorCollections != null && _linkedColorCollections.ColorCollections.Count > 0);
        }
    }
}
