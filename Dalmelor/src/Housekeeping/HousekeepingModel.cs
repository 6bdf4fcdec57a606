/*
 * Satisfies the navigation-mode initializer contract with an empty initialization step.
 */
using Dalmelor.Navigation;

namespace Dalmelor.Housekeeping 
{
    public class HousekeepingModel : INavigationModeInitializer
    {
        public void InitializeNavigationMode()
        {
        }
    }
}
