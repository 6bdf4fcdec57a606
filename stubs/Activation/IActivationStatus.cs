// Stand-in for the licence library's licence status (namespace Activation): the questions the main
// program asks before it unlocks features.
namespace Activation
{
    public interface IActivationStatus
    {
        bool IsWombatLicensed();

        int GetTrialDaysRemaining();

        EInstalledPackageLevel GetInstalledPackageLevel();

        bool IsCapsureConnectionOptionEnabled();

        bool IsCompetitiveInstrumentsOptionEnabled();
    }
}
