/*
 * Adapts one IDD Dispenser2 COM object to the IDispenser2Wrapper interface. Every method and
 * property passes straight to that object and keeps no state of its own, so argument checks, value
 * ranges and failures all come from the driver. Operations that take time run in two halves: a
 * Start call here, and later the driver's Progress and Done events, which the event accessors
 * attach to the COM object through ComAwareEventInfo. Dialogs run the other way: the driver raises
 * OnDialogShow, and the caller answers with SetDialogButtonPressed. IDDConfigShower shows the
 * simplest use: a new wrapper, StartInit with a file, then ShowConfigEditor.
 */
using System.Runtime.InteropServices;
using IDD;
using log4net;
using SoldaTix;


namespace EvreRo.Tinters
{
    /// <summary>
    /// Wraps the IDD dispenser and passes its operations, properties and events through.
    /// </summary>
    internal class Dispenser2Wrapper : IDispenser2Wrapper
    {
        /// <summary>
        /// Each wrapper makes its own COM dispenser object when it is constructed and passes every
        /// call straight to it.
        /// </summary>
        private readonly IDD.Dispenser2 _dispenser2 = new IDD.Dispenser2();

        /// <summary>
        /// The index goes to the driver unchecked, so what counts as a valid index, and what
        /// happens outside that range, is up to the driver; CanisterCount is the count the driver
        /// reports.
        /// </summary>
        public Canister2 GetCanisterByIndex(int index)
        {
            return _dispenser2.GetCanisterByIndex(index);
        }

        /// <summary>
        /// Lookup by string id uses the same kind of canister id that StartPurge,
        /// StartMoveToFillPosition and the other per-canister calls take.
        /// </summary>
        public Canister2 GetCanisterById(string id)
        {
            return _dispenser2.GetCanisterById(id);
        }

        /// <summary>
        /// Abort has no matching Done event in this wrapper, so callers cannot wait on an abort
        /// event from here.
        /// </summary>
        public void Abort()
        {
            _dispenser2.Abort();
        }

        /// <summary>
        /// The Start methods begin an operation; completion is reported through the matching Done
        /// and Progress events below.
        /// </summary>
        public void StartInit(string configFile)
        {
            // The config file name goes through unchanged; OnInitDone is the event that reports
            // the end of initialisation, and IsInitialized can be read afterwards.
            _dispenser2.StartInit(configFile);
        }

        public bool ShowConfigEditor(int userLevel)
        {
            // Unlike the Start calls, this returns the driver's bool directly; IDDConfigShower
            // logs that result after calling it with user level 10.
            return _dispenser2.ShowConfigEditor(userLevel);
        }

        public void StartReset()
        {
            // Completion is reported through OnResetDone.
            _dispenser2.StartReset();
        }

        public void StartDispense()
        {
            // Reports through OnDispenseProgress and OnDispenseDone; the job it works on is the
            // one exposed by the DispenseJob property.
            _dispenser2.StartDispense();
        }

        public void StartPurge(string canisterId)
        {
            // Purges one canister by id; OnPurgeProgress and OnPurgeDone report on it.
            _dispenser2.StartPurge(canisterId);
        }

        public void StartPurgeAll()
        {
            // Reports through OnPurgeAllDone; this wrapper has no progress event named for
            // purge-all.
            _dispenser2.StartPurgeAll();
        }

        public void StartPurgeSmart()
        {
            // Reports through OnPurgeSmartDone, and its timer is the one ResetSmartPurgeTimer
            // resets for a single canister.
            _dispenser2.StartPurgeSmart();
        }

        public void ResetSmartPurgeTimer(string canisterId)
        {
            // A plain setter with no Done event in this wrapper.
            _dispenser2.ResetSmartPurgeTimer(canisterId);
        }

        public void StartCleanNozzles()
        {
            // Completion is reported through OnCleanNozzlesDone.
            _dispenser2.StartCleanNozzles();
        }

        public void StartMoveToFillPosition(string canisterId)
        {
            // Completion is reported through OnMoveToFillPositionDone.
            _dispenser2.StartMoveToFillPosition(canisterId);
        }

        public void StartMoveToCleaningPosition(string canisterId)
        {
            // Completion is reported through OnMoveToCleaningPositionDone.
            _dispenser2.StartMoveToCleaningPosition(canisterId);
        }

        public void SetAgitation(bool onOff)
        {
            // A plain on/off setter; no event in this wrapper reports that the change took effect.
            _dispenser2.SetAgitation(onOff);
        }

        public void SetRecirculation(bool onOff)
        {
            // Same as SetAgitation, but for recirculation; there is no confirming event here
            // either.
            _dispenser2.SetRecirculation(onOff);
        }

        public void StartShutdown()
        {
            // Completion is reported through OnShutdownDone.
            _dispenser2.StartShutdown();
        }

        /// <summary>
        /// Passes the user's choice back to the driver for a dialog it raised through OnDialogShow.
        /// </summary>
        public void SetDialogButtonPressed(int dialogId, int button)
        {
            // The dialogId should be the one the driver gave in OnDialogShow; the button value
            // goes through without any check here.
            _dispenser2.SetDialogButtonPressed(dialogId, button);
        }

        public void SetNozzle(bool opened)
        {
            // A plain setter for the nozzle state, with no event of its own in this wrapper.
            _dispenser2.SetNozzle(opened);
        }

        public void StartFinishRefill(string canisterId)
        {
            // Reports through OnFinishRefillProgress and OnFinishRefillDone.
            _dispenser2.StartFinishRefill(canisterId);
        }

        public void StartPrepareDispense()
        {
            // Reports through OnPrepareDispenseProgress and OnPrepareDispenseDone.
            _dispenser2.StartPrepareDispense();
        }

        public void StartFinishDispense()
        {
            // Reports through OnFinishDispenseProgress and OnFinishDispenseDone.
            _dispenser2.StartFinishDispense();
        }

        /// <summary>
        /// Each read goes to the COM object, so the value reflects the driver at the moment of the
        /// read; the wrapper caches nothing.
        /// </summary>
        public string Id => _dispenser2.Id;

        public string DispenserType => _dispenser2.DispenserType;

       

        public string SerialCode => _dispenser2.SerialCode;

        public bool IsInitialized => _dispenser2.IsInitialized;

        /// <summary>
        /// Returns whatever job object the driver exposes; StartDispense works on this job.
        /// </summary>
        public DispenseJob2 DispenseJob => _dispenser2.DispenseJob;

        public TCanState CanState => _dispenser2.CanState;

        /// <summary>
        /// Read from the driver each time; it sets the range that indexes for GetCanisterByIndex
        /// come from.
        /// </summary>
        public int CanisterCount => _dispenser2.CanisterCount;

        /// <summary>
        /// The only property in the wrapper that can be written as well as read.
        /// </summary>
        public int LocaleID
        {
            get => _dispenser2.LocaleID;
            // Writes go straight to the driver's LocaleID, with no check of the value here.
            set => _dispenser2.LocaleID = value;
        }

		#region Events

		/// <summary>
		/// COM events are reached through ComAwareEventInfo on the IDispenser2Events_Event
		/// interface; the event name string must match the COM event exactly, or subscribing fails
		/// at run time.
		/// </summary>
		public event IDispenser2Events_OnLogEntryEventHandler OnLogEntry
        {
            // A new ComAwareEventInfo is built on every add and every remove and is never cached.
            // Adding an event to this region means changing both the delegate type and the name
            // string together.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnLogEntry").AddEventHandler(_dispenser2,value); }
            // Removal looks up the event the same way; a handler has to be removed with the same
            // delegate it was added with.
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnLogEntry").RemoveEventHandler(_dispenser2,value); }
        }

        /// <summary>
        /// Subscribe before calling StartInit; a handler added after the driver has already raised
        /// this event will not see it.
        /// </summary>
        public event IDispenser2Events_OnInitDoneEventHandler OnInitDone
        {
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnInitDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnInitDone").RemoveEventHandler(_dispenser2,value); }
        }

        /// <summary>
        /// Pairs with StartReset.
        /// </summary>
        public event IDispenser2Events_OnResetDoneEventHandler OnResetDone
        {
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnResetDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnResetDone").RemoveEventHandler(_dispenser2,value); }
        }

        /// <summary>
        /// Progress events may fire many times before the single matching Done event.
        /// </summary>
        public event IDispenser2Events_OnDispenseProgressEventHandler OnDispenseProgress
        {
            // Fires while StartDispense runs and may come many times; OnDispenseDone ends the
            // sequence.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnDispenseProgress").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnDispenseProgress").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnDispenseDoneEventHandler OnDispenseDone
        {
            // The single completion event for StartDispense.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnDispenseDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnDispenseDone").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnPurgeDoneEventHandler OnPurgeDone
        {
            // The completion event for StartPurge on one canister; OnPurgeProgress is its progress
            // event.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPurgeDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPurgeDone").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnPurgeAllDoneEventHandler OnPurgeAllDone
        {
            // The completion event for StartPurgeAll.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPurgeAllDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPurgeAllDone").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnPurgeSmartDoneEventHandler OnPurgeSmartDone
        {
            // The completion event for StartPurgeSmart.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPurgeSmartDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPurgeSmartDone").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnCleanNozzlesDoneEventHandler OnCleanNozzlesDone
        {
            // The completion event for StartCleanNozzles.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnCleanNozzlesDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnCleanNozzlesDone").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnMoveToFillPositionDoneEventHandler OnMoveToFillPositionDone
        {
            // The completion event for StartMoveToFillPosition.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnMoveToFillPositionDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnMoveToFillPositionDone").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnMoveToCleaningPositionDoneEventHandler OnMoveToCleaningPositionDone
        {
            // The completion event for StartMoveToCleaningPosition.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnMoveToCleaningPositionDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnMoveToCleaningPositionDone").RemoveEventHandler(_dispenser2,value); }
        }

        /// <summary>
        /// Canister level events come from the driver itself, not from a call made through this
        /// wrapper.
        /// </summary>
        public event IDispenser2Events_OnCanisterWarningLevelEventHandler OnCanisterWarningLevel
        {
            // Can arrive at any time while the driver runs, not only after one of this wrapper's
            // Start calls.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnCanisterWarningLevel").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnCanisterWarningLevel").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnCanisterEmptyEventHandler OnCanisterEmpty
        {
            // Raised by the driver on its own, like OnCanisterWarningLevel.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnCanisterEmpty").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnCanisterEmpty").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnShutdownDoneEventHandler OnShutdownDone
        {
            // The completion event for StartShutdown.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnShutdownDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnShutdownDone").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnDialogShowEventHandler OnDialogShow
        {
            // Raised by the driver; the handler's answer goes back through SetDialogButtonPressed
            // with the same dialog id.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnDialogShow").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnDialogShow").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnDialogCloseEventHandler OnDialogClose
        {
            // Raised by the driver when it closes a dialog, which it can do without any call to
            // SetDialogButtonPressed from this side.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnDialogClose").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnDialogClose").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnPurgeProgressEventHandler OnPurgeProgress
        {
            // The only progress event in this wrapper for purging; it is named for purges in
            // general, and no separate one exists for purge-all or smart purge.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPurgeProgress").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPurgeProgress").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnFinishRefillProgressEventHandler OnFinishRefillProgress
        {
            // Progress for StartFinishRefill; OnFinishRefillDone ends the sequence.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnFinishRefillProgress").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnFinishRefillProgress").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnFinishRefillDoneEventHandler OnFinishRefillDone
        {
            // The completion event for StartFinishRefill.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnFinishRefillDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnFinishRefillDone").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnPrepareDispenseProgressEventHandler OnPrepareDispenseProgress
        {
            // Progress for StartPrepareDispense, before OnPrepareDispenseDone.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPrepareDispenseProgress").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPrepareDispenseProgress").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnPrepareDispenseDoneEventHandler OnPrepareDispenseDone
        {
            // The completion event for StartPrepareDispense.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPrepareDispenseDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnPrepareDispenseDone").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnFinishDispenseProgressEventHandler OnFinishDispenseProgress
        {
            // Progress for StartFinishDispense, before OnFinishDispenseDone.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnFinishDispenseProgress").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnFinishDispenseProgress").RemoveEventHandler(_dispenser2,value); }
        }

        public event IDispenser2Events_OnFinishDispenseDoneEventHandler OnFinishDispenseDone
        {
            // The completion event for StartFinishDispense, and the last event in the region.
            add { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnFinishDispenseDone").AddEventHandler(_dispenser2,value); }
            remove { new System.Runtime.InteropServices.ComAwareEventInfo(typeof(IDD.IDispenser2Events_Event), "OnFinishDispenseDone").RemoveEventHandler(_dispenser2,value); }
        }

        #endregion
    }
}
