/*
 * Settable working options: seven bool flags and an EFormulaViewFormat, plus a read of the
 * purchased package level as EInstalledPackageLevel.
 */
using Activation;

namespace Dalmelor.Housekeeping.WorkingOptions
{
	public interface IWorkingOptionsModel
	{
		bool MoreFormulas { get; set; }

		bool MoreFormulasAutomatically { get; set; }

		bool AllowEditFormulas { get; set; }

		bool AllowCorrectFormulas { get; set; }

		bool AllowCustomCanSizes { get; set; }

		EFormulaViewFormat FormulaViewFormat { get; set; }

		bool AllowFormulaRounding { get; set; }

		bool IsCrossPaintLinesLookup { get; set; }

		EInstalledPackageLevel GetPurchasedPackageLevel();
	}
}
