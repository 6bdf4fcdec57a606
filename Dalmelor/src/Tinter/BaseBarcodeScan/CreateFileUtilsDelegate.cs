/*
 * Parameterless factory signature that returns an IFileUtils instance.
 */
using SoldaTix.Utility;

namespace Dalmelor.Tinter.BaseBarcodeScan
{
    public delegate IFileUtils CreateFileUtilsDelegate();
}
