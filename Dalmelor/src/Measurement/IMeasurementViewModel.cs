/*
 * Internal contract with one visibility change notification that takes a bool.
 */
namespace Dalmelor.Measurement
{
    internal interface IMeasurementViewModel
    {
        void OnVisibilityChanged(bool isVisible);
    }
}
