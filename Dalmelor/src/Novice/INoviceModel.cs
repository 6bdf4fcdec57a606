/*
 * Read-only current ENavigationMode with a change event that carries no arguments.
 */
using Dalmelor.Navigation;
using SoldaTix.Utility;

namespace Dalmelor.Novice
{
	public interface INoviceModel
	{
		ENavigationMode CurrentNavigationMode { get; }

		event GenericEventHandler CurrentNavigationModeChanged;
	}
}
