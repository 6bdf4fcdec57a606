/*
 * Declares an INI reader for one file name that lists section names and reads a key within a
 * section as a string, float, double or int.
 */
namespace SoldaTix
{
    using System.Collections.Generic;
    using System.Globalization;

    public interface IINIReader
    {
        string FileName { get; }

        List<string> GetSectionNames();

        string ReadString(string usingKey, string atSection);

        float ReadFloat(string usingKey, string atSection);

        /// <summary>
        /// These overloads take the culture used to parse the number.
        /// </summary>
        float ReadFloat(string usingKey, string atSection, CultureInfo parseCulture);

        double ReadDouble(string usingKey, string atSection);

        double ReadDouble(string usingKey, string atSection, CultureInfo parseCulture);

        int ReadInt(string usingKey, string atSection);
    }
}
