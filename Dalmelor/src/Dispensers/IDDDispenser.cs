/*
 * Drives a dispenser through a controller wrapper. Operations start an asynchronous controller
 * call and return; controller events later clear DispenserBusy and report the result through a
 * stored callback. All user interface work is marshalled onto the dispatcher captured when the
 * object is built. Tint first initializes the controller if needed, then checks canister levels,
 * builds the job, starts dispensing and shows a cancel prompt. Completion is counted from progress
 * events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using log4net;
using SoldaTix;
using Dalmelor.Properties;
using EvreRo.Tinters;
using SoldaTix.Utility;

namespace Dalmelor.Dispensers {
	partial class IDDDispenser : DispenserBase {
		private static readonly ILog Log = LogManager.GetLogger(typeof (IDDDispenser));

		/// <summary>
		/// Replaceable hook, called once per instance while fields are initialized, so a
		/// replacement must be set before construction.
		/// </summary>
		public static CreateFileUtilsDelegate CreateFileUtils = () => new FileUtils();
		private readonly IFileUtils _fileUtils = CreateFileUtils();
		private readonly ISettingsWrapper _settings;

		#region fields

		/// <summary>
		/// Set by the constructor and read by the factory to reuse the object. It is cleared when
		/// initialization fails and when a shutdown starts.
		/// </summary>
		internal static IDDDispenser _instance;
		private readonly Dispatcher _dispatcher;
		private readonly IMessageShower _messageShower;

		private bool _agitated;
		/// <summary>
		/// Close action handed back by the message shower for the prompt currently shown by the
		/// dispenser. OnDialogClosed runs it and then clears it.
		/// </summary>
		private Action _closeMessageAction;
		/// <summary>
		/// Number of ingredients reported as completed in the current tint. Tint resets it to 0
		/// before the dispense starts.
		/// </summary>
		private int _colorantsProcessed;

		private System.Windows.Window _messageBoxNoButtons;

		private bool _recirulation;
		private IFormulaColorItem _formulaColorItemToTint;
		/// <summary>
		/// Single result slot shared by purge, purge all, smart purge, nozzle cleaning, reset and
		/// shutdown. Starting another of these operations replaces the pending callback.
		/// </summary>
		private Action<int, string> _callbackAction;
		private Action<int, string, string> _tintDoneCallback;
		/// <summary>
		/// Closes the cancel prompt that Tint shows. DispenserDispenseDone and the abort action use
		/// it.
		/// </summary>
		private Action _closeAbortTintMessage;
		private DateTime _lastDispensed;
		private readonly IIdexControllerWrapper _idxController;

		#endregion

		/// <summary>
		/// Replaceable factory for the controller wrapper, invoked once in each constructor.
		/// </summary>
		public static CreateIdexControllerWrapperHandler CreateIdexControllerWrapper = () => new IdexControllerWrapper();

		/// <summary>
		/// Opens the controller through the replaceable hook and routes every dispenser event to its
		/// handler below. Built on the UI thread, whose dispatcher shows the dispenser's messages.
		/// </summary>
		public IDDDispenser(int dispenserIndex, IMessageShower messageShower) : base(dispenserIndex) {
			_settings = Settings;
			_messageShower = messageShower;
			_dispatcher = Dispatcher.CurrentDispatcher;
			_idxController = CreateIdexControllerWrapper();
			_idxController.OnInitDone += DispenserInitDone;
			_idxController.OnResetDone += DispenserResetDone;
			_idxController.OnPurgeDone += DispenserPurgeDone;
			_idxController.OnPurgeAllDone += DispenserPurgeAllDone;
			_idxController.OnPurgeSmartDone += DispenserPurgeSmartDone;
			_idxController.OnPurgeProgress += DispenserPurgeProgress;
			_idxController.OnCleanNozzlesDone += DispenserCleanNozzlesDone;
			_idxController.OnCanisterEmpty += DispenserCanisterEmpty;
			_idxController.OnCanisterWarningLevel += DispenserCanisterWarningLevel;
			_idxController.OnDispenseProgress += DispenserDispenseProgress;
			_idxController.OnDispenseDone += DispenserDispenseDone;
			_idxController.OnShutdownDone += DispenserShutdownDone;
			_idxController.OnDialogShow += OnShowDialog;
			_idxController.OnDialogClose += OnDialogClosed;
			_instance = this;
		}
		public bool Initializing { get; private set; }

		/// <summary>
		/// Blocks the calling thread, polling every 250 ms, until DispenserInitDone clears
		/// DispenserBusy. That event clears the flag on success and on failure, so the loop ends
		/// either way. It returns at once if the controller is already initialized.
		/// </summary>
		private void InitAndWait() {
			if (_idxController.IsInitialized) {
				return;
			}
			DispenserBusy = true;
			StartInit();
			while (DispenserBusy) {
				System.Threading.Thread.Sleep(250);
				System.Threading.Thread.Yield();
			}
		}

		#region callbacks

		#region events

		private static void DispenserPurgeProgress(string canisterId, bool completed) {
			Log.InfoFormat("DispenserPurgeProgress canisterID: {0} completed: {1}", canisterId, completed);
		}

		private void DispenserShutdownDone(int resultCode, string errorText) {
			Log.Info("DispenserShutdownDone");
			GeneralCallback(resultCode, errorText);
		}

		private void DispenserCanisterEmpty(string canisterId) {
			Log.InfoFormat("DispenserCanisterEmpty canisterID: {0}", canisterId);
            ShowWarning(string.Format(Strings.CanisterEmpty, canisterId));
		}

		private void DispenserCanisterWarningLevel(string canisterId) {
			Log.InfoFormat("DispenserCanisterWarningLevel with CanisterID: {0}", canisterId);
            ShowWarning(string.Format(Strings.CanisterWarningLevel, canisterId));
		}

		/// <summary>
		/// Dispatcher.Invoke is synchronous, so the event handler waits until the message has been
		/// shown on the dispatcher thread.
		/// </summary>
		private void ShowWarning(string message) {
			Invoke(() => _messageShower.ShowWarning(message));
		}

		private void ShowError(string message) {
			Invoke(() => _messageShower.ShowError(message));
		}

		private void DispenserMoveToCleaningPositionDone(int resultCode, string errorText) {
			Log.Info("DispenserMoveToCleaningPositionDone");
			GeneralCallback(resultCode, errorText);
		}

		private void DispenserMoveToFillPositionDone(int resultCode, string errorText) {
			Log.Info("DispenserMoveToFillPositionDone");
			GeneralCallback(resultCode, errorText);
		}

		private void DispenserCleanNozzlesDone(int resultCode, string errorText) {
			Log.Info("DispenserCleanNozzlesDone");
			GeneralCallback(resultCode, errorText);
		}

		private void DispenserPurgeSmartDone(int resultCode, string errorText) {
			Log.Info("DispenserPurgeSmartDone");
			GeneralCallback(resultCode, errorText);
		}

		private void DispenserPurgeAllDone(int resultCode, string errorText) {
			Log.Info("DispenserPurgeAllDone");
			GeneralCallback(resultCode, errorText);
		}

		private void DispenserPurgeDone(int resultCode, string errorText) {
			Log.Info("DispenserPurgeDone");
			GeneralCallback(resultCode, errorText);
		}

		/// <summary>
		/// Order matters: the error is shown first, then the stored callback runs, and
		/// DispenserBusy is cleared last. A callback that calls Purge therefore still sees the
		/// dispenser as busy and gets DispenserBusyException.
		/// </summary>
		private void GeneralCallback(int resultCode, string errorText) {
			ProcessIDDError(resultCode, errorText);
			_callbackAction.Invoke(resultCode, errorText);
			DispenserBusy = false;
		}

		/// <summary>
		/// Reached from the controller's own done event, from progress counting, from a dialog
		/// press of button 1, from the abort action, from a failed StartDispense and from
		/// CheckForTimeout. It closes the cancel prompt, hands the result to the tint callback and
		/// clears the busy flag.
		/// </summary>
		private void DispenserDispenseDone(int resultCode, string errorText, string errorSource) {
			if (_closeAbortTintMessage != null) {
				Invoke(_closeAbortTintMessage);
			}
            Log.InfoFormat("DispenserDispenseDone");
			if (resultCode != 0) {
				Log.ErrorFormat("Error: {0}: {1}", resultCode, errorText);
				Log.ErrorFormat("ErrorSource: {0}", errorSource);
			}

			_tintDoneCallback.Invoke(resultCode, errorText, errorSource);
			DispenserBusy = false;
		}

		/// <summary>
		/// The threshold is checked on every event, not only on completed ones. For example, with
		/// three pigments, the third completed event makes 3 &gt;= 3 and reports the tint done with
		/// code 0.
		/// </summary>
		private void DispenserDispenseProgress(int ingredientIndex, string ingredientComponentId, double amountDispensed, IDD.TAmountUnit amountDispensedUnit, string canisterId, bool completed) {
			_lastDispensed = DateTime.Now;
            Log.InfoFormat("DispenserDispenseProgress IngredientIndex: {0} ingredientComponentId: {1} amountDispensed: {2} amountDispensedUnit: {3} canisterId: {4} completed: {5}",
                ingredientIndex, ingredientComponentId, amountDispensed, amountDispensedUnit, canisterId, completed);
			if (completed) {
				_colorantsProcessed++;
			}
			if (_colorantsProcessed >= _formulaColorItemToTint.PigmentQuantityList.Count) {
				DispenserDispenseDone(0, "", "");
			}
		}

		/// <summary>
		/// Reports a failed dispense, with the same code 4001 that the abort path uses, only when
		/// the controller reports the can as absent. Otherwise it does nothing.
		/// </summary>
		private void CheckForTimeout(object obj) {
			if (_idxController.CanState == IDD.TCanState.CanAbsent) {
				Log.Error("Can removed. Dispense failed");
				ShowError(Strings.CanRemovedError);
				Invoke(() => DispenserDispenseDone(4001, Strings.CanRemovedError, "Dispense"));
			}
        }

        /// <summary>
        /// Unlike GeneralCallback, the busy flag is cleared before the error is shown and the
        /// callback runs, so the callback may start a new operation.
        /// </summary>
        private void DispenserResetDone(int resultCode, string errorText) {
            Log.InfoFormat("IDD Reset Done");
			DispenserBusy = false;
			ProcessIDDError(resultCode, errorText);
			_callbackAction.Invoke(resultCode, errorText);
		}

		/// <summary>
		/// The busy flag is cleared first so the polling loop in InitAndWait can exit. On a nonzero
		/// result, clearing _instance makes the factory build a new object next time. No caller
		/// callback is stored for initialization.
		/// </summary>
		private void DispenserInitDone(int resultCode, string errorText) {
			Log.Info("DispenserInitDone");
			DispenserBusy = false;
			if (resultCode != 0) {
				_instance = null;
			}
			ProcessIDDError(resultCode, errorText);
		}

		/// <summary>
		/// A result code of 0 means success and is ignored. Any other code is logged and then shown
		/// on the dispatcher thread.
		/// </summary>
		private void ProcessIDDError(int resultCode, string errorText) {
			if (resultCode == 0) {
				return;
			}
			
			Log.ErrorFormat("IDD Error {0}: {1}", resultCode, errorText);
			ShowError(string.Format("IDD Error {0}: {1}", resultCode, errorText));
		}
		#endregion
		#endregion

		#region properties
		public bool DispenserBusy { get; private set; }

		public static IDDDispenser Instance {
			get { return _instance; }
		}

		public override bool IsRecirculateSupported {
			get { return true; }
		}

		public void StartInit() {
            Log.InfoFormat("StartInit");
			_idxController.StartInit(DispenserFile);
			DispenserBusy = true;
		}

		/// <summary>
		/// Joins the per-dispenser path and file name taken from settings arrays, both indexed by
		/// DispenserIndex.
		/// </summary>
		private string DispenserFile {
			get {
				string path = _fileUtils.PathCombine(_settings.DispenserPath[DispenserIndex], _settings.DispenserFile[DispenserIndex]);
				return path;
			}
		}

		public override bool Recirculate {
			get { return _recirulation; }
			set {
				_recirulation = value;
				_idxController.SetRecirculation(_recirulation);
			}
		}

		public override bool IsPurgeSupported {
			get { return true; }
		}

        public override bool IsPurgeAllSupported {
		    get { return true; }
		}

        public override bool IsSmartPurgeSupported {
			get { return true; }
		}

		public override bool IsCleanNozzlesSupported {
			get { return true; }
		}

		public override bool IsAgitationSupported {
			get { return true; }
		}

        public override bool IsResetSupported {
            get { return true; }
		}

		public override bool IsShutdownSupported {
			get { return true; }
		}

        #endregion

        public void CleanUp() {

		}

        /// <summary>
        /// Runs on the dispatcher thread. Clearing the stored close action afterwards makes a
        /// repeated close event do nothing.
        /// </summary>
        private void OnDialogClosed(int dialogid) {
            if (_messageBoxNoButtons != null) {
                Invoke(() => {
                    _messageBoxNoButtons.Close();
                    _messageBoxNoButtons = null;
                    _idxController.SetDialogButtonPressed(dialogid, 0);
                });
            }

            if (_closeMessageAction != null) {
                Invoke(() => {
                    _closeMessageAction();
                    _closeMessageAction = null;
                });
            }
		}

		/// <summary>
		/// The controller passes the button captions as an object, cast here to a string array. An
		/// empty array shows an information box with no buttons; its close action is kept for
		/// OnDialogClosed. Otherwise the first one or two captions become the dialog buttons.
		/// </summary>
		private void OnShowDialog(int dialogid, int msgid, string msgtext, ref object buttons, IDD.TMessageIcon icon) {
			string[] messageButtonArray = buttons as string[];
			if (messageButtonArray.Length == 0) {
				var action = new Action(() => _messageShower.ShowMessageBoxWithCloseAction(msgtext, "", "",
					SoldaTix.MessageDialogs.EMessageBoxType.Information, null, out _closeMessageAction));
				Invoke(action);
				return;
			}
			string firstButton = messageButtonArray.Length < 1 ? "OK" : messageButtonArray[0];
			string secondButton = messageButtonArray.Length > 1 ? messageButtonArray[1] : "";
			Invoke(() => ShowDispenserDialog(msgtext, dialogid, firstButton, secondButton));
		}

		private void BeginInvoke(Action action) {
			_dispatcher.BeginInvoke(action);
		}

		private void Invoke(Action action) {
			_dispatcher.Invoke(action);
		}

		/// <summary>
		/// Every button press is forwarded to the controller. Pressing index 1 also reports the
		/// tint as finished with code 0 first.
		/// </summary>
		private void ShowDispenserDialog(string msgText, int dialogID, string firstButton, string secondButton) {
			Action<int> action = buttonIndex => {if (buttonIndex == 1)
			                                     {
			                                     	DispenserDispenseDone(0, "", "");
			                                     }
                                                 _idxController.SetDialogButtonPressed(dialogID, buttonIndex);
											 	};
			_messageShower.ShowMessageBoxWithCloseAction(msgText, firstButton, secondButton, SoldaTix.MessageDialogs.EMessageBoxType.Warning, action, out _closeMessageAction);
		}

		/// <summary>
		/// Each call flips agitation on or off. DispenserBusy mirrors the new state, so Purge is
		/// refused while agitation is on.
		/// </summary>
		public override void Agitate() {
			_agitated = !_agitated;
			_idxController.SetAgitation(_agitated);
			DispenserBusy = _agitated;
		}

        /// <summary>
        /// Synchronous apart from the dispense itself. The result arrives later through
        /// tintDoneCallback via DispenserDispenseDone.
        /// </summary>
        public void Tint(IFormulaColorItem formulaColorItem, Action<int, string, string> tintDoneCallback, Action<string> canisterEmptyCallback, Action<string> canisterWarningCallback) {
			DispenserBusy = true;
			if (!_idxController.IsInitialized) {
				InitAndWait();
				if (!_idxController.IsInitialized) {
					// The init error is already shown; throwing lets the caller enable tinting again.
					DispenserBusy = false;
					throw new DispenserNotInitializedException();
				}
			}

			_formulaColorItemToTint = formulaColorItem;
            _tintDoneCallback = tintDoneCallback;

            // The controller's job is cleared so no ingredients from an earlier tint carry over.
            IDD.IDispenseJob2 job = _idxController.GetJob();
			job.Clear();

			try {
				// Stops at the first pigment whose canister would fall below its minimum level.
				// For example, current 500, amount 450 and minimum 100 gives 50 < 100, so nothing
				// is dispensed and canisterEmptyCallback is told which pigment is short.
				foreach (IPigmentQuantity pigmentQuantity in formulaColorItem.PigmentQuantityList
					.Select(pigmentQuantity => new {pigmentQuantity, amount = pigmentQuantity.Amount * WombatConstants.OuncesInLiter})
					.Select(a => new {a, canister = _idxController.GetCanisterById(a.pigmentQuantity.PigmentName)})
					.Where(a => a.canister.CurrentLevel - a.a.amount < a.canister.MinimumLevel)
					.Select(a => a.a.pigmentQuantity)) {
					IPigmentQuantity missingPigment = pigmentQuantity;
					Invoke(() => canisterEmptyCallback.Invoke(string.Format(Strings.NotEnoughColorantInCanister, missingPigment.PigmentName)));
					DispenserBusy = false;
					return;
				}
				
			}
			catch (NullReferenceException) {
				DispenserBusy = false;
				ShowError(Strings.NotAbleToCheckColorantLevels);
				return;
			}

			// Each pigment becomes one ingredient, with the same scaled amount used in the level
			// check and zero minimum, maximum and priority.
			foreach (IPigmentQuantity pigmentQuantity in formulaColorItem.PigmentQuantityList) {
				IDD.Ingredient2 ingredient = job.AddIngredient();
				double amount = pigmentQuantity.Amount * WombatConstants.OuncesInLiter;
				Log.InfoFormat("Preparing to dispense {0} for colorant {1}", amount, pigmentQuantity.PigmentName);
				ingredient.ComponentId = pigmentQuantity.PigmentName;
				ingredient.PreferredAmount = amount;
				ingredient.MaximumAmount = 0;
				ingredient.MinimumAmount = 0;
				ingredient.Priority = 0;
			}

			_colorantsProcessed = 0;
			// Runs when the cancel prompt's button is pressed. It aborts the controller, closes
			// the prompt and reports code 4001 with the text "Aborted".
			Action<int> abortAction = buttonPressed => {
				_idxController.Abort();
				_closeAbortTintMessage.Invoke();
				DispenserDispenseDone(4001, "Aborted", ""); 
			};
			try {
				_idxController.StartDispense();
			
			}
			catch (System.Runtime.InteropServices.COMException comException) {
				_messageShower.ShowError(comException.Message);
				DispenserDispenseDone(comException.ErrorCode, comException.Message, comException.Source);
				return;
			}

			// The prompt is shown only after the dispense has started. Its close action is stored
			// so that completion can close it.
			_messageShower.ShowCancelMessageWithCloseAction(Strings.CancelDispenseJob, Strings.Cancel , abortAction, out _closeAbortTintMessage);
		}

		/// <summary>
		/// If the controller was never initialized, success is reported at once. Otherwise
		/// completion arrives through DispenserShutdownDone. Instance becomes null as soon as the
		/// shutdown starts.
		/// </summary>
		public override void Shutdown(Action<int, string> shutdownComplete) {
            Log.Info("Shutdown");
			if (!_idxController.IsInitialized) {
				shutdownComplete.Invoke(0, "OK");
				return;
			}
			_callbackAction = shutdownComplete;
			_idxController.StartShutdown();
			_instance = null;
		}

		/// <summary>
		/// Runs synchronously: the canister is refilled to its maximum level and the controller's
		/// return code and text go straight to the callback. DispenserBusy is left unchanged.
		/// </summary>
		public override void FillToMax(string canister, Action<int, string> callbackAction) {
			if (canister == null) {
				throw new ArgumentNullException("canister");
			}
			if (callbackAction == null) {
				throw new ArgumentNullException("callbackAction");
			}

			var idxCanister = _idxController.GetCanisterById(canister);
			int returncode;
			string errorText;
			idxCanister.Refill(idxCanister.MaximumLevel, out returncode, out errorText);
			callbackAction(returncode, errorText);
		}

		/// <summary>
		/// There is no busy or initialization check here; the reset result arrives through
		/// DispenserResetDone.
		/// </summary>
		public override void Reset(Action<int, string> resetCallback) {
			DispenserBusy = true;
			_callbackAction = resetCallback;
            _idxController.StartReset();
		}

		/// <summary>
		/// The checks run in order: the arguments are checked for null, then the controller must be
		/// initialized, then the dispenser must be idle. A failing check throws before any state
		/// changes.
		/// </summary>
		public override void Purge(string canister, Action<int, string> callbackAction) {
			if (canister == null) {
				throw new ArgumentNullException("canister");
			}
			if (callbackAction == null) {
				throw new ArgumentNullException("callbackAction");
			}
			if (!_idxController.IsInitialized) {
				throw new DispenserNotInitializedException();
			}
			if (DispenserBusy) {
				throw new DispenserBusyException();
			}
			DispenserBusy = true;
			_callbackAction = callbackAction;
            Log.Info("Starting purge for " + canister);
			_idxController.Purge(canister);
		}

		/// <summary>
		/// Controller canisters are indexed from 0 while CanisterNum counts from 1, so index 0
		/// becomes canister 1. Levels are narrowed from double to float, the colour is always
		/// white, and the list is delivered synchronously.
		/// </summary>
		public override void GetCanisterSettings(Action<List<CanisterSettingsItem>> canisterAction) {

			var canisterSettingsItems = new List<CanisterSettingsItem>();

            for (short index = 0; index < _idxController.CanisterCount; index++) {
				IDD.Canister2 idxCanister = _idxController.GetCanisterByIndex(index);
				Log.Debug("Canister " + idxCanister.ComponentId);
                var newCanister = new CanisterSettingsItem {
                    ARGB = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.White),
					CanisterNum = (short)(index + 1),
					DispenserNum = (short)DispenserIndex,
					EmptyLevel = (float)idxCanister.MinimumLevel,
					PigmentID = idxCanister.ComponentId,
					WarningLevel = (float)idxCanister.WarningLevel,
					CurrentVolume = (float)idxCanister.CurrentLevel,
					CanVolume = (float)idxCanister.MaximumLevel,
                    ComponentDensity = idxCanister.ComponentDensity,
                    LastRefill = idxCanister.LastRefill
				};
				canisterSettingsItems.Add(newCanister);
			}
			canisterAction.Invoke(canisterSettingsItems);
		}

		/// <summary>
		/// Maps the 1-based CanisterNum back to a controller index, so canister 3 becomes index 2.
		/// Only the current level is written; dispenserNum is not used, and the result is always 0.
		/// </summary>
		public override void UpdateCanisterItem(CanisterSettingsItem canisterSettingsItem, int dispenserNum, Action<int, string> updateCallback) {
			var idxCanister = _idxController.GetCanisterByIndex(canisterSettingsItem.CanisterNum - 1);
			idxCanister.CurrentLevel = canisterSettingsItem.CurrentVolume;
			updateCallback.Invoke(0, "");
		}

		public override void SmartPurge(Action<int, string> action) {
			if (action == null) {
				throw new ArgumentNullException("action");
			}
			DispenserBusy = true;
			_callbackAction = action;
			_idxController.StartPurgeSmart();
		}

		public override void CleanNozzles(Action<int, string> cleanCallback) {
			DispenserBusy = true;
			_callbackAction = cleanCallback;
			_idxController.StartCleanNozzles();
		}

		public override void PurgeAll(Action<int, string> purgeCallback) {
			if (purgeCallback == null) {
				throw new ArgumentNullException("purgeCallback");
			}
			_callbackAction = purgeCallback;
			DispenserBusy = true;
			_idxController.PurgeAll();
		}
	}
}
