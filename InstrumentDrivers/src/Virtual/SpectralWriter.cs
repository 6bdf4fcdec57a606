/*
 * Appends measured spectral curves to plain-text files, one line per curve. Each curve's geometry
 * picks the file name, and the file sits in FileUtils' persist directory. Each line holds the
 * reflectances to two decimals, separated by commas, and 0/45 lines can carry a trailing gloss
 * value. RecordDataActive is a separate switch that is on while a file named RECORD exists in the
 * virtual directory; WriteSpectralData does not consult it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using InstrumentDrivers.Measurement;
using SoldaTix.ProductOptions;
using SoldaTix;
using SoldaTix.Utility;

namespace InstrumentDrivers.Virtual
{
    public class SpectralWriter
    {
        private readonly IFileUtils _fileUtils;
        private readonly IVirtualInstrumentUtility _virtualInstrumentUtility;

        public SpectralWriter() : this(new FileUtils(), new VirtualInstrumentUtility())
        {
        }

        /// <summary>
        /// Lock object for the appends below. Being an instance field, it orders writes only among
        /// callers sharing this SpectralWriter, not across instances.
        /// </summary>
        private object fileLocker = new object();

        public SpectralWriter(IFileUtils fileUtils, IVirtualInstrumentUtility virtualInstrumentUtility)
        {
            _fileUtils = fileUtils;
            _virtualInstrumentUtility = virtualInstrumentUtility;
        }

        /// <summary>
        /// Checks only that RECORD exists under the virtual directory; its contents are never read,
        /// and each get touches the file system.
        /// </summary>
        public virtual bool RecordDataActive
        {
            get { return _fileUtils.FileExist(Path.Combine(_virtualInstrumentUtility.VirtualDirectoryPath, "RECORD")); }
        }

        public virtual void WriteSpectralData(IEnumerable<ISpectralCurve> spectralCurves, GlossValue gloss)
        {
            foreach (var spectralCurve in spectralCurves)
            {
                // The path is built outside the lock. Two curves with the same geometry in one
                // call append to the same file, one line each, in enumeration order.
                var filePath = Path.Combine(GetSpectralDataFolder(), GetSpectralDataFilePath(spectralCurve.SpectralType));

                lock (fileLocker)
                {
                    // Append mode creates the file when missing and keeps earlier lines, so
                    // repeated measurements accumulate. The using block closes the file before the
                    // lock is released.
                    using (var spectralDataFile = new StreamWriter(filePath, true))
                    {
                        spectralDataFile.Write(GetCommaDelimitedReflectances(spectralCurve.Reflectance));
                        // Gloss goes only on 0/45 lines. It is formatted with the invariant
                        // culture so a decimal separator cannot collide with the comma delimiter.
                        if (spectralCurve.SpectralType == SpectralGeometry.Zero45 && gloss != null)
                        {
                            spectralDataFile.Write(String.Format(CultureInfo.InvariantCulture, ",{0}", gloss.Value));
                        }
                        spectralDataFile.WriteLine();
                    }
                }
            }
        }

        /// <summary>
        /// Builds "a,b,c" by appending a comma after every value and trimming the last one. An
        /// empty sequence skips the trim and yields an empty string, which gives a blank line, or
        /// ",gloss" on a 0/45 line.
        /// </summary>
        private static string GetCommaDelimitedReflectances(IEnumerable<double> reflectance)
        {
            var s = new StringBuilder();
            foreach (var refl in reflectance)
            {
                s.Append(StringUtils.ToStringEnglish2DecimalPlaces(refl)).Append(',');
            }
            if (s.Length > 0)
            {
                s.Remove(s.Length - 1, 1);
            }
            return s.ToString();
        }

        private string GetSpectralDataFolder()
        {
            return _fileUtils.ColorDesignerPeristDirectory;
        }

        /// <summary>
        /// The 0/45 and SPIN names are the same ones VirtualInstrumentUtility looks up. Any
        /// geometry not listed shares MeasurementUnknown.txt.
        /// </summary>
        private static string GetSpectralDataFilePath(SpectralGeometry spectralGeometry)
        {
            switch (spectralGeometry)
            {
                case SpectralGeometry.Zero45:
                    return "Measurement045.txt";
                case SpectralGeometry.Included:
                    return "MeasurementSPIN.txt";
                case SpectralGeometry.Excluded:
                    return "MeasurementSPEX.txt";
                case SpectralGeometry.ColorgenIncluded:
                    return "MeasurementColorgenSPIN.txt";
                case SpectralGeometry.ColorgenExcluded:
                    return "MeasurementColorgenSPEX.txt";
                default:
                    return "MeasurementUnknown.txt";
            }
        }
    }
}
