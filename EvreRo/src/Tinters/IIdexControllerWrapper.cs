using IDD;

namespace EvreRo.Tinters
{
    /// <summary>
    /// Wrapper class around the IDEXController 3 object.
    /// </summary>
    public interface IIdexControllerWrapper
    {
        /// <summary>
        /// Aborts the current dispense job.
        /// </summary>
        void Abort();

        /// <summary>
        /// Starts the dispenser init routine. This will read the base parameters/config from the
        /// ini file and set up the dispenser object.
        /// <para />
        /// This method is asynchronous, the client has to listen for the OnInitDone event to know when
        /// the dispenser is ready to be dispensed from.
        /// </summary>
        void StartInit(string iniFileName);

        /// <summary>
        /// Shows the configuration editor dialog in safe mode.
        /// </summary>
        bool ShowConfigEditorSafe();

        /// <summary>
        /// Shows the configuration editor dialog in unrestricted mode.
        /// </summary>
        bool ShowConfigEditorUnrestricted();

        /// <summary>
        /// Purges the canister identified by the ID.
        /// </summary>
        void Purge(string canisterID);

        /// <summary>
        /// Purges all canisters.
        /// </summary>
        void PurgeAll();

        /// <summary>
        /// Stop/start the agitation motor (Only applies to agitated machines.)
        /// </summary>
        void SetAgitation(bool onOff);

        /// <summary>
        /// Purges only the canisters that have enabled Smart Purging.
        /// </summary>
        void StartPurgeSmart();

        /// <summary>
        /// Resets the Smart Purge timer like a raise to make legacy equal the IDexController wrapper class.
        /// </summary>
        /// <param name="canisterId">The canister identifier.</param>
        void ResetSmartPurgeTimer(string canisterId);

        /// <summary>
        /// Gets the total number of canisters.
        /// </summary>
        int CanisterCount { get; }

        /// <summary>
        /// Gets a Canister by its index (zero based).
        /// </summary>
        /// <param name="index">The index of the canister (zero based)</param>
        Canister2 GetCanisterByIndex(int index);

        /// <summary>
        /// Gets the canister by the port associated with it.
        /// </summary>
        /// <param name="id">An identifier (usually the port) associated with the canister.</param>
        Canister2 GetCanisterById(string id);

        /// <summary>
        /// Gets the canister.
        /// </summary>
        Canister2 GetCanister(int index, string id);

        /// <summary>
        /// Starts the clean nozzle process.
        /// </summary>
        void StartCleanNozzles();

        /// <summary>
        /// Resets the machine to a base state.
        /// </summary>
        void StartReset();

        /// <summary>
        /// Dispenses the currently loaded job.
        /// </summary>
        void StartDispense();

        /// <summary>
        /// Shutdown the machine.
        /// </summary>
        void StartShutdown();

        /// <summary>
        /// Sets the dialog button pressed.
        /// </summary>
        /// <param name="dialogId">The dialog id.</param>
        /// <param name="button">The button.</param>
        void SetDialogButtonPressed(int dialogId, int button);

        /// <summary>
        /// Sets the nozzle to be opened or not (so that the user
        /// can manually clean the nozzle.)
        /// </summary>
        void SetNozzle(bool isOpen);

        /// <summary>
        /// Moves to fill position.
        /// </summary>
        /// <param name="id">The identifier.</param>
        void StartMoveToFillPosition(string id);

        /// <summary>
        /// Gets the state of the can.
        /// </summary>
        TCanState CanState { get; }

        /// <summary>
        /// Gets the is initialized.
        /// </summary>
        bool IsInitialized { get; }

        #region Events

        /// <summary>
        /// Called when [on init done].
        /// </summary>
        event IDispenser2Events_OnInitDoneEventHandler OnInitDone;

        /// <summary>
        /// CAlled when [on purge done].
        /// </summary>
        event IDispenser2Events_OnPurgeDoneEventHandler OnPurgeDone;

        /// <summary>
        /// Called when [on purge all done].
        /// </summary>
        event IDispenser2Events_OnPurgeAllDoneEventHandler OnPurgeAllDone;

        /// <summary>
        /// Called when [on purge smart done].
        /// </summary>
        event IDispenser2Events_OnPurgeSmartDoneEventHandler OnPurgeSmartDone;

        /// <summary>
        /// Called when [on canister empty].
        /// </summary>
        event IDispenser2Events_OnCanisterEmptyEventHandler OnCanisterEmpty;

        /// <summary>
        /// Called when [on canister warning level].
        /// </summary>
        event IDispenser2Events_OnCanisterWarningLevelEventHandler OnCanisterWarningLevel;

        /// <summary>
        /// Called when [on clean nozzles done].
        /// </summary>
        event IDispenser2Events_OnCleanNozzlesDoneEventHandler OnCleanNozzlesDone;

        /// <summary>
        /// Called when [on reset done].
        /// </summary>
        event IDispenser2Events_OnResetDoneEventHandler OnResetDone;

        /// <summary>
        /// Called when [on dispense done].
        /// </summary>
        event IDispenser2Events_OnDispenseDoneEventHandler OnDispenseDone;

        /// <summary>
        /// Called when [on dispense progress].
        /// </summary>
        event IDispenser2Events_OnDispenseProgressEventHandler OnDispenseProgress;

        /// <summary>
        /// Called when [on shutdown done].
        /// </summary>
        event IDispenser2Events_OnShutdownDoneEventHandler OnShutdownDone;

        /// <summary>
        /// Called when [on purge progress].
        /// </summary>
        event IDispenser2Events_OnPurgeProgressEventHandler OnPurgeProgress;

        /// <summary>
        /// Raised when the dispenser shows a dialog; answer it with SetDialogButtonPressed using
        /// the same dialog id.
        /// </summary>
        event IDispenser2Events_OnDialogShowEventHandler OnDialogShow;

        event IDispenser2Events_OnDialogCloseEventHandler OnDialogClose;

        /// <summary>
        /// This interface has no StartFinishDispense, but still exposes its done and progress
        /// events.
        /// </summary>
        event IDispenser2Events_OnFinishDispenseDoneEventHandler OnFinishDispenseDone;
        event IDispenser2Events_OnLogEntryEventHandler OnLogEntry;

        /// <summary>
        /// No StartMoveToCleaningPosition is exposed here, though its done event is.
        /// </summary>
        event IDispenser2Events_OnMoveToFillPositionDoneEventHandler OnMoveToFillPositionDone;
        event IDispenser2Events_OnMoveToCleaningPositionDoneEventHandler OnMoveToCleaningPositionDone;

        /// <summary>
        /// Refill events are exposed without a matching start method on this interface.
        /// </summary>
        event IDispenser2Events_OnFinishRefillProgressEventHandler OnFinishRefillProgress;
        event IDispenser2Events_OnFinishRefillDoneEventHandler OnFinishRefillDone;

        event IDispenser2Events_OnPrepareDispenseProgressEventHandler OnPrepareDispenseProgress;
        event IDispenser2Events_OnPrepareDispenseDoneEventHandler OnPrepareDispenseDone;

        event IDispenser2Events_OnFinishDispenseProgressEventHandler OnFinishDispenseProgress;

        #endregion Events

        /// <summary>
        /// Turns recirculation on or off; the parameter name differs from the one on the dispenser
        /// wrapper.
        /// </summary>
        void SetRecirculation(bool agitated);

        /// <summary>
        /// Returns the current dispense job, which StartDispense dispenses.
        /// </summary>
        IDispenseJob2 GetJob();
    }
}
