/*
 * Locates the files behind virtual instruments. Every path sits in a Virtual folder under
 * FileUtils' data directory. A virtual bench or portable instrument counts as available when its
 * measurement file exists. Only 0/45 and sphere-included geometries have file names; any other
 * geometry maps to an empty path, and the availability checks pass that empty path to FileExist.
 */
using System.IO;
using ColorLibWrapper.ColorSpace;
using SoldaTix;
using SoldaTix.Utility;

namespace InstrumentDrivers.Virtual
{
    public class VirtualInstrumentUtility : IVirtualInstrumentUtility
    {
        private readonly IFileUtils _fileUtils;

        public VirtualInstrumentUtility() : this(new FileUtils())
        {
        }

        public VirtualInstrumentUtility(IFileUtils fileUtils)
        {
            _fileUtils = fileUtils;
        }

        public bool IsVirtualInstrumentAvailable(EGeometry geometry)
        {
            return _fileUtils.FileExist(VirtualMeasurementsFile(geometry));
        }

        public bool IsVirtualPortableInstrumentAvailable(EGeometry geometry)
        {
            return _fileUtils.FileExist(VirtualPortableMeasurementsFile(geometry));
        }

        /// <summary>
        /// Recomputed on every read, so it follows any change to ColorDesignerDataDirectory or
        /// VirtualFolderName.
        /// </summary>
        public string VirtualDirectoryPath
        {
            get
            {
                return Path.Combine(_fileUtils.ColorDesignerDataDirectory, VirtualFolderName);
            }
        }

        /// <summary>
        /// Example: Geometry045 gives the data directory plus Virtual/Measurement045.txt, while
        /// GeometrySphereExcluded falls to default and returns an empty string.
        /// </summary>
        public string VirtualMeasurementsFile(EGeometry geometry)
        {
            switch (geometry)
            {
                case EGeometry.Geometry045:
                    return Path.Combine(VirtualDirectoryPath, Measurements45FileName);
                case EGeometry.GeometrySphereIncluded:
                    return Path.Combine(VirtualDirectoryPath, MeasurementsSPINFileName);
                default:
                    return "";
            }
        }

        public string VirtualPortableMeasurementsFile(EGeometry geometry)
        {
            switch (geometry)
            {
                case EGeometry.Geometry045:
                    return Path.Combine(VirtualDirectoryPath, PortableMeasurements45FileName);
                case EGeometry.GeometrySphereIncluded:
                    return Path.Combine(VirtualDirectoryPath, PortableMeasurementsSPINFileName);
                default:
                    return "";
            }
        }

        /// <summary>
        /// Public mutable statics: since each path is composed on demand, assigning one changes the
        /// paths every instance builds.
        /// </summary>
        public static string VirtualFolderName = "Virtual";
        public static string Measurements45FileName = "Measurement045.txt";
        public static string PortableMeasurements45FileName = "PortableMeasurement045.txt";
        public static string MeasurementsSPINFileName = "MeasurementSPIN.txt";
        public static string PortableMeasurementsSPINFileName = "PortableMeasurementSPIN.txt";
    }
}
