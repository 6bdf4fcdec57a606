/*
 * Delegate with an optional restored flag; invoking it without an argument passes false.
 */
using SoldaTix;

namespace Dalmelor.ManualEntry
{
	public delegate void FormulaModifiedHandler(bool restored = false);
}
