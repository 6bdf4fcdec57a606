/*
 * Serves canister settings from the stored settings source and forwards mixing and purging to the
 * tinter. Every result is reported synchronously before the method returns. Filling is not
 * available for this dispenser type.
 */
using System;
using System.Collections.Generic;
using log4net;
using EvreRo.Tinters;
using SoldaTix.Utility;

namespace Dalmelor.Dispensers {
	class ItaltintoDispenser : DispenserBase {
		private readonly ICanisterSettings _canisterSettings;
		private readonly ITinter _tinter;

		public ItaltintoDispenser(int dispenserIndex, ICanisterSettings canisterSettings, ITinter tinter) : base(dispenserIndex) {
			_canisterSettings = canisterSettings;
			_tinter = tinter;
		}

		/// <summary>
		/// The dispenser index is narrowed to short to select this dispenser's canister rows.
		/// </summary>
		public override void GetCanisterSettings(Action<List<CanisterSettingsItem>> canisterAction) {
			canisterAction.Invoke(_canisterSettings.GetSettingsForDispenser((short) DispenserIndex));
		}

		/// <summary>
		/// The update always reports code 0 with the text "OK"; the outcome of the store call is
		/// not checked.
		/// </summary>
		public override void UpdateCanisterItem(CanisterSettingsItem canisterSettingsItem, int dispenserNum, Action<int, string> updateCallback) {
			_canisterSettings.UpdateCanisterItem(canisterSettingsItem, dispenserNum);
			updateCallback.Invoke(0, "OK");
		}

		/// <summary>
		/// The tinter's boolean result is mapped to 0/"OK" or 1/"Not OK".
		/// </summary>
		public override void PurgeAll(Action<int, string> purgeAction) {
			if (_tinter.PurgeClariant()) {
				purgeAction.Invoke(0, "OK");
			}
			else {
				purgeAction.Invoke(1, "Not OK");
			}
		}

		public override bool IsPurgeAllSupported {
			get { return true; }
		}

		public override void Agitate() {
			_tinter.MixClariant();
		}

		public override void FillToMax(string canister, Action<int, string> callbackAction) {
			throw new NotImplementedException();
		}
	}
}
