/*
 * Parameterless factory signature that returns an ICanSizeIniFactory.
 */
using SoldaTix.CanSizes;

namespace Dalmelor.Tinter.BaseBarcodeScan
{
    public delegate ICanSizeIniFactory CreateCanSizeINIFactoryDelegate();
}
