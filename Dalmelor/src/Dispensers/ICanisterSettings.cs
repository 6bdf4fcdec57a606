/*
 * Stores and updates per-dispenser canister settings: reading the list for one dispenser, updating
 * single items or whole lists, recording dispensed volume, and refreshing colorant set names.
 */
using System.Collections.Generic;
using SoldaTix;

namespace Dalmelor.Dispensers
{
    public interface ICanisterSettings
    {
        void UpdateCanisterItem(CanisterSettingsItem canisterSettingsItem, int dispenserNum);
        List<CanisterSettingsItem> GetSettingsForDispenser(int currentDispenserIndex);

        CanisterSettingsItem UpdateCanisterVolume(short dispenserNum, string colorantId, double volumeDispensed);
        void UpdateCanisterItems(List<CanisterSettingsItem> canisterList, int currentDispenserIndex);
        void UpdateColorantSetNames(List<CanisterSettingsItem> canisterSettings);
    }
}
