using System.Collections.Generic;

namespace InstrumentDrivers
{
    /// <summary>
    /// One driver family as the manager holds it: the instruments it supports and the spot and
    /// portable drivers behind it.
    /// </summary>
    public interface ISupportedDriver
    {
        IEnumerable<InstrumentType> GetSupportedSpotDevices();

        IEnumerable<InstrumentType> GetSupportedPortableDevices();

        IWombatDriver GetSpotMeasurementDriver();

        IWombatPortableDriver GetPortableDriver();
    }
}
