/*
 * Wraps one dispenser object behind an application-facing interface, forwarding commands, property
 * reads and event subscriptions straight to it. The wrapped object comes from the replaceable
 * static factory CreateDispenser2Wrapper each time an instance is built. Instance lazily creates
 * one shared object under a lock and then reuses it, though the public constructor still allows
 * other objects. StartInit is guarded by a static flag, so it reaches the dispenser at most once
 * across all instances. GetCanisterById and GetCanister search the canisters by walking indexes
 * from 0 up to CanisterCount through GetCanisterByIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IDD;

namespace EvreRo.Tinters
{
    public class IdexControllerWrapper : IIdexControllerWrapper
    {
        /// <summary>
        /// Guards the lazy creation in Instance so that concurrent first calls cannot build two
        /// shared objects.
        /// </summary>
        private static object lockObject = new object();
        /// <summary>
        /// Filled by calling the factory at construction, so reassigning CreateDispenser2Wrapper
        /// affects only objects created afterwards; every member below forwards to this object.
        /// </summary>
        private readonly IDispenser2Wrapper _dispenser2 = CreateDispenser2Wrapper();

        /// <summary>
        /// Static factory delegate that can be reassigned to supply a different IDispenser2Wrapper;
        /// by default each call builds a new Dispenser2Wrapper.
        /// </summary>
        public static CreateDispenser2WrapperHandler CreateDispenser2Wrapper = () => new Dispenser2Wrapper();

        // security definitions
        private const int UserLevelSafe = 10;
        /// <summary>
        /// These two levels are the only values this class passes to ShowConfigEditor:
        /// ShowConfigEditorSafe passes 10 and ShowConfigEditorUnrestricted passes 0.
        /// </summary>
        private const int UserLevelUnrestricted = 0;

        // not very elegant, but we have to roll with what we are given
        private static bool isInitialized = false;

        /// <summary>
        /// Backing field for Instance; it stays null until the first read of that property.
        /// </summary>
        private static IdexControllerWrapper instance;

        public IdexControllerWrapper()
        {
        }

        /// <summary>
        /// Reads the state from the wrapped object, which is separate from the static isInitialized
        /// flag that StartInit sets as soon as it issues the start call.
        /// </summary>
        public bool IsInitialized => _dispenser2.IsInitialized;

        public static IdexControllerWrapper Instance
        {
            get
            {
                lock (lockObject)
                {
                    // The null-coalescing assignment creates the object on first access and
                    // returns the stored one afterwards; holding the lock makes the check and the
                    // assignment one step.
                    return instance ?? (instance = new IdexControllerWrapper());
                }
            }
        }

        // implement the dispenser2 interface functionality
        public void Abort()
        {
            _dispenser2.Abort();
        }

        public void StartMoveToFillPosition(string id)
        {
            _dispenser2.StartMoveToFillPosition(id);
        }

        /// <summary>
        /// Each event accessor hands the subscriber's delegate straight to the wrapped object, so
        /// handlers are invoked wherever that object raises the event, and removal needs a delegate
        /// equal to the one that was added.
        /// </summary>
        public event IDispenser2Events_OnLogEntryEventHandler OnLogEntry
        {
            add => _dispenser2.OnLogEntry += value;
            remove => _dispenser2.OnLogEntry -= value;
        }

        public event IDispenser2Events_OnInitDoneEventHandler OnInitDone
        {
            add => _dispenser2.OnInitDone += value;
            remove => _dispenser2.OnInitDone -= value;
        }

        public event IDispenser2Events_OnResetDoneEventHandler OnResetDone
        {
            add => _dispenser2.OnResetDone += value;
            remove => _dispenser2.OnResetDone -= value;
        }

        public event IDispenser2Events_OnDispenseProgressEventHandler OnDispenseProgress
        {
            add => _dispenser2.OnDispenseProgress += value;
            remove => _dispenser2.OnDispenseProgress -= value;
        }

        public event IDispenser2Events_OnPurgeDoneEventHandler OnPurgeDone
        {
            add => _dispenser2.OnPurgeDone += value;
            remove => _dispenser2.OnPurgeDone -= value;
        }

        public event IDispenser2Events_OnDispenseDoneEventHandler OnDispenseDone
        {
            add => _dispenser2.OnDispenseDone += value;
            remove => _dispenser2.OnDispenseDone -= value;
        }

        public event IDispenser2Events_OnPurgeAllDoneEventHandler OnPurgeAllDone
        {
            add => _dispenser2.OnPurgeAllDone += value;
            remove => _dispenser2.OnPurgeAllDone -= value;
        }

        public event IDispenser2Events_OnPurgeSmartDoneEventHandler OnPurgeSmartDone
        {
            add => _dispenser2.OnPurgeSmartDone += value;
            remove => _dispenser2.OnPurgeSmartDone -= value;
        }

        public event IDispenser2Events_OnCleanNozzlesDoneEventHandler OnCleanNozzlesDone
        {
            add => _dispenser2.OnCleanNozzlesDone += value;
            remove => _dispenser2.OnCleanNozzlesDone -= value;
        }

        public event IDispenser2Events_OnMoveToFillPositionDoneEventHandler OnMoveToFillPositionDone
        {
            add => _dispenser2.OnMoveToFillPositionDone += value;
            remove => _dispenser2.OnMoveToFillPositionDone -= value;
        }

        public event IDispenser2Events_OnMoveToCleaningPositionDoneEventHandler OnMoveToCleaningPositionDone
        {
            add => _dispenser2.OnMoveToCleaningPositionDone += value;
            remove => _dispenser2.OnMoveToCleaningPositionDone -= value;
        }

        public event IDispenser2Events_OnCanisterWarningLevelEventHandler OnCanisterWarningLevel
        {
            add => _dispenser2.OnCanisterWarningLevel += value;
            remove => _dispenser2.OnCanisterWarningLevel -= value;
        }

        public event IDispenser2Events_OnCanisterEmptyEventHandler OnCanisterEmpty
        {
            add => _dispenser2.OnCanisterEmpty += value;
            remove => _dispenser2.OnCanisterEmpty -= value;
        }

        public event IDispenser2Events_OnShutdownDoneEventHandler OnShutdownDone
        {
            add => _dispenser2.OnShutdownDone += value;
            remove => _dispenser2.OnShutdownDone -= value;
        }

        public event IDispenser2Events_OnDialogShowEventHandler OnDialogShow
        {
            add => _dispenser2.OnDialogShow += value;
            remove => _dispenser2.OnDialogShow -= value;
        }

        public event IDispenser2Events_OnDialogCloseEventHandler OnDialogClose
        {
            add => _dispenser2.OnDialogClose += value;
            remove => _dispenser2.OnDialogClose -= value;
        }

        public event IDispenser2Events_OnPurgeProgressEventHandler OnPurgeProgress
        {
            add => _dispenser2.OnPurgeProgress += value;
            remove => _dispenser2.OnPurgeProgress -= value;
        }

        public event IDispenser2Events_OnFinishRefillProgressEventHandler OnFinishRefillProgress
        {
            add => _dispenser2.OnFinishRefillProgress += value;
            remove => _dispenser2.OnFinishRefillProgress -= value;
        }

        public event IDispenser2Events_OnFinishRefillDoneEventHandler OnFinishRefillDone
        {
            add => _dispenser2.OnFinishRefillDone += value;
            remove => _dispenser2.OnFinishRefillDone -= value;
        }

        public event IDispenser2Events_OnPrepareDispenseProgressEventHandler OnPrepareDispenseProgress
        {
            add => _dispenser2.OnPrepareDispenseProgress += value;
            remove => _dispenser2.OnPrepareDispenseProgress -= value;
        }

        public event IDispenser2Events_OnPrepareDispenseDoneEventHandler OnPrepareDispenseDone
        {
            add => _dispenser2.OnPrepareDispenseDone += value;
            remove => _dispenser2.OnPrepareDispenseDone -= value;
        }

        public event IDispenser2Events_OnFinishDispenseProgressEventHandler OnFinishDispenseProgress
        {
            add => _dispenser2.OnFinishDispenseProgress += value;
            remove => _dispenser2.OnFinishDispenseProgress -= value;
        }

        public event IDispenser2Events_OnFinishDispenseDoneEventHandler OnFinishDispenseDone
        {
            add => _dispenser2.OnFinishDispenseDone += value;
            remove => _dispenser2.OnFinishDispenseDone -= value;
        }

        public void StartDispense()
        {
            _dispenser2.StartDispense();
        }

        public void SetRecirculation(bool onOff)
        {
            _dispenser2.SetRecirculation(onOff);
        }

        public IDispenseJob2 GetJob()
        {
            // Returns whatever the wrapped dispenser exposes through its DispenseJob property; no
            // job is built here.
            return _dispenser2.DispenseJob;
        }

        public void SetNozzle(bool isOpen)
        {
            _dispenser2.SetNozzle(isOpen);
        }

        public TCanState CanState => _dispenser2.CanState;

        public void SetAgitation(bool onOff)
        {
            _dispenser2.SetAgitation(onOff);
        }

        public void StartShutdown()
        {
            _dispenser2.StartShutdown();
        }

        public void StartReset()
        {
            _dispenser2.StartReset();
        }

        public void StartPurgeSmart()
        {
            _dispenser2.StartPurgeSmart();
        }

        public void ResetSmartPurgeTimer(string canisterId)
        {
            _dispenser2.ResetSmartPurgeTimer(canisterId);
        }

        public void StartInit(string iniFileName)
        {
            // The flag is static, so after the first call on any instance, every later call on any
            // instance returns here without reaching the dispenser, even with a different ini file
            // name.
            if (isInitialized)
            {
                return;
            }

            _dispenser2.StartInit(iniFileName);
            // Set only after StartInit returns, so an exception from it leaves the flag false and
            // a later call tries again.
            isInitialized = true;
        }

        public bool ShowConfigEditorSafe()
        {
            return _dispenser2.ShowConfigEditor(UserLevelSafe);
        }

        public bool ShowConfigEditorUnrestricted()
        {
            return _dispenser2.ShowConfigEditor(UserLevelUnrestricted);
        }

        public void Purge(string canisterID)
        {
            _dispenser2.StartPurge(canisterID);
        }

        public void PurgeAll()
        {
            _dispenser2.StartPurgeAll();
        }

        public void SetDialogButtonPressed(int dialogId, int button)
        {
            _dispenser2.SetDialogButtonPressed(dialogId, button);
        }

        public int CanisterCount => _dispenser2.CanisterCount;

        public Canister2 GetCanisterByIndex(int index)
        {
            return _dispenser2.GetCanisterByIndex(index);
        }

        /// <summary>
        /// assuming that only one dispenser must included and the
        /// collection of includes is stored in a simple array.
        /// </summary>
        /// <param name="id">the unique identifier for the front-end not to be mixed with the XML id</param>
        /// <returns></returns>
        public Canister2 GetCanisterById(string id)
        {
            // one dispenser -> get the whole pallette collection
            for (var i = 0; i < _dispenser2.CanisterCount; i++)
            {
                // The count is reread on each pass, and the first canister whose ComponentId
                // equals id wins, so later canisters with the same ComponentId are never reached.
                var currentCanister = _dispenser2.GetCanisterByIndex(i);
                if (currentCanister.ComponentId.Equals(id))
                {
                    return currentCanister;
                }
            }

            // Reached when no canister matches, including when the dispenser reports zero
            // canisters.
            return null;
        }

        /// <summary>
        /// Builds an ordered list of (slot number, component id, canister) tuples in which missing
        /// slot numbers are filled with GAP_SPACER entries holding no canister. It then returns the
        /// canister of the first tuple matching both index and id. Example: canister Ids 2 and 5
        /// give spacer 1, real 2, spacers 3 and 4, then real 5.
        /// </summary>
        public Canister2 GetCanister(int index, string id)
        {
            var canisterlist = new List<Tuple<int, string, Canister2>>();
            // Slot numbers of real canisters and of spacers from the first-canister branch; its
            // maximum is the last slot placed so far.
            var indexlist = new List<int>();

            for (int count = _dispenser2.CanisterCount, i = 0; i < count; ++i)
            {
                var currentCan = _dispenser2.GetCanisterByIndex(i);
                // Canister Ids must be numeric text; int.Parse throws on anything else, and the
                // whole lookup fails with it.
                var idToInt = int.Parse(currentCan.Id);

                if (indexlist.Count == 0)
                {
                    if (idToInt == 0)
                    {
                        indexlist.Add(idToInt);
                        canisterlist.Add(new Tuple<int, string, Canister2>(idToInt, currentCan.ComponentId, currentCan));
                    }
                    else
                    {
                        // Spacers start at 1, not 0, so a first Id of 3 adds spacers 1 and 2
                        // before slot 3, and slot 0 stays absent.
                        for (var j = 1; j < idToInt; ++j)
                        {
                            // GAP
                            canisterlist.Add(new Tuple<int, string, Canister2>(j, "GAP_SPACER", null));
                            indexlist.Add(j);
                        }

                        indexlist.Add(idToInt);
                        canisterlist.Add(new Tuple<int, string, Canister2>(idToInt, currentCan.ComponentId, currentCan));
                    }
                }
                else
                {
                    // Later canisters compare against the highest slot so far: with a last slot of
                    // 3 and an Id of 6, diff is 3 and spacers 4 and 5 are added before 6.
                    var lastInt = indexlist.Max();
                    var diff = idToInt - lastInt;
                    // A diff of 1 means the next slot. A diff of 0 or less, from a repeated or
                    // lower Id, also goes to the regular branch and is appended without spacers.
                    if (diff > 1)
                    {
                        for (var j = 1; j < diff; ++j)
                        {
                            var tmpindex = lastInt + 1;
                            // lastInt advances with each spacer so consecutive spacers get
                            // consecutive numbers. These spacers are not added to indexlist, but
                            // the real Id added next keeps its maximum correct.
                            ++lastInt;
                            canisterlist.Add(new Tuple<int, string, Canister2>(tmpindex, "GAP_SPACER", null));
                        }

                        indexlist.Add(idToInt);
                        canisterlist.Add(new Tuple<int, string, Canister2>(idToInt, currentCan.ComponentId, currentCan));
                    }
                    else
                    {
                        // regular
                        indexlist.Add(idToInt);
                        canisterlist.Add(new Tuple<int, string, Canister2>(idToInt, currentCan.ComponentId, currentCan));
                    }
                }
            }

            // A spacer can match only when id is GAP_SPACER, and then it yields null, the same as
            // no match; the ?. keeps a missing tuple from throwing.
            return canisterlist.FirstOrDefault(can => can.Item1 == index && can.Item2 == id)?.Item3;
        }

        public void StartCleanNozzles()
        {
            _dispenser2.StartCleanNozzles();
        }
    }
}
