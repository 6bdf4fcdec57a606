/*
 * Creates a dispenser from its brand and protocol strings, or returns an earlier one, and keeps
 * every dispenser it hands out in a list. Dispensers are matched by concrete type and index.
 * RemoveDispenser empties the list so later calls build fresh objects.
 */
using System.Collections.Generic;
using log4net;
using SoldaTix;
using EvreRo.Tinters;
using SoldaTix.Utility;

namespace Dalmelor.Dispensers {
	public class DispenserFactory : IDispenserFactory {
		private readonly ICanisterSettings _canisterSettings;
		private readonly ITinter _tinter;
		private readonly IMessageShower _messageShower;
		private readonly List<IDispenser> _dispensers = new List<IDispenser>();
		private static readonly ILog Log = LogManager.GetLogger(typeof (DispenserFactory));

		public DispenserFactory(ICanisterSettings canisterSettings, ITinter tinter, IMessageShower messageShower) {
			_canisterSettings = canisterSettings;
			_tinter = tinter;
			_messageShower = messageShower;
		}

		public IDispenser CreateDispenser(string dispenserBrand, string dispenserProtocol, int index) {
			// The brand is compared without regard to case, and the protocol only has to contain
			// the substring, so a protocol value such as "IDD-2" also matches.
			if (StringUtils.EqualsIgnoreCase(dispenserBrand, "Fast&Fluid") && StringUtils.ContainsIqnoreCase(dispenserProtocol, "IDD")) {
				var dispenser = _dispensers.Find(d => d.GetType() == typeof (IDDDispenser) && d.DispenserIndex == index);
				if (dispenser != null) {
					return dispenser;
				}
				// Only one controller-backed instance is kept. If one already exists, it is reused
				// even when it was built for another index, and it keeps its own DispenserIndex.
				// For example, asking for index 1 while Instance holds index 0 returns and caches
				// the index-0 object.
				if (IDDDispenser.Instance == null) {
					dispenser = new IDDDispenser(index, _messageShower);
				}
				else {
					dispenser = IDDDispenser.Instance;
				}
				
				_dispensers.Add(dispenser);
				return dispenser;
			}

			// Unlike the first branch, this brand comparison is case-sensitive.
			if (dispenserBrand.Equals("Italtinto") && StringUtils.ContainsIqnoreCase(dispenserProtocol, "Direct")) {
				var dispenser = _dispensers.Find(d => d.GetType() == typeof (ItaltintoDispenser) && d.DispenserIndex == index);
				if (dispenser != null) {
					return dispenser;
				}
				dispenser = new ItaltintoDispenser(index, _canisterSettings, _tinter);
				_dispensers.Add(dispenser);
				return dispenser;
			}
			
			// Any brand and protocol pair not matched above ends here.
			throw new System.NotImplementedException(dispenserBrand + " is not implemented");
		}

		public void RemoveDispenser() {
			_dispensers.Clear();
		}
	}
}
