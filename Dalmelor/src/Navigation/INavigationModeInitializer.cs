/*
 * One parameterless method for initializing a navigation mode.
 */
namespace Dalmelor.Navigation
{
	public interface INavigationModeInitializer
	{
		void InitializeNavigationMode();
	}
}
