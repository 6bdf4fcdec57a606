/*
 * Wraps one CanisterSettingsItem as a bindable canister column for the dispenser maintenance
 * screen, deriving bar heights, a fill percentage and display strings from it. Volume edits are
 * written straight into the shared settings item and then sent through
 * DispenserMaintenanceModel.UpdateCanisterItem. Only a zero error code in that callback raises the
 * property change notifications and VolumeChangedEvent.
 */
using System;
using log4net;
using Dalmelor.Dispensers;
using Dalmelor.Properties;
using SoldaTix;
using SoldaTix.MVVM;
using SoldaTix.Utility;

namespace Dalmelor.Housekeeping.Dispenser
{
	public class CanisterColumn : ViewModelBase
	{
		private readonly CanisterSettingsItem _canisterSettingsItem;
		private readonly DispenserMaintenanceModel _dispenserMainteanceModel;
		public event GenericEventHandler VolumeChangedEvent;
		private static readonly ILog Log = LogManager.GetLogger(typeof(CanisterColumn));
		
		/// <summary>
		/// Pixel height of a canister whose volume equals maxCanVolume; smaller canisters scale
		/// linearly below it.
		/// </summary>
		private const int MaxColumnHeight = 280;
		private bool _hasTheFocus;

		public CanisterColumn(DispenserMaintenanceModel dispenserMainteanceModel, CanisterSettingsItem canisterSettingsItem, float maxCanVolume)
		{
			_dispenserMainteanceModel = dispenserMainteanceModel;
			_canisterSettingsItem = canisterSettingsItem;
			// The scaled height is truncated, e.g. CanVolume 2 with maxCanVolume 4 gives 140, and
			// the border below is four pixels taller at 144.
			CanisterColumnHeight = ((int)(MaxColumnHeight * (canisterSettingsItem.CanVolume/maxCanVolume))).ToString();
			CanisterBorderHeight = ((int)(MaxColumnHeight * (canisterSettingsItem.CanVolume/maxCanVolume))+4).ToString();
		}

		public string CanisterColumnHeight
		{
			get; private set;
		}

		public string CanisterBorderHeight
		{
			get; private set;
		}

		public string CanisterNumber
		{
			get
			{
				return string.Format("{0}", _canisterSettingsItem.CanisterNum);
			}
			set
			{
				short number;
				// On text that cannot be parsed, TryParse leaves number at 0, so the canister
				// becomes number 0 with tab index 1000.
				short.TryParse(value, out number);
				_canisterSettingsItem.CanisterNum = number;
				CanisterTabIndex = number + 1000;
				OnPropertyChanged("CanisterNumber");
			}
		}

		public bool HasTheFocus
		{
			get { return _hasTheFocus; }
			set
			{
				_hasTheFocus = value;
				OnPropertyChanged("HasTheFocus");
			}
		}

		public int CanisterTabIndex { get; set; }

		public string ColorantName
		{
			get
			{
				return _canisterSettingsItem.PigmentID;
			}
		}

		public float CanisterVol
		{
			get
			{
				return _canisterSettingsItem.CanVolume;
			}
		}

		public string ARGB
		{
			get
			{ 
				if (!String.IsNullOrEmpty(_canisterSettingsItem.ARGB))
				{
					return _canisterSettingsItem.ARGB;
				}

				// Fallback colour when the item stores no ARGB value.
				return "White";
			}
		}

		public string CurrentVolume
		{
			get
			{
				return string.Format("{0:0.00}", _canisterSettingsItem.CurrentVolume);
			}
			set
			{
				var currentVolume = StringUtils.ToFloat(value);
				// Input above the canister's capacity is clamped, e.g. "3.5" on a 3.0 canister
				// stores 3.
				_canisterSettingsItem.CurrentVolume = currentVolume > _canisterSettingsItem.CanVolume ? _canisterSettingsItem.CanVolume : currentVolume;

				// The item's DispenserNum is passed as the tinter index. The item is already
				// changed before the dispenser replies, so a non-zero error leaves the new value
				// in memory but sends no notification.
				_dispenserMainteanceModel.UpdateCanisterItem(_canisterSettingsItem.DispenserNum, 
					_canisterSettingsItem,
					(errorNumber, message) => 
					{
						if (errorNumber != 0)
						{
							Log.ErrorFormat("Error {0} with message {1}", errorNumber, message);
						}
						else
						{
							Log.Debug("Canister updated");
							OnPropertyChanged("CurrentVolume");
							OnPropertyChanged("FillLevelPercentage");

							GenericEventHandlerHelper.FireEvent(VolumeChangedEvent);
						}
					});
			}
		}

		public void FillToMax()
		{
			CurrentVolume = string.Format("{0:0.00}", _canisterSettingsItem.CanVolume);
		}

		public int FillLevelPercentage
		{
			get 
			{
				// A zero capacity returns 0 rather than dividing by it.
				if (CanisterVol == 0)
				{
					return 0;
				}

				// Reparses the two-decimal string, so 1.5 in a 2.0 canister gives 75; the result
				// is truncated and then capped at 100.
				var intPercentage = (int) ((StringUtils.ToFloat(CurrentVolume)/CanisterVol)*100);

				if (intPercentage > 100)
				{
					intPercentage = 100;
				}

				return intPercentage;
			}
		}

		public bool IsCanisterSetup
		{
			get
			{
				// A canister counts as set up unless its pigment is the Deselect entry or "-1".
				return !_canisterSettingsItem.PigmentID.Equals(Strings.PigmentDeselect) && !_canisterSettingsItem.PigmentID.Equals("-1");
			}
		}
	}
}
