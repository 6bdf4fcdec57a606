/*
 * Opens the modal dispenser maintenance dialog for one tinter. It picks the index either from the
 * user or from the first enabled tinter. Any exception while choosing, building or showing the
 * dialog is reported as an error message instead of propagating.
 */
using System;
using Dalmelor.Tinter;
using Dalmelor.Tinter.TinterSelection;
using SoldaTix;

namespace Dalmelor.Housekeeping.Dispenser
{
	public class DispenserMaintenanceLauncher
	{
		private readonly ISettingsWrapper _settingsWrapper;
		private readonly IMessageShower _messageBoxShower;
		private readonly DispenserMaintenanceModel _dispenserMainteanceModel;
		private readonly ITinterSelection _tinterSelection;
		private readonly TinterUtility _tinterUtility;

		public DispenserMaintenanceLauncher(DispenserMaintenanceModel dispenserMainteanceModel, ISettingsWrapper settingsWrapper, IMessageShower messageBoxShower, ITinterSelection tinterSelection, TinterUtility tinterUtility)
		{
			_dispenserMainteanceModel = dispenserMainteanceModel;
			_settingsWrapper = settingsWrapper;
			_messageBoxShower = messageBoxShower;
			_tinterSelection = tinterSelection;
			_tinterUtility = tinterUtility;
		}

		/// <summary>
		/// Leaves every field null; only derived classes can call it.
		/// </summary>
		protected DispenserMaintenanceLauncher()
		{
		}

		public virtual void LaunchDispenserMaintenanceDialog()
		{
			try
			{
				// With more than one enabled direct tinter the user picks one. SelectTinter's
				// result is one-based, hence the minus one, so choice 2 gives index 1.
				var selectedTinterIndex = _tinterUtility.GetNumberOfEnabledDirectTinters() > 1  
					? _tinterSelection.SelectTinter() - 1  
					: _tinterUtility.GetIndexOfFirstEnabledTinter();
				
				var dispenserMaintenanceViewModel = new DispenserMaintenanceViewModel(_dispenserMainteanceModel, _settingsWrapper, _messageBoxShower, selectedTinterIndex);
				var view = new DispenserMaintenanceView {DataContext = dispenserMaintenanceViewModel};
				// ShowDialog blocks until the window is closed.
				view.ShowDialog();
			}
			catch (Exception ex)
			{
				_messageBoxShower.ShowError("Can't load dispenser maintenance", ex.Message);
			}
		}
	}
}
