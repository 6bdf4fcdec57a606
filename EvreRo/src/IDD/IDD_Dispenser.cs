/*
 * Declares the COM interop types a client uses to receive dispenser callbacks: an event interface
 * with one .NET event per callback, delegate signatures for the dialog-close and
 * finish-refill-progress events, and enums used as callback and call arguments. The TypeIdentifier
 * attributes mark these as embedded interop types, matched to other copies by type library
 * identifier and full name. ComEventInterface ties the events to the COM source interface
 * IDispenser2Events.
 */
using System.Runtime.InteropServices;

namespace IDD
{
	/// <summary>
	/// Defines events the Dispenser component can raise.
	/// </summary>
	[ComEventInterface(typeof(IDispenser2Events), typeof(IDispenser2Events)), TypeIdentifier("262eb630-eae4-11d5-94f4-006097774187", "IDD.IDispenser2Events_Event")]
	public interface IDispenser2Events_Event
	{
		/// <summary>
		/// Most operations report completion through a matching Done event, and several also stream
		/// Progress events before it.
		/// </summary>
		event IDispenser2Events_OnLogEntryEventHandler OnLogEntry;
		event IDispenser2Events_OnInitDoneEventHandler OnInitDone;
		event IDispenser2Events_OnResetDoneEventHandler OnResetDone;
		event IDispenser2Events_OnDispenseProgressEventHandler OnDispenseProgress;
		event IDispenser2Events_OnDispenseDoneEventHandler OnDispenseDone;
		event IDispenser2Events_OnPurgeDoneEventHandler OnPurgeDone;
		event IDispenser2Events_OnPurgeAllDoneEventHandler OnPurgeAllDone;
		event IDispenser2Events_OnPurgeSmartDoneEventHandler OnPurgeSmartDone;
		event IDispenser2Events_OnCleanNozzlesDoneEventHandler OnCleanNozzlesDone;
		event IDispenser2Events_OnMoveToFillPositionDoneEventHandler OnMoveToFillPositionDone;
		event IDispenser2Events_OnMoveToCleaningPositionDoneEventHandler OnMoveToCleaningPositionDone;
		event IDispenser2Events_OnCanisterWarningLevelEventHandler OnCanisterWarningLevel;
		event IDispenser2Events_OnCanisterEmptyEventHandler OnCanisterEmpty;
		event IDispenser2Events_OnShutdownDoneEventHandler OnShutdownDone;
		event IDispenser2Events_OnDialogShowEventHandler OnDialogShow;
		event IDispenser2Events_OnDialogCloseEventHandler OnDialogClose;
		event IDispenser2Events_OnPurgeProgressEventHandler OnPurgeProgress;
		/// <summary>
		/// The ActionCode argument says which stage of the refill the percentage belongs to.
		/// </summary>
		event IDispenser2Events_OnFinishRefillProgressEventHandler OnFinishRefillProgress;
		event IDispenser2Events_OnFinishRefillDoneEventHandler OnFinishRefillDone;
		event IDispenser2Events_OnPrepareDispenseProgressEventHandler OnPrepareDispenseProgress;
		event IDispenser2Events_OnPrepareDispenseDoneEventHandler OnPrepareDispenseDone;
		event IDispenser2Events_OnFinishDispenseProgressEventHandler OnFinishDispenseProgress;
		event IDispenser2Events_OnFinishDispenseDoneEventHandler OnFinishDispenseDone;
	}

	/// <exclude/>
	public delegate void IDispenser2Events_OnDialogCloseEventHandler([In] int DialogId);

	/// <exclude/>
	[TypeIdentifier("262eb630-eae4-11d5-94f4-006097774187", "IDD.IDispenser2Events_OnFinishRefillProgressEventHandler")]
	public delegate void IDispenser2Events_OnFinishRefillProgressEventHandler(
		[In, MarshalAs(UnmanagedType.BStr)] string CanisterId,
		[In] TActionCode ActionCode,
		[In] double ProgressPercentage);

	/// <exclude/>
	[Guid("6AED9045-07D6-4652-8F0D-99E4142A76A2")]
	[TypeIdentifier("262eb630-eae4-11d5-94f4-006097774187", "IDD.TActionCode")]
	public enum TActionCode
	{
		/// <summary>
		/// Numbering starts at 1, so 0 is not a defined action. Values cross COM as integers and
		/// must match the type library.
		/// </summary>
		ActionLinePurge = 1,
		ActionAgitate = 2
	}

	/// <exclude/>
	[Guid("474FF873-A064-4334-A1D8-32495C64D07F")]
	public enum TAmountUnit
	{
		/// <summary>
		/// Selects whether dispensed amounts are measured by volume or by weight.
		/// </summary>
		unitLiter = 0,
		unitKilogram = 1
	}

	/// <exclude/>
	[Guid("0241F19D-563F-4D74-B019-2720C8C5476E")]
	public enum TCanState
	{
		CanAbsent = 0,
		CanPresent = 1,
		/// <summary>
		/// Lets a caller tell a dispenser that cannot report the can from one that reports no can.
		/// </summary>
		CanStateNotSupported = 2
	}

	/// <exclude/>
	[Guid("47A46E3D-EB18-4757-9241-9BB7DE39586D")]
	public enum TMessageIcon
	{
		/// <summary>
		/// Chooses the icon for a dialog raised through OnDialogShow.
		/// </summary>
		iconInformation = 0,
		iconQuestion = 1,
		iconWarning = 2,
		iconError = 3
	}
}
