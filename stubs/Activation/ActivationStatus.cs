// Stand-in for the licence library's licence status and its product codes. It always refuses: the
// product is never licensed, no trial days remain, the package level is the lowest and no option is
// enabled. Nothing (setting, date, argument or subclass) changes these answers.
namespace Activation
{
    public class ActivationStatus : IActivationStatus
    {
        public const string WombatProductCodeNoVersion = "WMBT";
        public const string WombatProductCode = "WMBT5";
        public const string WombatLabProductCodeNoVersion = "WMBL";
        public const string WombatLabProductCode = "WMBL5";

        public bool IsWombatLicensed()
        {
            return false;
        }

        public int GetTrialDaysRemaining()
        {
            return 0;
        }

        public EInstalledPackageLevel GetInstalledPackageLevel()
        {
            return EInstalledPackageLevel.Base;
        }

        public bool IsCapsureConnectionOptionEnabled()
        {
            return false;
        }

        public bool IsCompetitiveInstrumentsOptionEnabled()
        {
            return false;
        }
    }
}
