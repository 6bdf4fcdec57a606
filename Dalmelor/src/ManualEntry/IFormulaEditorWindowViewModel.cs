/*
 * Exposes one CloseWindow event of type GenericEventHandler.
 */
using SoldaTix.Utility;

namespace Dalmelor.ManualEntry
{
	public interface IFormulaEditorWindowViewModel
	{
		event GenericEventHandler CloseWindow;
	}
}
