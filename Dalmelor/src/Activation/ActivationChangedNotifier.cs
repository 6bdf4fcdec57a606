/*
 * Maps the installed package level to a fixed set of feature flags in the settings, then raises
 * ActivationChanged. When the product is licensed, each of the three listed levels writes its own
 * combination of ColorHarmony, MeasureColor, FormulaCorrection, ToolsTips and AllowCorrectFormulas
 * and saves. A level not listed, or an unlicensed state, leaves the settings untouched. The event
 * is raised afterwards in every case.
 */
using Dalmelor.Properties;
using SoldaTix.Utility;

namespace Dalmelor.Activation
{
    public class ActivationChangedNotifier
    {
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly global::Activation.IActivationStatus _activationStatus;

        public event GenericEventHandler ActivationChanged;

        /// <summary>
        /// Leaves both fields null, so a subclass built this way must override OnActivationChanged,
        /// because the base version dereferences them.
        /// </summary>
        protected ActivationChangedNotifier()
        {

        }

        public ActivationChangedNotifier(ISettingsWrapper settingsWrapper, global::Activation.IActivationStatus activationStatus)
        {
            _settingsWrapper = settingsWrapper;
            _activationStatus = activationStatus;
        }

        public virtual void OnActivationChanged()
        {
            // Settings are rewritten only when licensed; an unlicensed call goes straight to
            // raising the event.
            if (_activationStatus.IsWombatLicensed())
            {
                switch (_activationStatus.GetInstalledPackageLevel())
                {
                    case global::Activation.EInstalledPackageLevel.Base:
                        _settingsWrapper.ColorHarmony = false;
                        _settingsWrapper.MeasureColor = false;
                        _settingsWrapper.FormulaCorrection = false;
                        _settingsWrapper.ToolsTips = false;
                        _settingsWrapper.AllowCorrectFormulas = false;
                        // Only the Base level clears the selected instrument; Basic and
                        // Professional keep whatever instrument is already selected.
                        _settingsWrapper.CurrentlySelectedInstrument = InstrumentDrivers.InstrumentType.None;
                        _settingsWrapper.Save();
                        break;
                    case global::Activation.EInstalledPackageLevel.Basic:
                        _settingsWrapper.ColorHarmony = true;
                        _settingsWrapper.MeasureColor = true;
                        _settingsWrapper.FormulaCorrection = false;
                        _settingsWrapper.ToolsTips = true;
                        _settingsWrapper.AllowCorrectFormulas = false;
                        _settingsWrapper.Save();
                        break;
                    case global::Activation.EInstalledPackageLevel.Professional:
                        _settingsWrapper.ColorHarmony = true;
                        _settingsWrapper.MeasureColor = true;
                        _settingsWrapper.FormulaCorrection = true;
                        _settingsWrapper.ToolsTips = true;
                        _settingsWrapper.AllowCorrectFormulas = true;
                        _settingsWrapper.Save();
                        break;
                }
            }

            // Raised without a null check, so at least one handler must be attached before this
            // runs; with none the event is null and the call throws.
            ActivationChanged();
        }
    }

}
