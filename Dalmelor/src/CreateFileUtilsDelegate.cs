/*
 * Factory delegate that returns an IFileUtils when invoked.
 */
using SoldaTix.Utility;

namespace Dalmelor
{
public delegate IFileUtils CreateFileUtilsDelegate();
}
