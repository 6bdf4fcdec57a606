/*
 * Models one colour read from a MIF file: its name, description, tags, a raw geometry token and a
 * 31-point reflectance curve, plus a 16-point curve derived from it. MifReader passes each "ANGL"
 * measurement line to the internal AddReflectance(string). That method splits off the geometry
 * token, picks a decimal-separator culture from the values, parses them and stores them through
 * AddReflectance(angle, values). Assigning Reflectance31 is what refreshes Reflectance16, so the
 * two curves stay in step only when the setter is used. Geometry is parsed from the stored token
 * on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ColorLibWrapper;
using ColorSpace = ColorLibWrapper.ColorSpace;
using SoldaTix.Utility;

namespace EvreRo.Mif
{
    public class MifColor
    {
        /// <summary>
        /// Both tags are matched against Tags exactly, using string equality. They arrive from
        /// "TAGS=" lines in the measurement block.
        /// </summary>
        public const string SearchAndCorrectTag = "Use for Search & Correct";
        public const string NoLookupTag = "Do Not Use for Lookup";

        /// <summary>
        /// Raw token from an ANGL line, e.g. "In" from "ANGL=In 0.0100 ...". It stays unparsed
        /// until Geometry is read.
        /// </summary>
        private string _angle;
        /// <summary>
        /// Only written by UpdateRefl16, so it has no setter of its own.
        /// </summary>
        private float[] _refl16;
        private float[] _reflectance31;

        public string Name { get; set; }
        public bool IsStandard { get; set; }
        public bool IsMatch { get; set; }
        public string Description { get; set; }
        public IList<string> Tags { get; set; }

        public bool UseForSearchAndCorrect
        {
            // With an empty tag list, UseForSearchAndCorrect is false and UseForLookup is true.
            get { return Tags.Contains(SearchAndCorrectTag); }
        }
        public bool UseForLookup
        {
            get { return !Tags.Contains(NoLookupTag); }
        }


        public ColorSpace.EGeometry Geometry
        {
            get { return GeometryForString(_angle); }
        }

        public float[] Reflectance16
        {
            get { return _refl16; }
        }

        public float[] Reflectance31
        {
            get { return _reflectance31; }
            // A null value is accepted and gives an all-zero Reflectance16. Any length other than
            // 31 throws MifReaderException.
            set
            {
                _reflectance31 = value;
                if (_reflectance31 != null && _reflectance31.Length != 31)
                {
                    throw new MifReaderException("Expected 31 reflectance points");
                }
                UpdateRefl16();
            }
        }

        public MifColor()
        {
            Tags = new List<string>();
            IsStandard = false;
            IsMatch = false;
        }

        public void AddReflectance(string angle, float[] reflectance)
        {
            _angle = angle;
            Reflectance31 = reflectance;
        }

        private void UpdateRefl16()
        {
            // A fresh array is made on every update, so Reflectance16 is never null after the
            // first assignment of Reflectance31.
            _refl16 = new float[16];
            if (Reflectance31 != null && Reflectance31.Length == 31)
            {
                // Keeps every second point, from indices 0, 2, … 30. For example, _refl16[15]
                // comes from index 30, so both end points of the 31 survive.
                for (var i = 0; i < 16; i++)
                {
                    _refl16[i] = Reflectance31[i * 2];
                }
            }
        }

        /// <summary>
        /// Only the exact, case-sensitive tokens "In" and "45" are accepted. These are the tokens
        /// MifWriter.AngleString produces.
        /// </summary>
        private static ColorSpace.EGeometry GeometryForString(string mifGeometryStr)
        {
            if (mifGeometryStr.Equals("In")) return ColorSpace.EGeometry.GeometrySphereIncluded;
            if (mifGeometryStr.Equals("45")) return ColorSpace.EGeometry.Geometry045;
            throw new MifReaderException("Unexpected Geometry " + mifGeometryStr);
        }

        // ANGL=In 0.0100,0.0137,0.0189,0.0244,0.0298,0.0296,0.0258,0.0231,0.0246,0.0296,0.0341,0.0376,0.0406,0.0422,0.0418,0.0412,0.0420,0.0436,0.0468,0.0548,0.0700,0.0980,0.1387,0.1780,0.2030,0.2218,0.2340,0.2586,0.2816,0.3046,0.3296
        // ANGL=In 0.0100.0.0137.0.0189.0.0244.0.0298.0.0296.0.0258.0.0231.0.0246.0.0296.0.0341.0.0376.0.0406.0.0422.0.0418.0.0412.0.0420.0.0436.0.0468.0.0548.0.0700.0.0980.0.1387.0.1780.0.2030.0.2218.0.2340.0.2586.0.2816.0.3046.0.3296
        internal bool AddReflectance(string parseString)
        {
            // The geometry token is the text between "ANGL=" and the first space, and the values
            // are everything after that space. Returns false without changing the colour when
            // every parsed value is zero, and true once the values are stored.
            if (!parseString.StartsWith("ANGL")) throw new ArgumentException("Not a valid angle line");
            var geometry = StringUtils.Between(parseString, "ANGL=", " ");
            var valuesString = StringUtils.After(parseString, " ");

            //determine if comma separator file 
            var culture = DetermineCultureInfoOfFloatReflectanceString(valuesString, ' ');

            // The chosen culture is passed to the parser, so that a line such as "0,0100 0,0137"
            // is read with a comma decimal separator.
            var values = StringUtils.ToFloatArray(valuesString, ' ', culture);

            // Counts the zero entries and compares that count with the array length, so a single
            // non-zero value is enough to keep the line.
            if (values.Count(f => (f == 0.0f)) == values.Length)
            {
                return false; // We don't support all zeroes at this time
            }

            AddReflectance(geometry, values);
            return true;
        }

        /// <summary>
        /// Tokens are checked in order and the first one holding "." (en-US) or "," (fr-FR) decides
        /// the culture. Within a token "." is checked first, so "1.000,5" gives en-US. If no token
        /// has either character, e.g. "0 1 1", the machine's current culture is used.
        /// </summary>
        private static System.Globalization.CultureInfo DetermineCultureInfoOfFloatReflectanceString(string parseString, char valueSeparator)
        {
            var individualNumString = parseString.Split(new[] { valueSeparator });

            foreach (var individualNum in individualNumString)
            {
                if (individualNum.Contains('.'))
                {
                    return System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
                }

                if (individualNum.Contains(','))
                {
                    return System.Globalization.CultureInfo.CreateSpecificCulture("fr-FR");
                }
            }

            return System.Globalization.CultureInfo.CurrentCulture;
        }
    }
}
