using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using SoldaTix.Utility;

namespace SoldaTix
{
    public class INIReader : IINIReader
    {
        private readonly string _fileName;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(
           string lpAppName,
           string lpKeyName,
           string lpDefault,
           StringBuilder lpReturnedString,
           uint nSize,
           string lpFileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 GetPrivateProfileSectionNamesW(
            Byte[] lpszReturnBuffer,
            int nSize, 
            string lpFileName);

        /// <summary>
        /// The file must exist when the reader is created, but later reads do not check it again.
        /// </summary>
        public INIReader(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

	        if (!System.IO.File.Exists(fileName))
	        {
		        throw new System.IO.FileNotFoundException(fileName + " was not found");
	        }

		    _fileName = fileName;
        }

        /// <summary>
        /// The arguments are passed in the order section first, then key: usingKey is sent as the
        /// section and atSection as the key. Values longer than 126 characters are cut off, and a
        /// missing key returns an empty string.
        /// </summary>
        public string ReadString(string usingKey, string atSection)
        {
            var strBuilder = new StringBuilder(127);
            GetPrivateProfileString(usingKey, atSection, "", strBuilder, 127, FileName);

            return strBuilder.ToString();
        }

        /// <summary>
        /// The buffer holds 32767 bytes, which is about 16K UTF-16 characters. Names arrive
        /// separated by null characters, and reading stops at the first empty entry.
        /// </summary>
        public List<string> GetSectionNames()
        {
            byte[] Buffer = new byte[32767];
            GetPrivateProfileSectionNamesW(Buffer, Buffer.Length / sizeof(char), FileName);

            return Encoding.Unicode
                .GetString(Buffer)
                .Split(new char[1])
                .TakeWhile(name => name != "")
                .ToList();
        }

        public float ReadFloat(string usingKey, string atSection)
        {
            float floatValue;
            // A missing or unparsable value returns -1, so a stored -1 cannot be told apart from a
            // failure.
            return float.TryParse(ReadString(usingKey, atSection), out floatValue)
                ? floatValue
                : -1.0f;
        }

        /// <summary>
        /// Gets a float from an ini file that is expected to have the "US" culture.(Using '.' as the delimiter).
        /// </summary>
        /// <param name="usingKey"></param>
        /// <param name="atSection"></param>
        /// <returns></returns>
        public float ReadFloatEnglish(string usingKey, string atSection)
        {
            return StringUtils.ToFloatEnglish(ReadString(usingKey, atSection));
        }

        /// <summary>
        /// Gets a float from an ini file that is expected to have the culture given.
        /// </summary>
        /// <param name="usingKey"></param>
        /// <param name="atSection"></param>
        /// <param name="parseCulture"></param>
        /// <returns></returns>
        public float ReadFloat(string usingKey, string atSection, System.Globalization.CultureInfo parseCulture)
        {
            float fv;

            return float.TryParse(ReadString(usingKey, atSection), System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.AllowLeadingSign, parseCulture, out fv)
                     ? fv
                     : -1.0f;
        }

        /// <summary>
        /// Parse is run again after TryParse fails, so a bad value throws FormatException instead
        /// of returning a fallback.
        /// </summary>
        public double ReadDouble(string usingKey, string atSection)
        {
            double fv;
            return double.TryParse(ReadString(usingKey, atSection), out fv)
                     ? fv
                     : double.Parse(ReadString(usingKey, atSection));
        }

        /// <summary>
        /// Gets a double from an ini file that is expected to have the "US" culture.(Using '.' as the delimiter). 
        /// </summary>
        /// <param name="usingKey"></param>
        /// <param name="atSection"></param>
        /// <returns></returns>
        public double ReadDoubleEnglish(string usingKey, string atSection)
        {
            return StringUtils.ToDoubleEnglish(ReadString(usingKey, atSection));
        }

        /// <summary>
        /// Gets a double from an ini file that is expected to have the culture given.
        /// </summary>
        /// <param name="usingKey"></param>
        /// <param name="atSection"></param>
        /// <param name="parseCulture"></param>
        /// <returns></returns>
        public double ReadDouble(string usingKey, string atSection, System.Globalization.CultureInfo parseCulture)
        {
            double fv;

            return double.TryParse(
                ReadString(usingKey, atSection),
                System.Globalization.NumberStyles.AllowDecimalPoint,
                parseCulture,
                out fv)
                     ? fv
                     : double.Parse(ReadString(usingKey, atSection), parseCulture);
        }


        /// <summary>
        /// Like ReadDouble, a missing or bad value throws instead of returning a default.
        /// </summary>
        public int ReadInt(string usingKey, string atSection)
        {
            int integerVal;
            return int.TryParse(ReadString(usingKey, atSection), out integerVal)
                     ? integerVal
                     : int.Parse(ReadString(usingKey, atSection));
        }

        public string FileName
        {
            get { return _fileName; }
        }
    }
}
