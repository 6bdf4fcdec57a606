/*
 * Reads simulated instrument readings from comma-separated text files, one curve per line, and
 * turns each line into a spectral curve of 31 reflectances from 400 to 700 nm in 10 nm steps.
 * IVirtualInstrumentUtility picks the file paths by geometry. GetNextSpectralCurve walks the spot
 * file line by line across calls and wraps back to the start. GetPortableSpectralCurve fetches one
 * given line of the portable file and returns null past its end. Parsing a sphere-geometry line
 * also stores an optional gloss value that GetLastGlossValue hands back, so the gloss must be read
 * after the curve it belongs to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ColorLibWrapper;
using ColorSpace = ColorLibWrapper.ColorSpace;
using InstrumentDrivers.Measurement;
using SoldaTix.Utility;

namespace InstrumentDrivers.Virtual
{
    public class SpectralReader : ISpectralReader
    {
        /// <summary>
        /// Assigned only while parsing a sphere line: the 32nd field if there is one, otherwise
        /// null. A 0/45 reader never assigns it after construction, so it stays null.
        /// </summary>
        private SoldaTix.ProductOptions.GlossValue _gloss;
        private readonly ColorSpace.EGeometry _geometry;
        private readonly IVirtualInstrumentUtility _virtualInstrumentUtility;
        private int _nextCurveIndex;

        public SpectralReader(ColorSpace.EGeometry geometry) : this(geometry, new VirtualInstrumentUtility())
        {
        }

        public SpectralReader(ColorSpace.EGeometry geometry, IVirtualInstrumentUtility virtualInstrumentUtility)
        {
            _gloss = null;
            _geometry = geometry;
            _virtualInstrumentUtility = virtualInstrumentUtility;
        }

        public ISpectralCurve GetNextSpectralCurve()
        {
            string filename = _virtualInstrumentUtility.VirtualMeasurementsFile(_geometry);

            using (StreamReader sr = new StreamReader(filename))
            {
                int i = -1;
                string first = "";
                string current = "";
                string readValues = "";

                while (!sr.EndOfStream && i < _nextCurveIndex)
                {
                    current = sr.ReadLine();
                    i++;
                    if (i == 0)
                    {
                        first = current;
                    }
                }

                // Reaching the end of the file before the wanted index means wrapping to the first
                // line. An empty file leaves an empty string here, which the parsers reject in
                // their value-count check.
                if (i < _nextCurveIndex)
                {
                    _nextCurveIndex = 1;
                    readValues = first;
                }
                else
                {
                    _nextCurveIndex++;
                    readValues = current;
                }

                if (_geometry == ColorSpace.EGeometry.Geometry045)
                {
                    return Create045SpectralCurve(readValues, filename);
                }

                if (_geometry == ColorSpace.EGeometry.GeometrySphereIncluded)
                {
                    return CreateSPINSpectralCurve(readValues, filename);
                }

                return null;
            }
        }

        public SoldaTix.ProductOptions.GlossValue GetLastGlossValue()
        {
            return _gloss;
        }

        public ISpectralCurve GetPortableSpectralCurve(int index)
        {
            string filename = _virtualInstrumentUtility.VirtualPortableMeasurementsFile(_geometry);
            using (StreamReader sr = new StreamReader(filename))
            {
                int i = -1;
                string curve = "";
                ISpectralCurve current = null;

                while (!sr.EndOfStream && i < index)
                {
                    curve = sr.ReadLine();
                    i++;
                }
                if (i == index)
                {
                    if (_geometry == ColorSpace.EGeometry.Geometry045)
                    {
                        current = Create045SpectralCurve(curve, filename);
                    }
                    if (_geometry == ColorSpace.EGeometry.GeometrySphereIncluded)
                    {
                        current = CreateSPINSpectralCurve(curve, filename);
                    }
                }

                return current;
            }
        }

        /// <summary>
        /// Needs at least 31 fields. Fields 0 to 30 become reflectances at 400, 410 and so on up to
        /// 700. Field 31, if present, becomes the gloss with 60.0 as its first argument, and any
        /// further fields are ignored.
        /// </summary>
        private ISpectralCurve CreateSPINSpectralCurve(string commaDelimitedValues, string filename)
        {
            string[] refls = commaDelimitedValues.Split(new[] { ',' });

            if (refls.Length < 31)
            {
                throw new ApplicationException(
                    $"The sphere reflectance file {filename} should contain 31 reflectance values per line.");
            }

            List<InstrumentDrivers.Measurement.ISpectralValue> reflectances = new List<ISpectralValue>();
            int wl = 400;
            for (int i = 0; i < 31; ++i)
            {
                reflectances.Add(new SpectralValue(wl, StringUtils.ToFloatEnglish(refls[i])));
                wl += 10;
            }

            if (refls.Length > 31)
            {
                _gloss = new SoldaTix.ProductOptions.GlossValue(60.0f, StringUtils.ToFloatEnglish(refls[31]));
            }
            else
            {
                _gloss = null;
            }

            return new SpectralCurve(SpectralGeometry.Included, reflectances);
        }

        private static ISpectralCurve Create045SpectralCurve(string commaDelimitedValues, string filename)
        {
            return new SpectralCurve(SpectralGeometry.Zero45, CreateSpectralValueList(commaDelimitedValues, filename));
        }

        private static IList<ISpectralValue> CreateSpectralValueList(string commaDelimitedValues, string filename)
        {
            IList<ISpectralValue> spectralValues = new List<ISpectralValue>();

            string[] refls = commaDelimitedValues.Split(new[] { ',' });
            ValidateReflectances(refls, filename);

            int wl = 400;
            foreach (string reflectance in refls)
            {
                spectralValues.Add(new SpectralValue(wl, StringUtils.ToFloatEnglish(reflectance)));
                wl += 10;
            }

            return spectralValues;
        }

        /// <summary>
        /// A 0/45 line must have exactly 31 fields, so a trailing gloss field is rejected, as is a
        /// trailing comma, which Split turns into an extra empty field.
        /// </summary>
        private static void ValidateReflectances(string[] refls, string filename)
        {
            if (refls.Length != 31)
            {
                const string MSG = "The reflectance file {0} has an invalid number of reflectances.  31 reflectances are required, but this only has {1}";
                throw new ApplicationException(string.Format(MSG, filename, refls.Length));
            }
        }
    }
}
