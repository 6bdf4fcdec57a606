/*
 * Dispenser setup settings: the current dispenser index and brand, a purge reminder interval, and
 * lists of brands, protocols, ports and canister units. GetDefaultFile, InfoVisible and
 * CanisterSetupVisible take brand and protocol strings of the kind the list methods return.
 * Colorants are fetched per database name. Canister settings come back as CanisterSettingsItem
 * values, and validation works on a SmartObservableCollection of CanisterValue.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Dalmelor.Dispensers;
using SoldaTix;
using SoldaTix.MVVM;
using GalsaRio.MelbeZa;
using EvreRo.Tinters;

namespace Dalmelor.Housekeeping.Dispenser
{
	public interface IDispenserSetupModel
	{
		int CurrentDispenserIndex { get; set; }

		string CurrentDispenserBrand { get; set; }

		int PurgeReminderInterval { get; set; }

		string DefaultPath { get; }

		string GetDefaultFile(string selectedBrand, string selectedDispenserProtocol);

		IList<string> GetDispenserBrandList();

		IList<string> GetDispenserProtocolList();

		ObservableCollection<string> GetDispenserPortList();

		ObservableCollection<string> GetDispenserCanisterUnitList();

		bool InfoVisible(ProtocolType protocolType, string brand, string selectedDispenserProtocol);

		bool CanisterSetupVisible(string brand, string selectedDispenserProtocol);

		List<DisplayPigment> GetColorantsForSelectedDatabase(string dbName);

		List<IDatabase> PaintDatabases { get; }

		List<CanisterSettingsItem> GetCurrentCanisterSettings();

		void ShowIDDConfigDialog(string fileNamePath);

		void ValidateCanisters(SmartObservableCollection<CanisterValue> canisterValues);

		bool CheckForColorantSetNameDBUpdate(IMelbeZaDao melbeZaDao);
	}
}
