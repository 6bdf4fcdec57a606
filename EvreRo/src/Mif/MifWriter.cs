/*
 * Writes a list of fandeck colours to a MIF file in a fixed layout: a file-info and customer
 * header, then a [STANDARD] section and a [MEASUREMENT] section for each colour. A single
 * geometry, taken from the first colour's NativeGeometry, drives the header ANGLE, every ANGL
 * token, the INST value and the reflectance requested from each colour. The constructor only
 * records its inputs. Write creates or overwrites the file and sets _writer, which the private
 * writers rely on, so they are only usable during Write. Each ANGL line carries 16-point
 * reflectance converted by ReflectanceConversion.Interpolate16To32AsFloat.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ColorLibWrapper;
using ColorSpace = ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.Fandeck;
using SoldaTix.Utility;

namespace EvreRo.Mif
{
    public class MifWriter
    {
        private readonly IList<FandeckColor> _fandeckColors;
        private StreamWriter _writer;
        /// <summary>
        /// With a null or empty colour list this stays at default(EGeometry), and the three string
        /// properties map from that value.
        /// </summary>
        private readonly ColorSpace.EGeometry _geometry;
        private readonly string _fileName;

        // First one always wins without Standard Format
        public MifWriter(string fileName, IList<FandeckColor> fandeckColors)
        {
            _fileName = fileName;
            _fandeckColors = fandeckColors;
            if (_fandeckColors != null && _fandeckColors.Count > 0)
            {
                _geometry = _fandeckColors[0].NativeGeometry;
            }
        }

        public void Write()
        {
            using (_writer = new StreamWriter(_fileName, false))
            {
                WriteHeader();
                // Colours are written in list order, each as a [STANDARD] entry.
                _fandeckColors.ToList().ForEach(WriteStandard);
            }
        }

        private void WriteStandard(FandeckColor fandeckColor)
        {
            _writer.WriteLine("[STANDARD]");
            _writer.WriteLine("CUST=1");
            // NAME holds the colour's Name and DESC its Number; MifReader reads these back into
            // Name and Description.
            _writer.WriteLine(string.Format("NAME={0}", fandeckColor.Name));
            _writer.WriteLine(string.Format("DESC={0}", fandeckColor.Number));
            _writer.WriteLine("[MEASUREMENT]");
            _writer.WriteLine("TIME=0");
            _writer.WriteLine("TYPE=S");
            _writer.WriteLine("APER=0");
            _writer.WriteLine("CAGE=0");
            _writer.WriteLine("AVGS=1");
            _writer.WriteLine("INST=" + InstrumentString);
            // Write rather than WriteLine keeps the angle token and the values on one line,
            // separated by one space, which is the layout MifColor.AddReflectance(string) splits
            // on.
            _writer.Write("ANGL=" + AngleString + " ");
            // The values are joined with single spaces, matching the separator the reader splits
            // on.
            var reflectance32 = ReflectanceConversion.Interpolate16To32AsFloat(fandeckColor.GetReflectances16(_geometry));
            _writer.WriteLine(
                ListUtils.ToSeparatedString(reflectance32.ToList(), ' ')
                );
        }

        private void WriteHeader()
        {
            _writer.WriteLine("[FILE INFO]");
            _writer.WriteLine("VERSION=Version 2000");
            _writer.WriteLine("TIME=0");
            // Header angle uses "InEx" where the per-measurement ANGL uses "In"; GeometryDataColor is written
            // as the sphere geometry.
            _writer.WriteLine(string.Format("ANGLE={0}", GeometryString));
            _writer.WriteLine("SOURCE=GARVERA");
            _writer.WriteLine("[CUSTOMER]");
            _writer.WriteLine("IDNT=1");
            _writer.WriteLine("COMP=GARVERA");
            _writer.WriteLine("ADD1=");
            _writer.WriteLine("ADD2=");
            _writer.WriteLine("CITY=");
            _writer.WriteLine("STAT=");
            _writer.WriteLine("ZIPC=");
            _writer.WriteLine("COUN=");
            _writer.WriteLine("PROV=");
            _writer.WriteLine("PHON=");
            _writer.WriteLine("FAXN=");
            _writer.WriteLine("EMAIL=");
        }

        private string GeometryString
        {
            get
            {
                switch (_geometry)
                {
                    case ColorSpace.EGeometry.Geometry045:
                        return "45";
                    case ColorSpace.EGeometry.GeometrySphereIncluded:
                        return "InEx";
                    case ColorSpace.EGeometry.GeometryDataColor:
                        return "InEx";
                    default:
                        return "";
                }
            }
        }
        /// <summary>
        /// Produces the per-measurement token: "45" or "In", the two tokens
        /// MifColor.GeometryForString accepts. Any other geometry gives "", so the line starts with
        /// "ANGL= ".
        /// </summary>
        private string AngleString
        {
            get
            {
                switch (_geometry)
                {
                    case ColorSpace.EGeometry.Geometry045:
                        return "45";
                    case ColorSpace.EGeometry.GeometrySphereIncluded:
                        return "In";
                    case ColorSpace.EGeometry.GeometryDataColor:
                        return "In";
                    default:
                        return "";
                }
            }
        }

        /// <summary>
        /// Both sphere geometries share the same instrument value. Any geometry outside the three
        /// listed gives an empty INST.
        /// </summary>
        private string InstrumentString
        {
            get
            {
                switch (_geometry)
                {
                    case ColorSpace.EGeometry.Geometry045:
                        return "968";
                    case ColorSpace.EGeometry.GeometrySphereIncluded:
                        return "SP68";
                    case ColorSpace.EGeometry.GeometryDataColor:
                        return "SP68";
                    default:
                        return "";
                }
            }
        }
    }
}
