/*
 * Parameterless void callback type held by the scan view model's CloseView property.
 */
namespace Dalmelor.Tinter.BaseBarcodeScan
{
    public delegate void CloseViewDelegate();
}
