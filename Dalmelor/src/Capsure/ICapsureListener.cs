/*
 * Callbacks a listener receives when a capsure measurement is chosen for formulas or for finding
 * the closest colors.
 */
namespace Dalmelor.Capsure
{
public interface ICapsureListener
    {
    void CapsureMeasurementSelected(CapsureMeasurement capsureMeasurement);
    void FindClosestColorsSelected(CapsureMeasurement capsureMeasurement);
    }
}
