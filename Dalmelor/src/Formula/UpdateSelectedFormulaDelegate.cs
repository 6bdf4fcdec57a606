/*
 * Delegate for reporting a selected formula color item, plus a helper that invokes it only when at
 * least one handler is attached.
 */
using SoldaTix;

namespace Dalmelor.Formula
{
	public delegate void UpdateSelectedFormulaDelegate(IFormulaColorItem formulaColorItem);

	public class UpdateSelectedFormulaDelegateHelper
	{
		public static void FireEvent(UpdateSelectedFormulaDelegate eventHandler, IFormulaColorItem formulaColorItem)
		{
			if (eventHandler != null)
				eventHandler(formulaColorItem);
		}
	}
}
