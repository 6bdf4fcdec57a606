/*
 * Declares where the virtual instrument measurement files live, and whether one exists for a
 * geometry, for both the regular and the portable virtual instrument.
 */
using ColorLibWrapper.ColorSpace;

namespace InstrumentDrivers.Virtual
{
    public interface IVirtualInstrumentUtility
    {
        bool IsVirtualInstrumentAvailable(EGeometry geometry);
        bool IsVirtualPortableInstrumentAvailable(EGeometry geometry);
        string VirtualDirectoryPath { get; }
        string VirtualMeasurementsFile(EGeometry geometry);
        string VirtualPortableMeasurementsFile(EGeometry geometry);
    }
}
