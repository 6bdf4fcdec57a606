/*
 * Contract for dispensing a formula through tinters addressed by an int index. It exposes the
 * formula item, its barcode state and settings flags, along with per-index dispenser details such
 * as canister info, protocol, brand and name. There are two tint paths. Tint returns canister
 * settings for a given brand, protocol and dispenser index. TintFluidIDD reports back through
 * callbacks: an int-and-two-strings completion, plus one string callback each for empty and
 * warning canisters. UpdateTinterVisibility is a parameterless event.
 */
using System.Collections.Generic;
using Dalmelor.Dispensers;
using SoldaTix;
using System;

namespace Dalmelor.Tinter
{
    public interface IDispenseModel
    {
        bool AreTintersAvailable();
        event Action UpdateTinterVisibility;
        bool RequireBarcodeScanningWhenTinting { get; }

        int NumberOfEnabledTinters { get; }

        IFormulaColorItem FormulaColorItem { get; }

        bool FormulaHasBarcode { get; }

        string BaseBarcode { get; }

        List<CanisterSettingsItem> GetDispenserCanisterInfo(int selectedTinterIndex);
        string GetDispenserProtocolAt(int selectedTinterIndex);

        string GetDispenserBrandAt(int selectedTinterIndex);

        string GetDispenserNameAt(int tinterIndex);
        bool IsAutoPrintWhenTintingEnabled { get; }

        bool DisplayDispenserConfirmation { get; }
        void TintFluidIDD(int tinterIndex, Action<int, string, string> tintDone, Action<string> canisterEmtpy, Action<string> canisterWarning, IMessageShower messageShower);
        List<CanisterSettingsItem> Tint(string brand, string protocol, int dispenserIndex);

        string GetTinterName(int selectedTinterIndex);
        int GetFirstEnabledTinterNumber();
        bool IsTintingEnabled();
    }
}
