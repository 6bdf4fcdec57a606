/*
 * Reports the installed package level, activation and purchased options, and can launch activation
 * or signal a reload.
 */
using Activation;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.About.InstalledOptions
{
    public interface IInstalledOptionsModel
    {
        event GenericEventHandler Reload;
        EInstalledPackageLevel GetInstalledPackageLevel();
        bool IsSoftwareActivated();
        bool IsCompetitiveInstrumentOptionsPurchased();
        bool IsCapsureConnectionOptionsPurchased();
	    bool IsUpdateLicenseVisible();
	    void LaunchActivation();
	}
}
