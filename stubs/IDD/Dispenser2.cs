// Stand-in for the IDD dispenser COM library (Dispenser2, Canister2, DispenseJob2, Ingredient2 and the
// dispenser events), which drives a real dispenser. This one simulates a dispenser: StartInit reads its
// canisters from the configuration file, one line each,
//     Canister=<Id>;<ComponentId>;<MaximumLevel>;<CurrentLevel>;<WarningLevel>;<MinimumLevel>
// (levels in liters, other lines ignored), a dispense takes each ingredient from the canister that
// holds its component, and every Start... call raises its Done event before it returns.
// Compiled into EvreRo (linked from its project) because Dispenser2 implements the IDD event
// interface and uses the IDD enumerations that EvreRo's own IDD interop file declares.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace IDD
{
    public delegate void IDispenser2Events_OnLogEntryEventHandler(string LogEntry);
    public delegate void IDispenser2Events_OnInitDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnResetDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnDispenseProgressEventHandler(int IngredientIndex, string IngredientComponentId, double AmountDispensed, TAmountUnit AmountDispensedUnit, string CanisterId, bool Completed);
    public delegate void IDispenser2Events_OnDispenseDoneEventHandler(int ResultCode, string ErrorText, string ErrorSource);
    public delegate void IDispenser2Events_OnPurgeDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnPurgeAllDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnPurgeSmartDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnCleanNozzlesDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnMoveToFillPositionDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnMoveToCleaningPositionDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnCanisterWarningLevelEventHandler(string CanisterId);
    public delegate void IDispenser2Events_OnCanisterEmptyEventHandler(string CanisterId);
    public delegate void IDispenser2Events_OnShutdownDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnDialogShowEventHandler(int DialogId, int MessageId, string MessageText, ref object Buttons, TMessageIcon Icon);
    public delegate void IDispenser2Events_OnPurgeProgressEventHandler(string CanisterId, bool Completed);
    public delegate void IDispenser2Events_OnFinishRefillDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnPrepareDispenseProgressEventHandler(double ProgressPercentage);
    public delegate void IDispenser2Events_OnPrepareDispenseDoneEventHandler(int ResultCode, string ErrorText);
    public delegate void IDispenser2Events_OnFinishDispenseProgressEventHandler(double ProgressPercentage);
    public delegate void IDispenser2Events_OnFinishDispenseDoneEventHandler(int ResultCode, string ErrorText);

    /// <summary>The dispenser's event source interface.</summary>
    public interface IDispenser2Events
    {
    }

    public class Ingredient2
    {
        public string ComponentId { get; set; }
        public double PreferredAmount { get; set; }
        public double MinimumAmount { get; set; }
        public double MaximumAmount { get; set; }
        public int Priority { get; set; }
    }

    public interface IDispenseJob2
    {
        void Clear();
        Ingredient2 AddIngredient();
    }

    public class DispenseJob2 : IDispenseJob2
    {
        internal readonly List<Ingredient2> Ingredients = new List<Ingredient2>();

        public void Clear()
        {
            Ingredients.Clear();
        }

        public Ingredient2 AddIngredient()
        {
            var ingredient = new Ingredient2();
            Ingredients.Add(ingredient);
            return ingredient;
        }
    }

    public class Canister2
    {
        public string Id { get; set; }
        public string ComponentId { get; set; }
        public double MaximumLevel { get; set; }
        public double CurrentLevel { get; set; }
        public double WarningLevel { get; set; }
        public double MinimumLevel { get; set; }
        public double ComponentDensity { get; set; }
        public DateTime LastRefill { get; set; }

        /// <summary>Fills the canister up to the given level.</summary>
        public void Refill(double level, out int returnCode, out string errorText)
        {
            if (level > MaximumLevel)
            {
                returnCode = 1;
                errorText = string.Format("Level {0} is above the maximum of canister {1}", level, Id);
                return;
            }
            CurrentLevel = level;
            LastRefill = DateTime.Now;
            returnCode = 0;
            errorText = "";
        }
    }

    public class Dispenser2 : IDispenser2Events_Event
    {
        private readonly List<Canister2> _canisters = new List<Canister2>();

        public string Id { get; private set; } = "";
        public string DispenserType => "Simulated dispenser";
        public string SerialCode => "";
        public bool IsInitialized { get; private set; }
        public DispenseJob2 DispenseJob { get; } = new DispenseJob2();
        public TCanState CanState => TCanState.CanStateNotSupported;
        public int CanisterCount => _canisters.Count;
        public int LocaleID { get; set; }

        public Canister2 GetCanisterByIndex(int index)
        {
            return _canisters[index];
        }

        public Canister2 GetCanisterById(string id)
        {
            return _canisters.FirstOrDefault(canister => canister.Id == id);
        }

        public void StartInit(string configFile)
        {
            if (!File.Exists(configFile))
            {
                OnInitDone?.Invoke(1, "Configuration file not found: " + configFile);
                return;
            }
            _canisters.Clear();
            foreach (var line in File.ReadAllLines(configFile).Where(l => l.StartsWith("Canister=", StringComparison.OrdinalIgnoreCase)))
            {
                var fields = line.Substring("Canister=".Length).Split(';');
                Func<int, double> level = i => double.Parse(fields[i], CultureInfo.InvariantCulture);
                _canisters.Add(new Canister2 { Id = fields[0], ComponentId = fields[1], MaximumLevel = level(2), CurrentLevel = level(3), WarningLevel = level(4), MinimumLevel = level(5) });
            }
            Id = Path.GetFileNameWithoutExtension(configFile);
            IsInitialized = true;
            OnInitDone?.Invoke(0, "");
        }

        public void StartDispense()
        {
            var ingredients = DispenseJob.Ingredients.ToList();
            for (var index = 0; index < ingredients.Count; index++)
            {
                var ingredient = ingredients[index];
                var canister = _canisters.FirstOrDefault(c => c.ComponentId == ingredient.ComponentId);
                if (canister == null || canister.CurrentLevel - ingredient.PreferredAmount < canister.MinimumLevel)
                {
                    OnDispenseDone?.Invoke(2, "Not enough " + ingredient.ComponentId + " to dispense", "Dispense");
                    return;
                }
                canister.CurrentLevel -= ingredient.PreferredAmount;
                OnDispenseProgress?.Invoke(index, ingredient.ComponentId, ingredient.PreferredAmount, TAmountUnit.unitLiter, canister.Id, true);
                if (canister.CurrentLevel <= canister.MinimumLevel) OnCanisterEmpty?.Invoke(canister.Id);
                else if (canister.CurrentLevel <= canister.WarningLevel) OnCanisterWarningLevel?.Invoke(canister.Id);
            }
            OnDispenseDone?.Invoke(0, "", "");
        }

        public void StartPurge(string canisterId)
        {
            var found = GetCanisterById(canisterId) != null;
            OnPurgeProgress?.Invoke(canisterId, found);
            OnPurgeDone?.Invoke(found ? 0 : 1, found ? "" : "Unknown canister " + canisterId);
        }

        public void StartFinishRefill(string canisterId)
        {
            var canister = GetCanisterById(canisterId);
            if (canister != null) canister.LastRefill = DateTime.Now;
            OnFinishRefillDone?.Invoke(canister != null ? 0 : 1, canister != null ? "" : "Unknown canister " + canisterId);
        }

        public void StartMoveToFillPosition(string canisterId) => OnMoveToFillPositionDone?.Invoke(0, "");
        public void StartMoveToCleaningPosition(string canisterId) => OnMoveToCleaningPositionDone?.Invoke(0, "");
        public void StartReset() => OnResetDone?.Invoke(0, "");
        public void StartPurgeAll() => OnPurgeAllDone?.Invoke(0, "");
        public void StartPurgeSmart() => OnPurgeSmartDone?.Invoke(0, "");
        public void StartCleanNozzles() => OnCleanNozzlesDone?.Invoke(0, "");
        public void StartPrepareDispense() => OnPrepareDispenseDone?.Invoke(0, "");
        public void StartFinishDispense() => OnFinishDispenseDone?.Invoke(0, "");

        public void StartShutdown()
        {
            IsInitialized = false;
            OnShutdownDone?.Invoke(0, "");
        }

        /// <summary>There is no configuration editor to show here.</summary>
        public bool ShowConfigEditor(int userLevel) => false;

        public void Abort() { }
        public void ResetSmartPurgeTimer(string canisterId) { }
        public void SetAgitation(bool onOff) { }
        public void SetRecirculation(bool onOff) { }
        public void SetNozzle(bool opened) { }
        public void SetDialogButtonPressed(int dialogId, int button) => OnDialogClose?.Invoke(dialogId);

        public event IDispenser2Events_OnLogEntryEventHandler OnLogEntry;
        public event IDispenser2Events_OnInitDoneEventHandler OnInitDone;
        public event IDispenser2Events_OnResetDoneEventHandler OnResetDone;
        public event IDispenser2Events_OnDispenseProgressEventHandler OnDispenseProgress;
        public event IDispenser2Events_OnDispenseDoneEventHandler OnDispenseDone;
        public event IDispenser2Events_OnPurgeDoneEventHandler OnPurgeDone;
        public event IDispenser2Events_OnPurgeAllDoneEventHandler OnPurgeAllDone;
        public event IDispenser2Events_OnPurgeSmartDoneEventHandler OnPurgeSmartDone;
        public event IDispenser2Events_OnCleanNozzlesDoneEventHandler OnCleanNozzlesDone;
        public event IDispenser2Events_OnMoveToFillPositionDoneEventHandler OnMoveToFillPositionDone;
        public event IDispenser2Events_OnMoveToCleaningPositionDoneEventHandler OnMoveToCleaningPositionDone;
        public event IDispenser2Events_OnCanisterWarningLevelEventHandler OnCanisterWarningLevel;
        public event IDispenser2Events_OnCanisterEmptyEventHandler OnCanisterEmpty;
        public event IDispenser2Events_OnShutdownDoneEventHandler OnShutdownDone;
        public event IDispenser2Events_OnDialogShowEventHandler OnDialogShow;
        public event IDispenser2Events_OnDialogCloseEventHandler OnDialogClose;
        public event IDispenser2Events_OnPurgeProgressEventHandler OnPurgeProgress;
        public event IDispenser2Events_OnFinishRefillProgressEventHandler OnFinishRefillProgress;
        public event IDispenser2Events_OnFinishRefillDoneEventHandler OnFinishRefillDone;
        public event IDispenser2Events_OnPrepareDispenseProgressEventHandler OnPrepareDispenseProgress;
        public event IDispenser2Events_OnPrepareDispenseDoneEventHandler OnPrepareDispenseDone;
        public event IDispenser2Events_OnFinishDispenseProgressEventHandler OnFinishDispenseProgress;
        public event IDispenser2Events_OnFinishDispenseDoneEventHandler OnFinishDispenseDone;
    }
}
