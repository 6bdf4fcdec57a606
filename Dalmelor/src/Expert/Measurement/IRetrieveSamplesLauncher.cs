/*
 * Launches sample retrieval and returns a stored sample.
 */
using InstrumentDrivers.Ci6x;

namespace Dalmelor.Expert.Measurement
{
    public interface IRetrieveSamplesLauncher
    {
        IStoredSample Launch();
    }
}
