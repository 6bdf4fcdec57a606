/*
 * Factory signature creating the base barcode scan view model from an IMessageShower.
 */
using SoldaTix;

namespace Dalmelor.Tinter.BaseBarcodeScan
{
    public delegate IBaseBarcodeScanViewModel CreateViewModelDelegate(IMessageShower messageShower);
}
