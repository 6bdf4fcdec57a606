/*
 * Declares two parameterless delegates that return an IIDDConfigShower or an IFileUtils instance.
 */
using SoldaTix.Utility;
using EvreRo.Tinters;

namespace Dalmelor.Housekeeping.Dispenser
{
	public delegate IIDDConfigShower CreateIDDConfigShowerHandler();
	public delegate IFileUtils CreateFileUtilsHandler();
}
