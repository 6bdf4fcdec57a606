/*
 * Navigation modes; HomeMenu is declared first, so it is the zero value and the default.
 */
namespace Dalmelor.Navigation
{
	public enum ENavigationMode
	{
		HomeMenu,
		MeasureColor,
		LookupColor,
		Housekeeping,
		CustomerFiles,
		Expert,
		FormulaCorrection,
		ManualEntry,
		PaletteSearch,
		ColorHarmony
	}
}
