/*
 * Sits in front of IDispenserFactory for the maintenance screen. Each operation reads the brand
 * and protocol stored for the given dispenser index, asks the factory for a dispenser, and
 * forwards the call. Results come back through Action<int, string> callbacks carrying an error
 * number and a message. The feature checks read flags from that same dispenser object. CleanUp
 * asks the factory to remove its dispenser when the screen closes.
 */
using System;
using System.Collections.Generic;
using Dalmelor.Dispensers;
using log4net;

namespace Dalmelor.Housekeeping.Dispenser
{
	public class DispenserMaintenanceModel
	{
		private readonly ICanisterSettings _canisterSettings;
		private readonly ISettingsWrapper _settings;
		private readonly IDispenserFactory _dispenserFactory;
		private static readonly ILog Log = LogManager.GetLogger(typeof(DispenserMaintenanceModel));

		public DispenserMaintenanceModel(ICanisterSettings canisterSettings, ISettingsWrapper settingsWrapper, IDispenserFactory dispenserFactory)
		{
			_canisterSettings = canisterSettings;
			_settings = settingsWrapper;
			_dispenserFactory = dispenserFactory;
		}

		public void GetCurrentCanisterSettings(short selectedTinterIndex, Action<List<CanisterSettingsItem>> canisterListAction)
		{
			// The canister list is delivered through the callback, not as a return value.
			GetDispenserForIndex(selectedTinterIndex).GetCanisterSettings(canisterListAction);
		}

		public void UpdateCanisterItem(short selectedTinterIndex, CanisterSettingsItem canisterSettingsItem, Action<int, string> updateCallback)
		{
			// The index is used both to choose the dispenser and as an argument to it.
			GetDispenserForIndex(selectedTinterIndex).UpdateCanisterItem(canisterSettingsItem, selectedTinterIndex, updateCallback);
		}

		public int GetNumCanistersForDispenser(int dispenserIndex)
		{
			// Default highest index when the setting is empty, giving 32 canisters.
			int maxIndex = 31;
			
			var settingString = _settings.NumberOfCanistersForDispenser[dispenserIndex];
			if (!String.IsNullOrEmpty(settingString))
			{
				// The setting holds the highest index, so "11" gives 12 canisters; unparsable text
				// makes TryParse set 0, giving 1.
				int.TryParse(settingString, out maxIndex);
			}

			return maxIndex+1;
		}

		public void Shutdown(int dispenserIndex, Action<int, string> shutdownCallback)
		{
			GetDispenserForIndex(dispenserIndex).Shutdown(shutdownCallback);
		}

		public void PurgeAll(int dispenserIndex, Action<int, string> purgeCallback)
		{
			GetDispenserForIndex(dispenserIndex).PurgeAll(purgeCallback);
		}

		public void SmartPurge(int dispenserIndex, Action<int, string> purgeCallback)
		{
			GetDispenserForIndex(dispenserIndex).SmartPurge(purgeCallback);
		}

		public void StartStopAgitate(int dispenserIndex)
		{
			var dispenser = GetDispenserForIndex(dispenserIndex);

			// Agitate takes no argument; whether it starts or stops agitation is left to the
			// dispenser.
			dispenser.Agitate();
		}

		public void StartStopRecirculate(int dispenserIndex)
		{
			var dispenser = GetDispenserForIndex(dispenserIndex);
			// Toggles by reading the current Recirculate value and writing its opposite.
			dispenser.Recirculate = !dispenser.Recirculate;
		}

		/// <summary>
		/// Runs a fresh CreateDispenser call on every operation; the index must be valid in both
		/// the DispenserBrand and DispenserProtocol settings.
		/// </summary>
		private IDispenser GetDispenserForIndex(int index)
		{
			var brand = _settings.DispenserBrand[index];
			var protocol = _settings.DispenserProtocol[index];

			return _dispenserFactory.CreateDispenser(brand, protocol, index);
		}

		public List<CanisterColumn> CanistersForCurrentDispenser
		{
			get
			{
				// Each read returns a new empty list.
				return new List<CanisterColumn>();
			}
		}

		public string GetUnits(int dispenserNum)
		{
			// Returns the per-dispenser setting string unchanged.
			return _settings.IsCanisterUnitLiters[dispenserNum];
		}

		public void Purge(int dispenserIndex, string canisterID, Action<int, string> purgeCallback)
		{
			GetDispenserForIndex(dispenserIndex).Purge(canisterID, purgeCallback);
		}

		public void CleanNozzles(int dispenserIndex, Action<int, string> cleanNozzlesCallback)
		{
			GetDispenserForIndex(dispenserIndex).CleanNozzles(cleanNozzlesCallback);
		}

		public void Reset(int dispenserIndex, Action<int, string> resetCallback)
		{
			GetDispenserForIndex(dispenserIndex).Reset(resetCallback);
		}

		public bool DoesCurrentDispenserSupportsPurge(int dispenserIndex)
		{
			return GetDispenserForIndex(dispenserIndex).IsPurgeSupported;
		}

		public bool DoesCurrentDispenserSupportsPurgeAll(int dispenserIndex)
		{
			return GetDispenserForIndex(dispenserIndex).IsPurgeAllSupported;
		}

		public bool DoesCurrentDispenserSupportSmartPurge(int dispenserIndex)
		{
			return GetDispenserForIndex(dispenserIndex).IsSmartPurgeSupported;
		}

		public bool DoesCurrentDispenserSupportCleanNozzles(int dispenserIndex)
		{
			return GetDispenserForIndex(dispenserIndex).IsCleanNozzlesSupported;
		}

		public bool DoesCurrentDispenserSupportRecirculate(int dispenserIndex)
		{
			return GetDispenserForIndex(dispenserIndex).IsRecirculateSupported;
		}

		public bool DoesCurrentDispenserSupportReset(int dispenserIndex)
		{
			return GetDispenserForIndex(dispenserIndex).IsResetSupported;
		}

		public bool DoesCurrentDispenserSupportShutdown(int dispenserIndex)
		{
			return GetDispenserForIndex(dispenserIndex).IsShutdownSupported;
		}

		public void CleanUp()
		{
			_dispenserFactory.RemoveDispenser();
		}
	}
}
