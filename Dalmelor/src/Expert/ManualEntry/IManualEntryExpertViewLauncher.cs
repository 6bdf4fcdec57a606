/*
 * Opens the expert view for entering a formula by hand.
 */
namespace Dalmelor.Expert.ManualEntry
{
    public interface IManualEntryExpertViewLauncher
    {
        void LaunchManualEntry();
    }
}
