/*
 * Decides which setup sections this computer may use, based on its activation status. All three
 * checks apply the same rule: a section is allowed unless the Wombat license is present and the
 * installed package level is CalibrationOnly. For example, an unlicensed computer gives true
 * whatever its package level, a licensed one at CalibrationOnly gives false, and a licensed one at
 * any other level gives true.
 */
using Activation;

namespace Dalmelor.Housekeeping
{
    /// <summary>
    /// SetupModel - Manages interaction with the underlying data
    /// </summary>
    public class SetupModel : ISetupModel
    {
        private readonly IActivationStatus _activationStatus;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="activationStatus">Access to network activation status.</param>
        public SetupModel(IActivationStatus activationStatus)
        {
            _activationStatus = activationStatus;
        }

        /// <summary>
        /// Whether or not ColorMatch setup is allowed for this computer.
        /// </summary>
        /// <returns></returns>
        public bool IsColorMatchAllowed()
        {
            // The package level is only queried when the license check reports licensed, because
            // || stops at a true left side.
            return !_activationStatus.IsWombatLicensed() || (_activationStatus.GetInstalledPackageLevel() != EInstalledPackageLevel.CalibrationOnly);
        }

        /// <summary>
        /// Whether or not ColorHarmoney Setup is allowed for this computer.
        /// </summary>
        /// <returns></returns>
        public bool IsColorHarmonyAllowed()
        {
            return !_activationStatus.IsWombatLicensed() || (_activationStatus.GetInstalledPackageLevel() != EInstalledPackageLevel.CalibrationOnly);
        }

        /// <summary>
        /// Whether or not instrument setup is allowed for this computer.
        /// </summary>
        /// <returns></returns>
        public bool IsInstrumentsAllowed()
        {
            return !_activationStatus.IsWombatLicensed() || (_activationStatus.GetInstalledPackageLevel() != EInstalledPackageLevel.CalibrationOnly);
        }
    }
}
