/*
 * Notifications for a loaded customer file formula, closing and formula changes, plus a return
 * check.
 */
using SoldaTix;

namespace Dalmelor.Novice
{
	public interface ICustomerFileNoviceLoader
	{
		void OnCustomerFileLoaded(IFormulaColorItem customerFileFormulaColorItem);
		void OnCustomerFilesClosed();
		void OnCustomerFilesFormulaChanged();

		void CheckForReturnToHomeOnClose();
	}
}
