/*
 * Parameterless signature returning a Window, the type CreateBaseBarcodeScanViewDelegate takes as
 * owner.
 */
using System.Windows;

namespace Dalmelor.Tinter.BaseBarcodeScan
{
    public delegate Window GetMainWindowDelegate();
}
