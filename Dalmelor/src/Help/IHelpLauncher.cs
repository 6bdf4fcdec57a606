/*
 * Opens help for a navigation mode, a named file, or in general.
 */
using Dalmelor.Navigation;

namespace Dalmelor.Help
{
    public interface IHelpLauncher
    {
        void LaunchHelp(ENavigationMode currentMode);
        void LaunchHelp(string helpFileName);
        void LaunchHelp();
    }
}
