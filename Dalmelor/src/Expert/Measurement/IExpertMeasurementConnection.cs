/*
 * Starts the expert measurement connection and disconnects it, waiting for completion.
 */
namespace Dalmelor.Expert.Measurement
{
    public interface IExpertMeasurementConnection
    {
        void InitializeMeasurement();
        void DisconnectMeasurementAndWait();
    }
}
