using IDD;
using System;

namespace EvreRo.Tinters
{
  /// <summary>
  /// Wrapper around The neoDispense2 (dispenser 2 engine) COM object.
  /// 
  /// This class is provided so that developers have a localized place to poke
  /// at the COM interfaces when creating CAPI or ECAPI implementations.
  /// </summary>
  /// <remarks>
  /// Wraps up the .Net 4 specific bugs when accessing the Idispenser2 com object.
  /// 
  /// See http://stackoverflow.com/questions/7333856/embedded-interop-assembly-does-not-work-on-windows-7-64-bit for details.
  /// </remarks>
  public interface IDispenser2Wrapper
  {
    #region Public Properties

    /// <summary>
    /// Gets the id.
    /// </summary>
    string Id { get; }

    /// <summary>
    /// Gets the type of the dispenser.
    /// </summary>
    /// <value>
    /// The type of the dispenser.
    /// </value>
    string DispenserType { get; }

    /// <summary>
    /// Gets the serial code.
    /// </summary>
    /// <value>
    /// The serial code.
    /// </value>
    string SerialCode { get; }

    /// <summary>
    /// Gets a value indicating whether this instance is initialized.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
    /// </value>
    bool IsInitialized { get; }

    /// <summary>
    /// Gets the dispense job.
    /// </summary>
    DispenseJob2 DispenseJob { get; }

    /// <summary>
    /// Gets the state of the can.
    /// </summary>
    /// <value>
    /// The state of the can.
    /// </value>
    TCanState CanState { get; }

    /// <summary>
    /// Gets the canister count.
    /// </summary>
    int CanisterCount { get; }

    /// <summary>
    /// Sets/Gets the locale id. This must be set by a client application.
    /// </summary>
    int LocaleID { get; set; }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Gets the canister by index.
    /// </summary>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    Canister2 GetCanisterByIndex(int index);

    /// <summary>
    /// Gets the canister by id.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns></returns>
    Canister2 GetCanisterById(string id);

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
    void StartInit(string configFile);

    /// <summary>
    /// Presents the config editor to the user.
    /// </summary>
    /// <param name="userLevel">The user level.</param>
    /// <exception cref="System.ArgumentNullException">Thrown if configFileName is null.</exception>
    /// <exception cref="System.IO.FileNotFoundException">Thrown if configFileName does not exist.</exception>
    bool ShowConfigEditor(int userLevel);

    /// <summary>
    /// Starts the reset.
    /// </summary>
    void StartReset();

    /// <summary>
    /// Starts the dispense.
    /// </summary>
    void StartDispense();

    /// <summary>
    /// Starts the purge of a single canister.
    /// </summary>
    void StartPurge(string canisterId);

    /// <summary>
    /// Starts the purge all.
    /// </summary>
    void StartPurgeAll();

    /// <summary>
    /// Starts the purge smart.
    /// </summary>
    void StartPurgeSmart();

    /// <summary>
    /// Resets smart purge timer.
    /// </summary>
    /// <param name="canisterId">The canister identifier.</param>
    void ResetSmartPurgeTimer(string canisterId);

    /// <summary>
    /// Starts the clean nozzles.
    /// </summary>
    void StartCleanNozzles();

    /// <summary>
    /// Starts the move to fill position.
    /// </summary>
    /// <param name="canisterId">The canister id, null to stio at the current can</param>
    void StartMoveToFillPosition(string canisterId);

    /// <summary>
    /// Starts the move to cleaning position.
    /// </summary>
    /// <param name="canisterId">The canister identifier (Null to stay at the current can.</param>
    void StartMoveToCleaningPosition(string canisterId);

    /// <summary>
    /// Sets the agitation.
    /// </summary>
    /// <param name="onOff">if set to <c>true</c> [on off].</param>
    void SetAgitation(bool onOff);

    /// <summary>
    /// Sets the recirculation.
    /// </summary>
    /// <param name="onOff">if set to <c>true</c> [on off].</param>
    void SetRecirculation(bool onOff);

    /// <summary>
    /// Turns off the Fluidics/Purging motors and positions
    /// the carrier out of the way - but still over the active
    /// canister.
    /// </summary>
    void StartShutdown();

    /// <summary>
    /// Sets the dialog button pressed.
    /// </summary>
    /// <param name="dialogId">The dialog id.</param>
    /// <param name="button">The button.</param>
    void SetDialogButtonPressed(int dialogId, int button);

    /// <summary>
    /// Sets the nozzle.
    /// </summary>
    /// <param name="opened">if set to <c>true</c> [opened].</param>
    void SetNozzle(bool opened);

	/// <summary>
	/// Starts the finish refill.
	/// </summary>
	/// <param name="canisterId">The canister id.</param>
	void StartFinishRefill(string canisterId);

    /// <summary>
    /// Dispense may be split into prepare and finish stages; OnPrepareDispenseDone and
    /// OnFinishDispenseDone report when each stage ends.
    /// </summary>
    void StartPrepareDispense();

    /// <summary>
    /// Completion comes through OnFinishDispenseDone, as the Start prefix marks an asynchronous
    /// call.
    /// </summary>
    void StartFinishDispense();

    #endregion Public Methods

    #region Public Events

    /// <summary>
    /// Called when [on log entry].
    /// </summary>
    event IDispenser2Events_OnLogEntryEventHandler OnLogEntry;

    /// <summary>
    /// Called when [on init done].
    /// </summary>
    event IDispenser2Events_OnInitDoneEventHandler OnInitDone;

    /// <summary>
    /// Called when [on reset done].
    /// </summary>
    event IDispenser2Events_OnResetDoneEventHandler OnResetDone;

    /// <summary>
    /// Called when [on dispense progress].
    /// </summary>
    event IDispenser2Events_OnDispenseProgressEventHandler OnDispenseProgress;

    /// <summary>
    /// Called when [on dispense done].
    /// </summary>
    event IDispenser2Events_OnDispenseDoneEventHandler OnDispenseDone;

    /// <summary>
    /// Called when [on purge done].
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
    /// Called when [on clean nozzles done].
    /// </summary>
    event IDispenser2Events_OnCleanNozzlesDoneEventHandler OnCleanNozzlesDone;

    /// <summary>
    /// Called when [on move to fill position done].
    /// </summary>
    event IDispenser2Events_OnMoveToFillPositionDoneEventHandler OnMoveToFillPositionDone;

    /// <summary>
    /// Called when [on move to cleaning position done].
    /// </summary>
    event IDispenser2Events_OnMoveToCleaningPositionDoneEventHandler OnMoveToCleaningPositionDone;

    /// <summary>
    /// Called when [on canister warning level].
    /// </summary>
    event IDispenser2Events_OnCanisterWarningLevelEventHandler OnCanisterWarningLevel;

    /// <summary>
    /// Called when [on canister empty].
    /// </summary>
    event IDispenser2Events_OnCanisterEmptyEventHandler OnCanisterEmpty;

    /// <summary>
    /// Called when [on shutdown done].
    /// </summary>
    event IDispenser2Events_OnShutdownDoneEventHandler OnShutdownDone;

    /// <summary>
    /// Called when [on dialog show].
    /// </summary>
    event IDispenser2Events_OnDialogShowEventHandler OnDialogShow;

    /// <summary>
    /// Called when [on dialog close].
    /// </summary>
    event IDispenser2Events_OnDialogCloseEventHandler OnDialogClose;

    /// <summary>
    /// Called when [on purge progress].
    /// </summary>
    event IDispenser2Events_OnPurgeProgressEventHandler OnPurgeProgress;

	/// <summary>
	/// Called when [on finish refill progress].
	/// </summary>
	event IDispenser2Events_OnFinishRefillProgressEventHandler OnFinishRefillProgress;

	/// <summary>
	/// Called when [on finish refill done].
	/// </summary>
	event IDispenser2Events_OnFinishRefillDoneEventHandler OnFinishRefillDone;

    /// <summary>
    /// Progress and done events for the prepare stage, pairing with StartPrepareDispense.
    /// </summary>
    event IDispenser2Events_OnPrepareDispenseProgressEventHandler OnPrepareDispenseProgress;
    event IDispenser2Events_OnPrepareDispenseDoneEventHandler OnPrepareDispenseDone;

    /// <summary>
    /// Progress and done events for the finish stage, pairing with StartFinishDispense.
    /// </summary>
    event IDispenser2Events_OnFinishDispenseProgressEventHandler OnFinishDispenseProgress;
    event IDispenser2Events_OnFinishDispenseDoneEventHandler OnFinishDispenseDone;

    #endregion Public Events
  }
}
