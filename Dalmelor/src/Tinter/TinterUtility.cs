using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using log4net;
using SoldaTix;
using SoldaTix.Utility;
using EvreRo.Printer;
using Dalmelor.Dispensers;
using Dalmelor.Properties;

namespace Dalmelor.Tinter
{
    /// <summary>
    /// Provides utility methods for determining tinter requirements.
    /// </summary>
    public class TinterUtility
    {
        /// <summary>
        /// Constructor. 
        /// </summary>
        /// <param name="settingsWrapper"></param>
        /// <param name="canisterSettings"></param>
        public TinterUtility(ISettingsWrapper settingsWrapper, ICanisterSettings canisterSettings)
        {
            _settingsWrapper = settingsWrapper;
            _canisterSettings = canisterSettings;
        }

        /// <summary>
        /// Parameterless constructor for subclasses; it leaves both settings fields null, so any
        /// non-overridden member that reads settings would throw.
        /// </summary>
        protected TinterUtility()
        {

        }

        /// <summary>
        /// Returns the number of tinters that are enabled and configured.
        /// </summary>
        public virtual int GetNumberOfEnabledTinters()
        {
            ISettingsWrapper settings = _settingsWrapper;
            int numberEnabledTinters = 0;
            // A tinter counts only when its enabled flag is set and its brand is neither null,
            // empty nor "none" in any letter case.
            for (int i = 0; i < WombatConstants.MaximumNumberTinters; i++)
            {
                //
                // We consider a tinter enabled if the enabled checkbox is checked and the brand is configured to something besides
                // the default configuration which is Brand = "None"
                if (settings.GetDispenserEnabledAt(i) && IsDispenserBrandConfigured(i))
                {
                    numberEnabledTinters++;
                }
            }
            return numberEnabledTinters;
        }

        /// <summary>
        /// Returns the number of tinters that are enabled and configured and have 'Direct' link.
        /// </summary>
        public virtual int GetNumberOfEnabledDirectTinters()
        {
            ISettingsWrapper settings = _settingsWrapper;
            int numberEnabledTinters = 0;
            // The protocol match is case-sensitive and by substring, so any protocol name
            // containing "Direct" counts; a null protocol on an enabled, branded tinter would
            // throw here.
            for (int i = 0; i < WombatConstants.MaximumNumberTinters; i++)
            {
                //
                // We consider a tinter enabled if the enabled checkbox is checked and the brand is configured to something besides
                // the default configuration which is Brand = "None"
                if (settings.GetDispenserEnabledAt(i) && 
                    IsDispenserBrandConfigured(i) &&
                    settings.GetDispenserProtocolAt(i).Contains("Direct"))
                {
                    numberEnabledTinters++;
                }
            }
            return numberEnabledTinters;
        }

        /// <summary>
        /// Returns true if at least one tinter is configured and enabled.
        /// </summary>
        public virtual bool AreTintersAvailable()
        {
            ISettingsWrapper settings = _settingsWrapper;
            // Checks only the first four slots no matter what MaximumNumberTinters is; the
            // trailing false only ends the chain of ORs.
            if ((settings.GetDispenserEnabledAt(0) && IsDispenserBrandConfigured(0)) ||
                (settings.GetDispenserEnabledAt(1) && IsDispenserBrandConfigured(1)) ||
                (settings.GetDispenserEnabledAt(2) && IsDispenserBrandConfigured(2)) ||
                (settings.GetDispenserEnabledAt(3) && IsDispenserBrandConfigured(3)) ||
                false)
            {
               return true; 
            }
            return false;
        }

        /// <summary>
        /// Returns true if a tinter has 'Integrated' link with driver.
        /// </summary>
        public virtual bool IsStartDispenserSoftwareAvailable()
        {
            ISettingsWrapper settings = _settingsWrapper;
            // Stops at the first enabled, branded tinter whose brand and protocol pair supports
            // integrated driver software.
            for (int i = 0; i < WombatConstants.MaximumNumberTinters; i++)
            {
                //
                // We consider a tinter enabled if the enabled checkbox is checked and the brand is configured to something besides
                // the default configuration which is Brand = "None"
                if (settings.GetDispenserEnabledAt(i) &&
                    IsDispenserBrandConfigured(i) &&
                    DoesDispenserSupportIntegratedSoftware(settings.GetDispenserBrandAt(i), settings.GetDispenserProtocolAt(i)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Brand and protocol must match exactly, case included; a null brand or protocol throws
        /// rather than returning false.
        /// </summary>
        private static bool DoesDispenserSupportIntegratedSoftware(string brand, string protocol)
        {
            if (IsIntegratedCPS(brand, protocol))
            {
                return true;
            }
            if (IsIntegratedFluidManagement(brand, protocol))
            {
                return true;
            }
            if (IsIntegratedLenteq(brand, protocol))
            {
                return true;
            }
            return false;
        }

        private static bool IsIntegratedLenteq(string brand, string protocol)
        {
            return brand.Equals("Lenteq") && protocol.Equals("Integrated");
        }

        private static bool IsIntegratedFluidManagement(string brand, string protocol)
        {
            // Fluid Management counts as integrated under either the ColorPro (Integrated)
            // protocol or the FM - XML protocol.
            return brand.Equals("Fluid Management") &&
                   (protocol.Equals("ColorPro (Integrated)") || protocol.Equals("FM - XML"));
        }

        private static bool IsIntegratedCPS(string brand, string protocol)
        {
            // CPS/Corob counts under the plain "Integrated" protocol or the "CPS Driver" protocol,
            // but GetTinterSoftwareInfo only has driver details for "CPS Driver".
            return brand.Equals("CPS/Corob") &&
                   (protocol.Equals("Integrated") || protocol.Equals(IntegratedCPSDriverProtocol));
        }

        /// <summary>
        /// Returns informatio about specific tinter software.
        /// </summary>
        public virtual ITinterSoftwareInfo GetTinterSoftwareInfo(string tinterProtocol)
        {
            const string IntegratedCPSDriverFolderName = "CPSDriver";
            const string IntegratedCPSDriverFileName = "cpsdriver.exe";
            const string IntegratedCPSDriverProcessName = "cpsdriver";
            // Only the "CPS Driver" protocol has launch details; every other protocol, including
            // other integrated ones, gets null, so callers must check for it.
            if (tinterProtocol == IntegratedCPSDriverProtocol)
            {
                // this is the "magic" tinter software helper information
                const string fullDriverFolder = @"c:\wuser\" + IntegratedCPSDriverFolderName;
               
                // The driver path is fixed as c:\wuser\CPSDriver\cpsdriver.exe, and the process
                // name has no ".exe" extension.
                TinterSoftwareInfo info = new TinterSoftwareInfo(
                    Path.Combine(fullDriverFolder, IntegratedCPSDriverFileName),
                    IntegratedCPSDriverProcessName);
                return info;
             }
            return null;
        }
               
        /// <summary>
        /// Returns the 0-based index of the first dispenser that is enabled and configured.
        /// </summary>
        /// <returns>Index of enabled dispenser, or -1 if none found</returns>
        public virtual int GetIndexOfFirstEnabledTinter()
        {
            // Uses the same enabled-and-branded test as the counting methods, so this gives -1
            // exactly when GetNumberOfEnabledTinters returns 0.
            for (int i = 0; i < WombatConstants.MaximumNumberTinters; i++)
            {
                if (_settingsWrapper.GetDispenserEnabledAt(i) && IsDispenserBrandConfigured(i))
                {
                    return i;
                }
            }
            return -1;
        }

        private bool IsDispenserBrandConfigured(int dispenserIndex)
        {
            string brand = _settingsWrapper.GetDispenserBrandAt(dispenserIndex);
            // ToLower uses the current culture, so the "none" match depends on culture casing
            // rules.
            return !(String.IsNullOrEmpty(brand) || brand.ToLower().Equals("none"));
        }

        /// <summary>
        /// Returns the name of the dispenser with the given index. If no user-assigned name is
        /// configured for the dispenser, a default name in the format of "Tinter &lt;X&gt;" will be returned.
        /// <remarks> The dispenser numbers are 1-based. </remarks>
        /// </summary>
        /// <param name="dispenserIndex">0-based index of dispenser</param>
        public virtual string GetTinterName(int dispenserIndex)
        {
            string tinterName = _settingsWrapper.GetDispenserNameAt(dispenserIndex);
            // A missing name falls back to the 1-based number, e.g. index 0 is shown through the
            // default name format with 1.
            if (StringUtils.IsEmpty(tinterName))
            {
                // No name assigned to this dispenser. Return a default name.
                tinterName = string.Format(Strings.DefaultDispenserName, dispenserIndex + 1);
            }
            return tinterName;

        }

        /// <summary>
        /// Returns the canister settings configured for the specified dispenser
        /// </summary>
        /// <param name="selectedTinterIndex"></param>
        public List<CanisterSettingsItem> GetDispenserCanisterInfo(int selectedTinterIndex)
        {
            return _canisterSettings.GetSettingsForDispenser(selectedTinterIndex);
        }

        /// <summary>
        /// Unlike the other queries, this ignores the enabled flag and any brand of "none".
        /// </summary>
        public bool IsDispenserMaintenanceAvailable(int dispenserNum)
        {
            string dispenserBrand = _settingsWrapper.GetDispenserBrandAt(dispenserNum);
            string dispenserProtocol = _settingsWrapper.GetDispenserProtocolAt(dispenserNum);
            if (dispenserProtocol == null || dispenserBrand == null)
            {
                return false;
            }

            // && binds tighter than ||, so this reads: (Fast&Fluid, any case, and a protocol
            // containing IDD) or (exactly Italtinto and a protocol containing Direct).
            return StringUtils.EqualsIgnoreCase(dispenserBrand, "Fast&Fluid") &&
                   StringUtils.ContainsIqnoreCase(dispenserProtocol, "IDD") ||
                   dispenserBrand.Equals("Italtinto") && StringUtils.ContainsIqnoreCase(dispenserProtocol, "Direct");
        }

        /// <summary>
        /// Settings wrapper
        /// </summary>
        private readonly ISettingsWrapper _settingsWrapper;
        private readonly ICanisterSettings _canisterSettings;
        private const string IntegratedCPSDriverProtocol = "CPS Driver";

    }
}
