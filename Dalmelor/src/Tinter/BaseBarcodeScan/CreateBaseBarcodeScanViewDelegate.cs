/*
 * Factory signature creating a scan view from its view model and an owner Window.
 */
using System.Windows;
namespace Dalmelor.Tinter.BaseBarcodeScan
{
    public delegate IBaseBarcodeScanView CreateBaseBarcodeScanViewDelegate(IBaseBarcodeScanViewModel viewModel, Window owner);
}
