/*
 * Plain data holder for one canister's settings and state, keyed by dispenser and canister
 * numbers. IDDDispenser fills it from controller readings, with CanisterNum counted from 1, and
 * reads back only CanisterNum and CurrentVolume when updating a canister.
 */
using System;

namespace Dalmelor.Dispensers {
	public class CanisterSettingsItem : ICanisterSettingsItem {
		public short DispenserNum { get; set; }
		public short CanisterNum { get; set; }
		public string PigmentID { get; set; }
		public short DropSize { get; set; }
		public short Ounce { get; set; }

		public float CanVolume { get; set; }
		public float WarningLevel { get; set; }
		public float EmptyLevel { get; set; }
		public string UnitOfMeasure { get; set; }
		public string ColorantSetName { get; set; }
		public string DatabaseVersionNumber { get; set; }
		public string DatabasePartNumber { get; set; }

		public string ARGB { get; set; }
		public float CurrentVolume { get; set; }
		public ECanisterState CanisterState { get; set; }
		public double ComponentDensity { get; set; }
		public DateTime LastRefill { get; set; }
	}
}
