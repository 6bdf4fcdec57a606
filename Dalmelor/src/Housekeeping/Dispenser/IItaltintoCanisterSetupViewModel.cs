/*
 * Exposes one CloseWindow event of type GenericEventHandler to its subscribers.
 */
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.Dispenser
{
	public interface IItaltintoCanisterSetupViewModel
	{
		event GenericEventHandler CloseWindow;
	}
}
